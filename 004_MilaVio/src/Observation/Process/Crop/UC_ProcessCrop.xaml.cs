/*
 * Drives the crop step of an observation's processing in a WPF control. SetSource binds an
 * observation: it hooks its accessibility event, points the main basket view at the Scale-step
 * file as input and the crop-step file as output, and hands spectrometry crop parameters to the
 * parameter editor. Clicking compute starts the observation's compute process and runs loading,
 * cropping and an optional final save on a BackgroundWorker. Completion is posted back to the
 * dispatcher, and on success the cropped spectrum is shown in a profile view inside the client
 * frame. Edits to the crop boundaries are written into the observation's parameters and saved at
 * once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

using MilaVio;
using MilaVio.Config;
using MilaVio.Common;
using MilaVio.Common.Log;
using MilaVio.Common.Disk;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Device;
using MilaVio.Observation;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Crop
{
    public partial class UC_ProcessCrop : UserControl
	{
		#region "Members"

        private UserControl_FreeDesk    m_freeDesk  = null;
		private UserControl_WorkshopProfil    ucProfil    = null;
        
        private RallazoImageProcess        m_imgObject = new RallazoImageProcess();
        private RallazoImageProcess        m_imgNorm   = new RallazoImageProcess();
        private RallazoImageProcess        m_imgRes    = new RallazoImageProcess();
        
        /// <summary>
        /// Kept as a field so SetSource can unsubscribe the same delegate instance when it switches
        /// to another observation.
        /// </summary>
        private AccessEventHandler m_observationAccessibilityChangedEventHandler = null;

        #endregion

		#region "Properties"

        public event EventHandler StatusChanged;

        public UserControl_FreeDesk ClientFrame
        {
            get { return m_freeDesk; }
            set
            {
                m_freeDesk = value;
                // Forwards the frame to the basket view so both display into the same desk.
                uc_basketMain.ClientFrame = value;
            }
        }
        private RallazoObservation OBSERVATION { get; set; }
        private ProcessParams_Spectrometry ProcessParam
        {
            // Null when there is no observation or its parameters are not of the spectrometry
            // type.
            get { return OBSERVATION != null ? OBSERVATION.ProcessParams as ProcessParams_Spectrometry : null; }
        }
        private ProcessResults_Alpy600 ProcessData
        {
            get { return OBSERVATION != null ? OBSERVATION.ProcessResults as ProcessResults_Alpy600 : null; }
        }

        #endregion

		#region "Constructor / Destructor"

        public UC_ProcessCrop() 
		{
            m_observationAccessibilityChangedEventHandler   = new AccessEventHandler(OnObservationAccessibilityChanged);
            ucProfil = new UserControl_WorkshopProfil();
			
            InitializeComponent();
			
            // Subscribed only after InitializeComponent, which creates uc_paramsCrop.
            uc_paramsCrop.ParamsChanged += OnParamsCropChanged;
            
            uc_basketMain.Background = listbox_basket.Background;

			LoadStrings();
         }

        private void LoadStrings()
        {
        }

        private void NotifyStatusChanged()
        {
            // The crop step status is reset and the observation saved before listeners are told,
            // so they see the stored state; this needs OBSERVATION to be set.
            OBSERVATION.ProcessResults.STATUS_MGR.Reset(ERallazoProcessStep.crop);
            OBSERVATION.Save();

            if (StatusChanged != null)
                StatusChanged(this, null);
        }

        #endregion

        #region "Content Management"

        private void OnDisplayImage(object sender, UC_ProcessSource2Result.DisplayImageEventArgs args)
        {
            RallazoImageProcess img;
            // The profile is updated only when the image library yields an image for the file's
            // full path; otherwise nothing is shown.
            if(RallazoImageLibrary.Instance.GetImage(args.FILE.FullName, out img))
                ucProfil.SetImage(args.ID, img, args.FILE.Name);
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderCrop;
        }

        #endregion

        #region "Interface: Observation"

		/// <summary>
		/// A null source is swapped for a new empty observation, so OBSERVATION is never null
		/// afterwards. Passing the same observation again skips re-subscribing but still rebinds
		/// the views.
		/// </summary>
		public void SetSource(RallazoObservation p_src)
		{
            if (OBSERVATION != p_src)
            {
                if (OBSERVATION != null)
                    OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler;

                if (p_src == null)
                    p_src = new RallazoObservation();

                OBSERVATION = p_src;
                OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_observationAccessibilityChangedEventHandler;
            }

            // Without a main-object basket, or before the control is initialized, the views are
            // left unbound.
            if (OBSERVATION.Baskets.GetBasket_MainObject() == null)
                return;

            if (!IsInitialized)
                            return;

            // The basket's input is the Scale step's output file and its output is the crop file,
            // both named from the observation and the main basket header with index -1.
            uc_basketMain.SetSource(
                OBSERVATION,
                    RallazoProcessStep.GetFileInfo(
                        OBSERVATION.Name,
                        OBSERVATION.Baskets.GetBasket_MainObject().Header,
                        ERallazoProcessStep.Scale,
                        -1),
                    RallazoProcessStep.GetFileInfo(
                        OBSERVATION.Name,
                        OBSERVATION.Baskets.GetBasket_MainObject().Header,
                        ERallazoProcessStep.crop,
                        -1),
                ERallazoProcessStep.crop);

            // Non-spectrometry parameters leave the editor on whatever source it had before.
            if (OBSERVATION.ProcessParams is ProcessParams_Spectrometry)
            {
                ProcessParams_Spectrometry paramsSpectro = OBSERVATION.ProcessParams as ProcessParams_Spectrometry;
                uc_paramsCrop.SetSource(paramsSpectro.Crop);
            }
		}

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // The event may arrive on another thread, so the enable state is posted to the
            // dispatcher; events before initialization are dropped.
            if (IsInitialized)
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new System.Action(delegate
               		{
               			uc_basketMain.IsEnabled = args.Accessible;
               		}));
        }

		#endregion

		#region "Interface: Process methods"

        private void uc_basketMain_ComputeClicked(object sender, EventArgs e)
        {
            if (OBSERVATION == null)
                return;

            ObsProcess process = OBSERVATION.GetComputeProcess(true);
            // If the process cannot start, no worker is created.
            if (!process.StartProcess())
                return;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Compute;
            worker.RunWorkerCompleted += ProcessFinished;
            worker.RunWorkerAsync(process);
        }
        public void Compute(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so the configured language is applied there for the
            // localized log messages.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            // The argument must be an ObsProcess_Alpy600 or this cast throws.
            ObsProcess_Alpy600 process = (ObsProcess_Alpy600)e.Argument;

            try
            {
                if (!process.LoadProcessedImage(ERallazoProcessStep.crop))
                {
                    RallazoLogger.LogInfo(RallazoStrings.UC_Process_SourceImageMissing, LogLevel.Basic, true);
                    e.Result = false;
                }
                else
                {
                    e.Result = true;

                    if (!process.ProcessCrop(true))
                    {
                        RallazoLogger.LogInfo(RallazoStrings.UC_Process_ComputeCrop_Failure, LogLevel.Basic, true);
                        e.Result = false;
                    }
                    else
                    {
                        // Auto-save
                        if (process.PROCESS_STEP.Last() == ERallazoProcessStep.crop && !process.SaveFinalFile())
                            e.Result = false;
                        else
                            e.Result = true;
                    }
                }
            }
            catch(System.Exception ex)
            {
                // Any exception is logged to the observation's tracer and reported as failure.
                process.OBSERVATION.ProcessResults.TRACER.Error(
                    "!" + RallazoStrings.UC_Process_ComputeCrop_Failure + " : " + ex.Message,
                    LogLevel.Basic,
                    true);
                e.Result = false;
            }

            // Reached after success, failure or a caught exception, closing the process opened by
            // StartProcess.
            process.EndProcess();
        }
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new System.Action(delegate()
           		{
            		// e.Result is always set to a bool by Compute, so this cast holds when Compute
            		// completes.
            		ProcessFinished((bool)e.Result);
           		}));
        }
        private void ProcessFinished(bool p_result)
        {
            if (!p_result)
                return;

           // Only runs on success; the spectrum goes into profile slot 4 under a header built from
           // the observation name, then the profile is shown in ClientFrame, which must be set.
           string header = string.Format(RallazoStrings.FreeDesk_Crop, OBSERVATION.Name);
		   ucProfil.SetImage(4, ProcessData.SpectrumObject, header, 0);
		   ClientFrame.SetContent(ucProfil, header);
        }

        #endregion

        #region "UI Methods"
		
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
		private void OnParamsCropChanged(object sender, EventArgs e)
		{
            
            if (OBSERVATION.ProcessParams is ProcessParams_Spectrometry)
            {
                (OBSERVATION.ProcessParams as ProcessParams_Spectrometry).PROCESS_STEP_PARAMS[ERallazoProcessStep.crop] = uc_paramsCrop.PARAMS_BOUNDARIES;
                OBSERVATION.Save();
            }
		}

        #endregion
    }
}
