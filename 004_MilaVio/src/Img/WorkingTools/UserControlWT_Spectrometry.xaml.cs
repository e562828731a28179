/*
 * A WPF panel that edits the three horizontal extraction bands of a spectrometry parameter set:
 * the spectrum band and the top and bottom background bands. Each band is shown twice, as an
 * on-image area tool registered with a display and as a sub-control in the panel, and edits on
 * either side are copied to the other and into the shared parameter object. Call `SetDataContext`
 * to load parameters and `Link` to attach a display; `Display` stays null until `Link`, so
 * activation, image changes and edit buttons need it first. Pending edits turn the Validate button
 * coral until Validate publishes the parameters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Context;
using IRallazoUCImageTool = MilaVio.Img.GraphicalInterface.RallazoUCImage_Tool;
using MilaVio.Img;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Common.Units;
using MilaVio.Observation.Process.Params;
using System.Windows.Media;
using MilaVio.Common.Tools;

namespace MilaVio.Img.WorkingTools
{
    /// <summary>
    /// Interaction logic for UserControlWT_Spectrometry.xaml
    /// </summary>
    public partial class UserControlWT_Spectrometry : UserControl, IRallazoWorkingTools
    {
        /// <summary>
        /// Main parameters
        /// </summary>
        private ProcessParams_Spectrometry m_params = new ProcessParams_Spectrometry();

        /// <summary>
        /// Transparent, unregistered placeholders keep these fields non-null before `Link`, because
        /// `SetDataContext` may call `Show` or `Hide` on them earlier; `Link` replaces all three
        /// with coloured tools registered on the display.
        /// </summary>
        private RallazoUCImage_HorizontalArea m_toolArea_Spectrum = new RallazoUCImage_HorizontalArea(Brushes.Transparent, false);
        private RallazoUCImage_HorizontalArea m_toolArea_Top = new RallazoUCImage_HorizontalArea(Brushes.Transparent, false);
        private RallazoUCImage_HorizontalArea m_toolArea_Bottom = new RallazoUCImage_HorizontalArea(Brushes.Transparent, false);


        /// <summary>
        /// Filled through the out parameter of `Display.GetTool` in `OnActivated`, and read again
        /// by `OnWorkingAreaChanged`.
        /// </summary>
        private RallazoUCImage_Area m_toolArea;


        /// <summary>
        /// Gets/Sets the value of WorkingArea
        /// </summary>
        private RallazoAreaInt WorkingArea { get; set; }

        private UserControl_DisplayImage Display { get; set; }

        /// <summary>
        /// The setter does nothing when the value is equal. Otherwise it updates the parameters,
        /// the panel sub-control and the image tool. The image tool is updated only once
        /// `OnImageChanged` has sized it; the top and bottom setters skip that check.
        /// </summary>
        public RallazoHorizontalArea<double> ExtractionArea_Spectrum
        {
            get { return m_params.Extraction.SpectrumArea; }
            set
            {
                if (m_params.Extraction.SpectrumArea != value)
                {
                    m_params.Extraction.SpectrumArea = value;
                    uc_spectrum.Area = value;
                    if (m_toolArea_Spectrum.IsInitialized())
                    {
                        m_toolArea_Spectrum.SetSelectionArea_AxisWork(m_params.Extraction.SpectrumArea, false);
                    }
                }
            }
        }
        public RallazoHorizontalArea<int> ExtractionArea_Top
        {
            get { return m_params.Extraction.BackgndTop; }
            set
            {
                if (m_params.Extraction.BackgndTop != value)
                {
                    m_params.Extraction.BackgndTop = value;
                    uc_skyAreaTop.Area = value;
                    m_toolArea_Top.SetSelectionArea_AxisWork(m_params.Extraction.BackgndTop, false);
                }
            }
        }
        public RallazoHorizontalArea<int> ExtractionArea_Bottom
        {
            get { return m_params.Extraction.BackgndBottom; }
            set
            {
                if (m_params.Extraction.BackgndBottom != value)
                {
                    m_params.Extraction.BackgndBottom = value;
                    uc_skyAreaBottom.Area = m_params.Extraction.BackgndBottom;
                    m_toolArea_Bottom.SetSelectionArea_AxisWork(m_params.Extraction.BackgndBottom, false);
                }
            }
        }


        /// <summary>
        /// Raised only through `NotifyDataUpdated`, which only the Validate click calls.
        /// </summary>
        public event EventHandler DataUpdated;

        /// <summary>
        /// The handlers are kept in fields so that `-=` removes the same delegate instance that
        /// `+=` added.
        /// </summary>
        private RallazoImageEventHandler m_eventHandlerImage;
        private System.EventHandler<EventArgs> m_eventHandlerSelectedAreaChanged;

        private MenuItem m_menuItem;
        private System.Windows.Controls.Primitives.ToggleButton m_menuButton;


        /// <summary>
        /// The menu item and toggle button are created before `InitializeComponent` and stay the
        /// same instances for the life of the control. The panel starts collapsed and becomes
        /// visible in `OnActivated`.
        /// </summary>
        public UserControlWT_Spectrometry()
        {
            m_menuItem = new MenuItem() { Header = GetToolName(), IsCheckable = true };
            m_menuButton = new System.Windows.Controls.Primitives.ToggleButton() { Content = GetToolName() };

            this.m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            this.m_eventHandlerSelectedAreaChanged = new System.EventHandler<EventArgs>(OnWorkingAreaChanged);

            this.InitializeComponent();
            this.Visibility = Visibility.Collapsed;

            LoadStrings();

            this.uc_spectrum.SetColor(true);
            this.uc_skyAreaTop.SetColor(true);
            this.uc_skyAreaBottom.SetColor(true);
        }

        private void LoadStrings()
        {
            this.label_title.Content = MilaVio.Resources.Localization.RallazoStrings.UCWT_SpectrometryTitle;
            this.label_bottom.Content = MilaVio.Resources.Localization.RallazoStrings.Bottom;
            this.label_top.Content = MilaVio.Resources.Localization.RallazoStrings.Top;
            this.label_spectrum.Content = MilaVio.Resources.Localization.RallazoStrings.Spectrum;
            this.label_areas.Content = MilaVio.Resources.Localization.RallazoStrings.Areas;
            this.label_display.Content = MilaVio.Resources.Localization.RallazoStrings.ShowUI;
            this.button_validate.Content = MilaVio.Resources.Localization.RallazoStrings.Validate;
            this.button_editTop.Content = MilaVio.Resources.Localization.RallazoStrings.WndSeqsEditor_Edit;
            this.button_editBottom.Content = MilaVio.Resources.Localization.RallazoStrings.WndSeqsEditor_Edit;
            this.button_editSpectrum.Content = MilaVio.Resources.Localization.RallazoStrings.WndSeqsEditor_Edit;
        }

        #region IRallazoWorkingTools interface implementation

        public bool UseToggleButton()
        {
            return true;
        }

        public string GetToolName()
        {
            return UserControlWT_Spectrometry.ToolName;
        }

        public static string ToolName
        {
            get { return MilaVio.Resources.Localization.RallazoStrings.UCWT_SPECTRO_ToolName; }
        }

        /// <summary>
        /// Any object that is not a `ProcessParams_Spectrometry`, including null, is ignored.
        /// Otherwise the object itself is kept, not a copy, so later edits write into it.
        /// Background sub-controls get their areas only when `HasBackground` is set.
        /// </summary>
        public void SetDataContext(object data)
        {
            ProcessParams_Spectrometry rawData = data as ProcessParams_Spectrometry;
            if (rawData == null) { return; }

            this.m_params = rawData;
            uc_spectrum.Area = m_params.Extraction.SpectrumArea;
            if(rawData.Extraction.HasBackground)
            {
                uc_skyAreaTop.Area = m_params.Extraction.BackgndTop;
                uc_skyAreaBottom.Area = m_params.Extraction.BackgndBottom;
            }

            // Before initialization, only the parameters and sub-control areas are set. The
            // Validate highlight, tool visibility and row heights stay as they were.
            if (this.IsInitialized == false) { return; }

            // Newly loaded parameters count as unmodified, so any pending highlight is cleared.
            button_validate.Background = Brushes.Transparent;

            // Only an explicit false hides every tool. An unset (null) checkbox state falls to the
            // else branch and shows the spectrum tool.
            if (checkbox_display.IsChecked == false)
            {
                m_toolArea_Top.Hide();
                m_toolArea_Bottom.Hide();
                m_toolArea_Spectrum.Hide();
            }
            else
            {
                m_toolArea_Spectrum.Show();
                if (rawData.Extraction.HasBackground)
                {
                    m_toolArea_Top.Show();
                    m_toolArea_Bottom.Show();
                }
                else
                {
                    m_toolArea_Top.Hide();
                    m_toolArea_Bottom.Hide();
                }
            }
            if (rawData.Extraction.HasBackground)
            {
                // Zero row heights collapse the background rows of the panel when the parameters
                // have no background bands.
                this.rowBkgrdTop.Height = this.rowBkgrdBot.Height = GridLength.Auto;
            }
            else
            {
                this.rowBkgrdTop.Height = this.rowBkgrdBot.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Each call builds three new tools: a blue spectrum tool and two goldenrod background
        /// tools. It registers them on the display under fixed names and routes their value changes
        /// to the matching `OnAreaChanged_*` handler. The display's image-changed event drives
        /// `OnImageChanged`.
        /// </summary>
        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            this.WorkingArea = p_WorkingArea;
            this.Display = p_inDisplay;

            p_inDisplay.RegisterWorkingTool(this, true);
            this.Display.ImageChanged += m_eventHandlerImage;

            this.m_toolArea_Spectrum = new RallazoUCImage_HorizontalArea(System.Windows.Media.Brushes.Blue, true) { IsAreaSelected = true };
            this.Display.RegisterImageTool(m_toolArea_Spectrum, RallazoUCImage_ToolNames.RECTANGLE_AREA_SPECTRUM);
            m_toolArea_Spectrum.OnValuesChanged += new EventHandler<EventArgs>(OnAreaChanged_Spectrum);

            this.m_toolArea_Top = new RallazoUCImage_HorizontalArea(System.Windows.Media.Brushes.Goldenrod, false) { IsAreaSelected = true };
            this.Display.RegisterImageTool(m_toolArea_Top, RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_TOP);
            m_toolArea_Top.OnValuesChanged += new EventHandler<EventArgs>(OnAreaChanged_Top);

            this.m_toolArea_Bottom = new RallazoUCImage_HorizontalArea(System.Windows.Media.Brushes.Goldenrod, false) { IsAreaSelected = true };
            this.Display.RegisterImageTool(m_toolArea_Bottom, RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_BOTTOM);
            m_toolArea_Bottom.OnValuesChanged += new EventHandler<EventArgs>(OnAreaChanged_Bottom);
        }

        /// <summary>
        /// The panel itself is unregistered from the passed display. The image handler and the
        /// three named tools are removed from the display stored by `Link`.
        /// </summary>
        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            p_inDisplay.UnregisterTool((UIElement)this);
            this.Display.ImageChanged -= m_eventHandlerImage;
            this.Display.UnregisterTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_SPECTRUM);
            this.Display.UnregisterTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_TOP);
            this.Display.UnregisterTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_BOTTOM);
        }

        /// <summary>
        /// Subscribed in `OnActivated` to the free-area tool and to all three band tools. Whichever
        /// tool fires, it re-reads the free-area tool's reversed selection.
        /// </summary>
        public void OnWorkingAreaChanged(Object sender, EventArgs args)
        {
            this.WorkingArea = m_toolArea.GetReversedSelectionArea();
        }

        /// <summary>
        /// Called when working tools is activated
        /// </summary>
        public void OnActivated(Object sender, RoutedEventArgs args)
        {
            // `WorkingArea` is taken from the display's free-area tool only when the display
            // returns one.
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out m_toolArea))
            {
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                m_toolArea.OnValuesChanged += this.m_eventHandlerSelectedAreaChanged;
            }
            // Each activation adds one more subscription per band tool, and `OnDesactivated`
            // removes one, so the two calls should come in pairs.
            this.m_toolArea_Spectrum.OnValuesChanged += this.m_eventHandlerSelectedAreaChanged;
            this.m_toolArea_Top.OnValuesChanged += this.m_eventHandlerSelectedAreaChanged;
            this.m_toolArea_Bottom.OnValuesChanged += this.m_eventHandlerSelectedAreaChanged;


            this.Visibility = Visibility.Visible;
            // The toggle button's nullable `IsChecked` is set first, and its `Value` then sets the
            // menu item, so both mirror the panel's visibility: true here, false on deactivation.
            this.m_menuItem.IsChecked = (m_menuButton.IsChecked = (this.Visibility == Visibility.Visible)).Value;
        }
        /// <summary>
        /// Called when working tools is desactivated
        /// </summary>
        public void OnDesactivated(Object sender, RoutedEventArgs args)
        {

            this.Visibility = Visibility.Collapsed;
            this.m_toolArea_Spectrum.OnValuesChanged -= this.m_eventHandlerSelectedAreaChanged;
            this.m_toolArea_Top.OnValuesChanged -= this.m_eventHandlerSelectedAreaChanged;
            this.m_toolArea_Bottom.OnValuesChanged -= this.m_eventHandlerSelectedAreaChanged;

            this.m_menuItem.IsChecked = (m_menuButton.IsChecked = (this.Visibility == Visibility.Visible)).Value;
        }

        /// <summary>
        /// A new image size re-initializes all three tools, and then the stored bands are applied
        /// again. Init must come first, because the spectrum setter skips tools that are not yet
        /// initialized.
        /// </summary>
        public void OnImageChanged(Object sender, RallazoImageEventArgs args)
        {
            Size size = new Size(args.Image.Width, args.Image.Height);
            m_toolArea_Spectrum.Init(size);
            m_toolArea_Top.Init(size);
            m_toolArea_Bottom.Init(size);
            m_toolArea_Spectrum.SetSelectionArea_AxisWork(m_params.Extraction.SpectrumArea, false);
            m_toolArea_Top.SetSelectionArea_AxisWork(m_params.Extraction.BackgndTop, false);
            m_toolArea_Bottom.SetSelectionArea_AxisWork(m_params.Extraction.BackgndBottom, false);
        }
        #endregion


        /// <summary>
        /// Coral marks parameters that are changed but not yet validated. `SetDataContext` and the
        /// Validate click reset the background to transparent.
        /// </summary>
        private void DataUpdatedFromChild(object sender, EventArgs e)
        {
            button_validate.Background = Brushes.LightCoral;
        }

        /// <summary>
        /// The running context gets the same parameter object, so area edits made after this call
        /// change it directly. `NotifyReload` and `DataUpdated` then tell listeners, and the
        /// highlight is cleared.
        /// </summary>
        private void button_validate_Click(object sender, RoutedEventArgs e)
        {
            RallazoRunningContext.Instance.PARAMS_SPECTRO = this.m_params;
            m_params.NotifyReload();
            this.NotifyDataUpdated(this, new EventArgs());
            button_validate.Background = Brushes.Transparent;
        }

        /// <summary>
        /// All three tools are shown here, without the `HasBackground` test that `SetDataContext`
        /// applies to the background tools.
        /// </summary>
        private void checkbox_display_Checked(object sender, RoutedEventArgs e)
        {
            m_toolArea_Bottom.Show();
            m_toolArea_Spectrum.Show();
            m_toolArea_Top.Show();
        }

        private void checkbox_display_Unchecked(object sender, RoutedEventArgs e)
        {
            m_toolArea_Bottom.Hide();
            m_toolArea_Spectrum.Hide();
            m_toolArea_Top.Hide();
        }


        /// <summary>
        /// The null check covers the case with no subscribers; raising an event that has no
        /// handlers would throw.
        /// </summary>
        private void NotifyDataUpdated(object sender, EventArgs e)
        {
            if (DataUpdated != null)
                DataUpdated(sender, e);
        }

        /// <summary>
        /// A band edited in the panel sub-control is pushed to the image tool and then read back
        /// through `OnAreaChanged_Spectrum`. That method stores it in the parameters only if the
        /// read-back value differs from the stored one.
        /// </summary>
        private void OnSubAreaChanged_spectrum(object sender, HorizontalAreaChangedEventArgs<double> e)
        {  
            m_toolArea_Spectrum.SetSelectionArea_AxisWork(e.HorizontalArea, false);
            OnAreaChanged_Spectrum(this, e);
        }

        private void OnSubAreaChanged_top(object sender, HorizontalAreaChangedEventArgs<int> e)
        {
            m_toolArea_Top.SetSelectionArea_AxisWork(e.HorizontalArea, false);
            OnAreaChanged_Top(this, e);
        }

        private void OnSubAreaChanged_bottom(object sender, HorizontalAreaChangedEventArgs<int> e)
        {
            m_toolArea_Bottom.SetSelectionArea_AxisWork(e.HorizontalArea, false);
            OnAreaChanged_Bottom(this, e);
        }

        /// <summary>
        /// The image tool's value is compared with the stored band. On a difference it is stored,
        /// copied to the sub-control, the edit button is released, and Validate is highlighted.
        /// `DeSelectTool` runs in every case and ends the edit started by
        /// `button_editSpectrum_Click`.
        /// </summary>
        public void OnAreaChanged_Spectrum(object sender, EventArgs e)
        {
            RallazoHorizontalArea<double> val = m_toolArea_Spectrum.GetSelectionArea_AxisWorkDbl();
            if (m_params.Extraction.SpectrumArea != val)
            {
                m_params.Extraction.SpectrumArea = val;
                uc_spectrum.Area = val;
                button_editSpectrum.IsChecked = false;
                button_validate.Background = Brushes.LightCoral;
            }
            Display.DeSelectTool();
        }

        public void OnAreaChanged_Top(object sender, EventArgs e)
        {
            // Background bands are integer areas, so the tool is read with
            // `GetSelectionArea_AxisWork`. The spectrum reads a double area instead.
            RallazoHorizontalArea<int> val = m_toolArea_Top.GetSelectionArea_AxisWork();
            if (m_params.Extraction.BackgndTop != val)
            {
                m_params.Extraction.BackgndTop = val;
                uc_skyAreaTop.Area = val;
                button_editTop.IsChecked = false;
                button_validate.Background = Brushes.LightCoral;
            }
            // The display tool is deselected even when the band is unchanged, so any value event
            // from this tool ends edit mode.
            Display.DeSelectTool();
        }

        public void OnAreaChanged_Bottom(Object sender, EventArgs e)
        {
            RallazoHorizontalArea<int> val = m_toolArea_Bottom.GetSelectionArea_AxisWork();
            if (m_params.Extraction.BackgndBottom != val)
            {
                m_params.Extraction.BackgndBottom = val;
                uc_skyAreaBottom.Area = val;
                button_editBottom.IsChecked = false;
                button_validate.Background = Brushes.LightCoral;
            }
            Display.DeSelectTool();
        }


        /// <summary>
        /// Each edit button selects its named tool on the display and switches the display to area
        /// mode. The band is committed when that tool raises its value-changed event.
        /// </summary>
        private void button_editSpectrum_Click(object sender, RoutedEventArgs e)
        {
            Display.SelectTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_SPECTRUM);
            Display.Tool = (RallazoImageTools)ESRLIMAGETOOLS.Area;
        }

        private void button_editTop_Click(object sender, RoutedEventArgs e)
        {
            Display.SelectTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_TOP);
            Display.Tool = (RallazoImageTools)ESRLIMAGETOOLS.Area;
        }

        private void button_editBottom_Click(object sender, RoutedEventArgs e)
        {
            Display.SelectTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_BOTTOM);
            Display.Tool = (RallazoImageTools)ESRLIMAGETOOLS.Area;
        }

        /// <summary>
        /// The host gets the same instances that the constructor built, so the checked state set in
        /// `OnActivated` and `OnDesactivated` shows on the host's menu and toolbar.
        /// </summary>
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
