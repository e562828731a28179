/*
 * Holds a named, numbered set of per-device parameters keyed by DeviceIdentifier, and derives from
 * them the device list, a one-line summary, a duration estimate and an expected image count. It
 * stores itself as XML in two ways: as a standalone file in the user context folder through
 * SaveXml and LoadXml, or as a node inside a larger document through WriteXml and ReadXml, which
 * the file methods call. The SequenceType attribute written from PILOT_TYPE lets
 * ReadXmlSequenceType read an item's kind before a full load. Subclasses override CreateInstance
 * and PILOT_TYPE so that Duplicate and the written type follow the concrete class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Resources.Localization;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Classe représentant un item de séquence: Type de destination + type de test + nombre d'iterations
    /// </summary>
    public class SequenceItem
    {
        /// <summary>
        /// Identifie de la séquence
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Noms de la séquence
        /// </summary>
        public string NAME = "";

        /// <summary>
        /// Destiantion de l'acqusition: free, observation ou disk
        /// </summary>
        virtual public EnumAcqSourceUserType PILOT_TYPE  { get { return EnumAcqSourceUserType.Free; } }

        /// <summary>
        /// Parmamètres associés aux périphériques
        /// </summary>
        public DevicesParametersDictionary DicDeviceParams = new DevicesParametersDictionary();

        /// <summary>
        /// Constructeur
        /// </summary>
        public SequenceItem()
        {
            // ID stays -1 until it is assigned or read from an Id attribute.
            ID = -1;
        }

        /// <summary>
        /// Crée une instance de l'objet courant
        /// </summary>
        /// <returns></returns>
        virtual public SequenceItem CreateInstance()
        {
            // Duplicate builds its copy through this method, so a subclass overrides it to get a
            // copy of its own type instead of a base SequenceItem.
            return new SequenceItem();
        }

        /// <summary>
        /// Complète les paramètres mandatory des séquence courante avec les paramètres de la reference
        /// </summary>
        /// <param name="siRef">séquence de référence</param>
        /// <returns></returns>
        public bool FillUndefined(SequenceItem siRef)
        {
            // The result is true only if every device of this item exists in the reference and its
            // own FillUndefined succeeds. Devices found only in the reference are ignored.
            bool bRet = true;
            foreach (DeviceIdentifier key in DicDeviceParams.Keys)
            {
                if (!siRef.DicDeviceParams.ContainsKey(key))
                {
                    // A missing device marks the result false but does not stop the loop, so the
                    // other devices are still filled.
                    bRet = false;
                    continue;
                }

                if (!DicDeviceParams[key].FillUndefined(siRef.DicDeviceParams[key]))
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// duplication de l'objet
        /// </summary>
        /// <returns></returns>
        virtual public SequenceItem Duplicate()
        {
            // Only NAME, ID and the device parameters are copied here. A subclass with its own
            // fields has to copy them in an override.
            SequenceItem seq = CreateInstance();
            seq.NAME = this.NAME;
            seq.ID = this.ID;
            // A new dictionary is filled with each entry's own Duplicate, so editing the copy's
            // parameters does not go through this item's dictionary.
            seq.DicDeviceParams = new DevicesParametersDictionary();

            foreach (DeviceIdentifier key in DicDeviceParams.Keys)
            {
                seq.DicDeviceParams.Add(key, DicDeviceParams[key].Duplicate());
            }

            return seq;
        }

        /// <summary>
        /// Retourne la liste des clés référencées par la séquence
        /// </summary>
        /// <returns></returns>
        public List<DeviceIdentifier> GetDeviceList()
        {
            // Gives the device list that the acquisition sources check against the connected
            // devices before running.
            return DicDeviceParams.GetDeviceList();
        }

        /// <summary>
        /// Résumé des paramètres de sauvegarde
        /// </summary>
        /// <returns></returns>
        public string Summary()
        {
            System.Text.StringBuilder sbRet = new System.Text.StringBuilder();

            // Gives the name followed by each device's summary, each preceded by a space, e.g.
            // "Dark" plus two devices gives "Dark <summary1> <summary2>".
            sbRet.Append(NAME);
            foreach (DeviceIdentifier key in DicDeviceParams.Keys)
            {
                IDeviceParams devParams = DicDeviceParams[key];
                sbRet.Append(" " + devParams.Summary());
            }
            return sbRet.ToString();
        }

        /// <summary>
        /// Retourne la durée d'exécution estimée
        /// </summary>
        /// <param name="previewMode"></param>
        /// <returns></returns>
        public virtual TimeSpan GetDurationEstimation(bool previewMode)
        {
            TimeSpan ts = new TimeSpan();

            // Adds the estimates of all devices, e.g. 30 s for a camera and 5 s for another device
            // gives 35 s. An item with no devices gives a zero TimeSpan.
            foreach (IDeviceParams device in (DicDeviceParams.Values))
            {
                ts = ts.Add(device.GetDurationEstimation(previewMode));
            }

            return ts;
        }

        /// <summary>
        /// Retourne le nombre d'images attendues
        /// </summary>
        /// <returns></returns>
        public int GetImageCount()
        {
            int count = 0;

            // Only Camera1 is counted, so an item whose Camera1 parameters have Count 10 expects
            // 10 images whatever other devices it holds.
            if (DicDeviceParams.ContainsKey(DeviceIdentifier.Camera1))
            {
                CameraParams camParams = DicDeviceParams[DeviceIdentifier.Camera1] as CameraParams;
                count += camParams.Count;
            }
            return count;
        }

        /// <summary>
        /// SaveXml and LoadXml share this file name, so each call reads or replaces the same single
        /// file in the user context folder.
        /// </summary>
        private static readonly string FILENAME = "SequenceItem.xml";
        static public readonly string s_xmlHeader = "SequenceItem";

        /// <summary>
        /// Sauvegarde la séquence
        /// </summary>
        /// <returns></returns>
        virtual public bool SaveXml()
        {
            // Création du document xml
            try
            {
                // The path is built by joining the folder and file name with a backslash.
                FileInfo fichier = new FileInfo(RallazoConfig.INSTANCE.UserContextFolder.FullName + "\\" + FILENAME);

                //Suppression du fichier s'il éxite
                if (fichier.Exists)
                {
                    // Any previous file is removed before the new document is written.
                    fichier.Delete();
                }

                XmlDocument doc = RallazoXmlTools.CreateXmlDoc();

                // The item is written into the first child of the new document. Nothing is saved
                // to disk if writing fails.
                if (!WriteXml((XmlElement)doc.FirstChild))
                {
                    return false;
                }

                //sauvegarde du document.
                doc.Save(fichier.FullName);
                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.SequenceItem_WriteError, e.Message));
            }
            return false;
        }

        /// <summary>
        /// Fonction de sauvegarde xml
        /// </summary>
        /// <returns></returns>
        virtual public bool WriteXml(XmlNode p_root)
        {
            try
            {
                XmlNode rootNode;
                // When the node given is already a SequenceItem node, the attributes go on it
                // directly. Otherwise a new SequenceItem child is added, so a parent can hold
                // several items.
                if (p_root.Name != s_xmlHeader)
                {
                    rootNode = RallazoXmlTools.AddNode(p_root, s_xmlHeader);
                }
                else
                {
                    rootNode = p_root;
                }

                // Version is always written as "1", and ReadXml reads it without checking it.
                RallazoXmlTools.SetAttribute(rootNode, "Version", "1", true);
                RallazoXmlTools.SetAttribute(rootNode, "Name", NAME, true);
                RallazoXmlTools.SetAttribute(rootNode, "Id", ID.ToString(), true);
                // The type comes from PILOT_TYPE, which is Free here and may be overridden, and
                // ReadXmlSequenceType parses it back.
                RallazoXmlTools.SetAttribute(rootNode, "SequenceType", RallazoEnum<EnumAcqSourceUserType>.GetEnumName(PILOT_TYPE), true);
                // Each device's parameters are written as children of a single Devices node.
                XmlElement devices = (XmlElement)RallazoXmlTools.FindNode(rootNode, "Devices", true);

                foreach (IDeviceParams devModel in DicDeviceParams.Values)
                {
                    // Ecriture des parametres
                    ((DeviceParams)devModel).WriteXml(devices);
                }

                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_Save_error, e.Message));
            }

            return false;
        }

        /// <summary>
        /// Lecture de la configuration
        /// </summary>
        /// <returns></returns>
        virtual public bool LoadXml()
        {
            // Création du document xml
            try
            {
                // This reads the same path that SaveXml writes. A missing file throws, and the
                // catch logs the error and returns false.
                FileInfo fichier = new FileInfo(RallazoConfig.INSTANCE.UserContextFolder.FullName + "\\" + FILENAME);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(fichier.FullName);

                // The whole document is passed, and ReadXml looks for the SequenceItem node under
                // it.
                XmlNode rootNode = xmlDoc;
                return ReadXml(rootNode);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_Load_error, e.Message));

                return false;
            }
        }

        /// <summary>
        /// Lit le type de séquence
        /// </summary>
        /// <param name="p_rootNode"></param>
        /// <param name="p_outSequenceType"></param>
        /// <returns></returns>
        static public bool ReadXmlSequenceType(XmlNode p_rootNode, out EnumAcqSourceUserType p_outSequenceType)
        {
            // Observation is kept only when no SequenceType attribute is read. A failed
            // Enum.TryParse overwrites the out value with the enum's default, so callers must rely
            // on the returned bool.
            p_outSequenceType = EnumAcqSourceUserType.Observation;

            XmlNode rootNode = RallazoXmlTools.FindNode(p_rootNode, s_xmlHeader, false);
            if (rootNode == null)
            {
                return false;
            }

            // Version de la config
            double configVersion;
            RallazoXmlTools.ReadAttribute(rootNode, "Version", out configVersion);
            string sequenceType;
            if (!RallazoXmlTools.ReadAttribute(rootNode, "SequenceType", out sequenceType) ||
                !Enum.TryParse<EnumAcqSourceUserType>(sequenceType, out p_outSequenceType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lit les informations XML
        /// </summary>
        /// <param name="p_rootNode"></param>
        /// <returns></returns>
        virtual public bool ReadXml(XmlNode p_rootNode)
        {
            bool bRet = true;
            try
            {
                // Without a SequenceItem node the item is left untouched and false is returned.
                XmlNode rootNode = RallazoXmlTools.FindNode(p_rootNode, s_xmlHeader, false);
                if (rootNode == null)
                {
                    return false;
                }

                // Version de la config
                double configVersion;
                RallazoXmlTools.ReadAttribute(rootNode, "Version", out configVersion);
                string name;
                // NAME and ID change only when their attributes are present, so a node that lacks
                // one keeps the current value.
                if (RallazoXmlTools.ReadAttribute(rootNode, "Name", out name))
                {
                    NAME = name;
                }

                int id;
                if (RallazoXmlTools.ReadAttribute(rootNode, "Id", out id))
                {
                    ID = id;
                }

                // The existing parameters are cleared before the Devices node is looked up. A node
                // without Devices therefore leaves the item with no devices and returns false.
                DicDeviceParams.Clear();

                XmlNode devicesNode = RallazoXmlTools.FindNode(rootNode, "Devices", false);

                if(devicesNode == null)
                {
                    return false;
                }

                foreach (XmlElement elem in devicesNode.ChildNodes)
                {
                    IDeviceParams devParams;
                    // Each child of Devices is turned into parameters by
                    // DeviceParams.CreateFromXmlNode. A child that cannot be read marks the result
                    // false, while the remaining children are still loaded.
                    if (DeviceParams.CreateFromXmlNode(elem, out devParams))
                    {
                        DicDeviceParams.SetDeviceParameters(devParams);
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                // The result is true only if every device node was read.
                return bRet;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_Load_error, e.Message));
            }
            return false;
        }

        /// <summary>
        /// Met à jour les params des périphériques
        /// </summary>
        /// <param name="device_params"></param>
        public void SetDeviceParam(IDeviceParams device_params)
        {
            // Uses the same dictionary call as ReadXml to store the parameters of one device.
            DicDeviceParams.SetDeviceParameters(device_params);
        }
    }
}
