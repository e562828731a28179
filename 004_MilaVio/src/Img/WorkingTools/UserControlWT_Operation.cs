/*
 * A WPF working-tool panel that changes the pixels of the image currently shown by a linked
 * display in place, then asks the workshop passed to the constructor to redraw. Add, subtract,
 * multiply and divide use either a number typed in a text box or a second image file picked
 * through a file dialog, and two buttons mirror the image horizontally or vertically. Link must be
 * called before OnActivated or any button, because they all dereference Display. Activation shows
 * the panel, follows the free-area tool's selection if that tool exists and listens for image
 * changes; deactivation hides the panel and removes those handlers. The menu item and toggle
 * button are kept checked only while the panel is visible.
 */
namespace MilaVio.Img.WorkingTools
{
    using MilaVio.Common.Tools;
    using MilaVio.Common.Units;
    using MilaVio.Img.GraphicalInterface;
    using MilaVio.Resources.Localization;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for UserControlWT_Operation.xaml
    /// </summary>
    public partial class UserControlWT_Operation : UserControl, IRallazoWorkingTools
    {
        #region members

        /// <summary>
        /// Kept as a field so the same delegate instance added in OnActivated can be removed in
        /// OnDesactivated.
        /// </summary>
        RallazoImageEventHandler m_eventHandlerImage;
        EventHandler m_eventHandlerSelectedAreaChanged;
        /// <summary>
        /// Stays null until OnActivated finds a free-area tool; OnDesactivated checks it before
        /// unsubscribing.
        /// </summary>
        RallazoUCImage_Area m_toolArea;

        /// <summary>
        /// Created once in the constructor and returned by GetMenuItem and GetMenuButton, so each
        /// call hands out the same instances whose check state follows Visibility.
        /// </summary>
        MenuItem m_menuItem;
        ToggleButton m_menuButton;

        #endregion 

        #region interface IRallazoWorkingTools

        public bool RequestMouseMoveEvent { get { return false; } }

        public void OnMouseMove(Point pt, MouseEventArgs e)
        {
            // nothing to do
        }

        #endregion

        #region interface to other objects

        /// <summary>
        /// Working area defined in image coordonates
        /// </summary>
        private RallazoAreaInt WorkingArea { get; set; }

        /// <summary>
        /// Link to image display to have image during computation
        /// </summary>
        private UserControl_DisplayImage Display { get; set; }

        /// <summary>
        /// Link to weorkshop to update screen on image result
        /// </summary>
        private UserControl_WorkshopImage ImageWorkShop { get; set; }

        #endregion

        #region Ctor

        public UserControlWT_Operation(UserControl_WorkshopImage p_ucImageWorkShop)
        {
            // Both controls get GetToolName as their label, which reads only a localized string,
            // so calling it before InitializeComponent works.
            m_menuItem = new MenuItem { Header = GetToolName(), IsCheckable = true };
            m_menuButton = new ToggleButton { Content = GetToolName() };
            m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            m_eventHandlerSelectedAreaChanged = new EventHandler(OnWorkingAreaChanged);

            ImageWorkShop = p_ucImageWorkShop;

            InitializeComponent();
            LoadStrings();

            // The panel starts hidden and becomes visible only in OnActivated.
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Update UI with string for french or english version
        /// </summary>
        private void LoadStrings()
        {
        }

        #endregion Ctor

        /// <summary>
        /// the tool is showing background and should be integrate in workingtool window
        /// false if not, for example a menuitem to have the window only when wante.
        /// </summary>
        /// <returns></returns>
        public bool UseToggleButton()
        { return true; }

        /// <summary>
        /// return the name of the tool
        /// </summary>
        /// <returns></returns>
        public string GetToolName()
        { return RallazoStrings.UCWTOperations_ToolName; }


        /// <summary>
        /// Link tool with display image to rubber band area.
        /// </summary>
        /// <param name="p_WorkingArea"></param>
        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            // Only stores the references; activation and every operation later read Display, so
            // this must run first.
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;

            p_inDisplay.RegisterWorkingTool(this, true);
        }

        /// <summary>
        /// Unlink tool from system
        /// </summary>
        /// <param name="p_inDisplay"></param>
        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            p_inDisplay.UnregisterTool(this);
        }

