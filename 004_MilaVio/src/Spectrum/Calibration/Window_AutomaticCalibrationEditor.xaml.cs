using MilaVio.Common.Tools;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;
using System;
using System.Windows;

namespace MilaVio.Spectrum.Calibration
{
    /// <summary>
    /// Logique d'interaction pour Window_AutomaticCalibrationEditor.xaml
    /// </summary>
    public partial class Window_AutomaticCalibrationEditor : Window, IUiObsCommons
    {
        /// <summary>
        /// Backing instance is created once in the constructor and never replaced, so Commons
        /// always refers to the same object.
        /// </summary>
        private UcCommons m_commons;
        public UcCommons Commons
        {
            get { return this.m_commons; }
            // Assigning Commons copies only the Viewer onto the existing instance; every other
            // field of the assigned value is ignored.
            set { this.m_commons.Viewer = value.Viewer; }
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public Window_AutomaticCalibrationEditor()
        {
            // Commons must exist before InitializeComponent, since the setter and SetContext write
            // through m_commons.
            this.m_commons = new UcCommons(OnObservationAccessibilityChanged);
            this.InitializeComponent();
            this.Title = RallazoStrings.WndAutoCalibrationTool_Name; // "Automatic calibration tool";

            // Any DataChanged raised by the embedded editor is treated as acceptance and closes
            // the dialog with a true result.
            uc_current.Commons.DataChanged += Uc_calib_OnOk;
        }


        /// <summary>
        /// Sets the context.
        /// </summary>
        /// <param name="context">The context.</param>
        public void SetContext(
            UiContext_Observation context,
            object step_params_calibration)
        {
            this.Commons.UiContext = context;
            this.uc_current.SetContext(this.Commons.UiContext, step_params_calibration);
        }


        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            // Skips refreshing before XAML initialization or while no observation is set, so the
            // editor never refreshes without one.
            if (this.IsInitialized && this.Commons.UiContext.Observation != null)
            {
                this.uc_current.Refresh();
            }
        }


        /// <summary>
        /// Called when [observation accessibility changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="AccessEventArgs"/> instance containing the event data.</param>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
        }


        #region ** Events handling

        /// <summary>
        /// Handles the OnOk event of the uc_calib control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Uc_calib_OnOk(object sender, EventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog; on a window shown
            // otherwise WPF throws.
            this.DialogResult = true;
        }


        /// <summary>
        /// Handles the OnCancel event of the uc_current control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Uc_current_OnCancel(object sender, EventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion
    }
}
