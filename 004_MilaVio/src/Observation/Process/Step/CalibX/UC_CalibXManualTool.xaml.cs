/*
 * Provides the manual wavelength-calibration panel for one observation. SetContext finds the
 * stacked image of the calibration object, loads it, and hands it to both the calibration tool and
 * the profile view. Coefficient changes from the tool enable or disable the Apply button and are
 * passed on to listeners. Apply calibrates a copy of the loaded spectrum with the tool's
 * coefficients and adds the result as a second curve.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Observation.Common;
using MilaVio.Observation.Basket;

using MilaVio.Img;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using System.IO;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibXManualTool.xaml
    /// </summary>
    public partial class UC_CalibXManualTool : UserControl
    {
        private RallazoObservation OBSERVATION { get; set; }
        private RallazoImageProcess m_spectrum = null;

        public event PolynomialCoefChangedEventHandler CoefficientsChanged;

        #region API
        public UC_CalibXManualTool()
        {   
            this.InitializeComponent();
            // Links the calibration tool to the profile view it works with.
            this.ucToolCalib.Init(this.ucProfil);
        }

        public void SetContext(UiContext_Observation context, Object not_used)
        {
            OBSERVATION = context.Observation;
            // The profile is cleared before any early return, so a context without a usable image
            // leaves the view empty.
            this.ucProfil.RemoveAll();

            if (OBSERVATION == null)
            {
                return;
            }

            RallazoBasket basket = OBSERVATION.Baskets.GetBasket_CalibObject();
            if (basket == null)
            {
                return;
            }
            FileInfo refStack;
            // Echelle observations are handled only with an eShel process and use the stacked file
            // of the context's order. Other observations use order -1.
            if (OBSERVATION.Process.ProcessIdentifier.IsEchelle())
            {
                if (!(OBSERVATION.Process is ObsProcess_eShel))
                {
                    return;
                }
                refStack = new FileInfo(OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.stack, -1, context.Order.Order));
                
            }
            else
            {
                refStack = new FileInfo(OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.stack, -1, -1));
            }
            
            RallazoImageLibrary.Instance.GetImage(refStack.FullName, out m_spectrum);
            if (m_spectrum == null)
            {
                return;
            }

            this.ucToolCalib.SetSource(m_spectrum);
            this.ucProfil.SetCurve(1, m_spectrum, refStack.Name, 0);
        }

        public void Refresh()
        {
            
        }
        #endregion

        #region UTILITY
        private void OnCoefChanged(object sender, CalibXCoefChangedEventArgs args)
        {
            // Apply is enabled only for a non-empty coefficient array whose first value is
            // nonzero; for example {0, 1.2} disables it.
            if (args.Coefs.Length != 0 && args.Coefs[0] != 0)
            {
                this.button_apply.IsEnabled = true;
            }
            else
            {
                this.button_apply.IsEnabled = false;
            }
            if (this.CoefficientsChanged != null)
            {
                this.CoefficientsChanged(sender, args);
            }
        }
        #endregion

        #region INTERFACE EVENT
        private void Button_apply_Click(object sender, RoutedEventArgs e)
        {
            // Calibration runs on a copy, so m_spectrum stays uncalibrated and each Apply starts
            // again from the same source.
            RallazoImageProcess waveCalibrated = new RallazoImageProcess();
            waveCalibrated.CopyFrom(m_spectrum);
            if (ProcessStepCalibX.CalibrateX(waveCalibrated, this.ucToolCalib.CalibCoefs, false, new RallazoLogger()))
            {
                this.ucProfil.AddSpectrum(waveCalibrated, 20, "Calibrated", true);
            }
        }
        #endregion
    }
}
