/*
 * Stores step parameters in a two-level map from order id to ProcessStepParamsDictionary, where id
 * -1 holds the general settings and other ids hold per-order settings. The step-only overloads and
 * the step indexer act on the -1 entry, while the int overloads work on whole order dictionaries.
 * Set with a dictionary stores it as given for a new order and otherwise merges it key by key,
 * which is also how XmlRead loads data over existing content. Statuses are combined across every
 * order and step, and Duplicate and the XML methods walk the same map order by order.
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
    // Conteneur des paramètre de chaque étape pour chaque ordre. Ordre general = -1
	public class ProcessStepParamsMgr
	{
        // Dictionnaire des paramètres proprement dit
        public ProcessStepParamsOrderDictionary OrdersStepParams = new ProcessStepParamsOrderDictionary();
        public void Clear()
        {
            OrdersStepParams.Clear();
        }
        /// <summary>
        /// Returns false without change when the order or the step is absent; the order dictionary
        /// itself stays even when it becomes empty.
        /// </summary>
        public bool Remove(ERallazoProcessStep step,int order_id = -1)
        {
            if (OrdersStepParams.ContainsKey(order_id) == false)
                return false;
            if (OrdersStepParams[order_id].ContainsKey(step) == false)
                return false;
            OrdersStepParams[order_id].Remove(step);
            return true;
        }

        public bool ContainsKey(ERallazoProcessStep step)
        {
            // Checks only the general -1 entry; per-order steps are tested with
            // this[order].ContainsKey.
            return OrdersStepParams.ContainsKey(-1) && this[-1].ContainsKey(step);
        }
        public bool ContainsKey(int order_id)
        {
            return OrdersStepParams.ContainsKey(order_id);
        }
        /// <summary>
        /// For a new id, the passed dictionary object itself is stored, so later changes to it show
        /// up here. For an existing id, its entries are copied in one by one, replacing matching
        /// steps and leaving other steps in place. For example, merging {Crop} into an order
        /// holding {Geometry, Crop} keeps Geometry and swaps Crop.
        /// </summary>
        public void Set(int id, ProcessStepParamsDictionary dicParams)
        {
            if (OrdersStepParams.ContainsKey(id) == false)
            {
                OrdersStepParams.Add(id, dicParams);
            }
            else
            {
                foreach (ERallazoProcessStep key in dicParams.Keys)
                {
                    if (OrdersStepParams[id].ContainsKey(key) == false)
                    {
                        OrdersStepParams[id].Add(key, dicParams[key]);
                    }
                    else
                        OrdersStepParams[id][key] = dicParams[key];
                }
            }
        }
        public void Set(ERallazoProcessStep step, ProcessStepParams param)
        {
            Set(step, param, -1);
        }
        public void Set(ERallazoProcessStep step, ProcessStepParams param, int order_id)
        {
            if (OrdersStepParams.ContainsKey(order_id) == false)
            {
                ProcessStepParamsDictionary dicStepParams = new ProcessStepParamsDictionary();
                OrdersStepParams.Add(order_id, dicStepParams);
            }
            OrdersStepParams[order_id].Set(step, param);
        }

        /// <summary>
        /// With create false, a missing order gives null; with create true, an empty dictionary is
        /// stored for it first and returned, so edits go straight into the manager.
        /// </summary>
        public ProcessStepParamsDictionary  Get(int order, bool create=false)
        {
            if (ContainsKey(order) == false)
            {
                if (create == false)
                { 
                   return null;
                }
                Set(order, new ProcessStepParamsDictionary());
            }
            return this[order];
        }

        public ProcessStepParamsDictionary this[int order]
        {
            get { return OrdersStepParams[order]; }
            set { OrdersStepParams[order] = value; }
        }
        public ProcessStepParams this[ERallazoProcessStep stepId]
        {
            get 
            {
                // A step missing from the general dictionary reads as null instead of throwing,
                // and ProcessParams_Echelle's typed properties depend on that.
                if(OrdersStepParams[-1].ContainsKey(stepId) == false)
                    return null;
                return OrdersStepParams[-1][stepId]; 
            }
            set 
            { 
                // Upserts into the general dictionary, so assigning a step that is not yet present
                // adds it.
                OrdersStepParams[-1].Set(stepId, value); 
            }
        }


        /// <summary>
        /// Takes the greatest status value seen, so this relies on the numeric order of ERallazoStatus
        /// running from better to worse.
        /// </summary>
        public ERallazoStatus GetStatus()
        {
            // Starting at Complete means a manager with no entries at all reports Complete.
            ERallazoStatus status = ERallazoStatus.Complete;
            foreach (int key in OrdersStepParams.Keys)
            {
                foreach (ERallazoProcessStep step in OrdersStepParams[key].Keys)
                {
                    ERallazoStatus res = this.GetStatus(step, key);
                    if (res > status)
                        status = res;
                }
            }
            return status;
        }
        public ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            return GetStatus(step, -1);
        }
        public ERallazoStatus GetStatus(ERallazoProcessStep step, int order_id)
        {
            // Unknown covers both a missing order and, through the dictionary's GetStatus, a
            // missing step.
            if (OrdersStepParams.ContainsKey(order_id))
                return OrdersStepParams[order_id].GetStatus(step);
            return ERallazoStatus.Unknown;
        }

        /// <summary>
        /// The copy gets a new dictionary per order from ProcessStepParamsDictionary.Duplicate, so
        /// adding or removing steps in one manager does not affect the other.
        /// </summary>
        public ProcessStepParamsMgr Duplicate()
        {
            ProcessStepParamsMgr dup = new ProcessStepParamsMgr();
            foreach (int key in OrdersStepParams.Keys)
            {
                dup.OrdersStepParams.Add(key, OrdersStepParams[key].Duplicate());
            }
            return dup;
        }

        public bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool res = true;
            try
            {
                // StepsParams
                XmlNode nodeStepParams = RallazoXmlTools.FindNode(p_xmlRootNode, "ProcessStepParams",true);
                // The write passes true to FindNode and the read passes false; a null node ends
                // either call with false.
                if (nodeStepParams == null)
                    return false;
                RallazoXmlTools.SetAttribute(nodeStepParams, "Version", "1.0", true);

                foreach (int key in OrdersStepParams.Keys)
                {
                    // Each order gets its own child node, named by OrderIdentifier.Generate from
                    // the order id, and XmlRead turns the name back with OrderIdentifier.GetIndex.
                    XmlNode nodeOrder = RallazoXmlTools.FindNode(nodeStepParams, OrderIdentifier.Generate(key), true);
                    if (OrdersStepParams[key].XmlWrite(nodeOrder) == false)
                        res = false;
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessStepParamsMgr", e.Message), LogLevel.Basic, false);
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
                XmlNode nodeStepParams = RallazoXmlTools.FindNode(p_node, "ProcessStepParams",false);
                if (nodeStepParams == null)
                    return false;
                
                RallazoXmlTools.ReadAttribute(nodeStepParams, "Version", out version);
                if (version >= 0)
                {
                    // Ordres
                    foreach (XmlNode nodeOrder in nodeStepParams.ChildNodes)
                    {
                        // A child whose dictionary fails to read is skipped and marks the result
                        // false. The others are merged in through Set, so loading into a non-empty
                        // manager keeps steps the file does not mention.
                        ProcessStepParamsDictionary dicStepOrder = new ProcessStepParamsDictionary();
                        if (dicStepOrder.XmlRead(nodeOrder) == false)
                        {
                            res = false;
                            continue;
                        }
                        int order_id = OrderIdentifier.GetIndex(nodeOrder.Name);
                        Set(order_id, dicStepOrder);
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.Message), LogLevel.Basic, false);
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.StackTrace), LogLevel.Expert, false);
                return false;
            }
            return res;
        }

    }
}
