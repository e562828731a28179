/*
 * Dialog that lists the library's observation sequences belonging to one process and lets the user
 * pick one. The list is filled when the window initialises. Each entry shows a UC_SequenceInfo and
 * carries its sequence as DataContext. After the dialog closes with a true result,
 * GetSelectedSequence reads the choice back from the list.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;
using MilaVio.Sequence.Observation;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Logique d'interaction pour Window_SequenceSelector.xaml
    /// </summary>
    public partial class Window_SequenceSelector : Window
    {
        #region Constructors

        /// <summary>
        /// The parameterless constructor keeps this default id, so only sequences whose process
        /// type equals a new RallazoProcessId are listed.
        /// </summary>
        private RallazoProcessId m_processId = new RallazoProcessId();

        public Window_SequenceSelector()
        {
            InitializeComponent();
            LoadStrings();
        }

        public Window_SequenceSelector(RallazoProcessId processId)
        {
            m_processId = processId;

            InitializeComponent();
            LoadStrings();
        }

        #endregion Constructors

        private void LoadStrings()
        {
            this.Title = RallazoStrings.WndSeqSelector_Title;
            this.button_cancel.Content = RallazoStrings.WndSeqSelector_buttonCancel;
            this.button_select.Content = RallazoStrings.WndSeqSelector_buttonSelect;
        }

        #region Events

        public RallazoSequence GetSelectedSequence()
        {
            // Returns null when nothing is selected, when the selected entry is not a ListBoxItem,
            // or when its DataContext is not a RallazoSequence.
            RallazoSequence item = null;

            if (this.listbox_sequence.SelectedItem != null)
            {
                ListBoxItem lbi = this.listbox_sequence.SelectedItem as ListBoxItem;
                if (lbi == null)
                {
                    return null;
                }
                item = lbi.DataContext as RallazoSequence;
            }

            return item;
        }

        private void Window_Initialized(object sender, System.EventArgs e)
        {
            List<EnumAcqSourceUserType> enumList = new List<EnumAcqSourceUserType>();

            foreach (string key in SequenceLibrary.Instance.SEQUENCES.Keys)
            {
                RallazoSequence seq = SequenceLibrary.Instance.SEQUENCES[key];
                // Sequences of any other pilot type are skipped before the cast to
                // RallazoSequence_Observation. The cast relies on observation-pilot sequences
                // being of that type.
                if (seq.PILOT_TYPE != EnumAcqSourceUserType.Observation)
                {
                    continue;
                }

                // Matching uses Equals between the sequence's process type and this dialog's
                // process id.
                if (!((seq as RallazoSequence_Observation).PROCESS_TYPE.Equals(this.m_processId)))
                {
                    continue;
                }

                UC_SequenceInfo uc = new UC_SequenceInfo();
                uc.SetSource(seq);

                ListBoxItem lbi = new ListBoxItem();
                lbi.Content = uc;
                lbi.DataContext = seq;
                this.listbox_sequence.Items.Add(lbi);

                if (!enumList.Contains(seq.PILOT_TYPE))
                {
                    enumList.Add(seq.PILOT_TYPE);
                }
            }
        }

        private void button_select_Click(object sender, RoutedEventArgs e)
        {
            // A true result always means an entry was selected. Select with nothing chosen closes
            // with false.
            if (this.listbox_sequence.SelectedItem != null)
            {
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void listbox_sequence_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The select button is enabled only while an entry is selected.
            if (this.listbox_sequence.SelectedItem != null)
            {
                this.button_select.IsEnabled = true;
            }
            else
            {
                this.button_select.IsEnabled = false;
            }
        }

        private void combobox_sequence_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void listbox_sequence_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click selects only when an entry is selected, and it calls the select
            // handler with null arguments.
            if (this.listbox_sequence.SelectedItem != null)
            {
                this.button_select_Click(null, null);
            }
        }

        #endregion Events
    }
}
