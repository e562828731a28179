using DradaBex.IndiCom;
using DradaBex.IProperties;
using Xunit;

namespace DradaBex.Tests;

/// <summary>Recorded simulator traffic (Data/ccd_simulator_traffic.xml) replayed through IndiManager.TextReceived.</summary>
public class ParserTests
{
    static readonly string Traffic = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "ccd_simulator_traffic.xml"));

    [Theory]
    [InlineData(1)]
    [InlineData(97)]
    [InlineData(1 << 20)]
    public void RecordedTrafficGivesTheSameDeviceInAnyChunkSize(int chunk)
    {
        // Two managers fed in turn, as 004 runs two: each keeps its own pending message.
        var managers = new[] { new IndiManager(), new IndiManager() };
        for (int i = 0; i < Traffic.Length; i += chunk)
            foreach (var manager in managers)
                manager.TextReceived(Traffic.Substring(i, Math.Min(chunk, Traffic.Length - i)));

        foreach (var manager in managers)
        {
            var ccd = Assert.Single(manager.Devices).Value;
            Assert.Equal(49, ccd.PropertiesCount);
            Assert.True(ccd.GetSwitch("CONNECTION", "CONNECT", out var connect));
            Assert.True(connect.State);
            // set messages update members: what they leave out stays, what they carry is taken.
            Assert.True(ccd.GetNumber("CCD_BINNING", "HOR_BIN", out var bin));
            Assert.Equal((1d, 4d, "%2.0f", "X"), (bin.value, bin.max, bin.format, bin.Label));
            Assert.True(ccd.GetNumber("CCD_FRAME", "WIDTH", out var width));
            Assert.Equal((1280d, 1d, 1280d), (width.value, width.min, width.max));
        }
    }

    [Fact]
    public void LightsAndBlobsWithoutFormatAreStored()
    {
        var manager = new IndiManager();
        manager.TextReceived("<defLightVector device=\"D\" name=\"STATUS\" state=\"Ok\"><defLight name=\"READY\" label=\"Ready\">Busy</defLight></defLightVector>"
            + "<setBLOBVector device=\"D\" name=\"IMG\" state=\"Ok\"><oneBLOB name=\"B\" size=\"3\">AQID</oneBLOB></setBLOBVector>");
        var device = manager.Devices["D"];
        Assert.True(device.Lights["STATUS"].Get("READY", out var light));
        Assert.Equal(IPropertyState.IPS_BUSY, light.State);
        Assert.True(device.BLOBs["IMG"].Get("B", out var blob));
        Assert.True(blob.DecompressBLOB(out var bytes));
        Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
    }

    [Fact]
    public void SetNumberWithoutSendStoresTheValueOnly()
    {
        var device = new DradaBex.Device.IndiDeviceBase { Name = "D" };
        var sent = new List<string>();
        device.MessageToSend += (s, m) => sent.Add(m);
        device.SetNumber("CCD_BINNING", "HOR_BIN", 2, send: false);
        Assert.Equal(2, device.GetNumber("CCD_BINNING", "HOR_BIN"));
        Assert.Empty(sent);
        device.SetNumber("CCD_BINNING", "HOR_BIN", 3);
        Assert.Contains(">3</oneNumber>", Assert.Single(sent));
    }
}
