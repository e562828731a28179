/*
 * WPF page for the echelle geometry step of an observation. It shows the main-object, calibration
 * and flat baskets beside the slant editor for the selected order, and runs the geometryEchelle
 * step on them. Slant edits return through OnSlantValueChanged, where they are copied into the
 * observation's per-order parameters and saved, and the calibration image is recomputed. Compute
 * runs the step on a BackgroundWorker and records the target basket and image in fields that the
 * worker and ProcessFinished read. On success, ProcessFinished refreshes the matching basket view
 * and loads the result for the current order into the shared 2D viewer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;

using System.Threading;
using MilaVio.Common;
using MilaVio.Common.Context;
using System.IO;

namespace MilaVio.Observation.Process.Step.Geometry
{
    /// <summary>
    /// Logique d'interaction pour UC_ProcessGeometryEshel.xaml
    /// </summary>
    public partial class UC_ProcessGeometryEshel : UserControl, IUiObsCommons
    {
        #region Fields

        /// <summary>
        /// Created in the constructor with the accessibility callback. The Commons setter only
        /// forwards the viewer and the given commons to the child controls and leaves this object
        /// in place.
        /// </summary>
        private UcCommons m_commons;
        private RallazoBasket m_basket_object;
        private RallazoBasket m_basket_calib;
        /// <summary>
        /// Set by Compute before the worker starts and read again when the run finishes. The
        /// compute-all and flat handlers pass -1.
        /// </summary>
        private int m_processImageIndex = -1;
        private EnumRallazoImageClass m_processBasketClass;

        #endregion Fields

        #region Properties

        public UcCommons Commons
        {
            get { return m_commons; }

            set
            {
                m_commons.Viewer = uc_basketFlat.ClientFrame = value.Viewer;
                uc_basketMain.Commons = uc_basketCali.Commons = value;
            }
        }

        private ProcessStepParams_GeometryEchelle ParamsGeometry
        {
            // Parameters are held per order, so this returns those for the order currently
            // selected in the UI context. It returns null when the observation's process is not an
            // eShel process.
            get { return ProcessEshel == null? null : ProcessEshel.ParamsEshel.Geometry(m_commons.UiContext.Order.Order); }
        }

        private ObsProcess_eShel ProcessEshel
        {
            get { return Commons.UiContext.Observation?.Process as ObsProcess_eShel; }
        }

        private ProcessResults_Echelle ResultsEshel
        {
            get { return ProcessEshel == null? null : ProcessEshel.Results as ProcessResults_Echelle; }
        }

        #endregion Properties

        #region Constructors

        public UC_ProcessGeometryEshel()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();

            // Child events are wired after InitializeComponent because the named child controls
            // exist only once it has run.
            uc_basketMain.Commons.DataChanged += uc_basketMain_IndexChanged;
            uc_basketCali.Commons.DataChanged += uc_basketCali_IndexChanged;

            uc_slant.DataChanged += OnSlantValueChanged;
            uc_slant.RequestPreviousOrder += OnPreviousOrderRequested;
            uc_slant.RequestNextOrder += OnNextOrderRequested;

            uc_basketFlat.DisplayImage += OnDisplayImage;
            // The embedded slant editor hides its own header and puts its set button in the
            // right-hand column.
            uc_slant.ShowHeader = false;
            uc_slant.Left = false;

            uc_basketMain.ShowUiTools_Source = uc_basketCali.ShowUiTools_Source = true;
            uc_basketMain.ShowUiTools_Target = uc_basketCali.ShowUiTools_Target = false;
        }

        #endregion Constructors

        #region Event handlers

        private void OnPreviousOrderRequested(object sender, System.EventArgs e)
        {
            // The order stays within Orders.Min..Orders.Max. The data-changed notice is sent even
            // when the order is already at the limit.
            if (Commons.UiContext.Order.Order > ProcessEshel.ParamsEshel.Orders.Min) Commons.UiContext.Order.Order--;
            Commons.NotifyDataChanged(null);
        }

        private void OnNextOrderRequested(object sender, System.EventArgs e)
        {
            if (Commons.UiContext.Order.Order < ProcessEshel.ParamsEshel.Orders.Max) Commons.UiContext.Order.Order++;
            Commons.NotifyDataChanged(null);
        }

        private void OnDisplayImage(object sender, UC_ProcessSource2Result.DisplayImageEventArgs args)
        {
            // An image is shown only if the image library can load the file; otherwise the viewer
            // is left as it is.
            if (RallazoImageLibrary.Instance.GetImage(args.FILE.FullName, out RallazoImageAcq image))
            {
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(image);
                Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D, args.FILE.Name);
            }
        }

        #endregion Event handlers

        #region Methods

        private void NotifyDataChanged()
        {
            // Changing parameters invalidates the geometry step status, so it is reset before the
            // observation is saved and listeners are told.
            Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.geometry);
            Commons.UiContext.Observation.Save();
            Commons.NotifyDataChanged(null);
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderGeometry;
        }

        public void SetContext(UiContext_Observation context, object geometryEshel)
        {
            Commons.UiContext = context;

            // The 'is' test is also false for a null observation, so every non-eShel case returns
            // here before any basket is touched.
            if (!((Commons.UiContext.Observation?.Process is ObsProcess_eShel)))
            {
                return;
            }

            if (Commons.UiContext.Observation == null)
            {
                return;
            }

            uc_slant.SetContext(geometryEshel as ProcessStepParams_GeometryEchelle);

            m_basket_object = Commons.UiContext.Observation.Baskets.GetBasket_MainObject();
            uc_basketMain.SetContext(Commons.UiContext, new UiContextParams_BasketNavigator(m_basket_object, ERallazoProcessStep.geometryEchelle, true, false, ERallazoProcessStep.ordersSeparation, true, false));

            m_basket_calib = Commons.UiContext.Observation.Baskets.GetBasket_CalibObject();
            uc_basketCali.SetContext(Commons.UiContext, new UiContextParams_BasketNavigator(Commons.UiContext.Observation.Baskets.GetBasket_CalibObject(), ERallazoProcessStep.geometryEchelle, true, false, ERallazoProcessStep.ordersSeparation, true, false));

            // Only the first flat basket is used. Its files for order -1 are shown here first, and
            // Refresh below replaces them with the files for the current order.
            BasketHeader header = Commons.UiContext.Observation.Baskets.GetBaskets_Flat()[0].Header;
            this.uc_basketFlat.SetSource(Commons.UiContext.Observation, header.Name, new FileInfo(Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.ordersSeparation, -1, -1)), false,
                new FileInfo(Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.geometryEchelle, -1, -1)), false, ERallazoProcessStep.ordersSeparation);

            Refresh();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (this.IsInitialized)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    this.uc_basketMain.SetButtonEnabledStates(args.Accessible);
                    this.uc_basketCali.SetButtonEnabledStates(args.Accessible);
                    this.uc_basketFlat.IsEnabled = args.Accessible;
                }));
            }
        }

        public void Refresh()
        {
            // Nothing is loaded until the control is initialised and eShel geometry parameters
            // exist for the current order.
            if (!this.IsInitialized || this.ParamsGeometry == null)
            {
                return;
            }

            // The slant editor receives a fresh duplicate of the current order's parameters, which
            // discards any uncommitted typing.
            this.uc_slant.SetContext(this.ParamsGeometry);
            this.uc_basketMain.Refresh();
            this.uc_basketCali.Refresh();

            BasketHeader header = Commons.UiContext.Observation.Baskets.GetBaskets_Flat()[0].Header;
            // Source and target file names follow the current order. For order 34, the source is
            // that order's ordersSeparation file and the target is its geometryEchelle file.
            FileInfo source = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.ordersSeparation, -1, Commons.UiContext.Order.Order));
            FileInfo target = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.geometryEchelle, -1, Commons.UiContext.Order.Order));
            this.uc_basketFlat.SetSource(Commons.UiContext.Observation, header.Name, source, false, target, false, ERallazoProcessStep.geometryEchelle);
        }

        private void OnSlantValueChanged(object sender, EventArgs e)
        {
            if (ParamsGeometry == null)
            {
                return;
            }

            bool hasChanged = false;
            // Only a real difference is copied back and acted on. Committing an unchanged angle,
            // for example by pressing Up or Down, neither saves nor recomputes.
            if (!ParamsGeometry.Equals(uc_slant.ParamsGeometry))
            {
                ParamsGeometry.Copy(uc_slant.ParamsGeometry);
                hasChanged = true;
            }

            if (hasChanged)
            {
                // The geometryEchelle status is reset here, and the geometry status is reset
                // through NotifyDataChanged; the observation is saved both here and inside that
                // call.
                ResultsEshel.STATUS_MGR.Reset(ERallazoProcessStep.geometryEchelle);
                Commons.UiContext.Observation.Save();
                this.NotifyDataChanged();

                // The calibration image at the calibration navigator's current index is then
                // recomputed with the new slant.
                uc_basketCali_ComputeClicked(this, null);

                Refresh();
            }
        }

        private void Compute(EnumRallazoImageClass basket, int index)
        {
            // The target is kept in fields because the worker thread and the completion handler
            // read it. They are set only once StartProcess admits this run.
            ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();
            if (!process.StartProcess())
                return;

            m_processBasketClass = basket;
            m_processImageIndex = index;

            // A new worker is used for each run; DoWork is the Compute overload below, and
            // completion goes to ProcessFinished.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Compute;
            worker.RunWorkerCompleted += ProcessFinished;
            worker.RunWorkerAsync(process);
        }

        private void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread takes the configured language so that culture-dependent formatting
            // and localized strings match the UI thread.
            System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            // Context
            ObsProcess process = (ObsProcess)e.Argument;
            BasketImageId imageId = BasketImageId.GetId(m_processBasketClass, 1, m_processImageIndex);
            ProcessExecContext context = ProcessExecContext.GetContext(ERallazoProcessStep.geometryEchelle, imageId, Commons.UiContext.Order);
            // OrderAll is copied separately from the UI context onto the execution context's
            // order.
            context.Order.OrderAll = Commons.UiContext.Order.OrderAll;

            // Execute
            try
            {
                // EndProcess runs even when the step throws, releasing the process claimed by
                // StartProcess. The exception then reaches RunWorkerCompleted as e.Error.
                e.Result = process.ProcessStep(context);
            }
            finally
            {
                // End
                process.EndProcess();
            }
        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate ()
            {
                // Result is read only when no error occurred, because reading it after a failure
                // rethrows. A failed or false run leaves the views unchanged.
                this.ProcessFinished(e.Error == null && (Boolean)e.Result);
            });
        }

        private void ProcessFinished(Boolean p_result)
        {
            if (p_result)
            {
                // The header follows the basket class of the run: main, flat or calibration.
                BasketHeader header = m_processBasketClass == EnumRallazoImageClass.Flat ? Commons.UiContext.Observation.Baskets.GetBaskets_Flat()[0].Header : m_processBasketClass == EnumRallazoImageClass.Object ? Commons.UiContext.Observation.Baskets.GetBasket_MainObject().Header : Commons.UiContext.Observation.Baskets.GetBasket_CalibObject().Header;
                // Calibration and main-object runs refresh only their own navigator; a flat run
                // refreshes the whole page.
                if (m_processBasketClass == EnumRallazoImageClass.Calibration)
                {
                    uc_basketCali.Refresh();
                }
                else if (m_processBasketClass == EnumRallazoImageClass.Flat)
                {
                    Refresh();
                }
                else
                {
                    uc_basketMain.Refresh();
                }

                BasketImageId imageId = BasketImageId.GetId(EnumRallazoImageClass.Object, 1, -1);

                ProcessResults_Echelle results = Commons.UiContext.Observation.Process.Results as ProcessResults_Echelle;
                if (results == null)
                {
                    return;
                }

                int order = Commons.UiContext.Order.Order;
                int index = m_processImageIndex;
                // For an all-images run (index -1), the last image of the current order is shown.
                // With 3 images that is index 2; with none, the index stays -1 and nothing is
                // displayed.
                if (index < 0)
                {
                    index = results.DicBasketOrderImage[header.Id][Commons.UiContext.Order.Order].Length - 1;
                }

                if (index < 0)
                {
                    return;
                }

                RallazoImageProcess image = results.DicBasketOrderImage[header.Id][order][index];
                // This file name, built for the geometry step at this image and order, is used
                // only for the viewer title.
                FileInfo file = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.geometry, index, order));
                RallazoImageAcq image_acq = image.GetImageAcq();
                // The result goes into the shared 2D workspace, which is bound to this observation
                // before the viewer displays it.
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(image_acq);
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(Commons.UiContext.Observation, true, null);
                Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format(RallazoStrings.FreeDesk_Geometry, Commons.UiContext.Observation.Name, file.Name));
            }
        }

        #endregion Methods

        #region Events handlers

        private void uc_basketMain_IndexChanged(object sender, EventArgs e)
        {
            BasketImageEventArgs imageArgs = e as BasketImageEventArgs;
            if (imageArgs == null || imageArgs.ID.Image < 0)
            {
                return;
            }

            // Out-of-range indexes are clamped to the last image, so index 7 in a 5-image basket
            // becomes 4. Negative indexes and events of another type are ignored.
            if (imageArgs.ID.Image >= m_basket_object.Count) imageArgs.ID.Image = m_basket_object.Count - 1;
            Commons.UiContext.SetBasketImageIndex(m_basket_object.Header.Id, imageArgs.ID.Image);

            // The slant editor is reloaded from the stored parameters after the selection moves.
            this.uc_slant.SetContext(this.ParamsGeometry);
        }

        private void uc_basketCali_IndexChanged(object sender, EventArgs e)
        {
            BasketImageEventArgs imageArgs = e as BasketImageEventArgs;
            if (imageArgs == null || imageArgs.ID.Image < 0)
            {
                return;
            }

            if (imageArgs.ID.Image >= m_basket_calib.Count) imageArgs.ID.Image = m_basket_calib.Count - 1;
            Commons.UiContext.SetBasketImageIndex(m_basket_calib.Header.Id, imageArgs.ID.Image);

            this.uc_slant.SetContext(this.ParamsGeometry);
        }

        private void uc_basketMain_ComputeClicked(object sender, BasketImageEventArgs args)
        {
            Compute(EnumRallazoImageClass.Object, uc_basketMain.INDEX);
        }

        private void uc_basketMain_ComputeAllClicked(object sender, BasketImageEventArgs args)
        {
            Compute(EnumRallazoImageClass.Object, -1);
        }

        private void uc_basketCali_ComputeClicked(object sender, BasketImageEventArgs args)
        {
            Compute(EnumRallazoImageClass.Calibration, uc_basketCali.INDEX);
        }

        private void uc_basketCali_ComputeAllClicked(object sender, BasketImageEventArgs args)
        {
            Compute(EnumRallazoImageClass.Calibration, -1);
        }

        private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection straight away keeps the list from holding a selected item.
            listbox_basket.SelectedIndex = -1;
        }

        private void uc_basketFlat_ComputeClicked(object sender, EventArgs e)
        {
            // The flat basket is always computed with index -1.
            Compute(EnumRallazoImageClass.Flat, -1);
        }

        #endregion Events handlers
    }
}
