/*
 * Wraps a cooler status record in typed accessors: one integer, flags, packs eight single-bit
 * capability and status indicators, and four integers hold the power level, its bounds and the
 * temperature set point. Each boolean property reads or changes exactly one bit of flags and
 * leaves the others as they were. The integer properties pass straight through to their public
 * fields, so code can use either the fields or the properties. ToString prints the raw values for
 * logging.
 */
using System;

namespace MilaVio.Device.Camera.Atik
{
    /// <summary>
    /// Represents a artemis cooler information object
    /// </summary>
    public class ArtemisCoolerInformation
    {
        /// <summary>
        /// Each member is a distinct power of two. Capability bits take the low five positions (0x1
        /// to 0x10) and status bits the next three (0x20 to 0x80), so any mix can share one integer
        /// without overlap.
        /// </summary>
        private enum ArtemisCoolerInfoMask {
            CapCooling = 0x1,
            CapControlable = 0x2,
            CapControlAvail = 0x4,
            CapPowerLvlSelectable = 0x8,
            CapTempSetPoint = 0x10,

            StatusWarmUp = 0x20,
            StatusCooling = 0x40,
            StatusSetPointSet = 0x80,
        }
        /// <summary>
        /// Only bits 0x1 to 0x80 are reachable through the properties. Any higher bits stay as they
        /// were and still appear in ToString.
        /// </summary>
        public int flags;
        /// <summary>
        /// level, minlvl and maxlvl are independent values. Nothing here keeps level inside
        /// minlvl..maxlvl.
        /// </summary>
        public int level;
        public int minlvl;
        public int maxlvl;
        public int setpoint;


        /// <summary>
        /// Flags serialized as enum mask
        /// </summary>
        public bool CapCooling
        {
            // The getter tests one bit. For example, with flags = 0x41 (0x40 | 0x1), CapCooling
            // and StatusCooling read true and every other property reads false.
            get { return ((flags & (int)ArtemisCoolerInfoMask.CapCooling) != 0); }
            set {
                if (value)
                {
                    // OR-ing sets only this bit. Starting from 0x41, setting CapControlable (0x2)
                    // in the same way gives 0x43.
                    flags |= (int)ArtemisCoolerInfoMask.CapCooling;
                }
                else
                {
                    // AND with the inverted mask clears only this bit. Clearing CapCooling on 0x43
                    // gives 0x42. Clearing a bit that is already off leaves flags unchanged.
                    flags &= ~(int)ArtemisCoolerInfoMask.CapCooling;
                }
            }
        }//CapCooling
        public bool CapControlable
        {
            get { return ((flags & (int)ArtemisCoolerInfoMask.CapControlable) != 0); }
            set
            {
                if (value)
                {
                    flags |= (int)ArtemisCoolerInfoMask.CapControlable;
                }
                else
                {
                    flags &= ~(int)ArtemisCoolerInfoMask.CapControlable;
                }

            }
        }//CapControlable
        public bool CapControlAvail
        {
            get { return ((flags & (int)ArtemisCoolerInfoMask.CapControlAvail) != 0); }
            set
            {
                if (value)
                {
                    flags |= (int)ArtemisCoolerInfoMask.CapControlAvail;
                }
                else
                {
                    flags &= ~(int)ArtemisCoolerInfoMask.CapControlAvail;
                }

            }
        }//CapControlAvail
        public bool CapPowerLvl
        {
            get { return ((flags & (int)ArtemisCoolerInfoMask.CapPowerLvlSelectable) != 0); }
            set
            {
                if (value)
                {
                    flags |= (int)ArtemisCoolerInfoMask.CapPowerLvlSelectable;
                }
                else
                {
                    flags &= ~(int)ArtemisCoolerInfoMask.CapPowerLvlSelectable;
                }

            }
        }//CapPowerLvl
        public bool CapTempSetPoint
        {
            get { return ((flags & (int)ArtemisCoolerInfoMask.CapTempSetPoint) != 0); }
            set
            {
                if (value)
                {
                    flags |= (int)ArtemisCoolerInfoMask.CapTempSetPoint;
                }
                else
                {
                    flags &= ~(int)ArtemisCoolerInfoMask.CapTempSetPoint;
                }

            }
        }//CapTempSetPoint

        /// <summary>
        /// Status bits use the same word as the capability bits, so assigning a status never
        /// disturbs the capabilities, and the reverse holds too.
        /// </summary>
        public bool StatusWarmUp
        {
            get { return ((flags & (int)ArtemisCoolerInfoMask.StatusWarmUp) != 0); }
            set
            {
                if (value)
                {
                    flags |= (int)ArtemisCoolerInfoMask.StatusWarmUp;
                }
                else
                {
                    flags &= ~(int)ArtemisCoolerInfoMask.StatusWarmUp;
                }

            }
        }

        public bool StatusCooling
        {
            get { return ((flags & (int)ArtemisCoolerInfoMask.StatusCooling) != 0); }
            set
            {
                if (value)
                {
                    flags |= (int)ArtemisCoolerInfoMask.StatusCooling;
                }
                else
                {
                    flags &= ~(int)ArtemisCoolerInfoMask.StatusCooling;
                }

            }
        }
        public bool StatusSetPoint
        {
            get { return ((flags & (int)ArtemisCoolerInfoMask.StatusSetPointSet) != 0); }
            set
            {
                if (value)
                {
                    flags |= (int)ArtemisCoolerInfoMask.StatusSetPointSet;
                }
                else
                {
                    flags &= ~(int)ArtemisCoolerInfoMask.StatusSetPointSet;
                }

            }
        }
        /// <summary>
        /// These setters store values exactly as given, with no range check against PowerLevelMin
        /// or PowerLevelMax.
        /// </summary>
        public int PowerLevel { get { return level; } set { level = value; } }
        public int PowerLevelMin { get { return minlvl; } set { minlvl = value; } }
        public int PowerLevelMax { get { return maxlvl; } set { maxlvl = value; } }
        public int TempSetPoint { get { return setpoint; } set { setpoint = value; } }


        /// <summary>
        /// The flags value is printed in decimal, not as named bits. For example, 0x41 appears as
        /// "flags:65".
        /// </summary>
        public override string ToString()
        {
            return "flags:"+flags.ToString()+"; Level:"+level.ToString()+"; minlvl:"+minlvl.ToString()+"; maxlvl:"+maxlvl.ToString()+"; setPoint:"+setpoint.ToString();
        }
    }//class
}
