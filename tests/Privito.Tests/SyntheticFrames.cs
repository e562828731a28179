using FITS;
using MilaVio.Common.Context;
using MilaVio.Observation;
using MilaVio.Observation.Definition;
using MilaVio.Observation.Process;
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

/// <summary>
/// A test class whose running context (RunningContextSetup) has its session in the "session" folder of a temporary
/// folder, and whose processes size their worker pool from this machine's cores.
/// </summary>
public abstract class SessionFolderTests : IDisposable
{
    protected readonly DirectoryInfo m_root;
    protected readonly DirectoryInfo m_folder;
    protected readonly RallazoRunningContext m_context;

    protected SessionFolderTests(string prefix, RallazoProcessId processId)
    {
        m_root = Directory.CreateTempSubdirectory(prefix);
        m_folder = m_root.CreateSubdirectory("session");
        m_context = RunningContextSetup.Install(processId, m_folder);
        SyntheticFrames.SetCoreCount();
    }

    public void Dispose()
    {
        RunningContextSetup.Remove();
        m_root.Delete(true);
    }

    /// <summary>An observation made as the session window makes it.</summary>
    protected RallazoObservation CreateObservation(RallazoProcessId id, string name)
    {
        m_context.Session.ProcessId = id;
        return RallazoObservation.CreateObservation(name, new RallazoObservationObject() { Name = "Star" }, m_context.Session.Context.Duplicate(), id);
    }
}
