/*
 * Hosts the preprocess view of a single basket by wrapping the uc_basket navigator. SetContext
 * stores the basket and points the navigator at its preprocess images. A compute request stores
 * the image ID on the observation's compute process and starts it. The preprocess step then runs
 * on a BackgroundWorker, and its completion is posted back to the dispatcher. On success the
 * produced image is fetched from the image library and shown in the shared 2D workspace; on
 * failure an error is logged. The explore button opens Windows Explorer on the current preprocess
 * file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Diagnostics;

using MilaVio.Img;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Observation.Common;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using MilaVio.Config;

namespace MilaVio.Observation.Process.Step.PreProcess
{
    /// <summary>
    /// Interaction logic for UserControl_PreProcess.xaml
    /// </summary>
    public partial class UserControl_PreProcess : UserControl, IUiObsCommons
    {
        #region IUiObsCommons

        private UcCommons m_commons;
        public UcCommons Commons
        {
            get
            {
                return this.m_commons;
            }
            set
            {
                // The setter never replaces m_commons. It takes only the Viewer from the given
                // value and passes the whole value on to the navigator, so the UiContext on
                // m_commons stays as it was.
                this.m_commons.Viewer = value.Viewer;
                this.uc_basket.Commons = value;
            }
        }
        #endregion

        #region private Members

        private RallazoBasket m_basket = new RallazoBasket();
        #endregion

        public UserControl_PreProcess()
        {
            // Created before InitializeComponent so Commons is usable from the start. The
            // DataChanged subscription has to wait until after InitializeComponent, when uc_basket
            // exists.
            this.m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            this.uc_basket.Commons.DataChanged += new EventHandler(OnIndexChanged);
        }

        /// <summary>
        /// Implements interface
        /// </summary>
        public void SetContext(UiContext_Observation context, object basket)
        {
            this.Commons.UiContext = context;
            // An argument that is not a RallazoBasket leaves m_basket null, and the explore and
            // result handlers read m_basket.Header.
            this.m_basket = basket as RallazoBasket;
            this.uc_basket.SetContext(this.Commons.UiContext, new UiContextParams_BasketNavigator(
                m_basket,
                ERallazoProcessStep.preprocess,
                false,
                ERallazoProcessStep.global,
                false));
        }

        public void Refresh()
        {
            this.uc_basket.Refresh();
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // Calls that arrive before the XAML is initialized are skipped. The button update is
            // posted to the dispatcher so it runs on the UI thread, whatever thread raised the
            // event.
            if (this.IsInitialized)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                    delegate ()
                    {
                        this.uc_basket.SetButtonEnabledStates(args.Accessible);
                    }));
            }
        }

        private void OnIndexChanged(object sender, EventArgs e)
        {
        }

        #region GUI Event handling

        private void button_explore_Click(object sender, RoutedEventArgs e)
        {
            // Builds the preprocess output filename for the image at the navigator's current
            // INDEX.
            string currentFitsFilename = this.Commons.UiContext.Observation.Process.GetFilename(
                m_basket.Header.Id,
                ERallazoProcessStep.preprocess,
                this.uc_basket.INDEX,
                -1);

            // Explorer's /select switch opens the containing folder with the file highlighted; the
            // quotes keep a path with spaces as one argument.
            string presetarg_param = "/select,\"" + currentFitsFilename + "\"";
            System.Diagnostics.Process.Start("Explorer", presetarg_param);
        }

        /// <summary>
        /// Execute process on view's basket object
        /// </summary>
        private void uc_basket_ComputeClicked(object sender, BasketImageEventArgs e)
        {
            ObsProcess process = this.Commons.UiContext.Observation.GetComputeProcess();
            process.Params.BASKET_IMAGE_ID = e.ID.Duplicate();
            // When StartProcess returns false, no worker is created and EndProcess is not called.
            if (!process.StartProcess())
                return;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(Compute);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            bw.RunWorkerAsync(process);
        }

        /// <summary>
        /// Run processing in a background worker
        /// </summary>
        public void Compute(object sender, DoWorkEventArgs e)
        {
            // Sets the worker thread's culture to the configured language so localized text and
            // formatting match the UI.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

            ObsProcess process = (ObsProcess)e.Argument;
            try
            {
                e.Result = process.ProcessStep(ProcessExecContext.GetContext(
                    ERallazoProcessStep.preprocess,
                    process.Params.BASKET_IMAGE_ID));
            }
            finally
            {
                // Runs even if ProcessStep throws; ProcessFinished then treats the step as failed.
                process.EndProcess();
            }
        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                delegate ()
                {
                    // The && short-circuits, so e.Result is never read when the step threw;
                    // reading it while Error is set would throw.
                    this.ProcessFinished(e.Error == null && (bool)e.Result);
                }));
        }

        private void ProcessFinished(bool p_result)
        {
            if (p_result)
            {
                // Display result
                FileInfo resFile = new FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(
                    m_basket.Header.Id,
                    ERallazoProcessStep.preprocess,
                    this.uc_basket.INDEX,
                    -1));
                RallazoImageAcq resImage;
                // If the library cannot provide the image, the method returns before refreshing
                // the navigator.
                if (!RallazoImageLibrary.Instance.GetImage(resFile.Name, out resImage))
                    return;
                this.uc_basket.Refresh();
                // With no Viewer, the navigator is still refreshed but the result is not
                // displayed.
                if (this.Commons.Viewer != null)
                {
                    this.Commons.Viewer.SetContent(
                    RallazoRunningContext.Instance.IMAGE_WS_2D,
                    string.Format(RallazoStrings.FreeDesk_PreProcess, this.Commons.UiContext.Observation.Name, resFile.Name));
                    RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(resImage);
                    RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(this.Commons.UiContext.Observation, true);
                }
            }
            else
            {
                RallazoLogger.LogError(RallazoStrings.UC_PreProcessComputeError, LogLevel.Basic, true);
            }
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
    }
}
