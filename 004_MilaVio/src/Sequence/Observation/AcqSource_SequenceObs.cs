/*
 * An acquisition source tied to an observation sequence and its RallazoObservation. It reports the
 * Observation user type and offers the sequence's DefaultParams as its selected item. Saving goes
 * to the observation. It builds an AcqSource_RunnerSequenceObs that is bound to itself.
 * OnObservationUpdated lets listeners learn that the observation changed, through either
 * NotifyObservationUpdated overload.
 */
using System;
using MilaVio.Acquisition;
using MilaVio.Device.Camera;
using MilaVio.Device;
using MilaVio.Sequence;
using MilaVio.Observation.Process;
using MilaVio.Device.Rotator;
using System.Windows.Threading;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Basket;
using MilaVio.Config;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Observation;

namespace MilaVio.Sequence.Observation
{
    ///<summary>An AcquisitionSource linked to a RALLAZO Sequence for an ObsProcess (Lisa, Eshel...)</summary>
    public class AcqSource_SequenceObs : AcqSource_Sequence,IAcqSource_Obs
    {
        #region IAcqSource
        public override EAcqSourceUserType SOURCE_USER
        {
            // The value comes from a readonly field set once per instance, so it is always
            // Observation.
            get { return m_acqSrcUser; }
        }
        #endregion IAcqSource

        public RallazoObservation OBSERVATION
        {
            set;get;
        }

        public event EventHandler OnObservationUpdated;

        #region IAcqSource
        private readonly EAcqSourceUserType m_acqSrcUser = new EAcqSourceUserType(EnumAcqSourceUserType.Observation);
        #endregion

        /// <summary>
        /// The observation is assigned before the sequence, and then default params are generated
        /// on that sequence.
        /// </summary>
        public AcqSource_SequenceObs(RallazoSequence_Observation sequence, RallazoObservation observation)
        {
            OBSERVATION = observation;
            this.SEQUENCE = sequence;
            sequence.GenerateDefaultParams();
          
        }

        #region Selected Item
        /// <summary>
        /// The getter always returns SEQUENCE.DefaultParams. A value passed to the setter goes to
        /// the base property, but it is never what this getter returns.
        /// </summary>
        public override SequenceItem SelectedItem
        {
            get
            {
                return SEQUENCE.DefaultParams;
            }
            set
            {
                base.SelectedItem = value;
            }
        }
        #endregion

        /// <summary>
        /// This overload has the EventHandler signature, so it can be subscribed directly to
        /// another object's event.
        /// </summary>
        public void NotifyObservationUpdated(object sender, EventArgs e)
        {
            NotifyObservationUpdated();
        }
        public void NotifyObservationUpdated()
        {
            // With no subscribers the event is null and nothing is raised.
            if (OnObservationUpdated != null)
                OnObservationUpdated(this, new EventArgs());
        }
        #region Overload IAcqSource
        public override System.Type GetUserControlType()
        {
            return typeof(UserControl_AcqSource_SequenceObs);
        }

        public override bool CanRun()
        {
            return base.CanRun();
        }

        public override void Save()
        {
            // Saving is delegated wholly to the observation, not to the sequence.
            OBSERVATION.Save();
        }

        public override IAcqSource_Runner GetRunner()
        {
            // SOURCE is set on the new runner so that it works on this source.
            AcqSource_RunnerSequenceObs runner = new AcqSource_RunnerSequenceObs();
            runner.SOURCE = this;
            return runner;
        }
        #endregion Overload IAcqSource

    }
}
