using System.Net;
using System.Net.Sockets;
using DradaBex.Device;
using DradaBex.IndiCom;
using DradaBex.IProperties;
using FITS;
using Xunit;

namespace DradaBex.Tests;

/// <summary>The client's jobs against indiserver running indi_simulator_ccd.</summary>
public class SimulatorTests : IClassFixture<IndiServer>
{
    const string Ccd = "CCD Simulator";
    readonly IndiServer m_server;

    public SimulatorTests(IndiServer server) => m_server = server;

    IndiManager Start(IndiServer server)
    {
        var manager = new IndiManager();
        Assert.True(manager.Start("127.0.0.1", server.Port, 5, out var status));
        Assert.True(status.IsConnected);
        return manager;
    }

    [Fact]
    public void ConnectReceivesDevicesAndProperties()
    {
        var manager = new IndiManager();
        IndiTcpStartStatus started = null;
        IndiDeviceBase added = null;
        manager.CommunicationStartedStatus += (s, e) => started = e;
        manager.NewDevice += (s, d) => added = d;
        try
        {
            Assert.True(manager.Start("127.0.0.1", m_server.Port, 5, out _));
            Assert.True(Wait.Until(() => added != null && added.Texts.ContainsKey("DRIVER_INFO") && added.Numbers.ContainsKey("POLLING_PERIOD")));
            Assert.True(started.IsConnected);
            Assert.Equal(Ccd, added.Name);
            Assert.Same(added, manager.Devices[Ccd]);
            Assert.True(added.Texts["DRIVER_INFO"].Get("DRIVER_EXEC", out var exec));
            Assert.Equal("indi_simulator_ccd", exec.text);
        }
        finally { manager.Stop(); }
    }

    [Fact]
    public void StartAfterStartAsyncWaitsForItsOwnAnswer()
    {
        // A listener that queues one connection and leaves the next one unanswered.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start(0);
        int port = ((IPEndPoint)silent.LocalEndpoint).Port;
        using var queued = new TcpClient();
        queued.Connect(IPAddress.Loopback, port);
        var manager = new IndiManager();
        try
        {
            manager.StartAsync("127.0.0.1", m_server.Port);
            Assert.True(Wait.Until(() => manager.Devices.ContainsKey(Ccd)));
            // The answer to the first start is not taken for this one.
            Assert.False(manager.Start("127.0.0.1", port, 1, out var status));
            Assert.Equal("No answer", status?.ErrorInfo.Message);
        }
        finally { manager.Stop(); silent.Stop(); }
    }

    [Fact]
    public void ReadsAndSetsNumbersAndSwitches()
    {
        var manager = Start(m_server);
        try
        {
            Assert.True(Wait.Until(() => manager.Devices[Ccd].Numbers.ContainsKey("POLLING_PERIOD") && manager.Devices[Ccd].Switches.ContainsKey("DEBUG")));
            var device = manager.Devices[Ccd];
            INumberVectorProperty period_reply = null;
            ISwitchVectorProperty debug_reply = null;
            device.NumberVectorReceived += (s, v) => { if (v.Name == "POLLING_PERIOD") period_reply = v; };
            device.SwitchVectorReceived += (s, v) => { if (v.Name == "DEBUG") debug_reply = v; };

            Assert.Equal(1000, device.GetNumber("POLLING_PERIOD", "PERIOD_MS"));
            device.SetNumber("POLLING_PERIOD", "PERIOD_MS", 500);
            device.SetSwitch("DEBUG", "ENABLE", true);
            Assert.True(Wait.Until(() => period_reply != null && debug_reply != null));

            Assert.Equal(IPropertyState.IPS_OK, period_reply.State);
            Assert.True(device.GetNumber("POLLING_PERIOD", "PERIOD_MS", out var period));
            // The reply carries the value only: the definition's limits, step and format stay.
            Assert.Equal((500d, 10d, 600000d, 1000d, "%.f"), (period.value, period.min, period.max, period.step, period.format));
            Assert.True(device.GetSwitch("DEBUG", "ENABLE", out var enable));
            Assert.True(device.GetSwitch("DEBUG", "DISABLE", out var disable));
            Assert.Equal((true, "Enable", false), (enable.State, enable.Label, disable.State));
        }
        finally { manager.Stop(); }
    }

