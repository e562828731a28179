/*
 * Shows an integer rectangle either as four read-only labels or as four editable text boxes, and
 * turns valid edits back into the area. Assigning Area or IsEditable refreshes the visible set of
 * controls through UpdateHID, which sets m_bLocalUpdate while it writes so the text box handler
 * ignores those writes. Only user edits raise AreaChanged; assigning Area from code does not.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;

namespace MilaVio.Img
{
    public partial class UserControl_Area : UserControl
    {
        #region members
        /// <summary>
        /// The Area setter replaces this with the caller's instance, and the text box handler edits
        /// it in place.
        /// </summary>
        private RallazoAreaInt m_Area = new RallazoAreaInt();
        private bool m_bIsEditable = false;
        /// <summary>
        /// True only while UpdateHID writes the boxes. Each of the four writes raises TextChanged,
        /// and without this flag the first write would parse a mix of new and old values back into
        /// the area and raise AreaChanged.
        /// </summary>
        private bool m_bLocalUpdate = false;
        public event AreaChangedEventHandler AreaChanged;
        #endregion // members

        #region accessors
        /// <summary>
        /// Gets or sets the area.
        /// </summary>
        /// <value>
        /// The area.
        /// Setting the area triggers the update of the display.
        /// </value>
        public RallazoAreaInt Area
        {
            get
            {
                return m_Area;
            }
            set
            {

                // An equal area is ignored, so the display is not rewritten. A different one
                // replaces the stored object with the caller's own instance, so later edits in the
                // boxes also change that instance.
                if (m_Area.DifferFrom(value))
                {
                    m_Area = value;
                    UpdateHID();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this display area is editable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is editable]; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditable
        {
            get
            {
                return m_bIsEditable;
            }
            set
            {
                m_bIsEditable = value;
                
                // Hidden rather than Collapsed keeps each control's layout slot, and labels and
                // boxes always end up in opposite states.
                label_workingAreaStartY.Visibility = value ? Visibility.Hidden : Visibility.Visible;
                label_workingAreaStartX.Visibility = label_workingAreaStartY.Visibility;
                label_workingAreaWidth.Visibility = label_workingAreaStartY.Visibility;
                label_workingAreaHeight.Visibility = label_workingAreaStartY.Visibility;
                textbox_workingAreaStartY.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                textbox_workingAreaStartX.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                textbox_workingAreaHeight.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                textbox_workingAreaWidth.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                UpdateHID();
                
            }
        }

        public System.Windows.Media.Brush ForegroundLabels { get; set; }
        public System.Windows.Media.Brush ForegroundValues { get; set; }
        #endregion // accessors

        #region setup
        public UserControl_Area()
        {
            Label lab = new Label();
            // Both brushes default to the foreground of a freshly created Label.
            ForegroundValues = ForegroundLabels = lab.Foreground;

            InitializeComponent();
            Loadstrings();
            // Bindings without an explicit source then resolve against this control's own
            // properties.
            DataContext = this;
        }
        #endregion // setup

        #region utils
        private void Loadstrings()
        {
            label_top.Content = RallazoStrings.UCArea_Top;
            label_left.Content = RallazoStrings.UCArea_Left;
            label_Height.Content = RallazoStrings.UCArea_Height;
            label_Width.Content = RallazoStrings.UCArea_Width;
        }
        #endregion // utils

        #region events handling

        /// <summary>
        /// Notify an area change.
        /// </summary>
        private void NotifyAreaChanged()
        {
            // The event arguments carry the control's own area object, not a copy.
            if (AreaChanged != null)
                AreaChanged(this, new AreaChangedEventArgs (Area));
        }
        
        private void UpdateHID()
        {
            // The named controls exist only once InitializeComponent has run, so an earlier call
            // leaves the display untouched.
            if (IsInitialized)
            {
                m_bLocalUpdate = true;
                if (m_bIsEditable)
                {
                    textbox_workingAreaStartX.Text = Area.Left.ToString();
                    textbox_workingAreaStartY.Text = Area.Top.ToString();
                    textbox_workingAreaWidth.Text = Area.Width.ToString();
                    textbox_workingAreaHeight.Text = Area.Height.ToString();
                }
                else
                {
                    label_workingAreaStartX.Content = Area.Left;
                    label_workingAreaStartY.Content = Area.Top;
                    label_workingAreaWidth.Content = Area.Width;
                    label_workingAreaHeight.Content = Area.Height;
                }
                m_bLocalUpdate = false;
            }
        }

        /// <summary>
        /// Parses the four boxes back into Area (Right is Left plus Width, Bottom is Top minus
        /// Height) and notifies; while any box does not hold an integer, nothing changes.
        /// </summary>
        private void textbox_workingArea_TextChanged(object sender, TextChangedEventArgs e)
        {
            int left, top, width, height;
            // An empty box or a non-number, such as a lone minus sign while typing, makes TryParse
            // fail, and the edit is ignored until all four parse. For example, left 10, top 100,
            // width 50 and height 20 give Right 60 and Bottom 80.
            if (!m_bLocalUpdate && int.TryParse(textbox_workingAreaStartX.Text, out left) && int.TryParse(textbox_workingAreaStartY.Text, out top)
                && int.TryParse(textbox_workingAreaWidth.Text, out width) && int.TryParse(textbox_workingAreaHeight.Text, out height))
            {
                // Writes into the existing object instead of going through the setter, so
                // UpdateHID does not run and the typed text stays as entered.
                Area.Left = left;
                Area.Right = left + width;
                Area.Top = top;
                Area.Bottom = top - height;
                // Fires on every keystroke that leaves all four boxes valid.
                NotifyAreaChanged();
            }
        }
        #endregion // events handling
    }
}
