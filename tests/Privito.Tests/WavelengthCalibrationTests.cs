using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Algorithms.AutomaticCalibration.Process;
using MilaVio.Algorithms.AutomaticCalibration.Process.Detection;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Observation.Common;
using MilaVio.Observation.Definition;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Spectrum.Calibration;
using Xunit;

namespace Privito.Tests;

/// <summary>
/// Automatic wavelength calibration with the shipped lamp line lists: synthetic lamp spectra built from
/// the lines of the list each observation uses, through the instrument's dispersion, each line as wide as the
/// instrument's resolving power makes it.
/// </summary>
[Collection("session file")]
public class WavelengthCalibrationTests : SessionFolderTests
{
    const int H = 60, Row = 30;

    public WavelengthCalibrationTests() : base("privito-calib-", RallazoProcessId.Alpy600) { }

    /// <summary>Lamp lines of equal height over a continuum, at the given wavelength.</summary>
    static double Lamp(double[] lines, int resolvingPower, double lambda) =>
        100 + lines.Sum(l => 3000 * SyntheticFrames.Gauss(lambda, l, l / resolvingPower / 2.355));

    /// <summary>"Process all" of an Alpy600 and of a LISA observation whose lamp is an argon-neon one.</summary>
    [Fact]
    public void Alpy600_and_LISA_lamps_calibrate_with_the_shipped_lists()
    {
        foreach (var (id, dispersion, width) in new[] { (RallazoProcessId.Alpy600, 4.33, 1200), (RallazoProcessId.Lisa, 2.9, 1500) })
        {
            string name = id.Type.ToString();
            RallazoObservation obs = CreateObservation(id, name);
            var p = (ProcessParams_Alpy)obs.Process.Params;
            double[] lines = ((ProcessStepParams_CalibrationX_SingleOrder_Auto)p.CalibrationX.MethodParams).ReferenceLines.GetWavelengths();
            Func<double, double> lambda = x => 3800 + dispersion * x;
            var light = new Dictionary<EnumRallazoImageClass, Func<int, double>>
            {
                [EnumRallazoImageClass.Offset] = x => 0, [EnumRallazoImageClass.Dark] = x => 0, [EnumRallazoImageClass.Flat] = x => 2000,
                [EnumRallazoImageClass.Object] = x => 500,
                [EnumRallazoImageClass.Calibration] = x => Lamp(lines, id.GetInstrumentTypicalResolvingPower(), lambda(x)),
            };
            foreach (var basket in obs.Baskets.Values)
            {
                EnumRallazoImageClass type = basket.Header.Id.RallazoType.Value;
                SyntheticFrames.Write(m_folder, name + type + ".fit", width, H, type == EnumRallazoImageClass.Offset ? 0 : 10,
                    (x, y) => SyntheticFrames.Gauss(y, Row, 2) * light[type](x));
                basket.Add(name + type + ".fit");
            }
            p.Extraction.SpectrumArea.Bottom = Row - 8;
            p.Extraction.SpectrumArea.Top = Row + 8;

            Assert.True(obs.Process.ComputeProcess(), name);

            // Within a tenth of a pixel; the fit maps pixel 1 (the first) to the wavelength built at index 0.
            double[] fit = ((ObsProcess_Alpy600)obs.Process).ResultsAlpy.CalibrationX.Calibration.Coefficients;
            foreach (int x in new[] { 100, width / 2, width - 200 })
                Assert.Equal(lambda(x), CalibX_auto.polynome(x + 1, fit), dispersion / 10);
        }
    }

    /// <summary>The line detection of the automatic calibration on an absorption spectrum keeps the deepest line.</summary>
    [Fact]
    public void Absorption_line_detection_keeps_the_deepest_line()
    {
        double[] spectrum = Enumerable.Range(0, 200).Select(x => 100 - 80 * SyntheticFrames.Gauss(x, 40.3, 3) - 20 * SyntheticFrames.Gauss(x, 160, 3)).ToArray();

        Assert.True(LinesDetection.DetectLines_RelativeThreshold(spectrum, false, 3, 5, 1, out double[] lines, out _, out _));
        Assert.Equal(40.3, Assert.Single(lines), 0.5);
    }

