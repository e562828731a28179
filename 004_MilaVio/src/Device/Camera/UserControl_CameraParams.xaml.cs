/*
 * WPF editor for a CameraParams object held as DataContext, covering exposure, image count,
 * binning and one "defined" checkbox each. SetSource binds the object and RefreshUI copies its
 * values into the controls. After that, each control handler parses its input, writes to
 * CameraParams only when the value actually differs and raises OnParamChanged. Invalid typed input
 * is shown in a warning colour and leaves the parameters unchanged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Win32;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Acquisition;
using MilaVio.Common.Tools;

namespace MilaVio.Device.Camera
{
	/// <summary>
	/// camera params user control 
	/// </summary>
	public partial class UserControl_CameraParams : UserControl, IUserControl_DeviceParams
	{
		/// <summary>
		/// The binning choices are fixed; each value is used for both axes, so 2 shows as "2x2".
		/// </summary>
		private static readonly short[] m_binValues = new short[] { 1, 2, 4, 8 };

		public event EventHandler<IDeviceParams> OnParamChanged;

		// property for easier access to the DataContext
		public CameraParams CAMERA_PARAMS
		{
			get { return DataContext as CameraParams; }
		}

		//---
		public UserControl_CameraParams()
		{
			InitializeComponent();
		}

		private void UserControl_Initialized(object sender, EventArgs e)
		{
			LoadStrings();

			//Load exposures list 
			combobox_exposure_s.Items.Clear();

			// Exposure presets are in seconds, while CameraParams stores milliseconds.
			foreach (var exp_s in new double[] { 0.0, .1, .3, .5, 1, 2, 3, 5, 10, 15, 20, 30, 60, 90, 120, 180, 300, 600 })
			{
				ComboBoxItem comboboxExposureItem_s = new ComboBoxItem()
				{
					Content = exp_s
				};

				combobox_exposure_s.Items.Add(comboboxExposureItem_s);
			}
		}

		private void LoadStrings()
		{
			label_save_exposure.Content = RallazoStrings.Acquisition_UCProtocol_labelExposure;
			label_save_exposureUnit.Content = RallazoStrings.Acquisition_UCProtocol_labelExposureUnit;
			label_count.Content = RallazoStrings.Acquisition_UCProtocol_labelCount;
			label_save_binning.Content = RallazoStrings.Acquisition_UCProtocol_labelBinning;
			label_save_binningUnit.Content = RallazoStrings.Acquisition_UCProtocol_labelBinningUnit;
		}
		


		#region api implementation

		public void SetSource(IDeviceParams deviceParams, bool p_sequenceDef = false)
		{
			DataContext = deviceParams;
			RefreshUI();
		}

		public void SetTarget(IDeviceParams param)
		{

		}

		#endregion

		/// <summary>
		/// Shows the exposure in seconds using the invariant culture, with trailing zeros trimmed
		/// only when there is a decimal point: 1500 ms becomes "1.5", while 10000 ms stays "10"
		/// instead of losing its zero. Each handler is then called right after its checkbox is set
		/// from the same values, so it finds nothing different and neither writes nor notifies.
		/// </summary>
		private void RefreshUI()
		{
			if (CAMERA_PARAMS != null)
			{
				char[] c = { '0', ' ' };
				string sExp = (CAMERA_PARAMS.Exposure_ms / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture);

				if (sExp.Contains("."))
					sExp = sExp.TrimEnd(c);

				combobox_exposure_s.Text = sExp;

				textbox_count.Text = CAMERA_PARAMS.Count.ToString();

				this.checkbox_defExposure.IsChecked = CAMERA_PARAMS.IsDefined_Exposure;
				checkbox_defExposure_Click(null, null);
				this.checkbox_defCount.IsChecked = CAMERA_PARAMS.IsDefined_Count;
				checkbox_defCount_Click(null, null);
				this.checkbox_defBinning.IsChecked = (CAMERA_PARAMS.IsDefined_BinningCol || CAMERA_PARAMS.IsDefined_BinningRow); ;
				checkbox_defBinning_Click(null, null);
			}

			UpdateBinningCapacity();
		}

		public void UpdateBinningCapacity()
		{
			combobox_binning.Items.Clear();

			foreach (short binValue in m_binValues)
			{
				string sLabel = binValue.ToString() + "x" + binValue.ToString();
				// DataContext holds the short itself so the selection handler can unbox it
				// directly; the item whose value equals Binning_Col becomes the selection.
				int newIndex = combobox_binning.Items.Add(new ComboBoxItem() { Content = sLabel, DataContext = binValue });

				if (CAMERA_PARAMS != null)
					if (binValue == CAMERA_PARAMS.Binning_Col)
						combobox_binning.SelectedIndex = newIndex;
			}
		}

		public bool DisplayDeviceName
		{
			get { return (label_deviceName.Visibility != Visibility.Collapsed); }
			set { label_deviceName.Visibility = separator_label.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed; }
		}

		public bool DisplayDefineCheckBox
		{
			get { return (checkbox_defBinning.Visibility != Visibility.Collapsed); }
			set { checkbox_defCount.Visibility = checkbox_defExposure.Visibility = checkbox_defBinning.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed; }
		}

		public bool PreviewMode
		{
			set { }
		}

		private void NotifyParamChanged(object sender, IDeviceParams e)
		{
			if (OnParamChanged != null)
				OnParamChanged(sender, e);
		}

		/// <summary>
		/// An empty string counts as 0 s. A NaN parse result colours the box and keeps the old
		/// exposure. Seconds become whole milliseconds by truncation, so "1.2345" gives 1234 ms.
		/// </summary>
		private void SetExposure(string sExposure)
		{
			if (CAMERA_PARAMS == null)
				return;

			double value = 0;

			if (sExposure.Length > 0)
				value = RallazoConvert.StringToDouble(sExposure);

			if (Double.IsNaN(value))
			{
				combobox_exposure_s.Foreground = Brushes.LightCoral;
				return;
			}

			combobox_exposure_s.Foreground = Brushes.Black;

			int value_ms = (int)(value * 1000.0);

			if (CAMERA_PARAMS.Exposure_ms != value_ms)
			{
				CAMERA_PARAMS.Exposure_ms = value_ms;
				NotifyParamChanged(sender: this, e: CAMERA_PARAMS);
			}
		}

		private void combobox_exposure_s_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (combobox_exposure_s.SelectedItem == null)
				return;

			SetExposure((combobox_exposure_s.SelectedItem as ComboBoxItem).Content.ToString());
		}

		private void combobox_exposure_s_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Clearing the selection as a key is pressed keeps a chosen preset from overriding the
			// text being typed, which KeyUp then parses.
			combobox_exposure_s.SelectedItem = null;
		}

		private void combobox_exposure_s_KeyUp(object sender, KeyEventArgs e)
		{
			SetExposure(combobox_exposure_s.Text);
		}

		private void combobox_binning_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (CAMERA_PARAMS == null)
				return;
			if (combobox_binning.SelectedIndex >= 0 &&
			  (combobox_binning.SelectedItem as ComboBoxItem).Content != null)
			{
				// Both axes always get the same value, and a change on either axis is enough to
				// write and notify.
				short value = (short)(combobox_binning.SelectedItem as ComboBoxItem).DataContext;

				if (CAMERA_PARAMS.Binning_Col != value || CAMERA_PARAMS.Binning_Row != value)
				{
					CAMERA_PARAMS.Binning_Col = CAMERA_PARAMS.Binning_Row = value;
					NotifyParamChanged(sender: this, e: CAMERA_PARAMS);
				}
			}
		}

		private void textbox_count_TextChanged(object sender, TextChangedEventArgs e)
		{
			int value;
			// Text that is not an integer turns the box red and leaves Count unchanged.
			if (!int.TryParse(textbox_count.Text, out value))
			{
				this.textbox_count.Foreground = Brushes.Red;
				return;
			}

			if (CAMERA_PARAMS != null && CAMERA_PARAMS.Count != value)
			{
				CAMERA_PARAMS.Count = value;
				NotifyParamChanged(sender: this, e: CAMERA_PARAMS);
			}

			this.textbox_count.Foreground = Brushes.Black;
		}

		private void checkbox_defExposure_Click(object sender, RoutedEventArgs e)
		{
			if (CAMERA_PARAMS == null)
				return;
			if (CAMERA_PARAMS.IsDefined_Exposure != checkbox_defExposure.IsChecked.Value)
			{
				CAMERA_PARAMS.IsDefined_Exposure = checkbox_defExposure.IsChecked.Value;
				// The checkbox handlers pass null instead of the parameters, so listeners cannot
				// tell which value changed from the event argument.
				NotifyParamChanged(sender: this, e: null);
			}
		}

		private void checkbox_defCount_Click(object sender, RoutedEventArgs e)
		{
			if (CAMERA_PARAMS == null)
				return;
			if (CAMERA_PARAMS.IsDefined_Count != checkbox_defCount.IsChecked.Value)
			{
				CAMERA_PARAMS.IsDefined_Count = checkbox_defCount.IsChecked.Value;
				NotifyParamChanged(sender: this, e: null);
			}
		}

		private void checkbox_defBinning_Click(object sender, RoutedEventArgs e)
		{
			if (CAMERA_PARAMS == null)
				return;

			// The checkbox stands for both binning axes: it counts as checked if either one is
			// defined, and toggling it sets both to the same state.
			if ((CAMERA_PARAMS.IsDefined_BinningCol || CAMERA_PARAMS.IsDefined_BinningRow) != checkbox_defBinning.IsChecked.Value)
			{
				CAMERA_PARAMS.IsDefined_BinningCol = checkbox_defBinning.IsChecked.Value;
				CAMERA_PARAMS.IsDefined_BinningRow = checkbox_defBinning.IsChecked.Value;
				NotifyParamChanged(sender: this, e: null);
			}
		}
	}
}
