/*
 * Holds the outcome of an automatic calibration run as public fields: spectrum, continuum,
 * detected line pixel positions with their threshold, a line combination, the RaiesDetExploitees
 * arrays, fitted coefficients, deltas, RMS and NbRaiesExploitees. CopyFrom and Duplicate give a
 * copy whose arrays share no storage with the source, so one run's results can be kept while
 * another is written.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;

using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;
using MathNet.Numerics;

namespace MilaVio.Observation.Process.Step.CalibX
{
    public class CalibX_AutoResults
    {
        /// <summary>
        /// Each array is cloned, so later writes to the source's arrays do not show here.
        /// Combination goes through its DeepClone, and the scalars are copied by value. The
        /// source's arrays must be non-null.
        /// </summary>
        public void CopyFrom(CalibX_AutoResults results)
        {
            Spectrum = (double[])results.Spectrum.Clone();
            Continuum = (double[])results.Continuum.Clone();
            DetectedLines_pixel = (double[])results.DetectedLines_pixel.Clone();
            LinesDetectionThreshold = results.LinesDetectionThreshold;
            Combination = results.Combination.DeepClone();
            RaiesDetExploiteesPix = (double[])results.RaiesDetExploiteesPix.Clone();
            RaiesDetExploiteesLam = (double[])results.RaiesDetExploiteesLam.Clone();
            Coefficients = (double[])results.Coefficients.Clone();
            Deltas = (double[])results.Deltas.Clone();
            RMS = results.RMS;
            NbRaiesExploitees = results.NbRaiesExploitees;
        }

        /// <summary>
        /// Builds a fresh instance and fills it through CopyFrom.
        /// </summary>
        public CalibX_AutoResults Duplicate()
        {
            var _res = new CalibX_AutoResults();
            _res.CopyFrom(this);
            return _res;
        }

        /// <summary>
        /// Arrays start empty rather than null, so a new instance can be passed straight to
        /// CopyFrom or Duplicate.
        /// </summary>
        public double[] Spectrum = new double[0];
        public double[] Continuum = new double[0];
        public double[] DetectedLines_pixel = new double[0];
        public List<CalibX_auto.CalibLine> lst_lines = new List<CalibX_auto.CalibLine>();
        public double LinesDetectionThreshold;
        public CalibX_LinesCombination Combination = new CalibX_LinesCombination();
        public double[] RaiesDetExploiteesPix = new double[0];
        public double[] RaiesDetExploiteesLam = new double[0];

        public double[] Coefficients = new double[0];
        public double[] Deltas = new double[0];
        public double RMS;
        public int NbRaiesExploitees;
    }
}