    /// <summary>
    /// The echelle calibration detection on the lamp's two reference orders, of an eShel and of a Whoppshel: each
    /// order (one and a half free spectral ranges over 2000 pixels) found from the lines of its own range.
    /// </summary>
    [Fact]
    public void Echelle_reference_orders_calibrate_with_the_shipped_lists()
    {
        const int W = 2000;
        foreach (RallazoProcessId id in new[] { RallazoProcessId.eShel, RallazoProcessId.Whoppshel })
        {
            RallazoObservation obs = CreateObservation(id, id.Type.ToString());
            var echelle = (ObsProcess_eShel)obs.Process;
            var detection = echelle.ParamsEshel.CalibrationDetection;
            double[] lines = detection.ReferencesLines.GetWavelengths();
            var lamp = new Dictionary<int, RallazoImageProcess>();
            echelle.ResultsEshel.DicBasketOrderSpectrum[obs.Baskets.GetBasket_CalibObject().Header.Id] = lamp;
            var lambda = new Dictionary<int, Func<double, double>>();
            foreach (ReferenceOrderDefinition reference in new[] { detection.Primary, detection.Secondary })
            {
                double centre = reference.CentralLambda_ang, dispersion = 1.5 * centre / reference.Order / W;
                lambda[reference.Order] = x => centre + dispersion * (x - W / 2);
                lamp[reference.Order] = new RallazoImageProcess();
                lamp[reference.Order].Init(W, 1);
                for (int x = 0; x < W; x++)
                    lamp[reference.Order].DATA[x] = Lamp(lines, id.GetInstrumentTypicalResolvingPower(), lambda[reference.Order](x));
            }

            Assert.True(echelle.ProcessCalibrationDetection(new ProcessExecContext() { Step = ERallazoProcessStep.echelleCalibDetection }), id.ToString());

            // Over the lines of each order, within half a pixel.
            foreach (var (order, pass) in new[] { (detection.Primary.Order, echelle.ResultsEshel.CalibrationDetection.Primary), (detection.Secondary.Order, echelle.ResultsEshel.CalibrationDetection.Secondary) })
                foreach (int x in new[] { 600, W / 2, 1400 })
                    Assert.Equal(lambda[order](x), CalibX_auto.polynome(x + 1, pass.FullRange.Calibration.Coefficients), (lambda[order](1) - lambda[order](0)) / 2);
        }
    }

