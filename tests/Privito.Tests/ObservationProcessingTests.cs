/*
 * Checks the ISIS spectral routines against synthetic frames whose answers are known in closed
 * form, such as the column flux, the trace slope, the smile radius and the wavelength grid.
 * Spectrum2D and the smaller helpers build long-slit frames in memory, and each test asserts on
 * the returned spectrum, angle or image. EchelleStackTests runs on a session folder from its
 * SessionFolderTests base, in the "session file" collection. Each observation-processing test
 * builds its own images, and the stacking test reaches StackImages by reflection through its full
 * type name.
 */
using MilaVio.Common.Tools.Isis;
using MilaVio.Img;
using MilaVio.Common.Log;
using MilaVio.Observation.Process.Step.Blaze;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Observation.Process.Step.Registration;
using MilaVio.Observation.Process.Params;
using MilaVio.Common.Units;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using Xunit;

namespace Privito.Tests
{
    /// <summary>
    /// The ISIS spectral algorithms of the observation processing (extraction, sky, geometry,
    /// line position, resampling, division, echelle orders) on synthetic long-slit and echelle
    /// images; the whole pipeline is run in ObservationPipelineTests.
    /// </summary>
    public class ObservationProcessingTests
    {
        /// <summary>
        /// Every synthetic long-slit frame is W columns by H rows, stored row-major, so a pixel is
        /// DATA[y * W + x] with 0-based x and y.
        /// </summary>
        const int W = 200, H = 40;

        /// <summary>
        /// An unnormalised Gaussian whose peak is 1 at x = c; callers scale it themselves.
        /// </summary>
        static double Gauss(double x, double c, double sigma)
        {
            return Math.Exp(-(x - c) * (x - c) / (2 * sigma * sigma));
        }

        /// <summary>
        /// The known flux of column x, rising linearly so that an error at one column shows:
        /// Flux(30) = 1150 and Flux(100) = 1500.
        /// </summary>
        static double Flux(int x)
        {
            return 1000 + 5 * x;
        }

        /// <summary>A horizontal spectrum: row profile centred on centre(x) (0-based rows).</summary>
        static RallazoImageProcess Spectrum2D(Func<int, double> centre, double sky = 0)
        {
            var img = new RallazoImageProcess();
            img.Init(W, H);
            for (int x = 0; x < W; x++)
            {
                // The profile is divided by its own sampled sum over the 40 rows, so each column
                // sums to exactly Flux(x), plus sky on each pixel, and extraction can be compared
                // with Flux(x) without truncation error.
                double norm = 0;
                for (int y = 0; y < H; y++) norm += Gauss(y, centre(x), 1.5);
                for (int y = 0; y < H; y++)
                    img.DATA[y * W + x] = Flux(x) * Gauss(y, centre(x), 1.5) / norm + sky;
            }
            return img;
        }

        /// <summary>
        /// Returns the flux-weighted mean row of column x, which is the trace position when no sky
        /// is added.
        /// </summary>
        static double RowCentroid(RallazoImageProcess img, int x)
        {
            double s = 0, sy = 0;
            for (int y = 0; y < img.Height; y++) { s += img.DATA[y * img.Width + x]; sy += y * img.DATA[y * img.Width + x]; }
            return sy / s;
        }

        [Fact]
        public void OptimalExtraction_GivesTheFlux_AndRejectsACosmicOnlyWithRejection()
        {
            // Trace on row 20 with sigma 1.5; the extraction rows 11 to 31 used below enclose the
            // whole profile.
            RallazoImageProcess clean = Spectrum2D(x => 20);
            RallazoImageProcess hit = new RallazoImageProcess(clean);
            // A cosmic hit of 5000 at row 21, column 100, in the core of the profile and inside
            // the extraction rows.
            hit.DATA[21 * W + 100] += 5000;

            Assert.True(RallazoIsisProcessing.l_opt(clean, out double[] plain, 11, 31, out _));
            Assert.Equal(W, plain.Length);
            // With no cosmic, the extracted column 30 gives back Flux(30) = 1150 to one decimal.
            Assert.Equal(Flux(30), plain[30], 1);

            Assert.True(RallazoIsisProcessing.l_opt(hit, out double[] noRejection, 11, 31, out _));
            // Without rejection the cosmic raises column 100 above 1.5 × 1500 = 2250.
            Assert.True(noRejection[100] > Flux(100) * 1.5);
            // Given the clean frame as second image and a threshold of 5, the hit pixel must be
            // rejected, column 100 must come back to 1500 to the unit, and the log must report one
            // rejected pixel.
            Assert.True(RallazoIsisProcessing.l_opt5(hit, clean, out double[] rejected, 11, 31, 5, out string log));
            Assert.Equal(Flux(100), rejected[100], 0);
            Assert.Contains("1 pixel(s) rejected", log);

            // Rows 50 to 60 lie past the 40-row frame, so the call must return false.
            Assert.False(RallazoIsisProcessing.l_opt5(hit, clean, out _, 50, 60, 5, out _));
        }

