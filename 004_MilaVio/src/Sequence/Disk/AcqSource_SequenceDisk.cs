/*
 * Acquisition source that runs a sequence of disk items and persists it as Sequence_disk.xml in
 * the user context folder. Save goes through SaveXml, which builds a fresh document with WriteXml,
 * placing the sequence under a Default child of a Sequence_disk element, and only then replaces
 * the file; LoadXml reads the file back through ReadXml. CanRun gates a run on the base checks,
 * then on preview mode, then on each item's own disk check, and GetRunner supplies the runner that
 * executes the sequence.
 */
namespace MilaVio.Sequence.Disk
{
    using MilaVio.Common.Log;
    using MilaVio.Common.Tools;
    using MilaVio.Config;
    using MilaVio.Device;
    using MilaVio.Device.Camera;
    using MilaVio.Device.FilterWheel;
    using MilaVio.Device.Rotator;
    using MilaVio.Resources.Localization;
    using System;
    using System.IO;
    using System.Windows.Controls;
    using System.Xml;
    using MilaVio.Acquisition;


    public class AcqSource_SequenceDisk : AcqSource_Sequence
    {
        private static readonly string FILENAME = "Sequence_disk.xml";
        public static readonly string s_xmlHeader = "Sequence_disk";

        private readonly EAcqSourceUserType m_acqSrcUser = new EAcqSourceUserType(EnumAcqSourceUserType.Disk);
        public override EAcqSourceUserType SOURCE_USER
        {
            get { return m_acqSrcUser; }
        }

        /// <summary>
        /// Builds a disk item named "Disk" with the given id and folder; StartIndex and RootName
        /// keep the item constructor's defaults of -1 and an empty string.
        /// </summary>
        private static SequenceItem CreateSequenceItem(string destFolder, int id)
        {
            return new SequenceItem_Disk
            {
                NAME = "Disk",
                ID = id,
                Folder = destFolder
            };
        }

        public AcqSource_SequenceDisk()
        {
        }

        // return the type of control interface
        public override Type GetUserControlType()
        {
            return typeof(UserControl_AcqSource_SeqItem_Disk);
        }

        /// <summary>
        /// Checks run in order: base conditions first, then preview mode returns true at once
        /// because no files are written, then each item must pass its own CanRun. An empty sequence
        /// passes the loop.
        /// </summary>
        public override bool CanRun()
        {
            if (!base.CanRun())
            {
                return false;
            }

            //En mode aperçu, pas besoin de fichier disque
            if (this.PREVIEW_MODE.ACTIVATED)
            {
                return true;
            }

            foreach( SequenceItem item in this.SEQUENCE.dicSequence.Values)
            {
                // The cast assumes every entry in dicSequence is a SequenceItem_Disk; an item of
                // another type would throw InvalidCastException here.
                if( ! ((SequenceItem_Disk)item).CanRun())
                {
                    return false;
                }
            }

            return true; 
        }

        public override void Save()
        {
            // The boolean from SaveXml is not returned, so a failed save is only visible in the
            // log.
            SaveXml();
        }

        #region Ecriture et lecture XML
        //////////////////////////////////////////////
        //
        // Ecriture et lecture XML
        //
        //////////////////////////////////////////////



        public virtual bool SaveXml()
        {
            try
            {
                // The path is the user context folder plus a fixed file name, so every instance of
                // this class reads and writes the same file.
                FileInfo fInfo = new FileInfo(RallazoConfig.INSTANCE.UserContextFolder.FullName + @"\" + FILENAME);
                XmlDocument xmlDoc = RallazoXmlTools.CreateXmlDoc();
                if (!this.WriteXml(xmlDoc))
                {
                    return false;
                }
                if (fInfo.Exists)
                {
                    // The old file is deleted only once the new document is built, so a failed
                    // WriteXml keeps it.
                    fInfo.Delete();
                }
                xmlDoc.Save(fInfo.FullName);
                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.SequenceItem_WriteError, ex.Message), LogLevel.Basic, false);
            }

            return false;
        }

        /// <summary>
        /// Finds the Sequence_disk node under p_root with the create flag set, stamps Version 1,
        /// and lets the sequence write itself into a Default child. Returns false if the sequence
        /// write fails or if an exception is logged.
        /// </summary>
        public virtual bool WriteXml(XmlNode p_root)
        {
            
            bool rc = true;

            try
            {
                XmlNode thisNode = RallazoXmlTools.FindNode(p_root, s_xmlHeader, true);
                RallazoXmlTools.SetAttribute(thisNode, "Version", "1", true);

                XmlNode seqNode = RallazoXmlTools.FindNode(thisNode, "Default", true);
                if (!this.SEQUENCE.WriteXml(seqNode))
                {
                    rc = false;
                }

                return rc;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Sequence_Write_Error, ex.Message), LogLevel.Basic, false);
            }
            return false;
        }

        public virtual bool LoadXml()
        {
            try
            {
                // A missing or malformed file makes Load throw; the catch logs it and returns
                // false.
                FileInfo fInfo = new FileInfo(RallazoConfig.INSTANCE.UserContextFolder.FullName + @"\" + FILENAME);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(fInfo.FullName);
                return ReadXml(xmlDoc);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Sequence_Load_error, ex.Message), LogLevel.Basic, false);
                return false;
            }

        }


        /// <summary>
        ///  Method to read XML Node
        /// </summary>
        /// <param name="p_rootNode"></param>
        /// <returns></returns>
        public bool ReadXml(XmlNode p_rootNode)
        {
            // Returns false when p_rootNode has no Sequence_disk child. Otherwise the result is
            // what the sequence's ReadXml returns for the Default node, which is looked up without
            // the create flag.
            bool rc = true;

            try
            {
                int iTmp;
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
                        //  Check Version
                        case "Version":
                            Int32.TryParse(attr.Value, out iTmp);
                            break;

                        default:
                            // Unknown attribute 
                            break;
                    }
                }

                // Load Sequence
                XmlNode seqNode = RallazoXmlTools.FindNode(thisNode, "Default", false);
                if (!this.SEQUENCE.ReadXml(seqNode))
                {
                    rc = false;
                }

                return rc;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Sequence_Load_error, ex.Message), LogLevel.Basic, false);
            }
            return false;
        }
        #endregion

        public override IAcqSource_Runner GetRunner()
        {
            // Each call creates a new runner instance.
            return new AcqSource_RunnerSequenceDisk();
        }

    }
}