    /// <summary>
    /// The steps of an eShel and of a Whoppshel observation on the default order range, the orders 24 rows
    /// apart over 2000 columns; the wavelength at a column falls as 1/order, the primary reference order covering 1.3 free
    /// spectral ranges; the lamp shows the shipped list's lines. Every order is calibrated, within half a pixel, and the
    /// intensity, scale and crop steps follow.
    /// </summary>
    [Fact]
    public void Echelle_steps_calibrate_every_order_of_the_default_range_up_to_the_crop()
    {
        const int W = 2000, Gap = 24;
        foreach (RallazoProcessId id in new[] { RallazoProcessId.eShel, RallazoProcessId.Whoppshel })
        {
            string name = id.Type.ToString();
            RallazoObservation obs = CreateObservation(id, name);
            var echelle = (ObsProcess_eShel)obs.Process;
            ProcessStepParams_Orders orders = echelle.ParamsEshel.Orders;
            ReferenceOrderDefinition primary = echelle.ParamsEshel.CalibrationDetection.Primary;
            double[] lines = echelle.ParamsEshel.CalibrationDetection.ReferencesLines.GetWavelengths();
            double c = primary.CentralLambda_ang * primary.Order, d = 1.3 * c / primary.Order / W;
            double Lambda(int order, double x) => (c + d * (x - W / 2)) / order;
            int Row(int order) => Gap * (orders.Max - order + 1);
            var lamp = Enumerable.Range(orders.Min, orders.Max - orders.Min + 1).ToDictionary(o => o,
                o => Enumerable.Range(0, W).Select(x => Lamp(lines, id.GetInstrumentTypicalResolvingPower(), Lambda(o, x))).ToArray());
            var light = new Dictionary<EnumRallazoImageClass, Func<int, int, double>>
            {
                [EnumRallazoImageClass.Offset] = (o, x) => 0, [EnumRallazoImageClass.Dark] = (o, x) => 0,
                [EnumRallazoImageClass.Flat] = (o, x) => 2000, [EnumRallazoImageClass.Object] = (o, x) => 500,
                [EnumRallazoImageClass.Calibration] = (o, x) => lamp[o][x],
            };
            foreach (var basket in obs.Baskets.Values)
            {
                EnumRallazoImageClass type = basket.Header.Id.RallazoType.Value;
                SyntheticFrames.Write(m_folder, name + type + ".fit", W, Row(orders.Min) + Gap, type == EnumRallazoImageClass.Offset ? 0 : 10,
                    (x, y) => lamp.Keys.Where(o => Math.Abs(y - Row(o)) < Gap / 2).Sum(o => SyntheticFrames.Gauss(y, Row(o), 1.5) * light[type](o, x)));
                basket.Add(name + type + ".fit");
            }
            var reference = orders.Detection.OrderReference;
            (reference.Order, reference.PositionX, reference.PositionY) = (primary.Order, W / 2, Row(primary.Order));

            // Each step of "Process all" before the final one, whose archive goes through a window.
            foreach (ERallazoProcessStep step in obs.Process.PROCESS_STEP.TakeWhile(s => s != ERallazoProcessStep.echelleFinal))
                Assert.True(obs.Process.ProcessStep(new ProcessExecContext() { Step = step }), name + " " + step);

            foreach (var (order, calibration) in echelle.ResultsEshel.CalibrationX)
                foreach (int x in new[] { 300, W / 2, 1700 })
                    Assert.Equal(Lambda(order, x), CalibX_auto.polynome(x - echelle.ResultsEshel.Orders[order].MinX + 1, calibration.PixelToLambdaCoefficients), d / order / 2);
            Assert.Equal(lamp.Keys, echelle.ResultsEshel.CalibrationX.Keys.Order());
        }
    }

    /// <summary>
    /// The set-line calibration whose stored polynomial is empty: the identity, shifted so that the line measured on the
    /// lamp falls on its reference wavelength.
    /// </summary>
    [Fact]
    public void Set_line_with_an_empty_stored_polynomial_puts_the_line_on_its_reference_wavelength()
    {
        var lamp = new RallazoImageProcess();
        lamp.Init(100, 1);
        for (int x = 0; x < 100; x++)
            lamp.DATA[x] = 10 + 1000 * SyntheticFrames.Gauss(x, 50.3, 2);
        var setLine = new ProcessStepParams_CalibrationX_SetLine { PolynomialId = "privito-tests-empty", SearchAreaStart = 40, SearchAreaEnd = 60, ReferenceLineWavelength = 6562.8 };
        var parameters = new ProcessStepParams_CalibrationX_SingleOrder(EWavelengthCalibrationMethod.set_line, setLine, false);
        PolynomialDictionary.INSTANCE[setLine.PolynomialId] = new double[0];
        try
        {
            object[] args = { lamp, null, parameters, new RallazoLogger(), null, null, null };
            Assert.True((bool)typeof(CalibX_auto).Assembly.GetType("MilaVio.Observation.Process.Step.CalibX.ProcessStepCalibX")
                .GetMethod("GetCalibrationCoefficients_SetLine").Invoke(null, args));
            Assert.Equal(6562.8, CalibX_auto.polynome((double)args[5], (double[])args[4]), 6);
        }
        finally
        {
            PolynomialDictionary.INSTANCE.Remove(setLine.PolynomialId);
        }
    }

