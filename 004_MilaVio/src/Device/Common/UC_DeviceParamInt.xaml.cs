/*
 * Edits a plain integer parameter through a text box: SetSource stores and shows the number, and
 * each valid edit that differs from the stored number updates Data and raises OnParamChanged with
 * the text box as sender. Text that Int32.TryParse rejects turns red and keeps the last good
 * value.
 */
using MilaVio.Common;
using MilaVio.Common.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Device.Common
{
    /// <summary>
    /// Interaction logic for UC_DeviceParamInt.xaml
    /// </summary>
    public partial class UC_DeviceParamInt : UserControl
    {
        


        public event EventHandler<int> OnParamChanged;

        public int Data { get; set; }

        public UC_DeviceParamInt()
        {
            InitializeComponent();
        }

        public void SetStrings(string header, string unit)
        {
            label_header.Content = header;
            label_value_unit.Content = unit;
        }

        public bool DisplayDefineCheckBox
        {
            get
            {
                return checkbox_defined.Visibility != Visibility.Collapsed;
            }
            set
            {
                checkbox_defined.Visibility = checkbox_defined.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

            }
        }
       
        /// <summary>
        /// Data is set before the text, so the TextChanged handler finds equal numbers and raises
        /// nothing; e.g. SetSource(5) stores 5, shows "5", and no event fires.
        /// </summary>
        public void SetSource(int data)
        {
            Data = data;
            textbox_value.Text = data.ToString();
        }

        private void textbox_value_TextChanged(object sender, TextChangedEventArgs e)
        {
            int n;

            
            // Empty text, decimals such as "2.5" and values outside the Int32 range all fail here.
            if (!Int32.TryParse(textbox_value.Text, out n))
            {
                textbox_value.Foreground = Brushes.Red;
                return;
            }

            if (Data != n)
            {
                Data = n;
                OnParamChanged?.Invoke(sender, Data);
            }


            textbox_value.Foreground = Brushes.Black;
        }


        
        private void textbox_value_KeyUp(object sender, KeyEventArgs e)
        {
        }



        private void checkbox_defined_Checked(object sender, RoutedEventArgs e)
        {
              
        }

        private void checkbox_defined_Unchecked(object sender, RoutedEventArgs e)
        {

        }

   
    }
}
