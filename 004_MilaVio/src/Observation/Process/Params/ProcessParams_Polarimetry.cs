/*
 * Holds polarimetry processing parameters: a photometry step plus two spot positions, A and B,
 * each turned into a square integer area. The constructor registers the master and photometry
 * steps and places the spots at fixed defaults. GetSpotARect and GetSpotBRect size their squares
 * from PHOTOMETRY.RingOuter, so the rectangles follow any change to that step. Rotate moves both
 * spots about one reference, Duplicate gives the copy spot objects from PointD.Duplicate, and the
 * XML methods store the spots as SpotA and SpotB children of a "Polarimetry" node.
 */
using System;
using System.IO;
using System.Xml;

// Logging
using MilaVio.Common.Log;

// Tools
using MilaVio.Common.Tools;

// Observation
using MilaVio.Observation.Process.Common;
using MilaVio.Common.Units;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessParams_Polarimetry : ProcessParams
    {
        public static readonly string s_headerPolarimetry = "Polarimetry";

        /// <summary>
        /// Cast with as; null if the photometry entry holds another type, and GetSpotRect
        /// dereferences it without a check.
        /// </summary>
        public ProcessStepParams_Photometry PHOTOMETRY => StepParamsMgr[ERallazoProcessStep.photometry] as ProcessStepParams_Photometry;

        /// <summary>
        /// Rotate, Duplicate and XmlRead work on these fields directly; Rotate and Duplicate
        /// replace the references rather than changing the points in place.
        /// </summary>
        public PointD SpotA = new PointD();
        public PointD SpotB = new PointD();

        protected override FileInfo DefaultFileName => new FileInfo(MilaVio.Config.RallazoConfig.UserApplicationDataFolder + "DefaultsProcessParams_Polarimetry.xml");

        public ProcessParams_Polarimetry()
        {
            StepParamsMgr.Set(ERallazoProcessStep.master, new ProcessStepParams_Master());
            StepParamsMgr.Set(ERallazoProcessStep.photometry, new ProcessStepParams_Photometry());

            // Defaults put both spots on Y 100, 40 apart on X.
            SpotA.X = 80;
            SpotA.Y = 100;
            SpotB.X = 120;
            SpotB.Y = 100;

        }

        public RallazoAreaInt GetSpotARect()
        {
            return GetSpotRect(SpotA);
        }

        public RallazoAreaInt GetSpotBRect()
        {
            return GetSpotRect(SpotB);
        }

        private RallazoAreaInt GetSpotRect(PointD spot)
        {
            // The half-side is floor(RingOuter·√2/4), half the side of the square inscribed in a
            // circle whose diameter is RingOuter. Default RingOuter 80 gives 80·1.4142/4 ≈ 28.28,
            // floored to 28; spot A at (80,100) then yields Left 52, Right 108, Top 72, Bottom
            // 128. Spot coordinates are cast to int, truncating toward zero.
            int centerHalf = (int)Math.Floor(PHOTOMETRY.RingOuter * Math.Sqrt(2) / 4);

            RallazoAreaInt result = new RallazoAreaInt();
            result.Left = (int)spot.X - centerHalf;
            result.Right = (int)spot.X + centerHalf;
            result.Top = (int)spot.Y - centerHalf;
            result.Bottom = (int)spot.Y + centerHalf;

            return result;

        }

        public override ProcessParams CreateInstance()
        {
            return new ProcessParams_Polarimetry();
        }

        public override ProcessParams Duplicate()
        {
            // After the base copy, both spots are set from PointD.Duplicate instead of being
            // assigned this object's point references.
            var duplicatePolarimetry = base.Duplicate() as ProcessParams_Polarimetry;

            duplicatePolarimetry.SpotA = SpotA.Duplicate();
            duplicatePolarimetry.SpotB = SpotB.Duplicate();

            return duplicatePolarimetry;
        }

        public void Rotate(PointD reference, double angle)
        {

            // Both spots get the same reference and angle and are replaced by the returned points;
            // the rectangle size still depends only on RingOuter.
            SpotA = SpotA.Rotate(reference, angle);
            SpotB = SpotB.Rotate(reference, angle);
        }


        public override MilaVio.Observation.Common.ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            // Master and photometry, registered in the constructor, answer through their own
            // objects; the switch handles other steps, reporting unlisted ones Unknown.
            if (StepParamsMgr.ContainsKey(step))
            {
                return StepParamsMgr[step].GetStatus();
            }

            var status = MilaVio.Observation.Common.ERallazoStatus.Complete;

            switch (step)
            {
                case ERallazoProcessStep.preprocess:
                    status = MilaVio.Observation.Common.ERallazoStatus.Complete;
                    break;
                case ERallazoProcessStep.polarimetry:
                    status = MilaVio.Observation.Common.ERallazoStatus.Complete;
                    break;
                case ERallazoProcessStep.Final:
                    status = MilaVio.Observation.Common.ERallazoStatus.Complete;
                    break;
                case ERallazoProcessStep.master:
                    break;
                default:
                    status = MilaVio.Observation.Common.ERallazoStatus.Unknown;
                    break;
            }
            return status;
        }

        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool valOut = true;
            try
            {
                if (!base.XmlWrite(p_xmlRootNode))
                {
                    valOut = false;
                }

                XmlNode l_xmlFormatNode = p_xmlRootNode.FindNode(ProcessParams.s_xmlHeader, true);
                if (l_xmlFormatNode == null)
                {
                    return false;
                }

                XmlNode l_xmlNode = l_xmlFormatNode.FindNode(s_headerPolarimetry, true);
                if (l_xmlNode == null)
                {
                    return false;
                }
                // XmlRead reads photometry from this node only below version 2, so a node written
                // at 2.0 has only its spots read back by this class.
                l_xmlNode.SetAttribute("Version", "2.0", true);

                // A missing spot node or failed spot write clears the result but does not stop the
                // other spot from being written.
                XmlNode l_xmlSpotANode = l_xmlNode.FindNode("SpotA", true);
                if (l_xmlSpotANode == null)
                {
                    valOut = false;
                }
                else
                {
                    if (!SpotA.XmlWrite(l_xmlSpotANode))
                    {
                        valOut = false;
                    }
                }

                XmlNode l_xmlSpotBNode = l_xmlNode.FindNode("SpotB", true);
                if (l_xmlSpotBNode == null)
                {
                    valOut = false;
                }
                else
                {
                    if (!SpotB.XmlWrite(l_xmlSpotBNode))
                    {
                        valOut = false;
                    }
                }

            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessParams_Polarimetry", e.Message));
                return false;
            }

            return valOut;

        }

        public override bool XmlRead(ref XmlNode p_xmlNodeRoot)
        {
            bool valOut = true;
            try
            {
                if (!base.XmlRead(ref p_xmlNodeRoot))
                {
                    return false;
                }

                // A missing Polarimetry node fails the whole read, unlike the missing colorization
                // node in ProcessParams_Color.
                XmlNode l_xmlNode = p_xmlNodeRoot.FindNode(s_headerPolarimetry);
                if (l_xmlNode == null)
                {
                    return false;
                }

                double version;
                l_xmlNode.ReadAttribute("Version", out version);

                if (version >= 1)
                {
                    // Only version 1.x nodes have photometry settings read from inside this node;
                    // version 2 and later go straight to the spots.
                    if (version < 2)
                    {
                        if (!PHOTOMETRY.XmlRead(l_xmlNode))
                        {
                            valOut = false;
                        }
                    }

                    // Each spot is read on its own; a missing node marks failure and leaves that
                    // spot as it was, and reading goes on to the next.
                    XmlNode l_xmlSpotANode = l_xmlNode.FindNode("SpotA");
                    if (l_xmlSpotANode == null)
                    {
                        valOut = false;
                    }
                    else
                    {
                        if (!SpotA.XmlRead(l_xmlSpotANode))
                        {
                            valOut = false;
                        }
                    }

                    XmlNode l_xmlSpotBNode = l_xmlNode.FindNode("SpotB");
                    if (l_xmlSpotBNode == null)
                    {
                        valOut = false;
                    }
                    else
                    {
                        if (!SpotB.XmlRead(l_xmlSpotBNode))
                        {
                            valOut = false;
                        }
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
