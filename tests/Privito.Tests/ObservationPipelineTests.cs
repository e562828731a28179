using FITS;
using MilaVio.Common.Log;
using MilaVio.Common.Context;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Definition;
using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.Color;
using Xunit;

namespace Privito.Tests;

/// <summary>
/// Observation processing end to end, on small FITS images written here into a session folder:
/// an observation is made as the session window makes it and run step by step as the step panels run it.
/// RallazoRunningContext's constructor builds WPF windows, so the context is given without them (RunningContextSetup).
/// </summary>
[Collection("session file")]
public class ObservationPipelineTests : SessionFolderTests
{
    const int W = 200, H = 60, Row = 30;

    public ObservationPipelineTests() : base("privito-obs-", RallazoProcessId.Alpy600) { }

    string InSession(string name) => SyntheticFrames.InSession(m_folder, name);

    static double Gauss(double x, double c, double sigma) => SyntheticFrames.Gauss(x, c, sigma);

    void WriteFrame(string name, double exptime, Func<int, int, double> light) => SyntheticFrames.Write(m_folder, name, W, H, exptime, light);

    /// <summary>A slit spectrum along the rows around Row: a continuum and emission lines at the given columns.</summary>
    static Func<int, int, double> Spectrum(double continuum, params double[] lines) =>
        (x, y) => Gauss(y, Row, 2) * (continuum + lines.Sum(c => 3000 * Gauss(x, c, 1.5)));

    RallazoObservation CreateObservation(RallazoProcessId id, params (EnumRallazoImageClass type, string file)[] images)
    {
        RallazoObservation obs = CreateObservation(id, "Star");
        foreach (var (type, file) in images)
            obs.Baskets.Values.First(b => b.Header.Id.RallazoType.Value == type).Add(file);
        return obs;
    }

    /// <summary>One step on all baskets through ObsProcess.ProcessStep, as a step panel runs it.</summary>
    static bool Step(RallazoObservation obs, ERallazoProcessStep step) =>
        obs.Process.ProcessStep(new ProcessExecContext() { Step = step });

