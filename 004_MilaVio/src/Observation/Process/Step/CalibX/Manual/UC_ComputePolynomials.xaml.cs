/*
 * Builds a pixel-to-wavelength calibration polynomial from a list of reference lines picked on a
 * summed image profile. Init stores the profile workshop and creates five reference-line controls.
 * SetSource computes the profile and hands it to every line. Each line control reports activation,
 * range selection and value edits back here, which drives which line's edit area is active on the
 * plot and whether fitting is allowed. Compute fits the valid lines and shows CalibCoefs and RMS,
 * but listeners only hear of them when Validate raises EditedValueChanged. Lines and coefficients
 * can also be written to and read from text files.
 */
using MathNet.Numerics.LinearAlgebra;
using OxyPlot;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Img;
using MilaVio.Img.OxyTools;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Calibration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MilaVio.Observation.Process.Step.CalibX.Manual
{
    /// <summary>
    /// Carries a reference line's ID together with the control that raised the event. IDs are the
    /// 0-based list positions assigned in button_addLine_Click.
    /// </summary>
    public class LineIdEventArgs : EventArgs
    {
        public int ID { get; set; }
        public UC_ReferencePoint UC { get; set; }
        public LineIdEventArgs(int p_id, UC_ReferencePoint p_uc)
        {
            ID = p_id;
            UC = p_uc;
        }
    }
    /// <summary>
    /// Pairs a line ID with its LineIdentifierElem; OnLineIdfValuesChanged, its handler here, only
    /// re-runs UpdatePolynomialOrder and does not read either value.
    /// </summary>
    public class LineValuesEventArgs : EventArgs
    {
        public int ID { get; set; }
        public LineIdentifierElem VALUE { get; set; }
        public LineValuesEventArgs(int p_id, LineIdentifierElem p_values)
        {
            ID = p_id;
            VALUE = p_values;
        }
    }
    /// <summary>
    /// Logique d'interaction pour UC_ComputePolynomials.xaml
    /// </summary>
    public partial class UC_ComputePolynomials : UserControl
    {
        //Delegate:
        public event PolynomialCoefChangedEventHandler EditedValueChanged;
        //Properties:
        private static OxyColor[] m_colorList = {   OxyColors.Aquamarine,
                                                    OxyColors.IndianRed,
                                                    OxyColors.Orange,
                                                    OxyColors.Goldenrod,
                                                    OxyColors.DodgerBlue
        };

        //polynomial:
        public double[] CalibCoefs { get; private set; }
        /// <summary>
        /// Fit residual shown beside the coefficients; it stays 0 until a fit runs, and loading
        /// coefficients from a file leaves the previous value in place.
        /// </summary>
        public double RMS { get; private set; }

        //curve:
        private double[] m_curve = new double[0];

        //workshop
        private UserControl_WorkshopProfil Uc_CurveWorkShop { get; set; }

        /// <summary>
        /// CalibCoefs starts empty so the first compute allocates it; LoadStrings must follow
        /// InitializeComponent because the labelled controls exist only after it.
        /// </summary>
        public UC_ComputePolynomials()
        {
            CalibCoefs = new double[0];
            InitializeComponent();
            LoadStrings();
        }
        //#####################################################################################################################
        #region METHODS
        private void LoadStrings()
        {
            groupbox_polynomial.Header = RallazoStrings.UC_ToolCalibX_labelTitle;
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
            button_delLine.Content = RallazoStrings.UC_ToolCalibX_buttonDelLine;
            button_addLine.Content = RallazoStrings.UC_ToolCalibX_buttonAddLine;
            button_save_polynomial.Content = RallazoStrings.UC_ToolCalibX_buttonSavePolynomial;
            button_save_polynomial.ToolTip = RallazoStrings.UC_ToolCalibX_buttonSavePolynomialToLibrary;
        }

        public void Init(UserControl_WorkshopProfil p_ucProfil)
        {
            Uc_CurveWorkShop = p_ucProfil;
            if (Uc_CurveWorkShop == null) return;

            uc_coefs.SetSource(CalibCoefs, RMS);
            
            listbox_lineIdf.Items.Clear();
            for (int i = 0; i < 5; i++)
                button_addLine_Click(null, null);

            SetActiveIdentifierLine(0);
        }

        /// <summary>
        /// The column sum of the image becomes the profile each existing line searches; lines added
        /// later receive it in button_addLine_Click. A null image keeps the previous profile.
        /// </summary>
        public void SetSource(RallazoImageProcess img)
        {
            if (img == null) return;
            m_curve = img.SumColumns(null, out _, out _);

            foreach (var o in listbox_lineIdf.Items)
            {
                (((ListBoxItem)o).Content as UC_ReferencePoint).SetSource(m_curve);
            }
        }
        private void NotifyEditedValuesChanged()
        {
            // Raised only from button_validate_Click, so a new fit alone reaches no listener.
            if (EditedValueChanged != null) EditedValueChanged(this, new CalibXCoefChangedEventArgs(CalibCoefs, RMS));
        }
        #endregion
        //#####################################################################################################################
        #region BUTTONS
        private void SetActiveIdentifierLine(int p_id)
        {
            // Turns on the edit toggle of the line whose ID matches and off for every other one.
            // Setting SelectedItem to a different item raises listbox_lineIdf_SelectionChanged,
            // which calls back here with the same ID.
            foreach (ListBoxItem item in listbox_lineIdf.Items)
            {
                UC_ReferencePoint uc = (item.Content as UC_ReferencePoint);
                if (uc.LINE_IDENTIFIER.ID != p_id)
                {
                    if (uc.togglebutton_editArea.IsChecked.Value)
                        uc.togglebutton_editArea.IsChecked = false;
                }
                else
                {
                    listbox_lineIdf.SelectedItem = item;
                    uc.togglebutton_editArea.IsChecked = true;
                }
            }

            // Plot edit areas are labelled from 1, matching the label given in
            // button_addLine_Click, so ID 0 activates area "1". IDs outside the list, such as
            // Count after the wizard steps past the last line, pass an empty label instead.
            if (p_id < listbox_lineIdf.Items.Count && p_id >= 0)
                Uc_CurveWorkShop.uc_display_curve.OxyplotModel.SetEditAreaActivation((p_id + 1).ToString());
            else
                Uc_CurveWorkShop.uc_display_curve.OxyplotModel.SetEditAreaActivation("");
        }

        private void button_compute_Click(object sender, RoutedEventArgs e)
        {
            // The first entry of combo_order stands for order 1, so SelectedIndex 0 gives a linear
            // fit.
            int order = combo_order.SelectedIndex + 1;

            List<double> wavelen = new List<double>(listbox_lineIdf.Items.Count);
            List<double> pixel = new List<double>(listbox_lineIdf.Items.Count);
            List<double> weight = new List<double>(listbox_lineIdf.Items.Count);

            foreach (var o in listbox_lineIdf.Items)
            {
                UC_ReferencePoint uc = ((ListBoxItem)o).Content as UC_ReferencePoint;

                if (uc.LINE_IDENTIFIER.IsValid())
                {
                    wavelen.Add(uc.LINE_IDENTIFIER.WaveLength);
                    // Fit abscissas are Pixel + 1, so a line at Pixel 0 enters the fit as x = 1
                    // and the coefficients apply to that shifted numbering.
                    pixel.Add(uc.LINE_IDENTIFIER.Pixel + 1);
                    weight.Add(1);
                }
            }

            // One pass of adjacent swaps, moving wavelength and pixel together so pairs stay
            // matched and carrying the largest pixel to the end; for example pixels [3,1,2] become
            // [1,2,3]. The weights need no swap since all are 1.
            for (int i = 1; i < wavelen.Count; i++)
            {
                if (pixel[i] < pixel[i - 1])
                {
                    double tmp = wavelen[i];
                    wavelen[i] = wavelen[i - 1];
                    wavelen[i - 1] = tmp;

                    tmp = pixel[i];
                    pixel[i] = pixel[i - 1];
                    pixel[i - 1] = tmp;
                }
            }

            // A fit of order n needs at least n+1 points: order 2 with two valid lines gives 1 <
            // 2, which logs the error and returns with the coefficients untouched.
            if ((wavelen.Count - 1) < order)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.UCWT_CalibXCalc_Compute_NotEnoughReference, order), LogLevel.Basic);
                return;
            }

            // The array is allocated whenever it lacks room for order 4, the highest offered by
            // combo_order. Every later fit clears it first, so terms above the chosen order stay
            // zero.
            if (CalibCoefs.Length < 5) CalibCoefs = new double[5];
            for (int i = 0; i < CalibCoefs.Length; i++) CalibCoefs[i] = 0;

            double rms = 0;
            MathLib matlib = new MathLib();

            #region manual
            bool ok = true;
            // Unchecked, MathLib.fitPoly fills CalibCoefs in place with unit weights and its
            // result decides whether the display is refreshed. Checked, CalibX_auto.polyfit
            // replaces the array and RMS comes from RallazoMath, leaving ok true.
            if (checkbox_fitMethod.IsChecked.Value == false)
            {
                ok = matlib.fitPoly(wavelen.Count, order, pixel.ToArray(), wavelen.ToArray(), weight.ToArray(),
                    CalibCoefs, ref rms);
                RMS = rms;
            }
            #endregion
            #region alglib
            else
            {
                double[] x = pixel.ToArray();
                double[] y = wavelen.ToArray();

                CalibCoefs = CalibX_auto.polyfit(x, y, order);
                RMS = RallazoMath.RMS(CalibCoefs, x, y, order);
            }
            #endregion

            // Only the coefficient display is refreshed; button_validate_Click is what passes the
            // result on.
            if (ok) uc_coefs.SetSource(CalibCoefs, RMS);
        }

        private void togglebutton_spline_Click(object sender, RoutedEventArgs e)
        {
            UpdatePolynomialOrder();
        }

        private void OnLineIdfActivated(object sender, LineIdEventArgs e)
        {
            SetActiveIdentifierLine(e.ID);
        }

        private void OnLineIdfRangeSelected(object sender, LineIdEventArgs e)
        {
            // In wizard mode, finishing the range of line n moves on to line n+1; after the last
            // line this gives an ID past the list, so no line stays active.
            if (WizardEnabled)
                SetActiveIdentifierLine(e.ID + 1);
        }

        private void OnLineIdfValuesChanged(object sender, LineValuesEventArgs e)
        {
            UpdatePolynomialOrder();
        }

        /// <summary>
        /// Counts lines with a nonzero pixel or wavelength, starting from -2, so fitting is enabled
        /// once at least two lines hold data. Two such lines give 0 and enable it; one line gives
        /// -1, disables it and resets the order to linear. This check is looser than IsValid, so
        /// compute can still reject the lines.
        /// </summary>
        private void UpdatePolynomialOrder()
        {
            // Handlers can run before the XAML content has finished loading, when the combo box
            // and button cannot yet be used.
            if (!IsInitialized) return;

            int minOrder = -2;

            foreach (var o in listbox_lineIdf.Items)
            {
                UC_ReferencePoint uc = (((ListBoxItem)o)).Content as UC_ReferencePoint;
                
                if (uc.LINE_IDENTIFIER.WaveLength != 0 || uc.LINE_IDENTIFIER.Pixel != 0)
                   minOrder++;
            }

            if (minOrder >= 0)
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

        private void listbox_lineIdf_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection change with no added item, such as a pure deselection, leaves the active
            // line as it is.
            if (e.AddedItems.Count > 0)
            {
                UC_ReferencePoint uc = (((ListBoxItem)e.AddedItems[0])).Content as UC_ReferencePoint;
                
                SetActiveIdentifierLine(uc.LINE_IDENTIFIER.ID);
            }
        }

        bool WizardEnabled => togglebutton_wizard.IsChecked.Value;

        private void togglebutton_wizard_Checked(object sender, RoutedEventArgs e)
        {
            int maxId = -1;
            if (!IsInitialized) return;

            //select first active ref_point
            foreach (var o in listbox_lineIdf.Items)
            {
                UC_ReferencePoint uc = (((ListBoxItem)o)).Content as UC_ReferencePoint;
                if (uc.togglebutton_editArea.IsChecked.Value)
                {
                    maxId = uc.LINE_IDENTIFIER.ID;
                    break;
                }
            }

            if (maxId == -1) SetActiveIdentifierLine(maxId + 1);
        }

        private void button_validate_Click(object sender, RoutedEventArgs e)
        {
            NotifyEditedValuesChanged();
        }

        /// <summary>
        /// Reads the format written by button_export_Click: the first two lines are headers and
        /// each later line fills the line control at the same position, adding controls when the
        /// file has more rows. Controls past the file's rows keep their values. Any exception is
        /// logged rather than thrown.
        /// </summary>
        private void button_import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileInfo fi;
                if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false, RallazoRunningContext.Instance.Session.Folder.FullName, out fi)) return;

                //read file
                int read_cnt = 0;
                List<string> lines = new List<string>(10);
                foreach (var line in File.ReadLines(fi.FullName))
                {
                    read_cnt++;
                    // Skips the count line and the column header line.
                    if (read_cnt <= 2) continue;
                    lines.Add(line);
                }

                for (int i = 0; i < lines.Count; i++)
                {
                    //create new line
                    if (i >= listbox_lineIdf.Items.Count)
                        button_addLine_Click(this, null);

                    UC_ReferencePoint uc = ((listbox_lineIdf.Items[i] as ListBoxItem).Content as UC_ReferencePoint);
                    if (uc != null)
                    {
                        LineIdentifierElem line_ident = uc.LINE_IDENTIFIER;
                        string[] elems = lines[i].Split(';');
                        // Rows with fewer than four fields leave that line unchanged.
                        if (elems.Length >= 4)
                        {
                            line_ident.Pixel = RallazoConvert.StringToDouble(elems[0]);
                            line_ident.WaveLength = RallazoConvert.StringToDouble(elems[1]);
                            // The third field is 0 for absorption and 1 for emission, the inverse
                            // flag of Absorption, matching what export writes.
                            line_ident.Absorption = (elems[2] == "0");
                            line_ident.Enabled = (elems[3] == "1");
                            uc.UpdateUI();
                            if (elems.Length >= 6)
                            {
                                double sel_min = RallazoConvert.StringToDouble(elems[4]);
                                double sel_max = RallazoConvert.StringToDouble(elems[5]);
                                // Saved range bounds are applied only when they strictly enclose
                                // the pixel: pixel 100 with 95;105 is accepted, while 100;105 is
                                // ignored and the current selection stays.
                                if (sel_min < line_ident.Pixel && sel_max > line_ident.Pixel)
                                {
                                    uc.OXYSEL.MIDDLE_AREA_START_POINT = new DataPoint(sel_min, 0);
                                    uc.OXYSEL.AREA_END_POINT = new DataPoint(sel_max, 0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.UC_ToolCalibrationX_LoadPoly_LoadFailure, ex.Message), LogLevel.Basic);
            }
        }

        /// <summary>
        /// Writes a count line and a column header, then one semicolon row per line in list order
        /// with the emission and active flags as 0 or 1 and the selection bounds from the plot
        /// selection. button_import_Click reads the same layout back.
        /// </summary>
        private void button_export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileInfo fi;
                if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_All, false, RallazoRunningContext.Instance.Session.Folder.FullName + @"\", out fi)) return;

                using (StreamWriter file = new StreamWriter(fi.FullName, false))
                {
                    file.WriteLine($"Calibration lines:{listbox_lineIdf.Items.Count}");
                    file.WriteLine("pixel;wavelength;emission;active;ui_start;ui_end");
                    for (int i = 0; i < listbox_lineIdf.Items.Count; i++)
                    {
                        UC_ReferencePoint uc = ((listbox_lineIdf.Items[i] as ListBoxItem).Content as UC_ReferencePoint);
                        if (uc != null)
                        {
                            LineIdentifierElem line_ident = uc.LINE_IDENTIFIER;
                            string str = $"{line_ident.Pixel};{line_ident.WaveLength};{(line_ident.Absorption ? 0 : 1)};" +
                                $"{(line_ident.Enabled ? 1 : 0)};{uc.OXYSEL.MIDDLE_AREA_START_POINT.X};{uc.OXYSEL.AREA_END_POINT.X}";
                            file.WriteLine(str);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.UC_ToolCalibrationX_LoadPoly_LoadFailure, ex.Message), LogLevel.Basic);
            }
        }

        /// <summary>
        /// Reads coefficients one per line into a fresh five-slot array, so earlier values never
        /// carry over. RMS is not read from the file and keeps its last value.
        /// </summary>
        private void button_loadPoly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false, RallazoRunningContext.Instance.Session.Folder.FullName + @"\", out FileInfo fi))
                {
                    int cnt = 0;
                    CalibCoefs = new double[5];
                    foreach (var line in File.ReadLines(fi.FullName))
                    {
                        // Lines that do not parse are skipped. Values past the five slots of an
                        // order-4 fit are dropped, and slots the file does not reach stay 0.
                        if (double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value) && cnt < CalibCoefs.Length)
                            CalibCoefs[cnt++] = value;
                    }
                    uc_coefs.SetSource(CalibCoefs, RMS);
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.UC_ToolCalibrationX_LoadPoly_LoadFailure, ex.Message), LogLevel.Basic);
            }
        }

        private void button_savePoly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog opens on dispersion.txt in the session folder.
                if (RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_All, true, RallazoRunningContext.Instance.Session.Folder?.ToString() + @"\" + "dispersion.txt", out FileInfo fi))
                {
                    // One invariant-culture value per line in array order, the layout
                    // button_loadPoly_Click parses. Before any fit CalibCoefs is empty and the
                    // file is written with no lines.
                    string[] lines = new string[CalibCoefs.Length];
                    int cnt = 0;
                    foreach (var val in CalibCoefs)
                        lines[cnt++] = val.ToString(CultureInfo.InvariantCulture);

                    File.WriteAllLines(fi.FullName, lines);
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.UCT_CalibrationX_SavePolynom_Error, ex.Message), LogLevel.Basic);
            }
        }

        /// <summary>
        /// The new line's ID is the current count, read before the item is added, so IDs stay equal
        /// to list positions as long as lines are removed only from the end. Plot colours cycle
        /// through the five entries of m_colorList: the sixth line, at count 5, gets Aquamarine
        /// again. Needs Init to have set the workshop, whose plot model is passed to the line.
        /// </summary>
        private void button_addLine_Click(object sender, RoutedEventArgs e)
        {
            UC_ReferencePoint uc = new UC_ReferencePoint();
            uc.LINE_IDENTIFIER.ID = listbox_lineIdf.Items.Count;
            uc.SelectionActivated += OnLineIdfActivated;
            uc.RangeSelected += OnLineIdfRangeSelected;
            uc.ValueModified += OnLineIdfValuesChanged;
            uc.Init(new RallazoOxySelection(m_colorList[listbox_lineIdf.Items.Count % m_colorList.Length], (listbox_lineIdf.Items.Count + 1).ToString()), Uc_CurveWorkShop.uc_display_curve.OxyplotModel);
            // New lines start as emission lines.
            uc.LINE_IDENTIFIER.Absorption = false;

            ListBoxItem item = new ListBoxItem { Content = uc };
            listbox_lineIdf.Items.Add(item);
            // Gives the line the current profile, which is empty until SetSource has run.
            uc.SetSource(m_curve);
        }

        private void button_delLine_Click(object sender, RoutedEventArgs e)
        {
            // Only the last line is removed and at least one always remains, which keeps the IDs
            // contiguous from 0.
            if (listbox_lineIdf.Items.Count > 1)
                listbox_lineIdf.Items.Remove(listbox_lineIdf.Items[listbox_lineIdf.Items.Count - 1]);
        }

        private void button_save_polynomial_Click(object sender, RoutedEventArgs e)
        {
          // Passes the current coefficients and RMS with an empty name and blocks until the
          // library window closes.
          Window_PolynomialCalibrationLibrary win = new Window_PolynomialCalibrationLibrary();
          win.SetNewPolynomial(CalibCoefs, RMS, "");
          win.ShowDialog();
        }
        #endregion
    }
}
