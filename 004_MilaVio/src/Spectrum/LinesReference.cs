/*
 * Extends ProcessStepParams_CalibX_Alpy_Auto with a list of process identifiers, so a reference
 * lines set can be archived together with the processes that use it by default. XmlWrite and
 * XmlRead first delegate to the base class, then handle a Processes node that holds one entry per
 * identifier.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using MilaVio.Common.Tools;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Spectrum
{
    /// <summary>
    /// Reference lines for a process,
    /// no preference between lines, no parameter, name and lines.
    /// And for each context the list of ProcessId using it by default
    /// </summary>
    public class LinesReference : ProcessStepParams_CalibX_Alpy_Auto
    {
        /// <summary>
        /// XmlRead appends to this list without clearing it, so reading twice into one instance
        /// keeps the earlier entries.
        /// </summary>
        public List<RallazoProcessId> PROCESSES = new List<RallazoProcessId>();
        public LinesReference() : base() { }
        public LinesReference(double[] lines) : this("", lines) { }
        /// <summary>
        /// The name and lines go into the ReferencesLines set inherited from the base class.
        /// </summary>
        public LinesReference(string name, double[] lines) : this()
        {
            ReferencesLines.Lines = lines;
            ReferencesLines.Name = name;
        }
        public override string ToString()
        {
            return base.ToString();
        }
        public override bool XmlWrite(XmlNode node)
        {
            bool ret = true;

            RallazoXmlTools.SetAttribute(node, "Version", 1.0d, true);
            // A base failure stops the write before the Processes node is written. A single
            // failing identifier only marks the result false, and the other identifiers are still
            // written.
            if (!base.XmlWrite(node))
            {
                return false;
            }
            XmlNode root_processes = RallazoXmlTools.FindNode(node, "Processes", true);

            foreach (RallazoProcessId id in PROCESSES)
            {
                if (!id.WriteXml(root_processes))
                {
                    ret = false;
                }
            }
            return ret;
        }
        public override bool XmlRead(XmlNode node)
        {
            bool ret = true;
            double version;
            RallazoXmlTools.ReadAttribute(node, "Version", out version);

            // Unlike XmlWrite, a base failure does not stop reading; the processes are still read
            // and only the result turns false.
            if (!base.XmlRead(node))
            {
                ret = false;
            }

            XmlNode root_processes = RallazoXmlTools.FindNode(node, "Processes", true);
            foreach (XmlNode n in root_processes.ChildNodes)
            {
                RallazoProcessId process = new RallazoProcessId();
                // Identifiers that fail to read are left out of PROCESSES.
                if (!process.ReadXml(n))
                {
                    ret = false;
                }
                else
                {
                    PROCESSES.Add(process);
                }
            }
            return ret;
        }
    }
}
