/*
 * Lets the user mark reference spectral lines on a column-summed profile and fits a
 * pixel-to-wavelength polynomial from them. Init binds the control to a workshop chart and creates
 * five UC_ReferencePoint rows. SetSource pushes the profile to every row, and rows added later
 * receive it too. Row events decide which row's chart selection is editable and whether computing
 * is enabled. Compute collects the valid rows into pixel/wavelength pairs, fits CalibCoefs and RMS
 * and displays them, but only the validate button raises EditedValueChanged. Rows can be exported
 * to or imported from a semicolon file, and coefficients saved or loaded as one value per line.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Img;
using MilaVio.Img.OxyTools;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using OxyPlot;

namespace MilaVio.Observation.Process.Step.CalibX
{
	/// <summary>
	/// Interaction logic for UC_ComputePolynomials.xaml
	/// </summary>
	public partial class UC_ComputePolynomials : UserControl
	{
		/// <summary>
		/// Colours are picked by row index modulo five, so the sixth row (index 5, 5 % 5 = 0)
		/// reuses the first colour.
		/// </summary>
		private static OxyColor[] m_colorList = { OxyColors.Aquamarine, OxyColors.IndianRed, OxyColors.Orange, OxyColors.Goldenrod, OxyColors.DodgerBlue };

		/// <summary>
		/// Empty until computed or loaded; a fitPoly compute and loadPoly both leave five slots,
		/// with slots above the chosen order set to 0.
		/// </summary>
		public double[] CalibCoefs { get; private set; }
		public double RMS { get; private set; }
		private UserControl_WorkshopProfil Uc_CurveWorkShop { get; set; }
		public event PolynomialCoefChangedEventHandler EditedValueChanged;

        #region private memebers

        /// <summary>
        /// Empty until SetSource runs, so rows created by Init before any image is set receive an
        /// empty array from button_addLine_Click.
        /// </summary>
        double[] m_curve = new double[] { };    // Spectrum data saved for all reference point 

		private void LoadStrings()
		{
			label_title.Content = RallazoStrings.UC_ToolCalibX_labelTitle;
			button_validate.Content = RallazoStrings.Validate;
			button_loadPoly.Header = RallazoStrings.UC_ToolCalibX_buttonLoadPoly;
			button_savePoly.Header = RallazoStrings.UC_ToolCalibX_buttonSavePoly;
			label_pixel.Content = RallazoStrings.UC_ToolCalibX_labelPixel;
			label_wavelength.Content = RallazoStrings.UC_ToolCalibX_labelWavelength;
			togglebutton_wizard.Content = RallazoStrings.UC_ToolCalibX_buttonWizard;
			button_import.Content = RallazoStrings.UC_ToolCalibX_buttonImport;
			button_export.Content = RallazoStrings.UC_ToolCalibX_buttonExport;
			label_order.Content = RallazoStrings.UC_ToolCalibX_labelOrder;
			togglebutton_spline.Content = RallazoStrings.UC_ToolCalibX_buttonSpline;
			button_compute.Content = RallazoStrings.UC_ToolCalibX_buttonCompute;
		}
		#endregion

		#region public methods
		/// <summary>
		/// CalibCoefs is set before InitializeComponent so it is not null when Init later passes it
		/// to uc_coefs.
		/// </summary>
		public UC_ComputePolynomials()
		{
			CalibCoefs = new double[]{};

			InitializeComponent();
			LoadStrings();
		}

		/// <summary>
		/// Must run before any row is added, because button_addLine_Click reads the workshop's plot
		/// model; with a null workshop no rows are created.
		/// </summary>
		public void Init(UserControl_WorkshopProfil p_ucProfil)
		{
			Uc_CurveWorkShop = p_ucProfil;

			if(null == Uc_CurveWorkShop)
			{
				
                return; 
			}

			uc_coefs.SetSource(CalibCoefs, RMS);

            // Create 5 default reference points
            listbox_lineIdf.Items.Clear();
            for (int i = 0; i < 5; i++)
            {
                // Null sender and args are acceptable because the handler uses neither; each call
                // gives the new row an ID equal to its index, 0 to 4.
                button_addLine_Click(null, null);
            }

            // Activation of the first spectral line
            SetActiveIdentifierLine(0);
		}

		/// <summary>
		/// Sums the image columns into a one-dimensional profile, discards the average and
		/// deviation, and hands the same array to every row; a null image leaves the previous
		/// profile in place.
		/// </summary>
		public void SetSource(RallazoImageProcess img)
		{
			if(null == img)
			{ 
				return; 
			}

			// Stock raw data of the  main target only
			double avg, stedv;
			m_curve = img.SumColumns(null, out avg, out stedv);

			// Use it for each line identifier
			foreach (ListBoxItem item in listbox_lineIdf.Items)
			{
				UC_ReferencePoint uc = item.Content as UC_ReferencePoint;
				uc.SetSource(m_curve);
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Only the validate button calls this, so a compute alone does not reach subscribers; the
		/// event args carry the CalibCoefs array itself.
		/// </summary>
		private void NotifyEditedValuesChanged()
		{
			if(null != EditedValueChanged)
			{ 
				EditedValueChanged(this, new CalibXCoefChangedEventArgs(CalibCoefs, RMS)); 
			}
		}
		
		/// <param name="p_id"> Identifier of the curve area into workshop (chart) </param>
		private void SetActiveIdentifierLine(int p_id)
		{
			// Activation and deactivation of each line (if needed) of the identifier
			foreach(ListBoxItem item in listbox_lineIdf.Items)
			{
				UC_ReferencePoint uc = item.Content as UC_ReferencePoint;
				// Rows are matched by LINE_IDENTIFIER.ID, which equals the list index because
				// button_addLine_Click assigns the current count; the matching row is selected and
				// switched on, and every other row is switched off.
				if(uc.LINE_IDENTIFIER.ID != p_id) 
				{ 
					if(uc.togglebutton_editArea.IsChecked.Value) { uc.togglebutton_editArea.IsChecked = false; }
				}
				else
				{
					listbox_lineIdf.SelectedItem = item;
					uc.togglebutton_editArea.IsChecked = true;
				}
			}

			// Apply the changes on WorkShop
			if (p_id < listbox_lineIdf.Items.Count && p_id >= 0)
			{
				// The chart selection is named ID + 1, the same label button_addLine_Click gives
				// it, so id 0 activates selection "1"; ids outside the list pass String.Empty.
				Uc_CurveWorkShop.uc_display_curve.OxyplotModel.SetEditAreaActivation((p_id + 1).ToString());
			}
			else
			{
				Uc_CurveWorkShop.uc_display_curve.OxyplotModel.SetEditAreaActivation(String.Empty);
			}
		}
		#endregion

		#region events
		/// <summary>
		/// Combo index 0 means order 1, a straight line. Only rows passing IsValid contribute, and
		/// order n needs n + 1 of them: for example, order 3 needs four valid rows, otherwise an
		/// error is logged and the coefficients are left as they were.
		/// </summary>
		private void button_compute_Click(object sender, RoutedEventArgs e)
		{
			// Order of the polynome
			int calibX_polynomialOrder = combo_order.SelectedIndex+1;

			/*
			 * At least one pair (pixel, wavelength) is required 
			 * to fix the first coefficient => IsValid() 
			 */
			List<double> waveLenghtList = new List<double>(listbox_lineIdf.Items.Count);
			List<double> pixelList = new List<double>(listbox_lineIdf.Items.Count);
			// Every weight is 1, so fitPoly treats all points equally.
			List<double> weightList = new List<double>(listbox_lineIdf.Items.Count);
			// Using the list of identified spectral lines
			foreach (ListBoxItem item in listbox_lineIdf.Items)
			{
				UC_ReferencePoint uc = item.Content as UC_ReferencePoint;
				if(true == uc.LINE_IDENTIFIER.IsValid())
				{
					waveLenghtList.Add(uc.LINE_IDENTIFIER.WaveLength);
					// + 1 because the source image start at pixel 1, but our array start at pixel 0
					pixelList.Add(uc.LINE_IDENTIFIER.Pixel + 1);	
					weightList.Add(1);
				}
			}
			// Sort result
			for(int b = 1; b < waveLenghtList.Count; b++)
			{
				// One pass over adjacent pairs swaps any pair whose pixels are out of order,
				// moving wavelength and pixel together so each pair stays matched; pixels 30, 10,
				// 20 become 10, 30, 20 and then 10, 20, 30.
				if(pixelList[b] < pixelList[b - 1])
				{
					double swap1 = waveLenghtList[b];
					waveLenghtList[b] = waveLenghtList[b-1];
					waveLenghtList[b-1] = swap1;

					double swap2 = pixelList[b];
					pixelList[b] = pixelList[b - 1];
					pixelList[b - 1] = swap2;
				}
			}

			if(waveLenghtList.Count - 1 < calibX_polynomialOrder)
			{
				RallazoLogger.LogError(
					String.Format(RallazoStrings.UCWT_CalibXCalc_Compute_NotEnoughReference, 
					calibX_polynomialOrder), LogLevel.Basic, true); 
				return; // Don't have enough identifier to compute a polynom of order POLY_ORDER
			}

			// Data Preparation
			if (CalibCoefs.Length < 5)
			{
				// Coefficients are zeroed before the fit so slots above the chosen order read 0;
				// fitPoly writes into this same array.
				CalibCoefs = new double[5];
			}
			
			for (int i = 0; i < CalibCoefs.Length; i++)
			{
				CalibCoefs[i] = 0;
			}

			double rms_tmp = 0;
			MathLib fitter = new MathLib();
			bool result = true;

			// Unchecked uses MathLib.fitPoly, whose return value decides whether the result is
			// shown; checked uses CalibX_auto.polyfit, which replaces CalibCoefs and leaves result
			// true.
			if(!checkbox_fitMethod.IsChecked.Value)
			{
				result = fitter.fitPoly(waveLenghtList.Count, 
									calibX_polynomialOrder,
									pixelList.ToArray(), 		// Serie de x-coord  
									waveLenghtList.ToArray(),  	// Serie de y-coord 
									weightList.ToArray(),  		// All weight are equal
									CalibCoefs, 
									ref rms_tmp);
				RMS = rms_tmp;
			}
			else
			{

				double[] x = pixelList.ToArray();
				double[] y = waveLenghtList.ToArray();
				CalibCoefs = CalibX_auto.polyfit(x, y, calibX_polynomialOrder);
				// RMS is computed by RallazoMath.RMS from the new coefficients against the same
				// pixel/wavelength points.
				RMS = RallazoMath.RMS(CalibCoefs,x,y,calibX_polynomialOrder);	

			}

			// When fitPoly reports failure, the display keeps its old values, but CalibCoefs has
			// already been zeroed and RMS overwritten.
			if(result)
			{
				uc_coefs.SetSource(CalibCoefs, RMS);
			}
		}

		private void togglebutton_spline_Click(object sender, RoutedEventArgs e)
		{
			UpdatePolynomialOrder();
		}

		private void OnLineIdfActivated(object sender, LineIdEventArgs e)	// Click on header
		{
			SetActiveIdentifierLine(e.ID);
		}

		/// <summary>
		/// In wizard mode, finishing a range on row n moves editing to row n + 1; after the last
		/// row no row matches and the chart gets an empty selection name.
		/// </summary>
		private void OnLineIdfRangeSelected(object sender, LineIdEventArgs e)	// New Selection of lambda/pixel range
		{
			if(WizardEnabled)
			{
				SetActiveIdentifierLine(e.ID + 1);
			}	
		}

		private void OnLineIdfValuesChanged(object sender, LineValuesEventArgs e)
		{

			UpdatePolynomialOrder();
		}

		private void UpdatePolynomialOrder()
		{
			if(!IsInitialized) 
			{ 
				return;
			}

			// Starts at -2, so compute is enabled only with at least two rows that have a nonzero
			// wavelength or pixel (two such rows give 0). This test ignores Enabled and needs only
			// one of the two values, unlike IsValid; when disabled, the order resets to index 0.
			int validCount = -2;
			foreach (ListBoxItem item in listbox_lineIdf.Items)
			{
				UC_ReferencePoint uc = item.Content as UC_ReferencePoint;
				if(uc.LINE_IDENTIFIER.WaveLength != 0 || uc.LINE_IDENTIFIER.Pixel != 0)
				{
					validCount++;
				}
			}

			if(validCount >= 0)
			{
				combo_order.IsEnabled = true;
				button_compute.IsEnabled = true;
			}
			else
			{
				combo_order.IsEnabled = false;
				button_compute.IsEnabled = false;
				combo_order.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Picking a row in the list makes its chart selection the active editable one.
		/// </summary>
		private void listbox_lineIdf_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				ListBoxItem item = e.AddedItems[0] as ListBoxItem;
                UC_ReferencePoint uc = item.Content as UC_ReferencePoint;
				SetActiveIdentifierLine(uc.LINE_IDENTIFIER.ID);
			}
		}

		private bool WizardEnabled { get { return togglebutton_wizard.IsChecked.Value; } }
		/// <summary>
		/// Turning the wizard on with no row in edit mode starts editing at row 0; a row that is
		/// already active is kept.
		/// </summary>
		private void togglebutton_wizard_Checked(object sender, RoutedEventArgs e)
		{
			int activeID = -1;
            if (!IsInitialized) { return; }

			foreach (ListBoxItem item in listbox_lineIdf.Items)
			{
				UC_ReferencePoint uc = item.Content as UC_ReferencePoint;
				if(uc.togglebutton_editArea.IsChecked.Value)
				{
					activeID = (uc as UC_ReferencePoint).LINE_IDENTIFIER.ID;
					break;
				}
			}

			if(activeID == -1)
			{
				SetActiveIdentifierLine(activeID +1);
			}
		}

		private void button_validate_Click(object sender, RoutedEventArgs e)
		{
			NotifyEditedValuesChanged();
		}

		/// <summary>
		/// Reads the layout written by button_export_Click: two header lines are skipped, then each
		/// line fills one row as pixel;wavelength;emission;active, optionally followed by
		/// ui_start;ui_end.
		/// </summary>
		private void button_import_Click(object sender, RoutedEventArgs e)
		{
			try	// Exception while reading file
			{
				FileInfo file;
                if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false, RallazoRunningContext.Instance.Session.Folder.FullName + "\\", out file))
				{ 
					return; 
				}

				// Remove the 2 first line
				int i = 0;
				List<string> ignoredFirstLine = new List<string>(10);
				foreach (string textData in File.ReadLines(file.FullName))
				{
					i++;
					// Counter values 1 and 2 are the two header lines.
					if (2 < i) { ignoredFirstLine.Add(textData); }
				}

				for(i = 0; i < ignoredFirstLine.Count; i++)
				{
					if(i >= listbox_lineIdf.Items.Count)
					{ 
						// Rows are added when the file has more entries than the list; rows beyond
						// the file's entries keep their current values.
						button_addLine_Click(this, null); // adding missing UC_INPUT
					}

					UC_ReferencePoint uc = (listbox_lineIdf.Items[i] as ListBoxItem).Content as UC_ReferencePoint;
					if(null != uc)
					{
						LineIdentifierElem data = uc.LINE_IDENTIFIER;
						string[] inputLine = ignoredFirstLine[i].Split(';');
						// Lines with fewer than four fields leave that row unchanged.
						if(4 <= inputLine.Length)
						{
							data.Pixel = RallazoConvert.StringToDouble(inputLine[0]);
							data.WaveLength = RallazoConvert.StringToDouble(inputLine[1]);
							// Field 2 holds emission, so "0" sets Absorption to true; any text
							// other than "1" in field 3 disables the row.
							data.Absorption = ("0" == inputLine[2]);
                            data.Enabled = ("1" == inputLine[3]);
							uc.UpdateUI();

							if (6 <= inputLine.Length)
							{
								// Only the X of each selection bound comes from the file; Y is set
								// to 0.
								uc.OXYSEL.START = new DataPoint(RallazoConvert.StringToDouble(inputLine[4]), 0);
								uc.OXYSEL.END = new DataPoint(RallazoConvert.StringToDouble(inputLine[5]), 0);								
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Any exception stops the import at that point, and rows already filled keep their
				// new values.
				RallazoLogger.LogError(String.Format(RallazoStrings.UC_ToolCalibrationX_LoadPoly_LoadFailure, ex.Message), LogLevel.Basic, true);
			}
		}

		/// <summary>
		/// Writes the count line, the column line, then one line per row; emission is written as 0
		/// for absorption and 1 otherwise, which is the value import reads back.
		/// </summary>
		private void button_export_Click(object sender, RoutedEventArgs e)
		{
			try	// Exception while writing file
			{
                FileInfo file;
                if (RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_All, false, RallazoRunningContext.Instance.Session.Folder.FullName + "\\", out file))
				{
					using (StreamWriter f = new StreamWriter(file.FullName, false))
					{
						// Create file headers
						f.WriteLine(String.Format("Calibration lines:{0}",listbox_lineIdf.Items.Count));
						f.WriteLine("pixel;wavelength;emission;active;ui_start;ui_end");

						// Write data
						foreach (ListBoxItem item in listbox_lineIdf.Items)
						{
							UC_ReferencePoint uc = (item.Content as UC_ReferencePoint);
							if(null != uc)
							{
								LineIdentifierElem data = uc.LINE_IDENTIFIER;
								// Numbers use the current culture, while import parses them
								// through RallazoConvert.
								string dataToWrite 	= String.Format("{0};{1};{2};{3};{4};{5}", 
														data.Pixel, 
														data.WaveLength, 
														(data.Absorption ? 0 : 1), 
														(data.Enabled ? 1 : 0),
														uc.OXYSEL.START.X,
														uc.OXYSEL.END.X );
								f.WriteLine(dataToWrite);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.UC_ToolCalibrationX_LoadPoly_LoadFailure, ex.Message), LogLevel.Basic, true);
			}
		}

		private void button_loadPoly_Click(object sender, RoutedEventArgs e)
		{
			try	// Exception while reading file
			{
                FileInfo file;
                if (RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false, RallazoRunningContext.Instance.Session.Folder.FullName + "\\", out file))
				{
					int i = 0;
					// A fresh five-slot array replaces the previous coefficients; RMS keeps its
					// last value and is shown with them.
					CalibCoefs = new double[5];
					foreach(string textData in File.ReadLines(file.FullName))
					{	
						double dataConverted;
						// Non-numeric lines are skipped; values beyond the five slots of an
						// order-4 fit are ignored, and unread coefficients stay 0.
						if(double.TryParse(textData, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dataConverted))
						{
							if(i < CalibCoefs.Length) { CalibCoefs[i] = dataConverted; ++i; }
						}
					}
					uc_coefs.SetSource(CalibCoefs, RMS);
				}
			}
			catch(Exception ex)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.UC_ToolCalibrationX_LoadPoly_LoadFailure,ex.Message), LogLevel.Basic, true);
			}
		}

		/// <summary>
		/// Writes each coefficient on its own line in invariant culture, the form
		/// button_loadPoly_Click parses back; the dialog proposes dispersion.txt in the session
		/// folder.
		/// </summary>
		private void button_savePoly_Click(object sender, RoutedEventArgs e)
		{
			try	// Exception while writing file
			{
				// Ask for file
                FileInfo file;
                if (RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_All, true, RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\dispersion.txt", out file))
				{
					// Format data
					string[] textData = new string[CalibCoefs.Length];

					int i = 0;
					foreach(double value in CalibCoefs)
					{
						textData[i++] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
					}

					// Write Data
					File.WriteAllLines(file.FullName, textData);
				}
			}
			catch(Exception ex)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.UCT_CalibrationX_SavePolynom_Error, ex.Message), LogLevel.Basic, true);
			}
		}

		/// <summary>
		/// Each new row gets an ID equal to its list index and a chart selection labelled ID + 1
		/// with a colour from m_colorList, and SetActiveIdentifierLine relies on both.
		/// Uc_CurveWorkShop must already be set by Init.
		/// </summary>
		private void button_addLine_Click(Object sender, RoutedEventArgs e)
		{
            // Generation of the reference point
            UC_ReferencePoint item = new UC_ReferencePoint();
			item.LINE_IDENTIFIER.ID = listbox_lineIdf.Items.Count;
			item.SelectionActivated += OnLineIdfActivated;
			item.RangeSelected += OnLineIdfRangeSelected;
			item.ValueModified += OnLineIdfValuesChanged;
			item.Init(new RallazoOxySelection(m_colorList[listbox_lineIdf.Items.Count % m_colorList.Length],(listbox_lineIdf.Items.Count +1).ToString()),Uc_CurveWorkShop.uc_display_curve.OxyplotModel);
            // New rows start as emission, although LineIdentifierElem defaults to absorption.
            item.LINE_IDENTIFIER.Absorption = false;

            // Integration of the generated reference point to the list box
            ListBoxItem lbitem = new ListBoxItem() { Content = item };
			listbox_lineIdf.Items.Add(lbitem);

			// If curve data has been computed, send curve data to the new reference point
			item.SetSource(m_curve);
		}
		#endregion
	}

	#region Inner class
	/// <summary>
	/// A pixel or wavelength of 0 counts as unset; IsValid requires both to be set and the row to
	/// be enabled.
	/// </summary>
	public class LineIdentifierElem
	{
		public int ID = -1;
		public double Pixel = 0;
		public double WaveLength = 0;
        public double fwhm = 0;
		public bool Absorption = true;
        public bool Enabled = true;
        public bool IsValid()
		{
            return (Enabled && Pixel != 0 && WaveLength != 0);
		}
	}
	#endregion

	#region Event Classes
	public class CalibXCoefChangedEventArgs : EventArgs
	{
		public double[] Coefs = new double[] { };
		public double RMS = Double.NaN;
		
		/// <summary>
		/// Keeps the passed array reference, so a later fitPoly compute that zeroes and refills a
		/// five-slot CalibCoefs also changes Coefs already handed out.
		/// </summary>
		public CalibXCoefChangedEventArgs(double[] coefficients, double rms)
		{
			Coefs = coefficients;
			RMS = rms;
		}
	}
	#endregion
}
