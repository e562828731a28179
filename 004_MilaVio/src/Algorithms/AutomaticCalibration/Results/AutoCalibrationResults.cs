/*
 * Stores the outcome of one automatic calibration: the spectrum and continuum, the detected lines,
 * the line combinations tried during identification, the lines used for fitting, and the fitted
 * coefficients with their RMS. CopyFrom gives a copy that is mostly independent of its source, and
 * Duplicate builds on it. Only the coefficients and the RMS go through XML. They are written to,
 * and read back from, an AutoCalibrationResults element and a Coefficients element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MilaVio.Algorithms.AutomaticCalibration.Process.Detection;
using MilaVio.Algorithms.AutomaticCalibration.Process.Identification;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Algorithms.AutomaticCalibration.Results
{
    public class AutoCalibrationResults
    {
        /// <summary>
        /// Every array starts empty rather than null, so CopyFrom and the XML loops can use Length
        /// and Clone without null checks.
        /// </summary>
        public double[] Spectrum = new double[0];
        public double[] Continuum = new double[0];

        public double[] DetectedLines_pixel = new double[0];
        /// <summary>
        /// Details of the detected lines
        /// </summary>
        public List<DetectedLine> DetectedLines_Details = new List<DetectedLine>();

        public double LinesDetectionThreshold = 0;

        // Results for identification
        public LinesCombinationData Combination = new LinesCombinationData();
        public LinesCombinationData[] Combinations = new LinesCombinationData[0];
        // all terminated combinations
        public Dictionary<LinesCombinationData, AutoCalibrationResults> AllCombinationResult = new Dictionary<LinesCombinationData, AutoCalibrationResults>();

        // Lines use for fitting
        public double[] RaiesDetExploiteesPix = new double[0];
        public double[] RaiesDetExploiteesLam = new double[0];

        /// <summary>
        /// XmlWrite numbers these as C1, C2 and onward in index order, and XmlRead rebuilds them in
        /// attribute order.
        /// </summary>
        public double[] Coefficients = new double[0];
        public double[] Deltas = new double[0];

        public double RMS = 0;
        public int NbRaiesExploitees = 0;

        /// <summary>
        /// Cloning double arrays copies their values, so the arrays of this copy and its source can
        /// change independently.
        /// </summary>
        public void CopyFrom(AutoCalibrationResults results)
        {
            this.Spectrum = (double[])results.Spectrum.Clone();
            this.Continuum = (double[])results.Continuum.Clone();

            this.DetectedLines_pixel = (double[])results.DetectedLines_pixel.Clone();
            // A new list is built from the source items, so adding or removing entries on one side
            // does not affect the other.
            this.DetectedLines_Details = new List<DetectedLine>(results.DetectedLines_Details);
            this.LinesDetectionThreshold = results.LinesDetectionThreshold;

            // The combinations are deep-cloned, unlike the entries of AllCombinationResult below.
            this.Combination = results.Combination.DeepClone();

            this.Combinations = new LinesCombinationData[results.Combinations.Length];
            for (int i = 0; i < results.Combinations.Length; ++i)
            {
                if (results.Combinations[i] == null)
                    results.Combinations[i] = null;
                else
                    this.Combinations[i] = results.Combinations[i].DeepClone();
            }

            // The dictionary is cleared first so that entries from an earlier copy do not remain.
            // Keys and result objects are added as the same references as in the source, so both
            // copies share them.
            this.AllCombinationResult.Clear();
            foreach (LinesCombinationData comb in results.AllCombinationResult.Keys)
            {
                this.AllCombinationResult.Add(comb, results.AllCombinationResult[comb]);
            }

            this.RaiesDetExploiteesPix = (double[])results.RaiesDetExploiteesPix.Clone();
            this.RaiesDetExploiteesLam = (double[])results.RaiesDetExploiteesLam.Clone();

            this.Coefficients = (double[])results.Coefficients.Clone();
            this.Deltas = (double[])results.Deltas.Clone();

            this.RMS = results.RMS;
            this.NbRaiesExploitees = results.NbRaiesExploitees;
        }

        /// <summary>
        /// This returns a fresh instance filled through CopyFrom, so it is only as independent of
        /// the source as CopyFrom makes it.
        /// </summary>
        public AutoCalibrationResults Duplicate()
        {
            AutoCalibrationResults res = new AutoCalibrationResults();

            res.CopyFrom(this);

            return res;
        }


        /// <summary>
        /// Exporte les résultats de la calibration
        /// </summary>
        public virtual bool XmlWrite(System.Xml.XmlNode node)
        {
            bool ret = true;

            try
            {
                XmlNode prNode = RallazoXmlTools.FindNode(node, "AutoCalibrationResults", true);
                RallazoXmlTools.SetAttribute(prNode, "Version", "1.0", true);

                XmlNode coeffsNode = RallazoXmlTools.FindNode(node, "Coefficients", true);
                // Existing coefficient attributes are removed first so that writing fewer
                // coefficients than before leaves no stale entries.
                coeffsNode.Attributes.RemoveAll();
                for (int i = 0; i < this.Coefficients.Length; i++)
                {
                    RallazoXmlTools.SetAttribute(coeffsNode, string.Format("C{0}", (i + 1)), this.Coefficients[i], true);
                }

                // RMS is written on the AutoCalibrationResults element, and XmlRead reads it from
                // that same element.
                RallazoXmlTools.SetAttribute(prNode, "RMS", this.RMS, true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessResults_CalibX_Order", e.Message), LogLevel.Basic);
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Lis les paramètres dans le fichier process
        /// </summary>
        public virtual bool XmlRead(System.Xml.XmlNode node)
        {
            bool ret = true;

            try
            {
                // If the element is absent, the method returns false and leaves the coefficients
                // and RMS as they were.
                XmlNode prNode = RallazoXmlTools.FindNode(node, "AutoCalibrationResults", false);
                if (prNode == null)
                {
                    return false;
                }

                XmlNode coeffsNode = RallazoXmlTools.FindNode(node, "Coefficients", true);
                List<double> coeffs = new List<double>();
                // Values that fail to parse are skipped, so the array can come out shorter than
                // the number of attributes.
                foreach (XmlNode node2 in coeffsNode.Attributes)
                {
                    double val;
                    if (RallazoConvert.TryParse(node2.Value, out val))
                    {
                        coeffs.Add(val);
                    }
                }

                this.Coefficients = coeffs.ToArray();

                double val_double;
                // RMS is replaced only when the attribute reads successfully, so otherwise the
                // earlier value is kept.
                if (RallazoXmlTools.ReadAttribute(prNode, "RMS", out val_double))
                {
                    this.RMS = val_double;
                }

                return ret;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.Message), LogLevel.Basic);
                return false;
            }
        }
    }

}
