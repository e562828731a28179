/*
 * Holds the data for manually placed reference points used in wavelength calibration, and the
 * event arguments that carry fitted coefficients with their RMS. A point counts toward a fit only
 * once it is enabled and both its pixel and its wavelength are set.
 */
using System;

namespace MilaVio.Observation.Process.Step.CalibX.Manual
{
    /// <summary>
    /// Element utilisé pour désigner un point de référence.
    /// </summary>
#pragma warning disable CS1591
    public class LineIdentifierElem
    {
        public int ID = -1;
        public double Pixel = 0;
        public double WaveLength = 0;
        public double fwhm = 0;
        public bool Absorption = true;
        public bool Enabled = true;

        //------------------------------------------------------------------
        public bool IsValid()
        {
            // Zero works as "not set", so a new element with default values is invalid until both
            // Pixel and WaveLength are given nonzero values.
            return (Enabled && ((Pixel != 0) && (WaveLength != 0)));
        }

    }
    //**********************************************************************
    /// <summary>
    /// Structure pour échanger des coefs calculés par la méthode manuelle
    /// </summary>
    public class CalibXCoefChangedEventArgs : EventArgs
    {
        public double[] Coefs = new double[0];
        public double RMS = Double.NaN;
        //----------------------------------------------------------
        public CalibXCoefChangedEventArgs( double[] coefficients , double rms)
        {
            // The array reference is stored as given, so the caller and any listener share the
            // same array.
            Coefs = coefficients;
            RMS = rms;
        }
    }
}
