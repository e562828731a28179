/*
 * WPF editor for the slant angle and active flag of one order's echelle geometry parameters.
 * SetContext keeps a duplicate of the caller's parameters, so typing only changes the text box and
 * marks the set button as pending. The edit reaches ParamsGeometry only when the button, Return,
 * Up or Down commits it, and DataChanged then lets the owner copy the values back. Up and Down
 * also raise RequestPreviousOrder or RequestNextOrder so the owner can step between orders from
 * the keyboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.Geometry
{
    /// <summary>
    /// Logique d'interaction pour UC_ProcessGeometry_Slant.xaml
    /// </summary>
    public partial class UC_ProcessGeometry_Slant : UserControl
    {
        public event EventHandler DataChanged;

        #region Properties

        public ProcessStepParams_GeometryEchelle ParamsGeometry { get; set; }
        public Double Slant_deg
        {
            get { return ParamsGeometry.Slant_deg; }
            set { ParamsGeometry.Slant_deg = value; }
        }

        public Boolean ShowHeader
        {
            set { label_header.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }

        /// <summary>
        /// Setter only: true puts the set button in grid column 1 with no left margin; false puts
        /// it in column 4 with a 5-unit left margin.
        /// </summary>
        public Boolean Left
        {
            set
            {
                Grid.SetColumn(this.button_set, value ? 1 : 4);
                this.button_set.Margin = new System.Windows.Thickness(value ? 0 : 5, 0, 0, 0);
            }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// The constructor replaces both brushes with the backgrounds defined in XAML, so Refresh
        /// and a committed edit can restore the controls' original look.
        /// </summary>
        private Brush default_textbox_brush = Brushes.Transparent;
        private Brush default_button_brush = Brushes.Transparent;
        public event EventHandler RequestPreviousOrder;
        public event EventHandler RequestNextOrder;

        #endregion Fields

        #region Consructors

        public UC_ProcessGeometry_Slant()
        {
            // Created before InitializeComponent so Slant_deg has a target even before SetContext
            // is called.
            this.ParamsGeometry = new ProcessStepParams_GeometryEchelle();
            InitializeComponent();
            this.default_textbox_brush = this.textbox_angle.Background;
            this.default_button_brush = this.button_set.Background;
            LoadStrings();
        }

        private void LoadStrings()
        {
            this.label_header.Content = RallazoStrings.UC_Process_HeaderGeometry;
            this.label_Angle.Content = RallazoStrings.SlantAngle;
            this.label_degree.Content = String.Format("({0})", RallazoStrings.Degree);
            this.textbox_angle.ToolTip = RallazoStrings.SlantChangeOrder;
        }

        #endregion Consructors

        #region Methods

        private void NotifyDataChanged()
        {
            DataChanged?.Invoke(this, new EventArgs());
        }

        public void SetContext(ProcessStepParams_GeometryEchelle geometry_eshel)
        {
            if (geometry_eshel == null)
            {
                return;
            }

            // Keeping a duplicate means edits made here do not touch the caller's object until the
            // owner copies them on DataChanged. If the duplicate is not of this type, the cast
            // yields null and Refresh then does nothing.
            this.ParamsGeometry = geometry_eshel.Duplicate() as ProcessStepParams_GeometryEchelle;

            if (!this.IsInitialized || this.ParamsGeometry == null)
            {
                return;
            }

            Refresh();
        }

        public void Refresh()
        {
            if (!this.IsInitialized || this.ParamsGeometry == null)
            {
                return;
            }

            this.checkbox_active.IsChecked = this.ParamsGeometry.IsActive;
            this.textbox_angle.Text = this.ParamsGeometry.Slant_deg.ToString();

            // Incomplete parameters are flagged by tinting the angle box with the status colour.
            if (this.ParamsGeometry.GetStatus() == ERallazoStatus.Incomplete)
            {
                this.textbox_angle.Background = RallazoStatus.GetSolidColorBrush(ERallazoStatus.Incomplete);
            }
            else
            {
                this.textbox_angle.Background = this.default_textbox_brush;
            }

            // Once values are loaded nothing is pending, so the set button stays disabled and
            // uncoloured until the text or checkbox changes.
            this.button_set.IsEnabled = false;
            this.button_set.Background = this.default_button_brush;
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (this.IsInitialized)
            {
                // Queued on the dispatcher so this handler can be called from any thread.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    this.textbox_angle.IsEnabled = this.checkbox_active.IsEnabled = this.button_set.IsEnabled = args.Accessible;
                }));
            }
        }

        #endregion Methods

        #region Controls events handlers

        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            double angle;
            // Unparsable text is rejected by restoring the last committed angle. Only a parsed
            // value updates the parameters and notifies the owner.
            if (RallazoConvert.TryParse(this.textbox_angle.Text, out angle))
            {
                this.button_set.IsEnabled = false;
                this.ParamsGeometry.Slant_deg = angle;
                this.ParamsGeometry.IsActive = this.checkbox_active.IsChecked.Value;
                this.button_set.Background = this.default_button_brush;
                this.NotifyDataChanged();
            }
            else
            {
                this.textbox_angle.Text = this.ParamsGeometry.Slant_deg.ToString();
            }
        }

        private void textbox_angle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check covers text changes raised while the XAML is still loading, before
            // button_set is assigned.
            if (this.button_set != null)
            {
                this.button_set.IsEnabled = true;
                this.button_set.Background = Brushes.LightCoral;
            }
        }

        private void Textbox_angle_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    double angle;
                    // Return with a non-zero angle also ticks the active box, so typing an angle
                    // and pressing Return enables the correction in one step.
                    if (RallazoConvert.TryParse(this.textbox_angle.Text, out angle) && angle != 0)
                    {
                        this.checkbox_active.IsChecked = true;
                    }
                    this.button_set_Click(sender, e);
                    break;
                case Key.Up:
                    // The owner's handler runs first. The current text is then committed through
                    // button_set_Click with null event arguments, which that handler does not
                    // read.
                    RequestPreviousOrder?.Invoke(this, e);
                    this.button_set_Click(this, null);
                    break;
                case Key.Down:
                    RequestNextOrder?.Invoke(this, e);
                    this.button_set_Click(this, null);
                    break;
            }
        }

        private void Checkbox_active_Click(object sender, RoutedEventArgs e)
        {
            if (this.button_set != null)
            {
                this.button_set.IsEnabled = true;
                this.button_set.Background = Brushes.LightCoral;
            }
        }

        #endregion Controls events handlers
    }
}
