/*
 * A WPF working-tool panel that lets the user edit three horizontal bands on a displayed image: a
 * spectrum band and top and bottom background bands, all stored in a ProcessStepParams_Extraction
 * object. Each band exists as a numeric editor (uc_spectrum, uc_skyAreaTop, uc_skyAreaBottom) in
 * display coordinates and as a drawable image tool registered on the display, while the params
 * hold it converted by ToBase1/FromBase1 with the image's Y binning and origin offset. Link must
 * run before activation, image changes or edit clicks, because it sets Display and registers the
 * tools. Edits typed into the numeric editors and rectangles drawn on the image both end in the
 * same path: update the params, then validate, which stores them in the session's process
 * parameters and raises DataUpdated. m_bIsInitializing silences the pending-edit highlights and
 * the automatic validation while SetDataContext pushes values into the controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using MilaVio.Common.Context;
using MilaVio.Common.Units;
using MilaVio.Resources.Localization;
using System.Windows.Input;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Img.WorkingTools
{
    /// <summary>
    /// Logique d'interaction pour UserControlWT_ExtractionAreas.xaml
    /// </summary>
    public partial class UserControlWT_ExtractionAreas: IRallazoWorkingTools
    {
        /// <summary>
        /// Returns false, and OnMouseMove does nothing: bands are changed through the registered
        /// image tools and the numeric editors, not through raw mouse moves.
        /// </summary>
        public bool RequestMouseMoveEvent { get { return false; } }
        public void OnMouseMove(Point pt, MouseEventArgs e) { }

        /// <summary>
        /// Raised by NotifyDataUpdated at the end of every validation, after the params were stored
        /// in the session's process parameters when a matching process type was found.
        /// </summary>
        public event EventHandler DataUpdated;

        /// <summary>
        /// Set by Link and refreshed from the display's FREE_AREA tool in OnActivated and
        /// OnWorkingAreaChanged.
        /// </summary>
        private RallazoAreaInt WorkingArea { get; set; }
        private UserControl_DisplayImage Display { get; set; }
        /// <summary>
        /// Y binning of the current image, applied only when the params are flagged as bin-1
        /// referenced; 1 when the flag is off or no display or image is present. Example:
        /// IsBin1Reference true and an image binned 2 in Y gives 2; flag false gives 1 whatever the
        /// image.
        /// </summary>
        private int Binning_Y { get { return m_params.IsBin1Reference && (Display?.CurrentImage != null) ? Display.CurrentImage.BinningY : 1; } }
        /// <summary>
        /// Vertical origin offset of the current image, or 0 before an image is shown; passed with
        /// Binning_Y to every ToBase1/FromBase1 conversion.
        /// </summary>
        private int OriginOffset_Y { get { return (Display?.CurrentImage != null) ? Display.CurrentImage.OriginOffset_Y : 0; } }

        /// <summary>
        /// SetDataContext replaces this with the caller's object, a reference type as the 'as' cast
        /// requires, so edits made here write into that same instance.
        /// </summary>
        private ProcessStepParams_Extraction m_params = new ProcessStepParams_Extraction();

        /// <summary>
        /// The setter stores the value as given, without ToBase1 conversion, flags it as bin-1
        /// referenced and pushes it to the numeric editor and, once initialized, to the image tool;
        /// the inequality check skips all of this for an unchanged value.
        /// </summary>
        private RallazoHorizontalArea<double> ExtractionArea_Spectrum
        {
            get { return m_params.SpectrumArea; }
            set
            {
                if (m_params.SpectrumArea != value)
                {
                    m_params.SpectrumArea = value;
                    m_params.IsBin1Reference = true;
                    uc_spectrum.Area = value;
                    if (m_toolArea_Spectrum.IsInitialized())
                    { m_toolArea_Spectrum.SetSelectionArea_AxisWork(m_params.SpectrumArea, false); }
                }
            }
        }
        /// <summary>
        /// Same pattern for the top background band, pushing to the tool without an initialization
        /// check.
        /// </summary>
        private RallazoHorizontalArea<double> ExtractionArea_Top
        {
            get { return m_params.BackgndTop; }
            set
            {
                if (m_params.BackgndTop != value)
                {
                    m_params.BackgndTop = value;
                    m_params.IsBin1Reference = true;
                    uc_skyAreaTop.Area = value;
                    m_toolArea_Top.SetSelectionArea_AxisWork(m_params.BackgndTop, false);
                }
            }
        }
        /// <summary>
        /// Same pattern for the bottom background band.
        /// </summary>
        private RallazoHorizontalArea<double> ExtractionArea_Bottom
        {
            get { return m_params.BackgndBottom; }
            set
            {
                if (m_params.BackgndBottom != value)
                {
                    m_params.BackgndBottom = value;
                    m_params.IsBin1Reference = true;
                    uc_skyAreaBottom.Area = m_params.BackgndBottom;
                    m_toolArea_Bottom.SetSelectionArea_AxisWork(m_params.BackgndBottom, false);
                }
            }
        }

        
        /// <summary>
        /// Each field holds an unregistered transparent tool until Link assigns a coloured tool
        /// registered on the display; code running before Link acts on these unregistered ones.
        /// </summary>
        private RallazoUCImage_HorizontalArea m_toolArea_Spectrum         = new RallazoUCImage_HorizontalArea(Brushes.Transparent, 1, false);
        private RallazoUCImage_HorizontalArea m_toolArea_Top      = new RallazoUCImage_HorizontalArea(Brushes.Transparent, 1, false);
        private RallazoUCImage_HorizontalArea m_toolArea_Bottom   = new RallazoUCImage_HorizontalArea(Brushes.Transparent, 1, false);

        /// <summary>
        /// Handlers are kept in fields so the same delegate instance is passed to += and -= in
        /// Link/Unlink and OnActivated/OnDesactivated.
        /// </summary>
        private RallazoImageEventHandler m_eventHandlerImage;
        private EventHandler         m_eventHandlerSelectedAreaChanged;
        /// <summary>
        /// The display's FREE_AREA tool, fetched in OnActivated when the display has one;
        /// OnWorkingAreaChanged reads its reversed selection.
        /// </summary>
        private RallazoUCImage_Area      m_toolArea;

        /// <summary>
        /// Both show the tool name; their checked state is kept equal to the panel's visibility in
        /// OnActivated and OnDesactivated.
        /// </summary>
        private MenuItem m_menuItem;
        private System.Windows.Controls.Primitives.ToggleButton m_menuButton;

        /// <summary>
        /// Menu controls and handler delegates are created before InitializeComponent. Before Link,
        /// Display is null, so UpdateBinningLabel sees Binning_Y 1 and hides the binning label.
        /// </summary>
        public UserControlWT_ExtractionAreas()
        {
            m_menuItem = new MenuItem { Header = GetToolName(), IsCheckable = true };
            m_menuButton = new System.Windows.Controls.Primitives.ToggleButton { Content = GetToolName() };
            m_eventHandlerImage = OnImageChanged;
            m_eventHandlerSelectedAreaChanged = OnWorkingAreaChanged;

            InitializeComponent();
            Visibility = Visibility.Collapsed;
            UpdateBinningLabel();
            LoadStrings();

            // color the controls
            uc_spectrum.SetColor(true);
            uc_skyAreaTop.SetColor(true);
            uc_skyAreaBottom.SetColor(true);
        }

        /// <summary>
        /// Fills labels, button captions, mouse hints and tooltips from the localized string
        /// resources.
        /// </summary>
        private void LoadStrings()
        {
            label_bottom.Content                      = RallazoStrings.Bottom;
            label_top.Content                         = RallazoStrings.Top;
            label_spectrum.Content                    = RallazoStrings.Spectrum;
            label_title.Content                       = RallazoStrings.WorkingAreas;
            label_display.Content                     = RallazoStrings.ShowUI;
            button_validate.Content                   = RallazoStrings.Validate;
            textblock_top_area_mouse.Text             = RallazoStrings.UcExtractionArea_Mouse;
            textblock_bottom_area_mouse.Text          = RallazoStrings.UcExtractionArea_Mouse;
            textblock_spectrum_area_mouse.Text        = RallazoStrings.UcExtractionArea_Mouse;
            textblock_spectrum_area_mouse.ToolTip     = RallazoStrings.UcExtractionArea_Spectrum_Mouse_tooltip;
            textblock_top_area_mouse.ToolTip          = RallazoStrings.UcExtractionArea_background_Mouse_tooltip;
            textblock_bottom_area_mouse.ToolTip       = RallazoStrings.UcExtractionArea_background_Mouse_tooltip;
        }

        #region IRallazoWorkingTools implementation
        public bool UseToggleButton()
        {
            return true;
        }
        public string GetToolName()           { return ToolName; }
        /// <summary>
        /// Shared by the constructor for both the menu item header and the toggle button caption.
        /// </summary>
        public static string ToolName         { get { return RallazoStrings.UCWT_ALPY_ToolName; } }

        /// <summary>
        /// Accepts only a ProcessStepParams_Extraction; any other object or null leaves the panel
        /// unchanged. The stored bin-1 areas are converted to display coordinates for the numeric
        /// editors, and the background editors are filled only when the params have a background.
        /// </summary>
        public void SetDataContext(object data)
        {
            ProcessStepParams_Extraction src = data as ProcessStepParams_Extraction;
            if (src == null)
                return;
            m_bIsInitializing = true;
            m_params = src;

            uc_spectrum.Area = m_params.SpectrumArea.FromBase1(Binning_Y, OriginOffset_Y);

            if (m_params.HasBackground)
            {
                uc_skyAreaTop.Area = m_params.BackgndTop.FromBase1(Binning_Y, OriginOffset_Y);
                uc_skyAreaBottom.Area = m_params.BackgndBottom.FromBase1(Binning_Y, OriginOffset_Y);
            }

            // Control state is touched only after XAML initialization: tool visibility follows the
            // display checkbox and HasBackground, and the background rows are sized to content or
            // collapsed to zero height.
            if (IsInitialized)
            {
                button_validate.Background = Brushes.Transparent;

                if (!(checkbox_display.IsChecked.Value))
                {
                    m_toolArea_Top.Hide();
                    m_toolArea_Bottom.Hide();
                    m_toolArea_Spectrum.Hide();
                }
                else
                {
                    m_toolArea_Spectrum.Show();
                    if (src.HasBackground)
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

                if (m_params.HasBackground)
                    rowBkgrdTop.Height = rowBkgrdBot.Height = GridLength.Auto;
                else
                    rowBkgrdTop.Height = rowBkgrdBot.Height = new GridLength(0);

                // Each set handler copies its numeric area into the image tool and back into the
                // params through OnAreaChanged_*(false); because m_bIsInitializing is still true,
                // their WarnValidateButton calls return without validating, though a changed area
                // can still turn the validate button coral.
                button_setTop_Click(null, null);
                button_setSpectrum_Click(null, null);
                button_setBottom_Click(null, null);
            }
            m_bIsInitializing = false;
        }
        

        #endregion IRallazoWorkingTools implementation
        


    
        #region links
        /// <summary>
        /// Must be called before any member that uses Display. The spectrum tool is blue and the
        /// two background tools goldenrod; each is registered under the tool name that SelectTool,
        /// GetSelectedTool and UnregisterTool use, and subscribed to its OnAreaChanged_* handler.
        /// </summary>
        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        { 
            WorkingArea = p_WorkingArea;
            Display     = p_inDisplay;

            p_inDisplay.RegisterWorkingTool(this, true);
            Display.ImageChanged += m_eventHandlerImage;
            
            // register the image tools
            m_toolArea_Spectrum = new RallazoUCImage_HorizontalArea( Brushes.Blue, 1, true){ IsAreaSelected = true};
            Display.RegisterImageTool(m_toolArea_Spectrum, RallazoUCImage_ToolNames.RECTANGLE_AREA_SPECTRUM);
            m_toolArea_Spectrum.OnValuesChanged += OnAreaChanged_Spectrum;


            m_toolArea_Top = new RallazoUCImage_HorizontalArea(Brushes.Goldenrod, 1, false){ IsAreaSelected = true };
            Display.RegisterImageTool(m_toolArea_Top, RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_TOP);
            m_toolArea_Top.OnValuesChanged += OnAreaChanged_Top;

            m_toolArea_Bottom = new RallazoUCImage_HorizontalArea(Brushes.Goldenrod, 1, false){ IsAreaSelected = true };
            Display.RegisterImageTool(m_toolArea_Bottom, RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_BOTTOM);
            m_toolArea_Bottom.OnValuesChanged += OnAreaChanged_Bottom;
        }
        /// <summary>
        /// Reverses Link's registrations: the working tool, the ImageChanged subscription and the
        /// three band tools by name.
        /// </summary>
        public void Unlink(UserControl_DisplayImage p_inDisplay)
        { 
           p_inDisplay.UnregisterTool(this);
            Display.ImageChanged -= m_eventHandlerImage;
            Display.UnregisterTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_SPECTRUM);
            Display.UnregisterTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_TOP);
            Display.UnregisterTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_BOTTOM);
        }

        /// <summary>
        /// Subscribed in OnActivated both to the FREE_AREA tool and to the three band tools, so any
        /// band change also refreshes WorkingArea.
        /// </summary>
        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
            WorkingArea = m_toolArea.GetReversedSelectionArea();
        }

        /// <summary>
        /// GetTool returns the FREE_AREA tool through its out parameter; its area and change events
        /// are used only when it exists. The panel is then shown and the menu item and button
        /// checked to match.
        /// </summary>
        public void OnActivated(object sender, RoutedEventArgs args)
        {
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out m_toolArea) == true)
            {
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }

            // register events on our areas
            m_toolArea_Spectrum.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            m_toolArea_Top.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            m_toolArea_Bottom.OnValuesChanged += m_eventHandlerSelectedAreaChanged;

            Visibility = Visibility.Visible;
            m_menuButton.IsChecked = Visibility == Visibility.Visible;
            m_menuItem.IsChecked = m_menuButton.IsChecked.Value;
        }

        /// <summary>
        /// Hides the panel, removes the band-tool subscriptions added in OnActivated and unchecks
        /// the menu item and button.
        /// </summary>
        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            Visibility = Visibility.Collapsed;

            // unregister events on our areas
            m_toolArea_Spectrum.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
            m_toolArea_Top.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
            m_toolArea_Bottom.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;

            m_menuButton.IsChecked = Visibility == Visibility.Visible;
            m_menuItem.IsChecked = m_menuButton.IsChecked.Value;
        }

        /// <summary>
        /// Shows the binning factor only when it differs from 1; for example an image binned 2 with
        /// bin-1 params shows "2", while unbinned images or a cleared flag collapse the label, its
        /// value and the separator.
        /// </summary>
        private void UpdateBinningLabel()
        {
            label_binning_value.Content = Binning_Y;
            separator_binning.Visibility =
                label_binning.Visibility =
                label_binning_value.Visibility = (Binning_Y == 1) ?
                Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// On every new image the tools are sized to it and the stored bin-1 areas are converted
        /// with that image's binning and offset, so the params stay in bin-1 coordinates while
        /// tools and editors follow the image.
        /// </summary>
        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
            Size size = new Size(args.Image.Width, args.Image.Height);

            UpdateBinningLabel();

            m_toolArea_Spectrum.Init(size);
            m_toolArea_Top.Init(size);
            m_toolArea_Bottom.Init(size);

            // before anything, check if the extraction area in paramters is relative to display image
            RallazoHorizontalArea<double> area_spectrum = m_params.SpectrumArea.FromBase1(Binning_Y, OriginOffset_Y);
            RallazoHorizontalArea<double> area_top = m_params.BackgndTop.FromBase1(Binning_Y, OriginOffset_Y);
            RallazoHorizontalArea<double> area_bottom = m_params.BackgndBottom.FromBase1(Binning_Y, OriginOffset_Y);

            m_toolArea_Spectrum.SetSelectionArea_AxisWork(area_spectrum, false);
            m_toolArea_Top.SetSelectionArea_AxisWork(area_top, false);
            m_toolArea_Bottom.SetSelectionArea_AxisWork(area_bottom, false);

            uc_spectrum.Area = area_spectrum;
            uc_skyAreaTop.Area = area_top;
            uc_skyAreaBottom.Area = area_bottom;
        }
        #endregion links






        /// <summary>
        /// True only while SetDataContext is pushing params into the controls.
        /// </summary>
        private bool m_bIsInitializing = false;
        /// <summary>
        /// Outside initialization this flags the validate button and then validates at once, and
        /// validation resets the colour, so each applied band is saved immediately.
        /// </summary>
        private void WarnValidateButton()
        {
            if (m_bIsInitializing)
                return;
            button_validate.Background = Brushes.LightCoral;
            button_validate_Click(this, null);
            
        }
        /// <summary>
        /// The params container is picked from the session's process type; any other type leaves it
        /// null, skipping the save but still raising DataUpdated.
        /// </summary>
        private void button_validate_Click(object sender, RoutedEventArgs e)
        {
            ProcessParams procParams = null;
            switch (RallazoRunningContext.Instance.Session.ProcessId.Type)
            {
                case ERallazoProcessType.Alpy600:
                    procParams = RallazoRunningContext.Instance.PARAMS_ALPY;
                    break;
                case ERallazoProcessType.Lisa:
                    procParams = RallazoRunningContext.Instance.PARAMS_LISA;
                    break;
                case ERallazoProcessType.Uvex:
                    procParams = RallazoRunningContext.Instance.GetUvexParameters(null);
                    break;
            }
            if(procParams != null)
            {
                // Stores m_params under the extraction step and saves it as the default for that
                // process.
                procParams.StepParamsMgr[ERallazoProcessStep.extraction] = m_params;
                procParams.SaveDefault();
            }
            
            NotifyDataUpdated(this, new EventArgs());

            this.button_validate.Background = Brushes.Transparent;
        }

        /// <summary>
        /// Shows all three band tools, including the background bands.
        /// </summary>
        private void checkbox_display_Checked(object sender, RoutedEventArgs e)
        {
            {
                m_toolArea_Bottom.Show();
                m_toolArea_Spectrum.Show();
                m_toolArea_Top.Show();
            }
        }

        /// <summary>
        /// Hides all three band tools; the stored areas are unchanged.
        /// </summary>
        private void checkbox_display_Unchecked(object sender, RoutedEventArgs e)
        {
            m_toolArea_Bottom.Hide();
            m_toolArea_Spectrum.Hide();
            m_toolArea_Top.Hide();
        }

        /// <summary>
        /// Raises DataUpdated only when it has subscribers.
        /// </summary>
        private void NotifyDataUpdated(object sender, EventArgs e)
        {
            if (DataUpdated != null)
                DataUpdated(sender, e);
        }

        /// <summary>
        /// Compares the editor's value, converted to bin-1, with the stored area and highlights the
        /// set button when they differ, marking an edit not yet applied; the params are not changed
        /// here and the set button clears the highlight.
        /// </summary>
        private void OnSubAreaChanged_spectrum(object sender, HorizontalAreaChangedEventArgs<double> e)
        {
            if (m_bIsInitializing)
                return;
            var area = uc_spectrum.Area.ToBase1(Binning_Y, OriginOffset_Y);
            if( m_params.SpectrumArea != area )
            {
                this.button_setSpectrum.Background = Brushes.LightCoral;
            }
        }

        /// <summary>
        /// Same pending-edit check for the top background editor.
        /// </summary>
        private void OnSubAreaChanged_top(object sender, HorizontalAreaChangedEventArgs<double> e)
        {
            if (m_bIsInitializing)
                return;
            var area = uc_skyAreaTop.Area.ToBase1(Binning_Y, OriginOffset_Y);
            if (m_params.BackgndTop != area)
            {
                this.button_setTop.Background = Brushes.LightCoral;
            }
        }

        /// <summary>
        /// Same pending-edit check for the bottom background editor.
        /// </summary>
        private void OnSubAreaChanged_bottom(object sender, HorizontalAreaChangedEventArgs<double> e)
        {
            if (m_bIsInitializing)
                return;
            var area = uc_skyAreaBottom.Area.ToBase1(Binning_Y, OriginOffset_Y);
            if (m_params.BackgndBottom != area)
            {
                this.button_setBottom.Background = Brushes.LightCoral;
            }
        }

        /// <summary>
        /// The tool event passes true so a change is applied only when the spectrum tool is the
        /// display's selected tool; the set button passes false.
        /// </summary>
        public void OnAreaChanged_Spectrum(object sender, EventArgs e) { OnAreaChanged_Spectrum(true); }
        /// <summary>
        /// Reads the drawn area in display coordinates and converts it to bin-1 before comparing.
        /// On a change it updates params and editor, releases the edit toggle, flags validation and
        /// calls button_setSpectrum_Click, which pushes the editor value into the tool and
        /// re-enters here; the nesting ends once the re-read area converts to the stored value. The
        /// tool is deselected in every case.
        /// </summary>
        private void OnAreaChanged_Spectrum(bool check_current_tool)
        {
            if (check_current_tool && (Display.GetSelectedTool() != RallazoUCImage_ToolNames.RECTANGLE_AREA_SPECTRUM))
                return;

            var newArea = m_toolArea_Spectrum.GetSelectionArea_AxisWorkDbl();
            var newArea_bin1 = newArea.ToBase1(Binning_Y, OriginOffset_Y);
            if (m_params.SpectrumArea != newArea_bin1)
            {
                m_params.SpectrumArea = newArea_bin1;
                m_params.IsBin1Reference = true;
                uc_spectrum.Area = newArea;

                this.button_editSpectrum.IsChecked = false;
                this.button_validate.Background = Brushes.LightCoral;
                button_setSpectrum_Click(this, null);
            }
            Display.DeSelectTool();
        }
        /// <summary>
        /// The tool event passes true; button_setTop_Click passes false to skip the selected-tool
        /// check.
        /// </summary>
        public void OnAreaChanged_Top(object sender, EventArgs e) { OnAreaChanged_Top(true); }
        /// <summary>
        /// Same flow as the spectrum band for the top background, ending with deselection of the
        /// tool.
        /// </summary>
        private void OnAreaChanged_Top(bool check_current_tool)
        {
            if (check_current_tool && (Display.GetSelectedTool() != RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_TOP))
                return;
            
            var newArea = m_toolArea_Top.GetSelectionArea_AxisWorkDbl();
            var newArea_bin1 = newArea.ToBase1(Binning_Y, OriginOffset_Y);
            if (m_params.BackgndTop != newArea_bin1)
            {
                m_params.BackgndTop = newArea_bin1;
                m_params.IsBin1Reference = true;
                uc_skyAreaTop.Area = newArea;

                this.button_editTop.IsChecked = false;
                this.button_validate.Background = Brushes.LightCoral;
                button_setTop_Click(this, null);
            }
            Display.DeSelectTool();
        }
        /// <summary>
        /// The tool event passes true; button_setBottom_Click passes false.
        /// </summary>
        public void OnAreaChanged_Bottom(object sender, EventArgs e) { OnAreaChanged_Bottom(true); }
        /// <summary>
        /// Same flow as the spectrum band for the bottom background.
        /// </summary>
        private void OnAreaChanged_Bottom(bool check_current_tool)
        {
            if (check_current_tool && (Display.GetSelectedTool() != RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_BOTTOM))
                return;

            var newArea = m_toolArea_Bottom.GetSelectionArea_AxisWorkDbl();
            var newArea_bin1 = newArea.ToBase1(Binning_Y, OriginOffset_Y);
            if (m_params.BackgndBottom != newArea_bin1)
            {
                m_params.BackgndBottom = newArea_bin1;
                m_params.IsBin1Reference = true;
                uc_skyAreaBottom.Area = newArea;

                this.button_editBottom.IsChecked = false;
                this.button_validate.Background = Brushes.LightCoral;
                button_setBottom_Click(this, null);
            }
            Display.DeSelectTool();
        }

        /// <summary>
        /// Selecting this tool is what lets OnAreaChanged_Spectrum pass its selected-tool check
        /// when the drawn rectangle changes.
        /// </summary>
        private void button_editSpectrum_Click(object sender, RoutedEventArgs e)
        {
            // --> select tool just registred in link action (see Link())
            Display.SelectTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_SPECTRUM);

            // --> use rectangle tool to defined the area
            Display.Tool = ESRLIMAGETOOLS.Area;
        }

        /// <summary>
        /// Selecting this tool lets OnAreaChanged_Top apply the drawn rectangle.
        /// </summary>
        private void button_editTop_Click(object sender, RoutedEventArgs e)
        {
            // --> select tool just registred in link action (see Link())
            Display.SelectTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_TOP);

            // --> use rectangle tool to defined the area
            Display.Tool = ESRLIMAGETOOLS.Area;
        }

        /// <summary>
        /// Selecting this tool lets OnAreaChanged_Bottom apply the drawn rectangle.
        /// </summary>
        private void button_editBottom_Click(object sender, RoutedEventArgs e)
        {
            // --> select tool just registred in link action (see Link())
            Display.SelectTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_BOTTOM);

            // --> use rectangle tool to defined the area
            Display.Tool = ESRLIMAGETOOLS.Area;
        }

        /// <summary>
        /// Returns the instance created in the constructor, whose checked state tracks activation.
        /// </summary>
        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }

        /// <summary>
        /// Returns the toggle button created in the constructor.
        /// </summary>
        public System.Windows.Controls.Primitives.ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }

        /// <summary>
        /// Applies the top editor's value: copies it into the image tool, stores it via
        /// OnAreaChanged_Top(false), clears the pending highlight, then validates unless
        /// initializing.
        /// </summary>
        private void button_setTop_Click(object sender, RoutedEventArgs e)
        {
            m_toolArea_Top.SetSelectionArea_AxisWork(uc_skyAreaTop.Area, false);
            OnAreaChanged_Top(false);
            button_setTop.Background = Brushes.Transparent;
            WarnValidateButton();
        }

        /// <summary>
        /// Applies the spectrum editor's value the same way as button_setTop_Click.
        /// </summary>
        private void button_setSpectrum_Click(object sender, RoutedEventArgs e)
        {
            m_toolArea_Spectrum.SetSelectionArea_AxisWork(uc_spectrum.Area, false);
            OnAreaChanged_Spectrum(false);
            button_setSpectrum.Background = Brushes.Transparent;
            WarnValidateButton();
        }

        /// <summary>
        /// Applies the bottom editor's value the same way as button_setTop_Click.
        /// </summary>
        private void button_setBottom_Click(object sender, RoutedEventArgs e)
        {
            m_toolArea_Bottom.SetSelectionArea_AxisWork(uc_skyAreaBottom.Area, false);
            OnAreaChanged_Bottom(false);
            button_setBottom.Background = Brushes.Transparent;
            WarnValidateButton();
        }

        /// <summary>
        /// Validating a value in the top editor behaves as pressing its set button, so it is
        /// applied and saved.
        /// </summary>
        private void uc_skyAreaTop_ValueValidated(object sender, EventArgs e)
        {
            button_setTop_Click(sender, null);
        }
        /// <summary>
        /// Validating the spectrum editor applies and saves the spectrum band.
        /// </summary>
        private void uc_spectrum_ValueValidated(object sender, EventArgs e)
        {
            button_setSpectrum_Click(sender, null);
        }

        /// <summary>
        /// Validating the bottom editor applies and saves the bottom band.
        /// </summary>
        private void uc_skyAreaBottom_ValueValidated(object sender, EventArgs e)
        {
            button_setBottom_Click(sender, null);
        }
    }
}
