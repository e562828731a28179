/*
 * Keeps a single process-wide library of sequences keyed by name and mirrors it to one XML file in
 * the user context folder. Init loads the file and, if loading reports any failure, replaces the
 * contents with one observation sequence per known process. Each change through SetSequence or
 * Remove saves the whole library at once. Load first moves a file from the common application data
 * folder into the user location.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Sequence.Observation;

#endregion

namespace MilaVio.Sequence
{
    public class SequenceLibrary
    {
        /// <summary>
        /// Created eagerly at type initialization; the private constructor leaves Instance as the
        /// only way in.
        /// </summary>
        private static SequenceLibrary m_instance = new SequenceLibrary();

        public static string Filename
        {
            get { return RallazoConfig.INSTANCE.UserContextFolder.FullName + "Sequences.rallazo.xml"; }
        }

        public static string File_old
        {
            get { return RallazoConfig.CommonApplicationDataFolder + "sequences.rallazo.xml"; }
        }
        public static SequenceLibrary Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// Keyed by each sequence's Name at the time it was stored, so renaming a stored sequence
        /// does not move its key.
        /// </summary>
        public Dictionary<string, RallazoSequence> SEQUENCES = new Dictionary<string, RallazoSequence>();

        private SequenceLibrary()
        {
        }

        /// <summary>
        /// A false from Load, even for a single bad or duplicate sequence, discards what was loaded
        /// and rebuilds the library from the process inventory.
        /// </summary>
        public void Init()
        {
            if ( !Load())
            {
                InitNewSequences();
                Save();
            }
        }

        private void InitNewSequences()
        {
            SEQUENCES.Clear();
            // Processes of type Unknown are skipped; each other process gets a sequence named
            // after its definition, and a later process with the same name replaces the earlier
            // one.
            foreach (var process in Common.Context.RallazoRunningContext.Instance.ProcessInventory.DicProcess.Values)
            {
                switch (process.Definition.ID.Type)
                {
                    case MilaVio.Observation.Process.ERallazoProcessType.Unknown:
                        break;
                    default:
                    {
                        var seq = RallazoSequence_Observation.CreateSequence(process.Definition.Name, process.Definition);

                        // SetSequence saves on each call, so the file is rewritten once per
                        // process and once more at the end.
                        SetSequence(seq);
                    }
                    break;
                }
            }
            Save();
        }

        /// <summary>
        /// Adds or replaces by name and saves at once.
        /// </summary>
        public void SetSequence(RallazoSequence sequence)
        {
            if (SEQUENCES.ContainsKey(sequence.Name))
            {
                SEQUENCES[sequence.Name] = sequence;

            }
            else
            {
                SEQUENCES.Add(sequence.Name, sequence);
            }
            Save();
        }

        /// <summary>
        /// Looks up by the sequence's current name; the file is saved even when nothing was
        /// removed.
        /// </summary>
        public void Remove(RallazoSequence sequence)
        {
            if (SEQUENCES.ContainsKey(sequence.Name))
            {
                SEQUENCES.Remove(sequence.Name);

            }
            Save();

        }

        private bool Load()
        {
            var succeed = true;
            
            var fOld = new FileInfo(File_old);
            try
            {
                // If only the old file exists, it is moved to Filename; if both exist, the old one
                // is deleted and the new one is kept. Errors here are logged and loading
                // continues.
                if (fOld.Exists)
                {
                    if (!File.Exists(Filename))
                    {
                        fOld.MoveTo(Filename);
                    }
                    else
                    {
                        fOld.Delete();
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError($"Failure while moving sequence file from \"{File_old}\" to \"{Filename}\": \"{e.Message}\"");
            }

            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(Filename);

                var xmlRoot = RallazoXmlTools.FindNode(xmlDoc, "Sequences");
                if (xmlRoot == null)
                    return false;
                
                foreach (XmlNode xmlNode in xmlRoot.ChildNodes)
                {

                    EnumAcqSourceUserType type;
                    // Nodes without a readable sequence node or type are logged and skipped
                    // without failing the load.
                    if (!RallazoSequence.ReadXmlSequenceType(xmlNode, out type))
                    {
                        RallazoLogger.LogError("Error while loading xml sequence type from node " + xmlNode.Name);
                        continue;
                    }

                    RallazoSequence mSeq;
                    if (type == EnumAcqSourceUserType.Observation)
                    {
                        mSeq = new RallazoSequence_Observation();
                    }
                    else
                    {
                        mSeq = new RallazoSequence();
                    }

                    // A sequence that fails to read is still added, but the load reports false.
                    if (!mSeq.ReadXml(xmlNode))
                    {
                        succeed = false;
                    }

                    // The first sequence with a given name is kept; later duplicates are dropped
                    // and make the load report false.
                    if (SEQUENCES.ContainsKey(mSeq.Name))
                    {
                        succeed = false;
                    }
                    else
                    {
                        SEQUENCES.Add(mSeq.Name, mSeq);
                    }

                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("Cannot load sequence library file " + Filename + ", error: " + e.Message);
                succeed = false;
            }

            return succeed;

        }

        /// <summary>
        /// Writes each sequence as a Sequence child under Sequences and saves the file even if some
        /// sequence failed to write, returning false in that case; exceptions are logged and return
        /// false.
        /// </summary>
        public bool Save()
        {
            bool succeed = true;

            try
            {
                var xmlDoc = RallazoXmlTools.CreateXmlDoc();
                
                var xmlRoot = RallazoXmlTools.FindNode(xmlDoc, "Sequences", true);
                if (xmlRoot == null) return false;

                foreach (var seqitem in SEQUENCES.Keys)
                {
                    var xmlNodeSeq = RallazoXmlTools.AddNode(xmlRoot, "Sequence");
                    if (SEQUENCES[seqitem].WriteXml(xmlNodeSeq) == false)
                    {
                        succeed = false;
                    }
                }
                xmlDoc.Save(Filename);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("Cannot save sequence library file " + Filename + ", error: " + e.Message);
                succeed = false;
            }
            return succeed;
        }

    }
}
