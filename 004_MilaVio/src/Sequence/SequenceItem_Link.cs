/*
 * Links each device identifier to the sequence items attached to it. WriteXml stores these links
 * as item IDs, not copies of the items. ReadXml turns the IDs back into references by looking them
 * up in a dictionary of items that are already loaded, so the items must be read before the links.
 * Version 1 data names the device with a Device attribute, while later versions use
 * DeviceIdentifier.ReadXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Device;
using MilaVio.Resources.Localization;

namespace MilaVio.Sequence
{
    public class SequenceItem_Link
    {
        /// <summary>
        /// The lists hold references to the same SequenceItem objects the caller passed, so changes
        /// to an item show through every link.
        /// </summary>
        public Dictionary<DeviceIdentifier, List<SequenceItem>> m_dicLinkDevParams = new Dictionary<DeviceIdentifier,List<SequenceItem>>();

        static public readonly string s_xmlHeader = "SequenceItemLink";

        /// <summary>
        /// Constructeur
        /// </summary>
        public SequenceItem_Link()
        {
        }

        public void LinkSequenceItem_Device(DeviceIdentifier device_id, SequenceItem si)
        {
            // The list for a device is created the first time that device is linked.
            if (!m_dicLinkDevParams.ContainsKey(device_id))
            {
                m_dicLinkDevParams.Add(device_id, new List<SequenceItem>());
            }


            List<SequenceItem> lST = m_dicLinkDevParams[device_id];

            // SequenceItem does not override Equals, so Contains compares references. Linking the
            // same object twice is ignored, while two distinct items with equal IDs are both kept.
            if (!lST.Contains(si))
            {
                lST.Add(si);
            }
        }

        public SequenceItem_Link Duplicate()
        {
            return new SequenceItem_Link();
        }

        /// <summary>
        /// Sauvegarde dans un fichier XML
        /// </summary>
        /// <param name="p_root"></param>
        /// <returns></returns>
        public bool WriteXml(XmlNode p_root)
        {
            try
            {
                // Version "2" is written, so ReadXml takes the DeviceIdentifier.ReadXml path when
                // it reads this data back.
                XmlNode nodeItemLink = RallazoXmlTools.FindNode(p_root, s_xmlHeader, true);
                if (nodeItemLink == null)
                {
                    return false;
                }

                // Ajoute un attribut de version (pour révision future)
                RallazoXmlTools.SetAttribute(nodeItemLink, "Version", "2", true);

                // Cycle sur les périphériques
                foreach (DeviceIdentifier devID in m_dicLinkDevParams.Keys)
                {
                    // Ajout node des seqitem linkées à ce device
                    XmlNode luxNode = RallazoXmlTools.AddNode(nodeItemLink, "LinkedDeviceParams");

                    // SAuvegarde de l'id de device
                    devID.WriteXml(luxNode);

                    // Cycle sur les seq item
                    foreach (SequenceItem item in m_dicLinkDevParams[devID])
                    {
                        // Sauvegarde de l'id du seqitem
                        RallazoXmlTools.AddElemWithAttribute(luxNode, "LinkedSeqItem", "Id", item.ID.ToString());
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_Save_error, e.Message));
            }

            return false;
        }

        public virtual bool ReadXml(XmlNode p_nodeRoot, Dictionary<int, SequenceItem> p_dicSeqItem)
        {
            bool bRet = true;

            // The links are cleared before anything is read, so a failed or partial read never
            // keeps links from an earlier load.
            m_dicLinkDevParams.Clear();
            try
            {
                XmlNode rootNode = RallazoXmlTools.FindNode(p_nodeRoot, s_xmlHeader, false);
                if (rootNode == null)
                {
                    return false;
                }
                
                // Version de la config
                int configVersion;
                RallazoXmlTools.ReadAttribute(rootNode, "Version", out configVersion);

                // Lecture des LinkedCam
                XmlNode luxNode;
                // If there is no LinkedDeviceParams node, the result is false. The loop still runs
                // and simply finds nothing.
                if(!RallazoXmlTools.FindNode(rootNode, "LinkedDeviceParams", false, out luxNode))
                {
                    bRet = false;
                }
                foreach (XmlNode nodeLux in rootNode.ChildNodes)
                {
                    if (nodeLux.Name == "LinkedDeviceParams")
                    {
                        // Version 1 data keeps only the device type, parsed from the Device
                        // attribute with Enum.TryParse, and DeviceNumber is set to 1. A type that
                        // cannot be parsed marks the result false and skips the node.
                        DeviceIdentifier devID = new DeviceIdentifier();
                        // Lit l'identifieant du device
                        if (configVersion <= 1)
                        {
                            string strVal;
                            if (RallazoXmlTools.ReadAttribute(nodeLux, "Device", out strVal))
                            {
                                ERallazoDeviceType type;
                                if (!Enum.TryParse(strVal, out type))
                                {
                                    bRet = false;
                                    continue;
                                }
                                devID.DeviceType = type;
                                devID.DeviceNumber = 1;
                            }
                        }
                        else
                        {
                            // In version 2 data, a node whose identifier DeviceIdentifier.ReadXml
                            // cannot read is skipped without changing the result.
                            if (!devID.ReadXml(nodeLux))
                            {
                                continue;
                            }
                        }

                        // Y a t il déjà des seq items pour ce devices
                        bool bExist = false;
                        // The keys are compared with the == operator, and a new list is added only
                        // when no existing key matches. A second node for a device that is already
                        // present appends to that device's list.
                        foreach (DeviceIdentifier id in m_dicLinkDevParams.Keys)
                        {
                            if (id == devID)
                            {
                                bExist = true;
                                break;
                            }
                        }

                        if (!bExist)
                        {
                            // Il n'y avait pas encore de seq item pour ce device, on crée l'élement dans le dictionnaire
                            m_dicLinkDevParams.Add(devID, new List<SequenceItem>());
                        }

                        //Cycle sur les seqitem linkés
                        foreach (XmlNode seqItemNode in nodeLux.ChildNodes)
                        {
                            //Lit l'id du seq item
                            int id;
                            // Every child needs an integer Id attribute. A child without one marks
                            // the result false and is skipped.
                            if (!RallazoXmlTools.ReadAttribute(seqItemNode, "Id", out id))
                            {
                                bRet = false;
                                continue;
                            }

                            // S'assure que le seq item existe 
                            if (!p_dicSeqItem.ContainsKey(id))
                            {
                                bRet = false;
                                continue;
                            }

                            // Ajoute la ref du seq item.
                            m_dicLinkDevParams[devID].Add(p_dicSeqItem[id]);
                        }
                    }
                }
                


                // True only when every device node and every item ID was read and resolved.
                return bRet;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Sequence_Load_error, e.Message));
            }
            return false;
        }

    }

}
