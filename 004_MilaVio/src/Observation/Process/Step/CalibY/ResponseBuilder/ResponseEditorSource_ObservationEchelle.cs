/*
 * Exposes a processed echelle observation as a response-editor source whose spectra are kept per
 * order instead of as one image. The constructor reloads the echelleCalibIR result and averages
 * the middle order's spectrum. GetSpectrum looks orders up in the Object1 results, and
 * SaveResponse asks the user where to write the FITS response. Bounds are fixed at 0 and Spectrum
 * is null.
 */
using System;
using System.IO;
using System.Windows.Controls;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
    public class ResponseEditorSource_ObservationEchelle : IResponseEditorSourceData
    {
        public RallazoObservation Observation { get; private set; }

        /// <summary>
        /// Null when the observation is null or its process is not an ObsProcess_eShel; GetSpectrum
        /// then returns false instead of throwing.
        /// </summary>
        public ObsProcess_eShel Process => Observation?.Process as ObsProcess_eShel;

        public bool UseCustomParameters { get; set; }

        public double LowBound => 0d;

        public double HighBound => 0d;

        public RallazoImageProcess Spectrum => null;

        public event EventHandler Updated;

        public string Name => Observation.Name;

        double m_scale_coefficient = 1d;

        public ResponseEditorSource_ObservationEchelle(RallazoObservation observation)
        {
            Observation = observation;
            // Non-echelle processes leave the coefficient at 1.
            if (Observation.Process.ProcessIdentifier.IsEchelle())
            {
                var param = Observation.Process.Params as ProcessParams_Echelle;
                // If the Calibration1 result cannot be reloaded, the coefficient stays at 1.
                if (!Observation.Process.LoadProcessedImage(ProcessExecContext.GetContext(ERallazoProcessStep.echelleCalibIR, BasketImageId.GetId(BasketId.Calibration1, -1)), false))
                    return;

                // Integer middle order, e.g. orders 30 to 55 give 42.
                int order = (param.Orders.Max + param.Orders.Min) / 2;
                if (GetSpectrum(order, out RallazoImageProcess spectrum))
                {
                    var stats = new RallazoImageStats<double>(spectrum);
                    stats.Compute();
                    m_scale_coefficient = stats.Average;
                }
            }
        }

        public bool GetSpectrum(int order, out RallazoImageProcess spectrum)
        {
            spectrum = null;
            var dic = Process?.ResultsEshel?.DicBasketOrderSpectrum;
            // Returns false when there are no results, Object1 is absent or the order has no
            // spectrum; spectrum is then null.
            if (dic == null || !dic.ContainsKey(BasketId.Object1) || !dic[BasketId.Object1].ContainsKey(order))
                return false;

            spectrum = dic[BasketId.Object1][order];
            return true;
        }

        public RallazoImageProcess ScaleSpectrum(RallazoImageProcess spectrum)
        {
            return null;
        }

        public bool SaveResponse(RallazoImageProcess response, out string filename)
        {
            var basket = Observation.Baskets.GetBasket_MainObject();
            // Uses the same suggested-path rule as the long-slit source, but takes the name from
            // the echelleCalibIR step.
            var file = new FileInfo(Observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.echelleCalibIR, -1, -1));
            filename = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
            if (Observation.Process.UseSubfolderForTemporaryFiles)
                filename = file.Directory.Parent.FullName + "\\" + filename;
            else
                filename = file.Directory.FullName + "\\" + filename;

            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_FITS, true, filename, out FileInfo selected))
                return false;

            filename = selected.Name;
            return response.Save(selected, true, true);
        }

        public UserControl GetUserControl()
        {
            // The control receives this source so it can read the observation from it.
            var control = new UC_Source_eShel();
            control.Init(this);
            return control;
        }
    }
}
