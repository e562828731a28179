/*
 * Colors the displayed image along a spectrum between two positions given as percentages,
 * optionally mirrored, and refreshes the workshop view. Link stores the display and subscribes to
 * its ImageChanged event, and each new image is recolored while the activate toggle is on. Any
 * change to the bounds, the mirror box or the toggle itself calls Compute again. Compute turns
 * both percentages into fractions and passes them with the toggle state to the image's Colorize
 * method, then asks the workshop control to update the screen.
 */
using System.Windows;

namespace MilaVio.Img.WorkingTools
{
	/// <summary>
	/// Logique d'interaction pour UserControlWT_SpectrumColor.xaml
	/// </summary>
	public partial class UserControlWT_SpectrumColor : System.Windows.Controls.UserControl, IRallazoWorkingTools
	{
		#region INTERFACE IRallazoWorkingTools

        public bool RequestMouseMoveEvent { get { return false; } }

		public void OnMouseMove(Point pt, System.Windows.Input.MouseEventArgs e) { }


		#endregion

		#region PRIVATES

		/// <summary>
		/// Kept in step with the free-area selection while the tool is active.
		/// </summary>
		private MilaVio.Common.Units.RallazoAreaInt WorkingArea { get; set; }


		//Contrôle zoom optique pour afficher l'image
		private UserControl_DisplayImage Display { get; set; }
        /// <summary>
        /// Workshop control given to the constructor. Compute calls it after every recolor so the
        /// change becomes visible.
        /// </summary>
        private UserControl_WorkshopImage ImageWorkShop {get; set; }

		private RallazoImageEventHandler m_eventHandlerImage;
		private System.EventHandler m_eventHandlerSelectedAreaChanged;
		private MilaVio.Img.GraphicalInterface.RallazoUCImage_Area m_toolArea;

		private System.Windows.Controls.MenuItem m_menuItem;
		private System.Windows.Controls.Primitives.ToggleButton m_menuButton;

        #endregion // PRIVATES

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Reads the start bound as a whole percent from its text box. Before the control is
        /// initialized, 0 is returned without reading the box.
        /// </summary>
        public int StartingPercent
        {
            get
            {
                int percent = 0;
                if (IsInitialized)
                {
                    // Text that does not parse leaves percent at 0, since TryParse writes 0 on
                    // failure.
                    int.TryParse(textbox_startingColumn.Text, out percent);
                }
                return percent;
            }
            set
            {
                textbox_startingColumn.Text = value.ToString();
            }
        }


        public int EndingPercent
        {
            get
            {
                // This default of 100 applies only before initialization. Afterwards unparsable
                // text yields 0 through TryParse, as for the start bound.
                int percent = 100;
                if (IsInitialized)
                {
                    int.TryParse(textbox_endingColumn.Text, out percent);
                }
                return percent;
            }
            set
            {
                textbox_endingColumn.Text = value.ToString();
            }
        }
        #endregion // PUBLIC PROPERTIES

        #region PUBLIC METHODS

        public UserControlWT_SpectrumColor(UserControl_WorkshopImage p_ucImageWorkShop)
		{
			m_menuItem = new System.Windows.Controls.MenuItem() { Header = GetToolName(), IsCheckable = true };
			m_menuButton = new System.Windows.Controls.Primitives.ToggleButton() { Content = GetToolName() };
			m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
			m_eventHandlerSelectedAreaChanged = new System.EventHandler(OnWorkingAreaChanged);

            ImageWorkShop = p_ucImageWorkShop;
            

            this.InitializeComponent();


            this.LoadStrings();

            // Hidden until OnActivated.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void LoadStrings()
        {
            button_title.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTColor_Title;
            label_startingWaveLength.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTColor_labelStart;
            label_endingWaveLength.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTColor_labelEnd;
            togglebutton_activate.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTColor_activate;
                        checkbox_mirror.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTColor_mirror;
        }

        public bool UseToggleButton()
        {
            return true;
        }

        public string GetToolName()
        {
            return MilaVio.Resources.Localization.RallazoStrings.UCWTColor_ToolName;
        }

        public void Link(MilaVio.Common.Units.RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
		{
			WorkingArea = p_WorkingArea;

			Display = p_inDisplay;
			// The subscription starts at link time, independent of activation, so OnImageChanged
			// checks the toggle itself.
			Display.ImageChanged += m_eventHandlerImage;

			p_inDisplay.RegisterWorkingTool(this, true);// true = autoRepositionne
		}

		public void Unlink(UserControl_DisplayImage p_inDisplay)
		{
			p_inDisplay.UnregisterTool(this);
			// Removes the handler added in Link. Display must already have been set by Link.
			Display.ImageChanged -= m_eventHandlerImage;
		}


		public void OnActivated(object sender, RoutedEventArgs args)
		{
			// GetTool hands back the base tool type, so the result is cast to the area tool to
			// reach its selection and change event.
			if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out MilaVio.Img.GraphicalInterface.RallazoUCImage_Tool tool))
			{
				m_toolArea = (MilaVio.Img.GraphicalInterface.RallazoUCImage_Area)tool;
				WorkingArea = m_toolArea.GetReversedSelectionArea();
				m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
			}		

			this.Visibility = Visibility.Visible;
			m_menuButton.IsChecked = m_menuItem.IsChecked = (this.Visibility == Visibility.Visible);
		}

