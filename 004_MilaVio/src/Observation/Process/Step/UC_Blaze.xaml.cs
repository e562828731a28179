/*
 * Shows the blaze step for the object, calibration and flat baskets of an observation and runs
 * that step in the background. SetContext resolves the three baskets, and Refresh points each
 * child control at the stack-step file as source and the blaze-step file as target for the current
 * order. A compute click stores the basket class and image index in fields, starts the
 * observation's compute process and hands it to a BackgroundWorker. Compute reads those fields on
 * the worker thread, and ProcessFinished returns to the dispatcher to refresh the controls and
 * load a result into the 1D display. Two buttons display the stored blaze function of the current
 * order.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MilaVio.Observation.Process.Step
{
    /// <summary>
    /// Logique d'interaction pour UC_Blaze.xaml
    /// </summary>
    public partial class UC_Blaze : UserControl, IUiObsCommons
    {
        private MilaVio.Observation.Common.UcCommons m_commons;
        public MilaVio.Observation.Common.UcCommons Commons
        {
            get { return m_commons; }
            // The setter does not replace m_commons; it only copies the incoming Viewer into
            // m_commons and into the ClientFrame of the three child controls.
            set { m_commons.Viewer = uc_flat.ClientFrame = uc_object.ClientFrame = uc_calibration.ClientFrame = value.Viewer; }
        }

        /// <summary>
        /// Run parameters written by button_compute_Click just before the worker starts, then read
        /// by Compute on the worker thread and by ProcessFinished afterwards.
        /// </summary>
        private EnumRallazoImageClass m_runBasketClass = EnumRallazoImageClass.Object;
        private int m_runImgIndex = -1;

        /// <summary>
        /// Steps used to build file names: source files come from the stack step and results go to
        /// the blaze step.
        /// </summary>
        private ERallazoProcessStep m_stepSource = ERallazoProcessStep.stack;
        private ERallazoProcessStep m_stepTarget = ERallazoProcessStep.blaze;

        private RallazoBasket m_basket_object;
        private RallazoBasket m_basket_calibration;
        private RallazoBasket m_basket_flat;

        /// <summary>
        /// Constructeur par defaut
        /// </summary>
        public UC_Blaze()
        {
            // Created before InitializeComponent with the accessibility callback, so m_commons
            // exists before any XAML-wired handler or the Commons setter touches it.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            LoadStrings();
        }

        /// <summary>
        /// Chargement des textes selon localisation
        /// </summary>
        private void LoadStrings()
        {

            button_show_blaze_function.Content = RallazoStrings.ShowBlazeFunction;
            button_show_blaze_function_in_viewer.Content = RallazoStrings.ShowBlazeFunctionInViewer;
        }

        /// <summary>
        /// Notifie un changement de statut
        /// </summary>
        private void NotifyStatusChanged()
        {
            // Resets the blaze step status, saves the observation and notifies listeners, in that
            // order, so the saved observation already holds the reset status.
            var status = Commons.UiContext.Observation.Process.Results.STATUS_MGR.Get(m_stepTarget);
            status.ResetStatus();
            Commons.UiContext.Observation.Save();
            Commons.NotifyDataChanged(null);
        }

        public override string ToString()
        {
            return new RallazoProcessStepId(m_stepTarget).Name();

        }


        /// <summary>
        /// Evenement de chargement du user control par WPF
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Set context containing observation
        /// </summary>
        public void SetContext(UiContext_Observation context, object list_basket_identifier)
        {
            // If any basket lookup fails, the remaining lookups and Refresh are skipped, and
            // Refresh later stops at its basket null check.
            Commons.UiContext = context;

            if (!Commons.UiContext.Observation.Baskets.GetImageBasket(BasketId.Object1, out m_basket_object))
                return;
            if (!Commons.UiContext.Observation.Baskets.GetImageBasket(BasketId.Calibration1, out m_basket_calibration))
                return;
            if (!Commons.UiContext.Observation.Baskets.GetImageBasket(BasketId.Flat1, out m_basket_flat))
                return;

            Refresh();
        }

        private void OnRefreshUIRequested(object sender, EventArgs e)
        {
            Refresh();
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // Guarded by IsInitialized because the callback is registered in the constructor
            // before InitializeComponent creates the child controls.
            if (this.IsInitialized)
            {
                // Queued on the dispatcher so the child controls are touched only on the UI
                // thread, whatever thread raises the event.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    uc_object.IsEnabled = (args.Accessible);
                    uc_calibration.IsEnabled = (args.Accessible);
                    uc_flat.IsEnabled = (args.Accessible);
                }));
            }
        }

        /// <summary>
        /// Update GUI
        /// </summary>
        public void Refresh()
        {
            // Without an observation or its three baskets there are no filenames to build, so nothing is shown.
            if (Commons.UiContext.Observation == null)
                return;
            if (m_basket_object == null || m_basket_calibration == null || m_basket_flat == null)
                return;

            // A call from another thread re-enters Refresh through the dispatcher and returns at
            // once, so the updates below run only on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    Refresh();
                }));
                return;
            }

            // Each file name is built from the basket id, the step, index -1 and the current
            // order; the three SetSource calls differ only in the basket they pass.
            uc_object.SetSource(
            Commons.UiContext.Observation,
            m_basket_object.Header.Name,
            new FileInfo(Commons.UiContext.Observation.Process.GetFilename(m_basket_object.Header.Id, m_stepSource, -1, Commons.UiContext.Order.Order)),
            true,
            new FileInfo(Commons.UiContext.Observation.Process.GetFilename(m_basket_object.Header.Id, m_stepTarget, -1, Commons.UiContext.Order.Order)),
            true,
            m_stepTarget);

            uc_calibration.SetSource(
           Commons.UiContext.Observation,
           m_basket_calibration.Header.Name,
           new FileInfo(Commons.UiContext.Observation.Process.GetFilename(m_basket_calibration.Header.Id, m_stepSource, -1, Commons.UiContext.Order.Order)),
           true,
           new FileInfo(Commons.UiContext.Observation.Process.GetFilename(m_basket_calibration.Header.Id, m_stepTarget, -1, Commons.UiContext.Order.Order)),
           true,
           m_stepTarget);

           uc_flat.SetSource(
           Commons.UiContext.Observation,
           m_basket_flat.Header.Name,
           new FileInfo(Commons.UiContext.Observation.Process.GetFilename(m_basket_flat.Header.Id, m_stepSource, -1, Commons.UiContext.Order.Order)),
           true,
           new FileInfo(Commons.UiContext.Observation.Process.GetFilename(m_basket_flat.Header.Id, m_stepTarget, -1, Commons.UiContext.Order.Order)),
           true,
           m_stepTarget);

            // Both display buttons are enabled only for an eShel process whose blaze results hold
            // a non-empty function for the current order; otherwise both are disabled.
            bool isEnabled = false;
            ObsProcess_eShel process;
            if (Commons.GetProcess_eShel(out process))
            {
                if (process.ResultsEshel.Blaze.ContainsKey(Commons.UiContext.Order.Order)
                 && process.ResultsEshel.Blaze[Commons.UiContext.Order.Order].Function.Length > 0)
                {
                    isEnabled = true;
                }
            }

            this.button_show_blaze_function.IsEnabled = isEnabled;
            this.button_show_blaze_function_in_viewer.IsEnabled = isEnabled;

        }
        /// <summary>
        /// Evenement de lancement du traitement
        /// </summary>
        private void button_compute_Click(EnumRallazoImageClass basket, int index)
        {
            // The same process object gates the run through StartProcess and is passed as the
            // worker argument, so Compute ends the process that was started here.
            ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();

            // If StartProcess refuses, nothing is queued and the run fields keep the running values.
            if (!process.StartProcess())
                return;

            m_runBasketClass = basket;
            m_runImgIndex = index;

            // A new BackgroundWorker is made for each click; Compute runs on a pool thread, and
            // ProcessFinished is raised when Compute returns or throws.
            BackgroundWorker bg = new BackgroundWorker();

            bg.DoWork += new DoWorkEventHandler(Compute);
            bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            bg.RunWorkerAsync(process);
        }

        /// <summary>
        /// Lancement du traitement
        /// </summary>
        public void Compute(object sender, DoWorkEventArgs e)
        {

            int imgId = m_runImgIndex;

            // A pool thread does not take the UI thread's culture, so the configured language is
            // applied here for any localized text or formatting the step produces.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            ObsProcess process = (ObsProcess)e.Argument;
            BasketImageId basketimg = BasketImageId.GetId(m_runBasketClass, 1, imgId);
            try
            {
                // The step receives the blaze target step, the basket image id and the result of
                // Order.Duplicate() rather than the control's live Order object.
                e.Result = process.ProcessStep(ProcessExecContext.GetContext(m_stepTarget, basketimg, this.Commons.UiContext.Order.Duplicate()));
            }
            finally
            {
                // EndProcess runs whether ProcessStep returns or throws; an exception leaves
                // e.Result unset.
                process.EndProcess();
            }
        }

        /// <summary>
        /// Fin du traitement
        /// </summary>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // The UI update is queued to this control's dispatcher, so it runs on the UI thread
            // whichever thread raises RunWorkerCompleted.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                // The cast assumes ProcessStep returned a bool; after an exception the run is
                // reported as failed without reading e.Result.
                ProcessFinished(e.Error == null && (bool)e.Result);
            }));
        }

        /// <summary>
        /// Update GUI
        /// </summary>
        private void ProcessFinished(bool p_result)
        {
            RallazoObservation observation = Commons.UiContext.Observation;

            // When the run fails, nothing is refreshed or displayed.
            if (p_result == true)
            {
                RallazoBasket basket = null;

                // Only the Object class maps to the main object basket; calibration and flat runs
                // both use the calibration object basket.
                switch (m_runBasketClass)
                {
                    case EnumRallazoImageClass.Object:
                        basket = observation.Baskets.GetBasket_MainObject();
                        break;
                    default:
                        basket = observation.Baskets.GetBasket_CalibObject();
                        break;
                }

                Refresh();

                RallazoImageProcess img = null;
                // The file shown is the extraction-step output for the run's image index with
                // order -1, read through the image library; if GetImage fails, the viewer keeps
                // its current content.
                FileInfo file = new FileInfo(
                observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.extraction, m_runImgIndex, -1));

                if (RallazoImageLibrary.Instance.GetImage(file.FullName, out img))
                {
                    // The shared 1D display is cleared first so that only this spectrum is shown.
                    RallazoRunningContext.Instance.IMAGE_DP_1D.RemoveAll();
                    RallazoRunningContext.Instance.IMAGE_DP_1D.AddSpectrum(img, 0, file.Name, observation.Process.Params.KeepRawAduLevel?EAduUnit.RAW:EAduUnit.NORMALIZED, true);
                    Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_DP_1D, String.Format(RallazoStrings.FreeDesk_Blaze, observation.Name, file.Name));
                }
            }
        }



        #region Objet events

        /// <summary>
        /// Each child control's compute click starts the step with image index -1, the same value
        /// the extraction control passes for compute-all.
        /// </summary>
        private void Uc_object_ComputeClicked(object sender, EventArgs args)
        {
            button_compute_Click(EnumRallazoImageClass.Object, -1);
        }

        #endregion

        #region Calibration events



        private void Uc_calibration_ComputeClicked(object sender, EventArgs args)
        {
            button_compute_Click(EnumRallazoImageClass.Calibration, -1);
        }


        #endregion

        #region Flat events
        private void Uc_flat_ComputeClicked(object sender, EventArgs e)
        {
            button_compute_Click(EnumRallazoImageClass.Flat, -1);
        }
        #endregion

        private void button_show_blaze_function_Click(object sender, RoutedEventArgs e)
        {
            ObsProcess_eShel process;
            if (!Commons.GetProcess_eShel(out process))
                return;

            // If there is no stored result for the current order, nothing is shown.
            if (!process.ResultsEshel.Blaze.ContainsKey(Commons.UiContext.Order.Order))
                return;

            ProcessStepResults_Blaze results = process.ResultsEshel.Blaze[Commons.UiContext.Order.Order];
            // The function array becomes the DATA of a new image so it can be added as a spectrum.
            RallazoImageProcess processImg = new RallazoImageProcess();
            processImg.DATA = results.Function;
            // Unlike ProcessFinished, this handler does not clear the shared display, so the
            // function is added next to any spectra already shown.
            RallazoRunningContext.Instance.IMAGE_DP_1D.AddSpectrum(processImg, 0, "Blaze function", process.Params.KeepRawAduLevel ? EAduUnit.RAW : EAduUnit.NORMALIZED, true);
            Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_DP_1D, String.Format(RallazoStrings.FreeDesk_Blaze, Commons.UiContext.Observation.Name, Commons.UiContext.Order.Order));
        }

        private void button_show_blaze_function_in_viewer_Click(object sender, RoutedEventArgs e)
        {
            ObsProcess_eShel process;
            if (!Commons.GetProcess_eShel(out process))
                return;

            if (!process.ResultsEshel.Blaze.ContainsKey(Commons.UiContext.Order.Order))
                return;

            ProcessStepResults_Blaze results = process.ResultsEshel.Blaze[Commons.UiContext.Order.Order];
            RallazoImageProcess processImg = new RallazoImageProcess();
            processImg.DATA = results.Function;
            // Sends the same function to the fit viewer instead of the 1D display, leaving the
            // main viewer's content unchanged.
            RallazoRunningContext.Instance.WinFitViewer.AddSpectrum(processImg, 0, "Blaze function");
        }
    }
}
