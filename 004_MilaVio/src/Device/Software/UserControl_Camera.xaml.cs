/*
 * Edits a RallazoCamera through a WPF panel. SetContext makes the camera the DataContext. Each
 * text edit or sensor radio click then goes through NotifyChanged to the Updated event, and
 * reading Camera copies the boxes back into that object. m_is_spectroscope_set stays false while
 * SetContext swaps the camera, so changes raised during that swap do not reach Updated. ShowName
 * hides or shows the name row, but the layout change waits until the control has loaded.
 */
using MilaVio.Common.Tools;
using MilaVio.Device.Camera;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Device.Software
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Camera.xaml
    /// </summary>
    public partial class UserControl_Camera : UserControl
    {
        bool m_showName = true;
        /// <summary>
        /// Gate for NotifyChanged; it is false until the first SetContext call finishes.
        /// </summary>
        bool m_is_spectroscope_set;

        /// <summary>
        /// Reading this property copies the current name, description and sensor choice back into
        /// the bound RallazoCamera and returns that same object, so every read overwrites its fields
        /// with what the boxes show.
        /// </summary>
        public RallazoCamera Camera
        {
            get
            {
                // DataContext must already hold a RallazoCamera, otherwise the as-cast yields null
                // and the next assignment throws NullReferenceException.
                var cam = DataContext as RallazoCamera;
                cam.Description = textbox_model.Text;
                cam.Name = textbox_name.Text;
                // IsChecked is a nullable bool, so only true picks CCD; false and null both give
                // CMOS.
                cam.Sensor = (radiobutton_CCD.IsChecked == true) ? SensorType.CCD:SensorType.CMOS;
                return cam;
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
                // Before load, RowName is left alone and the value is only stored;
                // UserControl_Loaded applies it later.
                if (this.IsLoaded)
                {
                    RowName.Height = (value == true) ? GridLength.Auto : new GridLength(0);
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UserControl_Camera()
        {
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


        /// <summary>
        /// UserControlが読み込まれたときのイベントハンドラ
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-runs the setter now that IsLoaded is true, so a ShowName value set before loading
            // finally collapses or restores the row.
            ShowName = ShowName;
        }
        private void LoadStrings()
        {
            label_name.Content = RallazoStrings.UCCam_name;
            label_description.Content = RallazoStrings.UCCam_description;
            label_sensor.Content = RallazoStrings.UCCam_sensor;
        }
        public void SetContext(RallazoCamera camera)
        {
            m_is_spectroscope_set = false;
            this.Camera = camera;
            m_is_spectroscope_set = true;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled keeps the typed text out of the box, which happens
            // whenever IsAscii32_126 returns true.
            e.Handled = RallazoUiTools.IsAscii32_126(e.Text);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            NotifyChanged();
        }

        private void radiobutton_CCD_Click(object sender, RoutedEventArgs e)
        {
            NotifyChanged();
        }

        private void radiobutton_CMOS_Click(object sender, RoutedEventArgs e)
        {
            NotifyChanged();
        }
    }
}
