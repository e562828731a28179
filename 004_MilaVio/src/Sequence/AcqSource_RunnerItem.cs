using System;
using System.Collections.Generic;
using System.IO;

using FITS;
using MilaVio.Acquisition;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Device;
using MilaVio.Device.Camera;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Classe de bases pour les Runners d'acquisition utilisant des SequenceItem
    /// </summary>
    public abstract class AcqSource_RunnerItem : AcqSource_Runner
    {
        /// <summary>
        /// Item de séquence à exécuter
        /// </summary>
        private AcqSource_Item SOURCE_ITEM
        {
            get
            {
                // Null when SOURCE is not an AcqSource_Item. Run and GetDurationEstimation
                // dereference it directly, so the source must be of that type.
                return SOURCE as AcqSource_Item;
            }
        }

        /// <summary>
        /// Génère le nom du fichier d'image resultant de l'acquisition renseignée
        /// </summary>
        /// <param name="dtStart">Date de l'acquisiton</param>
        /// <param name="iteration">Iteration courante</param>
        /// <param name="p_camResults">Résultats de l'acquisition</param>
        /// <param name="filename">Nom de l'image en sortie</param>
        /// <returns></returns>
        virtual protected bool GenerateImageName(DateTime dtStart, int iteration, CameraResults camResults, CameraParams camParams, IAcqSource p_source, out string filename)
        {
            // Default gives no name and false, so OnImageAcquired reports failure for a save
            // unless a derived runner supplies a name.
            filename = "";
            return false;
        }

        /// <summary>
        /// Fonction appelée à la fin de l'acquisition d'une image
        /// </summary>
        /// <param name="p_dicDeviceRes"></param>
        /// <param name="p_iteration"></param>
        /// <param name="p_dtSequenceStart"></param>
        /// <param name="p_source"></param>
        /// <returns></returns>
        public override bool OnImageAcquired(Dictionary<DeviceIdentifier, DeviceRunResult> p_dicDeviceRes, int p_iteration, DateTime p_dtSequenceStart, IAcqSource p_source, bool saveImg)
        {
            // The header is filled before the save check, so a header failure fails the image even
            // when nothing is to be saved.
            FitsHeader fitsHeader;
            if (!FillImageHeader(p_dicDeviceRes, p_source, out fitsHeader))
            {
                return false;
            }

            if (!saveImg)
            {
                // Il n'y a pas de sauvegarde d'image a faire
                return true;
            }

            // Généraion du nom de l'image
            if (!p_dicDeviceRes.ContainsKey(DeviceIdentifier.Camera1))
            {
                // With no Camera1 result there is no image to write. This counts as success.
                return true; //pas de caméra, on ne peut pas créer le fichier
            }

            DeviceRunResult deviceResult = p_dicDeviceRes[DeviceIdentifier.Camera1];

            CameraResults camRes = deviceResult.Results as CameraResults;
            if (camRes == null)
            {
                return false;
            }

            CameraParams camParams = deviceResult.Params as CameraParams;
            if (camRes == null)
            {
                return false;
            }

            // A failed exposure is neither named nor written.
            if (!camRes.Succeeded)
            {
                return false;
            }

            string fileName;
            if (!GenerateImageName(p_dtSequenceStart, p_iteration, camRes, camParams, p_source, out fileName))
            {
                return false;
            }

            // Sauvegarde de l'image
            FileInfo fi = new FileInfo(fileName);
            // The result of the save is the result of the whole callback.
            return camRes.Image.Save(fi, false, false);
        }

        /// <summary>
        /// Excécute le runner
        /// </summary>
        public override void Run()
        {
            base.Run();

            SequenceItem_result seqResult;
            // The item runs against every device of the running context, not only the ones it
            // lists.
            RunItem(SOURCE_ITEM.SEQUENCE_ITEM, RallazoRunningContext.Instance.CONTEXT_DEVICES.DEVICES, out seqResult);

            // Only a runner without a parent raises the finished notification here, and it does so
            // with an empty SequenceResult.
            if (PARENT_RUNNER == null)
            {
                NotifyRunFinished(this, new AcqResultEventArgs(new SequenceResult()));
            }

        }

        /// <summary>
        /// Retourne la durée estimée de l'acquisition
        /// </summary>
        /// <returns></returns>
        public override TimeSpan GetDurationEstimation()
        {
            // The estimate follows the source's preview-mode flag.
            return SOURCE_ITEM.SEQUENCE_ITEM.GetDurationEstimation(SOURCE.PREVIEW_MODE.ACTIVATED);
        }
    }
}
