/*
 * Disk variant of a sequence. The CreateSequence factory seeds a new sequence with a single disk
 * item that writes files with root name Image, starting at index 1, into the running session's
 * folder. WriteXml tags its output with a SequenceDisk marker before the base class writes the
 * sequence itself.
 */
namespace MilaVio.Sequence.Disk
{
    using System;
    using System.Xml;
    using MilaVio.Common.Context;
    using MilaVio.Common.Log;
    using MilaVio.Common.Tools;
    using MilaVio.Device;
    using MilaVio.Device.Camera;
    using MilaVio.Device.FilterWheel;
    using MilaVio.Device.Rotator;
    using MilaVio.Resources.Localization;


    public class RallazoSequence_Disk : RallazoSequence
    {

        #region Créateurs
        public static RallazoSequence CreateSequence(string name)
        {
            RallazoSequence_Disk refSeq = new RallazoSequence_Disk();
            //One sequence item by default
            refSeq.AddSequenceItem(RallazoSequence_Disk.CreateSequenceItem(RallazoRunningContext.Instance.Session.Folder.FullName, "Image", 1, refSeq.dicSequence.Count));
            return refSeq;
        }

        private static SequenceItem CreateSequenceItem(string folder, string rootName, int startIndex, int id)
        {
           return new SequenceItem_Disk
        {
            NAME = rootName,
            ID = id,
            RootName = rootName,
            Folder = folder,
            StartIndex = startIndex,
        };
        }


        public override RallazoSequence CreateInstance()
        {
            return new RallazoSequence_Disk();
        }

        public override RallazoSequence Duplicate()
        {
            return base.Duplicate();
        }
        #endregion


        #region Lecture écriture XML


        public static readonly string s_xmlHeader_disk = "SequenceDisk";

        public override bool WriteXml(XmlNode p_root)
        {
            try
            {
                // The SequenceDisk marker is created under p_root, and the base sequence is then
                // written to p_root as well, not inside the marker, so the marker only carries its
                // Version attribute.
                XmlNode thisNode = RallazoXmlTools.FindNode(p_root, RallazoSequence_Disk.s_xmlHeader_disk, true);
                RallazoXmlTools.SetAttribute(thisNode, "Version", "1", true);

                return base.WriteXml(p_root);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.SequenceObs_WriteXmlError, ex.Message), LogLevel.Basic, false);
            }

            return false;
        }


        #endregion

    }
}
