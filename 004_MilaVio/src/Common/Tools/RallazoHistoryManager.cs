/*
 * Keeps a bounded list of recent strings, oldest first, and stores it as XML in the user context
 * folder. Set updates the list and rewrites the whole file at once, while Load fills History from
 * that file. Load appends what it reads to whatever History already holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Resources.Localization;

namespace MilaVio.Common.Tools
{
    public class RallazoHistoryManager
    {
        public string TagName;

        public string GetFilename()
        {
            // The path is joined with a backslash.
            return Folder + @"\" + Filename;
        }

        /// <summary>
        /// The folder comes from the configuration when the object is created.
        /// </summary>
        public string Folder = RallazoConfig.INSTANCE.UserContextFolder.FullName;
        public string Filename = "";

        public List<string> History = new List<string>();

        public int HistoryLength;

        //
        // Constructeur
        //

        public RallazoHistoryManager(string filename, int history_length = 5, string tag_name = "Item")
        {
            Filename = filename;
            HistoryLength = history_length;
            TagName = tag_name;
        }

        //
        // Methodes
        //

        public bool Set(string val) 
        {
            // Ends up true only when val was not in the list yet, so Set returns false for a value
            // that is already present.
            bool duplicate = true;
            // Remove existing occurence (and set duplicate boolean)
            if (History.Contains(val))
            {
                duplicate = false;
                History.Remove(val);
            }
            // shift of shifting the values by 1
            if (History.Count >= HistoryLength)
            {
                History.RemoveAt(0);
            }
            History.Add(val);

            // Save history
            Save();

            return duplicate;
        }

        public bool Load()
        {
            // An empty file name turns saving off, so both Load and Save return false.
            if (Filename.Length == 0)
                return false;

            String match_filename = GetFilename();

            if (!File.Exists(match_filename))
                return false;

            try
            {
                FileInfo info = new FileInfo(match_filename);

                XmlDocument doc = new XmlDocument();
                doc.Load(info.FullName);
                return ReadXml(doc);
            }
            catch (Exception ex)
            {
                // A file that cannot be read is logged as a warning, and Load returns false.
                RallazoLogger.LogWarning(string.Format(RallazoStrings.Camera_Load_error, ex.Message), LogLevel.Basic);
            }

            return false;
        }

        public bool Save()
        {
            if (Filename.Length == 0)
                return false;

            try
            {
                String match_filename = GetFilename();

                if (File.Exists(match_filename))
                    File.Delete(match_filename);

                XmlDocument doc = RallazoXmlTools.CreateXmlDoc();
                bool bResult = WriteXml(doc);

                // The document is saved even when WriteXml returned false, and that result is
                // passed on.
                doc.Save(match_filename);
                return bResult;

            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool WriteXml(XmlNode node)
        {
            try
            {
                XmlNode nodeHistory = RallazoXmlTools.AddElemWithAttribute(node, "History", "Version", 1.0);

                if (nodeHistory == null)
                    return false;

                foreach (var item in History)
                {
                    // Each entry becomes an element named after TagName, with the string in its
                    // Value attribute. EncodeName makes any tag name a valid XML name.
                    RallazoXmlTools.AddElemWithAttribute(nodeHistory, XmlConvert.EncodeName(TagName), "Value", item);
                }

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool ReadXml(XmlNode node)
        {
            bool bResult = true;

            try
            {
                // Find our node
                XmlNode nodeHistory = RallazoXmlTools.FindNode(node, "History", false);
                // A missing History node does not stop the method here. The ChildNodes access
                // below then throws, and the catch turns that into false.
                if (nodeHistory == null)
                    bResult = false;

                double dVersion = 0;
                RallazoXmlTools.ReadAttribute(nodeHistory, "Version", out dVersion);

                foreach (var item in nodeHistory.ChildNodes)
                {
                    string val;
                    // The element names of the children are not checked. A child with no Value
                    // attribute is skipped.
                    if (RallazoXmlTools.ReadAttribute((XmlNode)item, "Value", out val))
                        History.Add(val);
                }

                return bResult;
            }
            catch (Exception)
            {

            }

            return false;
        }
    }
}
