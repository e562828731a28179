/*
 * Holds the status of one tracked element in a process-status tree: its type, its id, a status
 * value and the time of its last update. The constructors chain, so each overload sets type and id
 * first, then status, then time. Update and ResetStatus change the values in place, and Compare
 * matches elements by type and id. WriteXml and ReadXml store the leaf as a Status_Leaf child node
 * and report failure through their return value instead of throwing.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;
using System;
using System.Xml;

namespace MilaVio.Observation.Process.Status
{
    public class ProcessStatusLeaf : ProcessStatusElement
    {
        public Object ElementId { get; set; }

        /// <summary>
        /// Created here so the constructors can assign its Value instead of replacing the object.
        /// </summary>
        public ProcessStatusType ElementType { get; set; } = new ProcessStatusType();

        public bool IsLeaf { get { return true; } }

        public RallazoStatus STATUS { get; set; } = new RallazoStatus();

        public DateTime LAST_UPDATE { get; set; }

        public ProcessStatusLeaf()
        {
        }

        public ProcessStatusLeaf(EProcessStatusType element_type, Object element_id) : this()
        {
            ElementType.Value = element_type;
            ElementId = element_id;
        }

        public ProcessStatusLeaf(EProcessStatusType element_type, Object element_id, ERallazoStatus status): this(element_type, element_id)
        {
            STATUS = new RallazoStatus(status);
        }

        public ProcessStatusLeaf(EProcessStatusType element_type, Object element_id, ERallazoStatus status, DateTime dateTime) : this(element_type, element_id, status)
        {
            LAST_UPDATE = dateTime;
        }

        public override string ToString()
        {
            return ElementType.ToString() + " " + ElementId.ToString() + " : " + STATUS.Name() + " " + LAST_UPDATE.ToShortTimeString();
        }

        public void ResetStatus()
        {
            // Resetting means status Unknown and the default zero-tick time.
            Update(ERallazoStatus.Unknown, default(DateTime));
        }

        public void Update(ERallazoStatus status, DateTime date)
        {
            STATUS.Value = status;
            LAST_UPDATE = date;
        }

        public bool Compare(ProcessStatusElement element)
        {
            // Both the type and the id must match; the id is compared with Equals, so two boxed
            // ints holding 3 count as equal.
            if (this.ElementType == element.ElementType && this.ElementId.Equals(element.ElementId))
                return true;

            return false;
        }

        public ProcessStatusElement Duplicate(bool include_children)
        {
            ProcessStatusLeaf new_leaf = new ProcessStatusLeaf();

            new_leaf.ElementType = ElementType;
            new_leaf.ElementId = ElementId;

            // The copy keeps its own RallazoStatus with the value copied, so a later Update on the
            // duplicate leaves this leaf's status unchanged.
            new_leaf.STATUS.Value = STATUS.Value;

            new_leaf.LAST_UPDATE = LAST_UPDATE;

            return new_leaf;
        }

        public bool WriteXml(XmlNode node)
        {
            bool success = true;

            try
            {
                // Construct node
                XmlNode child_node = RallazoXmlTools.AddNode(node, "Status_Leaf");

                // Write version
                RallazoXmlTools.SetAttribute(child_node, "Version", "1.0");

                // Write id
                ProcessStatusCommon.WriteXml_TypeAndId(child_node, ElementType, ElementId);

                // Write values
                RallazoXmlTools.SetAttribute(child_node, "Status", STATUS.EnumName);
                // The time is stored as its tick count, so a reset leaf writes "0"; ReadXml
                // rebuilds it with new DateTime(ticks).
                RallazoXmlTools.SetAttribute(child_node, "Update_time", LAST_UPDATE.Ticks.ToString());
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlWrite_Error, "ProcessStatusLeaf", e.Message), LogLevel.Basic);
                return false;
            }

            return success;
        }

        public bool ReadXml(XmlNode node)
        {
            bool success = true;

            try
            {
                // Find node
                XmlNode child_node = RallazoXmlTools.FindNode(node, "Status_Leaf");

                // Read version
                double version;
                RallazoXmlTools.ReadAttribute(child_node, "Version", out version);

                // Read id
                ProcessStatusType element_type = ElementType;
                // These are seeded with the current values and passed by ref. They are copied back
                // only when the common reader succeeds; otherwise the leaf keeps its old type and
                // id and the result becomes false.
                Object element_id = ElementId;
                if (ProcessStatusCommon.ReadXml(child_node, ref element_type, ref element_id))
                {
                    ElementType = element_type;
                    ElementId = element_id;
                }
                else
                    success = false;

                // Read values
                string value;

                // A missing Status attribute is only logged, and the field keeps its previous
                // value.
                if (!RallazoXmlTools.ReadAttribute(child_node, "Status", out value))
                    RallazoLogger.LogError(String.Format(RallazoStrings.XmlReadAttribute_Error, "Status"), LogLevel.Basic);
                else
                    STATUS.EnumName = value;

                // A non-numeric value or a tick count outside the DateTime range throws here and
                // is caught below, so the whole read returns false.
                if (!RallazoXmlTools.ReadAttribute(child_node, "Update_time", out value))
                    RallazoLogger.LogError(String.Format(RallazoStrings.XmlReadAttribute_Error, "Update_time"), LogLevel.Basic);
                else
                    LAST_UPDATE = new DateTime(Int64.Parse(value));
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlRead_Error, "ProcessStatusLeaf", e.Message), LogLevel.Basic);
                return false;
            }

            return success;
        }

        /// <summary>
        /// Returns the leaf's own status object, not a copy, so setting its Value changes this
        /// leaf.
        /// </summary>
        public RallazoStatus GetStatus()
        {
            return STATUS;
        }
    }
}
