/*
 * Shows one observation's stacked calibration spectrum in a profile view and lets the user work
 * out an X calibration polynomial on it with a calibration tool. The constructor links the tool to
 * the profile view. SetObservation must be called before Apply, because it loads the spectrum that
 * both the tool and the apply step use. Run and GetCalibrationCoefficients report whatever
 * coefficients and RMS the tool holds at that moment. RunFinished passes the success flag on to
 * listeners.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using MilaVio.Img;
using MilaVio.Spectrum.Calibration;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Common.Units;

namespace MilaVio.Observation.Process.Step.CalibX.Manual
{
	/// <summary>
	/// Logique d'interaction pour UC_CalibXManual.xaml
	/// </summary>
	public partial class UC_CalibXManualTool : System.Windows.Controls.UserControl, IUI_Calibration
    {
        #region attributes

        /// <summary>
        /// Set on every call to SetObservation, including to null. Its Process and Params are read
        /// when the spectrum file is found and when the ADU unit is chosen.
        /// </summary>
        private RallazoObservation  OBSERVATION { get; set; }
        /// <summary>
        /// The stacked spectrum loaded from the image library. It is shared by the tool, the
        /// profile curve and the apply step.
        /// </summary>
        private RallazoImageProcess m_spectrum = null;
        #endregion
        #region event methods

        public event EventHandler<bool> RunFinished;
        public event PolynomialCoefChangedEventHandler CoefficientsChanged;

        #endregion
        #region constructors

        public UC_CalibXManualTool()
        {
            InitializeComponent();
            ucToolCalib.Init(ucProfil);
        }

        #endregion
        #region public methods

        /// <summary>
        /// The order argument only matters for echelle processes; other processes always ask for
        /// the stack file with order -1.
        /// </summary>
        public void SetObservation(RallazoObservation observation, int order = -1)
        {
            OBSERVATION = observation;
            // The profile is cleared before any early return, so a null observation, a missing
            // calibration basket or an image that won't load each leave an empty view.
            ucProfil.RemoveAll();

            if (OBSERVATION == null)
                return;
            RallazoBasket basket = OBSERVATION.Baskets.GetBasket_CalibObject();
            if (basket == null)
                return;

            FileInfo fInfo;
            if(OBSERVATION.Process.ProcessIdentifier.IsEchelle())
            {
                // An echelle identifier on a process that isn't ObsProcess_eShel stops here, after
                // the view has been cleared.
                if (!(OBSERVATION.Process is ObsProcess_eShel))
                    return;
                fInfo = new FileInfo(OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.stack, -1, order));
            }
            else
            {
                fInfo = new FileInfo(OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.stack, -1, -1));
            }
            RallazoImageLibrary.Instance.GetImage(fInfo.FullName, out m_spectrum);
            if (m_spectrum == null)
                return;

            ucToolCalib.SetSource(m_spectrum);
            
            // The curve's unit follows the process setting: Raw when KeepRawAduLevel is true,
            // otherwise Calibrated.
            ucProfil.SetCurve(1, m_spectrum, fInfo.Name, 0, (OBSERVATION.Process.Params.KeepRawAduLevel)?EAduUnit.Raw:EAduUnit.Calibrated);
        }

        public void Refresh()
        {
            
        }

        #endregion
        #region private methods

        /// <summary>
        /// Apply is enabled only when at least one coefficient exists and the first one is
        /// non-zero. For example, {0, 1.2} keeps Apply disabled, while {4000, 1.2} enables it.
        /// </summary>
        void OnCoefChanged(object sender, CalibXCoefChangedEventArgs args)
        {
            if (args.Coefs.Length != 0 && args.Coefs[0] != 0)
                button_apply.IsEnabled = true;
            else
                button_apply.IsEnabled = false;
            if (CoefficientsChanged != null)
                CoefficientsChanged(sender, args);
        }

        private void Button_apply_Click(object sender, RoutedEventArgs e)
        {
            // CalibrateX works on a new image filled by CopyFrom from m_spectrum, not on the
            // object that the tool and the first curve were given. If it succeeds, that result is
            // added to the profile as an extra "Calibrated" curve.
            RallazoImageProcess spectrum = new RallazoImageProcess();
            spectrum.CopyFrom(m_spectrum);
            if (ProcessStepCalibX.CalibrateX(spectrum, ucToolCalib.CalibCoefs, false, new RallazoLogger()))
                ucProfil.AddSpectrum(spectrum, 20, "Calibrated", EAduUnit.Unknown, true);
        }

        /// <summary>
        /// The coefficients and RMS are fetched only to get the success flag; listeners receive
        /// only that flag.
        /// </summary>
        public void Run()
        {
            double[] coefs;
            double rms;
            bool success= GetCalibrationCoefficients(out coefs, out rms);
            if (RunFinished != null)
            {
                RunFinished(this, success);
            }
        }

        public bool GetCalibrationCoefficients(out double[] coefficients, out double rms)
        {
            coefficients = this.ucToolCalib.CalibCoefs;
            rms = this.ucToolCalib.RMS;
            // Success means the tool holds a non-empty coefficient array. The RMS is passed
            // through as is, whatever its value.
            return coefficients.Length != 0;
        }
        #endregion
    }
}
