/*
 * Holds an ordered set of sequence items keyed by integer ID, together with a merged set of
 * default device parameters, and saves or loads them as XML. Adding or removing items rebuilds the
 * defaults from every item's device parameters that still have undefined values, then fills camera
 * defaults from the running context. WriteXml and ReadXml carry the sequence node, its defaults
 * and its items, and SaveXml and LoadXml wrap them around one file in the user context folder.
 * Subclasses override CreateInstance and PILOT_TYPE so that Duplicate and the written SequenceType
 * match the concrete class.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using MilaVio.Common.Context;
using MilaVio.Device;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using MilaVio.Sequence.Disk;
using MilaVio.Sequence.Observation;

namespace MilaVio.Sequence
{
    public class RallazoSequence
    {
        /// <summary>
        /// File name that SaveXml and LoadXml combine with the user context folder.
        /// </summary>
        private static readonly string FILENAME="Sequence.xml";
        /// <summary>
        /// Element name of the sequence node; WriteXml, ReadXml and ReadXmlSequenceType all look
        /// for it under the node they are given.
        /// </summary>
        public static readonly string s_xmlHeader = "Sequence";

        /// <summary>
        /// Written as the SequenceType attribute; the base class reports Observation, and
        /// SequenceLibrary reads that attribute back to decide which class to construct on load.
        /// </summary>
        public virtual EnumAcqSourceUserType PILOT_TYPE
        {
            get
            {
                return EnumAcqSourceUserType.Observation;
            }
        }
        public string Name
        {
            get; set;
        }
  
        /// <summary>
        /// Per-device parameters merged from items that still have undefined values;
        /// GenerateDefaultParams rebuilds it and SynchronizeLink uses it to fill those gaps.
        /// </summary>
        public SequenceItem DefaultParams = new SequenceItem();
        /// <summary>
        /// Items keyed by integer ID; RemoveSequenceItem renumbers keys consecutively from 0 and
        /// ReadXml assigns them that way, while SetSeqItems and AddSequenceItem take the key they
        /// are given.
        /// </summary>
        public Dictionary<int, SequenceItem> dicSequence = new Dictionary<int, SequenceItem>();
        public RallazoSequence()
        {
            Name = "";
        }

        /// <summary>
        /// Factory used by Duplicate; a subclass overrides it so the copy has the subclass's type.
        /// </summary>
        public virtual RallazoSequence CreateInstance()
        {
            return new RallazoSequence();
        }

        public virtual RallazoSequence Duplicate()
        {

            // Defaults and every item are duplicated one by one, so the copy shares no
            // SequenceItem with the source and keeps the same keys.
            RallazoSequence output = CreateInstance();
            output.Name = Name;
            output.DefaultParams = DefaultParams.Duplicate();
            output.dicSequence = new Dictionary<int, SequenceItem>(dicSequence.Count);
            foreach (int num in dicSequence.Keys)
                output.dicSequence.Add(num, dicSequence[num].Duplicate());

            return output;
        }

        /// <summary>
        /// Sums each item's own estimate, called with false; an empty sequence yields a zero
        /// TimeSpan.
        /// </summary>
        public TimeSpan GetDurationEstimation()
        {
            TimeSpan duration = new TimeSpan();
            foreach (SequenceItem sItem in dicSequence.Values)
            {
                duration = duration.Add(sItem.GetDurationEstimation(false));
            }
             return duration;
        }

      

        /// <summary>
        /// Inserts or replaces the item under id without checking item.ID and without rebuilding
        /// DefaultParams, unlike AddSequenceItem.
        /// </summary>
        public void SetSeqItems(int id, SequenceItem item)
        {
            if (dicSequence.ContainsKey(id))
            {
                dicSequence[id] = item;
            }
            else
            {
                dicSequence.Add(id, item);
            }

        }
        public void AddSequenceItem(SequenceItem si)
        {
            // Keyed by the item's own ID; Dictionary.Add throws ArgumentException if that ID is
            // already present, so take a fresh ID from GetNewId first.
            dicSequence.Add(si.ID, si);

            GenerateDefaultParams();
        }

        /// <summary>
        /// Rebuilds DefaultParams from scratch: the first item holding undefined parameters for a
        /// device contributes a duplicate of them, and later items for the same device merge their
        /// undefined parameters into it. Fully defined device parameters add nothing, so a sequence
        /// with no undefined values ends with empty defaults.
        /// </summary>
        public void GenerateDefaultParams()
        {
            DefaultParams = new SequenceItem();

            foreach (SequenceItem si in dicSequence.Values)
            {
                foreach (IDeviceParams dProp in si.DicDeviceParams.Values)
                {
                    if (!dProp.HasUndefinedParams) continue;

                    if (!DefaultParams.DicDeviceParams.ContainsKey(dProp.DEVICE_ID))
                    {
                        DefaultParams.SetDeviceParam(dProp.Duplicate());
                    }
                    else
                    {
                        DefaultParams.DicDeviceParams[dProp.DEVICE_ID].MergeUndefinedParams(dProp.Duplicate());
                    }

                }

            }

            // Second pass over the collected devices: camera defaults take their values from the
            // running context's camera parameters, while other device types keep what was merged.
            foreach (DeviceIdentifier devId in DefaultParams.DicDeviceParams.Keys)
            {
                switch (devId.DeviceType)
                {
                    case ERallazoDeviceType.Camera:
                        DefaultParams.DicDeviceParams[devId].SetParamsValues(RallazoRunningContext.Instance.PARAMS_CAMERA);
                         break;
                    case ERallazoDeviceType.Usis:
                        if (!RallazoDeviceContext.Instance.DEVICES.ContainsKey(devId)) continue;
                        break;
                    default:
                        continue;
                }
			}
        }

        /// <summary>
        /// Returns the smallest unused key from 0 upward; keys {0,1,3} (Count 3) give 2 at i=2,
        /// keys {0,1,2} find no gap and return Count, 3, and keys {5} give 0.
        /// </summary>
        public int GetNewId()
        {
            for (int i = 0; i < dicSequence.Count; i++)
            {
                if (!dicSequence.ContainsKey(i)) return i;
            }

            return dicSequence.Count;

        }

        public void RemoveSequenceItem(int id)
        {

            // Removing an absent id leaves the dictionary unchanged but still renumbers the items
            // and rebuilds the defaults.
            dicSequence.Remove(id);
            // The items below move up, so keys and IDs stay 0..n-1 in list order, as the editor's
            // rows, the sequence run and GetNewId read them.
            List<SequenceItem> items = new List<SequenceItem>(dicSequence.Values);
            dicSequence.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                // Each item's ID is rewritten along with its key so AddSequenceItem, which keys by
                // ID, stays consistent; removing 1 from keys 0,1,2 leaves two items numbered 0 and
                // 1.
                items[i].ID = i;
                dicSequence.Add(i, items[i]);
            }
            // Defaults are rebuilt because the removed item may have been the only one
            // contributing a device's undefined parameters.
            GenerateDefaultParams();
        }

        /// <summary>
        /// Devices from DefaultParams come first, then each device used by an item that is not yet
        /// listed; Contains keeps each DeviceIdentifier once, by its equality.
        /// </summary>
        public List<DeviceIdentifier> GetDeviceList()
        {
            var output = new List<DeviceIdentifier>();
            foreach (DeviceIdentifier devId in DefaultParams.DicDeviceParams.Keys)
            {
                output.Add(devId);
            }

            foreach (SequenceItem item in dicSequence.Values)
            {
                foreach (DeviceIdentifier devId in item.GetDeviceList())
                {
                    if (!output.Contains(devId))
                        output.Add(devId);
                }
            }

            return output;
        }

        /// <summary>
        /// Copies DefaultParams into the undefined parameters of every item in dicSequence.
        /// </summary>
        public void SynchronizeLink(SequenceItem source)
        {
            foreach (SequenceItem item in dicSequence.Values)
            {
                item.FillUndefined(DefaultParams);

            }

        }



        /// <summary>
        /// Builds a fresh document through WriteXml, saves it beside the target with a .tmp suffix,
        /// then puts it in place with File.Move. A WriteXml failure returns false before any file
        /// is touched; an exception is logged and also returns false.
        /// </summary>
        public virtual bool SaveXml()
        {
            try
            {

                FileInfo f = new FileInfo(RallazoConfig.INSTANCE.UserContextFolder.FullName + "\\" + FILENAME);
                var xmlDoc = RallazoXmlTools.CreateXmlDoc();
                if (!WriteXml(xmlDoc))
                        return false;

                string tmpName = f.FullName + ".tmp";
                xmlDoc .Save(tmpName);

                // The old file is deleted only once the new content has been written.
                if (f.Exists)
                    f.Delete();
                File.Move(tmpName, f.FullName);
                
                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.SequenceItem_WriteError, e.Message));
            }
            return false;
        }

      
        /// <summary>
        /// Writes the Version, NAME and SequenceType attributes, then DefaultDevicesParams, then
        /// one child under SequenceItems per item. A failing item makes the result false but later
        /// items are still written; an exception is logged and returns false.
        /// </summary>
        public virtual bool WriteXml( XmlNode p_root )
        {
            bool succeed = true;
            try
            {
                var xmlRoot = RallazoXmlTools.FindNode(p_root, s_xmlHeader, true);

                RallazoXmlTools.SetAttribute(xmlRoot, "Version", "1");
                RallazoXmlTools.SetAttribute(xmlRoot, "NAME", Name);
                
                RallazoXmlTools.SetAttribute(xmlRoot, "SequenceType", RallazoEnum<EnumAcqSourceUserType>.GetEnumName(PILOT_TYPE));

                XmlElement nodeDefaultParams = (XmlElement)RallazoXmlTools.AddNode(xmlRoot, "DefaultDevicesParams");
                if (DefaultParams.WriteXml(nodeDefaultParams) == false)
                        succeed = false;

                XmlElement sequenceItemsNode = (XmlElement) RallazoXmlTools.AddNode(xmlRoot, "SequenceItems");
                foreach (SequenceItem item in dicSequence.Values)
                    {
                    XmlElement newItemNode = (XmlElement)RallazoXmlTools.AddNode(sequenceItemsNode, SequenceItem.s_xmlHeader);
                        if (item.WriteXml(newItemNode) == false)
                            succeed = false;
                    }

                return succeed;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_Save_error, e.Message));
            }
            return false;
        }
        /// <summary>
        /// Loads the file named by FILENAME and hands the whole document to ReadXml; a missing or
        /// malformed file throws inside the try, is logged, and yields false.
        /// </summary>
        public virtual bool LoadXml()
        {

            try
            {
                var f = new FileInfo(RallazoConfig.INSTANCE.UserContextFolder.FullName + "\\" + FILENAME);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(f.FullName);

                XmlNode currentNode = xmlDoc;

                return ReadXml(currentNode);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Sequence_Load_error, e.Message));
                return false;
            }

        }
        /// <summary>
        /// Reads only the SequenceType attribute of the sequence node, so a caller can pick the
        /// class before calling ReadXml. The out value starts as Observation, so a node without
        /// SequenceType returns true with Observation; a missing node or an unparsable type returns
        /// false. Enum.TryParse also accepts numeric strings.
        /// </summary>
        public static bool ReadXmlSequenceType(XmlNode p_rootNode, out EnumAcqSourceUserType p_outSequenceType)
        {
            p_outSequenceType = EnumAcqSourceUserType.Observation;

            var xmlRoot = RallazoXmlTools.FindNode(p_rootNode, s_xmlHeader);
            if (xmlRoot == null) return false;

            foreach (XmlAttribute att in xmlRoot.Attributes)
            {
                switch (att.Name)
                {
                    case "Version":
                    {
                        int version;
 						if (int.TryParse(att.Value, out version)==false)
							continue;
                    }
                    break;
                    case "SequenceType":
                        if (!Enum.TryParse(att.Value ,out p_outSequenceType))
                            return false;
                    break;

                }
            }
            return true;


        }

        /// <summary>
        /// Replaces Name (when present), the defaults and the items with the node's contents. The
        /// DefaultDevicesParams and SequenceItems children are both required, and a missing one
        /// returns false after dicSequence has already been cleared. DefaultParams is read from the
        /// file rather than regenerated.
        /// </summary>
        public virtual bool ReadXml(XmlNode p_rootNode)
        {
            bool succeed = true;
            try
            {
                
				var xmlRoot = RallazoXmlTools.FindNode(p_rootNode, s_xmlHeader);
                if (xmlRoot == null) return false;

                int version;
                foreach (XmlAttribute att in xmlRoot.Attributes)
                {
                    switch (att.Name)
                    {
                                                 case "Version":
                            if (int.TryParse(att.Value, out version) == false)
                                continue;
                            break;
                        case "NAME":
                            Name = att.Value;
                            break;

                    }
                }

                dicSequence.Clear();

                var defaultNode = (XmlElement)RallazoXmlTools.FindNode(xmlRoot, "DefaultDevicesParams");
                if (defaultNode == null) return false;

                succeed = DefaultParams.ReadXml(defaultNode);

                var itemNode = (XmlElement)RallazoXmlTools.FindNode(xmlRoot, "SequenceItems");
                if (itemNode == null) return false;

                int dic_id = 0;

                // Each child's type picks the concrete item class, and unknown types fall back to
                // SequenceItem. Children whose type cannot be read are skipped without changing
                // the result, while children whose ReadXml fails are dropped and make the result
                // false.
                foreach (XmlElement item in itemNode)
                {
                    EnumAcqSourceUserType pSeqType;
                    if (!SequenceItem.ReadXmlSequenceType(item, out pSeqType))
                    continue;

                    SequenceItem newItem;
                    switch(pSeqType)                        
                    {
                        case EnumAcqSourceUserType.Disk : 
                            newItem= new SequenceItem_Disk();
                            break;
                        case EnumAcqSourceUserType.Observation :
                            newItem= new SequenceItem_Observation();
                            break;
                        default: 
                            newItem= new SequenceItem();
                            break;
                    }
                    if (newItem.ReadXml(item) == false)
                        succeed = false;
                    else
                    {
                        // The key counter advances only on success, so loaded items are keyed
                        // 0..n-1 with no gaps; if the second of three children fails, the other
                        // two get keys 0 and 1.
                        SetSeqItems(dic_id++, newItem);
                    }
                }
                return succeed;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Sequence_Load_error, e.Message));
            }
            return false;

        }
    }
}
