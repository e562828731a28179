/*
 * Dialog that hosts one of two automatic wavelength calibration editors, chosen by SetContext.
 * SetContext must be called after construction; it puts the matching user control into
 * contentcontrol_calibration, and the Run, OK and Cancel handlers later cast that content back
 * according to Method. In two-pass mode, Run disables the whole window until the control raises
 * RunFinished. OK then writes the control's parameters and reference lines into the UVEX process.
 * The window's position, size and state are restored from RallazoConfig and written back on every
 * move or resize.
 */
using System.Windows;
using System.Windows.Input;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using MilaVio.Algorithms.AutomaticCalibration.UI;
using System;
using MilaVio.Algorithms.AutomaticCalibration.Results;
using System.Windows.Controls;

#pragma warning disable CS1591

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour Window_AutomaticCalibrationEditor.xaml
    /// </summary>
    public partial class Window_AutomaticCalibrationEditor : Window
    {
        #region ACCESSORS
        //--------------------------------------------------------------------------
        MilaVio.Observation.Common.UcCommons m_commons;
        /// <summary>
        /// The setter does not replace m_commons: it copies only the Viewer from the given object
        /// into the instance built in the constructor, so its access callback stays wired.
        /// </summary>
        public MilaVio.Observation.Common.UcCommons Commons
        {
            get { return m_commons; }
            set
            {
                m_commons.Viewer = value.Viewer;
            }
        }
        #endregion

        /// <summary>
        /// Decides which cast the Run and OK handlers apply to the hosted control; it is set by
        /// SetContext.
        /// </summary>
        EWavelengthCalibrationMethod Method = EWavelengthCalibrationMethod.automatic;
        /// <summary>
        /// Holds the cursor that was active before a two-pass run, so OnRunProcessFinished can put
        /// it back.
        /// </summary>
        Cursor m_memorized_cursor = Cursors.Arrow;
        public Window_AutomaticCalibrationEditor()
        {
            // Created before InitializeComponent so that Commons is never null once the window
            // exists.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);

            InitializeComponent();

            Left = RallazoConfig.INSTANCE.WindowsCalibration_Left;
            Top = RallazoConfig.INSTANCE.WindowsCalibration_Top;
            // A saved coordinate below -2000 would place the window off screen, so it falls back
            // to 200.
            if (Left<-2000) Left = 200;
            if (Top<-2000) Top = 200;
            // A size of zero or less means none was saved, and the XAML default is kept.
            if (RallazoConfig.INSTANCE.WindowsCalibration_Width > 0)
                Width = RallazoConfig.INSTANCE.WindowsCalibration_Width;
            if (RallazoConfig.INSTANCE.WindowsCalibration_Height > 0)
                Height = RallazoConfig.INSTANCE.WindowsCalibration_Height;
            this.WindowState = RallazoConfig.INSTANCE.WindowsCalibration_WinState;

            Title = RallazoStrings.WndAutoCalibrationTool_Name;
            button_run.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
            button_ok.Content = RallazoStrings.WndSeqEditor_Ok;
            button_cancel.Content = RallazoStrings.WndSeqCreator_ButtonCancel;
        }

        //**********************************************************************
        public void SetContext(EWavelengthCalibrationMethod method, UiContext_Observation context, object step_params_calibration = null)
        {
            // The context has to be set before the editors are built, because Uc_calib_OnOk later
            // reads the observation through Commons.UiContext.
            Commons.UiContext = context;
            Method = method;

            switch (method)
            {
                case EWavelengthCalibrationMethod.automatic:
                    // The single-pass editor raises its own cancel event and reports completion
                    // through DataChanged, which is routed to Uc_calib_OnOk. For that reason the
                    // window's bottom buttons are hidden in this mode.
                    UC_CalibX_Auto_Editor m_uc_calibx_auto = new UC_CalibX_Auto_Editor();
                    m_uc_calibx_auto.OnCancel += OnCancel;
                    m_uc_calibx_auto.Commons.DataChanged += Uc_calib_OnOk;
                    contentcontrol_calibration.Content = m_uc_calibx_auto;
                    m_uc_calibx_auto.SetContext(context, step_params_calibration);
                    grid_bottom.Visibility = Visibility.Collapsed;
                    break;

                case EWavelengthCalibrationMethod.automatic_two_pass:
                    // The two-pass control has no buttons of its own, so the bottom bar is shown.
                    // Its RunFinished event re-enables the window after button_run_Click has
                    // disabled it.
                    var m_autoCalibNew = new UC_AutomaticCalibration_TwoPass();
                    m_autoCalibNew.RunFinished += OnRunProcessFinished;
                    contentcontrol_calibration.Content = m_autoCalibNew;
                    m_autoCalibNew.SetObservation(context.Observation, -1);
                    grid_bottom.Visibility = Visibility.Visible;
                    break;
            }
        }

        //**********************************************************************
        private void OnCancel(object sender, EventArgs e)
        {
            button_cancel_Click(sender, null);
        }

        //**********************************************************************
        private void OnRunProcessFinished(object sender, bool result)
        {
            // Undoes every change button_run_Click makes, so the window can be used again whatever
            // the run returned.
            Cursor = m_memorized_cursor;
            contentcontrol_calibration.IsEnabled =
            button_ok.IsEnabled =
            button_cancel.IsEnabled =
            button_run.IsEnabled = true;
        }

        //**********************************************************************
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
        }

        //**********************************************************************
        void Uc_calib_OnOk(object sender, EventArgs e)
        {
            // Shared handler for the editor's DataChanged event and for the OK button. Each branch
            // stores what the active control holds, then closes the dialog with a positive result.
            RallazoObservation obs = Commons.UiContext.Observation;

            switch (Method)
            {
                case EWavelengthCalibrationMethod.automatic:

                    // Content that is not the single-pass editor leaves the dialog open.
                    if (!(contentcontrol_calibration.Content is UC_CalibX_Auto_Editor m_uc_calibx_auto)) return;

                    break;

                case EWavelengthCalibrationMethod.automatic_two_pass:

                    var manager = contentcontrol_calibration.Content as UC_AutomaticCalibration_TwoPass;
                    var process = obs.Process as ObsProcess_Uvex;
                    // Params are created and attached when the current MethodParams is not of the
                    // two-pass type, so switching method replaces the earlier params object.
                    var par = process.ParamsUVEX.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_TwoPass;
                    if (par == null)
                    {
                        par = new ProcessStepParams_CalibrationX_TwoPass();
                        process.ParamsUVEX.CalibrationX.MethodParams = par;
                    }
                    par.AutoDetection = manager.TwoPassParameters;
                    par.ReferenceLines = manager.ReferenceLines;
                    // Earlier calibration results are replaced by an empty results object, because
                    // they no longer match the parameters just stored.
                    process.ResultsUVEX.CalibrationX = new AutoCalibrationPassResults();
                    break;
            }

            DialogResult = true;
        }

        //**********************************************************************
        void Uc_current_OnCancel(object sender, EventArgs e)
        {
            DialogResult = false;
        }

        //**********************************************************************
        private void button_run_Click(object sender, RoutedEventArgs e)
        {
            switch (Method)
            {
                case EWavelengthCalibrationMethod.automatic:

                    // Only the two-pass branch launches a computation.
                    var m_uc_calibx_auto = contentcontrol_calibration.Content as UC_CalibX_Auto_Editor;
                    break;

                case EWavelengthCalibrationMethod.automatic_two_pass:

                    var manager = contentcontrol_calibration.Content as UC_AutomaticCalibration_TwoPass;
                    if (manager == null) return;
                    // After the run starts, the cursor is saved and the window is locked.
                    // OnRunProcessFinished reverses both when the control raises RunFinished.
                    manager.Run();
                    m_memorized_cursor = Cursor;
                    Cursor = Cursors.Wait;
                    contentcontrol_calibration.IsEnabled =
                    button_ok.IsEnabled =
                    button_cancel.IsEnabled =
                    button_run.IsEnabled = false;
                    break;
            }
        }

        //**********************************************************************
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            Uc_calib_OnOk(sender, e);
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        //**********************************************************************
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // The position is saved on every move, so the next dialog opens where this one was.
            RallazoConfig.INSTANCE.WindowsCalibration_Left = (int)Left;
            RallazoConfig.INSTANCE.WindowsCalibration_Top = (int)Top;
        }

        //**********************************************************************
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width and Height can be NaN while the window is sized automatically, and casting NaN
            // to int gives no usable size.
            if (Double.IsNaN(Width) || Double.IsNaN(Height)) return;
            RallazoConfig.INSTANCE.WindowsCalibration_Width = (int)Width;
            RallazoConfig.INSTANCE.WindowsCalibration_Height = (int)Height;
            RallazoConfig.INSTANCE.WindowsCalibration_WinState = WindowState;
        }

        //**********************************************************************
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // The state is saved separately because minimizing or maximizing may not raise
            // SizeChanged with a usable Width.
            RallazoConfig.INSTANCE.WindowsCalibration_WinState = WindowState;
        }
    }
}
