/*
 * Drives a WPF panel for the spectrum extraction parameters of ProcessParams_Alpy, which are one
 * spectrum band and optional top and bottom background bands. Each band is kept in three places:
 * the parameter object, an editable text control (uc_*), and a horizontal-area overlay on the
 * linked image display. Link creates and registers the overlays, OnImageChanged sizes them and
 * redraws the stored bands, and the OnAreaChanged_* handlers copy overlay edits back into the
 * parameters. The Set buttons push text edits into the overlays. Changes not yet applied are shown
 * in light coral until Validate publishes the parameters to the running context and raises
 * DataUpdated. m_bIsInitializing suppresses those warnings while SetDataContext loads values.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Img.WorkingTools;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Session;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MilaVio.Img.WorkingTools
{
    public partial class UserControlWT_Alpy : UserControl, IRallazoWorkingTools
    {
        #region Variables
        /// <summary>
        /// Both handler delegates are built once, so the same instance is added and later removed;
        /// a newly built delegate could not be unsubscribed.
        /// </summary>
        private RallazoImageEventHandler m_eventHandlerImage;
        private EventHandler<EventArgs> m_eventHandlerSelectedAreaChanged;

        /// <summary>
        /// The display's FREE_AREA tool, set only in OnActivated when the display has one.
        /// OnWorkingAreaChanged reads it, so that handler needs OnActivated to have found the tool.
        /// </summary>
        private RallazoUCImage_Area m_toolArea;
        private RallazoAreaInt WorkingArea { get; set; } //Working Area : Tools display
        private UserControl_DisplayImage Display { get; set; }

        /// <summary>
        /// SetDataContext replaces this with the caller's object, so later edits change that same
        /// object.
        /// </summary>
        private ProcessParams_Alpy m_params = new ProcessParams_Alpy();
        /// <summary>
        /// The setter acts only when the value changes, and then updates the parameters, the text
        /// control and the overlay together. Unlike the top and bottom setters, it skips the
        /// overlay until the overlay is initialized.
        /// </summary>
        public RallazoHorizontalArea<double> ExtractionArea_Spectrum {
            get { return m_params.Extraction.SpectrumArea; }
            set
            {
                if (m_params.Extraction.SpectrumArea != value)
                {
                    m_params.Extraction.SpectrumArea = value;
                    uc_spectrum.Area = value;
                    if (m_toolArea_Spectrum.IsInitialized())
                        m_toolArea_Spectrum.SetSelectionArea_AxisWork(m_params.Extraction.SpectrumArea, false);
                }
            }
        }
        public RallazoHorizontalArea<int> ExtractionArea_Top {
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
        public RallazoHorizontalArea<int> ExtractionArea_Bottom {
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
        /// These overlays are transparent and unregistered so the fields are never null before
        /// Link, which replaces all three with coloured ones registered on the display.
        /// </summary>
        private RallazoUCImage_HorizontalArea m_toolArea_Spectrum = new RallazoUCImage_HorizontalArea(Brushes.Transparent, 1, false);
        private RallazoUCImage_HorizontalArea m_toolArea_Top = new RallazoUCImage_HorizontalArea(Brushes.Transparent, 1, false);
        private RallazoUCImage_HorizontalArea m_toolArea_Bottom = new RallazoUCImage_HorizontalArea(Brushes.Transparent, 1, false);

        private MenuItem m_menuItem;
        private ToggleButton m_menuButton;

        public event EventHandler DataUpdated;

        /// <summary>
        /// True only during SetDataContext, so that loading values does not mark the Set or
        /// Validate buttons as holding unapplied edits.
        /// </summary>
        private bool m_bIsInitializing = false;
        #endregion


        /// <summary>
        /// The menu item and toggle button are built before InitializeComponent because they depend
        /// only on the tool name. The panel starts hidden until OnActivated shows it.
        /// </summary>
        public UserControlWT_Alpy()
        {
            m_menuItem = new System.Windows.Controls.MenuItem()
            {
                Header = GetToolName(),
                IsCheckable = true
            };
            m_menuButton = new ToggleButton()
            {
                Content = GetToolName()
            };
            m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            m_eventHandlerSelectedAreaChanged = new EventHandler<EventArgs>(OnWorkingAreaChanged);
            InitializeComponent();
            Visibility = Visibility.Hidden;
            LoadStrings();
            uc_spectrum.SetColor(true);
            uc_skyAreaTop.SetColor(true);
            uc_skyAreaBottom.SetColor(true);
        }

        private void LoadStrings()
        {
            label_title.Content = RallazoStrings.UCWT_SpectrometryTitle;
            label_bottom.Content = RallazoStrings.Bottom;
            label_top.Content = RallazoStrings.Top;
            label_spectrum.Content = RallazoStrings.Spectrum;
            label_areas.Content = RallazoStrings.Areas;
            label_display.Content = RallazoStrings.ShowUI;
            button_validate.Content = RallazoStrings.Validate;
            label_mouse_edition_top.Content = RallazoStrings.UcExtractionArea_Mouse;
            label_edition_top.Content = RallazoStrings.UcExtractionArea_Edit;
            label_mouse_edition_spectrum.Content = RallazoStrings.UcExtractionArea_Mouse;
            label_edition_spectrum.Content = RallazoStrings.UcExtractionArea_Edit;
            label_mouse_edition_bottom.Content = RallazoStrings.UcExtractionArea_Mouse;
            label_edition_bottom.Content = RallazoStrings.UcExtractionArea_Edit;
        }

        public bool UseToggleButton()
        {
            return true;
        }


        #region IRallazoWorkingTools
        public string GetToolName()
        {
            return ToolName;
        }

        public static string ToolName
        {
            get { return RallazoStrings.UCWT_ALPY_ToolName; }
        }

        /// <summary>
        /// Data that is not a ProcessParams_Alpy is ignored and the current parameters stay.
        /// Background bands are copied to the text controls only when HasBackground is set. Overlay
        /// visibility and grid row heights are adjusted only once the control is initialized.
        /// </summary>
        public void SetDataContext(Object data)
        {
            ProcessParams_Alpy alpy = data as ProcessParams_Alpy;
            if (alpy == null)
                return;
            m_bIsInitializing = true;
            m_params = alpy;
            //Spectrum area
            uc_spectrum.Area = m_params.Extraction.SpectrumArea;
            if (alpy.Extraction.HasBackground)
            {
                uc_skyAreaTop.Area = m_params.Extraction.BackgndTop;
                uc_skyAreaBottom.Area = m_params.Extraction.BackgndBottom;
            }

            if (IsInitialized)
            {
                button_validate.Background = Brushes.Transparent;
                if (checkbox_display.IsChecked == false)
                {
                    m_toolArea_Top.Hide();
                    m_toolArea_Bottom.Hide();
                    m_toolArea_Spectrum.Hide();
                }
                else
                {
                    m_toolArea_Spectrum.Show();
                    if (alpy.Extraction.HasBackground)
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

                if (alpy.Extraction.HasBackground == true)
                {
                    // With no background the two rows get zero height, so their controls are
                    // collapsed rather than removed.
                    rowBkgrdTop.Height = rowBkgrdBot.Height = GridLength.Auto;
                }
                else
                {
                    rowBkgrdBot.Height = rowBkgrdTop.Height = new GridLength(0);
                }
                // Replaying the Set handlers pushes the text values into the overlays and
                // clears the red marks on the row buttons; top and bottom only with a background.
                if (alpy.Extraction.HasBackground)
                    button_setTop_Click(null, null);
                button_setSpectrum_Click(null, null);
                if (alpy.Extraction.HasBackground)
                    button_setBottom_Click(null, null);
            }
            m_bIsInitializing = false;
        }

        /// <summary>
        /// Must run before activation or image events, since those use Display and the overlays
        /// created here. Each overlay is registered under its tool name, which the edit buttons use
        /// later to select it. Its OnValuesChanged is wired to the handler that copies edits into
        /// the parameters.
        /// </summary>
        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;
            p_inDisplay.RegisterWorkingTool(this, true);
            Display.ImageChanged += m_eventHandlerImage;

            m_toolArea_Spectrum = new RallazoUCImage_HorizontalArea(Brushes.Blue, 1, true) { IsAreaSelected = true };
            Display.RegisterImageTool(m_toolArea_Spectrum, RallazoUCImage_ToolNames.RECTANGLE_AREA_SPECTRUM);
            m_toolArea_Spectrum.OnValuesChanged += OnAreaChanged_Spectrum;

            m_toolArea_Top = new RallazoUCImage_HorizontalArea(Brushes.Goldenrod, 1, false) { IsAreaSelected = true };
            Display.RegisterImageTool(m_toolArea_Top, RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_TOP);
            m_toolArea_Top.OnValuesChanged += OnAreaChanged_Top;

            m_toolArea_Bottom = new RallazoUCImage_HorizontalArea(Brushes.Goldenrod, 1, false) { IsAreaSelected = true };
            Display.RegisterImageTool(m_toolArea_Bottom, RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_BOTTOM);
            m_toolArea_Bottom.OnValuesChanged += OnAreaChanged_Bottom;
        }

        /// <summary>
        /// The generic unregister uses the argument, but the event and overlay removal use the
        /// Display stored by Link, so both should refer to the same display.
        /// </summary>
        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            //Generic Unregister
            p_inDisplay.UnregisterTool(this);

            //Image event removal
            Display.ImageChanged -= m_eventHandlerImage;

            //Tools removal
            Display.UnregisterTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_SPECTRUM);
            Display.UnregisterTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_TOP);
            Display.UnregisterTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_BOTTOM);
        }

        /// <summary>
        /// Also wired to the three band overlays in OnActivated, yet it always recomputes from the
        /// free-area tool, not from whichever overlay raised the event.
        /// </summary>
        public void OnWorkingAreaChanged(Object sender, EventArgs args)
        {
            WorkingArea = m_toolArea.GetReversedSelectionArea();
        }

        /// <summary>
        /// Each call adds the working-area handler to the overlays once more, so every activation
        /// needs a matching OnDesactivated to avoid repeated calls. The menu item and toggle button
        /// are then checked to match the now-visible panel.
        /// </summary>
        public void OnActivated(Object sender, RoutedEventArgs args)
        {
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out m_toolArea))
            {
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }
            m_toolArea_Spectrum.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            m_toolArea_Top.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            m_toolArea_Bottom.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            this.Visibility = Visibility.Visible;
            m_menuButton.IsChecked = m_menuItem.IsChecked = this.Visibility == Visibility.Visible;
        }

        public void OnDesactivated(Object sender, RoutedEventArgs args)
        {
            this.Visibility = Visibility.Hidden;
            m_toolArea_Spectrum.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
            m_toolArea_Top.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
            m_toolArea_Bottom.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
            m_menuButton.IsChecked = m_menuItem.IsChecked = this.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Overlays are re-initialized to the new image size and then given the stored bands again,
        /// so the bands stay in place when the image changes. Example: a 1024x768 image sizes all
        /// three overlays to 1024x768 before redrawing.
        /// </summary>
        public void OnImageChanged(Object sender, RallazoImageEventArgs args)
        {
            Size image_size = new Size(args.Image.Width, args.Image.Height);
            m_toolArea_Spectrum.Init(image_size);
            m_toolArea_Top.Init(image_size);
            m_toolArea_Bottom.Init(image_size);

            m_toolArea_Spectrum.SetSelectionArea_AxisWork(m_params.Extraction.SpectrumArea, false);
            m_toolArea_Top.SetSelectionArea_AxisWork(m_params.Extraction.BackgndTop, false);
            m_toolArea_Bottom.SetSelectionArea_AxisWork(m_params.Extraction.BackgndBottom, false);
        }
        #endregion

        /// <summary>
        /// Light coral on Validate marks parameter changes not yet published to the running
        /// context.
        /// </summary>
        private void WarnValidateButton()
        {
            if(m_bIsInitializing)
                return;
            button_validate.Background = Brushes.LightCoral;
        }


        /// <summary>
        /// Button Validate : Apply catching options to context
        /// </summary>
        private void button_validate_Click(object sender, RoutedEventArgs e)
        {
            // The context receives this same object, not a copy. It is then told to reload, and
            // listeners are notified before the warning colour is cleared.
            RallazoRunningContext.Instance.PARAMS_ALPY = m_params;
            m_params.NotifyReload();
            NotifyDataUpdated(this, new EventArgs());

            button_validate.Background = Brushes.Transparent;
        }

        /// <summary>
        /// 显示窗口的所有checkbox勾选
        /// </summary>
        private void checkbox_display_Checked(Object sender, RoutedEventArgs e)
        {
            // All three overlays are shown here even when HasBackground is false, unlike
            // SetDataContext, which hides the background bands in that case.
            m_toolArea_Bottom.Show();
            m_toolArea_Spectrum.Show();
            m_toolArea_Top.Show();
        }

        /// <summary>
        ///显示窗口的所有checkbox取消勾选
        /// </summary>
        private void checkbox_display_Unchecked(Object sender, RoutedEventArgs e)
        {
            m_toolArea_Bottom.Hide();
            m_toolArea_Spectrum.Hide();
            m_toolArea_Top.Hide();
        }

        private void NotifyDataUpdated(Object sender, EventArgs e)
        {
            // The null check avoids a NullReferenceException when nothing has subscribed to
            // DataUpdated.
            if (DataUpdated != null)
                DataUpdated(sender, e);
        }

        /// <summary>
        /// Typing in a text control only marks its Set button. The parameters change when Set is
        /// clicked or the value is validated.
        /// </summary>
        private void OnSubAreaChanged_spectrum(Object sender, HorizontalAreaChangedEventArgs<double> e)
        {
            if(m_bIsInitializing)
                return;
            if(m_params.Extraction.SpectrumArea != uc_spectrum.Area)
                button_setSpectrum.Background = Brushes.LightCoral;
        }

        private void OnSubAreaChanged_top(Object sender, HorizontalAreaChangedEventArgs<int> e)
        {
            if(m_bIsInitializing)
                return;
            if(m_params.Extraction.BackgndTop != uc_skyAreaTop.Area)
                button_setTop.Background = Brushes.LightCoral;
        }

        private void OnSubAreaChanged_bottom(Object sender, HorizontalAreaChangedEventArgs<int> e)
        {
            if(m_bIsInitializing)
                return;
            if (m_params.Extraction.BackgndBottom != uc_skyAreaBottom.Area)
                button_setBottom.Background = Brushes.LightCoral;
        }

        public void OnAreaChanged_Spectrum(Object sender, EventArgs e)
        {
            // The spectrum band is read as doubles, while the background bands use integers.
            RallazoHorizontalArea<double> area = m_toolArea_Spectrum.GetSelectionArea_AxisWorkDbl();
            // Only a real change updates the parameters and text, releases the edit toggle and
            // warns Validate. The display tool is deselected either way, so each mouse edit ends
            // after one change.
            if (m_params.Extraction.SpectrumArea != area)
            {
                m_params.Extraction.SpectrumArea = area;
                uc_spectrum.Area = area;
                button_editSpectrum.IsChecked = false;
                WarnValidateButton();
            }
            Display.DeSelectTool();
        }

        public void OnAreaChanged_Top(Object sender, EventArgs e)
        {
            // The band is read back from the overlay, so the stored value is whatever the overlay
            // reports after its own handling of the selection.
            RallazoHorizontalArea<int> area = m_toolArea_Top.GetSelectionArea_AxisWork();
            if (m_params.Extraction.BackgndTop != area)
            {
                m_params.Extraction.BackgndTop = area;
                uc_skyAreaTop.Area = area;
                button_editTop.IsChecked = false;
                WarnValidateButton();
            }
            Display.DeSelectTool();
        }

        public void OnAreaChanged_Bottom(Object sender, EventArgs e)
        {
            RallazoHorizontalArea<int> area = m_toolArea_Bottom.GetSelectionArea_AxisWork();
            if (m_params.Extraction.BackgndBottom != area)
            {
                m_params.Extraction.BackgndBottom = area;
                uc_skyAreaBottom.Area = area;
                button_editBottom.IsChecked = false;
                WarnValidateButton();
            }
            Display.DeSelectTool();
        }

        #region AREA - CentralTool
        /// <summary>
        /// Selects the spectrum overlay by the name it was registered under in Link and switches
        /// the display to its area tool, so that mouse drags edit this band.
        /// </summary>
        private void button_editSpectrum_Click(Object sender, RoutedEventArgs e)
        {
            Display.SelectTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_SPECTRUM);
            Display.Tool = (RallazoImageTools)ESRLIMAGETOOLS.Area;
        }

        private void button_editTop_Click(Object sender, RoutedEventArgs e)
        {
            Display.SelectTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_TOP);
            Display.Tool = (RallazoImageTools)ESRLIMAGETOOLS.Area;
        }

        private void button_editBottom_Click(Object sender, RoutedEventArgs e)
        {
            Display.SelectTool(RallazoUCImage_ToolNames.RECTANGLE_AREA_BACKGROUND_BOTTOM);
            Display.Tool = (RallazoImageTools)ESRLIMAGETOOLS.Area;
        }
        #endregion

        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }
        public ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }

        private void button_setTop_Click(Object sender, RoutedEventArgs e)
        {
            // Pushes the text value into the overlay and then reads it back through
            // OnAreaChanged_Top, so the parameters and text take the overlay's version of the
            // band. SetDataContext also calls this with null arguments.
            m_toolArea_Top.SetSelectionArea_AxisWork(uc_skyAreaTop.Area, false);
            OnAreaChanged_Top(this, e);
            // Clears the unapplied-edit mark on this row; Validate still shows one unless
            // initialization is in progress.
            button_setTop.Background = Brushes.Transparent;
            WarnValidateButton();
        }

        private void button_setSpectrum_Click(Object sender, RoutedEventArgs e)
        {
            // The same round trip as the top band, through the spectrum overlay and the
            // double-valued read.
            m_toolArea_Spectrum.SetSelectionArea_AxisWork(uc_spectrum.Area, false);
            OnAreaChanged_Spectrum(this, e);
            button_setSpectrum.Background = Brushes.Transparent;
            WarnValidateButton();
        }

        private void button_setBottom_Click(Object sender, RoutedEventArgs e)
        {
            // The same round trip as the top band, through the bottom overlay.
            m_toolArea_Bottom.SetSelectionArea_AxisWork(uc_skyAreaBottom.Area, false);
            OnAreaChanged_Bottom(this, e);
            button_setBottom.Background = Brushes.Transparent;
            WarnValidateButton();
        }

        private void uc_skyAreaTop_ValueValidated(Object sender, EventArgs e)
        {
            // Validating a value in the text control is handled like clicking Set, with no routed
            // event arguments.
            button_setTop_Click(sender, null);
        }

        private void uc_spectrum_ValueValidated(Object sender, EventArgs e)
        {
            button_setSpectrum_Click(sender, null);
        }

        private void uc_skyAreaBottom_ValueValidated(Object sender, EventArgs e)
        {
            button_setBottom_Click(sender, null);
        }
    }
}
