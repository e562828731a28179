/*
 * Handles one master basket inside the masters list. A basket navigator shows its images, a button
 * opens the result file in Explorer, and computing runs the master step, or the flat step for a
 * flat basket, on a BackgroundWorker. SetContext must be given a RallazoBasket first, because
 * compute, explore and the result display all rebuild the master file name from m_basket's id.
 * After a successful run the master image is loaded from the image library and shown in the shared
 * 2D image workspace.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System.ComponentModel;
using System.IO;
using MilaVio.Img;
using System.Threading;
using System.Diagnostics;
using MilaVio.Config;

namespace MilaVio.Observation.Process.Step.Master
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Master.xaml
    /// </summary>
    public partial class UserControl_Master : UserControl, IUiObsCommons
    {
        #region Data
        private UcCommons m_commons;
        /// <summary>
        /// Starts as an empty basket so its Header can be read before SetContext supplies the real
        /// one.
        /// </summary>
        private RallazoBasket m_basket = new RallazoBasket();

        #endregion Data

        #region Access
        public UcCommons Commons
        {
            get { return m_commons; }
            // Keeps its own UcCommons and callback and copies only the viewer, while the navigator
            // receives the whole assigned value.
            set
            {
                m_commons.Viewer = value.Viewer;
                uc_basket.Commons = value;
            }
        }
        #endregion Access

        #region Constructor

        public UserControl_Master()
        {
            m_commons = new UcCommons( OnObservationAccessibilityChanged );
            InitializeComponent();

            uc_basket.Commons.DataChanged += OnIndexChanged;
            // Compute-all is hidden here; its click handler below does nothing.
            uc_basket.SetComputeAllVisibility( false );
        }

        #endregion Constructor

        #region Refresh

        /// <summary>
        /// The context is stored before the type check, so a non-basket argument updates the
        /// context but keeps the previous basket and navigator setup.
        /// </summary>
        public void SetContext( UiContext_Observation context, object basket )
        {
            Commons.UiContext = context;

            RallazoBasket l_basket = basket as RallazoBasket;
            if( l_basket == null ) { return; }

            m_basket = l_basket;
            uc_basket.SetContext( Commons.UiContext, new UiContextParams_BasketNavigator( m_basket, ERallazoProcessStep.master, false, ERallazoProcessStep.global, false ) );
        }

        public void Refresh()
        {
            // List Baskets
            uc_basket.Refresh();
        }

        public void OnObservationAccessibilityChanged( object sender, AccessEventArgs args )
        {
            if( !IsInitialized ) { return; }
            Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( delegate ()
            {
                // Runs on the UI thread through the dispatcher and toggles the navigator's buttons
                // together.
                uc_basket.SetButtonEnabledStates( args.Accessible );
            } ) );
        }

        #endregion Refresh

        #region Buttons
        /// <summary>
        /// Explore to select result file to results directory
        /// </summary>
        /// <param name="sender">Ignored</param>
        /// <param name="e">Ignored</param>
        private void button_explore_Click( object sender, RoutedEventArgs e )
        {
            // Explorer's /select, switch opens the folder holding the master result with that file
            // highlighted; it is the same path ProcessFinished loads.
            string l_args = @"/select," + Commons.UiContext.Observation.Process.GetFilename( m_basket.Header.Id, ERallazoProcessStep.master, -1, -1 );
            System.Diagnostics.Process.Start( "Explorer", l_args );
        }

        #endregion Buttons

        #region Compute

        private void uc_basket_ComputeClicked( object sender, Basket.BasketImageEventArgs e )
        {
            ObsProcess l_process = Commons.UiContext.Observation.GetComputeProcess();
            // A duplicate of the basket id goes into the process parameters, so they hold their
            // own copy; Compute later passes it to the step context.
            l_process.Params.BASKET_IMAGE_ID.Basket_Id = m_basket.Header.Id.Duplicate();
            // When StartProcess refuses, no worker is created and EndProcess is not needed.
            if( !l_process.StartProcess() ) { return; }

            BackgroundWorker l_worker = new BackgroundWorker();
            l_worker.DoWork += Compute;
            l_worker.RunWorkerCompleted += ProcessFinished;
            l_worker.RunWorkerAsync( l_process );
        }

        public void Compute( object sender, DoWorkEventArgs e )
        {
            // The worker thread takes the configured language as its culture, matching the UI's
            // localized text and number formats.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            ObsProcess l_process = (ObsProcess)e.Argument;
            // A flat basket is processed as the flat step, every other basket as the master step.
            ERallazoProcessStep l_step = ( m_basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat ) ? ERallazoProcessStep.flat : ERallazoProcessStep.master;
            try
            {
                e.Result = l_process.ProcessStep( ProcessExecContext.GetContext( l_step, l_process.Params.BASKET_IMAGE_ID ) );
            }
            finally
            {
                // Runs after the step so the process is ended even if the step throws.
                l_process.EndProcess();
            }
        }

        public void ProcessFinished( object sender, RunWorkerCompletedEventArgs e )
        {
            // RunWorkerCompleted's Result is read only when Compute did not throw; reading it
            // after an exception would raise it again.
            Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( delegate ()
            {
                ProcessFinished( e.Error == null && (bool)e.Result );
            } ) );
        }

        /// <summary>
        /// On success the master file is looked up in the image library, and if it cannot be found
        /// the method returns without logging or refreshing. Otherwise the navigator is refreshed
        /// and the image is shown in the shared 2D workspace, titled from the observation and the
        /// file name.
        /// </summary>
        private void ProcessFinished( bool p_result )
        {
            if( p_result )
            {
                RallazoImageAcq l_img;
                FileInfo l_file = new FileInfo( Commons.UiContext.Observation.Process.GetFilename( m_basket.Header.Id, ERallazoProcessStep.master, -1, -1 ) );
                if( !RallazoImageLibrary.Instance.GetImage( l_file.FullName, out l_img ) ) { return; }

                uc_basket.Refresh();
                Commons.Viewer.SetContent( RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format( RallazoStrings.FreeDesk_Master, Commons.UiContext.Observation, l_file.Name ) );
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage( l_img );
                // The image is set first, then SetContext hands the workspace the observation,
                // which moves the focus to it.
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext( Commons.UiContext.Observation, true, null ); // now focus on this ws
                return;
            }
            // Reached only when the step returned false or threw.
            RallazoLogger.LogError( RallazoStrings.UC_MastersComputeError, LogLevel.Basic, true );
        }

        private void OnIndexChanged( object sender, EventArgs e )
        {

        }

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            uc_basket.Refresh();
        }

        #endregion Compute

        private void uc_basket_ComputeAllClicked( object sender, BasketImageEventArgs args )
        {

        }
    }
}
