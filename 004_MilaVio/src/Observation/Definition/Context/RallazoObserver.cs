/*
 * Holds an observer's name and moves it between a plain text line, an "Observer" XML node and
 * independent copies. The XML reader and writer never throw: a missing node or any exception comes
 * back as false, and exceptions are also logged.
 */
using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Definition.Context
{
    /// <summary>
    /// An observer is identified by name only. Name starts empty rather than null, so
    /// RallazoContext.Status can read its length on a fresh instance.
    /// </summary>
    public class RallazoObserver
    {
        /// <summary>
        /// Element name that both WriteXml and ReadXml look up under the given parent, so an
        /// observer that was written can be read back.
        /// </summary>
        private static string s_strNodeName = "Observer";
        public string Name { get; set; } = "";

        public override string ToString()
        {
            return Name;
        }

        public RallazoObserver Duplicate()
        {
            // Strings are immutable, so copying the Name reference gives a fully independent copy.
            RallazoObserver copy = new RallazoObserver();
            copy.Name = Name;
            return copy;
        }

        public bool IsEqual(RallazoObserver obj)
        {
            if (obj == null)
                return false;

            // Ordinal, case-sensitive comparison, so "Ann" and "ann" are not equal.
            if (Name != obj.Name)
                return false;

            return true;
        }

        // readable line of text
        public string GetLine()
        {
            return Name;
        }

        public void ReadFromLine(string line)
        {
            // Stores the line unchanged, as the inverse of GetLine.
            Name = line;
        }

        
        /// <summary>
        /// Exceptions are logged and returned as false, so RallazoContext.WriteXml can carry on with
        /// the other parts.
        /// </summary>
        public bool WriteXml(XmlNode node)
        {
            try
            {
                XmlNode xmlNode = RallazoXmlTools.FindNode(node, s_strNodeName, true);
                if (xmlNode == null)
                    return false;

                RallazoXmlTools.SetAttribute(xmlNode, "Name", Name, true);


            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(
                    string.Format(RallazoStrings.RallazoObserver_WriteXml_error,
                    ex.Message), LogLevel.Basic, false);
                return false;
            }

            return true;
        }

        public bool ReadXml(XmlNode node)
        {
            bool bSuccess = true;
            try
            {
                XmlNode xmlNode = RallazoXmlTools.FindNode(node, s_strNodeName, false);
                // A missing Observer node returns false without logging and leaves Name as it was.
                if (xmlNode == null)
                    return false;

                // Attributes other than Name are ignored, and if Name is absent the current value
                // is kept.
                foreach (XmlAttribute att in xmlNode.Attributes)
                {
                    if (att.Name == "Name")
                        Name = att.Value;
                }


            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(
                    String.Format(RallazoStrings.RallazoObserver_ReadXml_error,
                    ex.Message), LogLevel.Basic, false);
                return false;
            }

            return bSuccess;
        }

    }//class
}