        [Fact]
        public void SkyRemoval_TakesOffALinearSkyAndIgnoresAStarInTheSkyZone()
        {
            RallazoImageProcess img = Spectrum2D(x => 20);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    img.DATA[y * W + x] += 50 + 2 * (y + 1);
            // A star-like spike of 3000 at row 4, column 60, inside the lower sky zone.
            img.DATA[4 * W + 60] += 3000;

            // Sky zones are rows 2 to 8 and 32 to 38, on both sides of the trace; the fit is
            // expected to be a line through them.
            Assert.True(RallazoIsisProcessing.l_sky3(img, 2, 8, 32, 38));
            for (int x = 0; x < W; x += 20)
            {
                // Row 35 lies in a sky zone, so after removal it must be zero to six decimals.
                Assert.Equal(0, img.DATA[35 * W + x], 6);
                double column = 0;
                for (int y = 10; y < 31; y++) column += img.DATA[y * W + x];
                Assert.Equal(Flux(x), column, 1);
            }
            // Column 60 holds the spike, yet row 35 there is still zero, so the spike did not bend
            // that column's sky fit.
            Assert.Equal(0, img.DATA[35 * W + 60], 6);
        }

        [Fact]
        public void Tilt_IsMeasuredAndTheTraceStraightened()
        {
            // Trace slope of 0.05 row per column, crossing row 20 at column 100.
            RallazoImageProcess img = Spectrum2D(x => 20 + 0.05 * (x - 100));
            var acq = new RallazoImageAcq();
            acq.Init(W, H);
            // The acquisition image holds integers, so values are scaled by 100 before rounding to
            // keep the profile shape.
            for (int i = 0; i < acq.DATA.Length; i++) acq.DATA[i] = (int)Math.Round(img.DATA[i] * 100);

            RallazoIsisProcessing.l_ori(acq, 1, 5, W, 35, out double angle);
            // A rise of 0.05 per column gives atan(-0.05) ≈ -2.86 degrees, checked to one decimal.
            Assert.Equal(Math.Atan(-0.05) * 180 / Math.PI, angle, 1);

            ProcessStep_Geometry.ApplyTilt(img, angle);
            // After the tilt is applied, the trace centroids of columns 20 to 160 must lie within
            // 0.05 row of column 100.
            for (int x = 20; x < 180; x += 20)
                Assert.InRange(RowCentroid(img, x) - RowCentroid(img, 100), -0.05, 0.05);

            // A slanted line x = 100 + 0.1 (y - 20) is measured (as the slant tool does) as atan(-0.1).
            var slanted = new RallazoImageProcess();
            slanted.Init(W, H);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    slanted.DATA[y * W + x] = 1000 * Gauss(x, 100 + 0.1 * (y - 20), 1.2);
            // atan(-0.1) in degrees is about -5.71.
            Assert.True(ProcessStep_Geometry.ApplySlant(slanted, Math.Atan(-0.1) * 180 / Math.PI));
            // The flux-weighted column of each row; after the slant is applied all 40 must agree
            // within 0.05.
            double[] columns = Enumerable.Range(0, H).Select(y => Enumerable.Range(0, W).Sum(x => x * slanted.DATA[y * W + x]) / Enumerable.Range(0, W).Sum(x => slanted.DATA[y * W + x])).ToArray();
            Assert.True(columns.Max() - columns.Min() < 0.05);
        }

