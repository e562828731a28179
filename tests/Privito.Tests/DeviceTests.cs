using System.Net.Sockets;
using System.Xml;
using MilaVio.Common.Com;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Device.FilterWheel;
using MilaVio.Device.FilterWheel.NullDevice;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Device.LightSourceSelector.NullLightSourceSelector;
using MilaVio.Device.Rotator;
using MilaVio.Device.Rotator.NullDevice;
using MilaVio.Device.USIS.Com;
using MilaVio.Img;
using UsisDevice;
using USIS;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;
using Xunit;

namespace Privito.Tests;

/// <summary>Devices that run here: the INDI camera on a simulated CCD, the USIS link to the device stand-in, the null rotator and filter wheel, the light-source simulator.</summary>
// The INDI simulator tests share one collection with the acquisition test, so their servers and drivers do not run side by side.
[Collection("session file")]
public class DeviceTests
{
    static USIS_Device DemoDevice()
    {
        // Each call parses the template copied beside the test binaries again, returning its first
        // device.
        Assert.True(USIS_Device.ReadDevice_Yaml(Path.Combine(AppContext.BaseDirectory, "Templates", "USIS_Demo.yaml"), out USIS_Device[] devices));
        return devices[0];
    }

    [Fact]
    public void IndiCameraExposesAFitsImage()
    {
        using var server = new DradaBex.Tests.IndiServer();
        var camera = IndiCameraSetup.Connect(server);
        // With Rotate set, the image comes out transposed, as the width and height asserts below
        // show.
        camera.Rotate = true;
        try
        {
            Assert.True(camera.StartExposure(100));
            // Polls the camera for up to 20 s until the exposure is ready.
            Assert.True(SpinWait.SpinUntil(camera.IsImageReady, 20000));
            Assert.True(camera.GetImage(out RallazoImageAcq image, out _, out _));
            // A square sensor would hide the swap of width and height.
            Assert.NotEqual(camera.CCDSizeX, camera.CCDSizeY);
            Assert.Equal(camera.CCDSizeY, image.Width);
            Assert.Equal(camera.CCDSizeX, image.Height);
        }
        finally { camera.Disconnect(); }
    }

    /// <summary>Orders go out through USIS_IpComMgr; replies, whole or cut across reads, update the device model.</summary>
    [Fact]
    public void UsisOrdersAndRepliesUpdateTheDeviceModel()
    {
        using var stand_in = new UsisDeviceServer(DemoDevice());
        stand_in.Start();
        USIS_Device model = DemoDevice();
        // FramesReceived may fire off the test thread, so the list is locked both where replies
        // are added and where they are counted.
        var replies = new List<USIS_ReplyMessage>();
        var link = new USIS_IpComMgr();
        link.FramesReceived += (s, frames) =>
        {
            // Only frames that parse as a reply and that the model accepts are counted.
            foreach (USIS_Frame frame in frames)
                if (USIS_ReplyMessage.Create(frame.Segments, out USIS_ReplyMessage reply) && model.Update(reply))
                    lock (replies) replies.Add(reply);
        };
        Assert.True(link.Connect(new ConnexionParameters_IP() { IpAddress = "127.0.0.1", Port = stand_in.Port }));
        try
        {
            link.SendRequest(USIS_OrderMessage.Create(EUSIS_Command.Set, "EXPTIME", EUSIS_Attribute.Value, "2.5"));
            // The single Set order should give exactly one accepted reply within 5 s.
            Assert.True(SpinWait.SpinUntil(() => { lock (replies) return replies.Count == 1; }, 5000));
            Assert.Equal(2.5, ((USIS_Value)model.Properties["EXPTIME"]).Value);
            Assert.Equal(2.5, ((USIS_Value)stand_in.Device.Properties["EXPTIME"]).Value);
        }
        finally { link.Disconnect(); }

        var buffer = new USIS_BufferMgr();
        byte[] bytes = stand_in.Device.Properties["FILTER"].GetAnswerFrameBytes(EUSIS_Command.Get, EUSIS_Attribute.Value, "C00");
        // Only the first 5 bytes are added, which is not a whole frame, so extraction fails.
        buffer.Add(bytes, 5);
        Assert.False(buffer.ExtractUSIS_Frame(out _));
        // Adding the rest completes the frame, and the two pieces yield exactly one frame.
        buffer.Add(bytes.Skip(5).ToArray(), bytes.Length - 5);
        Assert.True(buffer.ExtractUSIS_Frame(out USIS_Frame[] cut));
        Assert.Single(cut);
    }

