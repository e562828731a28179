/*
 * Runs a single observation sequence item and files each saved frame into the matching basket of
 * the observation. After the base has handled a frame, OnImageAcquired checks the source, the
 * sequence item, the basket and the first camera's result. It then builds the file name with
 * GenerateImageName and adds that name to the basket. Next it resets and saves the observation and
 * raises updates on this runner, on the source and on the running context. FillImageHeader adds
 * the observation's standard keys to the FITS header that the base builds.
 */
using System;
using System.IO;
using System.Collections.Generic;

using MilaVio.Acquisition;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Img;
using MilaVio.Observation.Basket;

using FITS;

namespace MilaVio.Sequence.Observation
{
    public class AcqSource_RunnerItemObs : AcqSource_RunnerItem, IAcqSource_Runner
    {
        /// <summary>
        /// Null when SOURCE is not an AcqSource_ItemObsBasket.
        /// </summary>
        public AcqSource_ItemObsBasket SOURCE_OBS => this.SOURCE as AcqSource_ItemObsBasket;

        public event EventHandler OnObservationUpdated;

        public AcqSource_RunnerItemObs() : base()
        {
        }

        public AcqSource_RunnerItemObs(IAcqSource acqSource) : base()
        {
            this.SOURCE = acqSource;

            // The series duration is estimated at construction from the item and the preview flag,
            // so the given source must be a basket source. The sequence runner keeps this series
            // data when it shares its progress status.
            this.PROGRESS_STATUS.SERIE.DURATION = this.SOURCE_OBS.SEQUENCE_ITEM.GetDurationEstimation(this.SOURCE.PREVIEW_MODE.ACTIVATED);
        }

        public override bool OnImageAcquired(Dictionary<DeviceIdentifier, DeviceRunResult> p_dicDeviceRes, int p_iteration, DateTime p_dtSequenceStart, IAcqSource p_source, bool saveImg)
        {
            if (!base.OnImageAcquired(p_dicDeviceRes, p_iteration, p_dtSequenceStart, p_source, saveImg))
            {
                return false;
            }

            // A frame the base accepted but that is not to be saved ends here with success, and
            // the basket and observation are left untouched.
            if (!saveImg)
            {
                return true;
            }

            AcqSource_ItemObsBasket itemObs = p_source as AcqSource_ItemObsBasket;

            if (itemObs == null)
            {
                // Should not happen
                return false;
            }

            SequenceItem_Observation sequenceItemObs = itemObs.SEQUENCE_ITEM as SequenceItem_Observation;
            if (sequenceItemObs == null)
            {
                RallazoLogger.LogError("LinkedSequence_Observation::OnDevicesRun error : source sequence is not an observation sequence", LogLevel.Expert, false);
                return false;
            }

            RallazoBasket basket;
            // The basket is looked up in this runner's own source observation by the item's basket
            // id. A missing basket fails the frame.
            if (!this.SOURCE_OBS.OBSERVATION.Baskets.GetImageBasket(sequenceItemObs.BASKET_ID, out basket))
            {
                RallazoLogger.LogError("AcqSource_RunnerItemObs::OnSeqItemRan error : source observation does not contain sequence item key " + sequenceItemObs.BASKET_ID.ToString(), LogLevel.Expert, false);
                return false; 
            }

            // Only Camera1's result is used. Its results, its parameters and its success flag must
            // all be present and valid before a name is built.
            DeviceRunResult camResult1 = p_dicDeviceRes[DeviceIdentifier.Camera1];
            CameraResults camResults1 = camResult1.Results as CameraResults;
            if (camResults1 == null)
            {
                return false;
            }

            CameraParams camParams1 = camResult1.Params as CameraParams;
            if (camParams1 == null)
            {
                return false;
            }

            if (!camResults1.Succeeded)
            {
                return false;
            }

            string filename;
            if (!GenerateImageName(p_dtSequenceStart, p_iteration, camResults1, camParams1, p_source, out filename))
            {
                return false;
            }

            // The basket stores only the file name without the session folder. For example,
            // <folder>\Obs1_Light_30s_<stamp>-3.<ext> is stored as Obs1_Light_30s_<stamp>-3.<ext>.
            FileInfo tmpInfo = new FileInfo(filename);
            basket.Add(tmpInfo.Name);

            // Update observation in memory
            this.SOURCE_OBS.OBSERVATION.ResetProcess();

            // Save observation
            this.SOURCE_OBS.OBSERVATION.Save();

            // Notify to listening objects that the obervation with basket has been updated
            if (OnObservationUpdated != null)
            {
                OnObservationUpdated(this, new EventArgs());
            }

            // Notify to listening objects that the observation contents has been updated
            this.SOURCE_OBS.NotifyObservationUpdated();

            // Notify to listening object that the processes status has changed
            RallazoRunningContext.NotifyProcessStatusChanged();

            return true;
        }

        protected override bool FillImageHeader(Dictionary<DeviceIdentifier, DeviceRunResult> devicesResults, IAcqSource p_source, out FITS.FitsHeader header)
        {
            // The method fails if the base could not build the header; otherwise the observation's
            // standard keys are written onto it.
            if (!base.FillImageHeader(devicesResults, p_source, out header))
            {
                return false;
            }

            AcqSource_ItemObsBasket itemObs = p_source as AcqSource_ItemObsBasket;

            if (itemObs == null)
            {
                // Should not happen
                return false;
            }

            itemObs.OBSERVATION.SetStandardKeys(header);

            return true;
        }

        protected override bool GenerateImageName(DateTime dtStart, int iteration, CameraResults camResults, CameraParams camParams, IAcqSource p_source, out string filename)
        {
            filename = "";
            AcqSource_ItemObsBasket itemObs = p_source as AcqSource_ItemObsBasket;

            if (itemObs == null)
            {
                // Should not happen
                return false;
            }

            SequenceItem_Observation sequenceItemObs = itemObs.SEQUENCE_ITEM as SequenceItem_Observation;
            if (sequenceItemObs == null)
            {
                RallazoLogger.LogError("LinkedSequence_Observation::OnDevicesRun error : source sequence is not an observation sequence", LogLevel.Expert, false);
                return false;
            }

            // Master baskets are named by the basket header name alone, and all others get the
            // observation name as a prefix. Example: observation Obs1, non-master basket Light,
            // 30000 ms exposure and iteration 3 give <session folder>\Obs1_Light_30s_<UTC
            // yyyyMMdd_HHmmss>-3.<FIT extension>.
            string strObsPrfx = "";
            if (!sequenceItemObs.BASKET_ID.RallazoType.IsMaster())
            {
                strObsPrfx = strObsPrfx + SOURCE_OBS.OBSERVATION.Name + "_";
            }
            strObsPrfx += SOURCE_OBS.OBSERVATION.Baskets[sequenceItemObs.BASKET_ID].Header.Name;

            // The stamp is the sequence start in UTC rather than the frame time, so within one run
            // only the iteration number tells names apart. A null session folder leaves the name
            // starting with a backslash.
            filename = RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + strObsPrfx + "_" + (camParams.Exposure_ms / 1000).ToString() + "s_" + dtStart.ToUniversalTime().ToString("yyyyMMdd_HHmmss") + "-" + iteration.ToString() + "." + RallazoEncodingFormat.ToString(EnumFileEncodingFormat.FIT);

            return true;

        }

        public void Save()
        {
            this.SOURCE_OBS.OBSERVATION.Save();
        }
    }
}
