/*
 * Keeps the last known on/off state and alarm threshold of one SPOX lamp and folds parsed frames
 * into them. Update accepts frames addressed to this lamp or to Both, and its result tells whether
 * anything changed.
 */
using System;

namespace MilaVio.Device.LightSourceSelector.SPOX
{
    public class SpoxLamp
    {
        public Boolean State { get; set; }
        public UInt16 AlarmThreshold { get; set; }
        public ESpoxLamp Lamp { get; set; }

        public SpoxLamp(ESpoxLamp lamp)
        {
            Lamp = lamp;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Enum.GetName(typeof(ESpoxLamp), Lamp), State);
        }

        /// <summary>
        /// Returns true only when a stored value changes: Off on a lit lamp, On on a dark one, or
        /// Threshold with a new value. Status and Alarm frames, repeated states and frames for
        /// another lamp all return false.
        /// </summary>
        public bool Update(SpoxComFrame frame)
        {
            if (frame.Lamp != ESpoxLamp.Both && frame.Lamp != Lamp) return false;

            switch (frame.Command)
            {
                case ESpoxCommand.Off:
                    if (State == true)
                    {
                        State = false;
                        return true;
                    }
                    break;
                case ESpoxCommand.On:
                    if (State == false)
                    {
                        State = true;
                        return true;
                    }
                    break;
                case ESpoxCommand.Threshold:
                    if (AlarmThreshold != frame.AlarmThreshold)
                    {
                        AlarmThreshold = frame.AlarmThreshold;
                        return true;
                    }
                    break;
            }
            return false;
        }
    }
}