    [Fact]
    public void Alpy600_process_all_gives_the_calibrated_spectrum_and_its_log()
    {
        WriteFrame("offset.fit", 0, (x, y) => 0);
        WriteFrame("dark.fit", 10, (x, y) => 0);
        WriteFrame("flat.fit", 10, Spectrum(2000));
        WriteFrame("object.fit", 10, Spectrum(500, 60, 140));
        WriteFrame("lamp.fit", 10, Spectrum(0, 40, 100, 170));
        RallazoObservation obs = CreateObservation(RallazoProcessId.Alpy600,
            (EnumRallazoImageClass.Offset, "offset.fit"), (EnumRallazoImageClass.Dark, "dark.fit"), (EnumRallazoImageClass.Flat, "flat.fit"),
            (EnumRallazoImageClass.Object, "object.fit"), (EnumRallazoImageClass.Calibration, "lamp.fit"));
        var p = (ProcessParams_Alpy)obs.Process.Params;
        p.Extraction.SpectrumArea.Bottom = Row - 8;
        p.Extraction.SpectrumArea.Top = Row + 8;
        p.CalibrationX.Method = EWavelengthCalibrationMethod.manual;
        p.CalibrationX.MethodParams = new ProcessStepParams_CalibX_manual(new double[] { 3800, 24, 0, 0, 0 }, 0.1);

        // "Process all" of the process panel.
        Assert.True(obs.Process.ComputeProcess());

        BasketId objectId = obs.Baskets.GetBasket_MainObject().Header.Id;
        foreach (ERallazoProcessStep step in new[] { ERallazoProcessStep.preprocess, ERallazoProcessStep.geometry, ERallazoProcessStep.extraction })
            Assert.True(File.Exists(obs.Process.GetFilename(objectId, step, 0)), step.ToString());
        Assert.True(File.Exists(obs.Process.GetFilename(objectId, ERallazoProcessStep.stack)));

        // The final spectrum, dated from the images: wavelength = 3800 + 24 * pixel (1-based), scaled to 1 on the continuum.
        string final = obs.Process.GetFinalFilename();
        Assert.EndsWith("Star_20260102T030410.fit", final);
        Assert.True(File.Exists(final));
        var spectrum = File.ReadLines(Path.ChangeExtension(final, ".dat"))
            .Select(l => l.Split(' ').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToArray();
        Assert.Equal(1, spectrum.First(v => v[0] >= 6675)[1], 2);
        var peaks = spectrum.Where((v, i) => i > 0 && i < spectrum.Length - 1 && v[1] > 2 && v[1] >= spectrum[i - 1][1] && v[1] >= spectrum[i + 1][1]).Select(v => v[0]).ToArray();
        Assert.Equal(2, peaks.Length);
        Assert.Equal(3800 + 24 * 61, peaks[0], 6.0);
        Assert.Equal(3800 + 24 * 141, peaks[1], 6.0);

        // The log file follows the tracer on a timer.
        string log = obs.Process.ProcessTracer.GetCurrentFilename();
        for (int i = 0; i < 50 && !(File.Exists(log) && File.ReadAllText(log).Contains(";crop;")); i++)
            Thread.Sleep(100);
        Assert.Contains("a0 = 3800, a1 = 24", File.ReadAllText(log));
    }

    /// <summary>Three stars; the frames are taken with the field moved by (dx, dy) pixels.</summary>
    static Func<int, int, double> Stars(int dx, int dy) =>
        (x, y) => 5000 * Gauss(x, 50 + dx, 1.5) * Gauss(y, 20 + dy, 1.5) + 3000 * Gauss(x, 120 + dx, 1.5) * Gauss(y, 40 + dy, 1.5)
            + 2000 * Gauss(x, 160 + dx, 1.5) * Gauss(y, 15 + dy, 1.5);

    [Fact]
    public void Imaging_registers_the_moved_frames_and_stacks_them_on_the_first()
    {
        WriteFrame("offset.fit", 0, (x, y) => 0);
        WriteFrame("dark.fit", 10, (x, y) => 0);
        WriteFrame("flat.fit", 10, (x, y) => 2000);
        WriteFrame("m1.fit", 10, Stars(0, 0));
        WriteFrame("m2.fit", 10, Stars(4, -3));
        WriteFrame("m3.fit", 10, Stars(-5, 2));
        RallazoObservation obs = CreateObservation(RallazoProcessId.Image,
            (EnumRallazoImageClass.Offset, "offset.fit"), (EnumRallazoImageClass.Dark, "dark.fit"), (EnumRallazoImageClass.Flat, "flat.fit"),
            (EnumRallazoImageClass.Object, "m1.fit"), (EnumRallazoImageClass.Object, "m2.fit"), (EnumRallazoImageClass.Object, "m3.fit"));

        // "Process all" of the process panel, with the errors it logs (registration logs its processor time as one).
        var errors = new List<string>();
        LogEventHandler onLog = (s, e) => { if (e.Item.TYPE == ELogType.Error && !e.Item.LOG.StartsWith(";PROCESS ;;")) errors.Add(e.Item.LOG); };
        RallazoLogger.INSTANCE.Log += onLog;
        try { Assert.True(obs.Process.ComputeProcess()); }
        finally { RallazoLogger.INSTANCE.Log -= onLog; }
        Assert.Empty(errors);
        Assert.Equal(obs.Process.Params.GetStatus(ERallazoProcessStep.Final), (ERallazoStatus)obs.Process.Results.STATUS_MGR.Get(ERallazoProcessStep.Final).GetStatus());

        BasketId objectId = obs.Baskets.GetBasket_MainObject().Header.Id;
        for (int i = 0; i < 3; i++)
            Assert.True(File.Exists(obs.Process.GetFilename(objectId, ERallazoProcessStep.registration, i)));
        Assert.True(FitsReader.LoadImage_double(obs.Process.GetFilename(objectId, ERallazoProcessStep.stack), 1, out double[] stack, out _));
        Assert.True(File.Exists(obs.Process.GetFinalFilename()));
        // Cropped to what all frames share (5 columns off the left and 4 off the right, 3 rows off the bottom and 2
        // off the top); the brightest star, 5000 on each frame, sums to three times that at its place on the first frame.
        Assert.Equal((W - 9) * (H - 5), stack.Length);
        Assert.InRange(stack.Max(), 14850, 15150);
        Assert.Equal((20 - 3) * (W - 9) + 50 - 5, Array.IndexOf(stack, stack.Max()));
    }

    /// <summary>
    /// Colour imaging: two moved frames in each of the luminance, red, green and blue baskets, the stars'
    /// light x1.0, x0.5, x0.8 and x0.3; run step by step as the process panel runs it (each step reloads its input
    /// from the previous step's files), then "Process all".
    /// </summary>
    [Fact]
    public void ImageColor_colorizes_each_basket_s_own_stack_step_by_step_and_in_process_all()
    {
        WriteFrame("offset.fit", 0, (x, y) => 0);
        WriteFrame("dark.fit", 10, (x, y) => 0);
        WriteFrame("flat.fit", 10, (x, y) => 2000);
        double[] light = { 1.0, 0.5, 0.8, 0.3 };
        RallazoObservation obs = CreateObservation(RallazoProcessId.ImageColor,
            (EnumRallazoImageClass.Offset, "offset.fit"), (EnumRallazoImageClass.Dark, "dark.fit"), (EnumRallazoImageClass.Flat, "flat.fit"));
        BasketId[] ids = Enumerable.Range(1, 4).Select(n => BasketId.GetId(EnumRallazoImageClass.Object, n)).ToArray();
        for (int n = 0; n < 4; n++)
        {
            WriteFrame($"c{n}a.fit", 10, (x, y) => light[n] * Stars(0, 0)(x, y));
            WriteFrame($"c{n}b.fit", 10, (x, y) => light[n] * Stars(4, -3)(x, y));
            obs.Baskets[ids[n]].Add($"c{n}a.fit");
            obs.Baskets[ids[n]].Add($"c{n}b.fit");
        }
        var color = (ObsProcess_ImagingColor)obs.Process;
        ProcessStepParams_Colorization mix = color.PARAM_COLOR;
        mix.GREEN.Set(0.2, 2.4, 0.1);

        foreach (ERallazoProcessStep step in obs.Process.PROCESS_STEP)
            Assert.True(Step(obs, step), step.ToString());
        Assert.True(File.Exists(obs.Process.GetFinalFilename()));

        // Each basket's stack file holds its own light: the brightest star, 5000 on each frame, twice.
        double[][] stacks = ids.Select(id =>
            FitsReader.LoadImage_double(obs.Process.GetFilename(id, ERallazoProcessStep.stack), 1, out double[] data, out _) ? data : null).ToArray();
        int star = Array.IndexOf(stacks[0], stacks[0].Max());
        for (int n = 0; n < 4; n++)
            Assert.InRange(stacks[n][star], light[n] * 9900, light[n] * 10100);
        double Mix(Func<BasketColorParams, double> coef) =>
            stacks[1][star] * coef(mix.RED) + stacks[2][star] * coef(mix.GREEN) + stacks[3][star] * coef(mix.BLUE);
        double[] expected = { Mix(c => c.RED_coef), Mix(c => c.GREEN_coef), Mix(c => c.BLUE_coef) };
        double[] Layers() => new[] { color.DATA_IMGCOL.imgColorized.COLOR_LAYER.LAYER_RED[star],
            color.DATA_IMGCOL.imgColorized.COLOR_LAYER.LAYER_GREEN[star], color.DATA_IMGCOL.imgColorized.COLOR_LAYER.LAYER_BLUE[star] };
        Assert.Equal(expected, Layers(), (a, b) => Math.Abs(a - b) < 1e-3 * a);

        Assert.True(obs.Process.ComputeProcess());
        Assert.Equal(expected, Layers(), (a, b) => Math.Abs(a - b) < 1e-3 * a);
    }

    /// <summary>What the basket and process panels set is in the observation file and comes back when it is opened.</summary>
    [Fact]
    public void Observation_file_keeps_baskets_and_process_settings()
    {
        RallazoObservation obs = CreateObservation(RallazoProcessId.Alpy600,
            (EnumRallazoImageClass.Object, "object1.fit"), (EnumRallazoImageClass.Object, "object2.fit"), (EnumRallazoImageClass.Calibration, "lamp.fit"));
        var p = (ProcessParams_Alpy)obs.Process.Params;
        p.Extraction.SpectrumArea.Bottom = 22;
        p.Extraction.SpectrumArea.Top = 38;
        p.CalibrationX.Method = EWavelengthCalibrationMethod.manual;
        p.CalibrationX.MethodParams = new ProcessStepParams_CalibX_manual(new double[] { 3800, 24, 0.5, 0, 0 }, 0.1);
        Assert.True(obs.Save());

        var opened = new RallazoObservation();
        Assert.True(opened.Load(obs.GetFilename().FullName));
        Assert.Equal("Star", opened.Name);
        Assert.Equal(RallazoProcessId.Alpy600, opened.Process.ProcessIdentifier);
        Assert.Equal(new[] { "object1.fit", "object2.fit" }, opened.Baskets.GetBasket_MainObject());
        Assert.Equal(new[] { "lamp.fit" }, opened.Baskets.Values.Single(b => b.Header.Id.RallazoType.Value == EnumRallazoImageClass.Calibration));
        var back = Assert.IsType<ProcessParams_Alpy>(opened.Process.Params);
        Assert.Equal((22.0, 38.0), (back.Extraction.SpectrumArea.Bottom, back.Extraction.SpectrumArea.Top));
        Assert.Equal(EWavelengthCalibrationMethod.manual, back.CalibrationX.Method);
        Assert.Equal(new double[] { 3800, 24, 0.5, 0, 0 }, Assert.IsType<ProcessStepParams_CalibX_manual>(back.CalibrationX.MethodParams).CalibCoef);
    }

    /// <summary>A step panel's run on one basket: the dark master alone, the median of its frames, nothing else computed.</summary>
    [Fact]
    public void One_step_on_one_basket_computes_only_its_master()
    {
        WriteFrame("offset.fit", 0, (x, y) => 0);
        WriteFrame("dark1.fit", 10, (x, y) => 0);
        WriteFrame("dark2.fit", 10, (x, y) => 2);
        WriteFrame("dark3.fit", 10, (x, y) => x == 7 && y == 9 ? 5000 : 4);
        RallazoObservation obs = CreateObservation(RallazoProcessId.Alpy600, (EnumRallazoImageClass.Offset, "offset.fit"),
            (EnumRallazoImageClass.Dark, "dark1.fit"), (EnumRallazoImageClass.Dark, "dark2.fit"), (EnumRallazoImageClass.Dark, "dark3.fit"));

        ProcessExecContext context = ProcessExecContext.GetContext(ERallazoProcessStep.master, EnumRallazoImageClass.Dark, -1);
        context.DeleteProcessObsoletesFiles = false;
        Assert.True(obs.Process.ProcessStep(context));

        BasketId dark = obs.Baskets.Values.Single(b => b.Header.Id.RallazoType.Value == EnumRallazoImageClass.Dark).Header.Id;
        BasketId offset = obs.Baskets.Values.Single(b => b.Header.Id.RallazoType.Value == EnumRallazoImageClass.Offset).Header.Id;
        Assert.True(FitsReader.LoadImage_double(obs.Process.GetFilename(dark, ERallazoProcessStep.master), 1, out double[] master, out _));
        Assert.All(master, v => Assert.Equal(202, v, 3));
        Assert.False(File.Exists(obs.Process.GetFilename(offset, ERallazoProcessStep.master)));
    }

    /// <summary>Four echelle orders along the rows 12, 24, 36 and 48; each order carries the same spectrum.</summary>
    static Func<int, int, double> Orders(double continuum, params double[] lines) =>
        (x, y) => new[] { 12, 24, 36, 48 }.Sum(r => Gauss(y, r, 1.5)) * (continuum + lines.Sum(c => 3000 * Gauss(x, c, 1.5)));

    /// <summary>The eShel steps from the masters to the extraction: the orders found on the flat, then each order on its own.</summary>
    [Fact]
    public void EShel_separates_and_extracts_each_detected_order()
    {
        WriteFrame("offset.fit", 0, (x, y) => 0);
        WriteFrame("dark.fit", 10, (x, y) => 0);
        WriteFrame("flat.fit", 10, Orders(2000));
        WriteFrame("object.fit", 10, Orders(500, 70));
        WriteFrame("lamp.fit", 10, Orders(0, 40, 100, 170));
        RallazoObservation obs = CreateObservation(RallazoProcessId.eShel,
            (EnumRallazoImageClass.Offset, "offset.fit"), (EnumRallazoImageClass.Dark, "dark.fit"), (EnumRallazoImageClass.Flat, "flat.fit"),
            (EnumRallazoImageClass.Object, "object.fit"), (EnumRallazoImageClass.Calibration, "lamp.fit"));
        var eshel = (ObsProcess_eShel)obs.Process;
        eshel.ParamsEshel.Orders.Min = 39;
        eshel.ParamsEshel.Orders.Max = 42;
        // The reference order the user points at on the flat: order 40 on row 36.
        var reference = eshel.ParamsEshel.Orders.Detection.OrderReference;
        (reference.Order, reference.PositionX, reference.PositionY) = (40, W / 2, 36);

        foreach (ERallazoProcessStep step in new[] { ERallazoProcessStep.master, ERallazoProcessStep.preprocess, ERallazoProcessStep.ordersDetection,
            ERallazoProcessStep.ordersSeparation, ERallazoProcessStep.geometryEchelle, ERallazoProcessStep.extraction })
            Assert.True(Step(obs, step), step.ToString());

        // Numbered from the reference, the order number falling as the row grows; traced straight along the row from the first column.
        foreach (var (order, row) in new[] { (42, 12), (41, 24), (40, 36), (39, 48) })
        {
            ProcessStepResults_OrderDetection detected = eshel.ResultsEshel.Orders[order];
            Assert.Equal(row, detected.VerticalPosition_Y, 1);
            Assert.Equal(row, detected.Polynomial[0], 1);
            Assert.Equal(0, detected.MinX);
        }

        // Each order's spectrum: the continuum summed across the order (500 a row at its centre), the line 7 times it.
        BasketId objectId = obs.Baskets.GetBasket_MainObject().Header.Id;
        for (int order = 39; order <= 42; order++)
        {
            Assert.True(FitsReader.LoadImage_double(obs.Process.GetFilename(objectId, ERallazoProcessStep.extraction, 0, order), 1, out double[] spectrum, out _));
            // The order runs over the columns it was traced on.
            Assert.Equal(eshel.ResultsEshel.Orders[order].MaxX - eshel.ResultsEshel.Orders[order].MinX + 1, spectrum.Length);
            Assert.InRange(spectrum[150], 0.97 * 500 * Math.Sqrt(2 * Math.PI) * 1.5, 1.01 * 500 * Math.Sqrt(2 * Math.PI) * 1.5);
            Assert.Equal(70, Array.IndexOf(spectrum, spectrum.Max()));
            Assert.Equal(7, spectrum[70] / spectrum[150], 1);
        }
    }
}
