/*
 * Stores whether the slant correction of an echelle image is active, and its angle in degrees, and
 * round-trips both to an XML node. Writing always uses the current node name, while reading also
 * accepts the old one. A file with no Active attribute is treated as active. GetStatus reports the
 * step incomplete only when the correction is on but the angle is still zero.
 */
using MilaVio.Resources.Localization; 
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using System;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Parameters for eShel geometry
    /// </summary>
    public class ProcessStepParams_GeometryEchelle : ProcessStepParams
    {
        #region Node names

        public static readonly string XmlNodeId_old = "Geometry_eShel";
        public static readonly string XmlNodeId = "EchelleGeometryParameters";

        /// <summary>
        /// Lets callers recognize both the current and the old node name as this step.
        /// </summary>
        public static bool IsNodeName(string nodeName)
        {
            // For compatibility, also accept the old node name

            if (nodeName == XmlNodeId ||
                nodeName == XmlNodeId_old)
                return true;

            return false;
        }
        #endregion

        #region Common parameters about geometry
        /// <summary>
        /// The crossed disperser angle, in degree
        /// </summary>
        public double Slant_deg = 0;
        /// <summary>
        /// True if the slant is activated
        /// </summary>
        public bool IsActive;
        #endregion

        #region override object

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Base equality is checked first. After that, the slant angle must match exactly, with no
        /// tolerance, and so must the active flag.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;

            ProcessStepParams_GeometryEchelle step = obj as ProcessStepParams_GeometryEchelle;
            if (step == null) return false;
            if (this.Slant_deg != step.Slant_deg) return false;
            if (this.IsActive != step.IsActive) return false;

            return true;
        }


        #endregion

        #region override ProcessStepParams
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_GeometryEchelle();
        }

        /// <summary>
        /// Copies only the two fields of this class; Duplicate relies on the base copy for
        /// everything else.
        /// </summary>
        public void Copy(ProcessStepParams_GeometryEchelle o)
        {
            this.Slant_deg = o.Slant_deg;
            this.IsActive = o.IsActive;
        }

        public override ProcessStepParams Duplicate()
        {
            ProcessStepParams_GeometryEchelle newStep = base.Duplicate() as ProcessStepParams_GeometryEchelle;
            newStep.Copy(this);
            return newStep; 
        }

        /// <summary>
        /// Incomplete only when active with an angle of exactly 0. For example, IsActive true with
        /// Slant_deg 1.5 is complete, and IsActive false is complete whatever the angle.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            if (
                (!this.IsActive || this.Slant_deg != 0))
                return ERallazoStatus.Complete;
            
            return ERallazoStatus.Incomplete;
        }
        #endregion

        #region I/O
        public override bool XmlWrite(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                System.Xml.XmlNode node = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (node == null) return false;

                RallazoXmlTools.SetAttribute(node, "Version", "1.0", true);
                // nameof makes the attribute name "Slant_deg", so renaming the field would change
                // the archive format and stop existing files from loading the angle.
                RallazoXmlTools.SetAttribute(node, nameof(Slant_deg), Slant_deg, true);
                RallazoXmlTools.SetAttribute(node, "Active", IsActive, true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, XmlNodeId, e.Message));
                return false;
            }

            return bReturn;
        }

        /// <summary>
        /// Each missing item turns the result false, but reading continues so that whatever is
        /// present is still applied.
        /// </summary>
        public override bool XmlRead(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                // USe old node for compatibility
                System.Xml.XmlNode node = RallazoXmlTools.FindNode(p_node, XmlNodeId, false);
                if (node == null)
                    node = RallazoXmlTools.FindNode(p_node, XmlNodeId_old, true);

                if (node == null)
                    bReturn = false;

                // For compatibility

                double version = 0; // First version
                // The version is read only to check that it exists; no branch depends on its
                // value.
                if (!RallazoXmlTools.ReadAttribute(node, "Version", out version))
                    bReturn = false;

                if (!RallazoXmlTools.ReadAttribute(node, nameof(Slant_deg), out Slant_deg))
                    bReturn = false;

                // Without the attribute the correction is switched on, so for such a file
                // GetStatus depends on Slant_deg being non-zero.
                if (!RallazoXmlTools.ReadAttribute(node, "Active", out IsActive))
                    IsActive = true; // Default, old file
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoGeometryData_XmlRead_error, e.Message));
                return false;
            }
            return bReturn;
        }
        #endregion
    }
}
