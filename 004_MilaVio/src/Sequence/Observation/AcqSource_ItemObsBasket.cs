/*
 * Wraps one observation sequence item as a basket acquisition source. The constructor tags the
 * source identity as a basket used by an observation and keeps the observation that images will be
 * filed into. Its runner is an AcqSource_RunnerItemObs, and its editor is
 * UserControl_AcqSource_SequenceObsBasket. Saving writes the whole observation.
 */
using MilaVio.Acquisition;
using MilaVio.Observation.Basket;
using System;
using System.Windows;

namespace MilaVio.Sequence.Observation
{
    public class AcqSource_ItemObsBasket : AcqSource_Item, IAcqSource_Obs
    {
        public event EventHandler OnObservationUpdated;

        public MilaVio.Observation.RallazoObservation OBSERVATION { get; set; }

        public AcqSource_ItemObsBasket(SequenceItem_Observation sequenceItem, MilaVio.Observation.RallazoObservation observation, PreviewMode previewMode) : base(sequenceItem, previewMode)
        {
            // Type and user are set after the base constructor has run, so these values replace
            // any identity it assigned.
            m_srcID.SOURCE_TYPE = EnumAcqSourceType.Basket;
            m_srcID.SOURCE_USER.Value = EnumAcqSourceUserType.Observation;
            this.OBSERVATION = observation;
            this.SEQUENCE_ITEM = sequenceItem;
        }

        /// <summary>
        /// The runner raises this after each saved frame. It does nothing when no handler is
        /// attached.
        /// </summary>
        public void NotifyObservationUpdated()
        {
            if (OnObservationUpdated != null)
            {
                OnObservationUpdated(this, new System.EventArgs());
            }
        }

        public override System.Type GetUserControlType()
        {
            return typeof(UserControl_AcqSource_SequenceObsBasket);
        }

        public override bool CanRun()
        {
            return base.CanRun();
        }

        public override void Save()
        {
            this.OBSERVATION.Save();
        }

        public override IAcqSource_Runner GetRunner()
        {
            return new AcqSource_RunnerItemObs() { SOURCE = this };
        }
    }
}
