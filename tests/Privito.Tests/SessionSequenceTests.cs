/*
 * Round-trips a session and an observation sequence. Each test saves state through the library's
 * own calls, discards or clears the in-memory copy, reloads it and compares the fields. The class
 * belongs to the "session file" collection, so xUnit never runs it in parallel with other classes
 * in that collection.
 */
using MilaVio.Device;
using Xunit;
using MilaVio.Device.Camera;
using MilaVio.Observation.Process;
using MilaVio.Sequence;
using MilaVio.Sequence.Observation;
using MilaVio.Session;

namespace Privito.Tests;

// Sessions and sequences, through the built Privito.dll: what the Session and
// Sequences windows save is read back as it was.
[Collection("session file")]
public class SessionSequenceTests
{
    [Fact]
    public void Session_saved_and_loaded_back_keeps_folder_and_process()
    {
        var dir = Directory.CreateTempSubdirectory("privito-session-");
        var session = new RallazoSession { ProcessId = new RallazoProcessId(ERallazoProcessType.Alpy600, 1) };
        Assert.True(session.SetWorkingFolder(dir));

        // A fresh session has the folder only through LoadXml, so SetWorkingFolder above must run
        // first.
        var back = new RallazoSession();
        Assert.True(back.LoadXml());
        // Trailing slashes are trimmed so the paths match whether or not either side ends with a
        // separator.
        Assert.Equal(dir.FullName.TrimEnd('/'), back.Folder.FullName.TrimEnd('/'));
        Assert.Equal(session.ProcessId, back.ProcessId);
        Assert.Empty(back.OBSERVATIONS);
    }

    [Fact]
    public void Sequence_saved_in_library_and_loaded_back()
    {
        // The unique name keeps this sequence from colliding with sequences already in the
        // library.
        var seq = new RallazoSequence_Observation { Name = "test " + Guid.NewGuid().ToString("N"), PROCESS_TYPE = new RallazoProcessId(ERallazoProcessType.Lisa, 1) };
        var item = new SequenceItem_Observation { NAME = "Flat", ID = 0 };
        item.SetDeviceParam(new CameraParams { Exposure_ms = 2500, Count = 3 });
        seq.SetSeqItems(0, item);
        SequenceLibrary.Instance.SetSequence(seq);

        // Clearing the dictionary before Init means the lookup below finds what Init reads back,
        // not the object just set.
        SequenceLibrary.Instance.SEQUENCES.Clear();
        SequenceLibrary.Instance.Init();

        var back = Assert.IsType<RallazoSequence_Observation>(SequenceLibrary.Instance.SEQUENCES[seq.Name]);
        Assert.Equal(seq.PROCESS_TYPE, back.PROCESS_TYPE);
        var backItem = Assert.IsType<SequenceItem_Observation>(Assert.Single(back.dicSequence.Values));
        Assert.Equal("Flat", backItem.NAME);
        var cam = Assert.IsType<CameraParams>(backItem.DicDeviceParams[DeviceIdentifier.Camera1]);
        Assert.Equal((2500, 3), (cam.Exposure_ms, cam.Count));

        // Removing the sequence afterwards keeps this test's entry out of the library.
        SequenceLibrary.Instance.Remove(back);
    }
}