        /// <summary>
        /// Action when tool is started
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnActivated(object sender, RoutedEventArgs args)
        {
            // search for area tool
            RallazoUCImage_Tool l_tool;

            // When no free-area tool is found, m_toolArea keeps its earlier value, which is null
            // if none was ever found, and no area handler is added.
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out l_tool))
            {
                m_toolArea = (RallazoUCImage_Area)l_tool;
                WorkingArea = m_toolArea.GetReversedSelectionArea(); // keep old area selection
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
                // don't create if not exists, because it's a pin that cancel the usage !
            }

            // Each activation adds one subscription and each deactivation removes one, so the two
            // calls must stay paired to avoid duplicate callbacks.
            Display.ImageChanged += m_eventHandlerImage;

            Visibility = Visibility.Visible;
            // The inner assignment sets the toggle button to true as a nullable bool, and .Value
            // copies the same result to the menu item, so both show checked.
            m_menuItem.IsChecked = (m_menuButton.IsChecked = Visibility == Visibility.Visible).Value;
        }

        /// <summary>
        /// Action when tool is shut down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            Visibility = Visibility.Collapsed;

            Display.ImageChanged -= m_eventHandlerImage;
            if (m_toolArea != null)
                m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;

            // Same pattern as activation, now with Visibility collapsed, so both controls end up
            // unchecked.
            m_menuItem.IsChecked = (m_menuButton.IsChecked = Visibility == Visibility.Visible).Value;
        }

        /// <summary>
        /// Action to image changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
        }

        /// <summary>
        /// Action to working area changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
            // m_toolArea is non-null here, because this handler is only subscribed after
            // m_toolArea has been assigned in OnActivated.
            WorkingArea = m_toolArea.GetReversedSelectionArea(); // keep old area selection
        }

        #region Operations

        private void textbox_substract_Drop(object sender, DragEventArgs e)
        {

        }

        private void button_LoadSubstract_Click(object sender, RoutedEventArgs e)
        {
            FileInfo l_file;

            // If the dialog returns false, for example when it is cancelled, the text box keeps
            // its previous content.
            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_ImagesFIT_BMP_PNG, false, "", out l_file))
                return;

            // The full path is stored as text; the matching operation button treats any text that
            // does not parse as a number as a file path.
            textbox_substract.Text = l_file.FullName;
        }

        private void button_LoadAdd_Click(object sender, RoutedEventArgs e)
        {
            FileInfo l_file;

            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_ImagesFIT_BMP_PNG, false, "", out l_file))
                return;

            textbox_add.Text = l_file.FullName;
        }

        private void button_LoadMultiply_Click(object sender, RoutedEventArgs e)
        {
            FileInfo l_file;

            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_ImagesFIT_BMP_PNG, false, "", out l_file))
                return;

            textbox_multiply.Text = l_file.FullName;
        }

        private void button_LoadDivide_Click(object sender, RoutedEventArgs e)
        {
            FileInfo l_file;

            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_ImagesFIT_BMP_PNG, false, "", out l_file))
                return;

            textbox_divide.Text = l_file.FullName;
        }

        private void button_substract_Click(object sender, RoutedEventArgs e)
        {
            double l_value;
            // Numeric case: the value is truncated to Int32 before use, so "2.7" subtracts 2 from
            // every element; the countdown loop visits indices Length-1 down to 0, and an empty
            // array does nothing.
            if (RallazoConvert.TryParse(textbox_substract.Text, out l_value))
            {
                int i = Display.CurrentImage.DATA.Length;
                while (i-- != 0)
                    Display.CurrentImage.DATA[i] -= (Int32)l_value;
            }
            else
            {
                // File case: a missing file, a failed load from the image library or a failed
                // Substract each return early, so the screen is not refreshed.
                FileInfo l_file = new FileInfo(textbox_substract.Text);

                if (!l_file.Exists)
                    return;

                RallazoImageAcq l_image;
                if (!RallazoImageLibrary.Instance.GetImage(l_file.FullName, out l_image))
                    return;

                if (!Display.CurrentImage.Substract(l_image))
                    return;
            }
            // Reached only after the numeric loop or a successful image operation.
            ImageWorkShop.UpdateScreen();
        }

        private void button_add_Click(object sender, RoutedEventArgs e)
        {
            double l_value;
            // Same flow as subtraction, adding the truncated value, so "-1.9" adds -1 to each
            // element.
            if (RallazoConvert.TryParse(textbox_add.Text, out l_value))
            {
                int i = Display.CurrentImage.DATA.Length;
                while (i-- != 0)
                    Display.CurrentImage.DATA[i] += (Int32)l_value;
            }
            else
            {
                FileInfo l_file = new FileInfo(textbox_add.Text);

                if (!l_file.Exists)
                    return;

                RallazoImageAcq l_image;
                if (!RallazoImageLibrary.Instance.GetImage(l_file.FullName, out l_image))
                    return;

                if (!Display.CurrentImage.Add(l_image))
                    return;
            }
            ImageWorkShop.UpdateScreen();
        }

        private void button_multiply_Click(object sender, RoutedEventArgs e)
        {
            double l_value;
            // Truncation also applies here: "0.5" becomes 0 and sets every element to 0, while "3"
            // triples each one.
            if (RallazoConvert.TryParse(textbox_multiply.Text, out l_value))
            {
                int i = Display.CurrentImage.DATA.Length;
                while (i-- != 0)
                    Display.CurrentImage.DATA[i] *= (Int32)l_value;
            }
            else
            {
                FileInfo l_file = new FileInfo(textbox_multiply.Text);

                if (!l_file.Exists)
                    return;

                RallazoImageAcq l_image;
                if (!RallazoImageLibrary.Instance.GetImage(l_file.FullName, out l_image))
                    return;

                if (!Display.CurrentImage.Mult(l_image))
                    return;
            }
            ImageWorkShop.UpdateScreen();
        }

        private void button_divide_Click(object sender, RoutedEventArgs e)
        {
            double l_value;
            if (RallazoConvert.TryParse(textbox_divide.Text, out l_value))
            {
                // Checks the truncated value, because "0.4" becomes 0 and Int32 division by zero
                // throws DivideByZeroException; integer division then truncates toward zero, so 7
                // / 2 gives 3 and -7 / 2 gives -3.
                if ((Int32)l_value == 0)
                    return;

                int i = Display.CurrentImage.DATA.Length;
                while (i-- != 0)
                    Display.CurrentImage.DATA[i] /= (Int32)l_value;
            }
            else
            {
                FileInfo l_file = new FileInfo(textbox_divide.Text);

                if (!l_file.Exists)
                    return;

                RallazoImageAcq l_image;
                if (!RallazoImageLibrary.Instance.GetImage(l_file.FullName, out l_image))
                    return;

                // A false result from Div leaves without redrawing, like the other image
                // operations.
                if (!Display.CurrentImage.Div(l_image))
                    return;
            }
            ImageWorkShop.UpdateScreen();
        }
        #endregion Operations

        /// <summary>
        /// Returns the single instance created in the constructor.
        /// </summary>
        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }

        public ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }

        /// <summary>
        /// Mirrors left to right into a new array, because writing into DATA directly would
        /// overwrite pixels not yet read; pixels are indexed row by row as x + y * Width.
        /// </summary>
        private void button_flipX_Click(object sender, RoutedEventArgs e)
        {
            RallazoImageAcq l_image = Display.CurrentImage;
            Int32[] new_data = new Int32[l_image.DATA.Length];

            for (int x = 0; x < l_image.Width; x++)
                for (int y = 0; y < l_image.Height; y++)
                {
                    int src_ind = x + y * l_image.Width;
                    // Only the column changes: with Width 4, column 0 goes to 3 and column 1 goes
                    // to 2, and the row stays the same.
                    int dst_ind = (l_image.Width - x - 1) + y * l_image.Width;
                    new_data[dst_ind] = l_image.DATA[src_ind];
                }

            // Replaces the array reference on the current image, so the displayed image now holds
            // the mirrored pixels.
            l_image.DATA = new_data;

            ImageWorkShop.UpdateScreen();
        }

        private void button_flipY_Click(object sender, RoutedEventArgs e)
        {
            RallazoImageAcq l_image = Display.CurrentImage;
            Int32[] new_data = new Int32[l_image.DATA.Length];

            for (int x = 0; x < l_image.Width; x++)
                for (int y = 0; y < l_image.Height; y++)
                {
                    int src_ind = x + y * l_image.Width;
                    // Only the row changes: with Height 3, row 0 goes to 2, row 2 goes to 0 and
                    // row 1 stays in place.
                    int dst_ind = x + l_image.Width * (l_image.Height - y - 1);
                    new_data[dst_ind] = l_image.DATA[src_ind];
                }

            l_image.DATA = new_data;

            ImageWorkShop.UpdateScreen();
        }
    }
}
