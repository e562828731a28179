/*
 * Holds photometry settings, a circle diameter, inner and outer ring diameters and an oversampling
 * factor, and moves them to and from a "Photometry" XML node, also accepting the older
 * "PhotometryParams" name on read. Equality and duplication cover all four values, and the status
 * is always Complete. Missing diameters make XmlRead report failure while keeping earlier values,
 * whereas a missing oversampling factor is quietly set to 10.
 */
using System;
using System.Xml;

// Logging
using MilaVio.Common.Log;

// Tools
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessStepParams_Photometry : ProcessStepParams
    {
        public static readonly string XmlNodeIdOld = "PhotometryParams";
        public static readonly string XmlNodeId = "Photometry";

        /// <summary>
        /// All three sizes are stored and written as diameters; ProcessParams_Polarimetry sizes its
        /// spot rectangles from RingOuter.
        /// </summary>
        public double Circle = 40;
        public double RingInner = 60;
        public double RingOuter = 80;
        /// <summary>
        /// Starts at 1 on construction, but XmlRead sets 10 when a node lacks the attribute.
        /// </summary>
        public int OversamplingFactor = 1;

        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == XmlNodeId || nodeName == XmlNodeIdOld)
            {
                return true;
            }

            return false;
        }

        // Methods

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            var other = obj as ProcessStepParams_Photometry;
            if (other == null)
            {
                return false;
            }

            // Doubles are compared exactly, so values that differ only by rounding make the
            // objects unequal.
            if (Circle != other.Circle || RingInner != other.RingInner || RingOuter != other.RingOuter || OversamplingFactor != other.OversamplingFactor)
            {
                return false;
            }

            return true;
        }

        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_Photometry();
        }
        public override ProcessStepParams Duplicate()
        {
            var duplicatePhotometry = base.Duplicate() as ProcessStepParams_Photometry;

            duplicatePhotometry.Circle = Circle;
            duplicatePhotometry.RingInner = RingInner;
            duplicatePhotometry.RingOuter = RingOuter;
            duplicatePhotometry.OversamplingFactor = OversamplingFactor;

            return duplicatePhotometry;
        }

        // Status

        public override MilaVio.Observation.Common.ERallazoStatus GetStatus()
        {
            // Reported Complete whatever values are held.
            return MilaVio.Observation.Common.ERallazoStatus.Complete;
        }

        // IO

        public override bool XmlWrite(XmlNode p_node)
        {
            bool valOut = true;

            try
            {
                XmlNode l_photometricUnitNode = p_node.FindNode(XmlNodeId, true);
                if (l_photometricUnitNode == null)
                {
                    return false;
                }

                l_photometricUnitNode.SetAttribute("Version", "1.0", true);

                // Invariant culture keeps the written text independent of the user's locale, e.g.
                // 40.5 is never written as 40,5.
                l_photometricUnitNode.SetAttribute("Circle_Diameter", Circle.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                l_photometricUnitNode.SetAttribute("Ring_InnerDiameter", RingInner.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                l_photometricUnitNode.SetAttribute("Ring_OuterDiameter", RingOuter.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                l_photometricUnitNode.SetAttribute("OversamplingFactor", OversamplingFactor.ToString(), true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessStepParams_Photometry", e.Message));
                return false;
            }

            return valOut;
        }

        public override bool XmlRead(XmlNode p_node)
        {
            var valOut = true;

            try
            {
                XmlNode l_node = p_node.FindNode(XmlNodeId);

                // Falls back to the older node name; with neither present the read fails and all
                // values stay unchanged.
                if (l_node == null)
                {
                    l_node = p_node.FindNode(XmlNodeIdOld);
                    if (l_node == null)
                    {
                        return false;
                    }
                }

                double version;
                l_node.ReadAttribute("Version", out version);

                // A version below 1 leaves every value unchanged and still returns true.
                if (version >= 1)
                {
                    double dblValueIn;

                    // Each missing diameter clears the result but keeps its previous value, and
                    // reading continues with the next one.
                    if (l_node.ReadAttribute("Circle_Diameter", out dblValueIn))
                    {
                        Circle = dblValueIn;
                    }
                    else
                    {
                        valOut = false;
                    }

                    if (l_node.ReadAttribute("Ring_InnerDiameter", out dblValueIn))
                    {
                        RingInner = dblValueIn;
                    }
                    else
                    {
                        valOut = false;
                    }

                    if (l_node.ReadAttribute("Ring_OuterDiameter", out dblValueIn))
                    {
                        RingOuter = dblValueIn;

                    }
                    else
                    {
                        valOut = false;
                    }

                    // The field itself is the out target; when the attribute is absent the factor
                    // is forced to 10 and, unlike the diameters, the read still counts as
                    // successful.
                    if (!l_node.ReadAttribute("OversamplingFactor", out OversamplingFactor))
                    {
                        OversamplingFactor = 10;
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoProcess_XmlRead_error, e.Message));
                return false;
            }


            return valOut;
        }
    }
}
