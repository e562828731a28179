/*
 * Holds the settings for a disk acquisition as a SequenceItem_Disk, decides whether a run can
 * start, and stores the item in a fixed XML file in the user context folder. The constructor
 * builds a default item that points at the session folder. SaveXml builds a document through
 * WriteXml, which places the item's own XML under a versioned header node and a "Default" child.
 * LoadXml reads the same file and hands it to ReadXml, which expects that same layout. ITEM_DISK
 * is the typed view over the inherited SEQUENCE_ITEM, and every read, write and run check goes
 * through it.
 */
using System;
using MilaVio.Acquisition;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Sequence;
using MilaVio.Observation.Process;
using MilaVio.Device.Rotator;
using System.Xml;
using System.IO;
using System.Windows.Threading;
using FITS;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Config;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;
using MilaVio.Img;

namespace MilaVio.Sequence.Disk
{
    ///<summary>An AcqSource containing all parameters as required by the Disk Acquisition GUI</summary>
    public class AcqSource_ItemDisk : AcqSource_Item
    {
        public SequenceItem_Disk ITEM_DISK
        {
            // The `as` cast gives null when SEQUENCE_ITEM is null or is another item type, and
            // CanRun treats that null as "cannot run".
            get { return SEQUENCE_ITEM as SequenceItem_Disk; }
        }

        #region Acquisition Source
        public AcqSource_ItemDisk()
        {
            m_srcID.SOURCE_USER.Value = EnumAcqSourceUserType.Disk;
            try
            {
                // If reading the session folder throws, the exception is logged and not rethrown,
                // so construction always completes. SEQUENCE_ITEM is not assigned here in that
                // case.
                SEQUENCE_ITEM = CreateSequenceItem(RallazoRunningContext.Instance.Session.Folder.FullName,0);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(this.GetType().ToString() + " " + ex.Message, Common.Log.LogLevel.Basic, true);
            }
        }

        /// <summary>
        /// Builds a fresh item named "Disk" with the given ID, which is 0 from the constructor.
        /// Folder holds the destination path as a plain string.
        /// </summary>
        private static SequenceItem CreateSequenceItem(string destFolder,Int32 id)
        {
            SequenceItem_Disk sitem = new SequenceItem_Disk();
            sitem.NAME = "Disk";
            sitem.ID = id;
            sitem.Folder = destFolder;
            return sitem;
        }

        public override System.Type GetUserControlType()
        {
            return typeof(UserControl_AcqSource_SeqItem_Disk);
        }
        /// <summary>
        /// The checks run in order. The base check must pass first. Preview mode then succeeds
        /// whatever the item is. Otherwise a disk item must exist and pass its own CanRun.
        /// </summary>
        public override bool CanRun()
        {
            if (! base.CanRun())
                return false;

            if (PREVIEW_MODE.ACTIVATED)
                return true;

            if (ITEM_DISK == null)
                return false;

            return ITEM_DISK.CanRun();
        }

        /// <summary>
        /// The bool from SaveXml is dropped, so a failed save shows up only through the error that
        /// SaveXml logs.
        /// </summary>
        public override void Save()
        {
            SaveXml();
        }

        public override IAcqSource_Runner GetRunner()
        {
            // A new runner object is created on every call.
            return new AcqSource_RunnerItemDisk();
        }


        #endregion Acquisition source

        #region XML
        /// <summary>
        /// SaveXml and LoadXml both join this name to UserContextFolder with a backslash, so they
        /// always point at the same file.
        /// </summary>
        private  static readonly string FILENAME = "Acq_disk.xml";
        /// <summary>
        /// Name of the root element. WriteXml finds or creates it, and ReadXml returns false when
        /// it is absent.
        /// </summary>
        public static readonly string s_xmlHeader = "AcqSource_Item_Disk";

        /// <summary>
        /// An existing file is deleted only once the new document is built, so a failed WriteXml
        /// keeps the saved settings.
        /// </summary>
        public virtual bool SaveXml()
        {
            try
            {
                FileInfo fi = new FileInfo(RallazoConfig.INSTANCE.UserContextFolder.FullName + "\\" + FILENAME);
                XmlDocument doc = RallazoXmlTools.CreateXmlDoc();
                // When WriteXml fails, the method returns before the existing file is touched.
                if (!WriteXml(doc))
                    return false;

                if (fi.Exists)
                    fi.Delete();
                doc.Save(fi.FullName);

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.SequenceItem_WriteError, ex.Message), LogLevel.Basic);
            }
            return false;
        }

        public virtual bool WriteXml(XmlNode p_root)
        {
            bool bIsOK = true;
            try
            {

                // The write path passes true to FindNode, while the read path passes false and
                // then checks the result for null.
                XmlNode rootNode = RallazoXmlTools.FindNode(p_root, s_xmlHeader, true);
                // Version "1" is written here. ReadXml reads it into iVer and falls back to 0 when
                // the attribute is missing.
                RallazoXmlTools.SetAttribute(rootNode, "Version", "1", true);

                // write Item
                XmlNode defaultNode = RallazoXmlTools.FindNode(rootNode, "Default", true);
                // The item's own settings go under a "Default" child. A false from the item makes
                // the whole write return false, and an exception is logged and also gives false.
                if (!ITEM_DISK.WriteXml(defaultNode))
                    bIsOK = false;

                return bIsOK;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.Sequence_Write_Error, ex.Message), LogLevel.Basic);
            }
            return false;
        }

        public virtual bool LoadXml()
        {
            try
            {
                FileInfo fi = new FileInfo(RallazoConfig.INSTANCE.UserContextFolder.FullName + "\\" + FILENAME);

                XmlDocument doc = new XmlDocument();
                // XmlDocument.Load throws when the file is missing or malformed. The catch below
                // logs that and returns false.
                doc.Load(fi.FullName);
                // The document itself is passed on, so ReadXml searches for the header element
                // from the document root.
                XmlNode rootNode = doc;
                return ReadXml(rootNode);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.Sequence_Load_error, ex.Message), LogLevel.Basic);
                return false;
            }

        }
        public bool ReadXml(XmlNode p_rootNode)
        {
            bool bIsOK = true;

            try
            {
                XmlNode rootNode = RallazoXmlTools.FindNode(p_rootNode, s_xmlHeader, false);

                if (rootNode == null)
                    return false;

                int iVer;
                // If the Version attribute cannot be read, iVer is set to 0.
                if (!RallazoXmlTools.ReadAttribute(rootNode, "Version", out iVer))
                    iVer = 0;

                // read Item
                XmlNode defaultNode = RallazoXmlTools.FindNode(rootNode, "Default", false);
                // The item's settings are read from the "Default" child. A false from the item
                // makes the result false, while an exception is logged and returns false.
                if (!ITEM_DISK.ReadXml(defaultNode))
                    bIsOK = false;

                return bIsOK;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.Sequence_Load_error, ex.Message), LogLevel.Basic);
            }
            return false;
        }
        #endregion


    }
}
