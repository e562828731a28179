/*
 * Runs a whole disk sequence by walking its items in turn. Every item not named "Generic" gets its
 * own new AcqSource_ItemDisk and AcqSource_RunnerItemDisk, and that runner is run. A stop request
 * is checked before each item starts. At the end the flag is cleared and the finish is reported.
 * Per-frame handling is handed to a new item runner, and the duration estimate adds up the
 * estimates of all items.
 */
using System;
using System.Collections.Generic;
using MilaVio.Acquisition;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Sequence;
using MilaVio.Observation.Process;
using MilaVio.Device.Rotator;
using System.IO;
using System.Windows.Threading;
using FITS;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Img;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;

namespace MilaVio.Sequence.Disk
{
    ///<summary>
    ///An acquisition procedure using a disk for acquisition
    ///</summary>
    public class AcqSource_RunnerSequenceDisk : AcqSource_Runner
    {
        public AcqSource_SequenceDisk SOURCE_DISK
        {
            get { return SOURCE as AcqSource_SequenceDisk; }
        }

        public override void Run()
        {
            DirectoryInfo folder = RallazoRunningContext.Instance.Session.Folder;

            SequenceResult seqResults = new SequenceResult();
            // Items run in the order the dictionary returns its values.
            foreach (var item in SOURCE_DISK.SEQUENCE.dicSequence.Values)
            {
                // A stop request is checked only before an item starts.
                if (STOP_Requested)
                    break;
                if (item.NAME == "Generic")
                    continue;

                // The new source's constructor builds its own default item, which the next line
                // then replaces with the sequence item.
                var source = new AcqSource_ItemDisk();
                source.SEQUENCE_ITEM = item;
                var runner = new AcqSource_RunnerItemDisk();
                runner.SOURCE = source;
                runner.Run();
            }

            // The flag is cleared so that a later Run does not stop at once.
            STOP_Requested = false;
            NotifyRunFinished(this, new AcqResultEventArgs(seqResults));
        }

        public override bool OnImageAcquired(Dictionary<DeviceIdentifier, DeviceRunResult> p_dicDeviceRes, int p_iteration, DateTime p_dtSequenceStart, IAcqSource p_source, bool saveImg)
        {
            // Each frame is handled by a new item runner, so no state carries over between frames.
            return new AcqSource_RunnerItemDisk().OnImageAcquired(p_dicDeviceRes, p_iteration, p_dtSequenceStart, p_source, saveImg);            
        }

        public override TimeSpan GetDurationEstimation()
        {
            // default(TimeSpan) is zero, so an empty sequence gives TimeSpan.Zero. The preview
            // flag is passed to each item's estimate.
            TimeSpan duration = default(TimeSpan);
            foreach (var item in SOURCE_DISK.SEQUENCE.dicSequence.Values)
            {
                var disk = item as SequenceItem_Disk;
                duration = duration.Add( disk.GetDurationEstimation(SOURCE.PREVIEW_MODE.ACTIVATED));
            }
            return duration;
        }


    }
}
