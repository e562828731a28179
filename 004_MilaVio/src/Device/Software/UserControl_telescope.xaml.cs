/*
 * Edits a RallazoTelescope held as the control's DataContext. SetTelescope swaps in an object with
 * m_is_spectroscope_set cleared, so changes raised during the swap skip the Updated event. After
 * that, every text box edit calls NotifyChanged. The model is not written while the user types.
 * GetTelescope copies name, diameter, focal length and description from the boxes into the object
 * on demand and returns that same object.
 */
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Device.Software
{
    /// <summary>
    /// Logique d'interaction pour UserControl_telescope.xaml
    /// </summary>
    public partial class UserControl_telescope : UserControl
    {
        bool m_showName = true;
        /// <summary>
        /// Gate for NotifyChanged; it stays false until SetTelescope has run once.
        /// </summary>
        bool m_is_spectroscope_set;

        public RallazoTelescope Telescope
        {
            get
            {
                // The explicit cast throws InvalidCastException if DataContext holds something
                // other than an RallazoTelescope; null passes through as null.
                return (RallazoTelescope)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }
        public event EventHandler Updated;
        public bool ShowName
        {
            get { return m_showName; }
            set {
                m_showName = value;
                if (this.IsLoaded)
                {
                    RowName.Height = (value == true) ? GridLength.Auto : new GridLength(0);
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UserControl_telescope()
        {
            // Gives GetTelescope and the bindings a default object until SetTelescope supplies
            // one.
            Telescope = new RallazoTelescope();

            InitializeComponent();
            LoadStrings();
        }
        private void NotifyChanged()
        {
            if (m_is_spectroscope_set == false)
            {
                return;
            }

            if (Updated != null)
            {
                Updated(this, new EventArgs());
            }
        }


        public void SetTelescope(RallazoTelescope p_telescope)
        {
            m_is_spectroscope_set = false;
            Telescope = p_telescope;
            m_is_spectroscope_set = true;
        }

        public RallazoTelescope GetTelescope()
        {
            Telescope.Name = textbox_name.Text;

            double v_parsed;
            // A box that fails to parse leaves the previous Diameter_mm untouched instead of
            // resetting it; the focal length below follows the same rule.
            if (RallazoConvert.TryParse(textbox_diameter.Text, out v_parsed))
            {
                // The double-to-int cast truncates toward zero, so a parsed 203.9 is stored as
                // 203.
                Telescope.Diameter_mm = (int)v_parsed;
            }
            if (RallazoConvert.TryParse(textbox_focal.Text, out v_parsed))
            {
                Telescope.Focal_mm = (int)v_parsed;
            }
            Telescope.Description = textbox_description.Text;

            return Telescope;
        }

        /// <summary>
        /// UserControlが読み込まれたときのイベントハンドラ
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The setter only resizes RowName once IsLoaded is true, so this call applies a value
            // that was set before loading.
            ShowName = ShowName;
        }
        private void LoadStrings()
        {
            label_name.Content = RallazoStrings.UCTelescope_name;
            label_diameter.Content = RallazoStrings.UCTelescope_Diameter;
            label_focal.Content = RallazoStrings.UCTelescope_Focal;

        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Whenever IsAscii32_126 returns true, the event is marked handled and the typed text
            // never reaches the box.
            e.Handled = RallazoUiTools.IsAscii32_126(e.Text);
        }

        /// <summary>
        /// All four TextChanged handlers only forward to NotifyChanged; none of them updates
        /// Telescope, which waits for GetTelescope.
        /// </summary>
        private void textbox_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            NotifyChanged();
        }

        private void textbox_diameter_TextChanged(object sender, TextChangedEventArgs e)
        {
            NotifyChanged();
        }

        private void textbox_focal_TextChanged(object sender, TextChangedEventArgs e)
        {
            NotifyChanged();
        }

        private void textbox_model_TextChanged(object sender, TextChangedEventArgs e)
        {
            NotifyChanged();
        }

    }
}
