/*
 * Wraps a spectrum image loaded from disk as a response-editor source. Its wavelength bounds come
 * from the image, and the middle of that range is the scaling reference. ScaleSpectrum divides a
 * copy of any spectrum by this source's value at that wavelength, and SaveResponse writes the
 * response next to the source file.
 */
using System;
using System.IO;
using System.Windows.Controls;
using MilaVio.Img;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
    internal class ResponseEditorSource_File : IResponseEditorSourceData
    {
        public event EventHandler Updated;

        public RallazoImageProcess Spectrum { get; }

        public double LowBound { get; }

        public double HighBound { get; }

        public string Name
        {
            get
            {
                // Only the file-name part is returned; an empty path gives an empty name without
                // reaching FileInfo.
                if (m_filename.Length > 0)
                    return new FileInfo(m_filename).Name;
                return "";
            }
        }

        public double ScaleCoefficientLambda { get; private set; }

        string m_filename = "";

        public ResponseEditorSource_File(string filename)
        {
            m_filename = filename;
            var image = new RallazoImageProcess();
            // If loading fails, only the coefficient is set to 1; Spectrum stays null and both
            // bounds stay 0.
            if (!image.Load(filename, true))
            {
                ScaleCoefficientLambda = 1d;
                return;
            }
            Spectrum = image;
            LowBound = image.PixelLambdaStart_Angstrom;
            HighBound = image.PixelLambdaEnd_Angstrom;
            // Midpoint of the wavelength range, e.g. 4000 and 7000 Å give 5500 Å.
            ScaleCoefficientLambda = (image.PixelLambdaStart_Angstrom + image.PixelLambdaEnd_Angstrom) / 2d;
        }

        public RallazoImageProcess ScaleSpectrum(RallazoImageProcess spectrum)
        {
            double reference = Spectrum.GetValueForWaveLength(ScaleCoefficientLambda, 0);
            var scaled = new RallazoImageProcess(spectrum);
            scaled.Div(reference);
            return scaled;
        }

        public bool SaveResponse(RallazoImageProcess response, out string filename)
        {
            var file = new FileInfo(m_filename);
            // The extension is replaced by "_IR.fit" in the same folder, e.g. C:\data\star.fits
            // becomes C:\data\star_IR.fit.
            filename = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length) + "_IR.fit";
            return response.Save(filename, true, false);
        }

        public UserControl GetUserControl()
        {
            return new UC_Source_File();
        }
    }
}
