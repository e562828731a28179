using FITS;
using MilaVio.Acquisition;
using MilaVio.Common.Context;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Observation;
using MilaVio.Observation.Definition;
using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Process;
using MilaVio.Sequence;
using MilaVio.Sequence.Disk;
using MilaVio.Session;
using Xunit;

namespace Privito.Tests;

/// <summary>
/// Observations of a session and the acquisition to disk. Both reach the session through
/// RallazoRunningContext.Instance, given here without its WPF constructor (RunningContextSetup).
/// </summary>
[Collection("session file")]
public class AcquisitionTests : IDisposable
{
    readonly DirectoryInfo m_folder = Directory.CreateTempSubdirectory("privito-acq-");
    readonly RallazoRunningContext m_context;

    public AcquisitionTests()
    {
        m_context = RunningContextSetup.Install(RallazoProcessId.Image, m_folder);
    }

    public void Dispose()
    {
        RunningContextSetup.Remove();
        foreach (string file in SessionFiles("*"))
            File.Delete(file);
        m_folder.Delete(true);
    }

    /// <summary>The program joins the session folder and a file name with a backslash, a plain character here: the files sit beside the folder.</summary>
    string[] SessionFiles(string pattern) => Directory.GetFiles(m_folder.Parent.FullName, m_folder.Name + "\\" + pattern);

    /// <summary>As the session window does: created from the session's context and process, saved, added, then opened from its file.</summary>
    [Fact]
    public void Observation_created_in_the_session_is_opened_from_its_file()
    {
        RallazoSession session = m_context.Session;
        RallazoObservation obs = RallazoObservation.CreateObservation("Vega", new RallazoObservationObject() { Name = "Vega" }, session.Context.Duplicate(), session.ProcessId);
        Assert.True(obs.Save());
        Assert.True(session.AddNewObservation(obs));
        Assert.False(session.AddNewObservation(obs));

        var opened = new RallazoObservation();
        Assert.True(opened.Load(Assert.Single(SessionFiles("*." + RallazoObservation.FileExtension))));
        Assert.Equal("Vega", opened.Name);
        Assert.Equal(session.ProcessId, opened.Process.ProcessIdentifier);
        Assert.Equal(obs.Baskets.Count, opened.Baskets.Count);
    }

    /// <summary>
    /// The disk source and its runner take two images from the INDI simulator camera into the session folder.
    /// The runner's Run passes the devices of RallazoDeviceContext, which WPF timers keep from being made here;
    /// the item is run with the camera as Run would pass it.
    /// </summary>
    [Fact]
    public void Acquisition_to_disk_writes_the_INDI_camera_images_with_their_header()
    {
        using var server = new DradaBex.Tests.IndiServer();
        RallazoDevice_Camera camera = IndiCameraSetup.Connect(server);

        var source = new AcqSource_ItemDisk();
        source.ITEM_DISK.RootName = "M42";
        source.SEQUENCE_ITEM.SetDeviceParam(new CameraParams { Exposure_ms = 100, Count = 2 });
        Assert.True(source.ITEM_DISK.CanRun());
        IAcqSource_Runner runner = source.GetRunner();
        runner.SOURCE = source;
        try
        {
            Assert.True(((AcqSource_RunnerItemDisk)runner).RunItem(source.SEQUENCE_ITEM,
                new Dictionary<DeviceIdentifier, IRallazoDevice> { { DeviceIdentifier.Camera1, camera } }, out _));
        }
        finally { camera.Disconnect(); }

        string[] files = SessionFiles("M42_0s_*.fit");
        Assert.Equal(2, files.Length);
        foreach (string file in files)
        {
            Assert.True(FitsReader.LoadImage_Int32(file, 1, out int[] data, out FitsHeader header));
            Assert.Equal(camera.CCDSizeX * camera.CCDSizeY, data.Length);
            Assert.True(header.GetKey("EXPTIME", out FitsKey exptime));
            Assert.Equal(0.1, Convert.ToDouble(exptime.KEYVALUE, System.Globalization.CultureInfo.InvariantCulture), 6);
        }
    }
}
