/*
 * Each test builds small images or spectra in memory, writes them as FITS files to a per-test
 * temporary folder, and reads them back through the same image classes to check pixels, sizes and
 * header keys. Ramp gives every pixel a distinct value, so a pixel's origin can be read off its
 * value after a crop or rotation. Spectrum builds a one-row image whose pixel i lies at start +
 * i·step. The response-curve test reaches internal types and an out parameter through reflection.
 */
using FITS;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Algorithms.AutomaticCalibration.Process;
using MilaVio.Algorithms.CMOS;
using MilaVio.Common.Log;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Img.OxyTools;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Step.CalibY.ResponseBuilder;
using MilaVio.Spectrum.Calibration;
using MilaVio.Spectrum.Lines;
using OxyPlot;
using OxyPlot.WindowsForms;
using Xunit;

namespace Privito.Tests
{
    /// <summary>
    /// The image and spectrum tools of the main window (FITS viewer, rotate folder, cropping,
    /// CMOS correction, wavelength calibration, charts) on FITS files written here.
    /// </summary>
    public class ImagesAndSpectraTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder, and
        /// Dispose removes it.
        /// </summary>
        readonly string m_dir = Directory.CreateTempSubdirectory("privito_img").FullName;

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        string PathOf(string name)
        {
            return Path.Combine(m_dir, name);
        }

        /// <summary>
        /// Pixels are stored row by row, and pixel i holds 100 + i. In a 6×4 ramp, column 2 of row
        /// 1 is at index 1·6 + 2 = 8, so it holds 108.
        /// </summary>
        static RallazoImageAcq Ramp(int width, int height)
        {
            RallazoImageAcq image = new RallazoImageAcq();
            image.Init(width, height);
            for (int i = 0; i < image.DATA.Length; i++)
                image.DATA[i] = 100 + i;
            return image;
        }

        [Fact]
        public void FitViewer_ListsTheHdusAndLoadsTheSelectedOne()
        {
            string file = PathOf("two.fit");
            Assert.True(Ramp(4, 3).Save(file, true));
            RallazoImageAcq second = Ramp(2, 2);
            second.DATA[3] = 7;
            // With the third argument true, the 2×2 image is appended after the first one; the two
            // headers read back at 499 show this.
            Assert.True(second.Save(file, true, true));

            Assert.True(FitsReader.LoadHeaders(file, out List<FitsHeader> headers));
            Assert.Equal(2, headers.Count);
            RallazoImageProcess image = new RallazoImageProcess();
            // HDU 2 is selected, counting from 1. It holds the 2×2 ramp 100..103 with its last
            // pixel set to 7.
            Assert.True(image.Load(file, 2, true));
            Assert.Equal(new double[] { 100, 101, 102, 7 }, image.DATA);
        }

