/*
 * Wraps a dictionary from process step to its parameter object for one order, adding upsert,
 * silent removal, status lookup, per-entry duplication and XML persistence. Add throws on an
 * existing key while Set replaces it, and ProcessStepParamsMgr and ProcessParams_Echelle use that
 * difference when merging or creating entries. On write, each parameter object writes itself into
 * one shared node; on read, every child node is parsed back through ProcessStepParamsLoader.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessStepParamsDictionary
    {
        // HELPER
        private Dictionary<ERallazoProcessStep, ProcessStepParams> m_dic = new Dictionary<ERallazoProcessStep, ProcessStepParams>();

        // Accessors

        public bool ContainsKey(ERallazoProcessStep step)
        {
            return m_dic.ContainsKey(step);
        }
        public ProcessStepParams this[ERallazoProcessStep step]
        {
            // The getter throws KeyNotFoundException for a missing step, so callers check
            // ContainsKey first or use GetStatus, which does so.
            get { return m_dic[step]; }
            set { m_dic[step] = value; }
        }
        public void Add(ERallazoProcessStep step, ProcessStepParams param)
        {
            if (step == ERallazoProcessStep.preprocess)
                RallazoLogger.LogInfo("toto");
            // Dictionary.Add throws ArgumentException when the step is already present; Set is the
            // overwriting path.
            m_dic.Add(step, param);
        }
        /// <summary>
        /// Keys and Values are live views of the inner dictionary, so adding or removing entries
        /// while enumerating them throws InvalidOperationException.
        /// </summary>
        public Dictionary<ERallazoProcessStep, ProcessStepParams>.KeyCollection Keys
        {
            get { return m_dic.Keys; }
        }
        public Dictionary<ERallazoProcessStep, ProcessStepParams>.ValueCollection Values
        {
            get { return m_dic.Values; }
        }

        public void Set(ERallazoProcessStep step, ProcessStepParams param)
        {
            if (ContainsKey(step))
            {
                this[step] = param;
                return;
            }
            Add(step, param);
        }

        public void Remove(ERallazoProcessStep step)
        {
            if (ContainsKey(step))
                m_dic.Remove(step);
        }

        /// <summary>
        /// A missing step reports Unknown instead of throwing.
        /// </summary>
        public ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            if (ContainsKey(step))
                return this[step].GetStatus();
            return ERallazoStatus.Unknown;
        }

        /// <summary>
        /// Each entry in the copy is the result of that parameter's own Duplicate rather than the
        /// original reference.
        /// </summary>
        public ProcessStepParamsDictionary Duplicate()
        {
            ProcessStepParamsDictionary dup = new ProcessStepParamsDictionary();
            foreach (ERallazoProcessStep step in Keys)
            {
                dup.Set(step, this[step].Duplicate());
            }
            return dup;
        }

        // Persistence
        public bool XmlWrite(XmlNode p_node)
        {
            bool res = true;
            try
            {
                RallazoXmlTools.SetAttribute(p_node, "Version", "1.0", true);
                // A failed write for one step sets the result to false but the loop goes on, so
                // the other steps are still written.
                foreach (ERallazoProcessStep step in Keys)
                {
                    if (this[step].XmlWrite(p_node) == false)
                        res = false;
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessStepParamsDictionary", e.Message), LogLevel.Basic, false);
                return false;
            }
            return res;
        }
        public bool   XmlRead(XmlNode p_node)
        {
            double version;
            bool res = true;
            try
            {
                RallazoXmlTools.ReadAttribute(p_node, "Version", out version);
                // Every child node is treated as one step. A child the loader cannot parse marks
                // the result false and is skipped, and if two children yield the same step, the
                // later one wins through Set.
                if (version >= 0)
                {
                    foreach (XmlNode nodeStep in p_node.ChildNodes)
                    {
                        ERallazoProcessStep step;
                        ProcessStepParams param;
                        if (ProcessStepParamsLoader.ReadXml(nodeStep, out step, out param) == false)
                            res = false;
                        else
                            Set(step, param);
                    }
                }
            }
            catch (Exception e)
            {
                // The message goes to the basic log level and the stack trace to the expert level.
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.Message), LogLevel.Basic, false);
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.StackTrace), LogLevel.Expert, false);
                return false;
            }
            return res;
        }
    }
}
