/*
 * Builds a response-editor source from a processed long-slit observation. Its spectrum comes from
 * the calibrated result the process can reload, or else from the process's final file, and the
 * bounds and name follow from that spectrum and observation. ScaleSpectrum brings another spectrum
 * to this one's level at a reference wavelength, and SaveResponse proposes a path from the
 * observation's calibration file and lets the user pick the FITS file.
 */
using System;
using System.IO;
using System.Windows.Controls;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
    internal class ResponseEditorSource_Observation : IResponseEditorSourceData
    {
        public event EventHandler Updated;

        public RallazoImageProcess Spectrum { get; }

        public double LowBound { get; }

        public double HighBound { get; }

        public string Name { get; }

        public RallazoObservation Observation { get; private set; }

        double m_scale_coefficient { get; }

        /// <summary>
        /// Reference wavelength in Å. It starts at 4500, and ScaleSpectrum overwrites it when it
        /// lies outside the overlap.
        /// </summary>
        public double ScaleCoefficientLambda { get; set; } = 4500d;

        public ResponseEditorSource_Observation(RallazoObservation observation)
        {
            Observation = observation;
            try
            {
                // Alpy600 and Lisa processes are both handled through ObsProcess_Alpy600. Types
                // other than these and Uvex leave every property unset and Name null.
                if (Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Alpy600 || Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Lisa)
                {
                    var process = Observation.Process as ObsProcess_Alpy600;
                    // The in-memory result is preferred after the calibIR step reloads; the final
                    // file on disk is read only when that load fails.
                    if (Observation.Process.LoadProcessedImage(ProcessExecContext.GetContext(ERallazoProcessStep.calibIR), false))
                    {
                        Spectrum = process.ResultsAlpy.SpectrumObject;
                    }
                    else
                    {
                        var finalFile = process.FindFinalFile();
                        if (finalFile != null)
                        {
                            Spectrum = new RallazoImageProcess();
                            Spectrum.Load(finalFile.FullName, true);
                        }
                    }
                    // If neither path produced a spectrum, this read throws. The catch below logs
                    // it, the bounds stay 0 and Name stays null.
                    LowBound = Spectrum.PixelLambdaStart_Angstrom;
                    HighBound = Spectrum.PixelLambdaEnd_Angstrom;
                    m_scale_coefficient = Spectrum.GetValueForWaveLength(ScaleCoefficientLambda, 0);
                    Name = Observation.Name;
                }
                else if (Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Uvex)
                {
                    var process = Observation.Process as ObsProcess_Uvex;
                    if (Observation.Process.LoadProcessedImage(ProcessExecContext.GetContext(ERallazoProcessStep.calibIR), false))
                    {
                        Spectrum = process.ResultsUVEX.SpectrumObject;
                    }
                    else
                    {
                        var finalFile = process.FindFinalFile();
                        if (finalFile != null)
                        {
                            Spectrum = new RallazoImageProcess();
                            Spectrum.Load(finalFile.FullName, true);
                        }
                    }
                    LowBound = Spectrum.PixelLambdaStart_Angstrom;
                    HighBound = Spectrum.PixelLambdaEnd_Angstrom;
                    m_scale_coefficient = Spectrum.GetValueForWaveLength(ScaleCoefficientLambda, 0);
                    Name = Observation.Name;
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("Response editor failure: " + e.Message);
            }
        }

        public RallazoImageProcess ScaleSpectrum(RallazoImageProcess spectrum)
        {
            // Overlap of the two wavelength ranges, e.g. 3800–7200 Å and 4000–7500 Å give
            // 4000–7200 Å.
            double low = Math.Max(Spectrum.PixelLambdaStart_Angstrom, spectrum.PixelLambdaStart_Angstrom);
            double high = Math.Min(Spectrum.PixelLambdaEnd_Angstrom, spectrum.PixelLambdaEnd_Angstrom);
            // Outside the overlap, the reference moves to its midpoint and stays there for later
            // calls.
            if (ScaleCoefficientLambda < low || ScaleCoefficientLambda > high)
                ScaleCoefficientLambda = (high + low) / 2d;

            double reference = Spectrum.GetValueForWaveLength(ScaleCoefficientLambda, 0);
            // Dividing the copy by input/reference makes it equal to this source's value at the
            // reference wavelength. For example, input 20 and source 10 give a ratio of 2, so the
            // copy reads 10 there.
            double ratio = spectrum.GetValueForWaveLength(ScaleCoefficientLambda, 0) / reference;
            var scaled = new RallazoImageProcess(spectrum);
            scaled.Div(ratio);
            return scaled;
        }

        public bool SaveResponse(RallazoImageProcess response, out string filename)
        {
            var basket = Observation.Baskets.GetBasket_MainObject();
            var file = new FileInfo(Observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.calibIR, -1, -1));
            // The suggested path is the calibIR output name without its extension. It goes in the
            // parent folder when temporary files are kept in a subfolder.
            filename = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
            if (Observation.Process.UseSubfolderForTemporaryFiles)
                filename = file.Directory.Parent.FullName + "\\" + filename;
            else
                filename = file.Directory.FullName + "\\" + filename;

            // Cancelling the dialog returns false, and filename still holds the suggested path.
            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_FITS, true, filename, out FileInfo selected))
                return false;

            // Only the chosen name is reported back, not its folder.
            filename = selected.Name;
            return response.Save(selected, true, false);
        }

        public UserControl GetUserControl()
        {
            var control = new UC_Source_Alpy();
            control.SetSource(Observation);
            return control;
        }
    }
}
