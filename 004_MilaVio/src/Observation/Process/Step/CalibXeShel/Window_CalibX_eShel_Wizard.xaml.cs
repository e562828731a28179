/*
 * Dialog hosting one order's calibration control. SetContext passes the control a duplicate of the
 * caller's context. The control's DataChanged, raised on validation, closes the dialog with a true
 * result, and Uc_current_OnCancel sets it to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.CalibXeShel
{
	/// <summary>
	/// Logique d'interaction pour Window_CalibX_eShel_Wizard.xaml
	/// </summary>
	public partial class Window_CalibX_eShel_Wizard : Window, IUiObsCommons
	{
		#region private

		private UcCommons m_commons;

		/// <summary>
		/// Only Viewer is copied into the existing commons object.
		/// </summary>
		public UcCommons Commons { get { return m_commons; } set { m_commons.Viewer = value.Viewer; } }

		#endregion private

		#region constructors

		public Window_CalibX_eShel_Wizard()
		{
			m_commons = new UcCommons(OnObservationAccessibilityChanged);

			InitializeComponent();

			// Hooked here, so validating in the hosted control ends the dialog.
			uc_current.Commons.DataChanged += Uc_calib_OnOk;
		}

		#endregion constructors

		#region getter/setter/accessors

		/// <summary>
		/// Defines the context for the graphic object
		/// </summary>
		/// <param name="context">Context</param>
		public void SetContext(UiContext_Observation context, object stepParams_calibXeShel)
		{
			// The hosted control works on the duplicate, not on the context the caller passed.
			Commons.UiContext = context.Duplicate(true);
			uc_current.SetContext(Commons.UiContext, null);
		}

		/// <summary>
		/// Refresh the display from the context
		/// </summary>
		public void Refresh()
		{
			if (!this.IsInitialized || Commons.UiContext.Observation == null)
			{
				return;
			}
			uc_current.Refresh();
		}

		#endregion getter/setter/accessors

		#region Methods for UIInterface graphic templates implementation

		public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
		{
		}

		#endregion

		private void Uc_calib_OnOk(object sender, EventArgs e)
		{
			// Setting DialogResult closes the window when it was opened with ShowDialog.
			DialogResult = true;
		}

		private void Uc_current_OnCancel(object sender, EventArgs e)
		{
			DialogResult = false;
		}
	}
}
