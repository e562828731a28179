/*
 * Holds the sigma count used by the hot-pixel step and reads and writes it under a HotPixels XML
 * node. The count starts at 7, the same value Default gives, and GetStatus reports Complete for
 * any value. IsNodeName lets a loader match the node name. Equals combines the base comparison
 * with the single-field IsEqual, and Duplicate copies the count onto the base class's copy.
 */
using System;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;

using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Step hot pixels parameters
    /// </summary>
    public class ProcessStepParams_HotPixels : ProcessStepParams
    {
        /// <summary>
        /// No range check applies: zero or negative counts are stored as given.
        /// </summary>
        private int m_nbSigma = 7;

        public static readonly string XmlNodeId = "HotPixels";

        #region IsNodeName (static)
        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == XmlNodeId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion IsNodeName (static)

        #region Getters/Setters
        /// <summary>
        /// Number of sigma
        /// </summary>
        public int NB_SIGMA
        {
            get
            {
                return m_nbSigma;
            }
            set
            {
                m_nbSigma = value;
            }
        }
        #endregion Getters/Setters

        #region CreateInstance
        /// <summary>
        /// Create a new instance of a ProcessStepParams child class
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_HotPixels();
        }
        #endregion CreateInstance

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessStepParams_HotPixels() : base()
        {
        }

        public ProcessStepParams_HotPixels(int nbSigma) : this()
        {
            m_nbSigma = nbSigma;
        }
        #endregion Constructor

        #region IsEqual
        public override bool IsEqual(object obj)
        {
            ProcessStepParams_HotPixels param = obj as ProcessStepParams_HotPixels;
            if (param == null)
            {
                return false;
            }

            // The sigma count is the only field this comparison looks at.
            if( m_nbSigma != param.m_nbSigma )
            {
                return false;
            }
            return true;
        }
        #endregion IsEqual

        #region GetHashCode / Equals

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj) == false)
            {
                return false;
            }
            return this.IsEqual(obj);
        }
        #endregion GetHashCode / Equals

        #region Default
        /// <summary>
        /// Default
        /// </summary>
        /// <returns></returns>
        public static ProcessStepParams_HotPixels Default()
        {
            return new ProcessStepParams_HotPixels(7);
        }
        #endregion Default

        #region ToString
        public override string ToString()
        {
            // The count is inserted into the localized format string.
            return string.Format(RallazoStrings.ProcessStepParams_HotPixels, this.m_nbSigma);
        }
        #endregion ToString

        #region Duplicate
        public override ProcessStepParams Duplicate()
        {
            ProcessStepParams_HotPixels res = base.Duplicate() as ProcessStepParams_HotPixels;
            res.m_nbSigma = this.m_nbSigma;
            return res;
        }
        #endregion Duplicate

        #region GetStatus
        public override ERallazoStatus GetStatus()
        {
            return ERallazoStatus.Complete;
        }
        #endregion GetStatus

        #region XmlWrite
        public override bool XmlWrite(XmlNode p_node)
        {
            bool res = true;
            try
            {
                XmlNode nodeParams = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (nodeParams == null)
                {
                    return false;
                }

                RallazoXmlTools.SetAttribute(nodeParams, "Version", "1.0", true);
                // Stored as attribute NbSigma next to version 1.0, the name XmlRead looks for.
                RallazoXmlTools.SetAttribute(nodeParams, "NbSigma", this.m_nbSigma, true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "HotPixels", ex.Message));
                return false;
            }
            return res;
        }
        #endregion XmlWrite

        #region XmlRead
        public override bool XmlRead(XmlNode p_node)
        {
            bool res = true;
            try 
            { 
                // Without the HotPixels node, the count is left as it was and false is returned.
                XmlNode nodeParams = RallazoXmlTools.FindNode(p_node, XmlNodeId);
                if (nodeParams == null)
                {
                    return false;
                }
                double version = 0;
                RallazoXmlTools.ReadAttribute(nodeParams, "Version", out version);
                // The out argument writes straight into the field, so on return it holds whatever
                // ReadAttribute assigned, whether or not the attribute was present. The version
                // read just above is not used.
                RallazoXmlTools.ReadAttribute(nodeParams, "NbSigma", out this.m_nbSigma);
            }
            catch( Exception ex)
            {
                // Exceptions are logged with the step name and reported as false.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "HotPixels", ex.Message));
                return false;
            }
            return res;
        }

        #endregion XmlRead

    }

}
