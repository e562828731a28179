using System;
using System.Collections.Generic;
using System.Windows.Controls;

using MilaVio.Acquisition;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Device;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Source d'acquisition de type 'Séquence'
    /// </summary>
    abstract public class AcqSource_Item : IAcqSource
    {
        /// <summary>
        /// Identificateur de la source
        /// </summary>
        public AcqSourceId SOURCE_ID { get { return m_srcID; } }

        // Sequence associée à la source
        public SequenceItem SEQUENCE_ITEM { get; set; }

        // Mode d'acquisition
        public PreviewMode PREVIEW_MODE { get; set; }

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
        /// Constructeur par défaut
        /// </summary>
        public AcqSource_Item()
            :this(new SequenceItem(), new PreviewMode())
        {
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="p_seqItem"></param>
        public AcqSource_Item(SequenceItem seqItem, PreviewMode previewMode)
        {
            // Devices are selectable by default, whereas AcqSource_Sequence always refuses
            // selection.
            CanSelectDevice = true;
            SEQUENCE_ITEM = seqItem;
            PREVIEW_MODE = previewMode;
        }

        /// <summary>
        /// Every item source carries the Manual / SequenceItem / Disk identifier. The field is
        /// protected so subclasses can replace it.
        /// </summary>
        protected AcqSourceId m_srcID = new AcqSourceId(EnumAcqSourceType.Manual, EnumAcqSourceSeqType.SequenceItem, EnumAcqSourceUserType.Disk);

        /// <summary>
        /// Retourne la liste des périphériques adressés par la séquence
        /// </summary>
        /// <returns></returns>
        public List<DeviceIdentifier> GetDeviceServiceList()
        {
            return SEQUENCE_ITEM.GetDeviceList();
        }

        /// <summary>
        /// Permet de choisir ou non les devices de l'item
        /// </summary>
        public bool CanSelectDevice { get; set; }

        /// <summary>
        /// Retourne true si la séquence peut s'exécuter sur les périphériques courants
        /// </summary>
        /// <returns></returns>
        virtual public bool CanRun()
        {
            // Every device used by the item must be in the running context and connected. A
            // missing key, a null entry or a disconnected device gives false. An item with no
            // devices can run.
            try
            {
                foreach (DeviceIdentifier identifier in SEQUENCE_ITEM.GetDeviceList())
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
            }
            catch(Exception e)
            {
                RallazoLogger.LogError(this.GetType().ToString() + " catch error: " + e.Message, LogLevel.Basic, true);
            }
            
            return true;
        }

        // Retourne la durée estimée de l'acquisition
        public TimeSpan GetDurationEstimation(bool previewMode)
        {
            // Uses the flag passed by the caller, not PREVIEW_MODE.
            return SEQUENCE_ITEM.GetDurationEstimation(previewMode);
        }

        // Retourne le nombre d'images
        public int GetImageCount()
        {
            // Counts only the Camera1 images, as SequenceItem.GetImageCount does.
            return SEQUENCE_ITEM.GetImageCount();
        }
    }
}