        [Fact]
        public void Smile_IsMeasuredAndTheLineStraightened()
        {
            // An emission line whose column follows x = 100 + (y - 20)^2 / (2 * 150), 1-based.
            var img = new RallazoImageProcess();
            img.Init(W, H);
            for (int y = 1; y <= H; y++)
                for (int x = 1; x <= W; x++)
                    img.DATA[(y - 1) * W + x - 1] = 10 + 1000 * Gauss(x, 100 + (y - 20) * (y - 20) / 300.0, 1.2);
            var acq = new RallazoImageAcq();
            acq.Init(W, H);
            // No scaling here: the values run from 10 to about 1010 and round to integers with
            // little loss.
            for (int i = 0; i < acq.DATA.Length; i++) acq.DATA[i] = (int)Math.Round(img.DATA[i]);

            // The search box spans columns 85 to 115 over all rows; it must return the vertex
            // (100, 20) and a radius near 150.
            RallazoIsisProcessing.compute_smile(acq, 85, 1, 115, H, out double x0, out double y0, out double radius);
            Assert.Equal(20, y0, 0);
            Assert.Equal(100, x0, 0);
            Assert.InRange(radius, 145, 155);

            Assert.True(ProcessStep_Geometry.Smile(img, (int)Math.Round(y0), radius, true));
            double[] centres = Enumerable.Range(0, H).Select(y =>
            {
                double s = 0, sx = 0;
                // The background of 10 is taken off before the centroid over columns 85 to 114, so
                // it does not pull every row toward the box centre.
                for (int x = 85; x < 115; x++) { double v = img.DATA[y * W + x] - 10; s += v; sx += v * x; }
                return sx / s;
            }).ToArray();
            // After correction the line column must vary by less than 0.2 over all rows.
            Assert.True(centres.Max() - centres.Min() < 0.2);
            // A radius of 0 must still be accepted.
            Assert.True(ProcessStep_Geometry.Smile(img, 20, 0, true));
        }

        [Fact]
        public void MasterFlat_IsNormalisedByItsLevelAtTheSpectrum_AndTheBlazeSmoothed()
        {
            var flat = new RallazoImageProcess();
            flat.Init(W, H);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    flat.DATA[y * W + x] = (y >= 15 && y <= 25) ? 2000 * (1 + 0.001 * x) : 10;
            ProcessStep_Master.NormalizeFlat(flat, 20, new RallazoLogger());
            // Normalised on row 20, the pixel at column 100 (2200 before) must be exactly 1.
            Assert.Equal(1, flat.DATA[20 * W + 100], 6);

            // A half-sine blaze from sin(10π/120) to sin(109π/120), peaking at sample 50.
            double[] blaze = Enumerable.Range(0, 100).Select(i => 1000 * Math.Sin(Math.PI * (i + 10) / 120)).ToArray();
            // Alternating ±50 noise: +50 on even samples, -50 on odd ones.
            double[] noisy = blaze.Select((v, i) => v + (i % 2 == 0 ? 50 : -50)).ToArray();
            Assert.True(ProcessStep_Blaze.DetectBlaze(noisy, true, new RallazoLogger(), out double[] smooth));
            // Sample 40 is even and still shows +50, so DetectBlaze left its input array
            // unchanged.
            Assert.Equal(50, noisy[40] - blaze[40]);
            // The first and last five samples are not checked, where smoothing has fewer
            // neighbours.
            for (int i = 5; i < 95; i++) Assert.InRange(smooth[i] - blaze[i], -5, 5);
            double[] data = blaze.Select(v => 3 * v).ToArray();
            Assert.True(ProcessStep_Blaze.Rectify(data, blaze, new RallazoLogger()));
            // Rectify divides data by the blaze in place, so 3 × blaze / blaze gives 3 to nine
            // decimals.
            Assert.All(data, v => Assert.Equal(3, v, 9));
        }

        [Fact]
        public void LinePosition_IsOneBasedForEmissionAndAbsorption()
        {
            // Continuum 100 + 0.5 i plus a Gaussian of peak 800 at 0-based index 50.3 with sigma
            // 2, so the FWHM is 2.3548 × 2 ≈ 4.71.
            double[] emission = Enumerable.Range(0, 100).Select(i => 100 + 0.5 * i + 800 * Gauss(i, 50.3, 2)).ToArray();
            RallazoIsisProcessing.line_pos(emission, 40, 60, out double fwhm, out double position);
            // The reported position is 1-based: 0-based 50.3 comes back as 51.3.
            Assert.Equal(51.3, position, 1);
            Assert.InRange(fwhm, 4.6, 4.85);

            // Reflecting the emission about its continuum gives continuum minus the same Gaussian,
            // a dip at the same place.
            double[] absorption = emission.Select((v, i) => 2 * (100 + 0.5 * i) - v).ToArray();
            RallazoIsisProcessing.line_pos_absorption(absorption, 40, 60, out _, out double dip);
            Assert.Equal(51.3, dip, 1);
        }

