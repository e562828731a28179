/*
 * Lists the library's sequences for the current session's process and lets the user create, edit
 * or delete them. The list is rebuilt from SequenceLibrary each time the window's visibility
 * changes. Only observation sequences whose PROCESS_TYPE equals the session's process id are kept,
 * and the previous selection is restored when still in range. Creating and editing go through
 * modal child windows and store the result with SequenceLibrary.SetSequence; editing works on a
 * duplicate, so a cancelled edit leaves the library entry as it was.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Sequence.Disk;
using MilaVio.Sequence.Observation;
using Localization = MilaVio.Resources.Localization;


namespace MilaVio.Sequence
{
    /// <summary>
    /// Logique d'interaction pour Window_SequencesEditor.xaml
    /// </summary>
    /// 

    public partial class Window_SequencesEditor : Window
    {
        /// <summary>
        /// False by default, so closing only hides the window; set it to true first for a real
        /// close.
        /// </summary>
        public bool CanClose { get; set; }
        /// <summary>
        /// Row selected last, restored when the list is rebuilt; -1 means none.
        /// </summary>
        private int m_selectedIndex = -1;

        public Window_SequencesEditor()
        {
            this.CanClose = false;
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            this.Title = Localization.RallazoStrings.WndSeqsEditor_Title;
            button_edit.Content = Localization.RallazoStrings.WndSeqsEditor_Edit;
            button_sequence_new.Content = Localization.RallazoStrings.WndSeqsEditor_New;
            button_sequence_remove.Content = Localization.RallazoStrings.WndSeqsEditor_Delete;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!this.CanClose)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// A created sequence is stored in the library and its row appended at once; the next
        /// visibility change rebuilds the list under the session-process filter.
        /// </summary>
        private void button_sequence_new_Click(object sender, RoutedEventArgs e)
        {
            Window_SequenceCreator wnd = new Window_SequenceCreator();

            if (wnd.ShowDialog().Value)
            {
                RallazoSequence sequence = wnd.SEQUENCE;
                SequenceLibrary.Instance.SetSequence(sequence);
                UC_SequenceInfo uc = new UC_SequenceInfo();
                uc.SetSource(sequence);
                this.listbox_seq.Items.Add(new ListBoxItem { Content = uc, DataContext = sequence });
            }
        }

        /// <summary>
        /// Builds a disk sequence item named Disk with the given folder and ID.
        /// </summary>
        static SequenceItem CreateSequenceItem(string destFolder, int id)
        {
            return new SequenceItem_Disk() { NAME = "Disk", ID = id, Folder = destFolder}; 
        }

        /// <summary>
        /// Removes the selected sequence from the library and drops its row; with no selection, or
        /// a row without a sequence, nothing happens.
        /// </summary>
        private void button_sequence_remove_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbItem = listbox_seq.SelectedItem as ListBoxItem;
            if (lbItem == null)
                return;

            RallazoSequence seq = lbItem.DataContext as RallazoSequence;
            if (seq == null)
                return;

            SequenceLibrary.Instance.Remove(seq);
            
            this.listbox_seq.Items.Remove(lbItem);
        }

		/// <summary>
		/// Opens a closable, editable editor on a duplicate of the selected sequence. On OK the
		/// row's DataContext and summary control switch to the edited copy, and SetSequence stores
		/// it; on Cancel the copy is simply dropped.
		/// </summary>
		private void button_edit_Click(object sender, RoutedEventArgs e)
		{
			ListBoxItem lbItem = listbox_seq.SelectedItem as ListBoxItem;
			if (lbItem == null)
				return;

			RallazoSequence seq = lbItem.DataContext as RallazoSequence;
			if (seq == null)
				return;

			Window_SequenceEditor wnd = new Window_SequenceEditor(true, false);

			wnd.SetSource(seq.Duplicate());

			if (wnd.ShowDialog() == true)
			{
				RallazoSequence seqUpdated = wnd.GetSequence();
				UC_SequenceInfo uc = lbItem.Content as UC_SequenceInfo;
				//DataContext equal seq => remplacer seq avec seqUpdate
				lbItem.DataContext = seqUpdated;
				uc.SetSource(seqUpdated);
				SequenceLibrary.Instance.SetSequence(seqUpdated);
			}
		}

		private void listbox_seq_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Null arguments are passed because button_edit_Click does not read its arguments.
			this.button_edit_Click(null, null);
		}

		private void listbox_seq_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Edit and remove are enabled only while a row is selected.
            this.button_edit.IsEnabled = this.button_sequence_remove.IsEnabled = listbox_seq.SelectedItem != null;
            m_selectedIndex = listbox_seq.SelectedIndex;
        }

        /// <summary>
        /// Runs on both show and hide: the list is cleared each time and refilled only when the
        /// window becomes visible.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
            // Clearing raises SelectionChanged with no selection, so the remembered row is kept aside.
            int l_selectedIndex = m_selectedIndex;
            this.listbox_seq.Items.Clear();
            m_selectedIndex = l_selectedIndex;
            if (this.Visibility == Visibility.Visible)
            {

            	foreach(RallazoSequence sequence in SequenceLibrary.Instance.SEQUENCES.Values)
            	{
                    if (sequence.PILOT_TYPE == EnumAcqSourceUserType.Observation)
                    {

                        if ((sequence as RallazoSequence_Observation).PROCESS_TYPE.Equals(RallazoRunningContext.Instance.Session.ProcessId))
                        {

                            UC_SequenceInfo uc = new UC_SequenceInfo();
                            uc.SetSource(sequence);
                            this.listbox_seq.Items.Add(new ListBoxItem { Content = uc, DataContext = sequence });
                        }
                    }
            	}
                if (this.listbox_seq.Items.Count > 0)
                {
                    // The remembered index is used only if still in range; for example index 4
                    // with three rows falls back to row 0.
                    if (m_selectedIndex >-1 && this.listbox_seq.Items.Count > m_selectedIndex)
                        this.listbox_seq.SelectedIndex = m_selectedIndex;
                    else
                        this.listbox_seq.SelectedIndex = 0;
                }
            }
        }
    }
}
