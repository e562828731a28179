/*
 * WPF panel for viewing and entering an observation's tilt angle, built around a workshop image
 * that hosts a tilt tool. Angle changes in the tool are shown in the text box and passed on
 * through SelectedValueChanged. An angle typed into the box is sent to the tool and raised only
 * when it differs from the stored geometry tilt. SetSource must come before SetImageIndex or a
 * button click, because those use BASKET and OBSERVATION directly. The observation's accessibility
 * event enables or disables the button and the text box.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;

using MilaVio.Img;
using MilaVio.Img.WorkingTools;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Geometry
{
    /// <summary>
    /// Interaction logic for UserControl_ProcessGeometry_Tilt.xaml
    /// </summary>
    public partial class UserControl_ProcessGeometry_Tilt : UserControl
    {
        #region Atributs          

        #region WorkingTools
        /// <summary>
        /// Created once in the constructor and placed in ClientFrame when the user clicks
        /// calculate.
        /// </summary>
        private UserControl_WorkshopImage m_ucWsTiltTool = null;
        private UserControlWT_Tilt m_toolTilt = null;
        #endregion

        #region Events
        /// <summary>
        /// Kept in a field so that SetSource can remove the same delegate instance from an
        /// observation before subscribing to a new one.
        /// </summary>
        private AccessEventHandler m_observationAccessibilityChangedEventHandler = null;
        #endregion
        #endregion

        #region Events

        /// <summary>
        /// Description : signals when the tilt value has changed
        /// </summary>
        public event TiltValueChangedEventHandler SelectedValueChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Description : free desk where the form is shown
        /// </summary>
        public UserControl_FreeDesk ClientFrame
        {
            get;
            set;
        }

        RallazoObservation OBSERVATION
        {
            get;
            set;
        }

        /// <summary>
        /// Null when there is no observation or its parameters are of another type; SetSource and
        /// TextBox_LostFocus read Geometry from it directly, so they rely on the observation having
        /// ProcessParams_Spectrometry.
        /// </summary>
        ProcessParams_Spectrometry ProcessParam
        {
            get
            {
                if (this.OBSERVATION == null)
                {
                    return null;
                }

                return this.OBSERVATION.ProcessParams as ProcessParams_Spectrometry;
            }
        }

        Observation.Basket.RallazoBasket BASKET
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at 0 and is changed only through SetImageIndex.
        /// </summary>
        int IMAGE_INDEX
        {
            get;
            set;
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public UserControl_ProcessGeometry_Tilt()
        {
            m_observationAccessibilityChangedEventHandler = new AccessEventHandler(OnObservationAccessibilityChanged);

            InitializeComponent();

            m_ucWsTiltTool = new UserControl_WorkshopImage();
            m_toolTilt = new UserControlWT_Tilt(m_ucWsTiltTool);
            // When the tool's angle changes, the text box is updated and the change is raised to
            // this control's listeners.
            m_toolTilt.SelectedValueChanged += OnTiltValueChanged;

            m_ucWsTiltTool.AddTools(m_toolTilt, false, true, true);
            // Stays disabled until SetImageIndex finds a preprocessed file for the current image.
            button_calculate.IsEnabled = false;

            LoadStrings();
        }

        /// <summary>
        /// Description : sets labels' and button's values
        /// </summary>
        private void LoadStrings()
        {
            checkbox_tilt.Content = RallazoStrings.UC_ProcessGeoTilt_checkboxTilt;
            button_calculate.Content = RallazoStrings.UC_ProcessGeoTilt_buttonCalculate;
            label_Angle.Content = RallazoStrings.UC_ProcessGeoTilt_labelAngle;
            label_unit.Content = RallazoStrings.UC_ProcessGeoTilt_labelUnit;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Description : defines the current observation and basket
        /// </summary>
        /// <param name="p_inObs">current observation</param>
        /// <param name="p_inBasket">current basket</param>
        public void SetSource(RallazoObservation p_inObs, Observation.Basket.RallazoBasket p_inBasket)
        {
            // Only switches subscriptions when the observation changes, so passing the same one
            // again does not add a second handler; a new p_inObs is used directly and must not be
            // null.
            if (OBSERVATION != p_inObs)
            {
                if (OBSERVATION != null)
                {
                    this.OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler;
                }

                this.OBSERVATION = p_inObs;
                this.OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_observationAccessibilityChangedEventHandler;
            }

            this.BASKET = p_inBasket;

            // Before the XAML is initialized, only the references are stored.
            if (this.IsInitialized == false)
            {
                return;
            }

            if (m_toolTilt != null && this.OBSERVATION != null)
            {
                // Puts the stored tilt into the tool, then calls OnTiltValueChanged directly so
                // the text box shows it and listeners are told, with this control as sender.
                m_toolTilt.Tilt_deg = this.ProcessParam.Geometry.Tilt_dg;
                OnTiltValueChanged(this, new TiltValueChangedEventArgs(this.ProcessParam.Geometry.Tilt_dg));
            }

            // Runs the current index again so the button state is checked against the new
            // observation and basket.
            SetImageIndex(IMAGE_INDEX);
        }

        /// <summary>
        /// Description : called when the observation's accessibility changes (enables or disables user modification)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (this.IsInitialized == true)
            {
                // Queues the update on the control's dispatcher, so the control changes run on its
                // own thread whichever thread raises the event.
                Dispatcher.BeginInvoke((System.Threading.ThreadStart)delegate
                {
                    button_calculate.IsEnabled = args.Accessible;
                    textbox_tilt.IsEnabled = args.Accessible;
                });
            }
        }

        /// <summary>
        /// Description : defines the image index associated to the algo
        /// </summary>
        /// <param name="index">index of the image in the basket</param>
        public void SetImageIndex(int index)
        {
            if (IMAGE_INDEX != index)
            {
                // Clamping only happens when the index differs from the current one and caps it at
                // Count, e.g. with 3 images an index of 5 becomes 3; negative values are not
                // changed.
                if (index >= this.BASKET.Count)
                {
                    index = this.BASKET.Count;
                }

                if (IMAGE_INDEX != index)
                {
                    IMAGE_INDEX = index;
                }
            }

            if (this.IsInitialized == true)
            {
                // The button is enabled only when the preprocessed file for this observation,
                // basket header and index exists on disk.
                FileInfo fi = RallazoProcessStep.GetFileInfo(this.OBSERVATION.Name, this.BASKET.Header, ERallazoProcessStep.preprocess, IMAGE_INDEX);

                button_calculate.IsEnabled = fi.Exists;
            }
        }

        /// <summary>
        /// Description : method called when tilt value changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">e.ANGLE</param>
        private void OnTiltValueChanged(object sender, TiltValueChangedEventArgs e)
        {
            // Shows three decimals in the current culture, e.g. 1.23456 becomes "1.235".
            textbox_tilt.Text = e.ANGLE.ToString("0.000");

            if (SelectedValueChanged != null)
            {
                // Passes on the original sender, which is the tool for tool changes and this
                // control when called from SetSource.
                SelectedValueChanged(sender, e);
            }
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Description : method called when "calculate" button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">click event</param>
        private void button_calculate_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                if (this.ClientFrame != null)
                {
                    // Shows the workshop before the image is loaded, so it appears even when no
                    // image can be found.
                    if (this.ClientFrame.Content != m_ucWsTiltTool)
                    {
                        this.ClientFrame.SetContent(this.m_ucWsTiltTool, string.Format(RallazoStrings.FreeDesk_TiltCompute, this.OBSERVATION.Name));
                    }
                }

                // With no basket or an empty basket, nothing is loaded and the workshop keeps its
                // previous image.
                if (this.BASKET != null && this.BASKET.Count > 0)
                {
                    FileInfo fiPreprocess = RallazoProcessStep.GetFileInfo(this.OBSERVATION.Name, this.BASKET.Header, ERallazoProcessStep.preprocess, IMAGE_INDEX);
                    RallazoImageAcq preprocessImg;

                    // The image is looked up by file name only; if it is not found, the tool and
                    // the title stay unchanged.
                    if (RallazoImageLibrary.Instance.GetImage(fiPreprocess.Name, out preprocessImg))
                    {
                        m_toolTilt.SetDataContext(preprocessImg, this.OBSERVATION);
                        m_ucWsTiltTool.SetCurrentImage(preprocessImg);
                        m_ucWsTiltTool.SetContext(this.OBSERVATION, null);
                        if (this.ClientFrame != null)
                        {
                            // The added ": {1}" puts the preprocessed file name after the resource
                            // text, with {0} filled by the observation name.
                            ClientFrame.SetContent(m_ucWsTiltTool, string.Format(RallazoStrings.FreeDesk_TiltCompute + ": {1}", this.OBSERVATION.Name, fiPreprocess.Name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Description : method called when the tilt text box loses focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            double textANGLE;
            // Text that cannot be parsed is ignored: the box keeps what was typed and the tool
            // keeps its angle.
            bool ok = RallazoConvert.TryParse(textbox_tilt.Text, out textANGLE);

            if (ok)
            {
                // The tool always takes the parsed angle, but the event is raised only when it
                // differs exactly from the stored Tilt_dg; this control does not write the value
                // into the parameters itself.
                m_toolTilt.SetAngle(textANGLE);
                if (textANGLE != this.ProcessParam.Geometry.Tilt_dg)
                {
                    TiltValueChangedEventArgs arg = new TiltValueChangedEventArgs(textANGLE);
                    if (SelectedValueChanged != null)
                    {
                        SelectedValueChanged(this, arg);
                    }
                }
            }
        }
        #endregion
    }
}
