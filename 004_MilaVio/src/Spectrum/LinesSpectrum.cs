/*
 * Describes a named list of spectral line positions. It copies the list, formats it as text,
 * removes each line from an image copy, and reads or writes the list as XML attributes. ReadXml
 * and WriteXml use the same layout: Version and Name attributes on the node, plus one numeric
 * attribute per line on a Lines child.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Spectrum
{
    public class LinesSpectrum
    {
        /// <summary>
        /// Names of known reference sets; LinesCalibration falls back to ALPY_ang when no automatic
        /// choice is set.
        /// </summary>
        public static readonly string ALPY_ang = "ALPY_ang";
        public static readonly string ALPY_H_ang = "ALPYH_ang";
        public static readonly string ISIS_ang = "ISIS_ang";
        public static readonly string LISA_ang = "LISA_ang";
        public static readonly string Unknow = "Unknow";

        public string NAME = "";
        public double[] LINES = new double[] { };

        public LinesSpectrum Duplicate()
        {
            // Clones the array so the copy's line values can be changed without touching this
            // instance.
            LinesSpectrum lines = new LinesSpectrum {NAME = this.NAME, LINES = this.LINES.Clone() as double[]};
            return lines;
        }

        public override string ToString()
        {
            StringBuilder strb = new StringBuilder(LINES.Length);
            strb.Append("Name:\"" + NAME + "\" | ");
            strb.Append("Count:" + LINES.Length.ToString() + " | ");
            strb.Append("Lines:");
            for (int lidx = 0; lidx < LINES.Length; lidx++)
            {
                // Each position is appended after a space with up to six decimals, e.g. NAME "x"
                // with {6940, 7275.5} gives Name:"x" | Count:2 | Lines: 6940 7275.5
                strb.Append(string.Format(" {1}", lidx + 1, LINES[lidx].ToString("0.######")));
            }
            return strb.ToString();
        }

        public virtual RallazoImageProcess RemoveLines(RallazoImageProcess p_img, double lineWidth_ang)
        {
            // Removes lines from a new RallazoImageProcess built from p_img, using the same width
            // for every listed line.
            RallazoImageProcess img = new RallazoImageProcess(p_img);

            foreach (double line in LINES)
            {
                img.RemoveLine(line, lineWidth_ang);
            }

            return img;
        }

        public virtual bool WriteXml(XmlNode node)
        {
            RallazoXmlTools.SetAttribute(node, "Version", 1d, true);
            RallazoXmlTools.SetAttribute(node, "Name", NAME, true);
            XmlNode lstLinesNode = RallazoXmlTools.FindNode(node, @"Lines", true);

            int idx = 1;
            foreach (double l in LINES)
            {
                // Attributes are named l1, l2 and so on, in array order.
                RallazoXmlTools.SetAttribute(lstLinesNode, string.Format("l{0}", idx++), l, true);
            }
            return true;
        }

        public static bool CreateFromNode(XmlNode node, out LinesSpectrum lines, out string lineType)
        {
            lines = new LinesSpectrum();
            // lineType is always left as Unknow; the result reports only whether ReadXml
            // succeeded.
            lineType = Unknow;

            if (lines.ReadXml(node) == true)
                return true;

            return false;
        }

        public virtual bool ReadXml(XmlNode node)
        {
            bool ok = true;

            double version = 1; // Optionnal
            RallazoXmlTools.ReadAttribute(node, "Version", out version);
            RallazoXmlTools.ReadAttribute(node, "Name", out NAME);
            XmlNode lstLinesNode = RallazoXmlTools.FindNode(node, @"Lines", true);

            List<double> l_sCcdPixPerRadius = new List<double>(lstLinesNode.Attributes.Count);
            // Attribute names are ignored and values are taken in document order. A value that
            // fails to parse is dropped and makes the result false while the others are kept, so
            // LINES can end up shorter than the attribute count.
            foreach (XmlNode aNode in lstLinesNode.Attributes)
            {
                double l = 0.0;
                if (RallazoConvert.TryParse(aNode.Value, out l))
                {
                    l_sCcdPixPerRadius.Add(l);
                }
                else
                {
                    ok = false;
                }
            }
            LINES = l_sCcdPixPerRadius.ToArray();

            return ok;
        }
    }
}
