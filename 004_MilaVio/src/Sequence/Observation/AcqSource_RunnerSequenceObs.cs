/*
 * Runs a whole observation sequence. For each item in turn it creates a basket source and an
 * AcqSource_RunnerItemObs, then runs it. The current item runner is kept in a field so that stop
 * requests and acquired frames reach it. Its observation updates are relayed to the sequence
 * source.
 */
using System;
using System.Collections.Generic;
using MilaVio.Acquisition;
using MilaVio.Common.Log;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Img;
using MilaVio.Observation.Basket;

using FITS;
using MilaVio.Common.Context;

namespace MilaVio.Sequence.Observation
{
    public class AcqSource_RunnerSequenceObs : AcqSource_Runner, IAcqSource_Runner
    {
        public AcqSource_SequenceObs SOURCE_OBS => this.SOURCE as AcqSource_SequenceObs;

        private AcqSource_RunnerItemObs m_asRunnerItem;

        public AcqSource_RunnerSequenceObs() : base()
        {
        }

        public override void Run()
        {
            // The link is synchronized with the default parameters before the base run and before
            // any item runner is built.
            this.SOURCE_OBS.SEQUENCE.SynchronizeLink(this.SOURCE_OBS.SEQUENCE.DefaultParams);

            base.Run();

            
            SequenceResult res = new SequenceResult();
            for (int i = 0; i < this.SOURCE_OBS.SEQUENCE.dicSequence.Count; i++)
            {
                // A stop request is checked only before each item, so an item that has started
                // runs until it ends or stops on its own request.
                if (this.STOP_Requested)
                {
                    break;
                }

                SequenceItem_Observation seqItemObs = this.SOURCE_OBS.SEQUENCE.dicSequence[i] as SequenceItem_Observation;

                // Items named Generic are not run, but they still count in the series total set
                // below.
                if (seqItemObs.NAME == "Generic")
                {
                    continue;
                }

                AcqSource_ItemObsBasket itemObsBasket = new AcqSource_ItemObsBasket(seqItemObs, SOURCE_OBS.OBSERVATION, SOURCE.PREVIEW_MODE);
                itemObsBasket.OnObservationUpdated += new EventHandler(SOURCE_OBS.NotifyObservationUpdated);
                this.m_asRunnerItem = new AcqSource_RunnerItemObs(itemObsBasket);
                this.m_asRunnerItem.PARENT_RUNNER = this;

                // The item runner adopts this runner's progress status object but keeps the series
                // data its constructor filled, including the duration estimate.
                AcqProgressData serieBackup = m_asRunnerItem.PROGRESS_STATUS.SERIE;
                m_asRunnerItem.PROGRESS_STATUS = PROGRESS_STATUS;
                m_asRunnerItem.PROGRESS_STATUS.SERIE = serieBackup;

                // COUNT is the full entry count and CURRENT is the loop index. For example, the
                // third of five entries reports 2 of 5.
                PROGRESS_STATUS.SERIE.COUNT = SOURCE_OBS.SEQUENCE.dicSequence.Count;
                m_asRunnerItem.PROGRESS_STATUS.SERIE.CURRENT= i;

                this.m_asRunnerItem.OnRunProgress += new AcqProgressStatusEventHandler(this.NotifyRunProgress);
                this.m_asRunnerItem.OnObservationUpdated += new EventHandler(this.ObservationUpdated);
                this.m_asRunnerItem.Run();

                // Preview mode
                if (SOURCE.PREVIEW_MODE.ACTIVATED)
                {
                    break;
                }
            }

            // The stop flag is cleared before the finish notice so that the next Run starts
            // unstopped.
            STOP_Requested = false;
            NotifyRunFinished(this, new AcqResultEventArgs(res));
        }

        public override void RequestStop(bool immediate)
        {
            // The stop request is also forwarded to the latest item runner, which stays in the
            // field after the loop.
            base.RequestStop(immediate);
            if (this.m_asRunnerItem != null)
            {
                this.m_asRunnerItem.RequestStop(immediate);
            }
        }

        /// <summary>
        /// Delegates to the current item runner, or to a new one when none has been built.
        /// </summary>
        public override bool OnImageAcquired(Dictionary<DeviceIdentifier, DeviceRunResult> p_dicDeviceRes, int p_iteration, DateTime p_dtSequenceStart, IAcqSource p_source, bool saveImg)
        {
            AcqSource_RunnerItemObs runnerItem = this.m_asRunnerItem ?? new AcqSource_RunnerItemObs();
            return runnerItem.OnImageAcquired(p_dicDeviceRes, p_iteration, p_dtSequenceStart, p_source, saveImg);
        }

        private void ObservationUpdated(object sender, EventArgs e)
        {
            this.SOURCE_OBS.NotifyObservationUpdated();
        }

        public override TimeSpan GetDurationEstimation()
        {
            return SOURCE_OBS.SEQUENCE.GetDurationEstimation();
        }
    }
}