		public void OnDesactivated(object sender, RoutedEventArgs args)
		{
			this.Visibility = Visibility.Collapsed;
			// Detaches the image handler. Link or the Checked handler must subscribe again before
			// new images are colored.
			Display.ImageChanged -= m_eventHandlerImage;
			if (m_toolArea != null)
				m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
			m_menuButton.IsChecked = m_menuItem.IsChecked = (this.Visibility == Visibility.Visible);
		}

        #endregion // PUBLIC METHODS

        #region CALLBACKS ET SES EVENEMENTS

        public void OnImageChanged(object sender, RallazoImageEventArgs args)
		{
            // Images are recolored only while the activate toggle is checked.
            if (togglebutton_activate.IsChecked.Value)
            {
                Compute();
            }
		}

		public void OnWorkingAreaChanged(object sender, System.EventArgs args)
		{
			WorkingArea = m_toolArea.GetReversedSelectionArea();
		}


        #endregion // CALLBACKS
        #region HANDLERS

        private void togglebutton_activate_Checked(object sender, RoutedEventArgs e) {
            // Turning the toggle on subscribes to new images and colors the current one at once.
            Display.ImageChanged += m_eventHandlerImage;
            Compute();
        }

        private void togglebutton_activate_Unchecked(object sender, RoutedEventArgs e) {
            Display.ImageChanged -= m_eventHandlerImage;
            // Turning the toggle off still calls Compute, which passes false to Colorize with the
            // current bounds.
            Compute();
        }

        private void button_startDecrement_Click(object sender, RoutedEventArgs e)
        {
            // The setter writes the new number to the text box. In WPF, changing Text raises
            // TextChanged, whose handler also calls Compute.
            StartingPercent -= 1;
            textbox_startingColumn.Text = StartingPercent.ToString();
            Compute();
        }

        private void button_startIncrement_Click(object sender, RoutedEventArgs e)
        {
            StartingPercent += 1;
            textbox_startingColumn.Text = StartingPercent.ToString();
            Compute();
        }

        private void button_stopDecrement_Click(object sender, RoutedEventArgs e)
        {
            EndingPercent -= 1;
            textbox_endingColumn.Text = EndingPercent.ToString();
            Compute();
        }

        private void button_stopIncrement_Click(object sender, RoutedEventArgs e)
        {
            EndingPercent += 1;
            textbox_endingColumn.Text = EndingPercent.ToString();
            Compute();
        }

        private void textbox_startingColumn_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Typing in either box recomputes at once. Unparsable text is read as 0 percent.
            Compute();
        }

        private void textbox_endingColumn_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Compute();
        }

        #endregion // HANDLERS

        #region HANDLERS ANNEXES



        private void Compute() {

            // Nothing is drawn before Link has set the display, for example when a bound changes
            // before linking.
            if (Display == null) {
                return;
            }
            // Percentages become fractions by dividing by 100.0, so a start of 25 and an end of 80
            // give 0.25 and 0.80. Values outside 0 to 100 are not clamped here.
            double startingPosition = StartingPercent / 100.0;
            double endingPosition = EndingPercent / 100.0;

            // Both branches pass the same bounds and mirror flag. Only the first argument, the
            // toggle state, differs.
            if (togglebutton_activate.IsChecked.Value) {
                Display.CurrentImage.Colorize(true, 
                                              startingPosition, 
                                              endingPosition, 
                                              checkbox_mirror.IsChecked.Value);
            } else {
                Display.CurrentImage.Colorize(false, 
                                               startingPosition, 
                                               endingPosition, 
                                               checkbox_mirror.IsChecked.Value);
            }

            // Redraws after coloring so the workshop shows the modified image.
            ImageWorkShop.UpdateScreen();
        }

        #endregion // HANDLERS ANNEXES

        private void button_title_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The title button folds or unfolds the tool's settings grid.
            if (grid_tool.Visibility == Visibility.Collapsed) {
                grid_tool.Visibility = Visibility.Visible;
            } else {
                grid_tool.Visibility = Visibility.Collapsed;
            }
        }

        private void checkbox_mirror_Click(object sender, RoutedEventArgs e) {
            // Mirroring takes effect at once.
            Compute();
        }

        #region INTERFACE IRallazoWorkingTools

        /// <summary>
        /// The host gets the menu item and toggle here. OnActivated and OnDesactivated keep their
        /// check state in step with the tool's visibility.
        /// </summary>
        public System.Windows.Controls.MenuItem GetMenuItem()
		{
			return m_menuItem;
		}

		public System.Windows.Controls.Primitives.ButtonBase GetMenuButton()
		{
			return m_menuButton;
		}

        #endregion
    }
}
