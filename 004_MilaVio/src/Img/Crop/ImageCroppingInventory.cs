/*
 * Keeps named crop parameter sets in memory and stores them as XML in CroppingLibrary.xml under
 * the user context folder. Set and Remove rewrite the whole file after each change through Save.
 * Save deletes the old file, builds a new document and has WriteXml write one CroppingInventory
 * element with one child per entry, and each entry writes its own Crop element under that child.
 * Load parses the file, and ReadXml decodes each child's name back from XML form and adds the
 * entries whose crop can be read. LookFor finds a name by comparing crop values, not references.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MilaVio.Config;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Xml;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.Crop
{

    public class ImageCroppingInventory
    {
        /// <summary>
        /// Maps a set name to its crop parameters. Get returns the stored instance itself, so a
        /// caller that edits it changes the library entry in memory without any Save.
        /// </summary>
        public Dictionary<string, ImageCroppingParameters> CroppingLibrary = new Dictionary<string, ImageCroppingParameters>();

        
        /// <summary>
        /// Name of the crop set last chosen. It is written as the LastUsed attribute, and ReadXml
        /// replaces it only when that attribute can be read.
        /// </summary>
        public string LastUsed = "";


        #region Methods
        /// <summary>
        /// On an unknown name, crop is null and the result is false. A null name makes ContainsKey
        /// throw ArgumentNullException.
        /// </summary>
        public bool Get(string name, out ImageCroppingParameters crop)
        {
            if (!CroppingLibrary.ContainsKey(name))
            {
                crop = null;
                return false;
            }
            crop = CroppingLibrary[name];
            return true;
        }
        /// <summary>
        /// Adds the entry or replaces it, then rewrites the whole file. Save's result is ignored,
        /// so a failed write leaves memory and disk different.
        /// </summary>
        public void Set(string name, ImageCroppingParameters cropping)
        {
            if (CroppingLibrary.ContainsKey(name))
            {
                CroppingLibrary[name] = cropping;
            }
            else
            {
                CroppingLibrary.Add(name, cropping);
            }
            Save();
        }
        /// <summary>
        /// Save runs even when the name was not present.
        /// </summary>
        public void Remove(string name)
        {
            if (CroppingLibrary.ContainsKey(name))
            {
                CroppingLibrary.Remove(name);
            }
            Save();
        }

        #region Load / Save / Read / Write

        /// <summary>
        /// ReadXml adds to the existing dictionary with Add. Loading into a library that already
        /// holds a name makes ReadXml return false, and the entries read before that name stay
        /// added.
        /// </summary>
        public bool Load()
        {
            try
            {
                var fileInfo = new FileInfo(RallazoConfig.INSTANCE.UserContextFolder.FullName + @"\" + "CroppingLibrary.xml");
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(fileInfo.FullName);
                return ReadXml(xmlDoc);
            }
            catch ( Exception e)
            {
                // Only file or parse errors reach this log; failures inside ReadXml are caught
                // there and return false without a message.
                RallazoLogger.LogWarning(string.Format(RallazoStrings.Camera_Load_error, e.Message), LogLevel.Basic);
            }
            return false;
        }
        /// <summary>
        /// Returns the first name in dictionary enumeration order whose value IsEqual matches. If
        /// two names hold equal values, the one reported depends on that order. A null crop throws
        /// as soon as one entry is compared.
        /// </summary>
        internal bool LookFor(ImageCroppingParameters crop, out string crop_values_name)
        {
            crop_values_name = "";
            foreach (var name in CroppingLibrary.Keys)
            {

                if (CroppingLibrary[name].IsEqual(crop)) 
                {
                    crop_values_name = name;
                    return true;
                }
            }
            return false;
        }
        public bool Save()
        {
            try
            {
                var fileInfo = new FileInfo(RallazoConfig.INSTANCE.UserContextFolder.FullName + @"\" + "CroppingLibrary.xml");
                // The file is deleted before the new document is built, so an exception after this
                // point leaves no file on disk.
                if (fileInfo.Exists)
                    fileInfo.Delete();
                var xmlDoc = RallazoXmlTools.CreateXmlDoc();

                // The document is saved even when WriteXml returns false; the return value only
                // reports WriteXml's result.
                var maxWav = WriteXml(xmlDoc);
                xmlDoc.Save(fileInfo.FullName);
                return maxWav;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Write an XML-version of the crop parameters.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool WriteXml(XmlNode node)
        {
            try
            {
                // The root carries Version 1.0. A null node ends the write with false and no
                // entries.
                var cropingLibNode = RallazoXmlTools.AddElemWithAttribute(node, "CroppingInventory", "Version", 1.0);
                if (cropingLibNode == null)
                {
                    return false;
                }
                RallazoXmlTools.SetAttribute(cropingLibNode, "LastUsed",LastUsed, false);
                foreach (var keyname in CroppingLibrary.Keys)
                {
                    // Attention les element XML ne doivent pas commencer par un chiffre ).
                    string elemname = XmlConvert.EncodeName(keyname); 
                    // EncodeName escapes characters that XML names can't hold. For example, "1x"
                    // becomes "_x0031_x" and a space becomes "_x0020_". An entry whose node comes
                    // back null is skipped without any report.
                    var node_oneCrop = RallazoXmlTools.FindNode(cropingLibNode, elemname, true);
                    if (node_oneCrop != null)
                    {
                        CroppingLibrary[keyname].WriteXml(node_oneCrop);
                    }
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Read an XML-version of the crop parameters.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool ReadXml(XmlNode node)
        {
            var result = true;
            try
            {
                // A missing root only sets result to false here. The later ChildNodes access on
                // the null node then throws, and the catch returns false.
                var cropingLibNode = RallazoXmlTools.FindNode(node, "CroppingInventory", false);
                if (cropingLibNode == null)
                {
                    result = false;
                }

                double version;
                // The version is read but nothing depends on it.
                RallazoXmlTools.ReadAttribute(cropingLibNode, "Version", out version);

                string lastUsed;
                if (RallazoXmlTools.ReadAttribute(cropingLibNode, "LastUsed", out lastUsed))
                {
                    LastUsed = lastUsed;
                }


                foreach (XmlNode cropChildNode in cropingLibNode.ChildNodes)
                {
                    string keyname = XmlConvert.DecodeName(cropChildNode.Name);
                    // The second decode only changes a name that still holds an _xHHHH_ pattern
                    // after the first decode.
                    keyname = XmlConvert.DecodeName(keyname);
                    var cropping = new ImageCroppingParameters();
                    // A child whose Crop element can't be read is skipped. A name already in the
                    // library makes Add throw, which the catch below turns into false.
                    if (cropping.ReadXml(cropChildNode))
                    {
                        CroppingLibrary.Add(keyname, cropping);
                    }
                }

                return result;
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion

        #endregion
    }
}
