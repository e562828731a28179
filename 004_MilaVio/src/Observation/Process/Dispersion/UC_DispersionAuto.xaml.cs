/*
 * A WPF control that runs the automatic dispersion computation on an observation's calibrated
 * calibration-object image, plots the intermediate curves and publishes the resulting
 * coefficients. SetSource loads that image from the image library and, when the stored wavelength
 * step uses the automatic method, loads its parameters into ucParams. The run button calls
 * DispersionAuto.EntireProcess and draws the continuum, the corrected spectrum, the dispersion
 * curve, the detection marks and the threshold, then lists the retained lines. The validate button
 * raises CoefficientsChanged with the last run's coefficients. Editing the parameters writes them
 * back into the observation and saves it.
 */
using System;
using System.Windows.Controls;
using MilaVio.Common.Tools;
using System.Diagnostics;
using System.IO;
using System.Windows;
using MilaVio.Img;
using MilaVio.Common.Log;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Filters;
using MilaVio.Common.Conversion;
using MilaVio.Common.Units;

namespace MilaVio.Observation.Process.Dispersion {
    /// <summary>
    /// Logique d'interaction pour UC_DispersionAuto.xaml
    /// </summary>
    public partial class UC_DispersionAuto : UserControl {
        /// <summary>
        /// One row of the retained-lines list; every value is a preformatted string.
        /// </summary>
        public class CLineResultItem {
            public string Index {
                get;
                set;
            }
            public string Pixel {
                get;
                set;
            }
            public string Lambda {
                get;
                set;
            }
            public string Delta {
                get;
                set;
            }
        }

        /// <summary>
        /// Raised by button_validate_Click and relayed by OnCoefChanged to the page that hosts this
        /// control.
        /// </summary>
        public event CalibXCoefChangedEventHandler CoefficientsChanged;

        /// <summary>
        /// Image that is displayed and processed; SetSource and the observation radio button set it
        /// to m_imgCalib.
        /// </summary>
        RallazoImageProcess m_img;

        RallazoObservation OBSERVATION {
            get;
            set;
        }

        RallazoImageProcess m_imgCalib = new RallazoImageProcess();
        RallazoImageProcess m_imgSrc = new RallazoImageProcess();

        DispersionAuto m_respAuto;
        /// <summary>
        /// Replaced by each run; button_validate_Click publishes its TCoeff.
        /// </summary>
        DispersionAutoResults m_results = new DispersionAutoResults();

        double[] m_refLines = new double[0];

        //-------------------------------------------------
        public UC_DispersionAuto() {
            InitializeComponent();
        }

        //--------------------------------------------------
        public void SetSource(RallazoObservation p_inObs) {
            OBSERVATION = p_inObs;

            // Null when the observation has no calibration basket or the library returns no image;
            // the control then stays unset.
            m_imgCalib = GetImage(true);
            if (m_imgCalib == null) {
                return;
            }

            m_img = m_imgCalib;

            m_respAuto = new DispersionAuto(m_img.DATA, new ProcessStepParams_DispersionAuto());

            ProcessStepParams_Dispersion calibXParams = OBSERVATION.ProcessParams.PROCESS_STEP_PARAMS[ERallazoProcessStep.calibWavelength] as ProcessStepParams_Dispersion;
            // In manual mode the parameter panel is not filled and the profile is not drawn.
            if (calibXParams.Method == ProcessStepParams_Dispersion.EMethod_CalibCoef.manual) {
                return;
            }

            ProcessStepParams_DispersionAuto autoParams = calibXParams.MethodParams as ProcessStepParams_DispersionAuto;

            ucParams.SetSource(autoParams);

            UpdateDisplay();
        }

        /// <summary>
        /// The name is built from the observation name, the basket header and the calibrated-copy
        /// step; it is empty when the basket is missing.
        /// </summary>
        string GetImageName(bool p_Calib) {
            string imageName = "";

            RallazoBasket basket = p_Calib ? OBSERVATION.Baskets.GetBasket_CalibObject() : OBSERVATION.Baskets.GetBasket_MainObject();

            if (basket != null) {
                imageName = MilaVio.Observation.Process.Common.RallazoProcessStep.GetFileInfo(OBSERVATION.Name, basket.Header, p_Calib ? ERallazoProcessStep.copyCalibObjectCalibrated : ERallazoProcessStep.copyMainObjectCalibrated, -1).Name;
            }

            return imageName;
        }

