/*
 * Publishes acquisition notifications through one process-wide object, so producers and UI can
 * meet without holding references to each other. The static Notify methods record state and raise
 * the matching events on the shared instance, and listeners subscribe through Instance. Handlers
 * run synchronously on the thread that calls the Notify method, so UI subscribers must marshal to
 * their own dispatcher.
 */
using System;

namespace MilaVio.Acquisition
{
    public class AcquisitionEvent
    {
        /// <summary>
        /// Created once when the type is first used. The private constructor means no other
        /// instance can exist, and it starts in the Available state.
        /// </summary>
        static AcquisitionEvent m_instance = new AcquisitionEvent();
        private AcquisitionEvent()
        {
            AcqStatus = AcquisitionStatus.Available;
        }

        /// <summary>
        /// Evénement déclenché à la fin de l'acquisition d'une image Caméra
        /// </summary>
        public event NewImageFileEventHandler NewImageFileAvailable;

        /// <summary>
        /// Evénement déclenché à la fin de l'acquisition d'une image Caméra
        /// </summary>
        public event AcquiredImageEventHandler NewImageAvailable;

        /// <summary>
        /// Evénement déclenché au début de l'acquisition d'une big image
        /// </summary>
        public event EventHandler AcquisitionStarted;

        /// <summary>
        /// Evénement déclenché à la fin de l'acquisition d'une big image
        /// </summary>
        public event EventHandler AcquisitionEnded;

        public event StatusHandler StatusChanged;

        public AcquisitionStatus AcqStatus { get; set; }

        public static AcquisitionEvent Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// Stores the status before raising any event, so handlers that read AcqStatus see the new
        /// value. StatusChanged fires first. Then exactly one of AcquisitionStarted (for Busy) or
        /// AcquisitionEnded (for every other status, Available included) fires, so each non-Busy
        /// notification counts as an end even when no start preceded it.
        /// </summary>
        public static void NotifyStatusChange(AcquisitionStatus p_status)
        {
            Instance.AcqStatus = p_status;
            if (Instance.StatusChanged != null)
            {
                Instance.StatusChanged(Instance, new AcqStatusEventArgs(p_status));
            }

            if (p_status == AcquisitionStatus.Busy)
            {
                if (Instance.AcquisitionStarted != null)
                    Instance.AcquisitionStarted(Instance, new EventArgs());
            }
            else
            {
                if (Instance.AcquisitionEnded != null)
                    Instance.AcquisitionEnded(Instance, new EventArgs());
            }
        }

        /// <summary>
        /// Does nothing when nobody is subscribed. The file name is passed through unchecked, null
        /// included.
        /// </summary>
        public static void NotifyNewAcquiredFile(string p_inFilename)
        {
            if (Instance.NewImageFileAvailable != null)
            {
                Instance.NewImageFileAvailable(Instance, new NewImageFileEventArgs(p_inFilename));
            }
        }

        public static void NotifyNewAcquiredImage(MilaVio.Device.Camera.CameraResults p_acquiredImage)
        {
            if (Instance.NewImageAvailable != null)
            {
                Instance.NewImageAvailable(Instance, new AcquiredImageEventArgs(p_acquiredImage));
            }
        }
    }

    public class AcqStatusEventArgs : EventArgs
    {
        /// <summary>
        /// A public field rather than a property, so subscribers read args.m_status.
        /// </summary>
        public AcquisitionStatus m_status;
        public AcqStatusEventArgs(AcquisitionStatus p_status)
        {
            m_status = p_status;
        }
    }

    public class AcquiredImageEventArgs : EventArgs
    {
        public MilaVio.Device.Camera.CameraResults Result { get; set; }
        public AcquiredImageEventArgs(MilaVio.Device.Camera.CameraResults p_result)
        {
            Result = p_result;
        }
    }

    public class NewImageFileEventArgs : EventArgs
    {
        public string Filename { get; set; }
        public NewImageFileEventArgs(string p_filename)
        {
            Filename = p_filename;
        }
    }
}
