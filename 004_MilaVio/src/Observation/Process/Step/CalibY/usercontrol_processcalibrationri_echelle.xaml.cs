/*
 * Page for the instrumental-response (IR) calibration step. SetContext stores the observation
 * context, and Refresh fetches the echelleCalibIR step parameters, passes them to the embedded
 * parameter control, and points the basket control at the calibX source file and the IR result
 * file, per order for échelle processes. Parameter edits reset the step status, save the
 * observation and notify listeners. The compute button runs the step on a BackgroundWorker between
 * StartProcess and EndProcess. On success, the resulting spectrum is plotted in a profile control
 * shown in the shared viewer, alongside the IR curve that LoadImage or ShowRi places there.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common;
using MilaVio.Observation.Basket;
using MilaVio.Img;
using MilaVio.Config;
using System.Diagnostics;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Common;
using MilaVio.Common.Units;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Process.Step.CalibY;
using MilaVio.Observation.Common;

namespace MilaVio.Observation.Process.Step.CalibY
{
    /// <summary>
    /// Logique d'interaction pour usercontrol_processcalibrationri_echelle.xaml
    /// </summary>
    public partial class UserControl_ProcessCalibrationRI_Echelle : UserControl, IUiObsCommons
    {
        #region Members

        /// <summary>
        /// m_imgRI holds the response image last loaded by LoadImage or fetched by ShowRi;
        /// m_imgObject is not read by the methods below.
        /// </summary>
        private RallazoImageProcess m_imgObject = new RallazoImageProcess();
        private RallazoImageProcess m_imgRI = new RallazoImageProcess();

        private UcCommons m_commons;

        /// <summary>
        /// The profile control is created in code, not in XAML, and is handed to the shared viewer
        /// when curves are displayed.
        /// </summary>
        private Img.UserControl_WorkshopProfil ucProfil;
        EventHandler m_ehRiBuilderCreateRi;
        public UcCommons Commons
        {
            get { return m_commons; }
            set
            {
                // The setter copies only the viewer into the existing commons and hands it to the
                // basket control; m_commons itself is not replaced.
                m_commons.Viewer = value.Viewer;
                this.uc_basketMain.ClientFrame = value.Viewer;
            }
        }

        #endregion
        #region Properties

        private ProcessStepParams_Intensity_Echelle ResponseParameters { get; set; }

        #endregion

        public UserControl_ProcessCalibrationRI_Echelle()
        {
            // Commons is built before InitializeComponent so the accessibility callback is wired
            // in from the start.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            this.ucProfil = new Img.UserControl_WorkshopProfil();  
            InitializeComponent();
            this.uc_basketMain.Background = this.listbox_basket.Background;
            this.uc_basketMain.DisplayImage += OnDisplayImage;

            this.uc_parameters.ParamsChanged += this.Uc_parameters_ParamsChanged;
            this.uc_parameters.ShowRi += this.uc_parameters_ShowRi;
            // The embedded control's own header label is hidden on this page.
            this.uc_parameters.label_header.Visibility = System.Windows.Visibility.Collapsed;

            LoadStrings();
        }

        private void NotifyStatusChanged()
        {
            // Resetting the echelleCalibIR status marks any earlier IR result as outdated before
            // listeners are notified.
            this.Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.echelleCalibIR);
            Commons.NotifyDataChanged(null);
        }

        private void OnDisplayImage(object sender, UC_ProcessSource2Result.DisplayImageEventArgs args)
        {
            RallazoImageProcess img;
            // Curves from the basket keep their ID; ID 0 is drawn with style argument 0 and any
            // other ID with 2. The unit follows KeepRawAduLevel: raw ADU when set, true-colour ADU
            // otherwise.
            if (RallazoImageLibrary.Instance.GetImage(args.FILE.FullName, out img))
                this.ucProfil.SetCurve(args.ID, img, args.FILE.Name,
                    (args.ID == 0) ? 0 : 2,
                    this.Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Adu : EAduUnit.AduTrueColor);
        }

        private void LoadStrings()
        {
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderRI;
        }

        public void SetContext(UiContext_Observation context, object notUsed)
        {
            this.Commons.UiContext = context;
            try
            {
                // Unsubscribing from the response-curve builder is wrapped in an empty catch, so
                // any exception it raises is dropped and the context is still applied.
                RallazoRunningContext.Instance.WinResponseCurveBuilder.ResponseCurveCreated -= m_ehRiBuilderCreateRi;
            }
            catch
            {
            }
            if (this.Commons.UiContext.Observation == null) return;
            Refresh();
        }

        public void Refresh()
        {
            var observation = this.Commons.UiContext.Observation;
            if (observation == null) return;

            // GetStep is asked for the echelleCalibIR parameters at index -1; the same object is
            // then given to the parameter control, so both share it.
            this.ResponseParameters = observation.Process.Params.GetStep(-1, ERallazoProcessStep.echelleCalibIR, true) as Params.ProcessStepParams_Intensity_Echelle;
            this.uc_parameters.SetSource(observation, ResponseParameters, this.Commons.UiContext.Order.Order);

            BasketHeader header = this.Commons.UiContext.Observation.Baskets.GetBasket_MainObject().Header;
            // Parameters are pushed to the child even when there is no main-object header yet or
            // the control is not initialized; only the basket update is skipped.
            if (header == null || !this.IsInitialized) return;

            FileInfo fi_source, fi_result;

            // Échelle processes name files per order (calibX source, IR result for the current
            // order); other processes use the step names without an order.
            if (this.Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
            {
                var results = ((ObsProcess_eShel)this.Commons.UiContext.Observation.Process).Results;
                fi_source = new FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.echelleCalibX, -1, this.Commons.UiContext.Order.Order));
                fi_result = new FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.echelleCalibIR, -1, this.Commons.UiContext.Order.Order));
            }
            else
            {
                fi_source = new FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.calibX));
                fi_result = new FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.echelleCalibIR));
            }

            uc_basketMain.SetSource(this.Commons.UiContext.Observation, header.Name, fi_source, true, fi_result, true, ERallazoProcessStep.echelleCalibIR);
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // Ignored before initialization; otherwise the enable state is queued onto the
            // control's dispatcher, whatever thread raised the event.
            if (this.IsInitialized)
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    this.uc_basketMain.IsEnabled = args.Accessible;
                    this.uc_parameters.IsEnabled = args.Accessible;
                }));
        }

        public void LoadImage(FileInfo p_fi)
        {
            FileInfo fiFits;
            // A file that cannot be imported into the session is ignored without a message.
            if (!RallazoRunningContext.Instance.Session.ImportFileInSession(p_fi, out fiFits))
                return;


            if (m_imgRI.Load(fiFits.FullName, true))
            {
                // A newly loaded response image makes the previous IR result stale, so the step
                // status is reset before the curve is drawn.
                NotifyStatusChanged();

                // Curve ID 2 is the response-image slot, also used by ShowRi, so each replaces the
                // other's curve.
                int id = 2;
                this.ucProfil.SetCurve(id, m_imgRI, fiFits.Name, 4, 
                    (this.Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Adu : EAduUnit.AduTrueColor));
            }
        }

        private void button_select_Click(object sender, RoutedEventArgs e)
        {
            FileInfo file;
            if (RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false, RallazoRunningContext.Instance.Session.Folder.FullName + "\\", out file))
                LoadImage(file);
        }


        #region Méthodes

        public void Calibrate_IR()
        {
            if (this.Commons.UiContext.Observation == null) return;

            ObsProcess obs_process = this.Commons.UiContext.Observation.GetComputeProcess();
            // When StartProcess refuses, no worker starts and EndProcess is not called.
            if (!obs_process.StartProcess())
                return;
            var bw = new BackgroundWorker();
            bw.DoWork += Compute;
            bw.RunWorkerCompleted += ProcessFinished;
            bw.RunWorkerAsync(obs_process);
        }

        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread is given the configured language so strings produced during
            // processing match the UI language.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            var argobs = (ObsProcess)e.Argument;
            ProcessExecContext process_info;

            if (this.Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
            {
                var results = this.Commons.UiContext.Observation.Process.Results;
                // Échelle runs target object basket 1 at the current order; ProcessFinished reads
                // the spectrum back from the same basket ID and order.
                BasketImageId basket_id = BasketImageId.GetId(EnumRallazoImageClass.Object, 1, -1);
                process_info = ProcessExecContext.GetContext(ERallazoProcessStep.echelleCalibIR, basket_id, this.Commons.UiContext.Order);
            }
            else
            {
                process_info = ProcessExecContext.GetContext(ERallazoProcessStep.echelleCalibIR);
            }
            try
            {
                e.Result = argobs.ProcessStep(process_info);
            }
            finally
            {
                // EndProcess runs even if ProcessStep throws; the exception then surfaces in e.Error,
                // and the completion handler checks it before reading e.Result.
                argobs.EndProcess();
            }
        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                // The && short-circuit avoids reading e.Result when the worker failed, since
                // BackgroundWorker throws on Result access when Error is set.
                ProcessFinished(e.Error == null && (bool)e.Result);
            }));
        }

        private void ProcessFinished(bool p_result)
        {
            // A failed or false run leaves the viewer unchanged.
            if (!p_result) return;
            string message = string.Format(RallazoStrings.FreeDesk_IR, this.Commons.UiContext.Observation.Name);
            RallazoImageProcess spectrumRI_image;
            // Alpy600 and Lisa results expose one spectrum; every other type is treated as échelle
            // and indexed first by basket ID, then by order.
            if(this.Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Alpy600 || this.Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Lisa)
            {
                var results = this.Commons.UiContext.Observation.Process.Results as ProcessResults_Alpy600;
                spectrumRI_image = results.SpectrumObject;
            }
            else
            {
                var results = this.Commons.UiContext.Observation.Process.Results as ProcessResults_Echelle;
                spectrumRI_image = results.DicBasketOrderSpectrum[BasketImageId.GetId(EnumRallazoImageClass.Object, 1, -1).Basket_Id][this.Commons.UiContext.Order.Order];
            }
            // The calibrated spectrum goes into curve slot 1, leaving the response curve in slot 2
            // visible beside it.
            this.ucProfil.SetCurve(1, spectrumRI_image, message, 7, this.Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Adu : EAduUnit.AduTrueColor);
            this.Commons.Viewer.SetContent(this.ucProfil, message);
        }

        #endregion
        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void uc_basketMain_ComputeClicked(object sender, EventArgs e)
        {
            Calibrate_IR();
        }

        private void uc_parameters_ShowRi(object sender, EventArgs e)
        {
            int id = 2;
            // With no response image name there is nothing to show.
            if (ResponseParameters.IMAGENAME.Length == 0) return;
            FileInfo file = new FileInfo(ResponseParameters.IMAGENAME);
            // The library lookup uses only the file name and writes the found image into m_imgRI,
            // replacing what LoadImage stored.
            if (RallazoImageLibrary.Instance.GetImage(file.Name, out m_imgRI))
            {
                ucProfil.SetCurve(id, m_imgRI, "IR: " + file.Name, 5, this.Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Adu : EAduUnit.AduTrueColor);

                string message = string.Format(RallazoStrings.FreeDesk_IR, this.Commons.UiContext.Observation.Name);
                this.Commons.Viewer.SetContent(this.ucProfil, message);
            }
        }

        private void Uc_parameters_ParamsChanged(object sender, EventArgs e)
        {
            // Copies the child control's values into the step parameters held by the observation,
            // so the saved observation carries the edit.
            this.ResponseParameters.Copy(this.uc_parameters.Parameters);
            // Resetting the status, then saving, stores the observation with the IR step marked as
            // not computed for the new parameters.
            this.Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.echelleCalibIR);
            this.Commons.UiContext.Observation.Save();
            this.Commons.NotifyDataChanged(null);
        }

        #endregion
    }

}
