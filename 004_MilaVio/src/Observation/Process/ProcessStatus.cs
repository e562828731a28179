/*
 * Tracks processing progress as a four-level tree: ProcessStatusMgr maps each processing step to a
 * ProcessStatus_Step, which maps each basket to a ProcessStatus_Basket, which maps each image
 * index to a ProcessStatus_Item holding a status and the time it was last set. Status queries
 * combine child statuses with RallazoStatus.Evolve. Steps and baskets are ordered by dictionary
 * key order, so an update to one step or basket can reset everything after it. Init sizes the
 * image level from a basket array, Duplicate deep-copies the tree down to the items, and each
 * level writes and reads its own XML node with a version attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process
{

    //**************************************************************
    public class ProcessStatus_Item
    {
        public RallazoStatus STATUS { get; set; }
        public DateTime LAST_UPDATE { get; set; }

        public ProcessStatus_Item() : this(ERallazoStatus.Unknown) { }
        public ProcessStatus_Item(ERallazoStatus status) : this(status, default(DateTime)) { }

        public ProcessStatus_Item(ERallazoStatus status, DateTime dateTime)
        {
            STATUS = new RallazoStatus(status);
            LAST_UPDATE = dateTime;
        }

        public override string ToString()
        {
            // The name and the time are concatenated with no separator between them.
            return STATUS.Name() + LAST_UPDATE.ToShortTimeString();
        }

        #region METHODS
        //**********************************************************

        /// <summary>
        /// Reset status to Unknown
        /// </summary>
        public void Reset()
        {
            // default(DateTime) is DateTime.MinValue, the same value the constructors use when no
            // date is given, so a reset item counts as never updated in the LAST_UPDATE maxima
            // computed by baskets and steps.
            this.Update(ERallazoStatus.Unknown, default(DateTime));
        }

        public void Update(ERallazoStatus status, DateTime date)
        {
            STATUS.Value = status;
            LAST_UPDATE = date;
        }

        public ProcessStatus_Item Duplicate()
        {
            // The initializer sets Value on the copy's own RallazoStatus, so the copy and the original
            // do not share a status object.
            return new ProcessStatus_Item() { STATUS = { Value = this.STATUS.Value }, LAST_UPDATE = this.LAST_UPDATE };
        }
        #endregion

        //**********************************************************
        #region PERSISTENCE
        //**********************************************************

        public bool XmlWrite(XmlNode p_node)
        {
            bool b_success = true;

            try
            {
                // version
                RallazoXmlTools.SetAttribute(p_node, "StepVersion", "1.0", true);
                RallazoXmlTools.SetAttribute(p_node, "Status", STATUS.EnumName, true);
                // The time is stored as raw ticks, which XmlRead turns back into a DateTime with
                // Int64.Parse; the DateTime Kind is not written.
                RallazoXmlTools.SetAttribute(p_node, "Update_time", LAST_UPDATE.Ticks.ToString(), true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlWrite_Error, "ProcessStatus_Item", e.Message), LogLevel.Basic, false);
                return false;
            }

            return b_success;
        }

        public bool XmlRead(XmlNode p_node)
        {
            try
            {
                string str;
                double version;
                RallazoXmlTools.ReadAttribute(p_node, "StepVersion", out version);

                // A missing Status or Update_time attribute is logged but not treated as a
                // failure: the field keeps its previous value and the method still returns true.
                if (!RallazoXmlTools.ReadAttribute(p_node, "Status", out str))
                {
                    RallazoLogger.LogError(String.Format(RallazoStrings.XmlReadAttribute_Error, "Status"), LogLevel.Basic, false);
                }
                else
                {
                    this.STATUS.EnumName = str;
                }

                if (!RallazoXmlTools.ReadAttribute(p_node, "Update_time", out str))
                {
                    RallazoLogger.LogError(String.Format(RallazoStrings.XmlReadAttribute_Error, "Update_time"), LogLevel.Basic, false);
                }
                else
                {
                    // A non-numeric tick string makes Int64.Parse throw, and the catch then
                    // returns false, but Status may already have been replaced by that point.
                    this.LAST_UPDATE = new DateTime(Int64.Parse(str));
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlRead_Error, "ProcessStatus_Item", e.Message), LogLevel.Basic, false);
                return false;
            }

            return true;
        }
        #endregion

    }

    /// <summary>
    /// Tree containing the processing task status
    /// </summary>
    public class ProcessStatusMgr : Dictionary<ERallazoProcessStep, ProcessStatus_Step>
    {
        //**********************************************************
        #region CONSTRUCTOR
        //**********************************************************

        public ProcessStatusMgr() { }
        public ProcessStatusMgr(Int32 capacity) : base(capacity) { }

        //**********************************************************
        #endregion
        #region METHODS
        //**********************************************************

        public void SetStep(ERallazoProcessStep step, ProcessStatus_Step stepStatus)
        {
            // A new step is stored by reference; for an existing step only the baskets supplied in
            // stepStatus are replaced, and its other baskets stay.
            if(!this.ContainsKey(step))
            {
                this.Add(step, stepStatus);
            }
            else
            {
                this[step].SetStep(stepStatus);
            }
        }

        public ProcessStatusMgr Duplicate()
        {
            ProcessStatusMgr dup = new ProcessStatusMgr(Count);
            foreach (ERallazoProcessStep key in Keys)
            {
                // Duplicating each step also duplicates its baskets and items, so the copy shares
                // no status objects with this manager.
                dup.Add(key, this[key].Duplicate());
            }
            return dup;
        }

        /// <summary>
        /// Initialize number of status items by step, basket type and image number,
        /// according to process basket_array.
        /// </summary>
        public void Init(RallazoBasketArray baskets)
        {
            foreach (ERallazoProcessStep step in Keys)
            {
                foreach (BasketId key in this[step].Keys)
                {
                    // Baskets absent from the array get 0 here, but the Init call below is skipped
                    // for them, so their existing items are left as they are.
                    Int32 nbNum = baskets.ContainsKey(key) ? baskets[key].Count : 0;
                    switch (step)
                    {
                        case ERallazoProcessStep.master:
                        case ERallazoProcessStep.colorization:
                        case ERallazoProcessStep.stacked:
                        case ERallazoProcessStep.calibWavelength:
                        case ERallazoProcessStep.calibIR:
                        case ERallazoProcessStep.polarimetry:
                        case ERallazoProcessStep.crop:
                        case ERallazoProcessStep.Scale:
                            // These steps get exactly one item per basket, whatever the image
                            // count. Example: with five Object1 images, preprocess gets items 0 to
                            // 4 while stacked gets item 0 only.
                            nbNum = 1;
                            break;
                    }
                    if (baskets.ContainsKey(key)) this[step][key].Init(nbNum);
                }
            }
        }

        /// <summary>
        /// Reset all values to Unknown.
        /// </summary>
        public void Reset()
        {
            // Resetting from the first key resets every step. On an empty manager Keys.First()
            // throws before the try in Reset(step) is reached.
            Reset(Keys.First());
        }

        public void Reset(ERallazoProcessStep step)
        {
            bool resetSubStep = false;

            try
            {
                // Keys are visited in order, and nothing is reset until step is met; then it and
                // every later key are reset. A step not in the manager resets nothing.
                foreach (ERallazoProcessStep key in Keys)
                {
                    if (key == step || resetSubStep)
                    {
                        this[key].Reset();
                        resetSubStep = true;
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.ProcessStatusMgr_ResetStatusFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(step), e.Message), LogLevel.Basic, true);
                resetSubStep = false;
            }
            finally
            {
                // Listeners are notified in every case, including after a logged failure.
                RallazoRunningContext.NotifyProcessStatusChanged();
            }
        }
        /// <summary>
        /// Update status of process result and node, 
        /// and reset all the following steps and nodes if reset boolean is true.
        /// </summary>
        public void Update(ERallazoProcessStep step, BasketId id, Int32 imgNum, ERallazoStatus status, DateTime date, bool resetSubStepFollower)
        {
            bool resetSubStep = false;

            try
            {
                foreach (ERallazoProcessStep key in Keys)
                {
                    // Steps after the updated one are reset whole, whatever resetSubStepFollower
                    // says; that flag only controls resetting of later baskets inside the updated
                    // step. Steps before it keep their status.
                    if (resetSubStep)
                        this[key].Reset();

                    else if (key == step)
                    {
                        this[key].Update(id, imgNum, status, date, resetSubStepFollower);
                        resetSubStep = true;
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.ProcessStatusMgr_UpdateStatusFailure,
                        RallazoEnum<ERallazoProcessStep>.GetEnumName(step), id.ToString(), imgNum.ToString(), e.Message), LogLevel.Basic, true);
                resetSubStep = false;
            }
            finally
            {
                RallazoRunningContext.NotifyProcessStatusChanged();
            }
        }

        /// <summary>
        /// Take overall status of all processing steps
        /// </summary>
        public ERallazoStatus GetStatus()
        {
            // Starts from Complete and folds in each step's status, which already takes earlier
            // steps into account; the loop stops as soon as the combined value becomes Missing.
            RallazoStatus status = new RallazoStatus(ERallazoStatus.Complete);

            foreach (ERallazoProcessStep key in Keys)
            {
                status.Evolve(GetStatus(key));
                if (status.Value == ERallazoStatus.Missing) break;
            }
            return status.Value;
        }

        public ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            try
            {
                // The step's own status is combined with each earlier step's status. If an earlier
                // step is Missing, the result becomes Unknown, so a later step is not reported
                // Complete while something before it is missing. A step not in the manager makes
                // this indexer throw, which ends in the catch and returns Unknown.
                ProcessStatus_Item stepStatus = new ProcessStatus_Item(this[step].GetStatus());
                bool resetSubStep = false;

                foreach (ERallazoProcessStep key in Keys)
                {
                    if (key == step) break;

                    ERallazoStatus status = this[key].GetStatus();
                    stepStatus.STATUS.Evolve(status);
                    if (status == ERallazoStatus.Missing)
                    {
                        resetSubStep = true;
                        break;
                    }
                    else if (stepStatus.LAST_UPDATE > this[key].LAST_UPDATE)
                    {
                        stepStatus.STATUS.Value = ERallazoStatus.Missing;
                        resetSubStep = true;
                        break;
                    }
                }

                ERallazoStatus res = (resetSubStep)? ERallazoStatus.Unknown : (ERallazoStatus)stepStatus.STATUS;
                return res;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("Error while retrieving process status : " + e.Message);
                return ERallazoStatus.Unknown;
            }
        }
  
        //**********************************************************
        #endregion
        #region PERSISTENCE
        //**********************************************************

        public bool XmlWrite(XmlNode p_node)
        {
            bool b_success = true;

            try
            {
                // All steps are written as children of a single StepStatus node, each child named
                // by the step's invariant name so that the name maps back to the enum on read.
                XmlNode steps = RallazoXmlTools.FindNode(p_node, "StepStatus", true);
                // version
                RallazoXmlTools.SetAttribute(steps, "Version", "1.0", true);

                // iterate on keys, and write each element
                foreach (ERallazoProcessStep p_step in Keys)
                {
                    // The bool returned by the step's XmlWrite is not checked, so this method
                    // returns true unless an exception is thrown.
                    this[p_step].XmlWrite(RallazoXmlTools.FindNode(steps, RallazoProcessStep.InvariantName(p_step), true));
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlWrite_Error, "StepStatus", e.Message), LogLevel.Basic, false);
                return false;
            }
            return b_success;
        }

        public bool XmlRead(XmlNode p_node)
        {
            try
            {
                XmlNode steps = RallazoXmlTools.FindNode(p_node, "StepStatus", false);
                // Without a StepStatus node nothing is read and false is returned, leaving the
                // current statuses as they are.
                if (steps == null) return false;

                // get step version
                double version;
                RallazoXmlTools.ReadAttribute(steps, "Version", out version);

                // Steps are loaded only when the stored version is at least 1.0; otherwise the
                // method returns true with nothing loaded.
                if (version >= 1.0)
                {
                    XmlNode node = RallazoXmlTools.FindNode(steps, "StepStatus", false);
                    foreach (XmlNode stepNode in node.ChildNodes)
                    {
                        ERallazoProcessStep step = RallazoProcessStep.InvariantName(stepNode.Name);
                        // A step name the manager does not hold makes this indexer throw; the
                        // catch returns false, and steps read before it keep their loaded values.
                        this[step].XmlRead(stepNode);
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlRead_Error, "StepStatus", e.Message), LogLevel.Basic, false);
                return false;
            }
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Tree containing status of the node of each basket, 
    /// for each step of processing.
    /// </summary>
    public class ProcessStatus_Step : Dictionary<BasketId, ProcessStatus_Basket>
    {
        public ProcessStatus_Step() {}

        public void SetStep(ProcessStatus_Step stepStatus)
        {
            // Baskets are stored by reference, so after SetStep this step and stepStatus share
            // those ProcessStatus_Basket objects.
            foreach (BasketId id in stepStatus.Keys)
            {
                if (!this.ContainsKey(id))
                {
                    this.Add(id, stepStatus[id]);
                }
                else
                {
                    this[id] = stepStatus[id];
                }
            }
        }

        public ProcessStatus_Step Duplicate()
        {
            ProcessStatus_Step dup = new ProcessStatus_Step();
            foreach (BasketId key in Keys)
            {
                dup.Add(key, this[key].Duplicate());
            }
            return dup;
        }

        /// <summary>
        /// Reset all values to Unknown.
        /// </summary>
        public void Reset()
        {
            foreach (BasketId key in Keys)
            {
                this[key].Reset();
            }
        }

        public void Update(BasketId step, Int32 num, ERallazoStatus status, DateTime date, bool resetFollowers)
        {
            bool resetSubStep = false;

            try
            {
                foreach (BasketId basketId in Keys)
                {
                    // Baskets are walked in key order and the one matching step is updated; only
                    // when resetFollowers is true are the baskets after it reset. Matching uses
                    // IsEqual rather than a dictionary key lookup.
                    if (resetFollowers && resetSubStep)
                        this[basketId].Reset();

                    else if (basketId.IsEqual(step))
                    {
                        this[basketId].Update(num, status, date);
                        resetSubStep = true;
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(
                        RallazoStrings.ProcessStatusMgr_UpdateStatusFailure, step.ToString(), num.ToString(), e.Message), LogLevel.Basic, true);
                resetSubStep = false;
            }
        }

        public ERallazoStatus GetStatus()
        {
            // The status up to the last basket takes every basket into account; a step with no
            // baskets reports Unknown.
            if (Count > 0)
                return GetStatus(Keys.Last());
            return ERallazoStatus.Unknown;
        }

        public ERallazoStatus GetStatus(BasketId step)
        {
            // Walks the baskets in order up to and including step, combining their statuses. A
            // basket whose LAST_UPDATE is earlier than that of the basket before it makes the
            // result Missing. Example: Object1 updated at 10:00 and Calibration1 at 09:00 gives
            // Missing on reaching Calibration1. lastUpdate starts at DateTime.MinValue, so the
            // first basket never trips this check, and a step not present makes the loop cover
            // every basket.
            ProcessStatus_Item status = new ProcessStatus_Item(ERallazoStatus.Complete);
            DateTime lastUpdate = status.LAST_UPDATE;

            foreach (BasketId basketId in Keys)
            {
                status.STATUS.Evolve(this[basketId].GetStatus());
                if (status.STATUS.Value == ERallazoStatus.Missing) break;
                if (lastUpdate > this[basketId].LAST_UPDATE)
                { 
                    status.STATUS.Value = ERallazoStatus.Missing; break;
                }
                lastUpdate = this[basketId].LAST_UPDATE;
                if (basketId.IsEqual(step)) break;
            }
            return (ERallazoStatus)status.STATUS;
        }

        public DateTime LAST_UPDATE
        {
            get
            {
                // Takes the latest update over all baskets; an empty step, or one never updated,
                // gives DateTime.MinValue.
                DateTime time = new DateTime();
                foreach (ProcessStatus_Basket t in this.Values)
                {
                    if (t.LAST_UPDATE > time)
                        time = t.LAST_UPDATE;
                }
                return time;
            }
        }

        //**********************************************************
        #region PERSISTENCE
        //**********************************************************

        public bool XmlWrite(XmlNode p_node)
        {
            bool b_success = true;

            try
            {
                // version
                RallazoXmlTools.SetAttribute(p_node, "StepVersion", "1.0", true);

                // iterate on keys, and write each element
                foreach (BasketId p_step in Keys)
                {
                    // Each basket gets a child node named by its id string, which XmlRead turns
                    // back into a BasketId with FromIdString.
                    XmlNode stepNode = RallazoXmlTools.FindNode(p_node, p_step.ToIdString(), true);
                    if (stepNode == null)
                    {
                        RallazoLogger.LogError("ProcessStepStatus write error for node " + p_step.ToIdString(), LogLevel.Basic, false);
                        continue;
                    }
                    // version
                    RallazoXmlTools.SetAttribute(stepNode, "Version", "1.0", true);
                    this[p_step].XmlWrite(stepNode);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlWrite_Error, "ProcessStatus_Step", e.Message), LogLevel.Basic, false);
                return false;
            }
            return b_success;
        }

        public bool XmlRead(XmlNode p_node)
        {
            bool b_success = true;

            try
            {
                double version;
                // Without a StepVersion attribute the method returns false before resetting, so
                // the current statuses survive.
                if (!RallazoXmlTools.ReadAttribute(p_node, "StepVersion", out version)) return false;

                // reset step
                this.Reset();

                // Every basket is reset before reading, so a basket with no child node in the XML
                // ends up Unknown rather than keeping stale values. Nodes for baskets this step
                // does not hold are skipped.
                foreach (XmlNode stepNode in p_node.ChildNodes)
                {
                    double processStepVersion;
                    RallazoXmlTools.ReadAttribute(stepNode, "Version", out processStepVersion);

                    BasketId newOne = BasketId.FromIdString(stepNode.Name);
                    if (this.ContainsKey(newOne))
                        this[newOne].XmlRead(stepNode);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlRead_Error, "ProcessStatus_Step", e.Message), LogLevel.Basic, false);
                b_success = false;
            }
            return b_success;
        }

        #endregion
    }

    /// <summary>
    /// Tree containing status of each process step, for each basket, 
    /// for each variable image.
    /// </summary>
    public class ProcessStatus_Basket : Dictionary<Int32, ProcessStatus_Item>
    {
        //**********************************************************
        #region CONSTRUCTOR
        //**********************************************************

        public ProcessStatus_Basket() { }

        //**********************************************************
        #endregion
        #region METHODS
        //**********************************************************
  
        /// <summary>
        /// Initialize number of image/status items.
        /// </summary>
        public void Init(Int32 nbNum)
        {
            // The removal loop below assumes the keys run from 0 upward, as this method creates
            // them. Indices below nbNum are created or reset to Unknown with MinValue time, then
            // indices from nbNum up to the old count are removed. Example: keys 0 to 4 and Init(2)
            // resets 0 and 1, then removes 2, 3 and 4.
            for (Int32 i = 0; i < nbNum; i++)
            {
                if (!this.ContainsKey(i))
                    this.Add(i, new ProcessStatus_Item(ERallazoStatus.Unknown));
                else
                {
                    this[i].STATUS.Value = ERallazoStatus.Unknown;
                    this[i].LAST_UPDATE = default(DateTime);
                }
            }

            // Count is captured first because Remove shrinks it during the loop.
            Int32 count = Count;
            for (Int32 i = nbNum; i < count; i++)
            {
                this.Remove(i);
            }
        }

        public ProcessStatus_Basket Duplicate()
        {
            ProcessStatus_Basket dup = new ProcessStatus_Basket();
            foreach (Int32 key in Keys)
            {
                dup.Add(key, this[key].Duplicate());
            }
            return dup;
        }
        /// <summary>
        /// Reset all values to Unknown.
        /// </summary>
        public void Reset()
        {
            foreach (Int32 key in Keys)
            {
                this[key].Reset();
            }
        }

        /// <summary>
        /// Update image status of process result and node, 
        /// according to entered status, and status of other images.
        /// </summary>
        public void Update(Int32 num, ERallazoStatus status, DateTime date)
        {
            // An index that Init did not create is ignored without any error.
            if (ContainsKey(num))
                this[num].Update(status, date);
        }

        /// <summary>
        /// Take overall status of all images of this step, for this BasketId
        /// </summary>
        public ERallazoStatus GetStatus()
        {
            // An empty basket reports Unknown; otherwise the image statuses are combined starting
            // from Complete, stopping once the result is Missing.
            ProcessStatus_Item it = new ProcessStatus_Item(((Count > 0) ? (ERallazoStatus.Complete) : (ERallazoStatus.Unknown)));
            foreach (Int32 key in this.Keys)
            {
                it.STATUS.Evolve(GetStatus(key));
                if (it.STATUS.Value == ERallazoStatus.Missing) break;
            }
            return (ERallazoStatus)it.STATUS;
        }

        public ERallazoStatus GetStatus(Int32 num)
        {
            if (ContainsKey(num)) return (ERallazoStatus)this[num].STATUS;
            return ERallazoStatus.Unknown;
        }

        public DateTime LAST_UPDATE
        {
            get
            {
                // Gives the most recent image update, or DateTime.MinValue when the basket is
                // empty or never updated.
                DateTime time = new DateTime();
                foreach (ProcessStatus_Item t in this.Values)
                {
                    if (t.LAST_UPDATE > time)
                        time = t.LAST_UPDATE;
                }
                return time;
            }
        }

        //**********************************************************
        #endregion
        #region PERSISTENCE
        //**********************************************************

        public bool XmlWrite(XmlNode p_node)
        {
            bool b_success = true;

            try
            {
                // version
                RallazoXmlTools.SetAttribute(p_node, "StepVersion", "1.0", true);

                // iterate on keys, and write each element
                foreach (Int32 p_step in Keys)
                {
                    // Image nodes are named N plus the index, such as N0 and N3, because an XML
                    // element name cannot begin with a digit; XmlRead strips the first character
                    // to get the index back.
                    XmlNode stepNode = RallazoXmlTools.FindNode(p_node, "N" + p_step.ToString(), true);
                    if (stepNode == null)
                    {
                        RallazoLogger.LogError("ProcessStepStatus_Basket write error for node " + p_step.ToString(), LogLevel.Basic, false);
                        continue;
                    }
                    // version
                    RallazoXmlTools.SetAttribute(stepNode, "Version", "1.0", true);
                    this[p_step].XmlWrite(stepNode);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlWrite_Error, "ProcessStatus_Basket", e.Message), LogLevel.Basic, false);
                b_success = false;
            }
            return b_success;
        }

        public bool XmlRead(XmlNode p_node)
        {
            bool b_success = true;

            try
            {
                // get step version
                double version;
                // As at the step level, a missing StepVersion returns false with nothing read.
                if (!RallazoXmlTools.ReadAttribute(p_node, "StepVersion", out version))
                    return false;

                foreach (XmlNode stepNode in p_node.ChildNodes)
                {
                    // get nested version
                    double nestedVersion;
                    RallazoXmlTools.ReadAttribute(stepNode, "Version", out nestedVersion);

                    try
                    {
                        // A bad node name or an index the basket does not hold sets the result to
                        // false, but the inner catch lets the remaining nodes still be read.
                        Int32 num = Int32.Parse(stepNode.Name.Substring(1));
                        if (ContainsKey(num))
                            this[num].XmlRead(stepNode);
                        else b_success = false;
                    }
                    catch (Exception e)
                    {
                        RallazoLogger.LogError(String.Format(RallazoStrings.XmlRead_Error, "ProcessStatus_Basket_id", e.Message), LogLevel.Basic, false);
                        b_success = false;
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlRead_Error, "ProcessStatus_Basket", e.Message), LogLevel.Basic, false);
                b_success = false;
            }
            return b_success;
        }
        #endregion
    }

}
