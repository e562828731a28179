/*
 * Lets the user set an observation's wavelength calibration coefficients and then apply that
 * calibration. The coefficients can come from a manual or automatic calibration view or be typed
 * in directly. SetSource binds the observation to the child views and the basket panel, and
 * restores the stored method from the observation's spectrometry process params. Any coefficient
 * change switches the method to manual, stores the values as ProcessStepParams_DispersionManual,
 * saves, resets the calibWavelength status and raises StatusChanged. Applying runs on a
 * BackgroundWorker that loads the calibWavelength input, computes the dispersion and ends the
 * process; the UI thread then shows the resulting image's profile in the free desk.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Dispersion;
using MilaVio.Common.Tools.Output;
using MilaVio.Observation.Process.Params;
using MilaVio.Common.Log;
using MilaVio.Observation.Stats;
using MilaVio.Resources.Localization;
using System.ComponentModel;

namespace MilaVio.Observation.Process.Dispersion
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibrationWavelength.xaml
    /// </summary>
    public partial class UC_CalibrationWavelength : UserControl
    {
        #region Members

        /// <summary>
        /// Views shown in VIEWER_CONTAINER: m_ucCalibration when the automatic radio button is not
        /// checked, m_ucCalibAuto when it is, and m_ucProfil after a successful apply. The first
        /// two report fitted coefficients through CoefficientsChanged, which the constructor wires
        /// to OnCoefChanged.
        /// </summary>
        private UserControl_ViewCalibrationX m_ucCalibration = new UserControl_ViewCalibrationX();
        private UC_DispersionAuto m_ucCalibAuto = new UC_DispersionAuto();
        private UserControl_WorkshopProfil m_ucProfil = new UserControl_WorkshopProfil();

        /// <summary>
        /// Gestion de l'accès aux conteneurs
        /// </summary>
        public UserControl_FreeDesk VIEWER_CONTAINER
        {
            get{ return m_freeDesk;}
            // The setter also gives the desk to the basket panel as its ClientFrame, so both use
            // the same container. It must be set before a calibrate click or a finished apply,
            // since both call SetContent on it.
            set
            {
                m_freeDesk = value;
                uc_basketMain.ClientFrame = value;
            }
        }

        UserControl_FreeDesk m_freeDesk;
        /// <summary>
        /// Kept as a single instance so SetSource can remove the same delegate from the previous
        /// observation before subscribing the new one.
        /// </summary>
        AccessEventHandler m_observationAccessibilityChangedEventHandler;


         /// <summary>
        /// Source de la vue
        /// </summary>
        RallazoObservation OBSERVATION
        {
            get;
            set;
        }

        /// <summary>
        /// Null when there is no observation or its params are not spectrometry params. SetSource
        /// and the handlers dereference it directly, so they require a spectrometry observation.
        /// </summary>
        private ProcessParams_Spectrometry ProcessParam
        {
            get
            {
                if (OBSERVATION == null)
                    return null;
                return OBSERVATION.ProcessParams as ProcessParams_Spectrometry;
            }
        }

        #endregion

        public event System.EventHandler StatusChanged;

        #region Constructor

        public UC_CalibrationWavelength()
        {
            // Source
            OBSERVATION = new RallazoObservation();
            // The default observation from the line above is not subscribed here. SetSource
            // subscribes only when it receives a different instance.
            m_observationAccessibilityChangedEventHandler = new AccessEventHandler(OnObservationAccessibilityChanged);

            InitializeComponent();

            m_ucCalibration.CoefficientsChanged += OnCoefChanged;
            m_ucCalibAuto.CoefficientsChanged += OnCoefChanged;

            // The basket panel takes the list box's background so the two look like one area.
            uc_basketMain.Background = listbox_basket.Background;

            LoadStrings();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // No rebinding while hidden. Otherwise SetSource runs again with the current
            // observation, which refreshes the child views, the basket panel and the radio
            // buttons.
            if (IsVisible == false)
                return;
            SetSource(OBSERVATION);
        }

        #endregion

        private void NotifyStatusChanged()
        {
            // The calibWavelength status is reset because new coefficients make any earlier result
            // of this step out of date. StatusChanged is raised with null event args.
            OBSERVATION.ProcessResults.STATUS_MGR.Reset(ERallazoProcessStep.calibWavelength);
            OBSERVATION.Save();
            if (StatusChanged != null)
            {
                StatusChanged(this, null);
            }
        }

        #region String Management

        private void LoadStrings()
        {
            button_calibrate.Content = RallazoStrings.UC_ProcessWavelength_buttonCalibrate;
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderWavelength;
        }
        #endregion

        #region Data

        public void SetSource(RallazoObservation p_inObs)
        {
            if (OBSERVATION != p_inObs)
            {
                if (OBSERVATION != null)
                    OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler;
                OBSERVATION = p_inObs;
                OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_observationAccessibilityChangedEventHandler;
            }

            m_ucCalibration.SetSource(p_inObs);
            m_ucCalibAuto.SetSource(p_inObs);

            // The basket panel gets the main basket's stacked image as its input and the main
            // basket's calibWavelength image as its output.
            uc_basketMain.SetSource(p_inObs, GetImageName(true, false), GetImageName(false, false), ERallazoProcessStep.calibWavelength);

            // Only the manual branch shows uc_coefs. It fills uc_coefs only when MethodParams
            // really is ProcessStepParams_DispersionManual. The automatic branch leaves the
            // visibility of uc_coefs as it was.
            if (ProcessParam.CalibrationX.Method == ProcessStepParams_Dispersion.EMethod_CalibCoef.automatic)
            {
                radiobutton_automatic.IsChecked = true;
            }
            else
            {
                radiobutton_manual.IsChecked = true;
                uc_coefs.Visibility = Visibility.Visible;
                var tmp = ProcessParam.CalibrationX.MethodParams as ProcessStepParams_DispersionManual;
                if (tmp != null)
                    uc_coefs.SetSource(tmp.CalibCoef);
            }

        }
        #endregion

        #region Handling External Events

        #region Events
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // Events that arrive before initialization are dropped. The control update is posted
            // to the UI thread, so it runs there whatever thread raised the event.
            if (this.IsInitialized)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    uc_basketMain.IsEnabled = args.Accessible;
                    button_calibrate.IsEnabled = args.Accessible;
                    uc_coefs.IsEnabled = args.Accessible;
                }));
            }

        }
        #endregion

        #endregion

        #region Misc
        /// <summary>
        /// Chooses the calib basket when p_Calib is true, else the main basket. p_source picks the
        /// stacked step, otherwise calibWavelength: (true, false) gives the main stacked image and
        /// (false, false) the main calibWavelength image. The index is always passed as -1.
        /// </summary>
        FileInfo GetImageName(bool p_source, bool p_Calib)
        {
            RallazoBasket ldBasket;
            if(p_Calib)
                ldBasket = OBSERVATION.Baskets.GetBasket_CalibObject();
            else
                ldBasket = OBSERVATION.Baskets.GetBasket_MainObject();
            
            ERallazoProcessStep eStep;
            if(p_source)
                eStep = ERallazoProcessStep.stacked;
            else
                eStep = ERallazoProcessStep.calibWavelength;
            
            return RallazoProcessStep.GetFileInfo(OBSERVATION.Name, ldBasket.Header, eStep, -1);
        }
        #endregion

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every visibility change, on hide as well as on show.
            uc_coefs.UpdateCalibText();
            uc_basketMain.UpdateUI();
        }

        private RallazoImageProcess GetImage(bool p_source, bool p_Calib)
        {
            // Returns null when the observation has no main basket. Otherwise it looks the image
            // up in the library by file name only (FileInfo.Name, not the full path) and returns
            // whatever the out parameter holds.
            if (OBSERVATION.Baskets.GetBasket_MainObject() == null)
                return null;

            RallazoImageProcess limage_in;
            RallazoImageLibrary.Instance.GetImage(GetImageName(p_source, p_Calib).Name, out limage_in);
            return limage_in;
        }

        #region Handling Events
        private void OnCoefChanged(object sender, CalibXCoefChangedEventArgs e)
        {
            // Coefficients fitted in either calibration view are stored as explicit values, so the
            // method becomes manual. Save runs here and again inside NotifyStatusChanged.
            ProcessParam.CalibrationX.Method = ProcessStepParams_Dispersion.EMethod_CalibCoef.manual;
            ProcessParam.CalibrationX.MethodParams = new ProcessStepParams_DispersionManual(e.Coefs);

            uc_coefs.SetSource(e.Coefs);

            OBSERVATION.Save();
            NotifyStatusChanged();
        }

        private void uc_coefs_CoefficientChanged(object sender, CalibXCoefChangedEventArgs e)
        {
            ProcessParam.CalibrationX.Method = ProcessStepParams_Dispersion.EMethod_CalibCoef.manual;
            ProcessParam.CalibrationX.MethodParams = new ProcessStepParams_DispersionManual(e.Coefs);
            OBSERVATION.Save();

            // The child views are rebound so they re-read the coefficients typed into uc_coefs
            // from the observation.
            m_ucCalibration.SetSource(OBSERVATION);
            m_ucCalibAuto.SetSource(OBSERVATION);

            NotifyStatusChanged();

        }
        
        private void button_calibrate_Click(object sender, RoutedEventArgs e)
        {
            // Without a calib basket the click does nothing. The desk title uses the calib
            // basket's stacked file name.
            RallazoBasket ldBasket = OBSERVATION.Baskets.GetBasket_CalibObject();
            if (ldBasket == null)
                return;

            UserControl view;
            // A null IsChecked counts as unchecked, so the manual view opens.
            if (radiobutton_automatic.IsChecked == null || radiobutton_automatic.IsChecked.Value == false)
            {
                view = m_ucCalibration;

            }
            else
            {
                view = m_ucCalibAuto;
            }
            VIEWER_CONTAINER.SetContent(view,
                String.Format(RallazoStrings.FreeDesk_CalibrationX,
                OBSERVATION.Name,
                RallazoProcessStep.GetFileInfo(OBSERVATION.Name, ldBasket.Header, ERallazoProcessStep.stacked, -1).Name));
        }
        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            if (OBSERVATION == null)
                return;

            // If StartProcess returns false, no worker starts. The process object is passed to
            // Compute, which calls EndProcess.
            var pProcess = OBSERVATION.GetComputeProcess(true);

            if (pProcess.StartProcess() == false)
                return;


            var worker = new BackgroundWorker();
            worker.DoWork += Compute;
            worker.RunWorkerCompleted += ProcessFinished;
            
            worker.RunWorkerAsync(pProcess);

        }
        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread gets the configured language so that localized log messages match
            // the UI.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = Config.RallazoConfig.INSTANCE.Language;
            var pProcess = (ObsProcess_Alpy600)e.Argument;

            try
            {
                // The steps run in order: dispersion is computed only after the calibWavelength
                // input loads. Each failure is logged and sets Result to false, and exceptions go
                // to the observation's tracer.
                if (pProcess.LoadProcessedImage(ERallazoProcessStep.calibWavelength) == false)
                {
                    RallazoLogger.LogInfo(String.Format(RallazoStrings.LoadImageForProcessFailed, ERallazoProcessStep.calibWavelength), LogLevel.Basic, true);
                    e.Result =  false;
                }
                else if (pProcess.ProcessDispersion(true) == false)
                {
                    RallazoLogger.LogInfo(RallazoStrings.UC_CalibRI_Process_ApplyDispersion_Failure, LogLevel.Basic, true);
                    e.Result =  false;
                }
                else
                    e.Result =  true;
            }
            catch (Exception ei)
            {
                pProcess.OBSERVATION.ProcessResults.TRACER.Error(string.Format(RallazoStrings.ProcessFailure,
                    RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.calibWavelength),
                    ei.Message), LogLevel.Basic, true);
                e.Result =  false;
            }

            // Placed after the try/catch so EndProcess pairs with StartProcess whether the steps
            // succeeded, failed or threw.
            pProcess.EndProcess();
        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result is a bool set on every path of Compute. The cast and the UI work are posted
            // to the dispatcher because they touch controls.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                ProcessFinished((bool)e.Result);
            }));
        }
        private void ProcessFinished(bool p_result)
        {
            // The basket panel is always refreshed. Only on success is the profile cleared and the
            // main basket's calibWavelength image shown at index 0, under a title with the
            // observation and file names.
            uc_basketMain.UpdateUI();
            if(p_result){
                m_ucProfil.RemoveAll();
            FileInfo tmp = GetImageName(false, false);
            m_ucProfil.AddImage(GetImage(false, false) , 0, tmp.Name , true);
            VIEWER_CONTAINER.SetContent(m_ucProfil, String.Format(RallazoStrings.FreeDesk_CalibrationX, OBSERVATION.Name, tmp.Name));
            }

        }


        private void checkbox_spline_Click(object sender, RoutedEventArgs e)
        {

        }

        private void uc_basketMain_ComputeClicked(object sender, EventArgs e)
        {
            // The basket panel's compute button reuses the apply path, with null event args.
            button_apply_Click(sender, null);
        }

        private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the selection at once, so the list never keeps an item selected.
            listbox_basket.SelectedIndex = -1;
        }
        #endregion

        private void radiobutton_automatic_Click(object sender, RoutedEventArgs e)
        {
            // The handler reads only radiobutton_automatic, so it covers both directions. bNotify
            // turns false when the stored method already matches, so a repeated click neither
            // saves nor resets the status.
            bool bNotify = true;
            if (radiobutton_automatic.IsChecked.Value == true)
            {
                if (ProcessParam.CalibrationX.Method == ProcessStepParams_Dispersion.EMethod_CalibCoef.automatic)
                {
                    bNotify = false;
                }
                else
                {
                    uc_coefs.Visibility = Visibility.Hidden;
                    ProcessParam.CalibrationX.Method = ProcessStepParams_Dispersion.EMethod_CalibCoef.automatic;
                    // The automatic params come from the running context's spectrometry defaults
                    // through Duplicate().
                    ProcessParam.CalibrationX.MethodParams = RallazoRunningContext.Instance.PARAMS_SPECTRO.CalibrationX.MethodParams.Duplicate();
                }
            }
            else
            {
                if (ProcessParam.CalibrationX.Method == ProcessStepParams_Dispersion.EMethod_CalibCoef.manual)
                {
                    bNotify = false;
                }
                else
                {
                    uc_coefs.Visibility = Visibility.Visible;
                    ProcessParam.CalibrationX.Method = ProcessStepParams_Dispersion.EMethod_CalibCoef.manual;
                    // Manual mode starts with an empty coefficient array and shows uc_coefs for
                    // entry. uc_coefs is not given a new source here.
                    ProcessParam.CalibrationX.MethodParams = new ProcessStepParams_DispersionManual(new double[0]);
                }

            }
            if (bNotify)
            {
                // The child views are rebound so they pick up the new method before the status
                // reset and the StatusChanged event.
                OBSERVATION.Save();
                m_ucCalibration.SetSource(OBSERVATION);
                m_ucCalibAuto.SetSource(OBSERVATION);
                NotifyStatusChanged();
            }

        }

    }

    /// <summary>
    /// Carries coefficients from the calibration views and the coefficients box. Coefs starts as an
    /// empty array, but the constructor replaces it with the caller's array reference as is.
    /// </summary>
    public class CalibXCoefChangedEventArgs : EventArgs
    {
        public Double[] Coefs = new Double[0];

        public CalibXCoefChangedEventArgs(Double[] p_arCoef)
        {
            Coefs = p_arCoef;
        }
    }
}
