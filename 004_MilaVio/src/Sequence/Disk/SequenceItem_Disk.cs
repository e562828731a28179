/*
 * Sequence step that saves acquired frames to disk. It holds a target folder, a root file name and
 * a start index, and derives each file path from them. UseSessionFolder decides whether the folder
 * follows the running session's folder or the stored value. Before a run, CanRun checks that the
 * folder exists, that a root name and Camera1 parameters are present, and that no file in the
 * planned index range already exists. Duplicate, WriteXml and ReadXml copy or persist these fields
 * and then hand the remaining state to the base item.
 */
namespace MilaVio.Sequence.Disk
{
    using System;
    using System.IO;
    using MilaVio.Common.Log;
    using MilaVio.Common.Tools;
    using MilaVio.Device;
    using MilaVio.Device.Camera;
    using System.Xml;
    using MilaVio.Common.Context;
    using MilaVio.Resources.Localization;

    public class SequenceItem_Disk : SequenceItem
    {
   
        private string m_folder = "";
        public bool UseSessionFolder { get; set; }

        public string Folder
        {
            get
            {
                // While UseSessionFolder is true, the setter still stores the value but the getter
                // ignores it, so assigning Folder alone does not change the path in use.
                if( this.UseSessionFolder)
                {
                    return RallazoRunningContext.Instance.Session.Folder.FullName;
                }
                else
                {
                    return m_folder;
                }
            }
            set { m_folder = value; }
        }

        public int StartIndex { get; set; }

        public string RootName { get; set; }

        public override EnumAcqSourceUserType PILOT_TYPE
        {
            get { return EnumAcqSourceUserType.Disk; }
        }

        public override SequenceItem CreateInstance()
        {
            return new SequenceItem_Disk();
        }

        /// <summary>
        /// New items follow the session folder, with StartIndex -1 and an empty RootName, so CanRun
        /// fails until a root name is set.
        /// </summary>
        public SequenceItem_Disk()
        {
            //Default values
            this.UseSessionFolder = true;
            this.StartIndex = -1;
            this.RootName = "";
        }

        public override SequenceItem Duplicate()
        {
            SequenceItem_Disk item = (SequenceItem_Disk)base.Duplicate();
            // m_folder is copied directly rather than through Folder, so the stored value survives
            // even while the session folder is in use.
            item.m_folder = this.m_folder;
            item.StartIndex = this.StartIndex;
            item.RootName = this.RootName;
            item.UseSessionFolder = this.UseSessionFolder;
            return item;
        }

        public bool CanRun()
        {
            if (this.Folder == null || !Directory.Exists(this.Folder))
            {
                return false;
            }
            if( this.RootName == null || this.RootName.Length == 0)
            {
                return false;
            }
            if( !this.DicDeviceParams.ContainsKey(DeviceIdentifier.Camera1))
            {
                return false;
            }
            // The "as" cast yields null if Camera1's parameters are not CameraParams; their Count
            // sets how many indices are checked below.
            CameraParams camParams = this.DicDeviceParams[DeviceIdentifier.Camera1] as CameraParams;
            //Pas de fichier trouvé
            for (int i = this.StartIndex; i < this.StartIndex + camParams.Count; i++)
            {
                FileInfo fitsFi = GenerateFileInfo(i);
                if( fitsFi.Exists)
                {
                    return false;
                }
            }
            return true;
        }

        public FileInfo GenerateFileInfo(int index)
        {
            // The name is folder, backslash, root name and index, with no separator or extension.
            // For example, folder F, root Image and index 3 give F\Image3.
            return new FileInfo(this.Folder + @"\" + this.RootName + index.ToString());
        }

        // Read and Write XML
        // XmlHeader for this sequence item
        public static readonly string s_xmlHeader = "DiskItem";

        /// <summary>
        /// Writes Version 2 and the four fields as attributes of a DiskItem node, then lets the
        /// base item write inside that node. Folder is read through its getter, so with
        /// UseSessionFolder set the saved folder is the session folder at save time.
        /// </summary>
        public override bool WriteXml(XmlNode p_root)
        {

            bool rc = true;

            try
            {
                XmlNode thisNode = RallazoXmlTools.FindNode(p_root, s_xmlHeader, true);
                RallazoXmlTools.SetAttribute(thisNode, "Version", "2", true);
                RallazoXmlTools.SetAttribute(thisNode, "Folder", this.Folder, true);
                RallazoXmlTools.SetAttribute(thisNode, "StartIndex", this.StartIndex.ToString(), true);
                RallazoXmlTools.SetAttribute(thisNode, "RootName", this.RootName, true);
                RallazoXmlTools.SetAttribute(thisNode, "UseSessionFolder", this.UseSessionFolder, true);

                if (!base.WriteXml(thisNode))
                {
                    rc = false;
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.LinkedSequence_DiskItem_Save_Error, ex.Message), LogLevel.Basic, false);
            }

            return rc;
        }


        public override bool ReadXml(XmlNode p_rootNode)
        {
            bool rc = true;

            try
            {
                int iTmp;
                // version stays 0 when the attribute is missing or is not an integer, which the
                // check after the loop treats as an older file.
                int version = 0;
                XmlNode thisNode = RallazoXmlTools.FindNode(p_rootNode, s_xmlHeader, false);
                if (thisNode == null)
                {
                    return false;
                }

                // Read Attributes
                foreach (XmlAttribute attr in thisNode.Attributes)
                {
                    switch (attr.Name)
                    {
                        case "Version":
                            if( !int.TryParse(attr.Value, out version))
                            {
                                version = 0;
                            }
                            break;

                        case "Folder":
                            this.Folder = attr.Value;
                            break;

                        case "StartIndex":
                            // An unparsable StartIndex keeps the current value, -1 for a new item.
                            if (int.TryParse(attr.Value, out iTmp))
                            {
                                this.StartIndex = iTmp;
                            }
                            break;

                        case "RootName":
                            this.RootName = attr.Value;
                            break;

                        case "UseSessionFolder":
                            // Any value other than the exact string "0" counts as true.
                            this.UseSessionFolder = attr.Value != "0";
                            break;

                        default:
                            // Unknown attribute 
                            break;
                    }
                }

                //Previous versions only use the current session folder
                if( version < 2)
                {
                    // This runs after the loop, so it overrides a UseSessionFolder attribute
                    // whatever the attribute order.
                    this.UseSessionFolder = true;
                }


                // Base Sequence Item
                if (!base.ReadXml(thisNode))
                {
                    rc = false;
                }

                return rc;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.LinkedSequence_DiskItem_Load_Error, ex.Message), LogLevel.Basic, false);
            }
            return false;

        }

    }
}
