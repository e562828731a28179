using System;
using System.Collections.Generic;

using MilaVio.Acquisition;
using MilaVio.Common.Context;
using MilaVio.Config;
using MilaVio.Device;
using MilaVio.Resources.Localization;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Source d'acquisition de type 'Séquence'
    /// </summary>
    abstract public class AcqSource_Sequence : IAcqSource_Sequence
    {
        /// <summary>
        /// Identificateur de la source
        /// </summary>
        public AcqSourceId SOURCE_ID { get { return m_srcID; } }

        // Type de séquence
        public EAcqSourceSeqType SOURCE_SEQTYPE { get { return m_sourceSeqType; } }

        // Sequence associée à la source
        public RallazoSequence SEQUENCE { get; set; }
        /// <summary>
        /// Every sequence source carries the Sequence / Sequence / Disk identifier.
        /// </summary>
        private AcqSourceId m_srcID = new AcqSourceId(EnumAcqSourceType.Sequence, EnumAcqSourceSeqType.Sequence, EnumAcqSourceUserType.Disk);
        private EAcqSourceSeqType m_sourceSeqType = new EAcqSourceSeqType();

        // Mode d'acquistion
        virtual public PreviewMode PREVIEW_MODE
        {
            get { return m_previewMode; }
            set { m_previewMode = value; }
        }
        /// <summary>
        /// Never null on a fresh instance. The virtual property lets subclasses hold the mode
        /// elsewhere.
        /// </summary>
        protected PreviewMode m_previewMode = new PreviewMode();

        // Séquence sélectionnée
        virtual public SequenceItem SelectedItem { get; set; }

        // Type d'utilisateur de la source de séquence
        abstract public EAcqSourceUserType SOURCE_USER { get; }


        /// <summary>
        /// Retourne le type de user control associé
        /// </summary>
        /// <returns></returns>
        abstract public Type GetUserControlType();

        /// <summary>
        /// Sauvegarde la source dans la config
        /// </summary>
        abstract public void Save();
        
        /// <summary>
        /// Crée un runner adapté a la source courante
        /// </summary>
        /// <returns></returns>
        abstract public IAcqSource_Runner GetRunner();

        /// <summary>
        /// Constructeur
        /// </summary>
        public AcqSource_Sequence()
        {
            // Created up front so device lists, estimates and counts work before any sequence is
            // loaded.
            SEQUENCE = new RallazoSequence();
        }

        /// <summary>
        /// Retourne la liste des périphériques adressés par la séquence
        /// </summary>
        /// <returns></returns>
        public List<DeviceIdentifier> GetDeviceServiceList()
        {
            return SEQUENCE.GetDeviceList();
        }

        /// <summary>
        /// Permet de choisir ou non les devices de l'item
        /// </summary>
        public bool CanSelectDevice
        {
            get
            {
                // Always false: the devices come from the sequence itself.
                return false;
            }
        }
        
        /// <summary>
        /// Retourne true si la séquence peut s'exécuter sur les périphériques courants
        /// </summary>
        /// <returns></returns>
        virtual public bool CanRun()
        {
            // Same rule as the item source: every listed device must be present and connected, and
            // an empty list can run. There is no catch here, so exceptions reach the caller.
            foreach (DeviceIdentifier identifier in SEQUENCE.GetDeviceList())
            {
                if (RallazoRunningContext.Instance.CONTEXT_DEVICES.DEVICES.ContainsKey(identifier))
                {
                    IRallazoDevice device = RallazoRunningContext.Instance.CONTEXT_DEVICES.DEVICES[identifier];

                    if (null == device || !device.Connected)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        // Retourne la durée estimée de l'acquisition
        public TimeSpan GetDurationEstimation(bool previewMode)
        {
            TimeSpan ts = new TimeSpan();

            // Sums every item in dicSequence. For example, items of 5 min and 3 min give 8 min,
            // and an empty sequence gives zero.
            foreach (SequenceItem item in SEQUENCE.dicSequence.Values)
            {
                ts = ts.Add(item.GetDurationEstimation(previewMode));
            }

            return ts;
        }

        // Retourne le nombre d'images
        public int GetImageCount()
        {
            int count = 0;
            // Items without a Camera1 entry add nothing to the total.
            foreach (SequenceItem item in SEQUENCE.dicSequence.Values)
            {
                count += item.GetImageCount();
            }
            return count;
        }
    }
}
