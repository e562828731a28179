/*
 * Models an enumerated device property: a list of selectable items, each with a display name,
 * description, protocol command and identifier, plus a selected position in that list. The YAML
 * reader fills Values from a "Values" sequence and then selects an item by the "value" attribute,
 * while XML persistence stores only the selected index. Incoming reply or order messages change
 * the selection by matching the message value against item commands. The selected item's command
 * is what goes out in FITS keys, ORDER attribute values and REPLY frames. SelectedIndex is the
 * only selection state, and SelectedItem, Selection and Description are all derived from it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using YamlDotNet.Serialization;
using YamlDotNet.RepresentationModel;

using FITS;
using USIS.Message;
using USIS.Resources;
using USIS.Tools;
using USIS.Property.Base;

namespace USIS.Property
{
    /// <summary>
    /// One selectable choice of an enumerator, built from a single YAML mapping under the
    /// property's "Values" sequence.
    /// </summary>
    public class USIS_EnumeratorItem
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string Command { get; set; } = "";
        public string Identifier { get; set; } = "";

        public override string ToString()
        {
            return Name + ": " + Description;
        }

        /// <summary>
        /// Returns false only when "name" is missing, which makes the enumerator skip the item.
        /// Description keeps its default "" when absent, and Identifier is reset to "".
        /// </summary>
        public bool Read(YamlMappingNode node)
        {
            if (!USIS_PropertyReader.ReadAttribute(node, "name", out string name))
            {
                return false;
            }
            this.Name = name;

            if (USIS_PropertyReader.ReadAttribute(node, "description", out string description))
            {
                this.Description = description;
            }

            if (USIS_PropertyReader.ReadAttribute(node, "command", out string command))
            {
                this.Command = command;
            }
            else
            {
                // The protocol command defaults to the display name, so {name: Fast} yields
                // Command "Fast".
                this.Command = this.Name;
            }
            if (USIS_PropertyReader.ReadAttribute(node, "identifier", out string identifier))
            {
                this.Identifier = identifier;
            }
            else
            {
                this.Identifier = "";
            }


            return true;
        }
    }

    public class USIS_Enumerator : USIS_Property
    {
        /// <summary>
        /// Get the enumerator item corresponding to the current selection
        /// If there is no selection the method will return null
        /// </summary>
        public USIS_EnumeratorItem SelectedItem
        {
            get
            {
                // The default -1 and any index past the end of Values both mean nothing is
                // selected.
                if ((SelectedIndex < 0) || (SelectedIndex >= Values.Count))
                {
                    return null;
                }
                return Values[SelectedIndex];
            }
            set
            {
                // Matches by display Name and takes the first hit when names repeat. When no item
                // matches, the previous selection is kept.
                for (int index = 0; index < Values.Count; index++)
                {
                    if (Values[index].Name == value.Name)
                    {
                        SelectedIndex = index;
                        return;
                    }
                }
            }
        }        

        /// <summary>
        /// When an item is selected, the UI shows that item's description; otherwise it shows the
        /// property's own description.
        /// </summary>
        public override string Description
        {
            get
            {
                if (SelectedItem != null)
                {
                    return SelectedItem?.Description;
                }
                return base.Description;
            }

            set => base.Description = value;
        }

        /// <summary>
        /// Protocol-side view of the selection: the selected item's Command, or null when nothing
        /// is selected. The setter matches by Command and ignores unknown values, and Update
        /// depends on that.
        /// </summary>
        public string Selection
        {
            get
            {
                return SelectedItem?.Command;
            }
            set
            {
                for (int index = 0; index < Values.Count; index++)
                {
                    if (Values[index].Command == value)
                    {
                        SelectedIndex = index;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// -1 means no selection. It is an index into Values, so it is only meaningful while the
        /// item order is unchanged.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;

        public IList<USIS_EnumeratorItem> Values = new List<USIS_EnumeratorItem>();

        /// <summary>
        /// USIS_Enumerator constructor
        /// </summary>
        public USIS_Enumerator() : base(USIS_PropertyDataType.Enumerator)
        { }

        public override string ToString()
        {
            return base.ToString() + " " + Selection;
        }

        public override string Summary()
        {
            return base.Summary() + " " + (IsDefinedInAcqusitionSequence ? Selection : UsisStrings.ParamUndefined);
        }

        /// <summary>
        /// Check if the passed value can be assigned to this property
        /// </summary>
        public override bool IsValidValue(string value)
        {
            // True only when the value equals the command of the current selection, not when it
            // names any other item in Values.
            return (Selection == value);
        }

        public override USIS_Property CreateInstance()
        {
            return new USIS_Enumerator();
        }

        /// <summary>
        /// Copies the base fields, then copies the index and appends the source's item objects
        /// without clearing Values. Because the items are class instances, both enumerators share
        /// the same objects. Clone starts from an empty instance, so the result mirrors the source.
        /// </summary>
        public override void CopyFrom(USIS_Property property)
        {
            base.CopyFrom(property);

            // A source of another property kind contributes only the base fields.
            if (!(property is USIS_Enumerator))
            {
                return;
            }

            USIS_Enumerator item = (USIS_Enumerator)property;
            this.SelectedIndex = item.SelectedIndex;
            foreach (USIS_EnumeratorItem p in item.Values)
            {
                this.Values.Add(p);
            }
        }

        public override bool GetFitsKey(out FitsKey fit_key)
        {
            if (!base.GetFitsKey(out fit_key))
            {
                return false;
            }

            // The FITS value is the selected command, which is null when nothing is selected.
            fit_key.KEYVAL_STR = Selection;

            return true;
        }

        /// <summary>
        /// The base check rejects messages addressed to another property, and an unchanged value
        /// returns false with no event. After the assignment, the second comparison shows whether
        /// any command matched. Example with commands "A" and "B" and "A" selected: "B" moves the
        /// index to 1, raises DataUpdated and returns true, while "C" leaves "A" selected and
        /// returns false.
        /// </summary>
        public override bool Update(USIS_ReplyMessage message)
        {
            if(!base.Update(message))
            {
                return false;
            }

            if(Selection == message.Value)
            {
                // Do nothing if value is unchanged
                return false;
            }
            Selection = message.Value;

            if (Selection == message.Value)
            {
                NotifyDataUpdated();
                return true;
            }

            return false;
        }

        public override void Update(USIS_Property property)
        {
            base.Update(property);
            // The argument must be a USIS_Enumerator, because the cast throws otherwise. Only the
            // index is copied, so both objects need the same item order.
            SelectedIndex = ((USIS_Enumerator)property).SelectedIndex;
        }

        /// <summary>
        /// Get the property attribute value to send in ORDER message
        /// </summary>
        /// <param name="attribute">Property attribute</param>
        public override string GetAttributeValue(EUSIS_Attribute attribute)
        {
            string result = "";
            switch (attribute)
            {
                case EUSIS_Attribute.Value:
                    // An empty string is sent when nothing is selected.
                    if (SelectedItem != null)
                        result = SelectedItem.Command;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Get the property attribute value as to be displayed in the UI
        /// </summary>
        /// <param name="attribute">Property attribute</param>
        public override string GetAttributeValueUiName(EUSIS_Attribute attribute)
        {
            string result = "";
            switch (attribute)
            {
                // The UI shows the item's Name rather than its Command, and gets null when nothing
                // is selected.
                case EUSIS_Attribute.Value: result = SelectedItem?.Name; break;
            }
            return result;
        }

        /// <summary>
        /// Format a byte[] to be sent as REPLY message body
        /// </summary>
        public override byte[] GetAnswerFrameBytes(EUSIS_Command command, EUSIS_Attribute attribute, string error_code, EUSIS_Status status = EUSIS_Status.Ok)
        {
            // Nothing selected answers an empty value.
            return USIS_ReplyMessage.Create(command, UsisName, attribute, error_code, status, Selection ?? "").GetFrameBytes();

        }

        public override bool Read(YamlMappingNode node)
        {
            if(!base.Read(node))
            {
                return false;
            }

            // Each entry must be a mapping inside a sequence, because the casts throw on other
            // shapes and this method does not catch them. Entries without a name are skipped, so
            // indices follow only the items that were kept.
            if (node.Children.ContainsKey("Values"))
            {
                foreach (YamlNode item in (YamlSequenceNode)node.Children["Values"])
                {
                    YamlMappingNode node_value = (YamlMappingNode)item;
                    USIS_EnumeratorItem enum_item = new USIS_EnumeratorItem();
                    if (enum_item.Read(node_value))
                    {
                        Values.Add(enum_item);
                    }
                }
            }

            // This runs after Values is filled so the Selection setter can find the item. The
            // value is matched against commands, not names.
            if (USIS_PropertyReader.ReadAttribute(node, "value", out string value))
            {
                Selection = value;
            }

            return true;
        }

        public override bool Write(XmlNode node)
        {
            if (!base.Write(node, out XmlNode node_value))
            {
                return false;
            }
            // Associate file version
            UsisXml.AddAttribute(node_value, "EnumeratorVersion", "1");

            // Only the index is persisted, because the item list itself always comes from the YAML
            // definition.
            UsisXml.AddAttribute(node_value, "SelectedIndex", SelectedIndex.ToString());

            return true;
        }

        public override bool Read(XmlNode node)
        {
            if (!base.Read(node, out XmlNode node_property))
            {
                return false;
            }

            bool result = true;
            UsisXml.ReadAttribute(node_property, "EnumeratorVersion", out int version);

            // A missing or non-integer SelectedIndex returns false and keeps the current
            // selection.
            if (UsisXml.ReadAttribute(node_property, "SelectedIndex", out int value))
            {
                SelectedIndex = value;
            }
            else
            {
                result = false;
            }

            return result;
        }
    }
}
