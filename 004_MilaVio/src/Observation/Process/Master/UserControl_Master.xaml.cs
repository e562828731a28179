/*
 * Shows one master basket of an observation through the embedded uc_basket control and runs its
 * master computation in the background. SetSource binds the observation and basket, and it moves
 * the accessibility subscription when the observation changes, so the basket buttons follow the
 * observation's access state. A Compute click starts an ObsProcess, runs Compute on a
 * BackgroundWorker and, when the work completes, marshals ProcessFinished back to the dispatcher,
 * which shows the resulting master image in the 2D workspace. StartProcess must succeed before the
 * worker starts, and Compute calls EndProcess whether it succeeds or fails.
 */
namespace MilaVio.Observation.Process.Master
{
    using MilaVio.Common.Tools;
    using MilaVio.Observation.Basket;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UserControl_Master.xaml
    /// </summary>
    public partial class UserControl_Master
        : UserControl
    {
        /// <summary>
        /// Holds the one delegate used for both subscribing and unsubscribing to
        /// AccessibilityChanged.
        /// </summary>
        AccessEventHandler m_observationAccessibilityChangedEventHandler;

        #region members

        private RallazoObservation  OBSERVATION { get; set; }

        /// <summary>
        /// Passes straight through to uc_basket, so the frame lives in the child control.
        /// </summary>
        public UserControl_FreeDesk ClientFrame
        {
            get
            {
                return this.uc_basket.ClientFrame;
            }
            set
            {
                this.uc_basket.ClientFrame = value;
            }
        }

        RallazoBasket m_basket = new RallazoBasket();
        #endregion

        /// <summary>
        /// The handler is assigned before InitializeComponent, and the compute-all action is hidden
        /// for a single master basket.
        /// </summary>
        public UserControl_Master()
            : base()
        {
            this.m_observationAccessibilityChangedEventHandler = OnObservationAccessibilityChanged;
            this.InitializeComponent();
            this.uc_basket.SetComputeAllVisibility(false);
        }

        public void SetSource(RallazoObservation p_obs, RallazoBasket p_inBasket)
        {
            // Moves the accessibility subscription only when the observation changes. A new p_obs
            // must be non-null, because its ACCESSIBILITY is subscribed to.
            if (p_obs != this.OBSERVATION)
            {
                if (this.OBSERVATION != null) { this.OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= this.m_observationAccessibilityChangedEventHandler; }
                this.OBSERVATION = p_obs;
                this.OBSERVATION.ACCESSIBILITY.AccessibilityChanged += this.m_observationAccessibilityChangedEventHandler;
              
            }
            // The basket is replaced and uc_basket is refreshed on every call, even when the
            // observation is the same.
            this.m_basket = p_inBasket;
            this.uc_basket.SetSource(this.OBSERVATION, this.m_basket, Observation.Process.Common.ERallazoProcessStep.master);
        }

        #region slots

        /// <summary>
        /// Ignored until the control is initialized. The button update is queued on the control's
        /// dispatcher rather than run on the caller's thread.
        /// </summary>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (this.IsInitialized)
            {
                this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(delegate
                 {
                     this.uc_basket.SetButtonEnabledStates(args.Accessible);
                 }));
            }
        }

        private void button_explore_Click(object sender, RoutedEventArgs e)
        {
            // Passing "/select," with the basket-level master file path (index -1) makes Explorer
            // open its folder with that file selected.
            string param = "/select," + Common.RallazoProcessStep.GetFileInfo(this.OBSERVATION.Name, this.m_basket.Header, Observation.Process.Common.ERallazoProcessStep.master, -1).FullName;
            System.Diagnostics.Process.Start("Explorer", param);
        }

        /// <summary>
        /// Compute the master of a list of images
        /// </summary>
        private void uc_basket_ComputeClicked(object sender, BasketImageEventArgs e)
        {
            // If StartProcess fails, the method returns before any worker exists, so EndProcess is
            // not reached for that process.
            ObsProcess process = this.OBSERVATION.GetComputeProcess(true);
            process.ProcessParam.BASKET_IMAGE_ID.BASKET_ID = this.m_basket.Header.Id.Duplicate();
            if (!process.StartProcess()) { return; }
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(Compute);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ProcessFinished);
            worker.RunWorkerAsync(process);
        }
        public void Compute(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The worker thread takes the configured language as its culture, so localized strings
            // on that thread match the UI.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = Config.RallazoConfig.INSTANCE.Language;

            ObsProcess process = (ObsProcess)e.Argument;
            e.Result = true;
            try
            {
                Common.ERallazoProcessStep referenceProcess = Observation.Process.Common.ERallazoProcessStep.master;
                // Flat baskets load the output of the flat step; every other basket type loads the
                // output of the master step.
                if (this.m_basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat)
                {
                    referenceProcess = Observation.Process.Common.ERallazoProcessStep.flat;
                }
                if (!process.LoadProcessedImage(referenceProcess, process.ProcessParam.BASKET_IMAGE_ID))
                {
                    MilaVio.Common.Log.RallazoLogger.LogInfo(string.Format(MilaVio.Resources.Localization.RallazoStrings.LoadImageForProcessFailed, Observation.Process.Common.ERallazoProcessStep.flat), MilaVio.Common.Log.LogLevel.Basic, true);
                    e.Result = false;
                }
                if ((bool)e.Result)
                {
                    process.ProcessMaster(this.m_basket, true);
                }
            }
            catch (Exception ex)
            {
                process.OBSERVATION.ProcessResults.TRACER.Error(string.Format(MilaVio.Resources.Localization.RallazoStrings.ProcessFailure, RallazoEnum<Common.ERallazoProcessStep>.GetEnumName(Common.ERallazoProcessStep.master), ex.Message), MilaVio.Common.Log.LogLevel.Basic, true);
                e.Result = false;
            }
            // EndProcess runs after both success and a caught exception, matching the StartProcess
            // in the click handler.
            process.EndProcess();
        }
        public void ProcessFinished(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Runs when the worker completes and queues the boolean result onto the dispatcher
            // before any UI is touched.
            this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(delegate { ProcessFinished((bool)e.Result); }));
        }
        /// <summary>
        /// On success, the master file is looked up in the image library. Only if it is found is
        /// the basket refreshed and the image shown in the 2D workspace with this observation as
        /// context. A failure is logged as an error.
        /// </summary>
        private void ProcessFinished(bool p_result)
        {
            if (p_result)
            {
                Img.RallazoImageAcq img;
                System.IO.FileInfo fi = Common.RallazoProcessStep.GetFileInfo(this.OBSERVATION.Name, this.m_basket.Header, Observation.Process.Common.ERallazoProcessStep.master, -1);
                if (RallazoImageLibrary.Instance.GetImage(fi.FullName, out img))
                {
                    this.uc_basket.SetSource(this.OBSERVATION, this.m_basket, Observation.Process.Common.ERallazoProcessStep.master);
                    this.ClientFrame.SetContent(MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Master, this.OBSERVATION, fi.Name));
                    MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(img);
                    MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(this.OBSERVATION, null);
                }
            }
            else
            {
                MilaVio.Common.Log.RallazoLogger.LogError(MilaVio.Resources.Localization.RallazoStrings.UC_MastersComputeError, MilaVio.Common.Log.LogLevel.Basic, true);
            }
        }
        #endregion

        private void OnIndexChanged(object sender, BasketImageEventArgs args)
        {

        }

        /// <summary>
        /// Rebinds uc_basket on load with whatever observation and basket were set before.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.uc_basket.SetSource(this.OBSERVATION, this.m_basket, Observation.Process.Common.ERallazoProcessStep.master);
        }

        private void uc_basket_ComputeAllClicked(object sender, BasketImageEventArgs args)
        {

        }
    }
}
