/*
 * A WPF panel for the calibIR step of an observation: it picks an RI image, records it in the
 * observation's parameters and runs the step's computation in the background. SetSource binds an
 * observation, follows its accessibility changes and fills the radio buttons, file label and
 * basket control from its state. An image can come from a file drop, the file dialog or the
 * RiBuilder window, and every route passes through LoadImage. LoadImage stores the image name,
 * resets the step status, plots the image and starts Calibrate_IR. On success, the resulting
 * spectrum is plotted in the shared profile view ucProfil, which is then placed in ClientFrame.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Threading;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Common;
using MilaVio.Img;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;


namespace MilaVio.Observation.Process.Calibration
{
    /// <summary>
    /// Interaction logic for UserControl_ProcessCalibrationRI.xaml
    /// </summary>
    public partial class UserControl_ProcessCalibrationRI : UserControl
    {
        /// <summary>
        /// Raised by NotifyStatusChanged after the calibIR status has been reset and the
        /// observation saved; the event args are always null.
        /// </summary>
        public event EventHandler StatusChanged;
        private UserControl_FreeDesk m_freeDesk;
        /// <summary>
        /// One profile view is created once and reused for every plot; curves in it are keyed by
        /// integer ids, so adding under an existing id affects that curve.
        /// </summary>
        private UserControl_WorkshopProfil ucProfil;   
        /// <summary>
        /// The setter also hands the frame to uc_basketMain, so both controls show content in the
        /// same desk.
        /// </summary>
        public UserControl_FreeDesk ClientFrame
        {
            get { return m_freeDesk; }
            set { m_freeDesk = value; uc_basketMain.ClientFrame = value; }
        }

        public UserControl_ProcessCalibrationRI()
        {
            // The handler is kept in a field so SetSource can detach it from the previous
            // observation before attaching it to the new one.
            m_observationAccessibilityChangedEventHandler = new AccessEventHandler(OnObservationAccessibilityChanged);
            ucProfil = new UserControl_WorkshopProfil();

            InitializeComponent();

            uc_basketMain.Background = listbox_basket.Background;
            uc_basketMain.DisplayImage += new EventHandler<MilaVio.Observation.Process.Common.UC_ProcessSource2Result.DisplayImageEventArgs>(OnDisplayImage);

            LoadStrings();
        }

        private void NotifyStatusChanged()
        {
            // The status is reset and saved before listeners are notified, so they read the
            // updated, persisted state.
            OBSERVATION.ProcessResults.STATUS_MGR.Reset(Common.ERallazoProcessStep.calibIR);
            OBSERVATION.Save();
            if (StatusChanged != null)
                StatusChanged(this, null);
        }

        private RallazoObservation OBSERVATION { get; set; }

        private void OnDisplayImage(object sender, MilaVio.Observation.Process.Common.UC_ProcessSource2Result.DisplayImageEventArgs args)
        {
            RallazoImageProcess image;
            if (!RallazoImageLibrary.Instance.GetImage(args.FILE.FullName, out image))
            {
                return;
            }
            // The last argument depends on the id: id 0 gets 0 and any other id gets 2, so args.ID
            // 3 is plotted with 2.
            ucProfil.SetImage(args.ID, image, args.FILE.Name, args.ID == 0 ? 0 : 2);
        }

        /// <summary>
        /// Both accessors return null when no observation is bound; this one casts directly, while
        /// ProcessData uses 'as' and yields null on a type mismatch.
        /// </summary>
        private ProcessParams_Spectrometry ProcessParam
        {
            get
            {
                if (OBSERVATION == null)
                    return null;
                return (ProcessParams_Spectrometry)OBSERVATION.ProcessParams;
            }
        }

        private ProcessResults_Alpy600 ProcessData
        {
            get
            {
                if (OBSERVATION == null)
                    return null;

                return OBSERVATION.ProcessResults as ProcessResults_Alpy600;
            }
        }


        private void LoadStrings()
        {
            radiobutton_noRI.Content = MilaVio.Resources.Localization.RallazoStrings.UC_ProcessCalibRI_label_noRI;
            radiobutton_RI.Content = MilaVio.Resources.Localization.RallazoStrings.UC_ProcessCalibRI_label_RI;
            label_filename.ToolTip = MilaVio.Resources.Localization.RallazoStrings.UC_ProcessCalibRI_labelFilenameTooltip;
            button_select.Content = MilaVio.Resources.Localization.RallazoStrings.UC_ProcessCalibRI_buttonSelect;
            button_openRiBuilder.Content = MilaVio.Resources.Localization.RallazoStrings.RIBuilder;
        }



        private AccessEventHandler m_observationAccessibilityChangedEventHandler;

        public override string ToString()
        {
            return MilaVio.Resources.Localization.RallazoStrings.UC_Process_HeaderRI;
        }

        RallazoImageProcess m_imgObject = new RallazoImageProcess();
        RallazoImageProcess m_imgRI = new RallazoImageProcess();

        /// <summary>
        /// Created lazily on the first RiBuilder button click, and null before that.
        /// </summary>
        EventHandler m_ehRiBuilderCreateRi = null;

        public void SetSource(RallazoObservation p_src)
        {
            try
            {
                // Detaching here means the RiBuilder window stops feeding this panel after every
                // SetSource, including the one at the end of LoadImage, until the button is
                // clicked again; exceptions from the detach are swallowed.
                MilaVio.Common.Context.RallazoRunningContext.Instance.WinRiBuilder.FinalImageSaved -= m_ehRiBuilderCreateRi;
            }
            catch
            {
                // ignored
            }

            if (!ReferenceEquals(OBSERVATION, p_src))
            {
                if (OBSERVATION != null)
                    OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler;

                // A null source is replaced by a new empty observation, so OBSERVATION is never
                // null once SetSource has run.
                if (p_src == null)
                    p_src = new RallazoObservation();

                OBSERVATION = p_src;
                OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_observationAccessibilityChangedEventHandler;
            }

            // Without a main basket, or before XAML initialization, the controls are left
            // untouched, although the observation is already bound.
            if (OBSERVATION.Baskets.GetBasket_MainObject() == null)
                return;

            if (!IsInitialized)
                return;

            // Setting IsChecked can fire the radio Checked handlers; they return at once because
            // NEUTRAL already matches, so nothing is saved here.
            radiobutton_noRI.IsChecked = ProcessParam.CalibrationIR.NEUTRAL;
            radiobutton_RI.IsChecked = !ProcessParam.CalibrationIR.NEUTRAL;
            // The basket shows the calibWavelength file as its input and the calibIR file as its
            // output, both with index -1.
            uc_basketMain.SetSource(OBSERVATION
                , RallazoProcessStep.GetFileInfo(OBSERVATION.Name, OBSERVATION.Baskets.GetBasket_MainObject().Header, Common.ERallazoProcessStep.calibWavelength, -1)
                , RallazoProcessStep.GetFileInfo(OBSERVATION.Name, OBSERVATION.Baskets.GetBasket_MainObject().Header, Common.ERallazoProcessStep.calibIR, -1)
                , Common.ERallazoProcessStep.calibIR);
            label_filename.Content = RallazoUiTools.TxtToLabel(ProcessParam.CalibrationIR.IMAGENAME);
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (!IsInitialized)
                return;

            // Accessibility can change on any thread, so the UI update is posted to the
            // dispatcher; only the basket and the select button are toggled.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    uc_basketMain.IsEnabled = args.Accessible;
                    button_select.IsEnabled = args.Accessible;
                }));
        }

        
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            // Drops are ignored while the observation is unavailable; from several dropped files
            // only the first is used.
            if (!OBSERVATION.ACCESSIBILITY.IsAvailable)
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 0)
                    return;
                FileInfo fi = new FileInfo(files[0]);

                LoadImage(fi);
            }

        }

        public void LoadImage(FileInfo p_fi)
        {
            // The import may replace p_fi with the session's copy, and every later step uses that
            // copy; if the import fails nothing changes.
            if (!MilaVio.Common.Context.RallazoRunningContext.Instance.ActiveSession.ImportFileInSession(p_fi, out p_fi))
                return;

            // If the image fails to load, the parameters, label and plots stay as they were.
            if (m_imgRI.Load(p_fi.FullName, true))
            {
                ProcessParam.CalibrationIR.IMAGENAME = p_fi.Name;
                // This saves the running context's active observation; NotifyStatusChanged then
                // saves OBSERVATION as well.
                MilaVio.Common.Context.RallazoRunningContext.Instance.ActiveObservation.Save();
                NotifyStatusChanged();
                // Id 2 is the same id that label_filename_MouseDoubleClick removes and re-adds.
                int id = 2;
                ucProfil.SetImage(id, m_imgRI, p_fi.Name, 4);
                // The computation starts asynchronously, so the label and SetSource refresh below
                // run before it finishes.
                Calibrate_IR();
                label_filename.Content = RallazoUiTools.TxtToLabel(p_fi.Name);

                SetSource(OBSERVATION);
            }
            
        }

        private void button_select_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fi;
            // The dialog starts in the active session's folder.
            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false, MilaVio.Common.Context.RallazoRunningContext.Instance.ActiveSession.Folder.FullName + "\\", out fi))
                return;

            LoadImage(fi);
        }

        public void Calibrate_IR()
        {
            if (OBSERVATION == null)
                return;
            
            var processObject = OBSERVATION.GetComputeProcess(true);
            // If StartProcess refuses, no worker is started; otherwise Compute calls EndProcess on
            // every path, matching this start.
            if (!processObject.StartProcess())
                return;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(Compute);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            bw.RunWorkerAsync(processObject);
        }

        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread takes the configured language, so localized log messages match the
            // UI.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = MilaVio.Config.RallazoConfig.INSTANCE.Language;
            ObsProcess_Alpy600 processObject = (ObsProcess_Alpy600)e.Argument;
            try
            {
                // The result is true only when the processed image loads and ProcessIR succeeds; a
                // missing image, a failed ProcessIR or an exception gives false.
                if (!processObject.LoadProcessedImage(Common.ERallazoProcessStep.calibIR))
                {
                    RallazoLogger.LogInfo(MilaVio.Resources.Localization.RallazoStrings.UC_CalibRI_Process_SourceImageMissing, LogLevel.Basic, true);
                    e.Result = false;
                }
                else
                {
                    e.Result = true;

                    if (!processObject.ProcessIR(true))
                    {
                        RallazoLogger.LogInfo(MilaVio.Resources.Localization.RallazoStrings.UC_CalibRI_Process_Compute_RI_Failure, LogLevel.Basic, true);
                        e.Result = false;
                    }
                    else
                    {
                        e.Result = true;
                    }
                }

            }
            catch (Exception ex)
            {
                processObject.OBSERVATION.ProcessResults.TRACER.Error(
                    string.Format(MilaVio.Resources.Localization.RallazoStrings.ProcessFailure
                                  , RallazoEnum<Common.ERallazoProcessStep>.GetEnumName(MilaVio.Observation.Process.Common.ERallazoProcessStep.calibIR)
                                  , ex.Message)
                                  , LogLevel.Basic
                                  , true);
                e.Result = false;
            }
            // Placed after the try/catch so the process is ended whether the computation
            // succeeded, failed or threw.
            processObject.EndProcess();
            return;
        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted is handed back to the dispatcher before any UI is touched.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                ProcessFinished((bool)e.Result);
            }));
        }

        private void ProcessFinished(bool p_result)
        {
            // On failure nothing is displayed; the error has already been logged in Compute.
            if (!p_result)
                return;

            string newTitle = string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_IR, OBSERVATION.Name);
            // The spectrum is plotted under the calibWavelength id with style 7, and the title is
            // built from the observation name.
            ucProfil.SetImage((int)Common.ERallazoProcessStep.calibWavelength, ProcessData.SpectrumObject
                , newTitle, 7);
            ClientFrame.SetContent(ucProfil, newTitle);

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #region CheckBox


        private void button_showShource_Checked(object sender, RoutedEventArgs e)
        {
            // These check handlers show or hide curves keyed by the step enum's integer values.
            ucProfil.ShowImage((int)Common.ERallazoProcessStep.source, true);
        }

        private void button_showIR_Checked(object sender, RoutedEventArgs e)
        {
            ucProfil.ShowImage((int)Common.ERallazoProcessStep.calibIR, true);
        }

        private void button_showRes_Checked(object sender, RoutedEventArgs e)
        {
            ucProfil.ShowImage((int)Common.ERallazoProcessStep.calibWavelength, true);
        }

        private void button_showShource_Unchecked(object sender, RoutedEventArgs e)
        {
            ucProfil.ShowImage((int)Common.ERallazoProcessStep.source, false);
        }

        private void button_showIR_Unchecked(object sender, RoutedEventArgs e)
        {
            ucProfil.ShowImage((int)Common.ERallazoProcessStep.calibIR, false);
        }

        private void button_showRes_Unchecked(object sender, RoutedEventArgs e)
        {
            ucProfil.ShowImage((int)Common.ERallazoProcessStep.calibWavelength, false);
        }


        private void radiobutton_noRI_Checked(object sender, RoutedEventArgs e)
        {
            // The guard makes the handler idempotent, so programmatic checks from SetSource
            // neither save nor reset the status.
            if (ProcessParam.CalibrationIR.NEUTRAL)
                return;

            ProcessParam.CalibrationIR.NEUTRAL = true;
            OBSERVATION.Save();
            ucProfil.ShowImage((int)Common.ERallazoProcessStep.calibIR, false);
            NotifyStatusChanged();
        }
        #endregion

        private void button_openRiBuilder_Click(object sender, RoutedEventArgs e)
        {
            if (m_ehRiBuilderCreateRi == null)
                m_ehRiBuilderCreateRi = new EventHandler(OnRiBuilderCreateRi);

            // Detaching before attaching keeps exactly one subscription however often the button
            // is clicked.
            MilaVio.Common.Context.RallazoRunningContext.Instance.WinRiBuilder.FinalImageSaved -= m_ehRiBuilderCreateRi;
            MilaVio.Common.Context.RallazoRunningContext.Instance.WinRiBuilder.FinalImageSaved += m_ehRiBuilderCreateRi;
            MilaVio.Common.Context.RallazoRunningContext.Instance.WinRiBuilder.Show();

        }
        private void OnRiBuilderCreateRi(object sender, EventArgs e)
        {

            // The sender's text is taken as a file name relative to the session folder; an empty
            // name means there is nothing to load.
            string filename = sender.ToString();
            if (filename.Length > 0)
            {
                FileInfo fi = new FileInfo(MilaVio.Common.Context.RallazoRunningContext.Instance.ActiveSession.Folder.FullName + "\\" + filename);
                LoadImage(fi);
            }
        }

        
        private void radiobutton_RI_Checked(object sender, RoutedEventArgs e)
        {
            if (!ProcessParam.CalibrationIR.NEUTRAL)
                return;

            ProcessParam.CalibrationIR.NEUTRAL = false;
            OBSERVATION.Save();
            ucProfil.ShowImage((int)Common.ERallazoProcessStep.calibIR, true);
            NotifyStatusChanged();
        }

        private void uc_basketMain_ComputeClicked(object sender, EventArgs e)
        {
            Calibrate_IR();
        }

        private void label_filename_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int id = 2;
            // The existing id 2 curve is removed first so the image is re-added cleanly.
            if (ucProfil.uc_image.m_dicCurve.ContainsKey(id))
                ucProfil.RemoveImage(id);

            // Only the Name part is used, so the directory the bare name would resolve against
            // does not matter.
            FileInfo fiLocal = new FileInfo(ProcessParam.CalibrationIR.IMAGENAME);
            // Because of the out parameter, m_imgRI is replaced by whatever GetImage returns, even
            // when the lookup fails.
            if (RallazoImageLibrary.Instance.GetImage(fiLocal.Name, out m_imgRI))
            {
                ucProfil.SetImage(id, m_imgRI, "IR: " + fiLocal.Name, 5);
                string newTitle = string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_IR, OBSERVATION.Name);
                ClientFrame.SetContent(ucProfil, newTitle);
            }
        }
    }
}
