/*
 * Builds a grid that links devices to sequence items. It adds one row per device in the sequence:
 * a label naming the device type, then one unchecked checkbox for each sequence item whose
 * parameters include that device. The sequence is given to the constructor and the grid is built
 * in Window_Initialized, so it shows the sequence as it was when the window was created. Each
 * checkbox carries a gridItem_device pairing the device identifier with the sequence item, and OK
 * and Cancel only set DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Device;
using MilaVio.Common.Tools;

namespace MilaVio.Sequence
{
	public partial class Window_SequenceItemLinkEditor : Window
	{
		private RallazoSequence m_sequence;

		/// <summary>
		/// The sequence is stored before InitializeComponent, which raises Initialized and so runs
		/// Window_Initialized, which reads m_sequence.
		/// </summary>
		public Window_SequenceItemLinkEditor(RallazoSequence SEQUENCE)
		{
			this.m_sequence = SEQUENCE;

			this.InitializeComponent();
		}

		Label CreateLabel(string content)
		{
			return new Label() { Content = content };
		}

		/// <summary>
		/// The gridItem_device in DataContext lets the Checked and Unchecked handlers tell which
		/// device and item a box stands for.
		/// </summary>
		CheckBox CreateCheckBox(bool isChecked, string content, gridItem_device data)
		{
            CheckBox ret = new CheckBox() { IsChecked = isChecked, Content = content, DataContext = data, VerticalAlignment = VerticalAlignment.Center, Padding = new Thickness(2.0) };
            ret.Checked += OnDevParamsChecked;
            ret.Unchecked += OnDevParamsUnchecked;
            
            return ret;
		}

        CheckBox CreateCheckBox(bool isChecked, string content, gridItem_seqItem data)
        {
            CheckBox ret = new CheckBox() { IsChecked = isChecked, Content = content, DataContext = data, VerticalAlignment = VerticalAlignment.Center, Padding = new Thickness(2.0) };
            ret.Checked += OnSeqItemChecked;
            ret.Unchecked += OnSeqItemUnchecked;
            
            return ret;
        }

		/// <summary>
		/// Adds the control to main_grid and places it at the given row and column through the Grid
		/// attached properties.
		/// </summary>
		void AddControl(Control content, Grid gridTarget, int row, int col)
		{
			this.main_grid.Children.Add(content);
			Grid.SetRow(content, row);
			Grid.SetColumn(content, col);
		}

        void Window_Initialized(object sender, EventArgs e)
        {
            // With no sequence the grid keeps whatever the XAML defined.
            if (m_sequence == null)
                return;


            // Row and column definitions are cleared first. A column is added only when a row
            // needs more columns than exist, so the column count follows the widest row.
            this.main_grid.RowDefinitions.Clear();
            this.main_grid.ColumnDefinitions.Clear();
            this.main_grid.RowDefinitions.Add(new RowDefinition());
            this.main_grid.ColumnDefinitions.Add(new ColumnDefinition());


            int row = 0;
            int col = 0;
            foreach (var devId in m_sequence.GetDeviceList())
            {
                this.main_grid.RowDefinitions.Add(new RowDefinition());
                if (this.main_grid.ColumnDefinitions.Count == 0)
                    this.main_grid.ColumnDefinitions.Add(new ColumnDefinition());
                this.AddControl(this.CreateLabel(RallazoEnum<ERallazoDeviceType>.GetEnumName(devId.DeviceType)), main_grid, row, 0);
                // Column 0 holds the device label, so item checkboxes start at column 1; for
                // example a device used by three items fills columns 1 to 3.
                col = 1;
                foreach (SequenceItem seqItem in m_sequence.dicSequence.Values)
                {
                    // Items without parameters for this device are skipped without leaving a gap,
                    // so each row's checkboxes are packed from column 1.
                    if (seqItem.DicDeviceParams.ContainsKey( devId) == true)
                    {
                        if (this.main_grid.ColumnDefinitions.Count <= col)
                            this.main_grid.ColumnDefinitions.Add(new ColumnDefinition());
                        bool ck = false;
                        this.AddControl(this.CreateCheckBox(ck, seqItem.NAME, new gridItem_device(devId, seqItem)), main_grid, row, col++);
                    }
                }
                row++;
            }
        }

        void OnSeqItemChecked(object sender, RoutedEventArgs e)
        {
            CheckBox source = e.OriginalSource as CheckBox;
            if (source == null)
                return;
            
            gridItem_seqItem item = source.DataContext as gridItem_seqItem;


        }

        void OnSeqItemUnchecked(object sender, RoutedEventArgs e)
        {
            CheckBox source = e.OriginalSource as CheckBox;
            if (source == null)
                return;
            gridItem_seqItem item = source.DataContext as gridItem_seqItem;

        }

        void OnDevParamsChecked(object sender, RoutedEventArgs e)
        {
        }

        void OnDevParamsUnchecked(object sender, RoutedEventArgs e)
        {

        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
			this.DialogResult = true;
		}

		private void button_cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

        /// <summary>
        /// Holder for a checkbox tied to a whole sequence item; the parameterless constructor gives
        /// a fresh SequenceItem rather than null.
        /// </summary>
        private class gridItem_seqItem
        {
            public SequenceItem SEQ_ITEM;
            public gridItem_seqItem()
            { 
                this.SEQ_ITEM = new SequenceItem();
            }

            public gridItem_seqItem(SequenceItem p_seqItem)
            { 
                this.SEQ_ITEM = p_seqItem;
            }
        }

        /// <summary>
        /// Holder pairing a device with a sequence item whose parameters include it; the
        /// parameterless constructor pairs DeviceIdentifier.Unknown with a new SequenceItem.
        /// </summary>
        private class gridItem_device
        { 
            public DeviceIdentifier DEVICE_ID;
            public SequenceItem SEQ_ITEM;
             
            public gridItem_device()
            {
                this.DEVICE_ID = DeviceIdentifier.Unknown;
                this.SEQ_ITEM = new SequenceItem();
            }

            public gridItem_device(DeviceIdentifier device_id, SequenceItem sequence_item)
            {
                this.DEVICE_ID = device_id;
                this.SEQ_ITEM = sequence_item;
            }
        }
	}
}
