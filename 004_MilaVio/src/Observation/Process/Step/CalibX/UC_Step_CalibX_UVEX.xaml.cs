/*
 * Runs the wavelength (X) calibration step page for one observation and order. It shows the main
 * object and calibration basket images, lets the user choose automatic two-pass, set-line or
 * manual calibration, and opens the matching editor or starts a computation. SetContext loads the
 * per-order step parameters and checks the matching radio button, then Refresh rebinds the image
 * panels, the RMS label and the calibrate button. Changing the method builds new parameters from
 * the memorized ones in m_dic_parameters, stores them, resets the step status and saves.
 * Computations run on a BackgroundWorker, and the result is shown on the dispatcher thread as a
 * profile annotated with reference lines.
 */
using Microsoft.Win32;
using OxyPlot;
using MilaVio.Common;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Img.WorkingTools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Step.CalibX.Manual;
using MilaVio.Observation.Process.Step.CalibX.SetLine;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour UC_Step_CalibX_UVEX.xaml
    /// </summary>
    public partial class UC_Step_CalibX_UVEX : UserControl, IUiObsCommons
    {
        /// <summary>
        /// Profile viewer reused for every finished computation: it is cleared with RemoveAll
        /// before the new spectrum is added, then shown through Commons.Viewer.
        /// </summary>
        private UserControl_WorkshopProfil m_ucProfil = new UserControl_WorkshopProfil();
        /// <summary>
        /// Manual calibration tool, rebound to the observation and current order in SetContext and
        /// after switching to manual; its CoefficientsChanged event is wired to OnCoefChanged in
        /// the constructor, and it is shown in the viewer when calibrate is clicked in manual mode.
        /// </summary>
        private UC_CalibXManualTool m_ucManualCalibX = new UC_CalibXManualTool();
        /// <summary>
        /// Image workshop that gets m_ucwt_calibx_display added as a tool in the constructor.
        /// </summary>
        private UserControl_WorkshopImage m_ucImage = new UserControl_WorkshopImage();
        private UCWT_CalibX_Display m_ucwt_calibx_display = new UCWT_CalibX_Display();

        /// <summary>
        /// Created once in the constructor with the accessibility callback; the Commons setter
        /// never replaces this instance.
        /// </summary>
        private UcCommons m_commons;
        public UcCommons Commons
        {
            get { return m_commons; }
            // Only the Viewer of the assigned value is copied into the existing m_commons, and it
            // becomes the ClientFrame of both image panels; the rest of the assigned object,
            // including its UiContext, is not kept.
            set
            {
                m_commons.Viewer = value.Viewer;
                uc_calibration.ClientFrame = uc_object.ClientFrame = value.Viewer;
            }
        }

        /// <summary>
        /// Basket of the running computation, set in Process before the worker starts and read
        /// afterwards by Compute on the worker thread and by ProcessFinished.
        /// </summary>
        private BasketId m_process_basket_identifier = null;

        /// <summary>
        /// Single-order calibration parameters for the current order; null until SetContext
        /// succeeds, and replaced whenever the user switches method.
        /// </summary>
        private ProcessStepParams_CalibrationX_SingleOrder ParamsCalibX { get; set; }

        /// <summary>
        /// Gives echelleCalibX for echelle processes, calibX otherwise, and unknown when no
        /// observation is loaded; used to fetch parameters, reset status and configure the image
        /// panels.
        /// </summary>
        private Common.ERallazoProcessStep ProcessStepType
        {
            get
            {
                if (Commons.UiContext.Observation == null) return ERallazoProcessStep.unknown;
                return Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle() ? ERallazoProcessStep.echelleCalibX : ERallazoProcessStep.calibX;
            }
        }

        /// <summary>
        /// Holds one slot per method. The constructor adds all three keys with null values, so the
        /// Memorized properties never hit a missing key but return null until a slot is filled; the
        /// whole dictionary is passed to GetCalibrationDefaultParameters when the method changes.
        /// </summary>
        Dictionary<EWavelengthCalibrationMethod, ProcessStepParams> m_dic_parameters = new Dictionary<EWavelengthCalibrationMethod, ProcessStepParams>(3);
        /// <summary>
        /// Paramètres mémorisés lorsque la méthode deux passes est choisie. Les fonctions qui accèdent à cette propriété sont donc exécutées lorsque les deux
        /// image de références sont correctement choisies.
        /// </summary>
        private ProcessStepParams_CalibrationX_TwoPass MemorizedParams_TwoPass { get { return (ProcessStepParams_CalibrationX_TwoPass)m_dic_parameters[EWavelengthCalibrationMethod.automatic_two_pass]; } set { m_dic_parameters[EWavelengthCalibrationMethod.automatic_two_pass] = value; } }
        /// <summary>
        /// Paramètres mémorisés lorsque la méthode manuelle est choisie depuis cette page. Les fonctions qui accèdent à cette propriété sont donc exécutées lorsque le
        /// les valeurs de coefficients annoncés sont valides.
        /// </summary>
        private ProcessStepParams_CalibrationX_SetLine MemorizedParams_Offset{ get { return (ProcessStepParams_CalibrationX_SetLine)m_dic_parameters[EWavelengthCalibrationMethod.set_line]; } set { m_dic_parameters[EWavelengthCalibrationMethod.set_line] = value; } }
        /// <summary>
        /// Paramètres mémorisés lorsque la méthode associée à cette page est choisie. Les fonctions qui accèdent à cette propriété sont donc exécutées lorsque
        /// l'utilisateur choisi de ne pas sélectionner la méthode par décalage.
        /// </summary>
        private ProcessStepParams_CalibX_manual MemorizedParams_Manual { get { return (ProcessStepParams_CalibX_manual)m_dic_parameters[EWavelengthCalibrationMethod.manual]; } set { m_dic_parameters[EWavelengthCalibrationMethod.manual] = value; } }


        public UC_Step_CalibX_UVEX()
        {
            // The accessibility callback is registered here, so OnObservationAccessibilityChanged
            // may arrive before InitializeComponent; that handler checks IsInitialized for this
            // reason.
            m_commons = new UcCommons(new AccessEventHandler(OnObservationAccessibilityChanged));

            m_dic_parameters.Add(EWavelengthCalibrationMethod.automatic_two_pass, null);
            m_dic_parameters.Add(EWavelengthCalibrationMethod.set_line, null);
            m_dic_parameters.Add(EWavelengthCalibrationMethod.manual, null);

            InitializeComponent();

            m_ucImage.AddTools(m_ucwt_calibx_display, true, false, true);
            m_ucManualCalibX.CoefficientsChanged += OnCoefChanged;


            // Named XAML elements such as listbox_basket, uc_object and uc_calibration exist only
            // after InitializeComponent, so the background copy must follow it.
            uc_object.Background = listbox_basket.Background;
            uc_calibration.Background = listbox_basket.Background;

            LoadStrings();
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Skipped while hidden; otherwise re-applies the current context with the stored
            // parameters, whose value SetContext ignores anyway.
            if (!IsVisible) return;

            SetContext(Commons.UiContext, ParamsCalibX);
        }

        private void NotifyStatusChanged()
        {
            // Resets the status of this page's step type so it is seen as needing recomputation,
            // saves the observation, then notifies listeners; it needs a loaded observation.
            Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ProcessStepType);
            Commons.UiContext.Observation.Save();
            Commons.NotifyDataChanged(null);
        }

        /// <summary>
        /// Chargement des textes.
        /// </summary>
        void LoadStrings()
        {
            button_calibrate.Content = RallazoStrings.UC_ProcessWavelength_buttonCalibrate;
            radiobutton_automatic.Content = RallazoStrings.Automatic;
            radiobutton_manual.Content = RallazoStrings.Manual;
            radiobutton_setline.Content = RallazoStrings.SetLine;
            groupbox_parameters.Header = RallazoStrings.Parameters;
        }

        public override string ToString()
        {
            // Returns the localized wavelength header instead of the type name.
            return RallazoStrings.UC_Process_HeaderWavelength;
        }

        /// <summary>
        /// Changement du context ui.
        /// </summary>
        /// <param name="context">Context, doit être un UiContext_Observation.</param>
        /// <param name="not_used">Non utilisé.</param>
        public void SetContext(UiContext_Observation context, object not_used)
        {
            // The context must be assigned first because every later call, including
            // ProcessStepType, reads Commons.UiContext.
            Commons.UiContext = context;
            m_ucManualCalibX.SetObservation(Commons.UiContext.Observation, Commons.UiContext.Order.Order);

            // If the stored step is not single-order parameters the cast yields null, and the
            // method stops without touching the radio buttons or refreshing.
            ParamsCalibX = Commons.UiContext.Observation.Process.Params.GetStep(Commons.UiContext.Order.Order, ProcessStepType, true) as ProcessStepParams_CalibrationX_SingleOrder;

            if (ParamsCalibX == null) return;

            // Setting IsChecked from code raises Checked but not Click, so
            // radiobutton_automatic_Click does not run here and the stored parameters are not
            // rewritten.
            switch (ParamsCalibX.Method)
            {
                case EWavelengthCalibrationMethod.manual:
                    radiobutton_manual.IsChecked = true;
                    break;

                case EWavelengthCalibrationMethod.automatic_two_pass:
                    radiobutton_automatic.IsChecked = true; 
                    break;

                case EWavelengthCalibrationMethod.set_line:
                    radiobutton_setline.IsChecked = true;
                    break;
            }

            Refresh();
        }

        public void Refresh()
        {
            RallazoObservation obs = Commons.UiContext.Observation;
            // Nothing to show without an observation.
            if (obs == null) return;

            BasketHeader source_header = obs.Baskets.GetBasket_MainObject().Header;
            BasketHeader calibration_header = obs.Baskets.GetBasket_CalibObject().Header;

            m_ucManualCalibX.Refresh();

            // GetImageName(true, ...) picks the stacked input and GetImageName(false, ...) the
            // calibX output; the second argument chooses the calibration basket instead of the
            // main object.
            uc_object.SetSource(obs, source_header.Name, GetImageName(true, false), true, GetImageName(false, false), true, ProcessStepType);
            // Path of the stacked calibration image, kept to test below whether it exists on disk.
            FileInfo info = GetImageName(true, true);
            uc_calibration.SetSource(obs, calibration_header.Name, info, true, GetImageName(false, true), true, ProcessStepType);


            // RMS is shown only for UVEX results: zero is displayed as "-", otherwise up to three
            // decimals, so 0.04567 becomes "0.046".
            ProcessResults_Uvex results = obs.Process.Results as ProcessResults_Uvex;
            if (results != null)
            {
                double rms = results.CalibrationX.RMS;
                label_RMS.Content = rms != 0 ? rms.ToString("0.###") : "-";
            }

            // Vérifie la disponibilité de la calibration si la méthode demandée n'est pas manuelle.
            if (ParamsCalibX.Method != EWavelengthCalibrationMethod.manual)
            {
                button_calibrate.IsEnabled = System.IO.File.Exists(info.FullName);
            }
            else
            {
                button_calibrate.IsEnabled = true;
            }

        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // The named controls are created by InitializeComponent, so calls arriving earlier are
            // ignored.
            if (!IsInitialized) return;

            // The event may come from another thread, so the control changes are queued on the UI
            // dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // A single flag enables or disables the two panels, the button and all three radio
                // buttons together.
                uc_object.IsEnabled = uc_calibration.IsEnabled = button_calibrate.IsEnabled = radiobutton_automatic.IsEnabled = radiobutton_manual.IsEnabled = radiobutton_setline.IsEnabled = args.Accessible;
            }));
        }

        private FileInfo GetImageName(bool p_source, bool is_calibration)
        {
            // The main object basket is the default and is swapped for the calibration basket when
            // is_calibration is set; p_source picks the stack step, otherwise the calibX result.
            RallazoBasket basket = Commons.UiContext.Observation.Baskets.GetBasket_MainObject();
            if (is_calibration) basket = Commons.UiContext.Observation.Baskets.GetBasket_CalibObject();
            ERallazoProcessStep step = p_source ? ERallazoProcessStep.stack : ERallazoProcessStep.calibX;
            FileInfo file_info = null;
            // Echelle processes include the current order in the filename, others use the overload
            // without it; for example (false, true) gives the calibX output of the calibration
            // basket.
            if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle()) file_info = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(basket.Header.Id, step, -1, Commons.UiContext.Order.Order));
            else file_info = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(basket.Header.Id, step, -1));

            return file_info;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both panels are refreshed on every visibility change, whether the page is shown or
            // hidden.
            uc_object.Refresh();
            uc_calibration.Refresh();
        }

        private RallazoImageProcess GetImage(bool p_source, bool p_Calib)
        {
            // Returns null when there is no main object basket; otherwise the image is looked up
            // in the shared library by full path.
            if (Commons.UiContext.Observation.Baskets.GetBasket_MainObject() == null) return null;
            RallazoImageProcess image;
            RallazoImageLibrary.Instance.GetImage(GetImageName(p_source, p_Calib).FullName, out image);

            return image;
        }

        private void OnCoefChanged(object sender, EventArgs e)
        {
            CalibXCoefChangedEventArgs args = e as CalibXCoefChangedEventArgs;

            // A coefficient change from the manual tool forces the manual method and stores its
            // coefficients and RMS as the new method parameters.
            ParamsCalibX.Method = EWavelengthCalibrationMethod.manual;
            ParamsCalibX.MethodParams = new ProcessStepParams_CalibX_manual(args.Coefs, args.RMS);

            // The observation is saved here and saved again inside NotifyStatusChanged after the
            // step status is reset.
            Commons.UiContext.Observation.Save();
            NotifyStatusChanged();
        }

        private void OnParamsAutoChanged(object sender, EventArgs e)
        {
        }

        private void uc_coefs_CoefficientChanged(object sender, CalibXCoefChangedEventArgs e)
        {
            // Same parameter update as OnCoefChanged, but it rebinds the manual tool and notifies
            // without resetting the status or saving.
            ParamsCalibX.Method = EWavelengthCalibrationMethod.manual;
            ParamsCalibX.MethodParams = new ProcessStepParams_CalibX_manual(e.Coefs, e.RMS);

            m_ucManualCalibX.SetObservation(Commons.UiContext.Observation, Commons.UiContext.Order.Order);

            Commons.NotifyDataChanged(null);
        }

        private void button_calibrate_Click(object sender, RoutedEventArgs e)
        {
            RallazoObservation obs = Commons.UiContext.Observation;

            // Nothing happens without a calibration basket; the branches below follow the stored
            // method, except the last one, which reads the manual radio button.
            if (obs.Baskets.GetBasket_CalibObject() == null) return;

            if (ParamsCalibX.Method == EWavelengthCalibrationMethod.automatic_two_pass)
            {
                Window_AutomaticCalibrationEditor window = new Window_AutomaticCalibrationEditor();

                // Snapshot taken before the dialog so that cancelling can put the untouched
                // process back.
                ObsProcess process_orig = obs.Process.Duplicate(true, true);
                window.SetContext(EWavelengthCalibrationMethod.automatic_two_pass, Commons.UiContext);
                Nullable<bool> result = window.ShowDialog();

                // Only an explicit true from ShowDialog is accepted; false or null restores the
                // snapshot.
                if (result.HasValue && result.Value)
                {
                    // Accepted results are copied from the dialog's context by process kind:
                    // echelle copies this order's echelleCalibX parameters and the reference
                    // lines, Alpy600 and Lisa copy calibX parameters and results, UVEX only resets
                    // the status; any other type just saves and notifies.
                    if (process_orig.ProcessIdentifier.IsEchelle())
                    {
                        ProcessParams_Echelle obs_params_window = window.Commons.UiContext.Observation.Process.Params as ProcessParams_Echelle;
                        ProcessParams_Echelle obs_params_current = obs.Process.Params as ProcessParams_Echelle;

                        obs_params_current.StepParamsMgr[Commons.UiContext.Order.Order].Set(ERallazoProcessStep.echelleCalibX, obs_params_window.GetStep(Commons.UiContext.Order.Order, ERallazoProcessStep.echelleCalibX));
                        obs_params_current.CalibrationDetection.ReferencesLines = obs_params_window.CalibrationDetection.ReferencesLines;
                        obs.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.echelleCalibX);
                    }
                    else if (process_orig.ProcessIdentifier.Type == ERallazoProcessType.Alpy600 || process_orig.ProcessIdentifier.Type == ERallazoProcessType.Lisa)
                    {
                        ObsProcess_Alpy600 process_alpy = window.Commons.UiContext.Observation.Process as ObsProcess_Alpy600;
                        ObsProcess_Alpy600 current_process_alpy = obs.Process as ObsProcess_Alpy600;

                        current_process_alpy.ParamsAlpy.StepParamsMgr.Set(ERallazoProcessStep.calibX, process_alpy.ParamsAlpy.CalibrationX);
                        current_process_alpy.ResultsAlpy.CalibrationX = process_alpy.ResultsAlpy.CalibrationX;
                        obs.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.calibX);
                    }
                    else if (process_orig.ProcessIdentifier.Type == ERallazoProcessType.Uvex)
                    {
                        obs.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.calibX);
                    }

                    obs.Save();
                    Commons.NotifyDataChanged(null);
                }
                else
                {
                    obs.Process = process_orig;
                }
            }
            else if (ParamsCalibX.Method == EWavelengthCalibrationMethod.set_line)
            {
                Window_CalibX_SetLine_Tool window = new Window_CalibX_SetLine_Tool();

                // Snapshot of the process kept for restoring if the set-line dialog is cancelled.
                ObsProcess process_orig = obs.Process.Duplicate(true, true);
                ObsProcess_Uvex obs_process = obs.Process as ObsProcess_Uvex;

                // The "object" image comes from the calibration basket and the "source" image from
                // the main object basket, both from the stack step.
                string name_object = obs_process.GetFilename(obs.Baskets.GetBasket_CalibObject().Header.Id, ERallazoProcessStep.stack, -1, -1);
                RallazoImageProcess image_object;
                RallazoImageLibrary.Instance.GetImage(name_object, out image_object);

                string name_source = obs_process.GetFilename(obs.Baskets.GetBasket_MainObject().Header.Id, ERallazoProcessStep.stack, -1, -1);
                RallazoImageProcess image_source;
                RallazoImageLibrary.Instance.GetImage(name_source, out image_source);

                // The dialog is skipped only when both images are missing; with one of them it
                // still opens.
                if (image_object == null && image_source == null) return;
                window.SetSource(ParamsCalibX.MethodParams as ProcessStepParams_CalibrationX_SetLine, image_object, image_source);

                Nullable<bool> result = window.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    // Accepted set-line parameters become the method parameters, and the whole
                    // single-order block is stored under the calibX step before the status reset
                    // and save.
                    ParamsCalibX.MethodParams = window.Parameters;
                    obs.Process.Params.StepParamsMgr.Set(ERallazoProcessStep.calibX, ParamsCalibX);
                    obs.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.calibX);
                    obs.Save();
                    Commons.NotifyDataChanged(null);
                }
                else
                {
                    obs.Process = process_orig;
                }
            }
            else if (radiobutton_manual.IsChecked.HasValue && radiobutton_manual.IsChecked.Value)
            {
                // Manual mode shows the manual tool in the viewer, titled with the observation
                // name and the calibration basket's stacked image name.
                Commons.Viewer.SetContent(m_ucManualCalibX, (RallazoUiTools.TxtToLabel(string.Format(RallazoStrings.FreeDesk_CalibrationX, obs.Name, GetImageName(true, true).Name))));
            }
        }

        private void Process(BasketId basket_identifier)
        {
            // Computing needs an observation; when StartProcess returns false nothing is launched.
            if (Commons.UiContext.Observation == null) return;

            ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();
            if (!process.StartProcess()) return;

            // Stored for Compute and ProcessFinished, which read it after this method returns.
            m_process_basket_identifier = basket_identifier.Duplicate();

            // Compute runs on a background thread and ProcessFinished handles completion; the
            // process object is passed as the worker argument.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Compute;
            worker.RunWorkerCompleted += ProcessFinished;
            worker.RunWorkerAsync(process);
        }

        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread gets the configured language so localized text and number
            // formatting match the UI.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            ObsProcess process = (ObsProcess)e.Argument;
            ProcessExecContext context;
            // Echelle processes get a context that also carries the current order; both build a
            // calibX step for the stored basket.
            if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle()) context = ProcessExecContext.GetContext(ERallazoProcessStep.calibX, BasketImageId.GetId(m_process_basket_identifier), Commons.UiContext.Order);
            else context = ProcessExecContext.GetContext(ERallazoProcessStep.calibX, BasketImageId.GetId(m_process_basket_identifier));

            try
            {
                e.Result = process.ProcessStep(context);
            }
            finally
            {
                process.EndProcess();
            }
        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reading e.Result throws when e.Error is set, so the error check comes first; success
            // needs both no error and a true result, and the outcome is handled on the UI
            // dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                ProcessFinished(e.Error == null && (bool)e.Result);
            }));
        }

        private void ProcessFinished(bool p_result)
        {
            RallazoObservation obs = Commons.UiContext.Observation;
            // Picks the panel by the image class of the processed basket; other classes do
            // nothing.
            switch (m_process_basket_identifier.RallazoType.Value)
            {
                case EnumRallazoImageClass.Object:
                    uc_object.Refresh();

                    // The profile is cleared even when the computation failed.
                    m_ucProfil.RemoveAll();

                    if (p_result)
                    {
                        FileInfo object_file_info = GetImageName(false, false);
                        // The calibX result of the main object is plotted in raw ADU when
                        // KeepRawAduLevel is set, normalized otherwise.
                        m_ucProfil.AddSpectrum(GetImage(false, false), 0, object_file_info.Name, obs.Process.Params.KeepRawAduLevel ? EAduUnit.raw : EAduUnit.normalized, true);

                        Commons.Viewer.SetContent(m_ucProfil, RallazoUiTools.TxtToLabel(string.Format(RallazoStrings.FreeDesk_CalibrationX, obs.Name, object_file_info.Name)));

                        // Called directly so the newly shown profile gets the Balmer annotations
                        // and fit.
                        Uc_object_TargetImageDisplayed(this, null);
                    }

                    break;

                case EnumRallazoImageClass.Calibration:
                    uc_calibration.Refresh();

                    m_ucProfil.RemoveAll();

                    if (p_result)
                    {
                        FileInfo calibration_file_info = GetImageName(false, true);
                        // The calibX result of the calibration basket is plotted with the same ADU
                        // rule, then annotated with reference lines.
                        m_ucProfil.AddSpectrum(GetImage(false, true), 0, calibration_file_info.Name, obs.Process.Params.KeepRawAduLevel ? EAduUnit.raw : EAduUnit.normalized, true);
                        Commons.Viewer.SetContent(m_ucProfil, RallazoUiTools.TxtToLabel(string.Format(RallazoStrings.FreeDesk_CalibrationX, Commons.UiContext.Observation.Name, calibration_file_info.Name)));

                        Uc_calibration_TargetImageDisplayed(this, null);
                    }

                    break;
            }
        }

        private void checkbox_spline_Click(object sender, RoutedEventArgs e)
        {
        }

        private void radiobutton_automatic_Click(object sender, RoutedEventArgs e)
        {
            // The method comes from whichever radio button is checked, tested in the order
            // automatic, set-line, manual, with manual as the default.
            EWavelengthCalibrationMethod calibration_method = EWavelengthCalibrationMethod.manual;
                
            if (radiobutton_automatic.IsChecked.Value)
                calibration_method = EWavelengthCalibrationMethod.automatic_two_pass;
            else if (radiobutton_setline.IsChecked.Value)
                calibration_method = EWavelengthCalibrationMethod.set_line;
            else if (radiobutton_manual.IsChecked.Value)
                calibration_method = EWavelengthCalibrationMethod.manual;

            // Clicking the already active method changes nothing.
            if (ParamsCalibX.Method == calibration_method) return;
            ProcessStepParams_CalibrationX_SingleOrder new_params;
            // New parameters are built from the current ones and the memorized ones in
            // m_dic_parameters for the chosen method.
            RallazoRunningContext.Instance.GetCalibrationDefaultParameters(ParamsCalibX, calibration_method, m_dic_parameters, out new_params);
            ParamsCalibX = new_params;

            // The new parameters are stored under the calibX step and its status is reset, so
            // earlier results no longer count as done.
            Commons.UiContext.Observation.Process.Params.StepParamsMgr.Set(ERallazoProcessStep.calibX, ParamsCalibX);
            Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.calibX);

            Commons.UiContext.Observation.Save();

            // Only the manual tool needs rebinding to the observation and current order after the
            // switch.
            if (ParamsCalibX.Method == EWavelengthCalibrationMethod.manual)
            {
                 m_ucManualCalibX.SetObservation(Commons.UiContext.Observation, Commons.UiContext.Order.Order); 
            }

            Refresh();
            Commons.NotifyDataChanged(null);
        }

        private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is for display only; any selection is cleared at once.
            listbox_basket.SelectedIndex = -1;
        }

        private void Uc_calibration_ComputeClicked(object sender, EventArgs e)
        {
            // Runs the calibX computation on the first calibration basket.
            Process(BasketId.Calibration1);
        }

        private void Uc_object_ComputeClicked(object sender, EventArgs e)
        {
            // Runs the calibX computation on the first main object basket.
            Process(BasketId.Object1);
        }

        private void Uc_calibration_TargetImageDisplayed(object sender, EventArgs e)
        {
            // Annotations apply only when the viewer currently shows a profile.
            UserControl_WorkshopProfil ucwp = Commons.Viewer.GetContent() as UserControl_WorkshopProfil;
            if (ucwp == null) return;

            // Color and line indexes start at 10 and the line index increases per annotation, so
            // each line gets its own index.
            int idx_color = 10;
            int idx_line = 10;

            // Reference lines come from the two-pass parameters stored under the calibX step, if
            // present; with manual parameters the UVEX auto-calibration list is used instead, and
            // set-line parameters get no lines.
            ProcessStepParams_CalibrationX_TwoPass step_params = (Commons.UiContext.Observation.Process.Params.StepParamsMgr[Common.ERallazoProcessStep.calibX] as ProcessStepParams_CalibrationX_SingleOrder).MethodParams as ProcessStepParams_CalibrationX_TwoPass;

            if (step_params != null)
            {
                foreach (double wavelength in step_params.ReferenceLines.GetWavelengths())
                {
                    // Labels use the format "#.##", so 4861.333 becomes "4861.33".
                    ucwp.SetAnnotationAxialLine(idx_color, idx_line++, true, wavelength, 1, LineStyle.Dash, true, RallazoStrings.UcCalibXeShelTool_ReferenceLines, wavelength.ToString("#.##"), false, Brushes.BlueViolet);
                }
            }
            else if (ParamsCalibX.MethodParams is ProcessStepParams_CalibX_manual)
            {
                foreach (double wavelength in AutoCalibrationParams.INSTANCE[AutoCalibrationParams.UVEX].GetWavelengths())
                {
                    ucwp.SetAnnotationAxialLine(idx_color, idx_line++, true, wavelength, 1, LineStyle.Dash, true, RallazoStrings.UcCalibXeShelTool_ReferenceLines, wavelength.ToString("#.##"), false, Brushes.BlueViolet);
                }
            }

            ucwp.uc_display_curve.FitToScreen(true, true, false);
        }

        private void Uc_object_TargetImageDisplayed(object sender, EventArgs e)
        {
            UserControl_WorkshopProfil ucwp = Commons.Viewer.GetContent() as UserControl_WorkshopProfil;
            if (ucwp == null) return;

            int idx_color = 10;
            int idx_line = 10;

            // Balmer lines come from BalmerSpectralLines_air(15), each labeled with its name and
            // wavelength.
            SpectralLine[] lines = LinesBalmer.BalmerSpectralLines_air(15);
            foreach (var line in lines)
            {
                ucwp.SetAnnotationAxialLine(idx_color, idx_line++, true, line.Wavelength, 1, LineStyle.Dash, true, RallazoStrings.WndRIB_BalmerLines, line.NameWithWavelength(), false, Brushes.BlueViolet);
            }

            ucwp.uc_display_curve.FitToScreen(true, true, true);
        }

        private void Uc_object_SourceImageDisplayed(object sender, EventArgs e)
        {
            // A source image needs no annotations, only a fit of the curve.
            UserControl_WorkshopProfil ucwp = Commons.Viewer.GetContent() as UserControl_WorkshopProfil;
            if (ucwp == null) return;

            ucwp.uc_display_curve.FitToScreen(true, true, true);
        }

        private void Uc_calibration_SourceImageDisplayed(object sender, EventArgs e)
        {
            // Same as for the object source, but with false as the third FitToScreen argument, as
            // in the calibration annotation handler.
            UserControl_WorkshopProfil ucwp = Commons.Viewer.GetContent() as UserControl_WorkshopProfil;
            if (ucwp == null) return;
            ucwp.uc_display_curve.FitToScreen(true, true, false);
        }
    }
}
