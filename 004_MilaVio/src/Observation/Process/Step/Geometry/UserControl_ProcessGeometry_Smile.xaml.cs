/*
 * Hosts the smile step of geometry processing. It shows a vertical origin (Y0) and a radius in
 * pixels in two text boxes, and lets the user measure them on an image with a smile tool opened in
 * the shared viewer. SetContext takes the observation context, the geometry parameters and the
 * basket. Refresh then pushes the stored values into the tool and text boxes, and enables the
 * calculate button only when the preprocessed image file exists. Values from the tool or from
 * edited text boxes are handed to the shared UcCommons through NotifyDataChanged rather than
 * written to the parameters here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using MilaVio.Common.Tools;
using MilaVio.Img.WorkingTools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using MilaVio.Img;

namespace MilaVio.Observation.Process.Step.Geometry
{
    /// <summary>
    /// Logique d'interaction pour UserControl_ProcessGeometry_Smile.xaml
    /// </summary>
    public partial class UserControl_ProcessGeometry_Smile : UserControl
    {
        /// <summary>
        /// Created in the constructor with the accessibility callback, before InitializeComponent;
        /// it carries the UI context and viewer that the other methods read.
        /// </summary>
        private UcCommons m_commons;
        public UcCommons Commons
        {
            get { return m_commons; }
            // The setter keeps the existing instance and copies only the Viewer from the given
            // one, so the callback and UI context already set stay in place.
            set
            {
                m_commons.Viewer = value.Viewer;
            }
        }

        /// <summary>
        /// Workshop image surface that hosts the smile tool; it becomes the viewer content when
        /// calculate is clicked.
        /// </summary>
        private UserControl_WorkshopImage m_ucWsSmileTool;
        /// <summary>
        /// Smile tool whose SelectedValuesChanged event feeds OnSmileValueChanged.
        /// </summary>
        private UserControlWT_Smile m_toolSmile;

        /// <summary>
        /// Reads and writes straight through ParamsGeometry, which has no value until SetContext
        /// supplies it.
        /// </summary>
        public double Tilt_dg
        {
            get { return ParamsGeometry.Tilt_dg; }
            set { ParamsGeometry.Tilt_dg = value; }
        }
        private ProcessStepParams_Geometry ParamsGeometry { get; set; }
        private RallazoBasket BASKET { get; set; }

        public UserControl_ProcessGeometry_Smile()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            this.button_calculate.IsEnabled = false;
        }

        /// <summary>
        /// The workshop and tool are built here rather than in the constructor, which is why
        /// Refresh checks m_toolSmile for null.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            m_ucWsSmileTool = new UserControl_WorkshopImage();
            m_toolSmile = new UserControlWT_Smile(m_ucWsSmileTool);
            m_toolSmile.SelectedValuesChanged += new SmileValuesChangedEventHandler(OnSmileValueChanged);
            m_ucWsSmileTool.AddTools(m_toolSmile, false, true, true);

            LoadStrings();
        }
        private void LoadStrings()
        {
            this.checkbox_smile.Content = RallazoStrings.UC_ProcessGeoSmile_checkboxSmile;
            this.button_calculate.Content = RallazoStrings.UC_ProcessGeoSmile_buttonCalculate;
            this.label_Y0.Content = RallazoStrings.UC_ProcessGeoSmile_labelY0;
            this.label_radius.Content = RallazoStrings.UC_ProcessGeoSmile_labelRadius;
        }

        /// <summary>
        /// The context and parameters are stored even when the control is not yet initialized; in
        /// that case Refresh is skipped here and has to run later.
        /// </summary>
        public void SetContext(UiContext_Observation context, object paramsContextGeometry)
        {
            this.Commons.UiContext = context;
            ContextGeometrySubStep paramsProcessGeo = paramsContextGeometry as ContextGeometrySubStep;
            this.ParamsGeometry = paramsProcessGeo.ParamsGeometry;
            this.BASKET = paramsProcessGeo.Basket;
            if (this.IsInitialized == false)
            {
                return;
            }
            Refresh();
        }
        public void Refresh()
        {
            // Calculate is enabled when the preprocess output of the basket's current image exists
            // on disk. Its file name comes from the basket id, the preprocess step and the image
            // index given by the UI context.
            if (this.BASKET != null && this.Commons.UiContext.Observation != null)
            {
                int index = this.Commons.UiContext.GetBasketImageIndex(this.BASKET.Header.Id);
                String requiredImage = this.Commons.UiContext.Observation.Process.GetFilename(this.BASKET.Header.Id, ERallazoProcessStep.preprocess, index, -1);
                button_calculate.IsEnabled = System.IO.File.Exists(requiredImage);
            }

            if (m_toolSmile != null && this.Commons.UiContext.Observation != null && this.ParamsGeometry != null)
            {
                // Pushes the stored values into the tool, then calls the change handler directly
                // so the text boxes show them and the commons is notified.
                m_toolSmile.Smile_radius = this.ParamsGeometry.Smile_radius_px;
                m_toolSmile.Smile_Y0 = this.ParamsGeometry.Smile_y0_px;
                this.OnSmileValueChanged(this, new SmileValuesChangedEventArgs(this.ParamsGeometry.Smile_y0_px, this.ParamsGeometry.Smile_radius_px));
            }
        }
        /// <summary>
        /// Handler given to UcCommons at construction; the work is queued with BeginInvoke on this
        /// control's dispatcher, so the controls are only touched on the UI thread.
        /// </summary>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (this.IsInitialized == false)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(
            () =>
            {
                button_calculate.IsEnabled = args.Accessible;
                this.textbox_radius.IsEnabled = args.Accessible;
                this.textbox_y0.IsEnabled = args.Accessible;
            }));
        }

        /// <summary>
        /// Shared by the tool event and Refresh: Y0 is shown as integer text and the radius with
        /// two decimals, e.g. 123.456 becomes "123.46".
        /// </summary>
        private void OnSmileValueChanged(object sender, SmileValuesChangedEventArgs e)
        {
            this.textbox_y0.Text = e.Y0.ToString();
            this.textbox_radius.Text = e.RADIUS.ToString("0.00");
            this.Commons.NotifyDataChanged(e);
        }

        /// <summary>
        /// Does nothing without a viewer or with an empty basket; otherwise it loads the
        /// preprocessed image through the image library and shows it in the viewer with the smile
        /// tool.
        /// </summary>
        private void button_calculate_Click(object sender, RoutedEventArgs e)
        {
            if (this.Commons.Viewer == null)
            {
                return;
            }
            if (this.BASKET != null && this.BASKET.Count > 0)
            {
                int index = this.Commons.UiContext.GetBasketImageIndex(this.BASKET.Header.Id);
                System.IO.FileInfo filateToRead = new System.IO.FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(this.BASKET.Header.Id, ERallazoProcessStep.preprocess, index, -1));
                RallazoImageAcq img;
                if (RallazoImageLibrary.Instance.GetImage(filateToRead.FullName, out img))
                {
                    this.m_toolSmile.SetDataContext(img, this.Commons.UiContext.Observation);
                    this.m_ucWsSmileTool.SetCurrentImage(img);
                    this.m_ucWsSmileTool.SetContext(this.Commons.UiContext.Observation, true, null);
                    // The title format receives the observation name as {0} and the file name as
                    // {1}, which the appended ": {1}" places after the localized text.
                    this.Commons.Viewer.SetContent(this.m_ucWsSmileTool, string.Format(RallazoStrings.FreeDesk_SmileCompute + ": {1}", this.Commons.UiContext.Observation.Name, filateToRead.Name));
                    // The extraction areas tool is removed once the workshop has its image and
                    // context.
                    this.m_ucWsSmileTool.RemoveTools(UserControlWT_ExtractionAreas.ToolName);
                }
            }
        }

        /// <summary>
        /// Text that is not an integer is ignored, and a value equal to the stored Y0 raises
        /// nothing, e.g. "120" with Smile_y0_px 120. A new Y0 is sent together with the stored
        /// radius; neither ParamsGeometry nor the tool is changed here.
        /// </summary>
        private void textbox_y0_LostFocus(object sender, RoutedEventArgs e)
        {
            int val;
            if (int.TryParse(this.textbox_y0.Text, out val) == false)
            {
                return;
            }
            if (this.ParamsGeometry.Smile_y0_px != val)
            {
                SmileValuesChangedEventArgs args = new SmileValuesChangedEventArgs(val, this.ParamsGeometry.Smile_radius_px);
                this.Commons.NotifyDataChanged(args);
            }
        }
        /// <summary>
        /// Same rule for the radius, parsed with RallazoConvert and compared exactly against the
        /// stored double; a new radius is sent with the stored Y0.
        /// </summary>
        private void textbox_radius_LostFocus(object sender, RoutedEventArgs e)
        {
            double val;
            if (RallazoConvert.TryParse(this.textbox_radius.Text, out val) == false)
            {
                return;
            }
            if (this.ParamsGeometry.Smile_radius_px != val)
            {
                SmileValuesChangedEventArgs args = new SmileValuesChangedEventArgs(this.ParamsGeometry.Smile_y0_px, val);
                this.Commons.NotifyDataChanged(args);
            }
        }
    }
}
