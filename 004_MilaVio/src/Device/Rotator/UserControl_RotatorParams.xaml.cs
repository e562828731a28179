/*
 * Edits one RotatorParams through a text box and a "defined" check box. SetSource binds the
 * parameters as DataContext and copies their values into the controls. From then on, the key-up
 * and check-box handlers write edits back into that same object and raise OnParamChanged.
 * Visibility switches let the host hide the device name or the check box. All handlers first
 * confirm that the DataContext is a RotatorParams, and do nothing otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Device.Rotator
{
    /// <summary>
    /// Logique d'interaction pour UserControl_RotatorParams.xaml
    /// </summary>
    public partial class UserControl_RotatorParams : UserControl, IUserControl_DeviceParams
    {
        public event EventHandler<IDeviceParams> OnParamChanged;
        bool m_isSequenceDefinition = false;

        /// <summary>
        /// Reads the bound object on each access. It is null until SetSource passes a
        /// RotatorParams.
        /// </summary>
        private RotatorParams PARAMS
        {
            get { return this.DataContext as RotatorParams; }
        }

        //________________________________________________________________________________________
        public UserControl_RotatorParams()
        {
            InitializeComponent();

            this.label_deviceName.Content = MilaVio.Resources.Localization.RallazoStrings.UC_RotatorParams_Name;
            this.label_angle.Content = MilaVio.Resources.Localization.RallazoStrings.UC_RotatorParams_Angle;
            this.label_angleUnit.Content = MilaVio.Resources.Localization.RallazoStrings.UC_RotatorParams_AngleUnit;
        }

        //_________________________________________________________________________________________
        public void SetSource(IDeviceParams deviceParams, bool isSequenceDefinition = false) 
        {
            // The DataContext is set before the null check, so a non-rotator source still replaces
            // the binding and the controls keep their old values.
            this.DataContext = deviceParams;
            
            m_isSequenceDefinition = isSequenceDefinition;

            if (PARAMS == null) return;

            this.textbox_angle.Text = PARAMS.Angle_deg.ToString();
            checkbox_isDefinedAngle.IsChecked = PARAMS.IsDefined_Angle;
            // The angle can only be typed when it is defined.
            this.textbox_angle.IsEnabled = PARAMS.IsDefined_Angle;

        }
        
        //_________________________________________________________________________________________
        public void SetTarget(IDeviceParams param)
        {
        }

        //_________________________________________________________________________________________
        private void UserControl_Initialized(object sender, EventArgs e)
        {
           
        }
       
        //_________________________________________________________________________________________
        private void NotifyParamChanged(object sender, IDeviceParams e) 
        {
            // Listeners receive the sender and either the edited parameters or null, depending on
            // which handler fired.
            if (OnParamChanged != null) OnParamChanged.Invoke(sender, e);
        }

        /// <summary>
        /// Interrupteur d'affichage du nom du device
        /// </summary>
        public bool DisplayDeviceName 
        {
            get 
            {
                // Only the name label is checked. Visibility.Hidden still counts as displayed.
                return !(this.label_deviceName.Visibility == System.Windows.Visibility.Collapsed);
            }

            set 
            {
                // The separator is shown or hidden together with the name label.
                this.label_deviceName.Visibility = separator_label.Visibility = (value) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// True si le controle doit afficher la checkbox de définition des parametres
        /// </summary>
        public bool DisplayDefineCheckBox 
        {
            get 
            {
                return !(this.checkbox_isDefinedAngle.Visibility == System.Windows.Visibility.Collapsed);
            }

            set 
            {
                this.checkbox_isDefinedAngle.Visibility = value? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Si true , ce mode d'affichage est dédié à l'aperçu
        /// </summary>
        public bool PreviewMode
        {
            set 
            {
                ;
            }
        }

        //_________________________________________________________________________________________
        private void textbox_angle_KeyUp(object sender, KeyEventArgs e)
        {
            if (PARAMS == null) return;

            // Comparing text blocks repeated notifications for keys that don't change the value,
            // such as arrows. Typing "45" over 45 does nothing.
            if (PARAMS.Angle_deg.ToString() != this.textbox_angle.Text)
            {
                double angle;
                // Parsing uses the current culture. Text that fails to parse turns red and leaves
                // the parameters unchanged, with no notification.
                if (double.TryParse(this.textbox_angle.Text, out angle))
                {
                    this.textbox_angle.Foreground = Brushes.Black;
                    PARAMS.Angle_deg = angle;
                    NotifyParamChanged(this, PARAMS);
                }
                else
                {
                    this.textbox_angle.Foreground = Brushes.Red;
                }
            }
        }

        private void checkbox_isDefinedAngle_Checked(object sender, RoutedEventArgs e)
        {
            if (PARAMS == null) return;

            // IsChecked.Value expects a two-state check box. A null state would throw here.
            if (PARAMS.IsDefined_Angle != checkbox_isDefinedAngle.IsChecked.Value) 
            {
                PARAMS.IsDefined_Angle = checkbox_isDefinedAngle.IsChecked.Value;
                this.textbox_angle.IsEnabled = PARAMS.IsDefined_Angle;
                // Unlike the angle handler, this notifies with null instead of the parameters.
                NotifyParamChanged(this, null);
            }
        }
    }
}
