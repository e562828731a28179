using FITS;
using MilaVio.Common.Context;
using Xunit;

namespace Privito.Tests;

/// <summary>Raw camera frames written with 001_FITS into a session folder, for the observation tests.</summary>
static class SyntheticFrames
{
    public static double Gauss(double x, double c, double sigma) => Math.Exp(-(x - c) * (x - c) / (2 * sigma * sigma));

    /// <summary>The program joins the session folder and a file name with a backslash, a plain character here.</summary>
    public static string InSession(DirectoryInfo folder, string name) => folder.FullName + "\\" + name;

    /// <summary>Offset 100, dark current 10 per second, plus the light.</summary>
    public static void Write(DirectoryInfo folder, string name, int w, int h, double exptime, Func<int, int, double> light)
    {
        var data = new int[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                data[y * w + x] = (int)Math.Round(100 + 10 * exptime + light(x, y));
        var header = new FitsHeader();
        header.SetKey("NAXIS", 2);
        header.SetKey("NAXIS1", w);
        header.SetKey("NAXIS2", h);
        header.SetKey("EXPTIME", exptime);
        header.SetKey("DATE-OBS", "2026-01-02T03:04:05");
        Assert.True(FitsWriter.Write(InSession(folder, name), header, data));
    }

    /// <summary>The processes size their worker pool from the core count, which RallazoConfig asks WMI for: none here.</summary>
    public static void SetCoreCount()
    {
        Type config = typeof(RallazoRunningContext).Assembly.GetType("MilaVio.Config.RallazoConfig");
        config.GetField("ProcessorCoreCount").SetValue(config.GetProperty("INSTANCE").GetValue(null), Environment.ProcessorCount);
    }
}
