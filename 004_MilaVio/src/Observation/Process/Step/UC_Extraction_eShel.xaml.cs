/*
 * Shows the extraction step of an observation: navigators for the object and calibration baskets,
 * and a single-file control for the flat basket, all taking their sources from the
 * echelle-geometry outputs. SetContext resolves the three baskets and configures the child
 * controls, and Refresh re-syncs them on the UI thread. A compute click records a basket class and
 * image index, then a BackgroundWorker runs the extraction step on the observation's process.
 * ProcessFinished, back on the dispatcher, refreshes the controls and shows the extracted
 * spectrum.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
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
    /// Logique d'interaction pour UC_Extraction_eShel.xaml
    /// </summary>
    public partial class UC_Extraction_eShel : UserControl, IUiObsCommons
    {
        private MilaVio.Observation.Common.UcCommons m_commons;
        public MilaVio.Observation.Common.UcCommons Commons
        {
            get { return m_commons; }
            // The object and calibration navigators receive the whole Commons value, while the
            // flat control and m_commons take only its Viewer; m_commons itself is not replaced.
            set { m_commons.Viewer = uc_flat.ClientFrame = value.Viewer; uc_object.Commons = uc_calibration.Commons = value; }
        }

        /// <summary>
        /// Written just before a run starts, then read by Compute on the worker thread and by
        /// ProcessFinished; an index of -1 comes from the compute-all handlers and the flat
        /// handler.
        /// </summary>
        private EnumRallazoImageClass m_runBasketClass = EnumRallazoImageClass.Object;
        private int m_runImgIndex = -1;

        /// <summary>
        /// Files are read from the echelle-geometry step and written to the extraction step.
        /// </summary>
        private ERallazoProcessStep m_stepSource = ERallazoProcessStep.geometryEchelle;
        private ERallazoProcessStep m_stepTarget = ERallazoProcessStep.extraction;

        private RallazoBasket m_basket_object;
        private RallazoBasket m_basket_calibration;
        private RallazoBasket m_basket_flat;


        /// <summary>
        /// Constructeur par defaut
        /// </summary>
        public UC_Extraction_eShel()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            LoadStrings();

            // Set after InitializeComponent has created the three child controls: source tools are
            // hidden and target tools shown on all three.
            uc_flat.ShowUiTools_Source = uc_object.ShowUiTools_Source= uc_calibration.ShowUiTools_Source=false;
            uc_flat.ShowUiTools_Target = uc_object.ShowUiTools_Target=uc_calibration.ShowUiTools_Target=true;
        }

        /// <summary>
        /// Chargement des textes selon localisation
        /// </summary>
        private void LoadStrings()
        {

        }

        /// <summary>
        /// Notifie un changement de statut
        /// </summary>
        private void NotifyStatusChanged()
        {
            // Resets the target step status through STATUS_MGR, then saves the observation and
            // notifies listeners, in that order.
            Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(m_stepTarget);
            Commons.UiContext.Observation.Save();
            Commons.NotifyDataChanged(null);
        }

        /// <summary>
        /// Evenement de chargement du user control par WPF
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        public override string ToString()
        {
            return new RallazoProcessStepId(m_stepTarget).Name();

        }


        /// <summary>
        /// Set context containing observation
        /// </summary>
        public void SetContext(UiContext_Observation context, object list_basket_identifier)
        {
            Commons.UiContext = context;
            // A failed lookup returns before the navigators and the flat control are configured
            // and before Refresh runs.
            if (!Commons.UiContext.Observation.Baskets.GetImageBasket(BasketId.Object1, out m_basket_object))
                return;
            if (!Commons.UiContext.Observation.Baskets.GetImageBasket(BasketId.Calibration1, out m_basket_calibration))
                return;
            if (!Commons.UiContext.Observation.Baskets.GetImageBasket(BasketId.Flat1, out m_basket_flat))
                return;

            // Both navigators receive the same pair of steps; they differ only in the basket they
            // are given.
            uc_object.SetContext(
            Commons.UiContext,
            new UiContextParams_BasketNavigator(m_basket_object, m_stepTarget, true, true, m_stepSource, true, false));
            uc_calibration.SetContext(
                    Commons.UiContext,
                    new UiContextParams_BasketNavigator(m_basket_calibration, m_stepTarget, true, true, m_stepSource, true, false));

            // Here the source flag is true and the target flag false, the reverse of the flat call
            // in Refresh, which calls SetSource again at the end of this method.
            uc_flat.SetSource(
            Commons.UiContext.Observation,
            m_basket_flat.Header.Name,
            new FileInfo(Commons.UiContext.Observation.Process.GetFilename(m_basket_flat.Header.Id, m_stepSource, -1, Commons.UiContext.Order.Order)),
            true,
            new FileInfo(Commons.UiContext.Observation.Process.GetFilename(m_basket_flat.Header.Id, m_stepTarget, -1, Commons.UiContext.Order.Order)),
            false,
            m_stepTarget);

            Refresh();
        }

        private void OnRefreshUIRequested(object sender, EventArgs e)
        {
            Refresh();
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (this.IsInitialized)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    uc_object.SetButtonEnabledStates(args.Accessible);
                    uc_calibration.SetButtonEnabledStates(args.Accessible);
                    uc_flat.IsEnabled = (args.Accessible);


                }));
            }
        }


        /// <summary>
        /// Update GUI
        /// </summary>
        public void Refresh()
        {
            // Refresh expects SetContext to have filled m_basket_flat, because it reads that
            // basket's header below.
            if (Commons.UiContext.Observation == null)
                return;

            // A call from another thread is re-posted to the dispatcher and returns, so the child
            // controls are touched only on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    Refresh();
                }));
                return;
            }

            // The navigators refresh themselves; only the flat control has its file names rebuilt
            // for the current order.
            uc_calibration.Refresh();
            uc_object.Refresh();

            uc_flat.SetSource(
            Commons.UiContext.Observation,
            m_basket_flat.Header.Name,
            new FileInfo(Commons.UiContext.Observation.Process.GetFilename(m_basket_flat.Header.Id, m_stepSource, -1, Commons.UiContext.Order.Order)),
            false,
            new FileInfo(Commons.UiContext.Observation.Process.GetFilename(m_basket_flat.Header.Id, m_stepTarget, -1, Commons.UiContext.Order.Order)),
            true,
            m_stepTarget);

        }
        /// <summary>
        /// Evenement de lancement du traitement
        /// </summary>
        private void button_compute_Click(EnumRallazoImageClass basket, int index)
        {
            // StartProcess gates the run; when it fails, the run fields keep their previous values
            // and no worker starts.
            ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();

            if (!process.StartProcess())
                return;
            m_runBasketClass = basket;
            m_runImgIndex = index;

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
            // The worker thread takes the configured language so that the step runs with it.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            ObsProcess process = (ObsProcess)e.Argument;
            // m_runImgIndex goes straight into the basket image id: either an image index from a
            // navigator's compute click, or -1 from compute-all and the flat button.
            BasketImageId basketimg = BasketImageId.GetId(m_runBasketClass, 1, m_runImgIndex);
            try
            {
                e.Result = process.ProcessStep(ProcessExecContext.GetContext(m_stepTarget, basketimg, this.Commons.UiContext.Order.Duplicate()));
            }
            finally
            {
                // The finally block runs EndProcess even when ProcessStep throws, so every
                // successful StartProcess is matched by an EndProcess.
                process.EndProcess();
            }
        }

        /// <summary>
        /// Fin du traitement
        /// </summary>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                // e.Result is cast only when the worker did not throw, because an exception leaves
                // it unset.
                ProcessFinished(e.Error == null && (bool)e.Result);
            }));
        }

        /// <summary>
        /// Update GUI
        /// </summary>
        private void ProcessFinished(bool p_result)
        {
            if (p_result == true)
            {

                RallazoObservation observation = Commons.UiContext.Observation;
                RallazoBasket basket = null;
                // Any class other than Object, including Flat, is looked up as the calibration
                // object basket.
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
                // The extraction output for the run's image index with order -1 is loaded; if the
                // library cannot provide it, nothing is displayed.
                FileInfo file = new FileInfo(
                observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.extraction, m_runImgIndex, -1));

                if (RallazoImageLibrary.Instance.GetImage(file.FullName, out img))
                {
                    // The shared 1D display is emptied first, then the spectrum is added in raw or
                    // normalized units according to the KeepRawAduLevel setting.
                    RallazoRunningContext.Instance.IMAGE_DP_1D.RemoveAll();
                    RallazoRunningContext.Instance.IMAGE_DP_1D.AddSpectrum(img, 0, file.Name, observation.Process.Params.KeepRawAduLevel?EAduUnit.RAW:EAduUnit.NORMALIZED, true);
                    Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_DP_1D, String.Format(RallazoStrings.FreeDesk_Extraction, Commons.UiContext.Observation.Name,     file.Name));
                }
            }
        }



        #region Objet events

        private void Uc_object_ComputeClicked(object sender, Basket.BasketImageEventArgs args)
        {
            // The basket class comes from the event's basket id, so this handler works for
            // whichever navigator raised the event; ComputeClicked passes the chosen image index.
            button_compute_Click(args.ID.Basket_Id.RallazoType, args.ID.Image);
        }

        private void Uc_object_ComputeAllClicked(object sender, Basket.BasketImageEventArgs args)
        {
            // Compute-all passes -1 in place of an image index.
            button_compute_Click(args.ID.Basket_Id.RallazoType, -1);
        }

        #endregion

        #region Calibration events

        private void Uc_calibration_ComputeClicked(object sender, Basket.BasketImageEventArgs args)
        {
            button_compute_Click(args.ID.Basket_Id.RallazoType, args.ID.Image);
        }

        private void Uc_calibration_ComputeAllClicked(object sender, Basket.BasketImageEventArgs args)
        {
            button_compute_Click(args.ID.Basket_Id.RallazoType, -1);
        }


        #endregion

        #region Flat events
        private void Uc_flat_ComputeClicked(object sender, EventArgs e)
        {
            // The flat handler always passes -1 as the image index.
            button_compute_Click(EnumRallazoImageClass.Flat, -1);
        }
        #endregion
    }
}
