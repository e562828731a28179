using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Results
{
    /// <summary>
    /// Holds the results of the CalibX pass for path that matters : converting a lambda into a position
    /// To keep it simple, for the path lambda -> position is realized, using polynomial coefficients
    /// Two figures are to be remembered : 
    /// - the minimum and maximum lambda (taken from the search)
    /// - the polynomial coefficients
    /// </summary>
    /// <remarks>
    /// Note that these are not the results of the CalibX procedure. CalibX procedure results are kept in
    /// CalibX_Results instance
    /// </remarks>
    public class ProcessStepResults_CalibrationX_SingleOrder
    {
        /// <summary>
        /// Gets or sets the one-dimension array containing the coefficients of the polynomial that
        /// converts x to lambda, order 0 first.
        /// </summary>
        public double[] PixelToLambdaCoefficients
        {
            // These properties forward to the shared Calibration object, so replacing Calibration
            // changes every one of them.
            get { return Calibration.Coefficients; }
            set { Calibration.Coefficients = value; }
        }

        /// <summary>
        /// Gets or sets the result of calibration Root Mean Square (RMS) determination.
        /// </summary>
        public double RMS
        {
            get { return Calibration.RMS; }
            set { Calibration.RMS = value; }
        }

        /// <summary>
        /// Gets or sets detected reference, the wavelengths in nm in an array
        /// Note that this is a property that set or gets an array from the CalibX atlas search results. That array
        /// contains the wavelengths (in nm) of lines found close enough
        /// </summary>
        public double[] ReferenceLine_lambda_found
        {
            get { return Calibration.RaiesDetExploiteesLam; }
            set { Calibration.RaiesDetExploiteesLam = value; }
        }

        /// <summary>
        /// Gets or sets detected reference, the pixel position in an array
        /// Note that this is a property that sets or gets an array from the CalibX atlas search results. That array
        /// contains the pixel (meaning the x coordinate) of lines found close enough
        /// </summary>
        public double[] ReferenceLine_Identified_Pixel
        {
            get { return Calibration.RaiesDetExploiteesPix; }
            set { Calibration.RaiesDetExploiteesPix = value; }
        }

        /// <summary>
        /// Gets or sets all lines found in the spectra, by pixel position, in an array
        /// </summary>
        public double[] LinesFound
        {
            get { return Calibration.DetectedLines_pixel; }
            set { Calibration.DetectedLines_pixel = value; }
        }

        /// <summary>
        /// Gets the calibration results for wavelength solution determination
        /// </summary>
        public CalibX_AutoResults Calibration = new CalibX_AutoResults();

        /// <summary>
        /// Gets or sets detected reference, the wavelengths in nm
        /// </summary>
        public double[] ReferenceLine_lambda = new double[0];

        /// <summary>
        /// Gets or sets the minimum wavelength of the order
        /// Note that this is the value of the search range, not the polynomial solution value
        /// </summary>
        public double MinLambda;

        /// <summary>
        /// Gets or sets the maximum wavelength of the order
        /// Note that this is the value of the search range, not the polynomial solution value
        /// </summary>
        public double MaxLambda;

        /// <summary>
        /// A standard ToString() override
        /// </summary>
        /// <returns>A description of the instance members content</returns>
        public override string ToString()
        {
            return String.Format("RMS:{0} MinLambda:{1} MaxLambda:{2} Calibration:{3}", RMS, MinLambda, MaxLambda, Calibration);
        }

        /// <summary>
        /// Copies the content of the source instance to the current instance
        /// </summary>
        /// <param name="pp">The source</param>
        /// <returns>The current instance</returns>
        public ProcessStepResults_CalibrationX_SingleOrder CopyFrom(ProcessStepResults_CalibrationX_SingleOrder pp)
        {
            MinLambda = pp.MinLambda;
            MaxLambda = pp.MaxLambda;
            Calibration.CopyFrom(pp.Calibration);
            // Clone gives this instance its own array, so later edits to the source's reference
            // lines are not seen here.
            ReferenceLine_lambda = pp.ReferenceLine_lambda.Clone() as double[];
            return (this);
        }

        /// <summary>
        /// Gets a duplicate of the current instance, no recursion
        /// </summary>
        /// <returns>The duplicate of the current instance</returns>
        public ProcessStepResults_CalibrationX_SingleOrder Duplicate()
        {
            ProcessStepResults_CalibrationX_SingleOrder p = new ProcessStepResults_CalibrationX_SingleOrder();
            // CopyFrom needs a fully constructed target because it copies into its existing
            // Calibration object.
            p.CopyFrom(this);
            return (p);
        }

        /// <summary>
        /// Gets a value indicating whether the solution is valid.
        /// </summary>
        /// <remarks>Basically the calibration has not worked if all coefficients are
        /// 0 except the first one which means that the dispersion is null.
        /// </remarks>
        public bool AreCoefficientsValid()
        {
            // No coefficient, exit
            if (PixelToLambdaCoefficients.Length < 2 || PixelToLambdaCoefficients[1] <= 0)
                return (false);

            // If at least one coefficient is not 0 then it worked
            bool bCalibrated = false;
            // Starts at 1 because the constant term alone does not make a calibration.
            for (int i = 1; i < PixelToLambdaCoefficients.Length; i++)
            {
                if (PixelToLambdaCoefficients[i] != 0)
                {
                    bCalibrated = true;
                    break;
                }
            }

            return (bCalibrated == true);
        }

        /// <summary>
        /// Writes the current instance node to the XmlNode passed
        /// </summary>
        /// <param name="node">The XmlNode in which to save</param>
        /// <returns>true if success, false otherwise</returns>
        public bool XmlWrite(XmlNode node)
        {
            bool bRes = true;

            try
            {
                // Created when absent, so the order results always have a node to write into.
                XmlNode calibOrderNode = RallazoXmlTools.FindNode(node, "CalibX_OrderResults", true);

                //Version
                RallazoXmlTools.SetAttribute(calibOrderNode, "Version", "1.0");

                //Value of minimum and maximum lambda
                RallazoXmlTools.SetAttribute(calibOrderNode, "MinLambda", MinLambda);
                RallazoXmlTools.SetAttribute(calibOrderNode, "MaxLambda", MaxLambda);

                //Save the polynome coefficients
                XmlNode polySolutionNode = RallazoXmlTools.FindNode(calibOrderNode, "PixelToLambdaCoefficients", true);
                // Coefficients are stored as A0, A1, ... so the reader can take each index back
                // from the attribute name.
                for (int i = 0; i < PixelToLambdaCoefficients.Length; i++)
                {
                    RallazoXmlTools.SetAttribute(polySolutionNode, "A" + i, PixelToLambdaCoefficients[i]);
                }

                //Save the RMS
                RallazoXmlTools.SetAttribute(calibOrderNode, "RMS", RMS);

                //Save reference matched lines
                XmlNode refLinesNode = RallazoXmlTools.FindNode(calibOrderNode, "ReferenceLines_Pixel", true);
                for (int i = 0; i < ReferenceLine_lambda_found.Length; i++)
                {
                    // Only pixel positions are stored; the matching wavelengths are recomputed
                    // from the polynomial on reading.
                    RallazoXmlTools.SetAttribute(refLinesNode, "P" + i, ReferenceLine_Identified_Pixel[i], false);
                }
                
                return (bRes);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessResults_CalibX_Order", e.Message), LogLevel.Basic);
                return false;
            }
        }

        /// <summary>
        /// Reads the current instance node from the XmlNode passed
        /// </summary>
        /// <param name="node">The XmlNode in which to read</param>
        /// <returns>true if success, false otherwise</returns>
        public bool XmlRead(XmlNode node)
        {
            bool res = true;

            try
            {
                // A missing order node fails the read and leaves every member unchanged.
                XmlNode calibOrderNode = RallazoXmlTools.FindNode(node, "CalibX_OrderResults");

                if (calibOrderNode == null)
                    return false;

                //Version
                double readVersion;
                RallazoXmlTools.ReadAttribute(calibOrderNode, "Version", out readVersion);

                //Value of minimum and maximum lambda
                RallazoXmlTools.ReadAttribute(calibOrderNode, "MinLambda", out MinLambda);
                RallazoXmlTools.ReadAttribute(calibOrderNode, "MaxLambda", out MaxLambda);
                
                //Read the polynome coefficients
                double value;
                XmlNode polySolutionNode = RallazoXmlTools.FindNode(calibOrderNode, "PixelToLambdaCoefficients", true);
                // The array length equals the number of attributes, and each value goes to the
                // index taken from its name. For example A2 goes to slot 2.
                PixelToLambdaCoefficients = new double[polySolutionNode.Attributes.Count];
                foreach (XmlNode attributeNode in polySolutionNode.Attributes)
                {
                    int indexValue;
                    // The name's first character is skipped before parsing. An attribute whose
                    // remainder is not an integer marks the read false and is skipped.
                    if (!Int32.TryParse(attributeNode.Name.Substring(1), out indexValue))
                    {
                        res = false;
                        continue;
                    }
                    if (RallazoXmlTools.ReadAttribute(polySolutionNode, attributeNode.Name, out value))
                        PixelToLambdaCoefficients[indexValue] = value;
                }

                // A missing RMS attribute does not fail the read.
                RallazoXmlTools.ReadAttribute(calibOrderNode, "RMS", out value);
                RMS = value;

                //Reference lines
                XmlNode refLinesNode = RallazoXmlTools.FindNode(calibOrderNode, "ReferenceLines_Pixel");
                // Without this node the reference line arrays keep their previous contents.
                if (refLinesNode != null)
                {
                    ReferenceLine_lambda_found = new double[refLinesNode.Attributes.Count];
                    ReferenceLine_Identified_Pixel = new double[refLinesNode.Attributes.Count];
                    for (int i = 0; i < ReferenceLine_lambda_found.Length; i++)
                    {
                        if (i >= refLinesNode.Attributes.Count)
                            break;

                        RallazoConvert.TryParse(refLinesNode.Attributes[i].Value, out ReferenceLine_Identified_Pixel[i]);
                        // This uses the coefficients read above, so the coefficients must be
                        // loaded before the reference lines.
                        ReferenceLine_lambda_found[i] = CalibX_auto.polynome(ReferenceLine_Identified_Pixel[i], PixelToLambdaCoefficients);
                    }
                }
                return res;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.Message), LogLevel.Basic);
                return false;
            }
        }
    }
}