        RallazoImageProcess GetImage(bool p_Calib) {
            RallazoImageProcess img = null;

            RallazoBasket basket = p_Calib ? OBSERVATION.Baskets.GetBasket_CalibObject() : OBSERVATION.Baskets.GetBasket_MainObject();

            if (basket != null) {
                RallazoImageLibrary.Instance.GetImage(GetImageName(p_Calib), out img);
            }

            return img;
        }

        //---------------------------------------------------
        private void UpdateDisplay() {
            // Guards against calls before InitializeComponent has finished or before SetSource.
            if (!IsInitialized || OBSERVATION == null) {
                return;
            }

            ucProfil.RemoveAll();
            // The source spectrum uses profile id 1; a run adds curves from id 10 upward, so the
            // ids do not clash.
            ucProfil.SetImage(1, m_img, GetImageName(true));
        }

        // On recoit les coeffs calculés (Normalement de la classe fille uc_dispersionManual)
        // On les envoi à la page dispersion qui gère les actions communes où les classes inscrites en atribut
        private void OnCoefChanged(object sender, CalibXCoefChangedEventArgs args) {
            if (CoefficientsChanged != null) {
                CoefficientsChanged(sender, args);
            }
        }

        private void ShowSpectrum(double[] arData, int id, string header, int brushId) {
            // A copy of m_img carries the data, and its width is set to the array length so the
            // profile spans the whole array.
            RallazoImageProcess imgTemp = new RallazoImageProcess(m_img);
            imgTemp.DATA = arData;
            if (imgTemp.Width != arData.Length) {
                imgTemp.Width = arData.Length;
            }
            ucProfil.SetImage(id, imgTemp, header, brushId);
        }

        private void ShowLineV(int buttonId, double X, double seuil, int id, string header, int brushId) {
            // The marker runs from 0 to ten times seuil. The run passes the negated spectrum
            // maximum, so the marks point downward. buttonId 1 or 2 becomes group -9 or -8.
            ucProfil.SetLine(buttonId - 10, id, new PointD(X, 0), new PointD(X, seuil * 10d), "Lines" + buttonId.ToString() + header, brushId, 1);
        }

        private void ShowLineH(double Y, int id, string header, int brushId) {
            // The line spans from 0 to the wavelength of pixel Width.
            ucProfil.SetLine(-11, id, new PointD(0, Y), new PointD(m_img.GetWaveLengthForPixel(m_img.Width), Y), header, brushId, 1);
        }