        [Fact]
        public void ResampleX_PutsASpectrumOnALinearWavelengthGrid()
        {
            // Dispersion in 1-based pixels: λ(1) = 4002.001 and λ(300) = 4690.
            Func<double, double> lambda = p => 4000 + 2 * p + 0.001 * p * p;
            var spectrum = new RallazoImageProcess();
            spectrum.Init(300, 1);
            for (int i = 0; i < 300; i++) spectrum.DATA[i] = Math.Sin(lambda(i + 1) / 30);

            // Coefficients in rising power order, matching lambda above.
            Assert.True(spectrum.Isis_ResampleX(new[] { 4000, 2, 0.001, 0, 0 }, true));
            Assert.Equal(lambda(1), spectrum.PixelLambdaStart_Angstrom, 6);
            Assert.Equal(0.5, spectrum.PixelLambdaStep_Angstrom, 6);
            // (4690 - 4002.001) / 0.5 = 1375.998, truncated to 1375, plus 1 gives 1376 samples.
            Assert.Equal((int)((lambda(300) - lambda(1)) / 0.5) + 1, spectrum.Width);
            for (int k = 0; k < spectrum.Width; k += 37)
                Assert.Equal(Math.Sin((lambda(1) + 0.5 * k) / 30), spectrum.DATA[k], 2);
        }

        [Fact]
        public void Divide_KeepsOnlyTheRangeTheDivisorCovers()
        {
            var a = new RallazoImageProcess();
            a.Init(201, 1);
            a.PixelLambdaStart_Angstrom = 4000; a.PixelLambdaStep_Angstrom = 1;
            // Spectrum a covers 4000 to 4200 Å at 1 Å, valued at twice d's function.
            for (int i = 0; i < 201; i++) a.DATA[i] = 2 * (1 + (4000 + i) / 1000.0);
            var d = new RallazoImageProcess();
            d.Init(126, 1);
            d.PixelLambdaStart_Angstrom = 4050; d.PixelLambdaStep_Angstrom = 2;
            // Divisor d covers 4050 to 4300 Å at 2 Å, so the shared range is 4050 to 4200.
            for (int i = 0; i < 126; i++) d.DATA[i] = 1 + (4050 + 2 * i) / 1000.0;

            Assert.True(a.Divide(d));
            Assert.Equal(4050, a.PixelLambdaStart_Angstrom, 6);
            // The overlap at a's 1 Å step is 4200 - 4050 + 1 = 151 samples, each ratio exactly 2.
            Assert.Equal(151, a.Width);
            Assert.All(a.DATA, v => Assert.Equal(2, v, 6));
        }

