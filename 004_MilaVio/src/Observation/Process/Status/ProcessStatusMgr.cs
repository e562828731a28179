/*
 * Keeps the status of a whole process as a tree whose root node has type Process and whose
 * children are keyed by identifiers such as process steps. Updates and queries reach an element
 * through a chain of ids, from the root downward: for example step, basket and image number. The
 * root node walks that chain. Saving writes at most four marker elements (last complete, first
 * incomplete, first missing, first unknown) instead of the whole tree. Loading reads those markers
 * and applies them to StatusRoot through its FillStatus. Older stored formats are read through
 * OldProcessStatusMgr and converted.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Status.Old;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace MilaVio.Observation.Process.Status
{
    public class ProcessStatusMgr
    {
        private static object s_lock = new object();

        /// <summary>
        /// Root of the tree; every public method works through it.
        /// </summary>
        private ProcessStatusNode StatusRoot = new ProcessStatusNode();

        public ProcessStatusMgr()
        {
            StatusRoot.ElementType.Value = EProcessStatusType.Process;
        }

        public ProcessStatusMgr Duplicate()
        {
            var manager = new ProcessStatusMgr();
            // The as cast gives a null root if the copy is not a ProcessStatusNode.
            manager.StatusRoot = StatusRoot.Duplicate(true) as ProcessStatusNode;

            return manager;
        }

        public void Set(Object identifier, ProcessStatusElement child)
        {
            StatusRoot.AddChild(identifier, child);
        }

        public void Remove(Object identifier)
        {
            StatusRoot.Children.Remove(identifier);
        }

        /// <summary>
        /// Returns null both when no child has this identifier and when the child found is not a
        /// ProcessStatusNode.
        /// </summary>
        public ProcessStatusNode Get(Object identifier)
        {
            if (false == StatusRoot.Children.ContainsKey(identifier))
                return null;
            return StatusRoot.Children[identifier] as ProcessStatusNode;
        }

        public void Reset()
        {
            StatusRoot.ResetStatus();
        }

        /// <summary>
        /// Resets the child whose key equals step and every child enumerated after it, and leaves
        /// the earlier ones untouched. With keys master, preprocess and stack and step preprocess,
        /// both preprocess and stack are reset and master keeps its status. A step that is not
        /// among the keys resets nothing.
        /// </summary>
        public void Reset(ERallazoProcessStep step)
        {
            bool reset = false;
            // This cast needs every root key to be an ERallazoProcessStep, or the loop throws.
            foreach (ERallazoProcessStep key in StatusRoot.Children.Keys)
            {
                if (key == step || reset == true)
                {
                    reset = true;
                    StatusRoot.Children[key].ResetStatus();
                }
            }
        }

        /// <summary>
        /// chain_id lists the ids from the root downward; the reset flag is passed unchanged to the
        /// root.
        /// </summary>
        public void Update(List<Object> chain_id, ERallazoStatus status, DateTime date, bool reset)
        {
            StatusRoot.Update(chain_id, status, date, reset);
        }

        public void Update(ERallazoProcessStep step, BasketId basket_id, ERallazoStatus status, DateTime date, bool reset)
        {
            // Addresses a step's basket: the chain is [step, basket_id].
            List<Object> chain_id = new List<object>(new Object[] { step, basket_id});
            StatusRoot.Update(chain_id, status, date, reset);
        }

        public void Update(ERallazoProcessStep step, BasketId basket_id, int image_num, ERallazoStatus status, DateTime date, bool reset)
        {
            List<Object> chain_id = new List<object>(new Object[] { step, basket_id, image_num });
            StatusRoot.Update(chain_id, status, date, reset);
        }

        public void Update(int order, ERallazoProcessStep step, BasketId basket_id, ERallazoStatus status, DateTime date, bool reset_follower)
        {
            // The chain puts step before order even though order is the first parameter: order 2,
            // step stack and basket Object1 give the chain [stack, 2, Object1].
            List<Object> chain_id = new List<object>(new Object[] { step, order, basket_id });
            StatusRoot.Update(chain_id, status, date, reset_follower);
        }

        public void Update(int order, ERallazoProcessStep step, BasketId basket_id, int image_num, ERallazoStatus status, DateTime date, bool reset_follower)
        {
            List<Object> chain_id = new List<object>(new Object[] { step, order, basket_id, image_num });
            StatusRoot.Update(chain_id, status, date, reset_follower);
        }

        public ERallazoStatus GetStatus()
        {
            return StatusRoot.GetStatus();
        }

        public ERallazoStatus GetStatus(List<Object> chain_id)
        {
            return StatusRoot.GetStatus(chain_id);
        }

        public ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            // A one-element chain stops at the step's own node.
            List<Object> chain_id = new List<Object>();
            chain_id.Add(step);
            return StatusRoot.GetStatus(chain_id);
        }

        public bool XmlWrite(XmlNode node)
        {
            bool success = true;
            try
            {
                // Construct order manager root xml node
                XmlNode ordermgr_node = RallazoXmlTools.AddElemWithAttribute(node, "Status", "Version", "2");

                bool something_written = false;

                // The result is false only when all four calls return false. The first-status
                // writers return true when no element has their status, so each of them must have
                // found an element and failed to write it.
                if (XmlWriteLastStatus(ERallazoStatus.Complete, ordermgr_node, "LastComplete"))    something_written = true;
                if (XmlWriteFirstStatus(ERallazoStatus.Incomplete, ordermgr_node, "FirstIncomplete")) something_written = true;
                if (XmlWriteFirstStatus(ERallazoStatus.Missing, ordermgr_node, "FirstMissing"))    something_written = true;
                if (XmlWriteFirstStatus(ERallazoStatus.Unknown, ordermgr_node, "FirstUnknown"))    something_written = true;

                if (!something_written)
                    success = false;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlWrite_Error, "Order status", e.Message), LogLevel.Basic);
                return false;
            }

            return success;
        }

        /// <summary>
        /// An element with no match here is not an error: the method returns true and adds no node,
        /// and XmlReadStatus later treats that as an absent marker.
        /// </summary>
        private bool XmlWriteFirstStatus(ERallazoStatus status, XmlNode node, string status_node_name)
        {
            ProcessStatusElement found_element;

            // Lookup for first status in manager
            if (!StatusRoot.LookForFirst(status, out found_element))
                return true;

            // Create node
            var status_node = RallazoXmlTools.AddNode(node, status_node_name);

            if (!found_element.WriteXml(status_node))
                return false;

            return true;
        }

        /// <summary>
        /// Unlike the first-status writer, finding no element with this status returns false and
        /// adds no node.
        /// </summary>
        private bool XmlWriteLastStatus(ERallazoStatus status, XmlNode node, string status_node_name)
        {
            ProcessStatusElement found_element;

            // Lookup for last status in manager
            if (!StatusRoot.LookForLast(status, out found_element))
                return false;

            // Create node
            var status_node = RallazoXmlTools.AddNode(node, status_node_name);

            if (!found_element.WriteXml(status_node))
                return false;

            return true;
        }

        /// <summary>
        /// An absent marker node gives true with a null output, and FillStatus skips null markers.
        /// Only a marker that exists but fails to parse returns false.
        /// </summary>
        private bool XmlReadStatus(XmlNode node, string status_node_name, out ProcessStatusNode process_status_node)
        {
            process_status_node = null;

            XmlNode status_node;
            status_node = RallazoXmlTools.FindNode(node, status_node_name);
            if (status_node == null)
                return true;

            process_status_node = new ProcessStatusNode();

            if (!process_status_node.ReadXml(status_node))
                return false;

            return true;
        }

        /// <summary>
        /// Applies the markers in a fixed order. Last complete goes first, starting with continue_
        /// true and no marker node passed. The three first-status markers follow, each starting
        /// with continue_ false and passing its own node. If the last-complete marker has no
        /// readable first status, the method returns false at once and the others are never
        /// applied. A failure in any other marker only marks the result false.
        /// </summary>
        private bool FillStatus(ProcessStatusNode process_status_last_complete, ProcessStatusNode process_status_first_incomplete, ProcessStatusNode process_status_first_missing, ProcessStatusNode process_status_first_unknown)
        {
            bool success = true;

            if (process_status_last_complete != null)
            {
                bool continue_;
                continue_ = true;


                RallazoStatus status;
                DateTime time_stamp;

                if (!process_status_last_complete.GetFirstStatus(out status, out time_stamp))
                    return false;

                if (!StatusRoot.FillStatus(status, time_stamp, ref continue_, null))
                    success = false;
            }

            if (process_status_first_incomplete != null)
            {
                bool continue_;
                continue_ = false;

                RallazoStatus status;
                DateTime time_stamp;

                if (!process_status_first_incomplete.GetFirstStatus(out status, out time_stamp))
                    success = false;
                else if (!StatusRoot.FillStatus(status, time_stamp, ref continue_, process_status_first_incomplete))
                    success = false;
            }

            if (process_status_first_missing != null)
            {
                bool continue_;
                continue_ = false;

                RallazoStatus status;
                DateTime time_stamp;

                if (!process_status_first_missing.GetFirstStatus(out status, out time_stamp))
                    success = false;
                else if (!StatusRoot.FillStatus(status, time_stamp, ref continue_, process_status_first_missing))
                    success = false;
            }

            if (process_status_first_unknown != null)
            {
                bool continue_;
                continue_ = false;

                RallazoStatus status;
                DateTime time_stamp;

                if (!process_status_first_unknown.GetFirstStatus(out status, out time_stamp))
                    success = false;
                else if (!StatusRoot.FillStatus(status, time_stamp, ref continue_, process_status_first_unknown))
                    success = false;
            }

            return success;
        }

        /// <summary>
        /// Chooses among the stored formats. A StepStatus child, or a Version of 1 to 3 on the
        /// given node, means an old layout imported through OldProcessStatusMgr. Otherwise the
        /// Status child is read: as a full tree when its Version is 1 or less, or as version-2
        /// markers. So Version 2 on the node itself takes the old route, while Version 2 on its
        /// Status child takes the marker route.
        /// </summary>
        public bool XmlRead(XmlNode node, RallazoProcessType process_type = null)
        {
            bool success;

            try
            {
                XmlNode old_status_node = RallazoXmlTools.FindNode(node, "StepStatus");
                if (old_status_node != null)
                {
                    OldProcessStatusMgr old_manager = new OldProcessStatusMgr();
                    if (!old_manager.XmlRead(node))
                        return false;
                    // Old layouts can be imported only when process_type is given.
                    return ImportOldManager(old_manager, process_type);
                }

                double version;
                bool something_ok = true;

                // Try to find v1 OldProcessStatus
                RallazoXmlTools.ReadAttribute(node, "Version", out version);
                if (version >= 1 && version <= 3)
                {
                    OldProcessStatusMgr old_manager = new OldProcessStatusMgr();
                    if (!old_manager.XmlRead(node))
                        return false;
                    return ImportOldManager(old_manager, process_type);
                }

                // From here node refers to the Status child that XmlWrite creates.
                node = RallazoXmlTools.FindNode(node, "Status");

                // Check version  & return
                RallazoXmlTools.ReadAttribute(node, "Version", out version);
                if (version <= 1)
                {
                    // Format 1 or earlier stores the full tree, which is read into StatusRoot.
                    return StatusRoot.ReadXml(node);
                }
                else // Version 2 
                {
                    // Read
                    ProcessStatusNode process_status_last_complete;
                    // A missing marker is skipped. A marker that fails to read only marks the result
                    // as failed. The others are still read and applied, so a partial status is loaded.
                    if (!XmlReadStatus(node, "LastComplete", out process_status_last_complete))
                        something_ok = false;

                    ProcessStatusNode process_status_first_incomplete;
                    if (!XmlReadStatus(node, "FirstIncomplete", out process_status_first_incomplete))
                        something_ok = false;

                    ProcessStatusNode process_status_first_missing;
                    if (!XmlReadStatus(node, "FirstMissing", out process_status_first_missing))
                        something_ok = false;

                    ProcessStatusNode process_status_first_unknown;
                    if (!XmlReadStatus(node, "FirstUnknown", out process_status_first_unknown))
                        something_ok = false;


                    // Fill
                    if (!FillStatus(process_status_last_complete, process_status_first_incomplete, process_status_first_missing, process_status_first_unknown) )
                        something_ok = false;
                }

                success = something_ok;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlRead_Error, "OrderStatus", e.Message), LogLevel.Basic);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Only Alpy600 has a converter; a null or any other process type returns false without
        /// touching this manager.
        /// </summary>
        private bool ImportOldManager(OldProcessStatusMgr old_manager, RallazoProcessType process_type)
        {
            if (process_type == null)
                return false;

            if (process_type.Value == ERallazoProcessType.Alpy600)
                return ProcessStatusMgrConverter.Alpy(old_manager, this, process_type);

            return false;
        }
    }
}
