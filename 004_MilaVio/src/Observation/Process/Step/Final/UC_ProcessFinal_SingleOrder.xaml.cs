/*
 * Shows the final step of a single-order run. It points the basket viewer at the main object's
 * crop and final files, runs the final step on a BackgroundWorker, and on success draws the
 * extracted spectrum in a profile workspace with Balmer lines marked. Refresh is driven by
 * SetContext and the Loaded event. The compute path goes from ComputeClicked to Compute on the
 * worker thread, then to ProcessFinished posted back to the dispatcher. The UcCommons held here
 * carries the observation context and the viewer, and its accessibility callback enables or
 * disables the basket control.
 */
using OxyPlot;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum;
using MilaVio.Spectrum.Lines;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Observation.Process.Step.Final
{
    public partial class UC_ProcessFinal_SingleOrder : UserControl, IUiObsCommons
    {
        #region Data
        /// <summary>
        /// Created in the constructor with this control's accessibility callback. The Commons
        /// setter only copies a viewer into it, so the callback and the context stay owned by this
        /// instance.
        /// </summary>
        private UcCommons m_commons;
        /// <summary>
        /// A single profile workspace is reused for every successful run: ProcessFinished
        /// overwrites curve 0 and adds the Balmer annotations to it each time.
        /// </summary>
        private UserControl_WorkshopProfil ucProfil;

        #endregion Data

        #region Access

        public UcCommons Commons
        {
            get { return m_commons; }
            // Only the viewer is taken from the assigned value, and it also becomes the basket
            // control's client frame; the rest of the incoming UcCommons is not used.
            set
            {
                m_commons.Viewer = value.Viewer;
                uc_basketMain.ClientFrame = value.Viewer;
            }
        }
        #endregion Access

        #region Constructor

        public UC_ProcessFinal_SingleOrder()
        {
            m_commons = new UcCommons( OnObservationAccessibilityChanged );
            ucProfil = new UserControl_WorkshopProfil();

            InitializeComponent();

            uc_basketMain.Background = listbox_basket.Background;
            // Each time the basket control displays its target image, the Balmer markers are drawn
            // on its 1D viewer and the curve is refitted to the screen.
            uc_basketMain.TargetImageDisplayed += OnDisplayTarget;
            LoadStrings();
        }

        private void LoadStrings()
        {
        }

        /// <summary>
        /// Resets the Crop step status and saves before notifying listeners, so anything reacting
        /// to the change reads the saved observation.
        /// </summary>
        private void NotifyStatusChanged()
        {
            // Change and Save observation status
            Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset( ERallazoProcessStep.Crop );
            Commons.UiContext.Observation.Save();

            // Call Obs.frame and potentially the other frame
            Commons.NotifyDataChanged( null );
        }

        private void OnDisplayTarget( object sender, EventArgs args )
        {
            ShowBalmerLine( uc_basketMain.Viewer1D );
            uc_basketMain.Viewer1D.uc_display_curve.FitToScreen( true, true, false );
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderFinal;
        }
        #endregion Constructor

        #region Refresh

        public void SetContext( UiContext_Observation context, object paramsCrop )
        {
            Commons.UiContext = context;
            Refresh();
        }

        public void Refresh()
        {
            // Source => final
            RallazoBasket l_basket = Commons.UiContext.Observation?.Baskets.GetBasket_MainObject();
            // Without a main-object basket there is nothing to show. The IsInitialized check also
            // covers SetContext being called before the XAML parts are built.
            if( l_basket == null ) { return; }
            if( !IsInitialized ) { return; } // check necessary to avoid bugs

            RallazoObservation l_obs = Commons.UiContext.Observation;
            // Both file names are requested with -1, -1 as indexes. The crop output is shown as
            // the source and the final output as the Final step's result.
            FileInfo l_fileInCrop = new FileInfo( l_obs.Process.GetFilename( l_basket.Header.Id, ERallazoProcessStep.Crop, -1, -1 ) );
            FileInfo l_fileInFinal = new FileInfo( l_obs.Process.GetFilename( l_basket.Header.Id, ERallazoProcessStep.Final, -1, -1 ) );
            uc_basketMain.SetSource
                (
                    Commons.UiContext.Observation,
                    l_basket.Header.Name,
                    l_fileInCrop, true,
                    l_fileInFinal, true,
                    ERallazoProcessStep.Final
                );
        }

        public void OnObservationAccessibilityChanged( object sender, AccessEventArgs args )
        {
            if( !IsInitialized ) { return; }

            // Posted to the dispatcher so the IsEnabled change runs on the UI thread, whatever
            // thread raised the accessibility event.
            Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( delegate ()
            {
                // May do stuff also here but careful: test of IsInitialized is necassary
                uc_basketMain.IsEnabled = args.Accessible;
            } ) );
        }
        #endregion Refresh

        #region Compute

        private void uc_basketMain_ComputeClicked( object sender, EventArgs e )
        {
            if( Commons.UiContext.Observation == null ) { return; }
            // StartProcess gates the run. When it refuses, no worker starts and EndProcess is
            // never reached, so StartProcess and EndProcess stay paired.
            ObsProcess l_process = Commons.UiContext.Observation.GetComputeProcess();

            // Execute get parameters as well as an argument
            if( !l_process.StartProcess() ) { return; }
            System.ComponentModel.BackgroundWorker l_worker = new System.ComponentModel.BackgroundWorker();
            l_worker.DoWork += Compute;
            l_worker.RunWorkerCompleted += ProcessFinished;
            l_worker.RunWorkerAsync( l_process );
        }

        public void Compute( object sender, System.ComponentModel.DoWorkEventArgs e )
        {
            // The worker thread takes the configured language as its culture, so localized log
            // text and number formats match the UI.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

            ObsProcess l_process = (ObsProcess)e.Argument;
            ProcessExecContext l_context = ProcessExecContext.GetContext( ERallazoProcessStep.Final );          
            // EndProcess runs in finally, so the process is ended even when ProcessStep throws;
            // the exception then reaches ProcessFinished through e.Error.
            try
            {
                e.Result = l_process.ProcessStep( l_context );
            }
            finally
            {
                l_process.EndProcess();
            }
        }

        public void ProcessFinished( object sender, System.ComponentModel.RunWorkerCompletedEventArgs e )
        {
            Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( delegate ()
            {
                // Result is read only when Error is null, because reading it after a failed DoWork
                // rethrows; a failure therefore counts as false.
                ProcessFinished( e.Error == null && (bool)e.Result );
            } ) );
        }

        private void ProcessFinished( bool p_result )
        {
            if( p_result == false ) { return; }

            string l_frameName = Commons.UiContext.Observation.Name;
            RallazoObservation l_obs = Commons.UiContext.Observation;
            // With KeepRawAduLevel the title also carries the main basket's ADU level, or "-" when
            // GetExposure finds no exposure in the session folder.
            if( l_obs.Process.Params.KeepRawAduLevel )
            {
                string l_eadu = "-";
                if( l_obs.Baskets.GetBasket_MainObject().GetExposure( RallazoRunningContext.Instance.Session.Folder.FullName, out double l_e, out double l_adu ) ) { l_eadu = l_adu.ToString(); }
                l_frameName = string.Format( RallazoStrings.FreeDesk_Final_RawADU, l_obs.Name, l_eadu );
            }

            RallazoImageProcess l_monoOrder = null;
            // Lisa and Alpy600 runs both keep their spectrum in ProcessResults_Alpy600, and Uvex
            // runs keep theirs in ProcessResults_Uvex. Any other type is logged and leaves
            // l_monoOrder null.
            switch( Commons.UiContext.Observation.Process.ProcessIdentifier.Type )
            {
                case ERallazoProcessType.Lisa:
                case ERallazoProcessType.Alpy600:
                    l_monoOrder = (Commons.UiContext.Observation.Process.Results as Results.ProcessResults_Alpy600).SpectrumObject;
                    break;
                case ERallazoProcessType.Uvex:
                    l_monoOrder = ((Results.ProcessResults_Uvex)Commons.UiContext.Observation.Process.Results).SpectrumObject;
                    break;
                default:
                    RallazoLogger.LogError( "UC_ProcessFinal_SingleOrder::ProcessFinished : wrong process type", LogLevel.Basic, false );
                    break;
            }

            // Curve slot 0 is overwritten, so the workspace shows only the latest spectrum, with
            // its unit left as unknown.
            ucProfil.SetCurve( 0, l_monoOrder, l_obs.Name, EAduUnit.Unknown );

            Commons.Viewer.SetContent( ucProfil, l_frameName );
            ShowBalmerLine( ucProfil );
        }


        private void ShowBalmerLine( UserControl_WorkshopProfil uc )
        {
            // lines
            int lLayerId = 10, lZindex = 10;
            // Each returned line becomes a dashed axial annotation on layer 10. The z-index starts
            // at 10 and rises by one per line, so if 15 lines come back they use 10 through 24.
            SpectralLine[] l_lines = LinesBalmer.BalmerSpectralLines_air( 15 );
            foreach( SpectralLine l_line in l_lines )
            {
                uc.SetAnnotationAxialLine( lLayerId, lZindex, true, l_line.Wavelength, 1, LineStyle.Dash, true, RallazoStrings.WndRIB_BalmerLines, l_line.NameWithWavelength(), false, Brushes.BlueViolet );
                lZindex++;
            }
        }

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            // Refreshes again once loaded, since a SetContext call made before initialization
            // returned early.
            Refresh();
        }

        #endregion Compute   
    }
}
