/*
 * Keeps named LinesSet objects in a dictionary keyed by name and saves or loads the whole
 * collection as text or XML. Text I/O chains the per-set methods: WriteTxt writes each set
 * followed by its blank-line separator, and ReadTxt keeps calling LinesSet.ReadTxt on the same
 * stream until a set yields no lines. ReadXml clears the collection first and reads a LinesSets
 * element when one is present. Otherwise it falls back to ReadXmlOld, which understands
 * CalibrationParams or Lines roots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

using MilaVio.Common.Tools;
using MilaVio.Common.Log;

namespace MilaVio.Spectrum
{
    /// <summary>
    /// Set of LinesSet, indexed by name
    /// </summary>
    public class LinesSets : Dictionary<string, LinesSet>
    {
        /// <summary>
        /// When overwrite is false an existing file is left as it is and false is returned.
        /// </summary>
        public bool RecordTxt(string filename, bool overwrite)
        {
            try
            {
                FileInfo fi = new FileInfo(filename);
                if (fi.Exists & overwrite)
                {
                    fi.Delete();
                }
                // With overwrite false, FileMode.CreateNew throws when the file exists; the
                // exception is caught below, logged and turned into false.
                using (StreamWriter writer = new StreamWriter(fi.Open(overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write)))
                {
                    return WriteTxt(writer);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("LinesSets Record file \"" + filename + "\" failure: " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// A missing file gives false without logging anything; otherwise the result comes from
        /// ReadTxt, which always returns true once the file is open.
        /// </summary>
        public bool LoadTxt(string filename)
        {
            try
            {
                FileInfo fi = new FileInfo(filename);
                if (!fi.Exists)
                {
                    return false;
                }
                using (StreamReader reader = fi.OpenText())
                {
                    return ReadTxt(reader);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("LinesSets load file \"" + filename + "\" failure: " + e.Message);
                return false;
            }
        }
        public bool WriteTxt(StreamWriter stream)
        {
            // Sets are written in dictionary enumeration order. The key itself is not written,
            // only each set's Name, which becomes the key again on reading.
            foreach (string name in this.Keys)
            {
                if (!this[name].WriteTxt(stream))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Existing entries are kept, and a set whose name is already present replaces the stored
        /// one. A fresh LinesSet is created after each success because the previous one is now held
        /// by the dictionary. The method returns true even when no set is found.
        /// </summary>
        public bool ReadTxt(StreamReader stream)
        {
            LinesSet lines_set = new LinesSet();
            while (lines_set.ReadTxt(stream))
            {
                if (this.ContainsKey(lines_set.Name))
                {
                    this.Remove(lines_set.Name);
                }
                this.Add(lines_set.Name, lines_set);
                lines_set = new LinesSet();
            }
            return true;
        }
        public virtual bool WriteXml(XmlNode nodeRoot)
        {
            bool ret = true;
            // Each set is written as a child of this element; a failing set marks the result false
            // without stopping the rest.
            XmlNode linesSetsRoot = RallazoXmlTools.AddElemWithAttribute(nodeRoot, "LinesSets", "Version", "4.0");
            foreach (string name in Keys)
            {
                if (!this[name].WriteXml(linesSetsRoot))
                {
                    ret = false;
                }
            }
            return ret;
        }
        public virtual bool ReadXml(XmlNode node_root)
        {
            try
            {
                // Clearing first means that a failed or partial read leaves only what was read
                // here, not the earlier content.
                Clear();
                bool b_ret = true;

                XmlNode linesSetsRoot = RallazoXmlTools.FindNode(node_root, "LinesSets", false);
                if (linesSetsRoot == null)
                {
                    return ReadXmlOld(node_root);
                }

                double version;
                RallazoXmlTools.ReadAttribute(linesSetsRoot, "Version", out version);

                foreach (XmlNode node_lines in linesSetsRoot.ChildNodes)
                {
                    string name;
                    // The key comes from the child's own Name attribute, which is read separately
                    // from the name LinesSet.ReadXml stores in the set.
                    if (!RallazoXmlTools.ReadAttribute(node_lines, "Name", out name))
                    {
                        b_ret = false;
                    }
                    LinesSet ls = new LinesSet();
                    if (!ls.ReadXml(node_lines))
                    {
                        b_ret = false;
                    }
                    else
                    {
                        // A repeated name is logged and makes the result false, but the later set
                        // still replaces the earlier one.
                        if (!ContainsKey(name))
                        {
                            Add(name, ls);
                        }
                        else
                        {
                            RallazoLogger.LogError("LinesSets archive [" + node_root.BaseURI + "] reading error : the archive contains many identical line set identifier [" + name + "]");
                            b_ret = false;
                            this[name] = ls;
                        }
                    }
                }
                if (b_ret)
                {
                    RallazoLogger.LogInfo(
                        Resources.Localization.RallazoStrings.LineCalib_LoadOk,
                        LogLevel.Expert);
                }
                return b_ret;
            }
            catch (Exception e)
            {
                // Exceptions are logged with the localized LineCalib_SaveError text and give
                // false; entries added before the exception remain.
                RallazoLogger.LogError(
                    String.Format(Resources.Localization.RallazoStrings.LineCalib_SaveError, e.Message),
                    LogLevel.Basic);
                return false;
            }
        }
        public bool ReadXmlOld(XmlNode nodeRoot)
        {
            try
            {
                bool ret = true;
                // Older archives are searched for a CalibrationParams element first and then for a
                // Lines element; if neither is found, the load fails.
                XmlNode linesSetsRoot = RallazoXmlTools.FindNode(nodeRoot, "CalibrationParams", false);
                if (linesSetsRoot == null)
                {
                    linesSetsRoot = RallazoXmlTools.FindNode(nodeRoot, "Lines", false);
                }
                if (linesSetsRoot == null)
                {
                    RallazoLogger.LogError(
                        Resources.Localization.RallazoStrings.LineCalib_LoadError);
                    return false;
                }

                double version;
                RallazoXmlTools.ReadAttribute(linesSetsRoot, "Version", out version);

                foreach (XmlNode node_lines in linesSetsRoot.ChildNodes)
                {
                    LinesSet ls = new LinesSet();
                    if (!ls.ReadXml(node_lines))
                    {
                        ret = false;
                    }
                    else
                    {

                        // The key drops a four-character "_ang" suffix, so a set named "Neon_ang"
                        // is stored under "Neon", while the set's own Name keeps the suffix.
                        string name = ls.Name;
                        //get_root_name :
                        if (name.Contains("_ang"))
                        {
                            name = name.Substring(0, name.Length - 4); // remove the "_ang" at end of the name
                        }

                        // Unlike ReadXml, a duplicate key here silently replaces the earlier set
                        // and does not change the result.
                        if (!ContainsKey(name))
                        {
                            Add(name, ls);
                        }
                        else
                        {
                            this[name] = ls;
                        }
                    }
                }
                if (ret)
                {
                    RallazoLogger.LogInfo(
                        Resources.Localization.RallazoStrings.LineCalib_LoadOk,
                        LogLevel.Expert);
                }

                return ret;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(
                    String.Format(Resources.Localization.RallazoStrings.LineCalib_SaveError, e.Message),
                    LogLevel.Basic);
                return false;
            }
        }
    }
}
