/*
 * Fits a polynomial that maps pixel position to wavelength, using reference lines the user marks
 * on a column-summed image profile. Init must run first: it binds to a profile view, sets up the
 * plot axis and creates five reference-point rows, each wired back to this control's handlers;
 * SetSource then feeds the summed profile to every row. One row is active at a time, with its edit
 * toggle and the matching plot selection switched on, and in wizard mode finishing a range moves
 * on to the next row. Compute collects the valid rows and fits CalibCoefs, which the coefficient
 * view shows, Validate publishes through EditedValueChanged, and the load and save buttons read
 * and write as one value per line.
 */
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Img;
using MilaVio.Img.OxyTools;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Dispersion
{
	/// <summary>
	/// Interaction logic for UC_ComputePolynomials.xaml
	/// </summary>
	public partial class UC_ComputePolynomials : UserControl
    {
        #region Properties
        /// <summary>
        /// Row colours are picked by row index modulo five, so a sixth row (index 5, 5 % 5 = 0)
        /// reuses the first colour.
        /// </summary>
        private static OxyColor[] m_colorList = new OxyColor[]{ OxyColors.Aquamarine,
                                                                OxyColors.IndianRed,
                                                                OxyColors.Orange,
                                                                OxyColors.Goldenrod,
                                                                OxyColors.DodgerBlue };

        public event CalibXCoefChangedEventHandler EditedValueChanged;

        /// <summary>
        /// Holds the current fit and is shared by compute, load, save, the coefficient view and the
        /// Validate event; it starts empty, so saving before any fit or load writes a file with no
        /// lines.
        /// </summary>
        private double[] CalibCoefs = new double[0];
        /// <summary>
        /// Kept so that rows added after SetSource still receive the current profile.
        /// </summary>
        private double[] m_profil = new double[0];

        private UserControl_WorkshopProfil UCPROFIL { get; set; }

        #endregion


    #region BaseFunctions
        public UC_ComputePolynomials()
        {
            InitializeComponent();
            LoadStrings();
        }

        private void LoadStrings()
        {
            label_title.Content = RallazoStrings.UC_ToolCalibX_labelTitle;

            button_validate.Content = RallazoStrings.Validate;
            button_loadPoly.Header = RallazoStrings.UC_ToolCalibX_buttonLoadPoly;
            button_savePoly.Header = RallazoStrings.UC_ToolCalibX_buttonSavePoly;
            label_pixel.Content      = RallazoStrings.UC_ToolCalibX_labelPixel;
            label_wavelength.Content = RallazoStrings.UC_ToolCalibX_labelWavelength;
            togglebutton_wizard.Content = RallazoStrings.UC_ToolCalibX_buttonWizard;
            button_import.Content       = RallazoStrings.UC_ToolCalibX_buttonImport;
            button_export.Content       = RallazoStrings.UC_ToolCalibX_buttonExport;
            label_order.Content          = RallazoStrings.UC_ToolCalibX_labelOrder;
            togglebutton_spline.Content = RallazoStrings.UC_ToolCalibX_buttonSpline;
            button_compute.Content       = RallazoStrings.UC_ToolCalibX_buttonCompute;
        }

        /// <summary>
        /// A null profile view returns early and leaves the row list untouched, because
        /// button_addLine_Click needs UCPROFIL to reach the plot. Otherwise existing rows are
        /// cleared and five new ones get IDs 0 to 4 before the first is activated.
        /// </summary>
        public void Init(UserControl_WorkshopProfil p_ucProfil)
        {
            UCPROFIL = p_ucProfil;

            if (UCPROFIL == null)
                return;

            UCPROFIL.uc_image.m_plotModel.SetAxis(true);

            uc_coefs.SetSource(CalibCoefs);
            listbox_lineIdf.Items.Clear();
            for (int i = 0; i < 5; ++i)
                button_addLine_Click(null, null);

            SetActiveIdentifierLine(0);
        }

        public void SetSource( RallazoImageProcess img )
        {
            if (img == null)
                return;

            double xAdd, xMul;
            m_profil = img.SumColumns(null, out xAdd, out xMul);

            // Every existing row gets the new profile, and rows created later get it from m_profil
            // in button_addLine_Click.
            foreach (ListBoxItem item in listbox_lineIdf.Items)
            {
                (item.Content as UC_ReferencePoint).SetSource(m_profil);
            }
        }

        /// <summary>
        /// Raised only from the Validate button, carrying the current CalibCoefs array.
        /// </summary>
        private void NotifyEditedValuesChanged()
        {
            if (EditedValueChanged != null)
            {
                EditedValueChanged(this, new CalibXCoefChangedEventArgs(CalibCoefs));
            }
        }
    #endregion

    #region LineIdentifierEvents
        private void OnLineIdfActivated(object sender, LineIdEventArgs e)
        {
            SetActiveIdentifierLine(e.ID);
        }

        /// <summary>
        /// In wizard mode, finishing a range on row n activates row n+1; after the last row the ID
        /// is out of range, so no row stays checked and the plot's edit area is set to an empty
        /// name.
        /// </summary>
        private void OnLineIdfRangeSelected(object sender, LineIdEventArgs e)
        {
            if (WizardEnabled)
                SetActiveIdentifierLine(e.ID + 1);
        }

        private void OnLineIdfValuesChanged(object sender, LineValuesEventArgs e)
        {
            UpdatePolynomialOrder();
        }
    #endregion

    #region InternalFunctions
        /// <summary>
        /// Compute and the order combo are enabled only when at least two rows have a nonzero pixel
        /// or wavelength; the counter starts at -2 so that two such rows bring it to 0. With fewer,
        /// the order resets to the first entry. The IsInitialized guard covers events raised while
        /// the XAML is still loading.
        /// </summary>
        private void UpdatePolynomialOrder()
        {
            if (!IsInitialized)
                return;

            int idf_count = -2;
            foreach (ListBoxItem item in listbox_lineIdf.Items)
            {
                UC_ReferencePoint line = item.Content as UC_ReferencePoint;
                if (line.LINE_IDENTIFIER.WaveLength_µm != 0 || line.LINE_IDENTIFIER.Pixel != 0)
                    ++idf_count;
            }

            if (idf_count < 0)
            {
                combo_order.IsEnabled = false;
                button_compute.IsEnabled = false;
                combo_order.SelectedIndex = 0;
                return;
            }

            combo_order.IsEnabled = true;
            button_compute.IsEnabled = true;
        }

        /// <summary>
        /// Checks the edit toggle of the row whose ID matches and unchecks every other one. Setting
        /// SelectedItem raises listbox_lineIdf_SelectionChanged, which calls back here with the
        /// same ID and finds nothing left to change. The plot edit area is named with the one-based
        /// label given at row creation, so ID 0 becomes "1".
        /// </summary>
        private void SetActiveIdentifierLine(int p_id)
        {
            foreach (ListBoxItem item in listbox_lineIdf.Items)
            {
                UC_ReferencePoint line = item.Content as UC_ReferencePoint;
                if (line.LINE_IDENTIFIER.ID != p_id)
                {
                    if (line.togglebutton_editArea.IsChecked.Value)
                        line.togglebutton_editArea.IsChecked = false;
                }
                else
                {
                    listbox_lineIdf.SelectedItem = item;
                    line.togglebutton_editArea.IsChecked = true;
                }
            }

            if( p_id < listbox_lineIdf.Items.Count && p_id >= 0 )
                UCPROFIL.uc_image.m_plotModel.SetEditAreaActivation((p_id + 1).ToString());
            else
                UCPROFIL.uc_image.m_plotModel.SetEditAreaActivation("");
        }
    #endregion

    #region ControlEvents
        private void button_compute_Click(object sender, RoutedEventArgs e)
        {
            // Combo index 0 means order 1. An order n fit needs at least n+1 valid rows, which the
            // check below enforces.
            int order = combo_order.SelectedIndex + 1;
            List<double> l_lambdal = new List<double>(listbox_lineIdf.Items.Count);
            List<double> l_xl = new List<double>(listbox_lineIdf.Items.Count);
            List<double> l_dsl = new List<double>(listbox_lineIdf.Items.Count);

            foreach (ListBoxItem item in listbox_lineIdf.Items)
            {
                UC_ReferencePoint line = item.Content as UC_ReferencePoint;
                if (line.LINE_IDENTIFIER.IsValid())
                {
                    l_lambdal.Add(line.LINE_IDENTIFIER.WaveLength_µm);
                    // Pixels enter the fit one-based, so pixel 0 is passed as 1, and every point
                    // gets weight 1.0.
                    l_xl.Add(line.LINE_IDENTIFIER.Pixel+1);
                    l_dsl.Add(1.0);
                }
            }

            // sort pixels to have the same lambda sequence
            for (int i = 1; i < l_lambdal.Count; ++i)
                if (l_xl[i] < l_xl[i - 1])
                {
                    // swap lambda
                    double t = l_lambdal[i];
                    l_lambdal[i] = l_lambdal[i - 1];
                    l_lambdal[i - 1] = t;

                    // swap pixels
                    t = l_xl[i];
                    l_xl[i] = l_xl[i - 1];
                    l_xl[i - 1] = t;
                }

            // For example, order 3 with three valid rows gives 3 - 1 = 2 < 3, so an error is
            // logged and the coefficients stay as they were.
            if (l_lambdal.Count - 1 < order)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.UCWT_CalibXCalc_Compute_NotEnoughReference, order), LogLevel.Basic, true);
                return;
            }

            // The array gets five slots whenever it holds fewer, enough for order 4.
            // It is zeroed so that higher terms from an earlier, higher-order fit do not linger.
            if (CalibCoefs.Length < 5)
                CalibCoefs = new double[5];
            for (int i = 0; i < CalibCoefs.Length; ++i)
                CalibCoefs[i] = 0;
            double rms = 0;
            MathLib math = new MathLib();
            bool bRes = true;
            // With the checkbox off, MathLib.fitPoly writes into the existing array and its return
            // value decides whether the view updates. With it on, DispersionAuto.polyfit replaces
            // the array with its result and bRes stays true.
            if (!checkbox_fitMethod.IsChecked.Value)
            {
                bRes = math.fitPoly(l_xl.Count, order, l_xl.ToArray(), l_lambdal.ToArray(), l_dsl.ToArray(), CalibCoefs, ref rms);
            }
            else
            {
                CalibCoefs = DispersionAuto.polyfit(l_xl.ToArray(), l_lambdal.ToArray(), order);
            }

            if (bRes == true)
            {
                uc_coefs.SetSource(CalibCoefs);
            }
        }

        private void togglebutton_spline_Click(object sender, RoutedEventArgs e)
        {
            UpdatePolynomialOrder();
        }

        private void listbox_lineIdf_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes that only deselect carry no added item and are ignored.
            if (e.AddedItems.Count <= 0)
                return;

            UC_ReferencePoint line = (e.AddedItems[0] as ListBoxItem).Content as UC_ReferencePoint;

            SetActiveIdentifierLine(line.LINE_IDENTIFIER.ID);
        }


        private bool WizardEnabled
        {
            get
            {
                return togglebutton_wizard.IsChecked.Value;
            }
        }

        /// <summary>
        /// Turning the wizard on when no row is in edit mode starts at the first row (-1 + 1 = 0);
        /// a row that is already active stays active.
        /// </summary>
        private void togglebutton_wizard_Checked(object sender, RoutedEventArgs e)
        {
            int idx = -1;

            if (!IsInitialized)
                return;

            foreach (ListBoxItem item in listbox_lineIdf.Items)
            {
                UC_ReferencePoint line = item.Content as UC_ReferencePoint;

                if (line.togglebutton_editArea.IsChecked.Value)
                {
                    idx = line.LINE_IDENTIFIER.ID;
                    break;
                }
            }

            if (idx == -1)
                SetActiveIdentifierLine(idx + 1);
        }
    #endregion


        private void button_validate_Click(object sender, RoutedEventArgs e)
        {
            NotifyEditedValuesChanged();
        }

        private void button_import_Click(object sender, RoutedEventArgs e)
        {

        }

        private void button_export_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The file is fully read before CalibCoefs is replaced, so a read failure is logged and
        /// leaves the previous coefficients in place. A file with no parsable lines yields five
        /// zeros. Parsing uses the invariant culture, which matches the save format.
        /// </summary>
        private void button_loadPoly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.IO.FileInfo file = null;
                if (RallazoFileDlg.ShowDialog(true,
                                            RallazoFileDlg.Filter_All,
                                            false,
                                            RallazoRunningContext.Instance.ActiveSession.Folder.FullName + "\\",
                                            out file))
                {
                    string[] retVal = System.IO.File.ReadLines(file.FullName).ToArray();
                    int i = 0;
                    CalibCoefs = new double[5];

                    foreach (string strPoly in retVal)
                    {
                        double val;
                        if (double.TryParse(strPoly, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val))
                        {
                            // Lines that do not parse are skipped, and values beyond the five
                            // slots of an order-4 fit are dropped. Slots the file does not reach
                            // stay 0.
                            if (i < CalibCoefs.Length)
                                CalibCoefs[i++] = val;
                        }
                    }
                    uc_coefs.SetSource(CalibCoefs);
                }
            }
            catch (System.Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.UC_ToolCalibrationX_LoadPoly_LoadFailure, ex.Message), LogLevel.Basic, true);
            }
        }

        /// <summary>
        /// Each coefficient is written on its own line in the invariant culture, so the load button
        /// reads the file back in the same order. The dialog suggests dispersion.txt in the session
        /// folder, and any exception is logged.
        /// </summary>
        private void button_savePoly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.IO.FileInfo file = null;
                if (RallazoFileDlg.ShowDialog(false,
                                            RallazoFileDlg.Filter_All,
                                            true,
                                            RallazoRunningContext.Instance.ActiveSession.Folder + "\\" + "dispersion.txt",
                                            out file))
                {
                    string[] setPolynoms = new string[CalibCoefs.Length];
                    int i = 0;
                    foreach (double dCoeff in CalibCoefs)
                        setPolynoms[i++] = dCoeff.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    System.IO.File.WriteAllLines(file.FullName, setPolynoms);
                }
            }
            catch (System.Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.UCT_CalibrationX_SavePolynom_Error, ex.Message), LogLevel.Basic, true );
            }
        }

        /// <summary>
        /// The new row's ID equals the current row count, so IDs follow list positions while rows
        /// are only appended, and its plot selection is labelled ID+1. Rows start as emission
        /// lines, with Absorption false.
        /// </summary>
        private void button_addLine_Click(object sender, RoutedEventArgs e)
        {
            UC_ReferencePoint newItemContent = new UC_ReferencePoint();
            newItemContent.LINE_IDENTIFIER.ID = listbox_lineIdf.Items.Count;
            newItemContent.SelectionActivated += this.OnLineIdfActivated;
            newItemContent.RangeSelected += this.OnLineIdfRangeSelected;
            newItemContent.ValueModified += this.OnLineIdfValuesChanged;
            newItemContent.Init(new RallazoOxySelection(m_colorList[listbox_lineIdf.Items.Count % m_colorList.Length], (listbox_lineIdf.Items.Count + 1).ToString()), UCPROFIL.uc_image.m_plotModel);
            newItemContent.LINE_IDENTIFIER.Absorption = false;
            ListBoxItem newItem = new ListBoxItem()
            {
                Content = newItemContent
            };
            listbox_lineIdf.Items.Add(newItem);
            newItemContent.SetSource(m_profil);
        }
    }
}
