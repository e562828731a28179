/*
 * Declares the profile type keys, Object through Splice, inside an otherwise empty class.
 */
using System;
using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Img;

namespace MilaVio.Spectrum
{
    public class RallazoSpectrumDefines
    {
        public enum RallazoProfilTypeKey { Object, Calibrated, RI, Reference, Crop, Scale, Final, Splice }

        public RallazoSpectrumDefines()
        {
        }
    }
}