    [Fact]
    public void NullRotatorIsPositionedOnlyOnceItsMoveIsOver()
    {
        var rotator = new Rotator_NullDevice();
        Assert.True(rotator.Connect(Rotator_NullDevice.GetDetectedItem()));
        Assert.True(rotator.StartRotate(new RotatorParams() { Angle_deg = 2 }));
        // The move takes time, so the rotator is not positioned right after the start.
        Assert.False(rotator.IsPositioned());
        // Polls for up to 3 s until the move ends at 2 degrees.
        Assert.True(SpinWait.SpinUntil(rotator.IsPositioned, 3000));
        Assert.Equal(2m, rotator.POSITION);
    }

    [Fact]
    public void NullFilterWheelTurnsToAnExistingSlot()
    {
        var wheel = new FilterWheel_NullDevice();
        Assert.True(wheel.Connect(FilterWheel_NullDevice.GetDetectedItem()));
        var result = (FilterWheelResults)wheel.Run(new FilterWheelParams() { FILTER = 2 });
        Assert.True(result.Succeeded);
        Assert.Equal(2, wheel.FILTER);
        // Right after StartRotate the wheel reports slot 0, before it reaches slot 3.
        Assert.True(wheel.StartRotate(new FilterWheelParams() { FILTER = 3 }));
        Assert.Equal(0, wheel.FILTER);
        // A slot beyond FilterCount makes Run fail.
        Assert.False(wheel.Run(new FilterWheelParams() { FILTER = FilterWheel_NullDevice.FilterCount + 1 }).Succeeded);
    }

    /// <summary>The start reads the saved light source through the base class, so the simulator must be saved to that file.</summary>
    [Fact]
    public void LightSourceSimulatorSelectsALampAndIsSavedWhereTheStartReadsIt()
    {
        var simulator = new RallazoDevice_LightSourceSelector_Simulator();
        Assert.True(simulator.Connect(RallazoDevice_LightSourceSelector_Simulator.GetDetectedItem()));
        var result = (LightSourceSelectorResults)simulator.Run(new LightSourceSelectorParams(ELightSource.Calibration));
        Assert.True(result.Succeeded);
        Assert.Equal(ELightSource.Calibration, simulator.LightSource);
        // The simulator must resolve the same file name as the base class, since the start reads
        // the saved source from there.
        Assert.Equal(new RallazoDevice_LightSourceSelector().GetFilename(1), simulator.GetFilename(1));
    }

    /// <summary>An old sequence file names a device node after its class, or the light source after the older calibration name; a complete one is read as a success.</summary>
    [Fact]
    public void OldFormatDeviceNodesAreRead()
    {
        var doc = new XmlDocument();
        // The node is named after the class and uses Slot; IsSlotDefined="0" leaves the filter
        // undefined.
        doc.LoadXml("<Devices><FilterWheelParams Slot=\"3\" IsSlotDefined=\"0\" /></Devices>");

        Assert.True(DeviceParams.CreateFromXmlNode(doc.DocumentElement.FirstChild, out IDeviceParams read));
        var wheel = Assert.IsType<FilterWheelParams>(read);
        Assert.Equal(3, wheel.FILTER);
        Assert.False(wheel.IsDefined_Filter);

        // The older calibration node name still reads into LightSourceSelectorParams.
        doc.LoadXml("<Devices><eShelCalibrationParams LightSource=\"Flat\" /></Devices>");
        Assert.True(DeviceParams.CreateFromXmlNode(doc.DocumentElement.FirstChild, out read));
        Assert.Equal(ELightSource.Flat, Assert.IsType<LightSourceSelectorParams>(read).LightSource);
    }

    [Fact]
    public void SavedClassThatNoLongerResolvesFailsTheRead()
    {
        var doc = new XmlDocument();
        XmlNode root = doc.AppendChild(doc.CreateElement("Generic"));
        Assert.True(Rotator_NullDevice.GetDetectedItem().WriteXml(root));
        ((XmlElement)root.FirstChild).SetAttribute("Class", "MilaVio.Device.Rotator.Gone");

        var item = new DetectedDeviceItem();
        Assert.False(item.ReadXml(root));
        // After the failed read, Class stays DetectedDeviceItem.
        Assert.Equal(typeof(DetectedDeviceItem), item.Class);
    }
}