        [Fact]
        public void RotateFolder_SavesTheImageTurnedWithItsAxesSwapped()
        {
            string file = PathOf("rot.fit");
            RallazoImageAcq source = Ramp(4, 3);
            Assert.True(source.Save(file, true));

            // as the main window's "Rotate FITS folder" does for each file
            RallazoImageAcq im = new RallazoImageAcq();
            Assert.True(im.Load(file, true));
            // Rotate_270 returns only the pixels. Width and height must be swapped by hand,
            // otherwise the turned pixels would be saved in the 4×3 shape.
            im.DATA = im.Rotate_270();
            int x = im.Width;
            im.Width = im.Height;
            im.Height = x;
            Assert.True(im.Save(file, true, false));

            RallazoImageAcq rotated = new RallazoImageAcq();
            Assert.True(rotated.Load(file, true));
            Assert.Equal(3, rotated.Width);
            Assert.Equal(4, rotated.Height);
            // the other way from Rotate_90: column c of row r comes from row (2 - c), column r of the source
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 3; c++)
                    Assert.Equal(source.GetAtUnsafe(r, 2 - c), rotated.GetAtUnsafe(c, r));
        }

        [Fact]
        public void Crop_KeepsTheAreaAndRecordsItsOffset()
        {
            string file = PathOf("crop.fit");
            RallazoImageAcq image = Ramp(6, 4);
            // The bounds are inclusive. Columns 2..4 and rows 1..2 of the 6-wide ramp give 108–110
            // and 114–116.
            Assert.True(image.Crop(new RallazoAreaInt() { Left = 2, Right = 4, Bottom = 1, Top = 2 }));
            Assert.True(image.Save(file, true));

            RallazoImageAcq cropped = new RallazoImageAcq();
            Assert.True(cropped.Load(file, true));
            Assert.Equal(3, cropped.Width);
            Assert.Equal(2, cropped.Height);
            Assert.Equal(new[] { 108, 109, 110, 114, 115, 116 }, cropped.DATA);
            // CROP_X is recorded as 3 for a Left of 2, one more than the zero-based column.
            Assert.True(cropped.m_header.GetKey("CROP_X", out int crop_x));
            Assert.Equal(3, crop_x);
        }

        [Fact]
        public void Crop_AgainAddsItsOffsetToTheRecordedOne()
        {
            RallazoImageAcq image = Ramp(6, 4);
            Assert.True(image.Crop(new RallazoAreaInt() { Left = 2, Right = 5, Bottom = 0, Top = 3 }));
            // The second crop works on the 4-column result of the first. DATA[0] = 103 is original
            // column 2 + 1, and CROP_X grows from 3 to 3 + 1 = 4.
            Assert.True(image.Crop(new RallazoAreaInt() { Left = 1, Right = 3, Bottom = 0, Top = 3 }));
            Assert.Equal(103, image.DATA[0]);
            Assert.True(image.m_header.GetKey("CROP_X", out int crop_x));
            Assert.Equal(4, crop_x);
        }

        [Fact]
        public void Crop_OfAColourImageCropsItsColourPlanesUpToTheLastColumnAndRow()
        {
            RallazoImageAcq image = Ramp(6, 4);
            // The red plane gets the same ramp as DATA, so after the crop the two must still
            // match. Right = 5 and Top = 3 reach the last column and row of the 6×4 image.
            image.COLOR_LAYER.Alloc(24);
            for (int i = 0; i < 24; i++)
                image.COLOR_LAYER.LAYER_RED[i] = 100 + i;
            Assert.True(image.Crop(new RallazoAreaInt() { Left = 2, Right = 5, Bottom = 1, Top = 3 }));
            Assert.Equal(image.DATA, image.COLOR_LAYER.LAYER_RED);
        }

        [Fact]
        public void CmosCorrection_ReplacesATelegraphPixelByTheMedianOfItsNeighbours()
        {
            RallazoImageAcq image = new RallazoImageAcq();
            image.Init(5, 5);
            Array.Fill(image.DATA, 100);
            // Index 12 is the centre of the 5×5 image. The median of its eight neighbours, all
            // 100, is 100.
            image.DATA[12] = 1000;

            Assert.True(CMOSTelegraphCorrection.CMED(image, 3, out RallazoImageAcq corrected));

            Assert.All(corrected.DATA, v => Assert.Equal(100, v));
            // The correction is written to a new image; the input keeps its 1000.
            Assert.Equal(1000, image.DATA[12]);
        }

        [Fact]
        public void AutomaticCalibration_FindsTheDispersionOfASyntheticLamp()
        {
            // lamp lines seen through a dispersion of 3 A/pixel starting at 4000 A
            double[] lines = { 4158.59, 4510.73, 5400.56, 5852.49, 6143.06, 6402.25, 6678.28, 6965.43, 7067.22, 7383.98 };
            double[] spectrum = new double[1200];
            foreach (double lambda in lines)
            {
                // A line falls at pixel (λ − 4000)/3; for example, 4158.59 lands at 52.86. Each
                // line adds a Gaussian with a peak of 1000 and a width of 1.5 pixels.
                double center = (lambda - 4000) / 3;
                for (int p = 0; p < spectrum.Length; p++)
                    spectrum[p] += 1000 * Math.Exp(-0.5 * Math.Pow((p - center) / 1.5, 2));
            }
            // A background rising from 50 to about 74 lies under the lines.
            for (int p = 0; p < spectrum.Length; p++)
                spectrum[p] += 50 + 0.02 * p;

            LinesSet lines_set = new LinesSet("lamp", ERallazoProcessType.Alpy600, lines);
            AutomaticCalibrationProcess process = new AutomaticCalibrationProcess(spectrum, new AutoCalibrationParameters(), lines_set, RallazoLogger.INSTANCE);

            Assert.True(process.Process());
            // the polynomial numbers the pixels from 1
            for (int p = 100; p < spectrum.Length; p += 400)
                Assert.InRange(AutomaticCalibrationProcess.polynome(p + 1, process.Results.Coefficients) - (4000 + 3 * p), -1, 1);
        }

        /// <summary>The polynomial library's CSV import: a clashing name is renamed past the names both sides hold.</summary>
        [Fact]
        public void PolynomialImport_RenamesAClashPastTheImportedNames()
        {
            PolynomialDictionary library = new PolynomialDictionary { { "Ne", new double[] { 1 } } };
            PolynomialDictionary imported = new PolynomialDictionary { { "Ne", new double[] { 2 } }, { "Ne_1", new double[] { 3 } } };

            // Ne_1 from the import does not clash, so it keeps its name and value 3. The imported
            // Ne clashes with the library's Ne, and because Ne_1 is already taken, it becomes
            // Ne_2.
            library.Merge(imported);

            Assert.Equal(new[] { "Ne", "Ne_1", "Ne_2" }, library.Keys.OrderBy(k => k));
            Assert.Equal(3, library["Ne_1"][0]);
            Assert.Equal(2, library["Ne_2"][0]);
        }

        static RallazoImageProcess Spectrum(double start, double step, int count, Func<double, double> intensity)
        {
            RallazoImageProcess spectrum = new RallazoImageProcess();
            // The spectrum is a single row, one pixel per wavelength step.
            spectrum.Init(count, 1);
            spectrum.PixelLambdaStart_Angstrom = start;
            spectrum.PixelLambdaStep_Angstrom = step;
            for (int i = 0; i < count; i++)
                spectrum.DATA[i] = intensity(start + i * step);
            return spectrum;
        }

        /// <summary>The response curve builder's path: a source spectrum file over a reference (ResponseCalculator is internal).</summary>
        [Fact]
        public void ResponseCurve_OfASpectrumFileIsItsRatioToTheReference()
        {
            Func<double, double> star = l => 1 + l / 10000;
            Func<double, double> instrument = l => 0.5 + (l - 4500) / 4000;
            string file = PathOf("source.fit");
            // The source covers 4500 to 6000 Å (1001 pixels at 1.5). Below, the reference is the
            // star alone over 4000 to 7000 Å (1501 pixels at 2), so it spans the whole source.
            Assert.True(Spectrum(4500, 1.5, 1001, l => star(l) * instrument(l)).Save(file, true));

            var privito = typeof(RallazoImageProcess).Assembly;
            const string ns = "MilaVio.Observation.Process.Step.CalibY.ResponseBuilder.";
            object source = Activator.CreateInstance(privito.GetType(ns + "ResponseEditorSource_File"), file);
            var parameters = new ResponseCalculatorParameters();
            // Order −1 matches the indices passed in args. Cropping, Balmer removal, filtering and
            // smoothing are off, so the result is the plain ratio.
            parameters.Parameters[-1] = new ResponseCalculatorOrderParameters { Crop = false, RemoveBalmerLines = false, FilterSize = 0, SmoothCoefficient = 0 };
            object[] args = { source, Spectrum(4000, 2, 1501, star), -1, -1, parameters, null };
            Assert.True((bool)privito.GetType(ns + "ResponseCalculator").GetMethod("ComputeSingle").Invoke(null, args));

            var response = (RallazoImageProcess)args[5].GetType().GetField("ResponseSpectrum").GetValue(args[5]);
            Assert.Equal(1001, response.Width);
            // The ratio should equal the instrument curve up to a constant. k is that constant,
            // taken at the first pixel, and every hundredth pixel must match it to 3 decimals.
            double k = response.DATA[0] / instrument(4500);
            for (int i = 0; i < response.Width; i += 100)
                Assert.Equal(1, response.DATA[i] / instrument(4500 + 1.5 * i) / k, 3);
        }

        [Fact]
        public void SpectrumChart_IsExportedToPng()
        {
            RallazoImageProcess spectrum = Spectrum(6500, 0.5, 200, l => 1 + Math.Sin(l / 10));
            RallazoOxyPlotModel_spectrum chart = new RallazoOxyPlotModel_spectrum();
            OxyPlot.Series.LineSeries curve = chart.SetCurve(1, spectrum, OxyColors.SeaGreen, "spectrum", true, EAduUnit.Unknown);
            chart.Fit(true, true, false);
            Assert.Equal(200, curve.Points.Count);
            // The last point is at 6500 + 199 × 0.5 = 6599.5.
            Assert.Equal(6599.5, curve.Points[199].X);

            string file = PathOf("chart.png");
            new OxyPlot.Wpf.PngExporter { Width = 400, Height = 300 }.ExportToFile(chart.PlotModel, file);

            byte[] png = File.ReadAllBytes(file);
            // A PNG file starts with the byte 0x89 followed by "PNG". The size check rules out a
            // nearly empty picture.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
            Assert.True(png.Length > 1000);
        }
    }
}