    [Fact]
    public void CameraExposesAndSendsAFitsImage()
    {
        var manager = Start(m_server);
        try
        {
            Assert.True(manager.WaitForCamera(Ccd, 10000, out var camera));
            IBLOB image = null;
            INumberVectorProperty temperature_reply = null;
            camera.DeviceBase.BLOBVectorReceived += (s, v) => { if (v.Get("CCD1", out var blob) && blob.BLOB.Length > 0) image = blob; };
            double width_reply = 0;
            camera.DeviceBase.NumberVectorReceived += (s, v) =>
            {
                if (v.Name == "CCD_TEMPERATURE") temperature_reply = v;
                if (v.Name == "CCD_FRAME" && v.Get("WIDTH", out var width)) width_reply = width.value;
            };
            camera.Connected = true;
            // The simulator defines CCD_COOLER after CCD_INFO, CCD_BINNING and CCD_TEMPERATURE: a set sent before
            // the definition arrives is overwritten by it.
            Assert.True(Wait.Until(() => camera.Connected && camera.FullWidth == 1280 && camera.MaxBinX == 4
                && camera.DeviceBase.Switches.ContainsKey("CCD_COOLER")));

            camera.BinX = 2;
            camera.BinY = 2;
            camera.StartX = 0;
            camera.StartY = 0;
            // A frame set sends the whole CCD_FRAME vector from the values held here, and each reply overwrites
            // them: the height is set once the width's reply has come, after the replies to the sets above.
            camera.Width = 640;
            Assert.True(Wait.Until(() => width_reply == 640));
            camera.Height = 480;
            camera.CoolerStarted = true;
            camera.CCDTemperature = -10;
            var binning = camera.DeviceBase.Numbers["CCD_BINNING"];
            Assert.True(Wait.Until(() => binning.State == IPropertyState.IPS_OK && temperature_reply != null && camera.CoolerStarted
                && (camera.BinX, camera.Width, camera.Height) == (2, 640, 480)));
            Assert.NotEqual(IPropertyState.IPS_ALERT, temperature_reply.State);
            Assert.Equal(4, camera.MaxBinX);

            camera.StartExposure(0.1);
            Assert.True(Wait.Until(() => image != null, 20000));
            Assert.Equal(".fits", image.Format);
            Assert.True(image.DecompressBLOB(out var fits));
            Assert.True(FitsReader.LoadImage_int(fits, 1, "CCD1", out var pixels, out var header));
            Assert.Equal(320 * 240, pixels.Length);

            // Compressed, native data comes as zlib (.bin.z): the simulator's whole 16-bit sensor buffer
            // (FITS it packs as .fits.fz instead).
            image = null;
            camera.DeviceBase.SetSwitch("CCD_TRANSFER_FORMAT", "FORMAT_NATIVE", true);
            camera.DeviceBase.SetSwitch("CCD_COMPRESSION", "INDI_ENABLED", true);
            camera.StartExposure(0.1);
            Assert.True(Wait.Until(() => image != null, 20000));
            Assert.Equal(".bin.z", image.Format);
            Assert.True(image.DecompressBLOB(out var raw));
            Assert.Equal(1280 * 1024 * 2, raw.Length);
        }
        finally { manager.Stop(); }
    }

    [Fact]
    public void DisconnectRemovesTheVectorsTheServerDeletes()
    {
        // Its own server: the shared simulator stays as the other tests find it, never connected.
        using var server = new IndiServer();
        var manager = Start(server);
        var late = new IndiManager();
        try
        {
            Assert.True(manager.WaitForCamera(Ccd, 10000, out var camera));
            camera.Connected = true;
            Assert.True(Wait.Until(() => camera.DeviceBase.Numbers.ContainsKey("CCD_EXPOSURE")));
            camera.Connected = false;
            Assert.True(Wait.Until(() => !camera.DeviceBase.Numbers.ContainsKey("CCD_EXPOSURE")));
            // A client that comes after the disconnect is given the vectors the device keeps.
            Assert.True(late.Start("127.0.0.1", server.Port, 5, out _));
            Assert.True(Wait.Until(() => VectorNames(camera.DeviceBase).SequenceEqual(VectorNames(late.Devices[Ccd]))));
        }
        finally { manager.Stop(); late.Stop(); }
    }

    static IEnumerable<string> VectorNames(IndiDeviceBase d) =>
        d.BLOBs.Keys.Concat(d.Lights.Keys).Concat(d.Texts.Keys).Concat(d.Numbers.Keys).Concat(d.Switches.Keys).Order();

    [Fact]
    public void StopsAndReportsALostServer()
    {
        using var server = new IndiServer();
        var manager = new IndiManager();
        var removed = new List<IndiDeviceBase>();
        IndiTcpStartStatus status = null;
        manager.DeviceRemoved += (s, d) => removed.Add(d);
        manager.CommunicationStartedStatus += (s, e) => status = e;
        Assert.True(manager.Start("127.0.0.1", server.Port, 5, out _));
        Assert.True(Wait.Until(() => status != null && manager.Devices.ContainsKey(Ccd)));
        var stopped = manager.TcpManager;
        manager.Stop();
        Assert.Empty(manager.Devices);
        Assert.True(Wait.Until(() => !stopped.IsActive));
        // A stop is not a lost server.
        Assert.True(status.IsConnected);

        Assert.True(manager.Start("127.0.0.1", server.Port, 5, out _));
        string error = null;
        manager.TcpManager.Error += (s, e) => error = e;
        Assert.True(Wait.Until(() => manager.Devices.ContainsKey(Ccd)));
        server.Kill();
        Assert.True(Wait.Until(() => status != null && !status.IsConnected));
        Assert.NotNull(error);
        Assert.Empty(manager.Devices);
        Assert.Equal(Ccd, Assert.Single(removed).Name);
    }
}
