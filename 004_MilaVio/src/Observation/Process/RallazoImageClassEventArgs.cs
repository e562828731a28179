/*
 * Carries one image class with an event; the Class property can be changed after construction.
 */
using System;

namespace MilaVio.Observation.Process
{
    public class RallazoImageClassEventArgs : EventArgs
    {
        public EnumRallazoImageClass Class { get; set; }

        public RallazoImageClassEventArgs( EnumRallazoImageClass image_class )
        {
            Class = image_class;
        }
    }
}
