using System.Runtime.CompilerServices;
using System.Xml;
using MilaVio.Acquisition;
using MilaVio.Common.Com;
using MilaVio.Common.Context;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Device.LightSourceSelector.eShelCalibration;
using MilaVio.Device.LightSourceSelector.eShelCalibration.eShelPF0012;
using MilaVio.Device.LightSourceSelector.NullLightSourceSelector;
using MilaVio.Device.Rotator;
using MilaVio.Device.Rotator.R_Thorlabs;
using MilaVio.Observation;
using MilaVio.Observation.Definition;
using MilaVio.Observation.Process;
using MilaVio.Sequence;
using MilaVio.Sequence.Disk;
using MilaVio.Sequence.Observation;
using Xunit;

namespace Privito.Tests;

/// <summary>Devices and sequences: a calibration sequence on the INDI simulator, the Thorlabs rotator on the Kinesis stand-in, the eShel calibration unit.</summary>
[Collection("session file")]
public class DevicesAndSequencesTests
{
    /// <summary>
    /// The process's default sequence, run as the acquisition window runs it, with the INDI camera and the light-source
    /// simulator as the context's devices.
    /// The Offset item asks 0 ms, below the simulator's minimum exposure.
    /// </summary>
    [Fact]
    public void CalibrationSequenceFillsEachBasketWithTheIndiCamera()
    {
        DirectoryInfo folder = Directory.CreateTempSubdirectory("privito-seq-");
        RallazoRunningContext context = RunningContextSetup.Install(RallazoProcessId.Alpy600, folder);
        using var server = new DradaBex.Tests.IndiServer();
        RallazoDevice_Camera camera = IndiCameraSetup.Connect(server);
        var lamps = new RallazoDevice_LightSourceSelector_Simulator();
        Assert.True(lamps.Connect(RallazoDevice_LightSourceSelector_Simulator.GetDetectedItem()));
        SetDevices(context, new Dictionary<DeviceIdentifier, IRallazoDevice> { { DeviceIdentifier.Camera1, camera }, { DeviceIdentifier.LightSource1, lamps } });
        try
        {
            var sequence = (RallazoSequence_Observation)RallazoSequence_Observation.CreateSequence("calib", context.ProcessInventory.DicProcess[RallazoProcessId.Alpy600].Definition);
            foreach (var item in sequence.dicSequence.Values)
            {
                var cam = (CameraParams)item.DicDeviceParams[DeviceIdentifier.Camera1];
                (cam.Count, cam.Exposure_ms) = (1, Math.Min(cam.Exposure_ms, 100));
            }
            RallazoObservation obs = RallazoObservation.CreateObservation("Star", new RallazoObservationObject() { Name = "Star" }, context.Session.Context.Duplicate(), RallazoProcessId.Alpy600);
            new AcqSource_SequenceObs(sequence, obs).GetRunner().Run();

            foreach (EnumRallazoImageClass type in new[] { EnumRallazoImageClass.Offset, EnumRallazoImageClass.Calibration, EnumRallazoImageClass.Flat })
                Assert.Single(obs.Baskets.Values.First(b => b.Header.Id.RallazoType.Value == type));
        }
        finally
        {
            RemoveSequenceRun(camera, folder);
        }
    }

    /// <summary>Gives the running context these devices and new camera parameters (RallazoDeviceContext's constructor makes WPF timers: given without it).</summary>
    static void SetDevices(RallazoRunningContext context, Dictionary<DeviceIdentifier, IRallazoDevice> dic)
    {
        var devices = (RallazoDeviceContext)RuntimeHelpers.GetUninitializedObject(typeof(RallazoDeviceContext));
        typeof(RallazoDeviceContext).GetProperty("DEVICES").SetValue(devices, dic);
        typeof(RallazoRunningContext).GetProperty("CONTEXT_DEVICES").SetValue(context, devices);
        context.PARAMS_CAMERA = new CameraParams();
    }

    /// <summary>Disconnects the camera, removes the running context and deletes the session folder with the files written beside it.</summary>
    static void RemoveSequenceRun(RallazoDevice_Camera camera, DirectoryInfo folder)
    {
        camera.Disconnect();
        RunningContextSetup.Remove();
        foreach (string file in Directory.GetFiles(folder.Parent.FullName, folder.Name + "\\*"))
            File.Delete(file);
        folder.Delete(true);
    }

