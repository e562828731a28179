/*
 * Edits one sequence in a dialog. SetSource loads a sequence into the name box and into a list of
 * item summaries, and each list entry carries its SequenceItem as DataContext. Selecting an entry
 * hands that item to the device-parameter control. Add, remove, raise and lower change the
 * sequence's dicSequence and then call SetSource again, so the list is rebuilt from the
 * dictionary's current values. Edits apply directly to the sequence passed in, which GetSequence
 * returns, and OK and Cancel only set DialogResult; when CanCloseWindow is false, closing hides
 * the window instead of destroying it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Device;
using MilaVio.Device.Rotator;
using MilaVio.Common.Context;
using MilaVio.Observation.Process;
using MilaVio.Observation.Basket;
using MilaVio.Sequence.Observation;
using MilaVio.Sequence.Disk;
using MilaVio.Common.Tools;
using Localization = MilaVio.Resources.Localization;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Logique d'interaction pour Window_SequenceEditor.xaml
    /// </summary>
    public partial class Window_SequenceEditor : Window
    {
        /// <summary>
        /// The sequence being edited, null until SetSource runs; most handlers dereference it
        /// without a check, so SetSource must be called before the window is used.
        /// </summary>
        private RallazoSequence m_sequence = null;
        public bool CanCloseWindow { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Name the sequence had when loaded, so the duplicate-name check does not reject the
        /// sequence keeping its own name.
        /// </summary>
        string m_initialName = "";
        /// <summary>
        /// Never shown; it only supplies the default TextBox background used to clear the red error
        /// highlight.
        /// </summary>
        TextBox m_defaultTextBox = new TextBox();
        /// <summary>
        /// p_canCloseWindow decides whether closing destroys or hides the window; p_readOnly
        /// collapses every editing control and disables the name box and the item list.
        /// </summary>
        public Window_SequenceEditor(bool p_canCloseWindow, bool p_readOnly)
        {
            this.ReadOnly = p_readOnly;
            this.CanCloseWindow = p_canCloseWindow;

            InitializeComponent();
            if (this.ReadOnly)
            {
               this.groupbox_basketEditor.Visibility = this.button_OK.Visibility = this.button_Cancel.Visibility = this.button_itemAdd.Visibility = this.button_itemSup.Visibility = this.separator.Visibility = this.button_lower.Visibility = this.button_raise.Visibility = Visibility.Collapsed;
                this.textbox_seqName.IsEnabled = false;
                this.listbox_sequenceItem.IsEnabled = false;
            }
            // Device selection is computed again by SetSource from the process type; the define
            // checkbox stays visible even when read-only.
            ucDevicesParams.ShowDeviceSelection = !this.ReadOnly;
            ucDevicesParams.ShowDefineCheckBox = true;
            // Each parameter edit refreshes the selected row's summary and regenerates the
            // sequence's defaults through ucDevicesParams_OnParamChanged.
            ucDevicesParams.OnParamChanged += ucDevicesParams_OnParamChanged;
            this.Title = Localization.RallazoStrings.WndSeqEditor_Title;
            label_name.Content = Localization.RallazoStrings.WndSeqCreator_LabelName;
            label_process.Content = Localization.RallazoStrings.WndSeqCreator_Label_Process;
            button_itemAdd.Content = Localization.RallazoStrings.WndSeqEditor_AddSeq;
            button_itemSup.Content = Localization.RallazoStrings.WndSeqEditor_RemSeq;
            button_OK.Content = Localization.RallazoStrings.WndSeqEditor_Ok;
            button_Cancel.Content = Localization.RallazoStrings.WndSeqEditor_Cancel;
            groupbox_basketList.Header = Localization.RallazoStrings.WndSeqEditor_basketList;
            groupbox_basketEditor.Header = Localization.RallazoStrings.WndSeqEditor_basketEditor;
        }

        /// <summary>
        /// Cancelling the close and hiding keeps this instance alive so it can be shown again; with
        /// CanCloseWindow true the window closes normally.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!this.CanCloseWindow)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }

        #region public methods

        /// <summary>
        /// Rebuilds the whole view and selects the first item, which loads it into ucDevicesParams
        /// through SelectionChanged. Every add, remove or move calls this again, so callers
        /// reselect afterwards; m_initialName is also reset, so after such a call the current name
        /// becomes the one exempt from the duplicate check.
        /// </summary>
        public void SetSource(RallazoSequence sequence)
        {
            m_initialName = sequence.Name;
            m_sequence = sequence;

            listbox_sequenceItem.Items.Clear();
            this.textbox_seqName.Text = sequence.Name;

            // The process label is shown only for observation sequences, because only
            // RallazoSequence_Observation carries a PROCESS_TYPE.
            label_processVal.Visibility = label_process.Visibility = (m_sequence.PILOT_TYPE == EnumAcqSourceUserType.Observation ) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; 

            if (m_sequence.PILOT_TYPE == EnumAcqSourceUserType.Observation)
            {
                RallazoSequence_Observation seqObs = m_sequence as RallazoSequence_Observation;
                // The process definition is assumed to exist in the inventory; its Name fills the
                // process label.
                ObsProcessDefinition proc = RallazoRunningContext.Instance.ProcessInventory.GetProcess(seqObs.PROCESS_TYPE);
                label_processVal.Content = proc.Name;
                // Device selection is offered for every imaging, polarimetry and spectroscopy
                // process unless the editor is read-only; an unknown process type hides it.
                switch (seqObs.PROCESS_TYPE.Type)
                {
                    case ERallazoProcessType.Unknown:
                        ucDevicesParams.ShowDeviceSelection = false; break;
                    default:
                        ucDevicesParams.ShowDeviceSelection = !this.ReadOnly; break;
                }
            }
            else
                ucDevicesParams.ShowDeviceSelection = !this.ReadOnly;

            // Rows follow dicSequence enumeration order, and each keeps its SequenceItem in
            // DataContext so handlers can get back to it.
            foreach (var seqItem in sequence.dicSequence.Values)
            {
                this.listbox_sequenceItem.Items.Add(new ListBoxItem { Content = seqItem.Summary() , DataContext = seqItem});
            }
            if (listbox_sequenceItem.Items.Count > 0)
                listbox_sequenceItem.SelectedIndex = 0;
        }

        public RallazoSequence GetSequence()
        {
            return m_sequence;
        }

        #endregion
        /// <summary>
        /// Only observation sequences can gain items: the user picks a basket among the processes
        /// matching the sequence's process type, and a new SequenceItem_Observation is built from
        /// it.
        /// </summary>
        private void button_itemAdd_Click(object sender, RoutedEventArgs e)
        {
            if (m_sequence.PILOT_TYPE == EnumAcqSourceUserType.Observation)
            {
                RallazoSequence_Observation seqObs = m_sequence as RallazoSequence_Observation;
                ObsProcessDefinition[] arrProc = RallazoRunningContext.Instance.ProcessInventory.GetProcesses(seqObs.PROCESS_TYPE);

                Win_SelectBasket selectBasket = new Win_SelectBasket();
                selectBasket.SetSource(arrProc);
                // A null HEADER means no basket was chosen, even when the dialog returned true.
                if (selectBasket.ShowDialog().Value == true && selectBasket.HEADER != null)
                {
                    SequenceItem newSeqItem = null;
                    newSeqItem = new SequenceItem_Observation();
                    (newSeqItem as SequenceItem_Observation).SetBasket(selectBasket.HEADER.Id);
                    (newSeqItem as SequenceItem_Observation).NAME = selectBasket.HEADER.Name;
                    // The ID comes from the sequence; RemoveSequenceItem later finds the item by
                    // this ID.
                    newSeqItem.ID = m_sequence.GetNewId();

                    // Run parameters are created for the devices of the disk acquisition source
                    // item, shaped by the process type and the basket's type.
                    foreach (var deviceParam in DeviceParametersFactory.CreateDeviceRunParameters(RallazoRunningContext.Instance.SOURCE_ACQ_ITEM_DISK.SEQUENCE_ITEM.DicDeviceParams.GetDeviceList(), seqObs.PROCESS_TYPE.Type, selectBasket.HEADER.Id.RallazoType.Value))
                    {
                        // For a polarimetry basket each rotator is set to half the basket angle;
                        // for example a basket ANGLE of 90 gives Angle_deg 45.
                        if (selectBasket.HEADER.ClassType.Value == EnumBasketType.Polarimetry)
                        {
                            BasketHeaderPolarimetry header = selectBasket.HEADER as BasketHeaderPolarimetry;
                            if (deviceParam is RotatorParams)
                            {
                                ((RotatorParams)deviceParam).Angle_deg = header.ANGLE / 2.0;
                            }
                        }
                        newSeqItem.SetDeviceParam(deviceParam);
                    }

                    m_sequence.AddSequenceItem(newSeqItem);
                    // SetSource rebuilds the rows, so the new entry is found again by matching
                    // DataContext against newSeqItem and then selected, which loads it into
                    // ucDevicesParams.
                    this.SetSource(m_sequence);

                    //selected nouvel item
                    foreach (ListBoxItem lbitem in listbox_sequenceItem.Items)
                    {
                        if (lbitem.DataContext.Equals(newSeqItem))
                        {
                            listbox_sequenceItem.SelectedItem = lbitem;
                            listbox_sequenceItem.Focus();
                            break;
                        }
                    }

                    this.button_OK.IsEnabled = true;
                }

            }
        }

        /// <summary>
        /// Removes the selected item by ID and rebuilds the list, which then selects the first row;
        /// nothing happens when no row is selected.
        /// </summary>
        private void button_itemSup_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem selectedLbItem = listbox_sequenceItem.SelectedItem as ListBoxItem;
            if (selectedLbItem == null)
                return;
            SequenceItem selectedSeqItem = selectedLbItem.DataContext as SequenceItem;

            m_sequence.RemoveSequenceItem(selectedSeqItem.ID);
            this.SetSource(m_sequence);
            this.button_OK.IsEnabled = true;
        }

        /// <summary>
        /// A null selection, as raised while SetSource clears the list, leaves the previous item
        /// bound to ucDevicesParams.
        /// </summary>
        private void listbox_sequenceItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = listbox_sequenceItem.SelectedItem as ListBoxItem;
            if (item == null)
                return;
            SequenceItem selectedSeqItem = item.DataContext as SequenceItem;

            ucDevicesParams.DataContext = selectedSeqItem;
        }

        /// <summary>
        /// The sequence is already edited in place, so the caller reads the result back with
        /// GetSequence.
        /// </summary>
        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling does not undo changes already made to m_sequence; a caller that passed a
            // copy, as Window_SequencesEditor does, discards them by dropping the copy.
            this.DialogResult = false;
        }

        /// <summary>
        /// Raised by ucDevicesParams after a parameter edit: the selected row's text is refreshed
        /// from Summary, and GenerateDefaultParams then runs on the whole sequence.
        /// </summary>
        private void ucDevicesParams_OnParamChanged(object sender, IDeviceParams e)
        {
            ListBoxItem item = listbox_sequenceItem.SelectedItem as ListBoxItem;
            if (item == null)
                return;
            SequenceItem selectedSeqItem = item.DataContext as SequenceItem;

            item.Content = selectedSeqItem.Summary();
            m_sequence.GenerateDefaultParams();
            this.button_OK.IsEnabled = true;
        }

        /// <summary>
        /// Validates the name on each change. An empty name, or one equal to another library
        /// sequence's name other than m_initialName, turns the box red and disables OK without
        /// touching m_sequence.Name. A valid name is written straight to the sequence.
        /// </summary>
        private void textbox_seqName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire during InitializeComponent, before the window is initialized.
            if (!IsInitialized)
                return;

            string newName = textbox_seqName.Text;
            if (newName.Length == 0)
            {
                this.textbox_seqName.Background = Brushes.LightCoral;
                this.button_OK.IsEnabled = false;
                return;
            }

            foreach(var sq in SequenceLibrary.Instance.SEQUENCES.Values)
            {
                // Example: after loading "A", typing "B" while the library holds "B" is rejected,
                // but typing "A" again passes because it matches m_initialName.
                if (sq.Name == newName && newName != m_initialName)
                {
                    this.textbox_seqName.Background = Brushes.LightCoral;
                    this.button_OK.IsEnabled = false;
                    return;
                }
            }
            this.textbox_seqName.Background = m_defaultTextBox.Background;
            if (m_sequence != null)
                m_sequence.Name = this.textbox_seqName.Text;
            this.button_OK.IsEnabled = true;
        }

        /// <summary>
        /// Swaps the selected item with the one above it. The list index is used as a dicSequence
        /// key, so this relies on keys running from 0 upward in list order; the index guard keeps
        /// seqNum - 1 at 0 or more.
        /// </summary>
        private void button_raise_Click(object sender, RoutedEventArgs e)
        {
            if (listbox_sequenceItem.SelectedIndex <= 0)
                return;

            int seqNum = listbox_sequenceItem.SelectedIndex;
            var temp = m_sequence.dicSequence[seqNum];
            m_sequence.dicSequence[seqNum] = m_sequence.dicSequence[seqNum - 1];
            m_sequence.dicSequence[seqNum - 1] = temp;
            // Each item's ID follows its key, so removing by ID removes the row shown.
            m_sequence.dicSequence[seqNum].ID = seqNum;
            m_sequence.dicSequence[seqNum - 1].ID = seqNum - 1;
            // SetSource selects row 0, so the moved item is reselected at its new place; for
            // example moving index 2 up leaves the selection on index 1.
            SetSource(m_sequence);
            listbox_sequenceItem.SelectedIndex = seqNum - 1;
        }

        /// <summary>
        /// Mirror of button_raise_Click that swaps with the item below, skipping when nothing is
        /// selected or the last row is selected so seqNum + 1 stays a valid key.
        /// </summary>
        private void button_lower_Click(object sender, RoutedEventArgs e)
        {
            if (listbox_sequenceItem.SelectedIndex < 0|| listbox_sequenceItem.SelectedIndex == listbox_sequenceItem.Items.Count-1)
                return;

            int seqNum = listbox_sequenceItem.SelectedIndex;
            var temp = m_sequence.dicSequence[seqNum];
            m_sequence.dicSequence[seqNum] = m_sequence.dicSequence[seqNum + 1];
            m_sequence.dicSequence[seqNum + 1] = temp;
            m_sequence.dicSequence[seqNum].ID = seqNum;
            m_sequence.dicSequence[seqNum + 1].ID = seqNum + 1;
            SetSource(m_sequence);
            listbox_sequenceItem.SelectedIndex = seqNum + 1;
        }
    }
}
