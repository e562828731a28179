/*
 * Hosts the tilt step of geometry processing. It shows a tilt angle in degrees in a text box and
 * lets the user measure it on the preprocessed image with a tilt tool opened in the shared viewer.
 * The tool and workshop are built in the constructor with default geometry parameters, which
 * SetData or SetContext later replace. Refresh pushes the stored angle into the tool and text box,
 * and enables calculate only when the preprocessed image exists. Tool events and edited text are
 * forwarded through UcCommons.NotifyDataChanged, and accessibility changes toggle the inputs on
 * the UI thread.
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
    /// Logique d'interaction pour UserControl_ProcessGeometry_Tilt.xaml
    /// </summary>
    public partial class UserControl_ProcessGeometry_Tilt : UserControl, IUiObsCommons
    {
        private UcCommons m_commons;
        private UserControlWT_Tilt m_toolTilt;
        private UserControl_WorkshopImage m_ucWsTiltTool;

        public UcCommons Commons
        {
            get { return m_commons; }
            // Keeps the existing commons and copies only its Viewer, so the accessibility callback
            // wired in the constructor is preserved.
            set
            {
                m_commons.Viewer = value.Viewer;
            }
        }

        /// <summary>
        /// The cast yields null for any other type; SetContext and Refresh then return early
        /// instead of showing values.
        /// </summary>
        public void SetData(object data)
        {
            ParamsGeometry = data as ProcessStepParams_Geometry;
        }

        public double Tilt_dg
        {
            get { return ParamsGeometry.Tilt_dg; }
            set { ParamsGeometry.Tilt_dg = value; }
        }
        private ProcessStepParams_Geometry ParamsGeometry { get; set; }
        private RallazoBasket BASKET { get; set; }

        public UserControl_ProcessGeometry_Tilt()
        {
            // Default parameters make Tilt_dg usable before SetContext or SetData provide real
            // ones.
            this.ParamsGeometry = new ProcessStepParams_Geometry();
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            m_ucWsTiltTool = new UserControl_WorkshopImage();
            m_toolTilt = new UserControlWT_Tilt(m_ucWsTiltTool);
            m_toolTilt.SelectedValueChanged += new TiltValueChangedEventHandler(OnTiltValueChanged);
            m_ucWsTiltTool.AddTools(m_toolTilt, false, true, true);
            // Calculate stays disabled until Refresh finds the preprocessed image on disk.
            this.button_calculate.IsEnabled = false;
            LoadStrings();
        }
        private void LoadStrings()
        {
            checkbox_tilt.Content = RallazoStrings.UC_ProcessGeoTilt_checkboxTilt;
            button_calculate.Content = RallazoStrings.UC_ProcessGeoTilt_buttonCalculate;
            label_Angle.Content = RallazoStrings.UC_ProcessGeoTilt_labelAngle;
            label_unit.Content = RallazoStrings.UC_ProcessGeoTilt_labelUnit;
        }
        public void SetContext(UiContext_Observation context, object paramsContextGeometry)
        {
            this.Commons.UiContext = context;
            ContextGeometrySubStep paramsProcessGeo = paramsContextGeometry as ContextGeometrySubStep;
            this.ParamsGeometry = paramsProcessGeo.ParamsGeometry;
            this.BASKET = paramsProcessGeo.Basket;

            // Refresh is skipped while the control is not initialized or the context carried no
            // geometry parameters.
            if (this.IsInitialized == false || ParamsGeometry == null)
            {
                return;
            }
            Refresh();
        }
        public void Refresh()
        {
            if (this.IsInitialized == false || ParamsGeometry == null || this.Commons.UiContext.Observation == null)
            {
                return;
            }
            // Sets the tool's angle, then echoes it through the change handler so the text box and
            // commons are updated too.
            m_toolTilt.Tilt_deg = ParamsGeometry.Tilt_dg;
            OnTiltValueChanged(this, new TiltValueChangedEventArgs(ParamsGeometry.Tilt_dg));

            int index = this.Commons.UiContext.GetBasketImageIndex(BASKET.Header.Id);

            String requiredImage = Commons.UiContext.Observation.Process.GetFilename(this.BASKET.Header.Id, ERallazoProcessStep.preprocess, index, -1);
            // A null file name counts as a missing image.
            bool requiredExists = requiredImage != null && System.IO.File.Exists(requiredImage);
            button_calculate.IsEnabled = requiredExists;
        }
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (this.IsInitialized == false)
            {
                return;
            }
            // Queued on the control's dispatcher, so the button and text box are only changed on
            // the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(
            () =>
            {
                button_calculate.IsEnabled = args.Accessible;
                textbox_tilt.IsEnabled = args.Accessible;
            }));
        }

        private void OnTiltValueChanged(object sender, TiltValueChangedEventArgs e)
        {
            // The angle is shown with three decimals, e.g. 1.23456 becomes "1.235", before being
            // passed on to the commons.
            this.textbox_tilt.Text = e.ANGLE.ToString("0.000");
            this.Commons.NotifyDataChanged(e);
        }
        private void button_calculate_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while the control is hidden or no viewer is set; otherwise it loads the
            // preprocessed image of the basket's current index and opens it in the viewer with the
            // tilt tool.
            if (this.IsVisible == false)
            {
                return;
            }

            if (this.Commons.Viewer == null)
            {
                return;
            }
            int index = this.Commons.UiContext.GetBasketImageIndex(BASKET.Header.Id);
            System.IO.FileInfo readFile = new System.IO.FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(this.BASKET.Header.Id, ERallazoProcessStep.preprocess, index, -1));
            RallazoImageAcq fim;
            if (RallazoImageLibrary.Instance.GetImage(readFile.FullName, out fim))
            {
                m_toolTilt.SetDataContext(fim, this.Commons.UiContext.Observation);
                m_ucWsTiltTool.SetCurrentImage(fim);
                m_ucWsTiltTool.SetContext(this.Commons.UiContext.Observation, true, null);
                // The format receives the observation name as {0} and the file name as {1}, which
                // the appended ": {1}" places after the localized text.
                this.Commons.Viewer.SetContent(this.m_ucWsTiltTool, string.Format(RallazoStrings.FreeDesk_TiltCompute + ": {1}", this.Commons.UiContext.Observation.Name, readFile.Name));
                this.m_ucWsTiltTool.RemoveTools(UserControlWT_ExtractionAreas.ToolName);
            }
        }
        /// <summary>
        /// Unparseable text is ignored. A parsed angle is always pushed to the tool, but the
        /// commons is notified only when it differs from Tilt_dg; e.g. "2.5" with a stored 2.5
        /// updates only the tool.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            double val;
            if (RallazoConvert.TryParse(textbox_tilt.Text, out val) == false)
            {
                return;
            }
            m_toolTilt.SetAngle(val);
            if (val != this.ParamsGeometry.Tilt_dg)
            {
                TiltValueChangedEventArgs args = new TiltValueChangedEventArgs(val);
                Commons.NotifyDataChanged(args);
            }
        }
    }
}