        [Fact]
        public void Echelle_OrderTracingExtractionAndMerge()
        {
            int w = 60, h = 30;
            int[] img = new int[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    img[y * w + x] = 20 + (int)Math.Round(2000 * Gauss(y, 12.4, 1.5));

            Assert.True(IsisEshel.calc_cdg_y2(img, w, h, 10, 5, 20, out double c));
            Assert.Equal(12.4, c, 1);
            // Column w is one past the last column, so the call must fail.
            Assert.False(IsisEshel.calc_cdg_y2(img, w, h, w, 5, 20, out _));

            // Row 0 receives the column numbers 11 to 51 and row 1 the extracted sums, 41 entries
            // each.
            double[,] result = new double[2, 41];
            Assert.True(IsisEshel.l_opt(img, w, h, 6, 20, 11, 51, result));
            Assert.Equal(11, result[0, 0]);
            Assert.Equal(51, result[0, 40]);
            // Entry 20 is column 31 in 1-based terms, 0-based column 30; rows 6 to 20 in 1-based
            // terms are 0-based rows 5 to 19.
            double expected = Enumerable.Range(5, 15).Sum(y => img[y * w + 30]);
            Assert.Equal(expected, result[1, 20], 0);

            double[] x1 = Enumerable.Range(0, 151).Select(i => (double)i).ToArray();
            // x1 covers 0 to 150 at step 1 and x2 covers 100 to 250 at step 1.5, overlapping from
            // 100 to 150; each y equals its x, so a good merge keeps ym equal to xm.
            double[] x2 = Enumerable.Range(0, 101).Select(i => 100 + 1.5 * i).ToArray();
            Assert.True(IsisEshel.merge_spectre(x1, x1, x2, x2, true, out double[] xm, out double[] ym, 33));
            Assert.Equal(0, xm[0]);
            Assert.Equal(250, xm[^1]);
            for (int i = 1; i < xm.Length; i++) Assert.True(xm[i] > xm[i - 1]);
            for (int i = 0; i < xm.Length; i++) Assert.Equal(xm[i], ym[i], 9);
            // A second spectrum from 10 to 20 lies wholly inside the first, and the merge must
            // fail.
            Assert.False(IsisEshel.merge_spectre(x1, x1, new[] { 10.0, 20 }, new[] { 1.0, 1 }, true, out _, out _, 34));
        }

        [Fact]
        public void Registration_OtherThanIntercorrelation_KeepsTheImage()
        {
            RallazoImageProcess img = Spectrum2D(x => 20);
            var p = new ProcessStepParams_Registration { Mode = ERegistrationType.Box };
            Assert.True(new ProcessStep_Registration().Apply(img, img, out RallazoImageProcess reg, new RallazoAreaInt(), p, new RallazoLogger()));
            // Box mode must hand back the frame's values truncated to integers, with no shift.
            Assert.Equal(img.DATA.Select(v => (double)(int)v), reg.DATA);
        }

        [Fact]
        public void Stack_WithoutDates_GivesTheSummedExposure()
        {
            var imgs = new[] { Spectrum2D(x => 20), Spectrum2D(x => 20) };
            // Both frames have 60 s of exposure and no date keys.
            foreach (var i in imgs) i.m_header.SetKey("EXPTIME", 60.0);
            object[] args = { imgs, new RallazoLogger(), null };
            var stack = typeof(RallazoImageProcess).Assembly.GetType("MilaVio.Observation.Process.Step.Stack.ProcessStack");
            // The stacked image comes back in the third argument slot, args[2].
            Assert.True((bool)stack.GetMethod("StackImages").Invoke(null, args));
            Assert.True(((RallazoImageProcess)args[2]).m_header.GetKey("EXPTIME", out FITS.FitsKey exptime));
            // The stack exposure must be the sum, 60 + 60 = 120.
            Assert.Equal(120, exptime.KEYVAL_DOUBLE);
        }
    }

    /// <summary>
    /// eShel stacking on an observation whose frames are not extracted yet (it runs on the session's
    /// running context, so with the other session tests).
    /// </summary>
    [Collection("session file")]
    public class EchelleStackTests : SessionFolderTests
    {
        /// <summary>
        /// Uses the "privito-stack-" folder prefix and the eShel process for the session.
        /// </summary>
        public EchelleStackTests() : base("privito-stack-", RallazoProcessId.eShel) { }

        [Fact]
        public void Echelle_FailedStack_RecordsTheOrderAsFailed()
        {
            var eshel = (ObsProcess_eShel)CreateObservation(RallazoProcessId.eShel, "Ech").Process;
            // Setting both bounds to 40 restricts stacking to order 40.
            eshel.ParamsEshel.Orders.Min = eshel.ParamsEshel.Orders.Max = 40;

            // With empty baskets stacking fails, and the status at the path (stack, order 40,
            // Object1) must record the failure.
            Assert.False(eshel.ProcessStack(new ProcessExecContext()));
            Assert.Equal(ERallazoStatus.failureFinished, eshel.Results.STATUS_MGR.GetStatus(new List<object> { ERallazoProcessStep.stack, 40, BasketId.Object1 }));
        }

        [Fact]
        public void Echelle_StackBeforeExtraction_Fails()
        {
            var obs = CreateObservation(RallazoProcessId.eShel, "Ech");
            foreach (var basket in obs.Baskets.Values)
                basket.Add("frame.fit");
            var eshel = (ObsProcess_eShel)obs.Process;
            eshel.ParamsEshel.Orders.Min = eshel.ParamsEshel.Orders.Max = 40;

            Assert.False(eshel.ProcessStack(new ProcessExecContext()));
        }
    }
}