    /// <summary>A stop asked while the first item of a disk sequence runs: that item ends, the next one does not start.</summary>
    [Fact]
    public void DiskSequenceStoppedDuringItsFirstItemRunsNoOther()
    {
        DirectoryInfo folder = Directory.CreateTempSubdirectory("privito-disk-");
        RallazoRunningContext context = RunningContextSetup.Install(RallazoProcessId.Alpy600, folder);
        using var server = new DradaBex.Tests.IndiServer();
        RallazoDevice_Camera camera = IndiCameraSetup.Connect(server);
        SetDevices(context, new Dictionary<DeviceIdentifier, IRallazoDevice> { { DeviceIdentifier.Camera1, camera } });
        int Files(string root) => Directory.GetFiles(folder.Parent.FullName).Count(f => Path.GetFileName(f).StartsWith(folder.Name + "\\" + root + "_"));
        try
        {
            var source = new AcqSource_SequenceDisk { SEQUENCE = new RallazoSequence_Disk() };
            foreach (string root in new[] { "A", "B" })
            {
                var item = new SequenceItem_Disk { NAME = root, RootName = root, ID = source.SEQUENCE.dicSequence.Count };
                item.SetDeviceParam(new CameraParams { Exposure_ms = 1000, Count = 2 });
                source.SEQUENCE.AddSequenceItem(item);
            }
            IAcqSource_Runner runner = source.GetRunner();
            runner.SOURCE = source;
            Task run = Task.Run(runner.Run);
            Assert.True(SpinWait.SpinUntil(() => Files("A") > 0, 20000));
            runner.RequestStop(false);
            Assert.True(run.Wait(20000));
            Assert.Equal(0, Files("B"));
        }
        finally
        {
            RemoveSequenceRun(camera, folder);
        }
    }

    /// <summary>Each cube the Kinesis stand-in lists is found, connected, homed and turned to the angle given.</summary>
    [Fact]
    public void ThorlabsRotatorReachesTheAngleOnEachListedCube()
    {
        List<DetectedDeviceItem> cubes = Rotator_Thorlabs.GetDetectedItem();
        Assert.Equal(2, cubes.Count);
        foreach (DetectedDeviceItem cube in cubes)
        {
            var rotator = new Rotator_Thorlabs();
            Assert.True(rotator.Connect(cube));
            Assert.True(rotator.Run(new RotatorParams() { Angle_deg = 5 }).Succeeded);
            Assert.Equal(5m, rotator.POSITION);
            rotator.Disconnect();
        }
    }

    [Fact]
    public void EshelCalibrationUnitIsNotConnectedWhenItsPortFailsToOpen()
    {
        var unit = new RallazoDevice_eShelCalibration_PF0012();
        DetectedDeviceItem item = RallazoDevice_eShelCalibration_PF0012.GetDetectedItem();
        ((ConnexionParameters_SerialPort)item.ConnexionParameters).Port = "/dev/privito-no-such-port";
        Assert.False(unit.Connect(item));
        Assert.False(unit.Connected);
    }

    /// <summary>An action of the eShel calibration unit is named as its settings panel labels it: the mirror or its lamp.</summary>
    [Fact]
    public void EshelCalibrationActionsAreNamedAfterTheirMirrorOrLamp()
    {
        Assert.Equal("Mirror", new eshelCalibration_Action().Name());
        Assert.Equal("Thorium", new eshelCalibration_Action(EnumEshelCalibration_Action.Thorium).Name());
    }

    /// <summary>A sequence item saved with a second camera reads into that camera's own identifier; new camera params stay on camera 1.</summary>
    [Fact]
    public void ItemOfASecondCameraLeavesNewCameraParamsOnTheFirst()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<SequenceItem Version='1'><Devices><DeviceParam Version='2' Exposure_ms='5' Binning_Col='1' Binning_Row='1' Count='1'><DeviceId Version='1' DeviceType='Camera' DeviceNum='2' /></DeviceParam></Devices></SequenceItem>");
        var item = new SequenceItem();
        Assert.True(item.ReadXml(doc));
        Assert.True(item.DicDeviceParams.ContainsKey(new DeviceIdentifier(ERallazoDeviceType.Camera, 2)));
        Assert.Equal(1, new CameraParams().DEVICE_ID.DeviceNumber);
    }
}
