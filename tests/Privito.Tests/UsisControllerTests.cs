using System.Net;
using System.Net.Sockets;
using MilaVio.Common.Com;
using MilaVio.Device.USIS;
using MilaVio.Device.USIS.Com;
using UsisDevice;
using USIS;
using USIS.Message;
using USIS.Property.Base;
using Xunit;

namespace Privito.Tests;

/// <summary>
/// The USIS controller (008): its device list and its Stop all and Update firmware orders, through
/// RallazoDevice_USIS as MainWindow uses it. MainWindow opens a serial port through RallazoDevice_USIS.Connect,
/// whose ConnectToDevice names the WPF simulator window, so the device's link is given here as an IP link to the
/// device stand-in.
/// </summary>
public class UsisControllerTests
{
    [Fact]
    public void StopAllAndRebootOrdersReachTheDevice()
    {
        // as MainWindow.ReadUsisDevices: every device of every *.yaml of the device folder
        var devices = new List<RallazoDevice_USIS>();
        foreach (FileInfo file in new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "Templates")).GetFiles("*.yaml"))
            if (USIS_Device.ReadDevice_Yaml(file.FullName, out USIS_Device[] read))
                devices.AddRange(read.Select(device => new RallazoDevice_USIS() { Device = device }));
        RallazoDevice_USIS usis = Assert.Single(devices);

        using var stand_in = new UsisDeviceServer(usis.Device.Duplicate());
        stand_in.Start();
        var link = new USIS_IpComMgr();
        Assert.True(link.Connect(new ConnexionParameters_IP() { IpAddress = "127.0.0.1", Port = stand_in.Port }));
        usis.CommunicationManager = link;
        try
        {
            usis.RequestOrder(USIS_OrderMessage.Create(EUSIS_Command.Stop, "ALL", EUSIS_Attribute.Value, ""), false);
            Assert.True(usis.RequestOrder(USIS_OrderMessage.Create(EUSIS_Command.System, "REBOOT", EUSIS_Attribute.Value, ""), false));
            Assert.True(SpinWait.SpinUntil(() => { lock (stand_in.Device) return stand_in.Orders.Count == 2; }, 5000));
            Assert.Equal((EUSIS_Command.Stop, "ALL"), (stand_in.Orders[0].Command, stand_in.Orders[0].Property));
            Assert.Equal((EUSIS_Command.System, "REBOOT"), (stand_in.Orders[1].Command, stand_in.Orders[1].Property));
        }
        finally { link.Disconnect(); }
    }

    /// <summary>A write the device never answers is reported failed, so Run stops at it, even when the model already holds the value.</summary>
    [Fact]
    public void UnansweredWriteFails()
    {
        Assert.True(USIS_Device.ReadDevice_Yaml(Path.Combine(AppContext.BaseDirectory, "Templates", "USIS_Demo.yaml"), out USIS_Device[] read));
        var usis = new RallazoDevice_USIS() { Device = read[0] };
        var silent = new TcpListener(IPAddress.Loopback, 0);   // takes the link, answers nothing
        silent.Start();
        var link = new USIS_IpComMgr();
        Assert.True(link.Connect(new ConnexionParameters_IP() { IpAddress = "127.0.0.1", Port = ((IPEndPoint)silent.LocalEndpoint).Port }));
        usis.CommunicationManager = link;
        try
        {
            Assert.False(usis.RequestOrder(USIS_OrderMessage.Create(EUSIS_Command.Set, "EXPTIME", EUSIS_Attribute.Value, "1"), false));
        }
        finally { link.Disconnect(); silent.Stop(); }
    }

    /// <summary>A stop order given while Run waits on a property write ends Run: the remaining properties are not written.</summary>
    [Fact]
    public void StopDuringAWriteEndsRun()
    {
        Assert.True(USIS_Device.ReadDevice_Yaml(Path.Combine(AppContext.BaseDirectory, "Templates", "USIS_Demo.yaml"), out USIS_Device[] read));
        var usis = new RallazoDevice_USIS() { Device = read[0] };
        using var stand_in = new UsisDeviceServer(usis.Device.Duplicate());
        stand_in.Start();
        var link = new USIS_IpComMgr();
        link.FramesReceived += (EventHandler<USIS_Frame[]>)Delegate.CreateDelegate(typeof(EventHandler<USIS_Frame[]>), usis, "OnUsisFramesReceived");
        Assert.True(link.Connect(new ConnexionParameters_IP() { IpAddress = "127.0.0.1", Port = stand_in.Port }));
        usis.CommunicationManager = link;
        // the user stops all while the device applies the first write (EXPTIME); FILTER would be written next
        stand_in.Device.Properties["EXPTIME"].DataUpdated += (s, e) => usis.RequestOrder(USIS_OrderMessage.Create(EUSIS_Command.Stop, "ALL", EUSIS_Attribute.Value, ""), false);
        var run_params = new UsisParams();
        foreach (string name in new[] { "EXPTIME", "FILTER" })
            run_params.Properties.Add(name, usis.Device.Properties[name].Clone());
        run_params.Properties["EXPTIME"].Update(USIS_OrderMessage.Create(EUSIS_Command.Set, "EXPTIME", EUSIS_Attribute.Value, "2"));
        try
        {
            usis.Run(run_params);
            lock (stand_in.Device)
                Assert.Equal(new[] { (EUSIS_Command.Set, "EXPTIME"), (EUSIS_Command.Stop, "EXPTIME") }, stand_in.Orders.Select(o => (o.Command, o.Property)));
        }
        finally { link.Disconnect(); }
    }
}
