using MilaVio.Algorithms.CMOS;
using MilaVio.Common.Tools.AuDela;
using MilaVio.Common.Log;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Observation.Process.Params;
using Xunit;

namespace Privito.Tests;

/// <summary>
/// Image tools: the CMOS telegraph-noise correction and the registration crop that the imaging stack
/// rests on (the cropping tool's area is computed in its window, which does not load here).
/// </summary>
public class ProcessingToolsTests
{
    /// <summary>
    /// CMED on a 3x3 window of 1 to 9 (median 5): the centre is replaced when it lies further from the median than
    /// the median deviation of the other slots (1, 1, 2, 2, 3, 3, 4, 4: 3), kept at 3 from it, replaced at 25.
    /// </summary>
    [Fact]
    public void Cmos_CMED_replaces_a_pixel_only_beyond_the_median_deviation_of_its_window()
    {
        foreach (var (centre, expected) in new[] { (8, 8), (30, 5) })
        {
            int[] window = { 1, 2, 3, 4, centre, 6, 7, 9, 5 };
            var acq = new RallazoImageAcq();
            acq.Init(3, 3);
            acq.DATA = window;
            var process = new RallazoImageProcess();
            process.Init(3, 3);
            process.DATA = window.Select(v => (double)v).ToArray();

            Assert.True(CMOSTelegraphCorrection.CMED(acq, 3, out RallazoImageAcq correctedAcq));
            Assert.True(CMOSTelegraphCorrection.CMED(process, 3, out RallazoImageProcess corrected));
            Assert.Equal(expected, correctedAcq.DATA[4]);
            Assert.Equal(expected, corrected.DATA[4]);
        }
    }

    /// <summary>CMOS binning of a 4x4 frame of ones by 2: every bin, the last column and row too, sums four pixels.</summary>
    [Fact]
    public void Cmos_binning_sums_every_bin_up_to_the_last_column_and_row()
    {
        var process = new RallazoImageProcess();
        process.Init(4, 4);
        Array.Fill(process.DATA, 1.0);
        process.Bin(2);
        Assert.Equal(new double[] { 4, 4, 4, 4 }, process.DATA);
        var acq = new RallazoImageAcq();
        acq.Init(4, 4);
        Array.Fill(acq.DATA, 1);
        Assert.Equal(new[] { 4, 4, 4, 4 }, acq.Bin(2, 2).DATA);
    }

    /// <summary>
    /// Registration resamples each frame onto the first and narrows the shared crop: three frames moved by (3, 2),
    /// (5, -1) and (-4, -3) share what the largest move each way leaves.
    /// </summary>
    [Fact]
    public void Registration_crop_keeps_what_the_largest_move_each_way_leaves()
    {
        var frame = new RallazoImageAcq();
        frame.Init(40, 30);
        var crop = new RallazoAreaInt();
        crop.Init(40, 30);
        foreach (var (dx, dy) in new[] { (3.0, 2.0), (5.0, -1.0), (-4.0, -3.0) })
        {
            var moved = new RallazoImageAcq();
            moved.Init(40, 30);
            var coefa = new tt.TT_COEFA { a = new[] { 1, 0, dx, 0, 1, dy } };
            tt_util2.tt_util_regima1(frame, moved, coefa, 0, 1, crop);
        }
        Assert.Equal((4, 34, 3, 27), (crop.Left, crop.Right, crop.Bottom, crop.Top));
    }

    /// <summary>Update clips a 40x30 area inward on every side: a higher top is kept at 29, a lower one taken.</summary>
    [Fact]
    public void Area_update_clips_every_border_inward()
    {
        var area = new RallazoAreaInt();
        area.Init(40, 30);
        area.Update(2, 45, 35, -1);
        Assert.Equal((2, 39, 0, 29), (area.Left, area.Right, area.Bottom, area.Top));
        area.Update(3, 37, 25, 1);
        Assert.Equal((3, 37, 1, 25), (area.Left, area.Right, area.Bottom, area.Top));
    }

    /// <summary>
    /// Optimal extraction of a 20x10 frame over rows 400 to 500 (the default area, past its top) fails and builds no
    /// spectrum, while rows 2 to 8 give one 20 pixels wide (ProcessStep_Extraction is internal).
    /// </summary>
    [Fact]
    public void Extraction_outside_the_frame_fails_without_a_spectrum()
    {
        var frame = new RallazoImageProcess();
        frame.Init(20, 10);
        Array.Fill(frame.DATA, 100.0);
        var parameters = new ProcessStepParams_Extraction { RejectionCoef = 1000 };
        var extract = typeof(RallazoImageProcess).Assembly
            .GetType("MilaVio.Observation.Process.Step.Extraction.ProcessStep_Extraction").GetMethod("ExtractSpectrum");
        object[] args = { frame, frame, parameters, new RallazoLogger(), null };
        Assert.False((bool)extract.Invoke(null, args));
        Assert.Null(args[4]);

        parameters.SpectrumArea.Bottom = 2;
        parameters.SpectrumArea.Top = 8;
        Assert.True((bool)extract.Invoke(null, args));
        Assert.Equal(20, ((RallazoImageProcess)args[4]).Width);
    }
}
