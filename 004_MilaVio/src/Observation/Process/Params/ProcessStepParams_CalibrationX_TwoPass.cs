/*
 * Holds the parameters of the two-pass automatic wavelength calibration: a set of reference lines
 * and the detection settings of the algorithm. XmlWrite stores them under an
 * "XCalibrationDoublePass" node with "AutoDetection" and "ReferenceLines" children, and XmlRead
 * reads that layout back. If that node is absent, XmlRead falls back to the older
 * calibration-parameters node. When that older node has no reference-line list, the lines are
 * taken from process definitions in the running context or from the single-order default.
 * Duplicate deep-copies both members, so copies can be changed on their own.
 */
using System;
using System.Text;
using System.Xml;

using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Parameters of the two-pass automatic wavelength calibration
    /// </summary>
    public class ProcessStepParams_CalibrationX_TwoPass : ProcessStepParams
    {
        /// <summary>
        /// XML name of the node storing these parameters
        /// </summary>
        public static readonly string ArchiveNodeName_CalibX_Alpy = "XCalibrationDoublePass";

        /// <summary>
        /// Method to test if given Xml node is storing params for this task
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsNodeName(string s) { return ArchiveNodeName_CalibX_Alpy == s; }


        /// <summary>
        /// Catalogue of reference line usedto optimize the calibration
        /// </summary>
        public LinesSet ReferenceLines { get; set; }

        public TwoPassAutoCalibrationParameters AutoDetection { get; set; }



        /// <summary>
        /// Both members are created here so that the other methods can use them without null
        /// checks; ReferenceLines starts as an empty set.
        /// </summary>
        public ProcessStepParams_CalibrationX_TwoPass()
        {
            this.ReferenceLines = new LinesSet();
            this.AutoDetection = new TwoPassAutoCalibrationParameters();
        }

        /// <summary>
        /// The reference lines come from the UVEX catalogue entry only when that key exists;
        /// otherwise they stay the empty set from the constructor.
        /// </summary>
        public static ProcessStepParams_CalibrationX_TwoPass Default()
        {
            var defaults = new ProcessStepParams_CalibrationX_TwoPass();
                
            if (AutoCalibrationParams.INSTANCE.ContainsKey(AutoCalibrationParams.UVEX))
            {
                // The catalogue entry is duplicated, so this default does not share that set with
                // the catalogue.
                defaults.ReferenceLines = AutoCalibrationParams.INSTANCE[AutoCalibrationParams.UVEX].Duplicate();
            }
            // The first-pass central wavelength is set in every case, whether or not the catalogue
            // entry was found.
            defaults.AutoDetection.FirstPassCentralWavelenght_ang = 5500;

            return defaults;
        }

        /// <summary>
        /// Equality needs the base fields, the detection settings and the line set all to match,
        /// each compared through its own Equals.
        /// </summary>
        public override bool IsEqual(object obj)
        {
            var o = obj as ProcessStepParams_CalibrationX_TwoPass;
            if (o == null) return false;
            if (!base.IsEqual(obj)) return false;

            if (!AutoDetection.Equals(o.AutoDetection)) return false;
            if (!this.ReferenceLines.Equals(o.ReferenceLines)) return false;

            return true;
        }

        public override ProcessStepParams CreateInstance()
        { return new ProcessStepParams_CalibrationX_TwoPass(); }

        /// <summary>
        /// Duplicate current value for independant copy
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams Duplicate()
        {
            // Both members are duplicated so the copy shares neither the line set nor the
            // detection settings with this instance.
            var copy = base.Duplicate() as ProcessStepParams_CalibrationX_TwoPass;
            copy.ReferenceLines = this.ReferenceLines.Duplicate();
            copy.AutoDetection = this.AutoDetection.Duplicate();
            return copy;
        }


        /// <summary>
        /// Used to print result messages
        /// Gives detailed parameters of the task
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder(7);
            sb.Append(" AutoDetection: " + this.AutoDetection.ToString());
            sb.Append(" Ref. lines: " + this.ReferenceLines.ToString()); return sb.ToString();
        }


        /// <summary>
        /// These parameters are reported as complete without any check on their values.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            return ERallazoStatus.Complete;
        }

        public override bool XmlWrite(XmlNode p_node)
        {
            try
            {
                // The node is found or created, so a second write goes to the same node instead of
                // adding another one.
                XmlNode param_node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Alpy, true);
                if (param_node == null) return false;
                RallazoXmlTools.SetAttribute(param_node, "Version", "1.0", true);

                // Algo parameters
                var auto_detection_node = RallazoXmlTools.FindNode(param_node, "AutoDetection", true);
                // The detection settings and the reference lines each write into their own child
                // node, which is the layout the current-format branch of XmlRead expects.
                this.AutoDetection.Write(auto_detection_node);
                var ref_line_node = RallazoXmlTools.FindNode(param_node, "ReferenceLines", true);
                this.ReferenceLines.WriteXml(ref_line_node);
            }
            catch (Exception err)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "Alpy calibX auto parameters", err.Message),LogLevel.Basic);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The current "XCalibrationDoublePass" layout is tried first; when it is absent, the older
        /// calibration-parameters layout is read instead.
        /// </summary>
        public override bool XmlRead(XmlNode p_node)
        {
            var context = RallazoRunningContext.Instance;

            bool result = true;
            try
            {
                // 1ST WE TRY THE CURRENT FORMAT
                XmlNode param_node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Alpy,false);
                if (param_node == null)
                {// RETROCOMPATIBILITY: IF READ ORIGINAL FORMAT
                    // The legacy node is found by StepParams_CalibrationParameters, and the method
                    // returns false if that node is absent or its detection settings fail to read.
                    XmlNode node0 = StepParams_CalibrationParameters.FindNode(p_node);
                    if (node0 == null) return false;

                    if (!this.AutoDetection.Read(node0)) return false;

                    // 2ND LOOK FOR THE LIST OF REFERENCE LINES
                    bool done = false;
                    var node1 = RallazoXmlTools.FindNode(node0, "ReferenceLines", false);
                    // The reference lines are taken from the legacy node only if a
                    // "ReferenceLines" child exists and reads successfully; otherwise the fallback
                    // below fills them in.
                    if (node1 != null && this.ReferenceLines.ReadXml(node1)) { done = true; }


                    if (!done)
                    {
                        // Fallback source one is the Alpy600 process definition; its calibX
                        // default under key -1 supplies the lines, and a null process or a missing
                        // entry gives the single-order automatic default.
                        if (RallazoRunningContext.Instance.ProcessInventory.ContainsKey(RallazoProcessId.Alpy600))
                        {
                            ProcessReference proc = RallazoRunningContext.Instance.ProcessInventory[RallazoProcessId.Alpy600];
                            if (proc == null)
                            { this.ReferenceLines = ProcessStepParams_CalibrationX_SingleOrder_Auto.Default().ReferenceLines.Duplicate(); }
                            else
                            {
                                var pssparam = proc.Definition.ProcessStepDefaultParams;
                                if(pssparam.ContainsKey(-1) && pssparam[-1].ContainsKey(ERallazoProcessStep.calibX))
                                {
                                    var sppcx = pssparam[-1][ERallazoProcessStep.calibX] as ProcessStepParams_CalibrationX_SingleOrder;
                                    if(sppcx!=null)
                                    {
                                        var cx = sppcx.MethodParams as ProcessStepParams_CalibrationX_TwoPass;
                                        // When a catalogue entry has the same name as the
                                        // definition's line set, that entry is copied instead of
                                        // the definition's own set.
                                        if(AutoCalibrationParams.INSTANCE.ContainsKey(cx.ReferenceLines.Name))
                                        {
                                            this.ReferenceLines = AutoCalibrationParams.INSTANCE[cx.ReferenceLines.Name].Duplicate();
                                        }
                                        else
                                        {
                                            this.ReferenceLines = cx.ReferenceLines.Duplicate();
                                        }
                                    }
                                    else { this.ReferenceLines = ProcessStepParams_CalibrationX_SingleOrder_Auto.Default().ReferenceLines.Duplicate(); }

                                }
                                else { this.ReferenceLines = ProcessStepParams_CalibrationX_SingleOrder_Auto.Default().ReferenceLines.Duplicate(); }

                            }
                        }

                        // This runs after the Alpy600 block, so the lines set there are replaced
                        // by those of the current session's process when its calibX default
                        // exists, or else by the single-order default.
                        if (context.ProcessInventory[context.Session.ProcessId].Definition.ProcessStepDefaultParams[-1].ContainsKey(ERallazoProcessStep.calibX))
                        {
                            var cx = ((context.ProcessInventory[context.Session.ProcessId].Definition.ProcessStepDefaultParams[-1][ERallazoProcessStep.calibX]) as ProcessStepParams_CalibrationX_SingleOrder).MethodParams as ProcessStepParams_CalibrationX_TwoPass;
                            this.ReferenceLines = cx.ReferenceLines.Duplicate();
                        }
                        else
                        { this.ReferenceLines = ProcessStepParams_CalibrationX_SingleOrder_Auto.Default().ReferenceLines.Duplicate(); }
                    }

                    // The legacy branch returns true whenever the detection settings were read,
                    // whatever source the reference lines came from.
                    return true;
                }

                // 1bis EXPLOIT AUTODETECTION PARAMS

                double version = 0;
                RallazoXmlTools.ReadAttribute(param_node, "Version", out version);
                // 1bis Algo parameters
                XmlNode sn =RallazoXmlTools.FindNode(param_node,"AutoDetection",false);
                // In the current format, the result of reading the detection settings does not
                // affect the return value; only a failed reference-line read sets it to false.
                this.AutoDetection.Read(sn);

                // 2 LOOK FOR THE LIST OF REFERENCE LINES
                XmlNode fn = RallazoXmlTools.FindNode(param_node, "ReferenceLines",false);
                if (!this.ReferenceLines.ReadXml(fn))
                { result = false; }
            }
            catch (Exception err)
            {
                // Any exception, including one from the fallback lookups, is logged and ends the
                // read with false.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Alpy calibX auto parameters", err.Message),LogLevel.Basic);
                return false;
            }
            return result;
        }
    }
}
