/*
 * Carries the wavelength-calibration results of one spectral order and saves them to XML and loads
 * them back. Most properties pass straight through to the CalibX_AutoResults object Calibration,
 * so they share its storage. ReferenceLine_lambda, MinLambda and MaxLambda are separate fields. On
 * load, the wavelengths of the identified lines are not read but recomputed from their pixel
 * positions with the loaded polynomial coefficients.
 */
using System;
using System.Xml;
using System.Windows;
using MilaVio.Common.Log;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Resources.Localization;


namespace MilaVio.Observation.Process.Results
{
    public class ProcessStepResults_CalibX_Order
    {
        /// <summary>
        /// Backing store for RMS, the identified lines, the detected lines and the coefficients;
        /// replacing this object changes all of those properties at once.
        /// </summary>
        public CalibX_AutoResults Calibration = new CalibX_AutoResults();
        public double RMS { get { return this.Calibration.RMS; } set { this.Calibration.RMS = value; } }
        /// <summary>
        /// Kept only in memory: XmlWrite does not save it and XmlRead does not restore it.
        /// </summary>
        public double[] ReferenceLine_lambda = new double[] { };
        public double[] ReferenceLine_lambda_found { get { return this.Calibration.RaiesDetExploiteesLam; } set { this.Calibration.RaiesDetExploiteesLam = value; } }
        public double[] ReferenceLine_Identified_Pixel { get { return this.Calibration.RaiesDetExploiteesPix; } set { this.Calibration.RaiesDetExploiteesPix = value; } }
        public double[] LinesFound { get { return this.Calibration.DetectedLines_pixel; } set { this.Calibration.DetectedLines_pixel = value; } }
        public double[] PixelToLambdaCoefficients { get { return this.Calibration.Coefficients; } set { this.Calibration.Coefficients = value; } }
        /// <summary>
        /// Wavelength bounds stored as attributes of the results node.
        /// </summary>
        public double MinLambda;
        public double MaxLambda;

        public ProcessStepResults_CalibX_Order()
        {

        }

        public override string ToString()
        {
            return string.Format("RMS:{0} MinLambda:{1} MaxLambda:{2} Calibration:{3}", RMS, MinLambda, MaxLambda, Calibration);
        }

        public ProcessStepResults_CalibX_Order CopyFrom(ProcessStepResults_CalibX_Order pp)
        {
            // Calibration is copied through its own CopyFrom and ReferenceLine_lambda is cloned,
            // so the two instances do not share that array. The method returns the source pp, not
            // this.
            this.MinLambda = pp.MinLambda;
            this.MaxLambda = pp.MaxLambda;
            this.Calibration.CopyFrom(pp.Calibration);
            this.ReferenceLine_lambda = pp.ReferenceLine_lambda.Clone() as double[];
            return pp;
        }

        public ProcessStepResults_CalibX_Order Duplicate()
        {
            ProcessStepResults_CalibX_Order result = new ProcessStepResults_CalibX_Order();
            result.CopyFrom(this);
            return result;
        }

        public bool XmlWrite(XmlNode node)
        {
            bool result = true;
            try
            {
                XmlNode node_processResults = RallazoXmlTools.FindNode(node, "CalibX_OrderResults", true);
                RallazoXmlTools.SetAttribute(node_processResults, "Version", "1.0", true);
                RallazoXmlTools.SetAttribute(node_processResults, "MinLambda", this.MinLambda, true);
                RallazoXmlTools.SetAttribute(node_processResults, "MaxLambda", this.MaxLambda, true);

                XmlNode node_sub = RallazoXmlTools.FindNode(node_processResults, "PixelToLambdaCoefficients", true);
                // One attribute per coefficient, named by its index: coefficients {c0, c1, c2}
                // become A0, A1 and A2.
                for (int no = 0; no < this.PixelToLambdaCoefficients.Length; no++)
                {
                    RallazoXmlTools.SetAttribute(node_sub, "A" + no.ToString(), this.PixelToLambdaCoefficients[no], true);
                }

                RallazoXmlTools.SetAttribute(node_processResults, "RMS", this.RMS, true);

                XmlNode node_subRef = RallazoXmlTools.FindNode(node_processResults, "ReferenceLines_Pixel", true);
				// The loop is bounded by the number of found wavelengths but reads the identified
				// pixels, so the pixel array must be at least that long. Pixels are written as P0,
				// P1, and so on.
				for (int no = 0; no < ReferenceLine_lambda_found.Length; no++)
				{
					RallazoXmlTools.SetAttribute(node_subRef, "P" + no.ToString(), ReferenceLine_Identified_Pixel[no], false);
				}
            }
            catch (Exception exc)
            {
                // Exceptions are logged and reported as false.
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessResults_CalibX_Order", exc.Message), LogLevel.Basic, false);
                return false;
            }
            return result;
        }

        public bool XmlRead(XmlNode node)
        {
            bool result = true;
            try
            {
                XmlNode node_processResults = RallazoXmlTools.FindNode(node, "CalibX_OrderResults", false);
                if (node_processResults == null)
                {
                    return false;
                }
                double version_processResults;
                RallazoXmlTools.ReadAttribute(node_processResults, "Version", out version_processResults);
                RallazoXmlTools.ReadAttribute(node_processResults, "MinLambda", out this.MinLambda);
                RallazoXmlTools.ReadAttribute(node_processResults, "MaxLambda", out this.MaxLambda);

                double value;
                XmlNode node_sub = RallazoXmlTools.FindNode(node_processResults, "PixelToLambdaCoefficients", true);
                // The array is sized by the attribute count and each value goes to the index
                // parsed from the name after its first letter. For A0 and A1 that gives indices 0
                // and 1. For A0 and A5 the index 5 is outside the array of length 2, the exception
                // is caught, and the read returns false.
                this.PixelToLambdaCoefficients = new double[node_sub.Attributes.Count];
                foreach (XmlNode attr in node_sub.Attributes)
                {
                    int index;
                    if (int.TryParse(attr.Name.Substring(1), out index))
                    {
                        if (RallazoXmlTools.ReadAttribute(node_sub, attr.Name, out value))
                        {
                            this.PixelToLambdaCoefficients[index] = value;
                        }
                    }
                    else
                    {
                        // A name whose suffix is not an integer marks the read as failed, but the
                        // remaining attributes are still read.
                        result = false;
                    }
                }

                RallazoXmlTools.ReadAttribute(node_processResults, "RMS", out value);
                this.RMS = value;

                // The pixel attributes are read by position, not by their P-number names.
                XmlNode node_subRef = RallazoXmlTools.FindNode(node_processResults, "ReferenceLines_Pixel", false);
                if (node_subRef != null)
                {
                    this.ReferenceLine_lambda_found = new double[node_subRef.Attributes.Count];
                    this.ReferenceLine_Identified_Pixel = new double[node_subRef.Attributes.Count];
                    for (int no = 0; no < this.ReferenceLine_lambda_found.Length; no++)
                    {
                        if (no < node_subRef.Attributes.Count)
                        {
                            RallazoConvert.TryParse(node_subRef.Attributes[no].Value, out this.ReferenceLine_Identified_Pixel[no]);
                            // Each wavelength is recomputed by evaluating the polynomial at the
                            // pixel, so the coefficients must already be loaded above.
                            this.ReferenceLine_lambda_found[no] = CalibX_auto.polynome(this.ReferenceLine_Identified_Pixel[no], this.PixelToLambdaCoefficients);
                        }
                    }
                }
                return result;
            }
            catch (Exception exc)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, exc.Message), LogLevel.Basic, false);
                return false;
            }
        }
    }
}
