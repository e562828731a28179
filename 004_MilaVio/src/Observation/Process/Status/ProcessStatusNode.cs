/*
 * Builds and queries a tree of process status elements: each ProcessStatusNode has a type and an
 * id, and keeps its children (inner nodes or ProcessStatusLeaf values) in insertion order, keyed
 * by id. Callers address a leaf by a chain of ids, one per level, which GetStatus and Update
 * consume by recursing with the remaining chain. LookForFirst and LookForLast return a
 * single-branch copy of the path to a matching leaf, and FillStatus takes such a path and sets
 * leaves from its end onward. WriteXml and ReadXml store the tree under Status_Node elements
 * through ProcessStatusCommon.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;

namespace MilaVio.Observation.Process.Status
{
    public class ProcessStatusNode : ProcessStatusElement
    {
        // Specific constructor
        public static ProcessStatusNode CreateImageNode(int image_count)
        {
            // Creates a default node, Image type with id 0, holding leaves keyed 1 to image_count;
            // a count of 0 or less leaves it empty.
            var node = new ProcessStatusNode();

            for (var numImage = 1; numImage <= image_count; numImage++)
                node.AddChild(numImage, new ProcessStatusLeaf(EProcessStatusType.Image, numImage));

            return node;
        }

        // Data

        public object ElementId { get; set; }
        /// <summary>
        /// A default node reports the Image type until a constructor or ReadXml sets it.
        /// </summary>
        public ProcessStatusType ElementType { get; set; } = new ProcessStatusType();
        /// <summary>
        /// Children are iterated in insertion order throughout, which fixes the traversal order
        /// used by status folding, searches and FillStatus.
        /// </summary>
        public StatusNodeOrderDictionary Children = new StatusNodeOrderDictionary();
        /// <summary>
        /// Always false for a node; code walking Children checks it to tell nodes from leaves
        /// before casting.
        /// </summary>
        public bool IsLeaf
        {
            get { return false; }
        }
        /// <summary>
        /// Typed wrapper over OrderedDictionary: keys are arbitrary objects compared with Equals,
        /// values keep insertion order, Add throws on a duplicate or null key, the getter returns
        /// null for an absent key, and the setter adds a missing key.
        /// </summary>
        public class StatusNodeOrderDictionary
        {
            public bool ContainsKey(object id)
            {
                return m_dictionary.Contains(id);
            }

            public ProcessStatusElement this[object key]
            {
                get { return (ProcessStatusElement)m_dictionary[key]; }
                set { m_dictionary[key] = value; }
            }

            public void Add(object id, ProcessStatusElement obj)
            {
                m_dictionary.Add(id, obj);
            }

            public void Clear()
            {
                m_dictionary.Clear();
            }

            public ICollection Keys
            {
                get { return m_dictionary.Keys; }
            }

            public ICollection Values
            {
                get { return m_dictionary.Values; }
            }

            public int Count
            {
                get { return m_dictionary.Count; }
            }

            public void Remove(object id)
            {
                m_dictionary.Remove(id);
            }

            /// <summary>
            /// First child in insertion order, or null when there are none.
            /// </summary>
            public ProcessStatusElement FirstChild
            {
                get
                {
                    foreach (var child in m_dictionary.Values)
                        return (ProcessStatusElement)child;
                    return null;
                }
            }

            private OrderedDictionary m_dictionary = new OrderedDictionary();
        }

        // Constructor

        public ProcessStatusNode()
            : this(EProcessStatusType.Image, 0)
        {
        }

        public ProcessStatusNode(EProcessStatusType element_type, object element_id)
        {
            ElementType.Value = element_type;
            ElementId = element_id;
        }

        /// <summary>
        /// Creates the node and adds a single child under child_identifier.
        /// </summary>
        public ProcessStatusNode(EProcessStatusType element_type, object element_identifier, object child_identifier, ProcessStatusElement child)
            : this(element_type, element_identifier)
        {
            AddChild(child_identifier, child);
        }

        // Methods

        public override string ToString()
        {
            return ElementType.ToString() + " " + ElementId.ToString();
        }

        /// <summary>
        /// Overload picked for leaf arguments; like the general AddChild it replaces a child with
        /// the same id instead of throwing.
        /// </summary>
        public void AddChild(object id, ProcessStatusLeaf leaf)
        {
            if (Children.ContainsKey(id))
                Children[id] = leaf;
            else
                Children.Add(id, leaf);
        }

        /// <summary>
        /// Discards every existing child, with its status, and rebuilds image leaves numbered from
        /// 1, so 3 gives images 1, 2 and 3.
        /// </summary>
        public void InitWithImageLeaf(int image_count)
        {
            Children.Clear();

            for (var numImage = 1; numImage <= image_count; numImage++)
                AddChild(numImage, new ProcessStatusLeaf(EProcessStatusType.Image, numImage));
        }



        /// <summary>
        /// Returns null for an unknown id; the placeholder node GetChild produces on a miss is
        /// dropped.
        /// </summary>
        public ProcessStatusElement this[object o]
        {
            get
            {
                ProcessStatusElement child;
                if (GetChild(o, out child))
                    return child;
                return null;
            }
        }

        /// <summary>
        /// Copies type and id by reference, so the clone shares the ProcessStatusType object, and
        /// copies children through their own Duplicate only when include_children is true; false
        /// yields an empty shell used to build search paths. An exception is logged and the partly
        /// filled clone is still returned.
        /// </summary>
        public virtual ProcessStatusElement Duplicate(bool include_children = true)
        {
            var clone = new ProcessStatusNode();
            try
            {
                clone.ElementType = ElementType;
                clone.ElementId = ElementId;

                if (include_children)
                    foreach (var key in Children.Keys)
                        clone.Children.Add(key, Children[key].Duplicate(include_children));
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(e.Message);
            }

            return clone;
        }

        public ProcessStatusNode Clone()
        {
            return Duplicate() as ProcessStatusNode;
        }

        /// <summary>
        /// Same as Clone, but the copy carries the given id.
        /// </summary>
        public ProcessStatusNode Clone(object id)
        {
            var clone = Duplicate() as ProcessStatusNode;
            clone.ElementId = id;
            return clone;
        }

        /// <summary>
        /// Every child key is cast to BasketId, so children must be keyed by basket; null keys and
        /// leaves are skipped. A child node whose basket is in the array is refilled with one image
        /// leaf per file, e.g. a 4-file basket gets images 1 to 4, dropping any status it held.
        /// </summary>
        public ProcessStatusNode CloneFillingImage(object new_id, RallazoBasketArray baskets)
        {
            var node = Clone(new_id);

            foreach (BasketId basket_id in node.Children.Keys)
                if (basket_id != null && baskets.ContainsKey(basket_id) && !node.Children[basket_id].IsLeaf)
                    ((ProcessStatusNode)node.Children[basket_id]).InitWithImageLeaf(baskets[basket_id].Count);

            return node;
        }

        /// <summary>
        /// Only Basket nodes are handled; any other type returns false unchanged. Children stay
        /// when their int keys are exactly 1..nb_image, otherwise they are rebuilt as fresh leaves:
        /// keys {1,2,3} stay for nb_image 3, are rebuilt for 4 because image 4 is missing, and for
        /// 2 because 3 is out of range. Keys must be ints or the loop cast throws.
        /// </summary>
        public bool FillBasketWithImages(int nb_image)
        {
            if (ElementType.Value != EProcessStatusType.Basket)
                return false;

            var found = false;
            foreach (int value in Children.Keys)
                if (value < 1 || value > nb_image)
                {
                    found = true;
                    break;
                }

            if (!found)
                for (var i = 1; i <= nb_image; i++)
                    if (!Children.ContainsKey(i))
                    {
                        found = true;
                        break;
                    }

            if (found)
            {
                Children.Clear();
                for (var i = 1; i <= nb_image; i++)
                    AddChild(i, new ProcessStatusLeaf(EProcessStatusType.Image, i));
            }

            return true;
        }

        /// <summary>
        /// On a miss the out value is a fresh empty node, not null, so callers must check the
        /// return value.
        /// </summary>
        private bool GetChild(object identifier, out ProcessStatusElement child)
        {
            if (Children.ContainsKey(identifier))
            {
                child = Children[identifier];
                return true;
            }
            child = new ProcessStatusNode();
            return false;
        }

        public void AddChild(object identifier, ProcessStatusElement child)
        {
            if (Children.ContainsKey(identifier))
                Children[identifier] = child;
            else
                Children.Add(identifier, child);
        }

        /// <summary>
        /// An empty node is Unknown; otherwise the result starts at Complete and is evolved by
        /// every child's status in order.
        /// </summary>
        public RallazoStatus GetStatus()
        {
            var status = new RallazoStatus(ERallazoStatus.Complete);

            if (Children.Count == 0)
            {
                status.Value = ERallazoStatus.Unknown;
            }
            else
            {
                foreach (ProcessStatusElement element in Children.Values)
                {
                    ERallazoStatus child_status = element.GetStatus();

                    status.Evolve(child_status);
                }
            }

            return status;
        }

        /// <summary>
        /// Status seen from the element named by chain_id. An empty chain gives the whole node's
        /// status, and an unknown first id gives Unknown. Children are folded in order up to and
        /// including the target, so later siblings are ignored, and an earlier sibling at or above
        /// Missing in enum order makes the result Unknown. Each non-leaf child is queried with the
        /// rest of the chain. For images 1, 2, 3 with chain [2], images 1 and 2 are folded and 3 is
        /// skipped.
        /// </summary>
        public ERallazoStatus GetStatus(List<object> chain_id)
        {
            if (chain_id.Count == 0)
                return (ERallazoStatus)GetStatus();

            if (!Children.ContainsKey(chain_id[0]))
                return ERallazoStatus.Unknown;

            var status = new RallazoStatus(ERallazoStatus.Complete);
            foreach (ProcessStatusElement element in Children.Values)
            {
                ERallazoStatus child_status;

                if (element.IsLeaf)
                {
                    child_status = ((ProcessStatusLeaf)element).GetStatus();

                    if (!chain_id[0].Equals(element.ElementId) && child_status >= ERallazoStatus.Missing)
                    {
                        status.Value = ERallazoStatus.Unknown;
                        break;
                    }

                    // Evolve returning true ends the fold early.
                    if (status.Evolve(child_status))
                        break;
                }
                else
                {
                    var child_node = element as ProcessStatusNode;
                    var child_chain_id = new List<object>(chain_id.Count - 1);
                    for (var i = 1; i < chain_id.Count; i++)
                        child_chain_id.Add(chain_id[i]);

                    child_status = child_node.GetStatus(child_chain_id);
                    if (!chain_id[0].Equals(element.ElementId) && child_status >= ERallazoStatus.Missing)
                    {
                        status.Value = ERallazoStatus.Unknown;
                        break;
                    }

                    if (status.Evolve(child_status))
                        break;
                }

                if (chain_id[0].Equals(element.ElementId))
                    break;
            }

            return (ERallazoStatus)status;
        }

        /// <summary>
        /// Recurses so every leaf of the subtree is reset.
        /// </summary>
        public void ResetStatus()
        {
            foreach (ProcessStatusElement child in Children.Values)
                child.ResetStatus();
        }

        /// <summary>
        /// Marks this call as the top level, the only level where siblings after the target are
        /// reset.
        /// </summary>
        public bool Update(List<object> chain_id, ERallazoStatus status, DateTime date, bool reset)
        {
            return Update(chain_id, status, date, reset, true);
        }

        /// <summary>
        /// The first chain id must be a direct child, else false; an empty chain throws inside, is
        /// logged and returns false. A matching leaf takes status and date and ignores any
        /// remaining ids, while a matching node recurses with the rest of the chain. Below the top
        /// level it returns right after the match; at the top it keeps looping, so with reset set
        /// each later sibling is reset. Chain [B, 3] under baskets A, B, C updates image 3 of B and
        /// resets C, but not images after 3 in B.
        /// </summary>
        private bool Update(List<object> chain_id, ERallazoStatus status, DateTime date, bool reset, bool first_iteration)
        {
            try
            {
                if (!Children.ContainsKey(chain_id[0]))
                {
                    return false;
                }
                var id = chain_id[0];
                var success = true;
                var found = false;
                foreach (var target_id in Children.Keys)
                {
                    if (target_id.Equals(id))
                    {
                        found = true;

                        if (Children[target_id].IsLeaf)
                        {
                            ((ProcessStatusLeaf)Children[target_id]).Update(status, date);
                        }
                        else
                        {
                            var new_id_list = new List<object>(chain_id.Count - 1);
                            for (var numChain = 1; numChain < chain_id.Count; numChain += 1)
                                new_id_list.Add(chain_id[numChain]);
                            if (!((ProcessStatusNode)Children[target_id]).Update(new_id_list, status, date, reset, false))
                                success = false;
                        }

                        if (first_iteration)
                            continue;

                        return success;
                    }

                    if (found && reset && first_iteration)
                        Children[target_id].ResetStatus();
                }
                return success;
            }
            catch (Exception e)
            {
                var chain_id_text = "";
                foreach (var id in chain_id)
                    chain_id_text += id.ToString();
                RallazoLogger.LogError("Failure while updating status " + chain_id_text + " : " + e.Message);
                return false;
            }

        }

        /// <summary>
        /// Depth-first search in child order for the first leaf whose status equals status. On
        /// success tree is a single-branch copy in which each ancestor is a childless Duplicate
        /// holding only the next element of the path, ending in a childless copy of the leaf. On
        /// failure tree is an empty placeholder node.
        /// </summary>
        public bool LookForFirst(ERallazoStatus status, out ProcessStatusElement tree)
        {
            foreach (ProcessStatusElement child in Children.Values)
            {
                // Content is a leaf
                if (child.IsLeaf)
                {
                    if (child.GetStatus().Value == status)
                    {
                        var leaf = child as ProcessStatusLeaf;
                        tree = Duplicate(false);
                        (tree as ProcessStatusNode).AddChild(leaf.ElementId, leaf.Duplicate(false));

                        return true;
                    }

                    continue;
                }

                ProcessStatusElement child_tree;
                if ((child as ProcessStatusNode).LookForFirst(status, out child_tree))
                {
                    // First node
                    tree = Duplicate(false);
                    (tree as ProcessStatusNode).AddChild(child_tree.ElementId, child_tree);
                    return true;
                }
            }

            tree = new ProcessStatusNode();
            return false;
        }

        /// <summary>
        /// Walks children in order, keeping the path to the last match, and stops at the first
        /// child that yields no match. With images Complete, Complete, Missing, Complete and status
        /// Complete, the path ends at image 2. A node child that returns a match does not stop the
        /// walk even if its own run ended early, so a later sibling can replace the path. If the
        /// first child does not match, the result is false with an empty node.
        /// </summary>
        public bool LookForLast(ERallazoStatus status, out ProcessStatusElement tree)
        {
            tree = new ProcessStatusNode();

            var found = false;
            foreach (ProcessStatusElement child in Children.Values)
            {
                if (child.IsLeaf) // Content is a leaf
                {
                    if (child.GetStatus().Value == status)
                    {
                        found = true;

                        var leaf = child as ProcessStatusLeaf;
                        tree = Duplicate(false);
                        (tree as ProcessStatusNode).AddChild(leaf.ElementId, leaf.Duplicate(false));
                    }
                    else
                        break;
                }
                else
                {
                    ProcessStatusElement child_tree;
                    if ((child as ProcessStatusNode).LookForLast(status, out child_tree))
                    {
                        found = true;

                        // First node
                        tree = Duplicate(false);
                        (tree as ProcessStatusNode).AddChild(child_tree.ElementId, child_tree);
                    }
                    else
                        break;
                }
            }

            return found;
        }

        /// <summary>
        /// Status and date of the first leaf in depth-first child order; nodes without leaves are
        /// passed over. When none is found it returns false, a default status and
        /// DateTime.MinValue.
        /// </summary>
        public bool GetFirstStatus(out RallazoStatus status, out DateTime date)
        {
            foreach (ProcessStatusElement child in Children.Values)
                if (child.IsLeaf)
                {
                    var leaf = child as ProcessStatusLeaf;
                    status = leaf.STATUS;
                    date = leaf.LAST_UPDATE;
                    return true;
                }
                else if ((child as ProcessStatusNode).GetFirstStatus(out status, out date))
                    return true;
            status = new RallazoStatus();
            date = new DateTime();
            return false;
        }

        /// <summary>
        /// Matches on type, compared with ==, and on id, compared with Equals; children are not
        /// compared.
        /// </summary>
        public bool Compare(ProcessStatusElement element)
        {
            if (ElementType == element.ElementType && ElementId.Equals(element.ElementId))
                return true;

            return false;
        }

        /// <summary>
        /// Sets status and date on the leaf matched by process_status_element and on every leaf
        /// visited after it in depth-first order; found travels by ref, so once set it stays set
        /// for later siblings and their subtrees. The comparison element is a single-branch path
        /// such as LookForFirst returns: when it matches this node, its first child becomes the
        /// comparison one level down, otherwise descendants get null and are filled only once found
        /// is set. Returns false if any child node fails; leaves never fail.
        /// </summary>
        public bool FillStatus(RallazoStatus status, DateTime date, ref bool found, ProcessStatusElement process_status_element = null)
        {
            var success = true;
            ProcessStatusElement right_child = null;

            // Get child that matches with comparison element
            if (process_status_element != null && Compare(process_status_element) && !IsLeaf)
            {
                var right_node = process_status_element as ProcessStatusNode;
                if (right_node.Children.Count > 0)
                    right_child = right_node.Children.FirstChild;
            }

            // Loop through this node's children
            foreach (ProcessStatusElement child in Children.Values)
            {
                // Element is a leaf
                if (child.IsLeaf)
                {
                    var leaf = child as ProcessStatusLeaf;

                    // Compare with matching leaf
                    if (right_child != null && leaf.Compare(right_child))
                        found = true;

                    if (found)
                        leaf.Update(status.Value, date);
                }
                else // Child is a node
                {
                    var this_node = child as ProcessStatusNode;
                    if (!this_node.FillStatus(status, date, ref found, right_child))
                        success = false;
                }
            }
            return success;
        }
        /// <summary>
        /// Writes the tree under a MainNode root and saves it as filename inside folder only when
        /// the folder exists; otherwise nothing is saved and no error is raised.
        /// </summary>
        public void SaveDevFile(string folder, string filename)
        {
            var doc = RallazoXmlTools.CreateXmlDoc();
            var node = doc.CreateElement("MainNode");
            doc.AppendChild(node);
            this.WriteXml(node);

            var dirproc = new System.IO.DirectoryInfo(folder);
            if (dirproc.Exists)
                doc.Save(dirproc.FullName + @"\" + filename);
        }

        /// <summary>
        /// Appends a Status_Node with Version 1.0 and the type and id attributes, then lets each
        /// child write itself inside it in insertion order. Errors are logged and return false,
        /// possibly after partial output.
        /// </summary>
        public bool WriteXml(XmlNode node)
        {
            var success = true;

            try
            {
                var child = RallazoXmlTools.AddNode(node, "Status_Node");
                RallazoXmlTools.SetAttribute(child, "Version", "1.0");
                ProcessStatusCommon.WriteXml_TypeAndId(child, ElementType, ElementId);
                foreach (var oKey in Children.Keys)
                    Children[oKey].WriteXml(child);
            }
            catch (Exception xcp)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "ProcessStatusNode", xcp.Message));
                return false;
            }

            return success;
        }

        /// <summary>
        /// Reads the Status_Node found under node; if there is none, returns false. Type and id are
        /// applied only when both attributes were read, otherwise the old values stay and the
        /// result is false. Existing children are cleared first; each XML child named Status_Node
        /// becomes a node and any other becomes a leaf, keyed by the id it read. One that fails to
        /// read is dropped while the rest are still read, and a duplicate id makes Add throw, which
        /// is logged and returns false.
        /// </summary>
        public bool ReadXml(XmlNode node)
        {
            var success = true;
            try
            {
                var child = RallazoXmlTools.FindNode(node, "Status_Node", false);
                if (child == null)
                    return false;

                double version;
                RallazoXmlTools.ReadAttribute(child, "Version", out version);
                ProcessStatusType typ = ElementType;
                object id = ElementId;
                var outcome = ProcessStatusCommon.ReadXml(child, ref typ, ref id);
                if (outcome)
                {
                    ElementType = typ;
                    ElementId = id;
                }
                else
                {
                    success = false;
                }

                Children.Clear();
                foreach (XmlNode child_node in child.ChildNodes)
                {
                    ProcessStatusElement element;

                    if (child_node.Name == "Status_Node")
                    {
                        element = new ProcessStatusNode();
                    }
                    else
                    {
                        element = new ProcessStatusLeaf();
                    }

                    if (element.ReadXml(child_node))
                        Children.Add(element.ElementId, element);
                    else
                        success = false;
                }
            }
            catch (Exception xcp)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "ProcessStatusNode", xcp.Message));
                return false;
            }

            return success;

        }
    }


}
