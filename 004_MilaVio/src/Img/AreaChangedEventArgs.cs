/*
 * Carries the integer area that a change notification reports, stored as given and settable
 * afterwards.
 */
using System;
using MilaVio.Common.Units;

namespace MilaVio.Img
{
    public class AreaChangedEventArgs : EventArgs
    {
        public RallazoAreaInt AREA
        {
            get;
            set;
        }

        public AreaChangedEventArgs(RallazoAreaInt p_area)
        {
            AREA = p_area;
        }
    }
}
