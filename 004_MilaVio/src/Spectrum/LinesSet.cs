/*
 * Holds a named list of line positions and moves it between memory, a plain text format, XML and
 * image processing. The text format is a "Name:" line followed by one value per line and then a
 * blank line. ReadTxt stops at the first line that does not parse, which lets LinesSets read
 * several sets in a row from one stream. ReadXml accepts both a LinesSet child element and an
 * older layout where the given node itself carries the name and the lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Img;

namespace MilaVio.Spectrum
{
    /// <summary>
    /// Named list of spectral lines
    /// </summary>
    public class LinesSet
    {
        public string Name { get; set; }
        public double[] Lines { get; set; }

        public LinesSet() : this("", new double[0]) { }
        public LinesSet(string name) : this(name, new double[0]) { }
        public LinesSet(string name, double[] lines)
        {
            Name = name;
            Lines = lines;
        }
        /// <summary>
        /// Clones the array so that edits to the copy's Lines leave this set unchanged; Name is an
        /// immutable string.
        /// </summary>
        public LinesSet Duplicate()
        {
            return new LinesSet(Name, (double[])Lines.Clone());
        }
        /// <summary>
        /// Both bounds are inclusive and the original order is kept; for Lines {4000, 5000, 6000},
        /// a min of 4500 and a max of 6000 give {5000, 6000}.
        /// </summary>
        public double[] GetSubLines(double min, double max)
        {
            List<double> sub_lines = new List<double>(Lines.Length);
            foreach (double line in Lines)
            {
                if (line >= min && line <= max)
                {
                    sub_lines.Add(line);
                }
            }
            return sub_lines.ToArray();
        }
        /// <summary>
        /// Produces text such as Name:"Ne" | Count:2 | Lines: 5852.49 6402.25, with each value
        /// written to at most six decimals.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(Lines.Length);
            sb.Append("Name:\"" + Name + "\" | ");
            sb.Append("Count:" + Lines.Length.ToString() + " | ");
            sb.Append("Lines:");
            for (int i = 0; i < Lines.Length; i++)
            {
                sb.Append(String.Format(" {1}", i + 1, Lines[i].ToString("0.######")));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Works on a RallazoImageProcess built from p_img, removes each line from it using the
        /// same width, and returns that new object.
        /// </summary>
        public RallazoImageProcess RemoveLines(RallazoImageProcess p_img, double lineWidth_ang)
        {
            RallazoImageProcess img = new RallazoImageProcess(p_img);
            foreach (double line in Lines)
            {
                img.RemoveLine(line, lineWidth_ang);
            }
            return img;
        }
        /// <summary>
        /// With overwrite set, an existing file is deleted first; without it, an existing file
        /// makes the method return false and leaves the file untouched. Any exception is logged and
        /// reported as false.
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
                else if (fi.Exists)
                {
                    return false;
                }
                using (StreamWriter writer = new StreamWriter(fi.OpenWrite()))
                {
                    return WriteTxt(writer);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("LinesSet Record file \"" + filename + "\" failure: " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns false for a missing file or when ReadTxt finds no lines; I/O errors are logged
        /// and also give false.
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
                RallazoLogger.LogError("LinesSet load file \"" + filename + "\" failure: " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// The trailing empty line ends the set, because ReadTxt stops on the first line that does
        /// not parse as a number.
        /// </summary>
        public bool WriteTxt(StreamWriter stream)
        {
            stream.WriteLine("Name:" + Name);
            foreach (double line in Lines)
            {
                stream.WriteLine(line);
            }
            stream.WriteLine();
            return true;
        }
        public bool ReadTxt(StreamReader stream)
        {
            string text;
            bool name_found = false;
            List<double> lines = new List<double>();
            while (!stream.EndOfStream)
            {
                // Lines before the first "Name:" line are skipped; the name is the rest of that
                // line, trimmed.
                if (!name_found)
                {
                    text = stream.ReadLine();
                    if (text.StartsWith("Name:"))
                    {
                        Name = text.Substring(5).Trim();
                        name_found = true;
                    }
                }
                else
                {
                    double value;
                    // The first line that is not a number, such as the blank separator, ends this
                    // set and is consumed, which leaves the stream positioned at the next set.
                    if (!RallazoConvert.TryParse(stream.ReadLine().Trim(), out value))
                    {
                        break;
                    }
                    // Repeated values are kept once, in the order they were first seen.
                    if (!lines.Contains(value))
                    {
                        lines.Add(value);
                    }
                }
            }
            // When no values are read, Lines keeps its previous content and false is returned,
            // although Name may already have been replaced.
            if (lines.Count > 0)
            {
                Lines = lines.ToArray();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Adds a LinesSet element with Version and Name attributes and stores the values, in array
        /// order, as attributes l1, l2, ... of its Lines child.
        /// </summary>
        public virtual bool WriteXml(XmlNode node)
        {
            XmlNode linesSetRoot = RallazoXmlTools.AddElemWithAttribute(node, "LinesSet", "Version", 1.0d);
            RallazoXmlTools.SetAttribute(linesSetRoot, "Name", Name, true);
            XmlNode linesNode = RallazoXmlTools.FindNode(linesSetRoot, "Lines", true);
            int index = 1;
            foreach (double line in Lines)
            {
                RallazoXmlTools.SetAttribute(linesNode, String.Format("l{0}", index++), line, true);
            }
            return true;
        }
        public virtual bool ReadXml(XmlNode node)
        {
            bool ret = true;
            double version;
            XmlNode linesSetRoot = RallazoXmlTools.FindNode(node, "LinesSet", false);
            if (linesSetRoot == null)
            {
                // older archives: the node itself holds the name and the lines
                string old_name;
                if (!RallazoXmlTools.ReadAttribute(node, "Name", out old_name))
                {
                    return false;
                }
                if (RallazoXmlTools.FindNode(node, "Lines", false) == null)
                {
                    return false;
                }
                linesSetRoot = node;
            }
            RallazoXmlTools.ReadAttribute(linesSetRoot, "Version", out version);

            string name;
            if (RallazoXmlTools.ReadAttribute(linesSetRoot, "Name", out name))
            {
                Name = name;
            }
            else
            {
                ret = false;
            }

            // The attribute names are not checked; values are taken in document order, and each
            // one that does not parse is skipped and makes the result false.
            XmlNode linesNode = RallazoXmlTools.FindNode(linesSetRoot, "Lines", false);
            List<double> lines = new List<double>(linesNode.Attributes.Count);
            foreach (XmlAttribute attr in linesNode.Attributes)
            {
                double value;
                if (RallazoConvert.TryParse(attr.Value, out value))
                {
                    lines.Add(value);
                }
                else
                {
                    ret = false;
                }
            }
            Lines = lines.ToArray();
            return ret;
        }
    }
}
