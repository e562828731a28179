/*
 * Estimates a smile correction and shows a preview of it. SetDataContext supplies the source image
 * and the observation, and OnActivated ties WorkingArea to the display's free-area selection.
 * Detect measures y0 and a radius in degrees inside that area, flips the radius sign for Uvex
 * processes, and writes both values to the text boxes. Apply renders a corrected copy of the
 * source into the workshop, and unchecking Apply puts the source back. The text boxes are the only
 * storage for y0 and radius: the properties parse them on every read, and the set-values button
 * passes the parsed values to SelectedValuesChanged.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Resources.Localization;
using MilaVio.Algorithms.Geometry;
using MilaVio.Observation.Process.Params;
using MilaVio.Common.Tools;

namespace MilaVio.Img.WorkingTools
{
    /// <summary>
    /// Carries the y0 and radius the user settled on to whoever listens to SelectedValuesChanged.
    /// </summary>
    public class SmileValuesChangedEventArgs : EventArgs
    {
        public int Y0 { get; set; }
        public double RADIUS { get; set; }

        public SmileValuesChangedEventArgs(int p_inY0, double p_inRadius)
        {
            Y0 = p_inY0;
            RADIUS = p_inRadius;
        }
    }


    /// <summary>
    /// Logique d'interaction pour UserControlWT_Smile.xaml
    /// </summary>
    public partial class UserControlWT_Smile : UserControl, IRallazoWorkingTools
    {
        /// <summary>
        /// Built once in the constructor, so activation and deactivation add and remove the same
        /// delegates.
        /// </summary>
        private RallazoImageEventHandler m_eventHandlerImage;
        private EventHandler m_eventHandlerSelectedAreaChanged;
        private RallazoUCImage_Area m_toolArea;
        /// <summary>
        /// Uncorrected source, wrapped by SetDataContext. SetDataContext must run before Detect or
        /// Apply touch it.
        /// </summary>
        private RallazoImageProcess m_imgSrc;
        private MenuItem m_menuItem;
        private System.Windows.Controls.Primitives.ToggleButton m_menuButton;

        /// <summary>
        /// Public delegate field that stays null until a listener assigns it. Only the set-values
        /// button invokes it.
        /// </summary>
        public SmileValuesChangedEventHandler SelectedValuesChanged;

        public bool RequestMouseMoveEvent { get { return false; } }
        public void OnMouseMove(Point pt, System.Windows.Input.MouseEventArgs e) { }
        private RallazoAreaInt WorkingArea { get; set; }
        private UserControl_WorkshopImage ImageWorkShop_Src { get; set; }
        private UserControl_DisplayImage Display { get; set; }
        private Observation.RallazoObservation m_observation;

        /// <summary>
        /// Any text that is not a plain integer gives 0. For example, "12.5", empty text or an
        /// overflowing number all return 0.
        /// </summary>
        public int Smile_Y0
        {
            get
            {
                int value;
                if (Int32.TryParse(textbox_y0.Text, out value))
                {
                    return value;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // Writes are dropped before InitializeComponent has run, because the text box does
                // not exist yet.
                if (this.IsInitialized)
                {
                    this.textbox_y0.Text = value.ToString();
                }
            }
        }
        public double Smile_radius
        {
            get
            {
                double value = 0;
                // The result of TryParse is ignored. On unparsable text the property returns
                // whatever RallazoConvert.TryParse leaves in value.
                RallazoConvert.TryParse(textbox_radius.Text, out value);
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
                    this.textbox_radius.Text = "-";
                    return;
                }
                // The value is shown with two decimals. For example, 1.236 shows "1.24", and later
                // reads parse the rounded text, not the original value.
                this.textbox_radius.Text = value.ToString("0.00");
            }
        }


        /// <summary>
        /// Keeps the workshop that Apply and unchecking Apply write their images into.
        /// </summary>
        public UserControlWT_Smile(UserControl_WorkshopImage p_ucImgWorkShop)
            : base()
        {
            m_menuItem = new MenuItem();
            m_menuItem.Header = this.GetToolName();
            m_menuItem.IsCheckable = true;
            m_menuButton = new System.Windows.Controls.Primitives.ToggleButton();
            m_menuButton.Content = this.GetToolName();
            m_eventHandlerImage = new RallazoImageEventHandler(this.OnImageChanged);
            m_eventHandlerSelectedAreaChanged = new System.EventHandler(this.OnWorkingAreaChanged);
            this.ImageWorkShop_Src = p_ucImgWorkShop;

            this.InitializeComponent();
            this.LoadStrings();
            this.Visibility = Visibility.Hidden;
        }

        private void LoadStrings()
        {
            this.label_title.Content = RallazoStrings.UCWT_Smile_labelTitle;
            this.label_y0.Content = RallazoStrings.UCWT_Smile_labelY0;
            this.label_radius.Content = RallazoStrings.UCWT_Smile_labelRadius;
            this.label_angleUnit.Content = RallazoStrings.UCWT_Smile_labelAngleUnit;
            this.button_detect.Content = RallazoStrings.UCWT_Smile_buttonDetect;
            this.button_apply.Content = RallazoStrings.UCWT_Smile_buttonApply;
            this.button_selectValues.Content = RallazoStrings.UCWT_Smile_buttonSetValue;
        }

        public bool UseToggleButton()
        {
            return true;
        }

        public string GetToolName()
        {
            return "Smile tool";
        }

        public void SetDataContext(RallazoImageAcq p_image, Observation.RallazoObservation p_obs)
        {
            // Wrapped once here; Compute clones this wrapper for every preview, so the source
            // itself is never corrected.
            m_imgSrc = new RallazoImageProcess(p_image);
            m_observation = p_obs;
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
            // The lookup writes straight into m_toolArea. WorkingArea is refreshed and subscribed
            // only when the tool is found.
            if (this.Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out m_toolArea))
            {
                this.WorkingArea = m_toolArea.GetReversedSelectionArea();
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }
            this.Display.ImageChanged += m_eventHandlerImage;
            this.Visibility = System.Windows.Visibility.Visible;
            m_menuButton.IsChecked = m_menuItem.IsChecked = (this.Visibility == System.Windows.Visibility.Visible);
        }

        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            // Undoes the subscriptions made in OnActivated, then unchecks the menu controls.
            this.Visibility = System.Windows.Visibility.Hidden;
            this.Display.ImageChanged -= m_eventHandlerImage;
            m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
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
            // Works on a new RallazoImageProcess built from m_imgSrc, so m_imgSrc stays the
            // uncorrected source and unchecking Apply can show it again.
            RallazoImageProcess imgProc = new RallazoImageProcess(m_imgSrc);
            ProcessStep_Geometry.Smile(imgProc, this.Smile_Y0, this.Smile_radius, true);
            // The corrected clone replaces the workshop's current image, while m_imgSrc keeps the
            // uncorrected source.
            this.ImageWorkShop_Src.SetCurrentImage(imgProc.GetImageAcq());
        }

        /// <summary>
        /// Detect calls this, and a caller can also use it to preset both values. It does nothing
        /// before initialisation.
        /// </summary>
        public void SetValues(int p_inY0, double p_inRadius_deg)
        {
            if (this.IsInitialized)
            {
                this.Smile_Y0 = p_inY0;
                this.Smile_radius = p_inRadius_deg;
            }
        }

        private void button_detect_Click(object sender, RoutedEventArgs e)
        {
            RallazoAreaInt area = this.WorkingArea;

            // Because && binds tighter than ||, an area is rejected when it is under 10 px both
            // tall and wide, or wider and taller than 95% of the source. For example, 8x200 passes
            // but 8x8 fails. On a 1000x800 source, 960x770 fails while 960x700 passes.
            if (
                (this.WorkingArea.Height < 10) && 
                (this.WorkingArea.Width < 10) ||
                ((this.WorkingArea.Width > (m_imgSrc.Width * 0.95)) && 
                (this.WorkingArea.Height > (m_imgSrc.Height * 0.95)))
                )
            {
                // Logs the warning and returns, leaving the current values as they are.
                Common.Log.RallazoLogger.LogWarning(RallazoStrings.WarningInvalidArea, Common.Log.LogLevel.Basic, true);
                return;
            }


            double y0 = 0.0, radiusInDegree = 0, smileCoefficient = 0.0;
            // Measures the image currently on the display rather than m_imgSrc.
            RallazoImage_ProcessAlgo.ComputeSmile(Display.CurrentImage, area, out smileCoefficient, out y0, out radiusInDegree);

            // m_observation comes from SetDataContext, so that call must have happened before
            // Detect.
            if (m_observation.Process.ProcessIdentifier.Type == Observation.Process.ERallazoProcessType.Uvex)
            {
                radiusInDegree *= -1;
            }
            // The cast truncates toward zero: 123.8 becomes 123, and -0.5 becomes 0.
            this.SetValues((int)y0, radiusInDegree);
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            this.Compute();
        }

        private void button_apply_Unchecked(object sender, RoutedEventArgs e)
        {
            // Shows the untouched source again, dropping the preview that Apply produced.
            this.ImageWorkShop_Src.SetCurrentImage(m_imgSrc.GetImageAcq());
        }

        private void button_selectValues_Click(object sender, RoutedEventArgs e)
        {
            // Skipped when no listener has assigned the delegate.
            if (this.SelectedValuesChanged != null)
            {
                SmileValuesChangedEventArgs args = new SmileValuesChangedEventArgs(this.Smile_Y0, this.Smile_radius);
                this.SelectedValuesChanged(this, args);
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
