using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace DradaBex.Tests;

/// <summary>A real INDI server with the CCD simulator on 127.0.0.1, a free port and its own socket path.</summary>
public sealed class IndiServer : IDisposable
{
    public int Port { get; }
    readonly Process m_process;

    public IndiServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        m_process = Process.Start(new ProcessStartInfo("indiserver", $"-p {Port} -u /tmp/dradabex_tests_{Port} indi_simulator_ccd")
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            // Drivers save some settings (the transfer format) in $HOME/.indi and load them on connect.
            Environment = { ["HOME"] = $"/tmp/dradabex_tests_{Port}_home" },
        });
        m_process.OutputDataReceived += (s, e) => { };
        m_process.ErrorDataReceived += (s, e) => { };
        m_process.BeginOutputReadLine();
        m_process.BeginErrorReadLine();
        if (!Wait.Until(CanConnect))
        {
            Dispose();
            throw new InvalidOperationException("indiserver did not start on port " + Port);
        }
    }

    bool CanConnect()
    {
        using var client = new TcpClient();
        client.Connect(IPAddress.Loopback, Port);
        return true;
    }

    public void Kill()
    {
        if (!m_process.HasExited)
            m_process.Kill(true);
        m_process.WaitForExit(5000);
    }

    public void Dispose() => Kill();
}

static class Wait
{
    /// <summary>Polls the condition until it holds or the time is up; an exception counts as not yet.</summary>
    public static bool Until(Func<bool> condition, int timeout_ms = 10000)
    {
        var watch = Stopwatch.StartNew();
        do
        {
            try { if (condition()) return true; } catch { }
            Thread.Sleep(20);
        }
        while (watch.ElapsedMilliseconds < timeout_ms);
        return false;
    }
}