        //---------------------------------------------------
        private void button_Run_Click_1(object sender, RoutedEventArgs e) {
            // The list is cleared before the null check, so old results disappear even when
            // nothing can run.
            listview_linesResults.Items.Clear();

            if (m_img == null) {
                return;
            }

            UpdateDisplay();

            ProcessStepParams_DispersionAuto autoParams;
            if (!ucParams.GetParams(out autoParams)) {
                return;
            }

            // EntireProcess fills m_results stage by stage, and the drawing below reads those
            // arrays.
            DispersionAuto.EntireProcess(m_img, autoParams, out m_results);

            uc_coefs.SetSource(m_results.TCoeff);

            label_RMS.Content = m_results.RMS.ToString("G");

            // Incremented for every curve and marker, so each gets its own profile id.
            int countIdForSpectra = 10;

            // Maximum of the raw data, starting from 0; it sets the height of the line markers.
            double dSeuil = 0;
            foreach (var data in m_img.DATA) {
                if (dSeuil < data) {
                    dSeuil = data;
                }
            }

            // The indices are 1-based because Coeff_Polynome fits against pixel+1: pixel 0 is
            // evaluated at x = 1.
            int[] listIndex = new int[m_img.DATA.Length];
            for (int i = 0; i < m_img.DATA.Length; i++) {
                listIndex[i] = i + 1;
            }

            double[] dLambda = DispersionAuto.polynome(listIndex, m_results.TCoeff);

            ShowSpectrum(m_results.Continuum, countIdForSpectra++, "Continuum", 13);
            ShowSpectrum(m_results.SpectreArNeCorrige, countIdForSpectra++, "Spectre Corrige", 12);
            ShowSpectrum(dLambda, countIdForSpectra++, "Dispersion curve", 10);


            for (int i = 0; i < m_results.RaiesDetecteesPix.Length; i++) {
                ShowLineV(1, m_results.RaiesDetecteesPix[i], -dSeuil, countIdForSpectra++, "", 1);
            }

            ShowLineH(m_results.Seuil, countIdForSpectra++, "Seuil", 6);

            for (int i = 0; i < m_results.RaiesDetExploiteesPix.Length; i++) {
                // The retained pixels are stored as pixel+1, so 1 is subtracted to match spectrum
                // coordinates: a stored 101.4 is drawn and listed at 100.4.
                ShowLineV(2, m_results.RaiesDetExploiteesPix[i] - 1, -dSeuil, countIdForSpectra++, "", 4);

                String format = "0.###";

                // Deltas lines up with the retained lines, because Coeff_Polynome builds it from
                // them in the same order.
                listview_linesResults.Items.Add(new CLineResultItem() {
                    Index = (i+1).ToString(),
                    Pixel = (m_results.RaiesDetExploiteesPix[i]-1).ToString(format),
                    Lambda = m_results.RaiesDetExploiteesLam[i].ToString(format),
                    Delta = m_results.Deltas[i].ToString(format)
                });
            }

            // The profile is refreshed once, after all curves and markers have been set.
            ucProfil.uc_image.UpdateProfilDisplay();
        }

        //---------------------------------------------------
        private void radiobutton_srcObs_Checked(object sender, RoutedEventArgs e) {
            // Switches processing back to the observation's calibration image.
            m_img = m_imgCalib;
            UpdateDisplay();
        }

        //-------------------------------------------------
        private void radiobutton_srcFile_Clicked(object sender, RoutedEventArgs e) {
        }

        //--------------------------------------------------
        private void button_validate_Click(object sender, RoutedEventArgs e) {
            if (CoefficientsChanged != null) {
                CoefficientsChanged(this, new CalibXCoefChangedEventArgs(m_results.TCoeff));
            }
        }

        //--------------------------------------------------
        private void button_changeSourceImg_Click(object sender, RoutedEventArgs e) {
        }

        //-------------------------------------------------
        private void button_exportDat_srcSpectrum_Click(object sender, RoutedEventArgs e) {
            // Any exception from the dialog or the write is caught and ignored.
            try {
                if (m_img != null) {
                    string imgName = GetImageName(true);
                    FileInfo fi;                    
                    if (!MilaVio.Common.Tools.RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_DAT, true, imgName, out fi)) {
                        return;
                    }

                    m_img.WriteDatFile(fi);
                }
            }
            catch { ; }
        }

        //---------------------------------------------------
        private void ucParams_ParamsChanged(object sender, EventArgs e) {
            // Invalid parameters, a missing wavelength step or a step of another type return
            // before anything changes.
            ProcessStepParams_DispersionAuto autoParams;
            if (!ucParams.GetParams(out autoParams)) {
                return;
            }

            if (!OBSERVATION.ProcessParams.PROCESS_STEP_PARAMS.ContainsKey(ERallazoProcessStep.calibWavelength)) {
                return;
            }

            ProcessStepParams_Dispersion calibXParams = OBSERVATION.ProcessParams.PROCESS_STEP_PARAMS[ERallazoProcessStep.calibWavelength] as ProcessStepParams_Dispersion;
            if (calibXParams == null) {
                return;
            }

            // Any parameter edit sets the method to automatic, even if it was manual, and then the
            // observation is saved.
            calibXParams.Method = ProcessStepParams_Dispersion.EMethod_CalibCoef.automatic;
            calibXParams.MethodParams = autoParams;

            OBSERVATION.Save();
        }
    }
}
