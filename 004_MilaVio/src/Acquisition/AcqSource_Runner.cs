/*
 * Abstract base for acquisition runners that drive the devices of one acquisition source and
 * report progress and completion through events. Run_Async raises the Busy status, aborts any
 * earlier thread of this runner that is still alive, and starts the virtual Run on a new thread
 * named Acquisition. The base Run only clears the stop flag and seeds the progress totals. RunItem
 * runs every non-camera device of a sequence item once, then runs the camera for the requested
 * image count and hands each image to the abstract OnImageAcquired. The device being run is kept
 * behind a static lock so RequestStop can stop it from another thread, and NotifyRunFinished puts
 * the source's devices to rest before raising OnRunFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MilaVio.Common;
using MilaVio.Device;
using MilaVio.Resources.Localization;
using MilaVio.Common.Log;
using MilaVio.Common.Context;
using FITS;
using MilaVio.Common.Tools;
using MilaVio.Device.Camera;
using MilaVio.Device.USIS;
using MilaVio.Device.Rotator;
using MilaVio.Sequence;
using MilaVio.Config;

using USIS.Property;
using MilaVio.Acquisition;


namespace MilaVio.Acquisition
{
    public abstract class AcqSource_Runner : IAcqSource_Runner
    {
        /// <summary>
        /// Static, so one lock is shared by every runner instance: guarding CURRENT_DEVICE in one
        /// runner also blocks device access in all the others.
        /// </summary>
        private static object s_lockDevice = new object();

        /// <summary>
        /// Date et heure de démarrage du runner
        /// </summary>
        DateTime m_dtStart;

        /// <summary>
        /// Device en cours d'utilisation
        /// </summary>
        IRallazoDevice m_deviceCurrent;

        /// <summary>
        /// Thread Principal d'exécution
        /// </summary>
        Thread m_threadRun;

        #region Propriétés
        /// <summary>
        /// Séquence source
        /// </summary>
        public IAcqSource SOURCE { get; set; }

        /// <summary>
        /// Pointeur vers le runner englobant pour la synchornisation de la progression totale dans l'hiérarchie des runners imbriqués
        /// </summary>
        public IAcqSource_Runner PARENT_RUNNER { get; set; }

        /// <summary>
        /// Arrêt demandé
        /// </summary>
        public bool STOP_Requested { get; set; }

        /// <summary>
        /// Etat final du runner
        /// </summary>
        public event AcqResultEventHandler OnRunFinished;

        /// <summary>
        /// Raised synchronously through NotifyRunProgress, so a slow handler delays RunItem between
        /// devices and images.
        /// </summary>
        public event AcqProgressStatusEventHandler OnRunProgress;


        /// <summary>
        /// Status de progression du runner
        /// </summary>
        public AcqProgressStatus PROGRESS_STATUS { get; set; }

        /// <summary>
        /// Zone thread safe pour la manipulation de la propriété CURRENT_DEVICE
        /// </summary>
        IRallazoDevice CURRENT_DEVICE
        {
            // Reads and writes take the static lock so that RequestStop, called from another
            // thread, sees the device that RunDevice has just set.
            get
            {
                lock (s_lockDevice)
                {
                    return this.m_deviceCurrent;
                }
            }
            set
            {
                lock (s_lockDevice)
                {
                    this.m_deviceCurrent = value;
                }
            }
        }
        #endregion


        /// <summary>
        /// A new runner has no parent, a fresh progress status and no stop request; SOURCE must be
        /// assigned before Run, which reads it without a null check.
        /// </summary>
        public AcqSource_Runner()
        {
            PARENT_RUNNER = null;
            PROGRESS_STATUS = new AcqProgressStatus();
            STOP_Requested = false;

        }

        /// <summary>
        /// Démarrer l'acquisition en mode asynchrone
        /// </summary>
        public void Run_Async()
        {
            // Busy is raised on the caller's thread before the worker starts; the matching
            // Available is raised by NotifyRunFinished.
            AcquisitionEvent.NotifyStatusChange(AcquisitionStatus.Busy);
            // An earlier thread of this runner that is still alive is aborted before the new
            // thread replaces it in m_threadRun.
            if (m_threadRun != null)
            {
                if (m_threadRun.IsAlive)
                {
                    m_threadRun.Abort();
                }
            }
            // The thread calls the virtual Run, so a subclass override is what actually executes
            // on it.
            m_threadRun = new Thread(Run) {Name= "Acquisition" };
            m_threadRun.Start();
        }

        /// <summary>
        /// Point d'entrée du thread principal d'exécution
        /// </summary>
        public virtual void Run()
        {
            // Clears any stop left over from an earlier run, so a RequestStop made before this
            // point is lost.
            STOP_Requested = false;
            CURRENT_DEVICE = null;
            m_dtStart = DateTime.Now;
            PROGRESS_STATUS.IsPreview = SOURCE.PREVIEW_MODE;
            // The total duration is estimated only while it is still zero, so a value that is
            // already set is kept.
            if (PROGRESS_STATUS.TOTAL.DURATION.TotalSeconds == 0)
            {
                PROGRESS_STATUS.TOTAL.DURATION = SOURCE.GetDurationEstimation(SOURCE.PREVIEW_MODE.ACTIVATED);
            }

            // A COUNT of 1 is treated as unset and replaced by the source's image count, e.g. 1
            // becomes 20 for a source with 20 images, while a COUNT of 5 stays 5; preview always
            // forces it to 1.
            if (PROGRESS_STATUS.TOTAL.COUNT == 1 && !SOURCE.PREVIEW_MODE.ACTIVATED)
            {
                PROGRESS_STATUS.TOTAL.COUNT = SOURCE.GetImageCount();
            }
            else if(SOURCE.PREVIEW_MODE.ACTIVATED)
            {
                PROGRESS_STATUS.TOTAL.COUNT = 1;
            }
        }

        /// <summary>
        ///abstract Méthode globale de notification de fin d'un image acquisition traitée dans le backoffice
        /// </summary>
        /// <param name="p_dicDeviceRes"></param>
        /// <returns>Renvoie false si le traitement est insatisfaisant; traitement interrompu</returns>
        public abstract Boolean OnImageAcquired(Dictionary<DeviceIdentifier, DeviceRunResult> p_dicDeviceRes, int p_iteration, DateTime p_dtSequenceStart, IAcqSource p_source, bool saveImg);

        /// <summary>
        /// Demande l'arrêt du runner
        /// </summary>
        /// <param name="immediate"></param>
        public virtual void RequestStop(bool immediate)
        {
            // RunItem polls this flag between devices and between images; without immediate, the
            // device call in progress finishes first, while with immediate the current device is
            // also told to Stop under the lock.
            STOP_Requested = true;
            if (immediate)
            {
                lock (s_lockDevice)
                {
                    if (m_deviceCurrent != null)
                    {
                        m_deviceCurrent.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Méthode à appeler par un runner pour arrêter tous les composant de l'acquisition (et lacher les objets devices)
        /// </summary>
        protected virtual void RunFinished()
        {
            // Calls Rest on each of the source's devices that is present in the running context's
            // device table; identifiers missing from the table are skipped.
            foreach (DeviceIdentifier l_idDev in SOURCE.GetDeviceServiceList())
            {
                if (RallazoRunningContext.Instance.CONTEXT_DEVICES.DEVICES.ContainsKey(l_idDev))
                {
                    RallazoRunningContext.Instance.CONTEXT_DEVICES.DEVICES[l_idDev].Rest();
                }
            }
        }


        /// <summary>
        /// Méthode de PUBLISH de l'évènement de fin d'execution du runner
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void NotifyRunFinished(object sender, AcqResultEventArgs e)
        {
            // The final progress event, RunFinished and OnRunFinished happen only when a handler
            // is attached; without one, IsFinished stays unset and no device is rested, but
            // Available is still announced.
            if (OnRunFinished != null)
            {
                // IsFinished is set before the last progress event so that listeners can tell it
                // is the final one.
                PROGRESS_STATUS.IsFinished = true;
                NotifyRunProgress(this, new AcqProgressStatusEventArgs(PROGRESS_STATUS));
                RunFinished();
                OnRunFinished(sender, e);
            }
            AcquisitionEvent.NotifyStatusChange(AcquisitionStatus.Available);
        }

        /// <summary>
        /// Méthode de PUBLISH de l'évènement de progression du runner
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void NotifyRunProgress(object sender, AcqProgressStatusEventArgs e)
        {
            if (OnRunProgress != null)
            {
                OnRunProgress(sender, e);
            }
        }




        /// <summary>
        /// Méthode de production des headers d'une image à partir des résultats disponibles
        /// </summary>
        /// <param name="devicesResults">Dictionnaire des résultats d'exécution des devices</param>
        /// <param name="p_source">Source d'acquisition</param>
        /// <param name="header">Header renvoyé par la méthode</param>
        /// <returns></returns>
        protected virtual bool FillImageHeader(Dictionary<DeviceIdentifier, DeviceRunResult> devicesResults, IAcqSource p_source, out FitsHeader header)
        {
            // Works in two passes: the first builds the base header from a camera result, the
            // second adds keys from rotator and USIS results. A result of the wrong type in either
            // pass returns false, and in the second pass header already holds the keys written so
            // far.
            header = null;

            //find any camera result
            foreach (DeviceIdentifier idDev in devicesResults.Keys)
            {
                // Only the first camera key in dictionary order is used; the break after it ends
                // this pass.
                if (idDev.DeviceType == ERallazoDeviceType.Camera)
                {
                    DeviceRunResult devRes = devicesResults[idDev];
                    CameraResults cameraRes = devRes.Results as CameraResults;
                    if (cameraRes == null)
                    {
                        return false;
                    }
                    CameraParams cameraParams = devRes.Params as CameraParams;
                    if (cameraParams == null)
                    {
                        return false;
                    }

                    // Keys are written into the header object taken from the camera image.
                    header = cameraRes.Image.m_header;
                    header.SetKey("SWCREATE", RallazoConfig.INSTANCE.PrivitoVersion);
                    header.SetKey("NAXIS", 2);
                    header.SetKey("NAXIS1", cameraRes.Image.Width);
                    header.SetKey("NAXIS2", cameraRes.Image.Height);
                    header.SetKey("BIN1", cameraParams.Binning_Col);
                    header.SetKey("BIN2", cameraParams.Binning_Row);
                    header.SetKey("DATAMAX", cameraRes.Image.MaxPixelAduCapacity);
                    header.SetKey("DATAMIN", 0);
                    header.SetKey("BSCALE", 1);
                    header.SetKey("BZERO", 0);

                    // Start and end are written in UTC; FFF drops trailing zeros of the fraction,
                    // e.g. a fraction of .500 is written as .5.
                    header.SetKey("DATE-OBS", cameraRes.dtStarted.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.FFF"));
                    header.SetKey("DATE-END", cameraRes.dtEnded.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.FFF"));

                    // JD-MID is the Julian day at half the exposure: a start at 20:00:00 and an
                    // end at 20:00:10 give a 5 s shift, so 20:00:05 UTC is converted.
                    TimeSpan duration = cameraRes.dtEnded - cameraRes.dtStarted;
                    TimeSpan shift = new TimeSpan(duration.Ticks / 2);
                    header.SetKey("JD-OBS", RallazoConvert.GetJulianDay(cameraRes.dtStarted.ToUniversalTime()), "#.####");
                    header.SetKey("JD-MID", RallazoConvert.GetJulianDay(cameraRes.dtStarted.Add(shift).ToUniversalTime()), "#.####");
                    // Exposure is converted from milliseconds to seconds, e.g. 2500 ms gives an
                    // EXPTIME of 2.5.
                    header.SetKey(new FitsKey("EXPTIME", cameraParams.Exposure_ms / 1000.0, ""));

                    // A NaN temperature leaves CCD-TEMP out instead of writing NaN.
                    if (!double.IsNaN(cameraRes.Temperature_deg))
                    {
                        header.SetKey(new FitsKey("CCD-TEMP", cameraRes.Temperature_deg, "0.00"));
                    }
                    break;
                }
            }
            if (header == null)
            {
                //aucun device montrant une camra dans le résultat
                return false;
            }

            //iterate over all devices
            foreach (DeviceIdentifier idDev in devicesResults.Keys)
            {
                // The camera key is visited again here and falls to default; only Rotator and Usis
                // entries add keys in this pass.
                DeviceRunResult devRes = devicesResults[idDev];
                switch (idDev.DeviceType)
                {
                    #region CAS Rotator
                    case ERallazoDeviceType.Rotator:

                        // The rotator key comes from the device's Params, not from its Results.
                        RotatorParams rotatorParams = devRes.Params as RotatorParams;
                        if (rotatorParams == null)
                        {
                            return false;
                        }
                        header.SetKey(new FitsKey("POLANGLE", rotatorParams.Angle_deg, ""));
                        break;
                    #endregion
                    #region CAS Usis
                    case ERallazoDeviceType.Usis:

                        UsisResults usisRes = devRes.Results as UsisResults;
                        if (usisRes == null)
                        {
                            return false;
                        }
                        // Each USIS property decides through GetFitsKey whether it maps to a FITS
                        // key; properties returning false are skipped.
                        foreach (USIS_Property p in usisRes.Properties.Values)
                        {
                            FitsKey fitsKey;
                            if (p.GetFitsKey(out fitsKey))
                            {
                                header.SetKey(fitsKey);
                            }
                        }

                        break;
                    #endregion
                    #region AUTRES CAS
                    default:
                        //aucun header
                        break;
                    #endregion
                }
            }
            return true;
        }

        /// <summary>
        /// Méthode principale d'exécution des composants de la séquence
        /// </summary>
        /// <param name="p_seqElem">Séquence à exécuter</param>
        /// <returns></returns>
        public bool RunItem(SequenceItem p_seqElem, Dictionary<DeviceIdentifier, IRallazoDevice> p_seqDeviceToUse, out SequenceItem_result p_outResults)
        {
            // Every device the item configures must be in p_seqDeviceToUse; if one is missing the
            // method logs it and returns false before any device runs, leaving TIME_END unset.
            bool isRunSucceeded = true;
            p_outResults = new SequenceItem_result();
            p_outResults.TIME_START = DateTime.Now;

            Dictionary<DeviceIdentifier, DeviceRunResult> dicdevicesResults = new Dictionary<DeviceIdentifier, DeviceRunResult>();

            foreach (DeviceIdentifier seqDevice in p_seqElem.DicDeviceParams.Keys)
            {
                if (!p_seqDeviceToUse.ContainsKey(seqDevice))
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.AcqSourceRunner_missingDevice,
                                            RallazoDeviceType.Name(seqDevice.DeviceType))
                                            );
                    return false;
                }
            }

            //estimation progression
            if (p_seqElem.DicDeviceParams.ContainsKey(DeviceIdentifier.Camera1))
            {
                // Image progress is reset to 0 of Count, with the item's estimated duration,
                // before any device runs.
                CameraParams cameraParams = p_seqElem.DicDeviceParams[DeviceIdentifier.Camera1] as CameraParams;
                TimeSpan expectedDuration = p_seqElem.GetDurationEstimation(true);

                this.PROGRESS_STATUS.IMAGE.Set(0, cameraParams.Count, DateTime.Now, expectedDuration);
                NotifyRunProgress(this, new AcqProgressStatusEventArgs(PROGRESS_STATUS));
            }

            //récupérer l'ID du camera
            DeviceIdentifier cameraId = DeviceIdentifier.Null;

            //Démarrer les devices qui ne sont pas des caméras
            foreach (DeviceIdentifier idDev in p_seqElem.DicDeviceParams.Keys)
            {
                // Cameras are deferred: the last camera key reached in this loop is remembered and
                // run after the other devices.
                if (idDev.DeviceType == ERallazoDeviceType.Camera)
                {
                    cameraId = idDev;
                    continue;
                }
                // IsWorking is true only while a non-camera device runs, and the elapsed time is
                // added to progress afterwards.
                this.PROGRESS_STATUS.IsWorking = true;
                DateTime start = DateTime.Now;
                IDeviceResults result = RunDevice(p_seqElem, p_seqDeviceToUse, idDev);
                DeviceRunResult devResults = new DeviceRunResult() { Results = result, Params = p_seqElem.DicDeviceParams[idDev] };
                dicdevicesResults.Add(idDev, devResults);

                // A failing device still has its result recorded, but it ends this loop and keeps
                // the camera from running; a stop request also ends the loop after the current
                // device.
                if (result.Succeeded == false)
                {
                    isRunSucceeded = false;
                }
                this.PROGRESS_STATUS.IsWorking = false;
                this.PROGRESS_STATUS.Increase(DateTime.Now - start);
                if (STOP_Requested == true)
                {
                    break;
                }
                if (isRunSucceeded == false)
                {
                    break;
                }
            }


            //Démarrer la caméra avec suivi itétractif visuel
            if (isRunSucceeded && cameraId.DeviceType != ERallazoDeviceType.Null && STOP_Requested == false)
            {
                // Camera parameters are read from cameraId, the camera actually run, found among
                // the keys of DicDeviceParams.
                CameraParams cameraParams = p_seqElem.DicDeviceParams[cameraId] as CameraParams;
                // The do loop repeats the whole image series while preview looping is on and no
                // stop is requested; outside preview it runs exactly once.
                do
                {
                    // Preview takes a single image per pass, otherwise Count images; e.g. with
                    // Count 10 the camera runs ten times, image i is reported as i of 10 and
                    // passed to OnImageAcquired as i + 1.
                    for (int i = 0; i < (SOURCE.PREVIEW_MODE.ACTIVATED ? 1 : cameraParams.Count); i++)
                    {
                        TimeSpan expectedDuration = p_seqElem.GetDurationEstimation(true);
                        this.PROGRESS_STATUS.IMAGE.Set(i, cameraParams.Count, DateTime.Now, expectedDuration);
                        NotifyRunProgress(this, new AcqProgressStatusEventArgs(PROGRESS_STATUS));

                        DateTime start = DateTime.Now;
                        IDeviceResults result = RunDevice(p_seqElem, p_seqDeviceToUse, cameraId);
                        // This is the elapsed time minus the estimate, logged as download
                        // overhead, e.g. 2.3 s elapsed for a 2 s estimate gives 300 ms; unlike the
                        // other devices, only this overhead is added to progress.
                        TimeSpan realDuration = DateTime.Now - start - expectedDuration;
                        RallazoLogger.LogInfo($"Image duration {expectedDuration.TotalMilliseconds}; download={realDuration.TotalMilliseconds}", LogLevel.Expert);
                        DeviceRunResult devResults = new DeviceRunResult() { Results = result, Params = p_seqElem.DicDeviceParams[cameraId] };
                        // The camera entry is replaced on each image, so OnImageAcquired sees only
                        // the latest image together with the non-camera results from before the
                        // loop.
                        if (!dicdevicesResults.ContainsKey(cameraId))
                        {
                            dicdevicesResults.Add(cameraId, devResults);
                        }
                        else
                        {
                            dicdevicesResults[cameraId] = devResults;
                        }
                        // Once an image fails, isRunSucceeded stays false, so the remaining images
                        // are still taken but none of them is passed to OnImageAcquired.
                        if (result.Succeeded == false)
                        {
                            isRunSucceeded = false;
                        }
                        // TOTAL.CURRENT counts every image taken, preview images included.
                        this.PROGRESS_STATUS.TOTAL.CURRENT++;
                        this.PROGRESS_STATUS.Increase(realDuration);

                        if (isRunSucceeded)
                        {
                            // Preview images still reach OnImageAcquired, with saveImg set to
                            // false; the boolean that OnImageAcquired returns is not used here.
                            bool saveImage = (this.SOURCE.PREVIEW_MODE.ACTIVATED == false);
                            OnImageAcquired(dicdevicesResults, i + 1, p_outResults.TIME_START, SOURCE, saveImage);
                        }
                        // Breaking here ends the image series, and the do-while condition then
                        // also ends preview looping.
                        if (STOP_Requested == true)
                        {
                            break;
                        }
                    }
                }
                //début boucle preview
                while (this.SOURCE.PREVIEW_MODE.ACTIVATED && SOURCE.PREVIEW_MODE.LOOP && STOP_Requested == false);
            }
            // TIME_END is set on every path except the early return for a missing device.
            p_outResults.TIME_END = DateTime.Now;
            return isRunSucceeded;
        }

        /// <summary>
        /// Méthode d'exécution d'un device
        /// </summary>
        /// <param name="device_id"></param>
        private IDeviceResults RunDevice(SequenceItem p_seqElem, Dictionary<DeviceIdentifier, IRallazoDevice> p_seqDeviceToUse, DeviceIdentifier device_id)
        {
            // The device is stored before the blocking Run so that RequestStop(true) can reach it
            // while it runs; it is not cleared afterwards, so a later immediate stop targets the
            // last device used.
            CURRENT_DEVICE = p_seqDeviceToUse[device_id];
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            // The stopwatch runs only at the Expert log level; at that level the logged time is
            // the measured wall time of Run, not the device's own Duration().
            if (RallazoLogger.INSTANCE.Level == LogLevel.Expert)
            {
                stopwatch.Start();
            }
            IDeviceResults result = CURRENT_DEVICE.Run(p_seqElem.DicDeviceParams[device_id]);

            // Only successes are logged here; the caller reads Succeeded and handles failures.
            if (result.Succeeded == true)
            {
                string message = string.Format(RallazoStrings.AcqSourceRunner_success, RallazoEnum<ERallazoDeviceType>.GetEnumName(device_id.DeviceType), result.Duration().TotalMilliseconds );
                if (RallazoLogger.INSTANCE.Level == LogLevel.Expert)
                {
                    stopwatch.Stop();
                    message = string.Format(RallazoStrings.AcqSourceRunner_success, RallazoEnum<ERallazoDeviceType>.GetEnumName(device_id.DeviceType), stopwatch.ElapsedMilliseconds );
                }
                RallazoLogger.LogInfo(message, LogLevel.Basic);
            }
            return result;
        }


        /// <summary>
        /// Méthode de récupération de l'estimation de durée de l'exécution du runner
        /// </summary>
        /// <returns></returns>
        public abstract TimeSpan GetDurationEstimation();

        private void OnDeviceEnded(object sender, DeviceRunEventArgs e)
        {
        }
    }
}
