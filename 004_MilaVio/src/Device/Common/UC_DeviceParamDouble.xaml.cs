/*
 * Edits one numeric device parameter held in a USIS_Value through a text box, writing each valid
 * edit straight into that value and raising ParamChanged. SetSource binds the value and shows it
 * with up to three decimals. Typed text that fails to parse turns red and leaves the value alone.
 * The optional check box raises SequenceDefineChanged only when its state differs from the value's
 * flag.
 */
using MilaVio.Common;
using MilaVio.Common.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using USIS.Property;

namespace MilaVio.Device.Common
{
    /// <summary>
    /// Interaction logic for UC_DeviceParamDouble.xaml
    /// </summary>
    public partial class UC_DeviceParamDouble : UserControl
    {

        
     
        public event EventHandler<bool> SequenceDefineChanged;
        public event EventHandler<USIS_Property> ParamChanged;


        public USIS_Value Data { get; set; }

        /// <summary>
        /// True only while SetSource writes the text, so the TextChanged handler does not treat
        /// loading as a user edit.
        /// </summary>
        private bool _loading;

        public UC_DeviceParamDouble()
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
        public void SetSource(USIS_Property data)
        {
            USIS_Value val = data as USIS_Value;
            Data = val;
            // Three decimals at most, so 1.23456 shows as "1.235". The stored value is kept
            // while the text is loaded.
            _loading = true;
            textbox_value.Text = val.Value.ToString("0.###");
            _loading = false;
            checkbox_defined.IsChecked = data.IsDefinedInAcqusitionSequence;
        }


        /// <summary>
        /// Does not set _loading, so the TextChanged handler compares the shown text with Data and,
        /// when they differ, writes it into Data and raises ParamChanged.
        /// </summary>
        public void SetTarget(USIS_Property data)
        {
            USIS_Value val = data as USIS_Value;
            textbox_value.Text = val.Value.ToString("0.###");
        }

        private void textbox_value_TextChanged(object sender, TextChangedEventArgs e)
        {
            double n;

            if (!RallazoConvert.TryParse(textbox_value.Text, out n))
            {
                textbox_value.Foreground = Brushes.Red;
                return;
            }

            // A valid text equal to the stored value raises nothing and only restores the black
            // colour below.
            if (!_loading && Data.Value != n)
            {
                Data.Value = n;
                ParamChanged?.Invoke(sender, Data);
            }

 
            textbox_value.Foreground = Brushes.Black;
        }



        private void textbox_value_KeyUp(object sender, KeyEventArgs e)
        {
        }




        /// <summary>
        /// The event carries the new check state, but Data's flag is left unchanged here; whoever
        /// handles SequenceDefineChanged decides what to store.
        /// </summary>
        private void checkbox_defined_Click(object sender, RoutedEventArgs e)
        {
            bool isDefined = checkbox_defined.IsChecked.Value;
            if (Data.IsDefinedInAcqusitionSequence != isDefined)
                SequenceDefineChanged?.Invoke(Data, isDefined);
        }



    }
}