    /// <summary>
    /// The triplet searches with the middle master line near the first (4000, 4100 and 6000 Å, 2 Å a pixel from 3800 Å):
    /// the window for the middle line starts before the first line, and the lines are identified.
    /// </summary>
    [Fact]
    public void Triplet_search_with_the_middle_master_line_near_the_first_identifies_the_lines()
    {
        double[] spectrum = new double[1200], detected = { 100, 150, 1100 }, reference = { 4000, 4100, 6000 };

        Assert.Equal(0, CalibX_auto.LinesIdentification(spectrum, detected, null, reference, 5, 3, 5, null, out var best));
        Assert.Equal(detected, best.TripletPix);
        Assert.True(AutomaticCalibrationProcess.LinesIdentification(spectrum, detected, null, reference, 5, 3, 5, null, out var best2, out _));
        Assert.Equal(detected, best2.TripletPix);

        // The reversed search takes its master lines from the detected pixels (100, 200 and 1100, the middle near the first).
        double[] reversed_reference = { 4000, 4100, 4200, 6000 };
        Assert.True(ReversedAutomaticCalibrationProcess.LinesIdentification2(-1, -1, reversed_reference, new double[] { 100, 150, 200, 1100 }, 5, 4, 5, null, out var best3, out _));
        Assert.Equal(new double[] { 4000, 4200, 6000 }, best3.TripletPix);
    }

    /// <summary>
    /// The automatic calibrations of a lamp spectrum with an unlisted line 8 Å from the middle master line (so that two
    /// combinations are kept) store, for each combination, that combination's own fit.
    /// </summary>
    [Fact]
    public void Each_tried_combination_keeps_its_own_fit()
    {
        RallazoObservation obs = CreateObservation(RallazoProcessId.Alpy600, "Alpy600");
        var auto = (ProcessStepParams_CalibrationX_SingleOrder_Auto)((ProcessParams_Alpy)obs.Process.Params).CalibrationX.MethodParams;
        double[] lines = auto.ReferenceLines.GetWavelengths();
        double middle = lines.MinBy(l => Math.Abs(l - (lines[0] + lines[^1]) / 2));
        double[] spectrum = Enumerable.Range(0, 1200).Select(x => Lamp(lines.Append(middle + 8).ToArray(), 1200, 3800 + 4.33 * x)).ToArray();
        int degree = auto.AutoDetection.LinesCorrelationParameters.CalibXPolynomialDegree;

        Assert.Equal(0, CalibX_auto.ComputeSpectrumCalibrationCoefficients(spectrum, auto.AutoDetection, lines, null, out _));
        Assert.NotEmpty(CalibX_auto.AllCombinationResult);
        foreach (var (combination, result) in CalibX_auto.AllCombinationResult)
        {
            CalibX_auto.Coeff_Polynome(out _, out _, out _, out _, out double rms, out _, combination.Lines, degree);
            Assert.Equal(rms, result.RMS);
        }

        var parameters = new AutoCalibrationParameters();
        Assert.True(AutomaticCalibrationProcess.ComputeSpectrumCalibrationCoefficients(spectrum, parameters, lines, null, out var results));
        Assert.NotEmpty(results.AllCombinationResult);
        foreach (var (combination, result) in results.AllCombinationResult)
        {
            AutomaticCalibrationProcess.Coeff_Polynome(out _, out _, out _, out _, out double rms, out _, combination.Lines,
                parameters.LinesCorrelationParameters.CalibXPolynomialDegree, parameters.LinesCorrelationParameters.FilterPoorLines);
            Assert.Equal(rms, result.RMS);
        }
    }
}
