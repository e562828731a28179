/*
 * Drives the orders-detection step screen of an eShel observation: it shows the reference flat
 * basket, the master flat file and the detected order at the selected index. From here the user
 * can edit the order range, open an interactive detection workshop or run the step. Refresh reads
 * Commons.UiContext.Observation without checks, so SetContext has to set the context before Loaded
 * fires or Refresh is called. Edits coming back from the workshop tool or the order-range control
 * are written into the eShel process, reset the step's status, save the observation and notify
 * Commons. The compute button runs the step on a BackgroundWorker, and its completion is queued
 * back onto the dispatcher before the screen refreshes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading;


using MilaVio.Common.Log;
using MilaVio.Common;
using MilaVio.Common.Tools;

using MilaVio.Config;

using MilaVio.Common.Context;

using MilaVio.Observation;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Img;
using MilaVio.Img.WorkingTools;

using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Step.CalibX;


using MilaVio.Observation.Process;
using System.Windows.Media;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Process.Results;
using System.IO;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process.Step.OrdersDetection
{
    public partial class UC_OrdersDetection : UserControl, IUiObsCommons
    {
        private UcCommons m_commons = null;
        /// <summary>
        /// The setter keeps the control's own UcCommons instance, created in the constructor with
        /// the accessibility callback, and copies only its Viewer from the given value; the whole
        /// value is passed on to uc_orderFit.
        /// </summary>
        public UcCommons Commons
        {
            get { return m_commons; }
            set
            {
                m_commons.Viewer = value.Viewer;
                uc_orderFit.Commons = value;
            }
        }

        private EventHandler m_evParamChanged = null;

        private ProcessStepParams_OrdersDetectionAuto ParamsOrderDetection
        {
            get; set;
        }

        /// <summary>
        /// These three are null-propagating views. ProcessEshel is null when the observation's
        /// process is not an ObsProcess_eShel, and then ResultsEshel and ResultsOrderDetection are
        /// null too.
        /// </summary>
        private ObsProcess_eShel ProcessEshel => Commons.UiContext.Observation.Process as ObsProcess_eShel;
        private ProcessResults_Echelle ResultsEshel => ProcessEshel?.ResultsEshel;
        private ProcessStepResults_Orders ResultsOrderDetection => ResultsEshel?.Orders;
        #region RallazoInterface

        public UC_OrdersDetection()
        {
            // m_commons is created before InitializeComponent and before any Commons assignment,
            // because the Commons setter writes into it. The workshop image and orders tool fields
            // come from their initializers, so they already exist here.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            m_evParamChanged = new EventHandler(OnParametersChanged);
            InitializeComponent();

            // Registers the orders tool in the workshop image; its DataUpdated and
            // RequestImageLoad events carry edited parameters and image requests back into this
            // control.
            m_ucwsImage.AddTools(m_ucwtOrders, true, false, true);
            m_ucwtOrders.DataUpdated += OnParamsOrdersChanged;
            m_ucwtOrders.RequestImageLoad += OnRequestImage;

            uc_orders_to_process.DataChanged += OnParamsOrdersToProcessChanged;
            uc_imageindex.IndexChanged += OnIndexChanged;

            LoadString();
            uc_orders_to_process.Left = false;
        }

        private void LoadString()
        {
            groupbox_parameters.Header = RallazoStrings.Parameters;
            button_compute.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
            label_order.Content = RallazoStrings.UC_ToolCalibX_labelOrder;
            button_edit_detection_params.Content = RallazoStrings.UC_OrdersDetection_EditParams;
        }

        UserControl_WorkshopImage m_ucwsImage = new UserControl_WorkshopImage();
        Img.WorkingTools.UCWT_Orders m_ucwtOrders = new Img.WorkingTools.UCWT_Orders();

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        public override string ToString()
        {
            // The displayed name is the name of the ordersDetection step id.
            RallazoProcessStepId ID = new RallazoProcessStepId(ERallazoProcessStep.ordersDetection);
            return ID.Name();
        }

        public void SetContext(Observation.Common.UiContext_Observation context, object stepParams_orderDetection)
        {
            // The context is stored before Refresh because Refresh reads the observation from it.
            Commons.UiContext = context;

            Refresh();
        }

        /// <summary>
        /// Resolves the master flat file from the first flat basket's header id. Any exception on
        /// the way, such as an observation without a flat basket, is logged and turns into null,
        /// which callers treat as a missing file.
        /// </summary>
        private System.IO.FileInfo GetMasterFlatFileInfo()
        {
            try
            {
                var observation = Commons.UiContext.Observation;
                var referenceBasket = observation.Baskets.GetBaskets_Flat()[0];

                // A CMOS observation keeps its master flat under the CMOS step, so the file name is
                // looked up under whichever step applies.
                ERallazoProcessStep step = ProcessEshel.IsCMOS ? ERallazoProcessStep.CMOS : ERallazoProcessStep.master;

                string filename = observation.Process.GetFilename(referenceBasket.Header.Id, step, -1, -1);
                return new FileInfo(filename);
            }
            catch(Exception e)
            {
                RallazoLogger.LogError("Exception in UC_OrdersDetection::GetMasterFlatFileInfo(): " + e.Message);
                return null;
            }
        }

        public void Refresh()
        {
            //Read
            RallazoObservation observation = Commons.UiContext.Observation;
            ERallazoStatus status = observation.Process.GetStatus(ERallazoProcessStep.ordersDetection);
            BasketHeader referenceBasket = observation.Baskets.GetBaskets_Flat()[0].Header;

            label_basket.Content = referenceBasket.Name;

            // A missing master flat is highlighted in LightCoral unless the step status is still
            // Unknown, in which case the label keeps the basket label's background.
            var mf = GetMasterFlatFileInfo();
            if (mf == null || !mf.Exists)
            {
                label_image.Content = "";
                label_image.Background = status == ERallazoStatus.Unknown ? label_basket.Background : Brushes.LightCoral;
            }
            else
            {
                label_image.Content = RallazoUiTools.TxtToLabel(mf.Name);
                label_image.Background = label_basket.Background;
            }

            // Clamps the selected index to the detected orders: with 5 results the range is 0..4
            // and an index of 7 becomes 4. With no results MAXIMUM is -1, so the index is first
            // raised to 0 and then lowered to -1.
            uc_imageindex.MAXIMUM = ResultsOrderDetection.Count - 1;
            uc_imageindex.MINIMUM = 0;
            if (uc_imageindex.INDEX < uc_imageindex.MINIMUM)
                uc_imageindex.INDEX = uc_imageindex.MINIMUM;
            if (uc_imageindex.INDEX > uc_imageindex.MAXIMUM)
                uc_imageindex.INDEX = uc_imageindex.MAXIMUM;
           
            // When no order is found at the index, the order label and the position and fit
            // controls keep whatever they showed before.
            if (ProcessEshel.ResultsEshel.FindDetectedOrderFromIndex(uc_imageindex.INDEX, out var orderDetection))
            {
                label_order_value.Content = orderDetection.Order;
                uc_orderPosition.SetDataContext(orderDetection);
                uc_orderFit.SetContext(Commons.UiContext, orderDetection);
            }

            // The orders-to-process range shown in uc_orders_to_process comes from the
            // ordersDetection step parameters, cast to ProcessStepParams_Orders.
            ProcessStepParams_Orders paramOrderToProcess = observation.Process.Params.GetStep(-1, ERallazoProcessStep.ordersDetection, false) as ProcessStepParams_Orders;
            uc_orders_to_process.SetSource(paramOrderToProcess.Min, paramOrderToProcess.Max);
        }

        //Callback
        public void OnParametersChanged(object sender, EventArgs args)
        {
            Commons.NotifyDataChanged(null);
        }
        /// <summary>
        /// Applies the workshop tool's edits to the observation's process. Null parameters or a
        /// non-eShel process leave everything unchanged.
        /// </summary>
        private void OnParamsOrdersChanged(object sender, EventArgs e)
        {
            // Read
            ProcessStepParams_OrdersDetectionAuto paramOrderDetection = m_ucwtOrders.ParamsOrdersDetection;
            if (paramOrderDetection == null) return;

            ObsProcess_eShel process_eshel = m_commons.UiContext.Observation.Process as ObsProcess_eShel;
            if (process_eshel == null) return;

            // Modification
            process_eshel.ParamsEshel.Orders.Detection = m_ucwtOrders.ParamsOrdersDetection;

            // The calibration-detection parameters and the orders results are duplicated from the
            // tool's own process, while the detection parameters above are assigned as the tool
            // returns them.
            process_eshel.ParamsEshel.CalibrationDetection = m_ucwtOrders.ProcessEshel.ParamsEshel.CalibrationDetection.Duplicate() as ProcessStepParams_CalibrationDetection_eShel;

            process_eshel.ResultsEshel.Orders = m_ucwtOrders.ResultsOrdersDetection.Duplicate();

            // The status is reset before Save so the saved observation carries the reset status
            // together with the new parameters.
            process_eshel.Results.STATUS_MGR.Reset(ERallazoProcessStep.ordersDetection);

            // Update
            Commons.UiContext.Observation.Save();
            Commons.NotifyDataChanged(null);
        }

        /// <summary>
        /// Answers the tool's image requests with the first calibration image, the master flat or
        /// the first Object1 image; any other class leaves image null and the workshop image
        /// unchanged.
        /// </summary>
        private void OnRequestImage(object sender, RallazoImageClassEventArgs e)
        {
            RallazoImageAcq image = null;
            switch (e.Class)
            {
                case EnumRallazoImageClass.Calibration:
                    image = ResultsEshel.ImagesCalibration[0].GetImageAcq();
                    break;
                case EnumRallazoImageClass.Flat:
                    image = ResultsEshel.Master_Flat.GetImageAcq();
                    break;
                case EnumRallazoImageClass.Object:
                    image = ResultsEshel.Images[MilaVio.Observation.Basket.BasketId.Object1][0].GetImageAcq();
                    break;
            }
            // notify
            if (image != null)
            {
                m_ucwsImage.SetCurrentImage(image);
            }
        }

        /// <summary>
        /// Writes the new order range into the process for the observation's baskets, then resets
        /// the status, saves and notifies in the same order as OnParamsOrdersChanged.
        /// </summary>
        private void OnParamsOrdersToProcessChanged(object sender, EventArgs e)
        {
            ObsProcess_eShel process_eshel = m_commons.UiContext.Observation.Process as ObsProcess_eShel;
            process_eshel.SetOrderRange(uc_orders_to_process.OrderMin, uc_orders_to_process.OrderMax, Commons.UiContext.Observation.Baskets);
            ProcessEshel.Results.STATUS_MGR.Reset(ERallazoProcessStep.ordersDetection);

            // Update
            Commons.UiContext.Observation.Save();
            Commons.NotifyDataChanged(null);
        }
        private void OnIndexChanged(object sender, IndexChangedEventArgs e)
        {
            // Refresh re-clamps the index and shows the order found at the new position.
            Refresh();
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
        }

        #endregion RallazoInterface

        /// <summary>
        /// Opens the interactive detection workshop. Processed images are loaded first for the
        /// orders-detection step and then for orders separation on image 0, both without deleting
        /// obsolete files, before the master flat is placed in the workshop with an automatic
        /// threshold.
        /// </summary>
        private void button_calibrate_Click(object sender, RoutedEventArgs e)
        {
            // load image
            ProcessExecContext context_ordersep = ProcessExecContext.GetContext(ERallazoProcessStep.ordersDetection);
            context_ordersep.DeleteProcessObsoletesFiles = false;

            // load images (The file should be found)
            Commons.UiContext.Observation.Process.LoadProcessedImage(context_ordersep, false);

            // load images (found current basket)
            ProcessExecContext context_basket = ProcessExecContext.GetContext(ERallazoProcessStep.ordersSeparation);
            context_basket.DeleteProcessObsoletesFiles = false;
            context_basket.BasketImgId.Image = 0;
            Commons.UiContext.Observation.Process.LoadProcessedImage(context_basket, false);


            // Start fitting tool / ws image etc...
            m_ucwsImage.SetCurrentImage(Commons.UiContext.Observation.Process.Results.Master_Flat.GetImageAcq());
            m_ucwsImage.ThresholdAuto();
            // Passing m_evParamChanged routes workshop parameter changes through
            // OnParametersChanged to Commons.NotifyDataChanged.
            m_ucwsImage.SetContext(Commons.UiContext.Observation,
                true, m_evParamChanged);
            IRallazoWorkingTools wt;
            // If the eShel tool is present, both its display checkbox and its menu toggle button
            // are unchecked, so it starts switched off in both places.
            if (m_ucwsImage.GetTool(UCWT_eShel.ToolName, out wt))
            {
                (wt as UCWT_eShel).checkbox_display.IsChecked = false;
                var button = wt.GetMenuButton() as System.Windows.Controls.Primitives.ToggleButton;
                if (button != null)
                {
                    button.IsChecked = false;
                }
            }
            m_ucwtOrders.SetDataContext(Commons.UiContext.Observation);
            Commons.Viewer.SetContent(m_ucwsImage, RallazoStrings.RallazoProcessStep_OrderDetection);
        }

        private void button_compute_Click(object sender, RoutedEventArgs e)
        {
            // Nothing runs when there is no observation or when StartProcess returns false;
            // otherwise the compute process is handed to the worker as its argument.
            if (Commons.UiContext.Observation == null)
                return;
            ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();
            if (process.StartProcess() == false)
                return;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Compute;
            worker.RunWorkerCompleted += ProcessFinished;
            worker.RunWorkerAsync(process);
        }

        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread takes the configured language as culture and UI culture, so text
            // and number formatting during the step follow the configuration rather than the
            // thread default.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            ObsProcess process = (ObsProcess)e.Argument;
            ProcessExecContext steprun = ProcessExecContext.GetContext(ERallazoProcessStep.ordersDetection);
            try
            {
                e.Result = process.ProcessStep(steprun);
            }
            finally
            {
                // Runs even if ProcessStep throws. In that case e.Result is never set, and
                // ProcessFinished checks e.Error before reading it.
                process.EndProcess();
            }
        }

        /// <summary>
        /// Result handling is queued onto the control's dispatcher. The success flag is true only
        /// when the worker raised no error and returned true; the short-circuit keeps e.Result from
        /// being read when e.Error is set, where reading it would throw.
        /// </summary>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Action(() => ProcessFinished(e.Error == null && (bool)e.Result)));
        }

        /// <summary>
        /// The screen is refreshed and Commons notified whether the step succeeded or not.
        /// </summary>
        private void ProcessFinished(bool p_result)
        {
            // Update UI
            Refresh();
            Commons.NotifyDataChanged(null);
        }

        private void uc_result_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("Display result with different color for this order");
        }

        /// <summary>
        /// Shows the master flat in the shared 2D image workspace; nothing happens when the file
        /// can't be resolved or the image library does not return the image.
        /// </summary>
        private void label_image_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.IO.FileInfo fi = GetMasterFlatFileInfo();
            if (fi == null)
                return;

            // load should be immediate since the image has been calibrated
            if (RallazoImageLibrary.Instance.GetImage(fi.FullName, out RallazoImageAcq img))
            {
                // move image into workspace
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(img);

                // display
                Commons.Viewer.Content = RallazoRunningContext.Instance.IMAGE_WS_2D;
            }

        }
    }
}
