/*
 * Drives the Scale step of a spectroscopic observation's processing in a WPF control. SetSource
 * binds an observation, subscribes to its accessibility changes and feeds the basket and parameter
 * sub-controls. A compute click starts the observation's process on a BackgroundWorker, which
 * loads the step image, runs normalization and, when Scale is the last step, saves the final file.
 * The completion handler returns to the dispatcher and shows the resulting spectrum in a profile
 * view inside the ClientFrame container. Parameter edits are written into the observation and
 * saved at once.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Img.Tools;

using MilaVio.Observation.Params;

using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Guiding;


namespace MilaVio.Observation.Process.Scaling
{
    /// <summary>
    /// Logique d'interaction pour UC_ProcessScaleSpectrum.xaml
    /// </summary>
    public partial class UC_ProcessScaleSpectrum : UserControl
    {
        #region EVENTS

        /// <summary>
        /// Raised by NotifyStatusChanged after the Scale status is reset and the observation saved;
        /// the event args are null.
        /// </summary>
        public event EventHandler StatusChanged;

        #endregion

        #region ATTRIBUTS

        /// <summary>
        /// Interface graphique conteneur
        /// </summary>
        MilaVio.Common.Tools.UserControl_FreeDesk m_freeDesk = null;
        /// <summary>
        /// The setter also hands the container to the main basket control, so both share the same
        /// desk.
        /// </summary>
        public MilaVio.Common.Tools.UserControl_FreeDesk ClientFrame
        {
            get { return m_freeDesk; }
            set 
            { 
                m_freeDesk = value;
                uc_basketMain.ClientFrame = value;
            }
        }

        /// <summary>
        /// Interface d'affichage du profil sur les spectres des étoiles in
        /// </summary>
        MilaVio.Img.UserControl_WorkshopProfil ucProfil = null;
        
        /// <summary>
        /// L'observation courante
        /// </summary>
        private RallazoObservation OBSERVATION { get; set; }

        RallazoImageProcess m_imgObject = new RallazoImageProcess();
        RallazoImageProcess m_imgRI = new RallazoImageProcess();
        RallazoImageProcess m_imgRes = new RallazoImageProcess();

        /// <summary>
        /// Le gestionnaire de l'évènement de changement de l'accessibilité de l'observateur
        /// </summary>
        MilaVio.Common.Tools.AccessEventHandler m_observationAccessibilityChangedEventHandler = null;
        #endregion

        #region PROPERTIES

        /// <summary>
        /// Null when there is no observation or when its params are not ProcessParams_Spectrometry,
        /// because of the 'as' cast.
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

        /// <summary>
        /// Null when there is no observation or when its results are not ProcessResults_Alpy600.
        /// </summary>
        private ProcessResults_Alpy600 ProcessData
        {
            get
            {
                if (OBSERVATION == null)
                    return null;

                return OBSERVATION.ProcessResults as ProcessResults_Alpy600;
            }
        }

        #endregion

        #region INIT

        public UC_ProcessScaleSpectrum()
        {
            // The delegate is kept in a field so SetSource can unsubscribe this exact instance
            // when the observation changes.
            m_observationAccessibilityChangedEventHandler = new MilaVio.Common.Tools.AccessEventHandler(OnObservationAccessibilityChanged);
            ucProfil = new UserControl_WorkshopProfil();
            InitializeComponent();
            // Parameter edits are persisted through OnParamsNormChanged.
            uc_params.ParamsChanged += OnParamsNormChanged;
            uc_basketMain.Background = this.listbox_basket.Background;
            LoadStrings();
        }

        void LoadStrings()
        {
        }

        void NotifyStatusChanged()
        {
            // Resets only the Scale step in the status manager, then saves before listeners are
            // told.
            this.OBSERVATION.ProcessResults.STATUS_MGR.Reset(ERallazoProcessStep.Scale);
            this.OBSERVATION.Save();

            if (this.StatusChanged != null)
                this.StatusChanged(this, null);

        }
        
        void OnDisplayImage(object sender, UC_ProcessSource2Result.DisplayImageEventArgs args)
        {
            // Looks the file up in the shared image library by full path; the profile is only
            // updated when the lookup succeeds.
            RallazoImageProcess m_imgObject = null;
            if (Common.Tools.RallazoImageLibrary.Instance.GetImage(args.FILE.FullName, out m_imgObject))
                ucProfil.SetImage(args.ID, m_imgObject, args.FILE.Name);
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderScale;
        }

        #endregion

        #region IMPLEMENTATIONS

        #region  SOURCE

        public void SetSource(RallazoObservation p_src)
        {
            // Re-binding the same observation skips re-subscription but still refreshes the
            // sub-controls below.
            if (OBSERVATION != p_src)
            {
                if (OBSERVATION != null)
                    OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler;
                
                // A null source is replaced by an empty observation, so OBSERVATION is non-null
                // after any SetSource call.
                if (p_src == null)
                    p_src = new RallazoObservation();

                OBSERVATION = p_src;
                OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_observationAccessibilityChangedEventHandler;
            }

            // Without a main-object basket the observation stays bound and subscribed, but the
            // sub-controls are not fed.
            if (OBSERVATION.Baskets.GetBasket_MainObject() == null)
                return;

            // Sub-controls are only fed once the control is initialized.
            if (!this.IsInitialized)
                return;

            // The basket gets the main object's file for the calibIR step and its file for the
            // Scale step, both named from the observation name and basket header.
            this.uc_basketMain.SetSource(OBSERVATION,
                                            RallazoProcessStep.GetFileInfo(OBSERVATION.Name, OBSERVATION.Baskets.GetBasket_MainObject().Header, ERallazoProcessStep.calibIR),
                                            RallazoProcessStep.GetFileInfo(OBSERVATION.Name, OBSERVATION.Baskets.GetBasket_MainObject().Header, ERallazoProcessStep.Scale),
                                            ERallazoProcessStep.Scale);

            if (OBSERVATION.ProcessParams is ProcessParams_Spectrometry)
            {
                var processParams_Spectrometry = OBSERVATION.ProcessParams as ProcessParams_Spectrometry;
                this.uc_params.SetSource(processParams_Spectrometry.Scale);
            }

        }

        public void OnObservationAccessibilityChanged(object sender, MilaVio.Common.Tools.AccessEventArgs args)
        {
            if (IsInitialized)
            {
                // The new state is applied asynchronously through the Dispatcher, so IsEnabled is
                // set on the control's own thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        this.uc_basketMain.IsEnabled = args.Accessible;
                    })
                );
            }
        }

        #endregion

        #region  PROCESS

        private void uc_basketMain_ComputeClicked(object sender, EventArgs e)
        {
            if (OBSERVATION == null)
                return;

            // lancer le processus
            ObsProcess oProcess = OBSERVATION.GetComputeProcess(true);

            // When the process refuses to start, no worker is created and nothing else happens.
            if (!oProcess.StartProcess())
                return;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(Compute);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            bw.RunWorkerAsync(oProcess);
        }

        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread takes the configured language as culture so localized log messages
            // match the UI.
            System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

            // The argument is the process passed to RunWorkerAsync; it must be an
            // ObsProcess_Alpy600 or the cast throws before the try block.
            ObsProcess_Alpy600 process = (ObsProcess_Alpy600)e.Argument;

            try
            {
                if (!process.LoadProcessedImage(ERallazoProcessStep.Scale))
                {
                    RallazoLogger.LogInfo(RallazoStrings.UC_Process_SourceImageMissing, LogLevel.Basic, true);
                    e.Result = false;
                }
                else
                {
                    // Success is assumed here and overwritten with false by a failed normalization
                    // or final save.
                    e.Result = true;

                    if (!process.ProcessNormalization(true))
                    {
                        RallazoLogger.LogInfo(RallazoStrings.UC_Process_ComputeScale_Failure, LogLevel.Basic, true);
                        e.Result = false;
                    }
                    else
                    {
                        // Sauvegarde le fichier dans son basket final
                        if (process.PROCESS_STEP.Last() == ERallazoProcessStep.Scale)
                        {
                            // Only when Scale is the last step in PROCESS_STEP is the file written
                            // to its final basket; otherwise success rests on normalization alone.
                            if (!process.SaveFinalFile())
                                e.Result = false;
                        }
                    }
                }
            }
            catch (Exception eProcess)
            {
                // Any exception is logged through the observation's tracer with its message and
                // turns the result to false.
                process.OBSERVATION.ProcessResults.TRACER.Error("!" + RallazoStrings.UC_Process_ComputeScale_Failure +
                                                                  " : " + eProcess.Message, LogLevel.Basic, true);
                e.Result = false;
            }

            // Reached after the try/catch on every path, so each started process is ended.
            process.EndProcess();

        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // The result is handled through the Dispatcher so the profile and client frame are
            // updated on the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    ProcessFinished((bool)e.Result);
                })
            );
        }

        void ProcessFinished(bool p_result)
        {
            // A false result leaves the display as it was.
            if (!p_result)
                return;

            String winTitle = string.Format(RallazoStrings.FreeDesk_Scale, OBSERVATION.Name);
            // Shows the Scale step's computed spectrum, titled with the localized scale caption
            // and observation name.
            ucProfil.SetImage(5, ProcessData.SpectrumObject, winTitle, 0);

            ClientFrame.SetContent(ucProfil, winTitle);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnParamsNormChanged(object sender, EventArgs e)
        {
            // Only spectrometry params take the boundaries; they replace the Scale entry of
            // PROCESS_STEP_PARAMS and the observation is saved immediately.
            if (OBSERVATION.ProcessParams is ProcessParams_Spectrometry)
            {
                (OBSERVATION.ProcessParams as ProcessParams_Spectrometry).PROCESS_STEP_PARAMS[ERallazoProcessStep.Scale] = this.uc_params.PARAMS_BOUNDARIES;
                OBSERVATION.Save();
            }
        }

        #endregion

        #endregion

    }
}
