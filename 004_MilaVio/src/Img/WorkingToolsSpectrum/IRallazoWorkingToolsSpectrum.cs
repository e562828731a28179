/*
 * Contract for a tool working on spectrum profiles. Link takes only a working area while Unlink
 * takes a profile display. Separate handlers report spectra added or removed, activation and
 * working area changes, and GetMenuItem and GetMenuButton supply its menu entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MilaVio.Common.Units;
using MilaVio.Img.OxyTools;
using OxyPlot;

namespace MilaVio.Img.WorkingToolsSpectrum
{
	public interface IRallazoWorkingToolsSpectrum
	{
		string GetToolName( );
		bool UseToggleButton( );
		void Link( RallazoAreaInt p_WorkingArea );
		void Unlink( UserControl_DisplayProfil p_inDisplay );
		void OnActivated( object sender, RoutedEventArgs args );
		void OnDesactivated( object sender, RoutedEventArgs args );
		void OnImageAdded( object sender, RallazoImageProcessEventArgs args );
		void OnImageRemoved( object sender, RallazoImageProcessEventArgs args );
		void OnWorkingAreaChanged( object sender, EventArgs args );
		MenuItem GetMenuItem( );
		ButtonBase GetMenuButton( );
	}
}
