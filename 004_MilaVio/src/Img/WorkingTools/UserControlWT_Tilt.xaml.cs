/*
 * Estimates an image tilt angle and shows a rotated preview. SetDataContext supplies the source
 * image and observation, and also takes the observation's Alpy process parameters when it has
 * them. OnActivated ties WorkingArea to the display's free-area selection. Detect measures the
 * angle on the source inside that area. When the selection is too small or too large, Detect falls
 * back to the spectrum rows from the extraction parameters instead. Apply renders a rotated copy
 * into the workshop, unchecking Apply restores the source, and the set-values button reports the
 * angle through SelectedValueChanged.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Resources.Localization;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Algorithms.Geometry;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Img.WorkingTools
{
    /// <summary>
    /// Carries the chosen tilt angle in degrees to whoever listens to SelectedValueChanged.
    /// </summary>
    public class TiltValueChangedEventArgs : EventArgs
    {
        public double ANGLE { get; set; }

        public TiltValueChangedEventArgs(double p_angle)
        {
            ANGLE = p_angle;
        }
    }

    /// <summary>
    /// Logique d'interaction pour UserControlWT_Tilt.xaml
    /// </summary>
    public partial class UserControlWT_Tilt : UserControl, IRallazoWorkingTools
    {
        /// <summary>
        /// Uncorrected source set by SetDataContext. Compute clones it, and Detect measures on it
        /// directly.
        /// </summary>
        private RallazoImageProcess m_imgSrc;
        private RallazoImageEventHandler m_eventHandlerImage;
        private EventHandler m_eventHandlerSelectedAreaChanged;
        private RallazoUCImage_Area m_toolArea;
        private MenuItem m_menuItem;
        private System.Windows.Controls.Primitives.ToggleButton m_menuButton;

        /// <summary>
        /// Public delegate field that stays null until a listener assigns it. Only the set-values
        /// button invokes it.
        /// </summary>
        public TiltValueChangedEventHandler SelectedValueChanged;

        public bool RequestMouseMoveEvent { get { return false; } }
        public void OnMouseMove(Point pt, System.Windows.Input.MouseEventArgs e) { }
        private RallazoAreaInt WorkingArea { get; set; }
        private UserControl_WorkshopImage ImageWorkShop { get; set; }
        private UserControl_DisplayImage Display { get; set; }

        /// <summary>
        /// Backed only by the text box. Reads parse it, and the setter ignores writes made before
        /// initialisation.
        /// </summary>
        public double Tilt_deg
        {
            get
            {
                double value = 0;
                RallazoConvert.TryParse(textbox_angle.Text, out value);
                return value;
            }
            set
            {
                if (!this.IsInitialized)
                {
                    return;
                }
                if (double.IsNaN(value))
                {
                    // NaN is displayed as "-" instead of a number.
                    this.textbox_angle.Text = "-";
                    return;
                }
                // Two decimals: for example, 0.456 shows "0.46", and later reads return the
                // rounded value.
                this.textbox_angle.Text = value.ToString("0.00");
            }
        }
        private Observation.RallazoObservation m_observation;
        /// <summary>
        /// Starts as a default instance, so Detect has extraction parameters even when the
        /// observation carries none of type ProcessParams_Alpy.
        /// </summary>
        private ProcessParams_Alpy m_params = new ProcessParams_Alpy();

        public UserControlWT_Tilt(UserControl_WorkshopImage p_ucImageWorkShop)
        {
            m_menuItem = new MenuItem();
            m_menuItem.Header = this.GetToolName();
            m_menuItem.IsCheckable = true;
            m_menuButton = new System.Windows.Controls.Primitives.ToggleButton();
            m_menuButton.Content = this.GetToolName(); 
            m_eventHandlerImage = new RallazoImageEventHandler(this.OnImageChanged);
            m_eventHandlerSelectedAreaChanged = new System.EventHandler(this.OnWorkingAreaChanged);
            this.ImageWorkShop = p_ucImageWorkShop;

            this.InitializeComponent();
            this.LoadStrings();
            this.Visibility = Visibility.Hidden;
        }

        private void LoadStrings()
        {
            this.label_title.Content = RallazoStrings.UCWT_Tilt_labelTitle;
            this.label_lblAngle.Content = RallazoStrings.UCWT_Tilt_labelAngle;
            this.label_angleUnit.Content = RallazoStrings.UCWT_Tilt_labelUnit;
            this.button_detect.Content = RallazoStrings.UCWT_Tilt_buttonDetect;
            this.button_apply.Content = RallazoStrings.UCWT_Tilt_buttonApply;
            this.button_selectValues.Content = RallazoStrings.UCWT_Tilt_buttonSetValues;
        }

        public bool UseToggleButton()
        {
            return true;
        }

        public string GetToolName()
        {
            return "TiltTool";
        }

        public void SetDataContext(RallazoImageAcq p_image, Observation.RallazoObservation p_obs)
        {
            m_imgSrc = new RallazoImageProcess(p_image);
            m_observation = p_obs;
            // The as-cast yields null for any other parameter type. In that case m_params keeps
            // its previous value.
            var alpyParams = p_obs.Process.Params as ProcessParams_Alpy;
            if (alpyParams == null)
            {
                return;
            }
            m_params = alpyParams;
        }

        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            this.WorkingArea = p_WorkingArea;
            this.Display = p_inDisplay;
            p_inDisplay.RegisterWorkingTool(this, true);
        }

        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            p_inDisplay.UnregisterTool(this);
        }

        public void OnActivated(object sender, RoutedEventArgs args)
        {
            RallazoUCImage_Tool toolArea;
            // Only when the free-area tool is found are the image handler and the selection
            // handler subscribed, and WorkingArea refreshed.
            if (this.Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out toolArea))
            {
                m_toolArea = (RallazoUCImage_Area)toolArea;
                this.WorkingArea = m_toolArea.GetReversedSelectionArea();
                this.Display.ImageChanged += m_eventHandlerImage;
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }
            this.Visibility = System.Windows.Visibility.Visible;
            m_menuButton.IsChecked = m_menuItem.IsChecked = (this.Visibility == System.Windows.Visibility.Visible);
        }

        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
            this.Display.ImageChanged -= m_eventHandlerImage;
            // The free-area tool may never have been found, so there may be nothing to
            // unsubscribe.
            if (m_toolArea != null)
            {
                m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
            }
            m_menuButton.IsChecked = m_menuItem.IsChecked = (this.Visibility == System.Windows.Visibility.Visible);
        }

        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
        }

        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
            this.WorkingArea = m_toolArea.GetReversedSelectionArea();
        }

        private void Compute()
        {
            // Works on a clone, so m_imgSrc stays unrotated and unchecking Apply can show it
            // again.
            RallazoImageProcess imgProc = new RallazoImageProcess(m_imgSrc);

            ProcessStep_Geometry.ApplyTilt(imgProc, this.Tilt_deg);

            this.ImageWorkShop.SetCurrentImage(imgProc.GetImageAcq());
        }

        public void SetAngle(double p_inAngle_deg)
        {
            if (this.IsInitialized)
            {
                this.Tilt_deg = p_inAngle_deg;
            }
        }

        private void button_detect_Click(object sender, RoutedEventArgs e)
        {
            double angle = 0.0;
            var area = this.WorkingArea;
            // This uses the same validity test as the Smile tool, but an invalid selection is
            // replaced by a default area rather than rejected.
            if (
                (this.WorkingArea.Height < 10) &&
                (this.WorkingArea.Width < 10) ||
                ((this.WorkingArea.Width > (m_imgSrc.Width * 0.95)) &&
                 (this.WorkingArea.Height > (m_imgSrc.Height * 0.95)))
                 )
                 {
                    ProcessStepParams_Extraction ParamsExtraction;
                    // If no extraction parameters match this image, Detect returns silently and
                    // leaves the angle unchanged.
                    if (!m_params.Extraction.GetParametersForImage(m_imgSrc, out ParamsExtraction))
                    {
                        return ;
                    }
                    // Rows come from the spectrum area, truncated to whole pixels. Columns span
                    // 10% to 90% of the workshop's current image width; for example, a width of
                    // 2000 gives Left 200 and Right 1800.
                    area.Top = (int)ParamsExtraction.SpectrumArea.Top;
                    area.Bottom = (int)ParamsExtraction.SpectrumArea.Bottom;
                    area.Left = (int)(ImageWorkShop.CurrentImage.Width * 0.1);
                    area.Right = (int)(ImageWorkShop.CurrentImage.Width * 0.9);
                    
                }
            // Measures on the uncorrected source rather than on whatever preview is currently
            // displayed.
            RallazoImage_ProcessAlgo.ComputeTilt(m_imgSrc.GetImageAcq(), area, out angle);
            this.SetAngle(angle);
           
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            this.Compute();
        }

        private void button_apply_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ImageWorkShop.SetCurrentImage(m_imgSrc.GetImageAcq());
        }

        private void button_selectValues_Click(object sender, RoutedEventArgs e)
        {
            // Skipped when no listener has assigned the delegate.
            if (this.SelectedValueChanged != null)
            {
                TiltValueChangedEventArgs args = new TiltValueChangedEventArgs(Tilt_deg);
                this.SelectedValueChanged(this, args);
            }
        }

        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }

        public System.Windows.Controls.Primitives.ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }
    }
}
