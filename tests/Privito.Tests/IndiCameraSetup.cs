using MilaVio.Common.Com;
using MilaVio.Device.Camera;
using Xunit;

namespace Privito.Tests;

/// <summary>
/// The INDI camera of 004, connected to the CCD simulator of the given test server, once it has read the sensor's
/// size and exposure limits (the simulator sends them after the connection, and the camera reads them a second later).
/// </summary>
static class IndiCameraSetup
{
    public static RallazoDevice_Camera Connect(DradaBex.Tests.IndiServer server)
    {
        var camera = (RallazoDevice_Camera)Activator.CreateInstance(typeof(RallazoDevice_Camera).Assembly.GetType("MilaVio.Device.Camera.INDI.IndiCamera"));
        camera.DetectedInfo.Name = "CCD Simulator";
        camera.DetectedInfo.ConnexionParameters = new ConnexionParameters_IP() { IpAddress = "127.0.0.1", Port = server.Port };
        Assert.True(camera.Reconnect());
        Assert.True(SpinWait.SpinUntil(() => camera.CCDSizeX > 0 && camera.CCDSizeY > 0, 10000));
        return camera;
    }
}
