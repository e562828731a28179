/*
 * Hosts one interchangeable calibration tool in a window. The user picks a source observation from
 * the current session and a calibration method, runs the tool, and can apply the resulting
 * wavelength coefficients to a copy of the observation. The window restores and stores its
 * position, size and state in the shared configuration, and rebuilds the observation list when the
 * session folder changes. Whenever the tool is replaced, the new instance is subscribed to
 * RunFinished, shown in the content control and given the current observation. This keeps the Run
 * button and cursor in step with whichever tool is active.
 */
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Algorithms.AutomaticCalibration.Results;
using MilaVio.Algorithms.AutomaticCalibration.UI;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;
using MilaVio.Observation;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.CalibX.Manual;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace MilaVio.Spectrum.Calibration
{
    /// <summary>
    /// Interaction logic for Window_AutomaticCalibration.xaml
    /// </summary>
    public partial class Window_AutomaticCalibration : Window
    {
        private RallazoImageProcess Spectrum = new RallazoImageProcess();

        private RallazoImageAcq Spectrum_2D = new RallazoImageAcq();

        private AutoCalibrationParameters CalibrationParameters = new AutoCalibrationParameters();

        private string CalibrationReferenceFilename = "";

        private LinesSet LinesSet = new LinesSet();

        private AutoCalibrationResults CalibrationResults = new AutoCalibrationResults();

        /// <summary>
        /// Observation used for calibration
        /// </summary>
        private RallazoObservation Observation { get; set; } = new RallazoObservation();
        
        /// <summary>
        /// Starts as the single-pass tool, matching SelectedIndex 0 in the XAML, because the
        /// selection handler returns early before initialization. The constructor places this
        /// first instance in ContentControl_calibration and subscribes its RunFinished.
        /// </summary>
        public IUI_Calibration m_uc_calibration = new UC_AutomaticCalibration();

        /// <summary>
        /// Holds the cursor to restore in OnRunFinished; it is overwritten with the cursor in place
        /// each time Run is clicked.
        /// </summary>
        private Cursor m_old_cursor = Cursors.Cross;

        /// <summary>
        /// While false, closing the window only hides it, so the same instance and its selected
        /// tool survive to be shown again.
        /// </summary>
        public bool CanCloseWindow;

        public Window_AutomaticCalibration()
        {
            Left = RallazoConfig.INSTANCE.WindowsGlobalCalibration_Left;
            Top = RallazoConfig.INSTANCE.WindowsGlobalCalibration_Top;

            // A stored coordinate below -2000 is treated as invalid and replaced by 200, so the
            // window does not open far off screen; a stored Left of -5000 becomes 200.
            if (Left < -2000)
            {
                Left = 200;
            }

            if (Top < -2000)
            {
                Top = 200;
            }

            // Width and height are applied only when positive, so a zero stored value leaves the
            // size given by the XAML.
            if (RallazoConfig.INSTANCE.WindowsGlobalCalibration_Width > 0)
            {
                this.Width = RallazoConfig.INSTANCE.WindowsGlobalCalibration_Width;
            }

            if (RallazoConfig.INSTANCE.WindowsGlobalCalibration_Height > 0)
            {
                this.Height = RallazoConfig.INSTANCE.WindowsGlobalCalibration_Height;
            }

            WindowState = RallazoConfig.INSTANCE.WindowsGlobalCalibration_WinState;

            InitializeComponent();

            m_uc_calibration.RunFinished += OnRunFinished;
            this.ContentControl_calibration.Content = m_uc_calibration;

            // ---
            RallazoRunningContext.Instance.OnSessionFolderChanged += OnSessionFolderChanged;

            // Fills the observation list at startup. No observation is handed to the tool here;
            // that happens when the user picks one.
            UpdateSourceObservation();
        }

        private void LoadStrings()
        {
            button_run.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
        }

        private void OnSessionFolderChanged(object source, string folder)
        {
            UpdateSourceObservation();
        }

        private void uc_display_Drop(object sender, DragEventArgs e)
        {
        }

        private void UpdateSourceObservation()
        {
            // Each item carries its observation in DataContext, which the selection handler reads
            // back. Clearing first keeps a refresh from duplicating entries.
            this.combo_source_observation.Items.Clear();

            foreach (string observname in RallazoRunningContext.Instance.Session.OBSERVATIONS.Keys)
            {
                ComboBoxItem comboboxitem = new ComboBoxItem()
                {
                    Content = observname,
                    DataContext = RallazoRunningContext.Instance.Session.OBSERVATIONS[observname]
                };

                this.combo_source_observation.Items.Add(comboboxitem);
            }
        }

        private void combo_source_observation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem comboitem = combo_source_observation.SelectedItem as ComboBoxItem;

            // SelectedItem is null when a refresh clears the list; the observation chosen last
            // then stays in use.
            if (comboitem == null)
                return;

            this.Observation = comboitem.DataContext as RallazoObservation;

            m_uc_calibration.SetObservation(Observation, -1);
        }

        private void combobox_calibration_process_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The XAML sets the initial selection during InitializeComponent, which fires this
            // handler before the window is ready.
            if (!this.IsInitialized) return;

            switch (this.combobox_calibration_process.SelectedIndex)
            {
                case 0: // -- Automatic calibration
                    m_uc_calibration = new UC_AutomaticCalibration();
                    break;

                case 1: // -- Two pass Automatic calibration
                    m_uc_calibration = new UC_AutomaticCalibration_TwoPass();
                    break;

                case 2: // -- Manual calibration
                    m_uc_calibration = new UC_CalibXManualTool();
                    break;
                    
                case 3: // -- Reversed automatic calibration
                    m_uc_calibration = new UC_ReversedAutomaticCalibration();
                    break;
            }

            // Each new tool needs its own subscription; without it, the tool's runs would never
            // re-enable the Run button.
            m_uc_calibration.RunFinished += OnRunFinished;

            this.ContentControl_calibration.Content = m_uc_calibration;

            // Handing over the current observation keeps the chosen observation when the user
            // switches method.
            m_uc_calibration.SetObservation(Observation, -1);
        }

        private void Button_run_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled and the cursor shows waiting until the active tool raises
            // RunFinished.
            m_uc_calibration.Run();

            this.button_run.IsEnabled = false;
            m_old_cursor = this.Cursor;
            Cursor = Cursors.Wait;
        }

        private void OnRunFinished(object sender, bool result)
        {
            this.button_run.IsEnabled = true;
            Cursor = m_old_cursor;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!CanCloseWindow)
            {
                e.Cancel = true;
                Visibility = Visibility.Hidden;
            }
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            if (Observation == null)
                return;
            
            double[] coefficients;
            double rms;

            // Nothing happens when the active tool has no coefficients to offer. The rms value
            // travels with them into the manual parameters.
            if (!m_uc_calibration.GetCalibrationCoefficients(out coefficients, out rms))
                return;

            if (MessageBox.Show("This will replace observation calibration parameters by manual coefficients.\nDo you want to continue ?", "Warning", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            bool changed = false;

            // The source observation is left untouched. A duplicate with its process parameters is
            // made under the source name followed by the current month, day, hour, minute and
            // second (MMdd_HHmmss), and only that copy is changed and saved.
            RallazoObservation new_obs = Observation.Duplicate(Observation.Name + DateTime.Now.ToString("MMdd_HHmmss"), true, duplicateProcessParams: true);

            // Only Alpy600, Lisa and Uvex processes are switched to manual calibration. For any
            // other type the method returns before saving, so the duplicate is not written.
            switch (new_obs.Process.ProcessIdentifier.Type)
            {
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                    ObsProcess_Alpy600 process_alpy = new_obs.Process as ObsProcess_Alpy600;
                    process_alpy.ParamsAlpy.CalibrationX.Method = EWavelengthCalibrationMethod.manual;
                    process_alpy.ParamsAlpy.CalibrationX.MethodParams = new ProcessStepParams_CalibX_manual(coefficients, rms);

                    changed = true;
                    break;

                case ERallazoProcessType.Uvex:
                    ObsProcess_Uvex process_uvex = new_obs.Process as ObsProcess_Uvex;
                    process_uvex.ParamsUVEX.CalibrationX.Method = EWavelengthCalibrationMethod.manual;
                    process_uvex.ParamsUVEX.CalibrationX.MethodParams = new ProcessStepParams_CalibX_manual(coefficients, rms);

                    changed = true;
                    break;

                case ERallazoProcessType.eShel:
                case ERallazoProcessType.Whoppshel:
                    MessageBox.Show("eShel/Whoppshel are not managed by this tool");
                    return;

                case ERallazoProcessType.Polarimetry:
                    return;

                default:
                    return;
            }

            if (changed)
                new_obs.Save();
        }

        private void button_refresh_observations_Click(object sender, RoutedEventArgs e)
        {
            UpdateSourceObservation();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            RallazoConfig.INSTANCE.WindowsGlobalCalibration_Left = (int)this.Left;
            RallazoConfig.INSTANCE.WindowsGlobalCalibration_Top = (int)this.Top;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width and Height are NaN while the window sizes itself automatically, so nothing is
            // recorded until they hold real values.
            if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
                return;
            // The int cast truncates the sizes to whole units.
            RallazoConfig.INSTANCE.WindowsGlobalCalibration_Width = (int)this.Width;
            RallazoConfig.INSTANCE.WindowsGlobalCalibration_Height = (int)this.Height;
            RallazoConfig.INSTANCE.WindowsGlobalCalibration_WinState = this.WindowState;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Keeps the stored state current on minimize or maximize, which need not change the
            // Width and Height properties.
            RallazoConfig.INSTANCE.WindowsGlobalCalibration_WinState = this.WindowState;
        }

    }
}
