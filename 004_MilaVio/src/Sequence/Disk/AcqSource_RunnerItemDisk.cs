/*
 * Handles each camera frame of a disk-item acquisition and names the image file it produces.
 * OnImageAcquired passes the frame to the base runner only when the source is a disk item, Camera1
 * returned a successful CameraResults, and a FITS header could be built. GenerateImageName
 * overrides the base naming hook and builds the output path from the session folder and the item's
 * root name and start index.
 */
using System;
using System.Collections.Generic;
using MilaVio.Acquisition;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Sequence;
using MilaVio.Observation.Process;
using MilaVio.Device.Rotator;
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
    public class AcqSource_RunnerItemDisk : AcqSource_RunnerItem, IAcqSource_Runner
    {
        /// <summary>
        /// Each check below returns false without calling the base method, so a rejected frame goes
        /// no further.
        /// </summary>
        public override bool OnImageAcquired(Dictionary<DeviceIdentifier, DeviceRunResult> p_dicDeviceRes, int p_iteration, DateTime p_dtSequenceStart, IAcqSource p_source,bool saveImg)
        {
            AcqSource_ItemDisk src = p_source as AcqSource_ItemDisk;
            if (src == null)
                return false;

            // Only the Camera1 entry of the device results is looked at.
            if (!p_dicDeviceRes.ContainsKey(DeviceIdentifier.Camera1))
                return false;

            DeviceRunResult camRes = p_dicDeviceRes[DeviceIdentifier.Camera1];
            CameraResults camResults = camRes.Results as CameraResults;
            if (camResults == null)
                return false;

            CameraParams camParams = camRes.Params as CameraParams;
            if (camResults == null)
                return false;

            if (!camResults.Succeeded)
                return false;

            FitsHeader fitHeader;
            // FillImageHeader must succeed, or the frame is rejected.
            if (!FillImageHeader(p_dicDeviceRes, p_source, out fitHeader))
                return false;

            SequenceItem_Disk itemDisk = src.SEQUENCE_ITEM as SequenceItem_Disk;
            if (itemDisk == null)
            {
                Common.Log.RallazoLogger.LogError("LinkedSequence_Disk::OnDevicesRun error : source sequence is not an observation sequence", Common.Log.LogLevel.Expert, false);
                return false;
            }

            // Once every check passes, the base runner receives the original arguments unchanged.
            return base.OnImageAcquired(p_dicDeviceRes, p_iteration, p_dtSequenceStart, p_source, saveImg);
        }

        /// <summary>
        /// filename is set to "" first, so callers get an empty string whenever the method returns
        /// false.
        /// </summary>
        protected override bool GenerateImageName(DateTime dtStart, int iteration, CameraResults camResults, CameraParams camParams, IAcqSource p_source,out string filename)
        {
            filename = "";

            AcqSource_ItemDisk src = p_source as AcqSource_ItemDisk;
            if (src == null)
                return false;

            SequenceItem_Disk itemDisk = src.SEQUENCE_ITEM as SequenceItem_Disk;
            if (itemDisk == null)
                return false;


            // The path is built from these parts: session folder, root name, exposure in seconds,
            // UTC start stamp in yyyyMMdd_HHmmss form, then StartIndex+iteration, then the FIT
            // extension. For example, RootName "M42", Exposure_ms 30000, StartIndex 5 and
            // iteration 2 give "<folder>\M42_30s_<stamp>-7.<ext>". A null session folder turns
            // into an empty prefix, so the path then starts with a backslash.
            filename = RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + itemDisk.RootName + "_" + (camParams.Exposure_ms / 1000).ToString() + "s_" + dtStart.ToUniversalTime().ToString("yyyyMMdd_HHmmss") + "-" + (itemDisk.StartIndex+iteration).ToString() + "." + RallazoEncodingFormat.ToString(EnumFileEncodingFormat.FIT);
            
            return true;
        }
    }
}
