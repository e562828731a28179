/*
 * Carries one Int32 value, Y0, and one Double value, RADIUS, as event data; the constructor copies
 * both arguments into these public fields, which callers can read or overwrite.
 */
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MilaVio.Img.WorkingTools
{
    public class SmileValuesChangedEventArgs : EventArgs
    {
        public Int32 Y0;
        public Double RADIUS;
        public SmileValuesChangedEventArgs(Int32 p_Y0, Double p_RADIUS)
        {
            Y0 = p_Y0;
            RADIUS = p_RADIUS;
        }
    }

}
