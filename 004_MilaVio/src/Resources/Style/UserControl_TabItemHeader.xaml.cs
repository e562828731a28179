/*
 * Tab header control with a text label and a filled rectangle, backed by two dependency properties
 * whose defaults are "Header" and a transparent brush. The wrapper setters store the value and
 * copy it into the visual parts once loaded. Before that, only the stored value changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Resources.Style
{
    /// <summary>
    /// Logique d'interaction pour UserControl_TabItemHeader.xaml
    /// </summary>
    public partial class UserControl_TabItemHeader : UserControl
    {
        public UserControl_TabItemHeader()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(UserControl_TabItemHeader), new PropertyMetadata("Header"));

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set
            {
                this.SetValue(HeaderTextProperty, value);
                if (this.IsLoaded) label_text.Content = value;
            }
        }

        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(UserControl_TabItemHeader), new PropertyMetadata(Brushes.Transparent));

        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set
            {
                this.SetValue(HeaderBackgroundProperty, value);
                if (this.IsLoaded) rectangle_status.Fill = value;
            }
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reassigning each property to itself pushes values stored before loading into
            // label_text and rectangle_status. Values set by binding or SetValue skip the wrappers
            // and reach the visuals only here.
            HeaderText = HeaderText;
            HeaderBackground = HeaderBackground;
        }
    }
}
