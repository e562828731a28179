/*
 * Contract for a tool working on a displayed image. Link binds it to a working area and a display,
 * and Unlink detaches it from that display. The On* handlers receive activation, image and working
 * area changes, RequestMouseMoveEvent pairs with OnMouseMove, and GetMenuItem and GetMenuButton
 * supply its menu entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MilaVio.Common.Units;

namespace MilaVio.Img.WorkingTools
{
	public interface IRallazoWorkingTools
	{
		string GetToolName( );
		bool UseToggleButton( );
		void Link( RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay );
		void Unlink( UserControl_DisplayImage p_inDisplay );
		void OnActivated( object sender, RoutedEventArgs args );
		void OnDesactivated( object sender, RoutedEventArgs args );
		void OnImageChanged( object sender, RallazoImageEventArgs args );
		void OnWorkingAreaChanged( object sender, EventArgs args );
		bool RequestMouseMoveEvent { get; }
		void OnMouseMove( Point pt, System.Windows.Input.MouseEventArgs e );
		MenuItem GetMenuItem( );
		ButtonBase GetMenuButton( );
	}

}
