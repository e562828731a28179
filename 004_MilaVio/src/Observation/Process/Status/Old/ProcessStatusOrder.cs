/*
 * Tracks per-step processing status for an observation. ProcessStatus_Order maps each process step
 * to a ProcessStatus_Step keyed by basket, and treats the dictionary's enumeration order as the
 * order in which steps depend on one another. Init sizes each basket entry from a basket array.
 * Update changes one step and resets every step enumerated after it, and GetStatus folds the
 * preceding steps into a step's own status. XmlWrite and XmlRead persist the steps under a
 * StepStatus element, and ProcessStatus_StepWithOrder adds merge and deep-copy helpers to a step
 * status.
 */
using FITS;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace MilaVio.Observation.Process.Status.Old
{
    public class ProcessStatus_Order
    {
        public Dictionary<ERallazoProcessStep, ProcessStatus_Step>.KeyCollection Keys { get { return m_dicStepStatus.Keys; } }
        /// <summary>
        /// Throws KeyNotFoundException for a step that was never set; GetStatus(step) is the lookup
        /// that tolerates absent steps.
        /// </summary>
        public ProcessStatus_Step this[ERallazoProcessStep key] { get { return m_dicStepStatus[key]; } }

        /// <summary>
        /// Key order matters: Reset, Update and GetStatus(step) treat steps enumerated earlier as
        /// preconditions of later ones, so adding steps out of processing order changes which steps
        /// are reset or checked.
        /// </summary>
        private Dictionary<ERallazoProcessStep, ProcessStatus_Step> m_dicStepStatus = new Dictionary<ERallazoProcessStep, ProcessStatus_Step>();

        /// <summary>
        /// A new step stores the given object itself; an existing step keeps its own object and
        /// merges the new one into it through that object's SetStep.
        /// </summary>
        public void SetStep(ERallazoProcessStep step, ProcessStatus_Step stepStatus)
        {
            if (!m_dicStepStatus.ContainsKey(step))
                m_dicStepStatus.Add(step, stepStatus);
            else
                m_dicStepStatus[step].SetStep(stepStatus);
        }

        /// <summary>
        /// Builds a new dictionary sized to the current count and stores each step's own Duplicate
        /// rather than the original step object.
        /// </summary>
        public ProcessStatus_Order Duplicate()
        {
            ProcessStatus_Order duplicatedProcessStatus = new ProcessStatus_Order();

            duplicatedProcessStatus.m_dicStepStatus = new Dictionary<ERallazoProcessStep, ProcessStatus_Step>(m_dicStepStatus.Count);
            foreach (var step in m_dicStepStatus.Keys)
                duplicatedProcessStatus.m_dicStepStatus.Add(step, m_dicStepStatus[step].Duplicate());

            return duplicatedProcessStatus;
        }

        /// <summary>
        /// Sizes each basket entry of every step with the number of results it will hold; basket
        /// entries missing from the array are skipped, so their previous size stays.
        /// </summary>
        public void Init(RallazoBasketArray baskets)
        {
            foreach (var step in m_dicStepStatus.Keys)
            {
                foreach (var bk in m_dicStepStatus[step].Keys)
                {
                    // Defaults to the basket's file count, or 0 when the basket is absent from the
                    // array.
                    int nb_files = baskets.ContainsKey(bk) ? baskets[bk].Count : 0;

                    switch (step)
                    {
                        // These steps produce one result per basket whatever its size, so a basket
                        // of 5 files is sized 1 here.
                        case ERallazoProcessStep.master:

                        case ERallazoProcessStep.colorization:

                        case ERallazoProcessStep.ordersDetection:

                        case ERallazoProcessStep.stack:

                        case ERallazoProcessStep.calibX:

                        case ERallazoProcessStep.calibIR:

                        case ERallazoProcessStep.echelleCalibIR:

                        case ERallazoProcessStep.polarimetry:

                        case ERallazoProcessStep.Crop:

                        case ERallazoProcessStep.Scale:

                        case ERallazoProcessStep.echelleCalibDetection:

                        case ERallazoProcessStep.echelleCalibX:

                        case ERallazoProcessStep.blaze:

                            nb_files = 1;
                            break;
                        // These steps keep the per-file count except for Flat baskets, which are
                        // reduced to 1: a 5-file non-Flat basket stays at 5, a 5-file Flat basket
                        // becomes 1.
                        case ERallazoProcessStep.ordersSeparation:

                        case ERallazoProcessStep.geometryEchelle:

                        case ERallazoProcessStep.extraction:
                            if (bk.RallazoType.Value == EnumRallazoImageClass.Flat)
                                nb_files = 1;
                            break;
                    }

                    if (baskets.ContainsKey(bk))
                        m_dicStepStatus[step][bk].Init(nb_files);
                }
            }
        }

        /// <summary>
        /// Resets every step by starting from the first enumerated key; an empty order is left
        /// untouched.
        /// </summary>
        public void Reset()
        {
            if (m_dicStepStatus.Count > 0)
                Reset(m_dicStepStatus.Keys.First());
        }

        /// <summary>
        /// Resets the given step and every step enumerated after it, leaving earlier steps intact;
        /// if the step is not present nothing is reset. An exception is logged with the step name
        /// and not rethrown, so steps not yet reached keep their state.
        /// </summary>
        public void Reset(ERallazoProcessStep step)
        {
            bool afterStep = false;
            try
            {
                foreach (ERallazoProcessStep rallazoStep in m_dicStepStatus.Keys)
                {
                    if (rallazoStep == step || afterStep)
                    {
                        m_dicStepStatus[rallazoStep].Reset();
                        afterStep = true;
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStatusMgr_ResetStatusFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(step), e.Message), LogLevel.Basic, true);
                afterStep = false;
            }
        }

        /// <summary>
        /// Passes basket, image number, status and date to the matching step, then resets every
        /// step enumerated after it, since their results follow from this one. Steps before it are
        /// untouched, and an unknown step changes nothing. Failures are logged with step, basket
        /// and image and swallowed.
        /// </summary>
        public void Update(ERallazoProcessStep step, BasketId id, int imgNum, ERallazoStatus status, DateTime date, bool resetSubStepFollower)
        {
            bool afterStep = false;

            try
            {
                foreach (ERallazoProcessStep currentStep in m_dicStepStatus.Keys)
                {
                    if (afterStep)
                        m_dicStepStatus[currentStep].Reset();
                    else if (currentStep == step)
                    {
                        m_dicStepStatus[currentStep].Update(id, imgNum, status, date, resetSubStepFollower);
                        afterStep = true;
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStatusMgr_UpdateStatusFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(step), id.ToString(), imgNum.ToString(), e.Message), LogLevel.Basic, true);
                afterStep = false;
            }

        }

        // Get global process status
        public ERallazoStatus GetStatus()
        {
            // Starts at Complete and lets each step's precondition-aware status evolve it in step
            // order; once the fold reaches Missing the remaining steps are not examined.
            var status = new RallazoStatus(ERallazoStatus.Complete);

            foreach (ERallazoProcessStep step in m_dicStepStatus.Keys)
            {
                status.Evolve(GetStatus(step));

                if (status.Value == ERallazoStatus.Missing)
                    break;
            }

            return status.Value;
        }

        // Get process step status
        public ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            try
            {
                // An absent step reports Unknown instead of throwing.
                if (!m_dicStepStatus.ContainsKey(step))
                    return ERallazoStatus.Unknown;

                // Begins from the step's own status, then folds in each step enumerated before it.
                var currentStepStatus = new ProcessStatus_Item(m_dicStepStatus[step].GetStatus());
                bool stepPreCondFail = false;

                // Check if precondition step are completed
                foreach (ERallazoProcessStep currentStep in m_dicStepStatus.Keys)
                {
                    if (currentStep == step)
                        break;

                    var precondStatus = m_dicStepStatus[currentStep].GetStatus();
                    currentStepStatus.STATUS.Evolve(precondStatus);

                    // A Missing predecessor means the step cannot be relied on, so the result
                    // becomes Unknown.
                    if (precondStatus == ERallazoStatus.Missing)
                    {
                        stepPreCondFail = true;
                        break;
                    }

                    // When the item's LAST_UPDATE is later than a predecessor's, the check fails
                    // and the step reports Unknown.
                    if (currentStepStatus.LAST_UPDATE > m_dicStepStatus[currentStep].LAST_UPDATE)
                    {
                        currentStepStatus.STATUS.Value = ERallazoStatus.Missing;
                        stepPreCondFail = true;
                        break;
                    }
                }

                // If fails to check one or more precondition
                if (stepPreCondFail)
                    return ERallazoStatus.Unknown;

                return currentStepStatus.STATUS;
            }
            catch (Exception e)
            {
                // Lookup errors are logged and reported as Unknown, the same value as an absent
                // step.
                RallazoLogger.LogError("Error while retrieving process status : " + e.Message);
                return ERallazoStatus.Unknown;
            }
        }

        /// <summary>
        /// Sets Version 2.0 on the StepStatus node and writes one child per step, named by the
        /// step's invariant name and filled by that step's XmlWrite. Errors are logged and return
        /// false.
        /// </summary>
        public bool XmlWrite(XmlNode p_node)
        {
            bool outcome = true;

            try
            {
                XmlNode stepStatusNode = RallazoXmlTools.FindNode(p_node, "StepStatus", true);
                RallazoXmlTools.SetAttribute(stepStatusNode, "Version", "2.0");

                foreach (var step in m_dicStepStatus.Keys)
                    m_dicStepStatus[step].XmlWrite(RallazoXmlTools.FindNode(stepStatusNode, RallazoProcessStepId.InvariantName(step), true));
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "StepStatus", e.Message));
                return false;
            }

            return outcome;
        }

        /// <summary>
        /// Returns false when no StepStatus node is found or reading throws. With a Version of at
        /// least 1.0 it reads each child of the StepStatus node found inside the first one, mapping
        /// the element name back to a step; missing steps are created, existing ones are read into,
        /// and steps absent from the XML keep their current state.
        /// </summary>
        public bool XmlRead(XmlNode p_node)
        {
            try
            {
                XmlNode stepStatusNode = RallazoXmlTools.FindNode(p_node, "StepStatus", false);
                if (stepStatusNode == null)
                    return false;

                double version;
                RallazoXmlTools.ReadAttribute(stepStatusNode, "Version", out version);
                if (version >= 1.0)
                {
                    XmlNode childStepStatusNode = RallazoXmlTools.FindNode(stepStatusNode, "StepStatus", false);

                    foreach (XmlNode node in childStepStatusNode.ChildNodes)
                    {
                        var step = RallazoProcessStepId.InvariantName(node.Name);
                        if (!m_dicStepStatus.ContainsKey(step))
                            m_dicStepStatus.Add(step, new ProcessStatus_Step());
                        m_dicStepStatus[step].XmlRead(node);
                    }
                }

            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "StepStatus", e.Message));
                return false;
            }

            return true;
        }

    }


    /// <summary>
    /// Step status whose basket entries can be merged from another instance or deep-copied through
    /// their own Duplicate.
    /// </summary>
    public class ProcessStatus_StepWithOrder : ProcessStatus_Step
    {
        private Dictionary<int, ProcessStatus_Step> m_dicOrderStatus = new Dictionary<int, ProcessStatus_Step>();

        public ProcessStatus_StepWithOrder()
        {
        }

        /// <summary>
        /// Adds baskets this step lacks and overwrites existing ones with the other instance's
        /// entries; baskets present only here are kept. Failures are logged rather than thrown, so
        /// a merge may stop partway.
        /// </summary>
        public void SetStep(ProcessStatus_StepWithOrder stepStatus)
        {
            try
            {
                foreach (var b in stepStatus.Keys)
                {
                    if (!ContainsKey(b))
                        Add(b, stepStatus[b]);
                    else
                        this[b] = stepStatus[b];
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("ici : " + e.Message);
            }
        }

        /// <summary>
        /// Copies every basket entry through its own Duplicate into a new instance.
        /// </summary>
        public ProcessStatus_StepWithOrder Duplicate()
        {
            var duplicatedProcessStatus = new ProcessStatus_StepWithOrder();

            foreach (var b in this.Keys)
                duplicatedProcessStatus.Add(b, this[b].Duplicate());

            return duplicatedProcessStatus;
        }
    }
}
