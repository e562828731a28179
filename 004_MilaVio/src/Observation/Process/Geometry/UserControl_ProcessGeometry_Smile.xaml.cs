/*
 * Side panel for the smile correction: it shows the centre row and radius, enables its inputs by
 * observation access, and opens an image tool for choosing the curve. SetSource binds the
 * observation and basket, moves the access subscription to the new observation, copies the stored
 * geometry values into the smile tool and text boxes, and rechecks the Calculate button. Calculate
 * shows the basket's preprocessed image in the smile tool inside ClientFrame. Edits from the tool
 * or the text boxes are passed on through SelectedValuesChanged; nothing here writes ProcessParam.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Img;
using MilaVio.Img.Projection;
using MilaVio.Img.WorkingTools;
using MilaVio.Observation.Process.Common;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Log;
using MilaVio.Observation.Process.Params;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Geometry
{
    public partial class UserControl_ProcessGeometry_Smile : System.Windows.Controls.UserControl
    {
        #region properties


        /// <summary>
        /// WsImage smile tool
        /// </summary>
        private UserControl_WorkshopImage m_ucWsSmileTool;

        /// <summary>
        /// Created in UserControl_Initialized; its SelectedValuesChanged is routed through
        /// OnSmileValueChanged into this control's own event.
        /// </summary>
        private UserControlWT_Smile m_toolSmile;

        /// <summary>
        /// Raised with the tool's or this control's sender whenever a Y0 or radius value differs
        /// from what is shown or stored; each raise is null-checked.
        /// </summary>
        public event SmileValuesChangedEventHandler SelectedValuesChanged;
        #region ClientFrame
        /// <summary>
        /// Get and Set the control hosting client area of this control
        /// </summary>
        public UserControl_FreeDesk ClientFrame
        {
            get;
            set;
        }
        #endregion


        #region OBSERVATION
        /// <summary>
        /// Get and Set observation
        /// </summary>
        private RallazoObservation OBSERVATION 
        { 
            get; 
            set; 
        }
        #endregion
        #region PARAM_SPECTROMETRY
        /// <summary>
        /// Get and Set observation parameters
        /// </summary>
        private ProcessParams_Spectrometry ProcessParam 
        { 
            // Null when no observation is set, and also when the parameters are not
            // ProcessParams_Spectrometry, because the as-cast then yields null.
            get
            {
                if (OBSERVATION == null)
                    return null;
                return OBSERVATION.ProcessParams as Params.ProcessParams_Spectrometry;
            } 
        }
        #endregion
        #region BASKET
        private RallazoBasket BASKET
        {
            get;
            set;
        }
        #endregion
        #region IMAGE_INDEX
        /// <summary>
        /// Starts at 0 and is changed only through SetImageIndex.
        /// </summary>
        private int IMAGE_INDEX
        {
            get;
            set;
        }
        #endregion
        #endregion

        #region constructors
        public UserControl_ProcessGeometry_Smile()
        {
            // Built once and kept in a field so that SetSource removes the same delegate instance
            // it added.
            m_observationAccessibilityChangedEventHandler = new AccessEventHandler(this.OnObservationAccessibilityChanged);
            InitializeComponent();
            // Stays disabled until SetImageIndex finds the preprocessed file or the observation
            // reports access.
            this.button_calculate.IsEnabled = false;
        }
        #endregion
        
        #region functions
        //---------------------------------------------------------------------------
        // UserControl_Initialized
        //
        // Called when the control is initialized
        //---------------------------------------------------------------------------
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // The tool exists only after this handler runs; before that, SetSource skips the tool
            // update because m_toolSmile is null.
            m_ucWsSmileTool = new UserControl_WorkshopImage();

            m_toolSmile = new UserControlWT_Smile(m_ucWsSmileTool);
            m_toolSmile.SelectedValuesChanged += OnSmileValueChanged;
            m_ucWsSmileTool.AddTools(m_toolSmile, false, true, true);

            LoadStrings();
        }
        //---------------------------------------------------------------------------
        // LoadStrings
        // Called when the language is changed
        //---------------------------------------------------------------------------
        private void LoadStrings()
        {
            checkbox_smile.Content            = RallazoStrings.UC_ProcessGeoSmile_checkboxSmile;
            button_calculate.Content          = RallazoStrings.UC_ProcessGeoSmile_buttonCalculate;
            label_Y0.Content                  = RallazoStrings.UC_ProcessGeoSmile_labelY0;
            label_radius.Content              = RallazoStrings.UC_ProcessGeoSmile_labelRadius;
        }

        AccessEventHandler m_observationAccessibilityChangedEventHandler;

        //---------------------------------------------------------------------------
        // SetSource
        // SETTERS entry point
        //
        // Called when ever the current observation change
        // Retrieve all required properties and render the control
        //---------------------------------------------------------------------------
        public void SetSource(RallazoObservation p_inObs, RallazoBasket p_inBasket)
        {
            // The subscription moves only when the observation changes, so the same observation is
            // never subscribed twice.
            if(OBSERVATION != p_inObs) {

                if (OBSERVATION != null) {
                    OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler;
                }

                OBSERVATION = p_inObs;

                OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_observationAccessibilityChangedEventHandler;
            }

            BASKET = p_inBasket;

            // Before initialization only the observation and basket are stored; the tool values
            // and button state are applied on a later call.
            if (!IsInitialized)
                return;

            //Update Tools
            if (m_toolSmile != null && OBSERVATION != null) {

                // Stored parameters go into the tool first, then OnSmileValueChanged is called
                // directly to fill both text boxes and raise SelectedValuesChanged with this
                // control as sender.
                m_toolSmile.Smile_radius = ProcessParam.Geometry.Smile_radius_px;
                m_toolSmile.Smile_Y0 = ProcessParam.Geometry.Smile_y0_px;

                SmileValuesChangedEventArgs args = new SmileValuesChangedEventArgs(ProcessParam.Geometry.Smile_y0_px, ProcessParam.Geometry.Smile_radius_px);
                OnSmileValueChanged(this, args);
            }

            // Called with the current index, so the index is unchanged but the Calculate button is
            // rechecked against the new basket.
            SetImageIndex(IMAGE_INDEX);
        }

        //---------------------------------------------------------------------------
        // OnObservationAccessibilityChanged
        //---------------------------------------------------------------------------
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (!IsInitialized)
                return;
            
            // The update is queued on the control's dispatcher at Normal priority, so the handler
            // can be raised from any thread and still touch the controls.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {

                button_calculate.IsEnabled = args.Accessible;
                textbox_radius.IsEnabled = args.Accessible;
                textbox_y0.IsEnabled = args.Accessible;
            }));
        }



        //---------------------------------------------------------------------------
        // SetImageIndex
        // Called when ever the displayed image change
        //---------------------------------------------------------------------------
        public void SetImageIndex(int index)
        {
            // Indexes at or past the basket size are set to the size itself: with 5 images, index
            // 7 becomes 5; negative indexes pass unchanged.
            if (IMAGE_INDEX != index) {

                if (index >= BASKET.Count) {
                    index = BASKET.Count;
                }
                if (IMAGE_INDEX != index) {
                    IMAGE_INDEX = index;
                }
            }
            if (IsInitialized) {
                FileInfo infoFile = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, BASKET.Header, ERallazoProcessStep.preprocess, IMAGE_INDEX);
                // Calculate is enabled only when the preprocessed file for the current image
                // exists on disk.
                button_calculate.IsEnabled = infoFile.Exists;
            }
        }


        //---------------------------------------------------------------------------
        // OnSmileValueChanged
        // Called when smile values have been changed
        //---------------------------------------------------------------------------
        void OnSmileValueChanged(object sender, SmileValuesChangedEventArgs e)
        {
            // Y0 is an integer and is shown as is.
            textbox_y0.Text     = e.Y0.ToString();
            // The radius is shown with two decimals (123.456 → "123.46") and read back through
            // RallazoConvert.TryParse when focus leaves.
            textbox_radius.Text = e.RADIUS.ToString("0.00");

            // Passes on the original sender, which is the smile tool when the change came from the
            // image.
            if (SelectedValuesChanged != null)
                SelectedValuesChanged(sender, e);
        }

        #region EVENTS

        //---------------------------------------------------------------------------
        // button_calculate_Click
        // Event called when user click on Calculate button
        //---------------------------------------------------------------------------
        private void button_calculate_Click(object sender, RoutedEventArgs e)
        {
            //Set WsimageView on ClientFrame
            if (ClientFrame != null 
                && ClientFrame.Content != m_ucWsSmileTool) {
                // The tool view is placed only when ClientFrame shows something else, titled with
                // the observation name; the title gets the file name below once an image loads.
                ClientFrame.SetContent(
                    m_ucWsSmileTool,
                    string.Format(RallazoStrings.FreeDesk_SmileCompute, 
                    OBSERVATION.Name));
            }

            //Display the image
            if (BASKET != null && BASKET.Count > 0) {
                // Same file lookup as SetImageIndex, so this opens the image that enabled the
                // button.
                FileInfo infoFile = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, BASKET.Header, ERallazoProcessStep.preprocess, IMAGE_INDEX);
                RallazoImageAcq img;
                // If the library has no such image, the tool view stays open with its previous
                // image.
                if (RallazoImageLibrary.Instance.GetImage(infoFile.Name, out img)) {
                    // The tool gets the image and observation before the workshop view displays
                    // the image and takes the observation as context.
                    this.m_toolSmile.SetDataContext(img, this.OBSERVATION);
                    m_ucWsSmileTool.SetCurrentImage(img);
                    m_ucWsSmileTool.SetContext(OBSERVATION, null);
                    // The resource string gets ": {1}" appended, and {1} is filled with the image
                    // file name.
                    if (ClientFrame != null)
                        ClientFrame.SetContent(
                            m_ucWsSmileTool,
                            string.Format(RallazoStrings.FreeDesk_SmileCompute + ": {1}",
                            OBSERVATION.Name, 
                            infoFile.Name));
                }
            }
        }
        /// <summary>
        /// Text that does not parse as an integer, or that equals the stored Y0, is ignored;
        /// otherwise the event carries the new Y0 with the stored radius, and the text box keeps
        /// what was typed.
        /// </summary>
        private void textbox_y0_LostFocus(object sender, RoutedEventArgs e)
        {
            int Y0;
            if (Int32.TryParse(textbox_y0.Text, out Y0))
            {
                if (ProcessParam.Geometry.Smile_y0_px != Y0)
                {
                    SmileValuesChangedEventArgs args = new SmileValuesChangedEventArgs(Y0, ProcessParam.Geometry.Smile_radius_px);

                    // Update profileTool
                    if (this.SelectedValuesChanged != null)
                        this.SelectedValuesChanged(this, args);
                }
            }
        }
        /// <summary>
        /// The comparison is exact against the stored radius, so a stored 123.456 shown as "123.46"
        /// raises the event on leaving the box untouched if it parses back as 123.46.
        /// </summary>
        private void textbox_radius_LostFocus(object sender, RoutedEventArgs e)
        {
            double RADIUS;
            if (RallazoConvert.TryParse(textbox_radius.Text, out RADIUS))
            {

                if (ProcessParam.Geometry.Smile_radius_px != RADIUS)
                {
                    SmileValuesChangedEventArgs args = new SmileValuesChangedEventArgs(ProcessParam.Geometry.Smile_y0_px, RADIUS);

                    // Update profileTool
                    if (this.SelectedValuesChanged != null)
                        this.SelectedValuesChanged(this, args);
                }
            }
        }
        #endregion
        #endregion
    }
}
