/*
 * Edits a RallazoSpectroscope's name and description. SetSpectroscope loads an object into the two
 * text boxes. Each TextChanged handler writes its box back into that same object and raises
 * OnChanged only when the value actually differs. m_is_spectroscope_set is false while
 * SetSpectroscope fills the boxes, so loading an object is not reported as a user change. ShowName
 * collapses the name row once the control is loaded.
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
    /// Logique d'interaction pour UserControl_spectroscope.xaml
    /// </summary>
    public partial class UserControl_spectroscope : UserControl
    {
        bool m_showName = true;
        bool m_is_spectroscope_set;

        /// <summary>
        /// Spectroscopeを得る/設定する
        /// </summary>
        public RallazoSpectroscope Spectroscope
        {
            get;
            set;
        }
        /// <summary>
        /// 名前を表示するかどうかを得る/設定する
        /// </summary>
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
        public event EventHandler OnChanged;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UserControl_spectroscope()
        {
            // Created before InitializeComponent, so the TextChanged handlers have an object to
            // compare against even before SetSpectroscope has been called.
            Spectroscope = new RallazoSpectroscope();

            InitializeComponent();
            LoadStrings();
        }


        /// <summary>
        /// UserControlが読み込まれたときのイベントハンドラ
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reapplies the stored value through the setter now that IsLoaded is true, which is
            // when RowName can be resized.
            ShowName = ShowName;
        }
        private void LoadStrings()
        {
            label_name.Content = RallazoStrings.UCSpectro_name;
            label_description.Content = RallazoStrings.UCSpectro_description;
        }
        public void SetSpectroscope(RallazoSpectroscope p_inSpectroscope)
        {
            m_is_spectroscope_set = false;
            Spectroscope = p_inSpectroscope;

            // These assignments raise TextChanged. The handlers find the text equal to the model
            // and the flag cleared, so nothing is reported.
            textbox_name.Text = Spectroscope.Name;
            textbox_description.Text = Spectroscope.Description;
            m_is_spectroscope_set = true;
        }
        private void NotifyChanged()
        {
            if(m_is_spectroscope_set == false)
            {
                return;
            }

            if (OnChanged != null)
            {
                OnChanged(this, new EventArgs());
            }
        }
        
        private void textbox_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The comparison skips redundant writes and notifications, for example when the box is
            // set to the name the object already holds.
            if (Spectroscope.Name != textbox_name.Text)
            {
                Spectroscope.Name = textbox_name.Text;
                NotifyChanged();
            }
        }

        private void textbox_description_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Spectroscope.Description != textbox_description.Text)
            {
                Spectroscope.Description = textbox_description.Text;
                NotifyChanged();
            }
        }

        private void textbox_name_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text is discarded whenever IsAscii32_126 returns true, because a handled event
            // never reaches the box.
            e.Handled = RallazoUiTools.IsAscii32_126(e.Text);
        }
    }
}
