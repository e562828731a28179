/*
 * Describes how one acquisition is carried out: frame count, looping, file saving, target
 * observation and per-device parameters, with a camera entry built in. It relays accessibility
 * changes of the chosen observation, looked up by name in the running context, as its own
 * AcquisitionAvailabilityChanged event. Clone returns a protocol that shares the observation,
 * folder and basket references but owns duplicated device parameters.
 */
using System.Windows.Threading;
using System.Timers;
using System.IO;
using MilaVio.Sequence;
using MilaVio.Config;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Resources.Localization;
using MilaVio.Sequence.Observation;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Img;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;

namespace MilaVio.Acquisition
{
    /// <summary>
    /// Main information on how to acquire
    /// </summary>
    public class AcquisitionProtocol
    {
        
        RallazoObservation m_observation;

       
        AccessEventHandler m_evObsAccessChanged;
        public event AccessEventHandler AcquisitionAvailabilityChanged;

        #region public Parameters
        public RallazoObservation ObservationContext
        {
            get { return m_observation; }
            // Moves the accessibility subscription from the old observation's entry to the new
            // one, so the protocol listens to one observation at a time; assigning the same
            // instance does nothing. The new value must be non-null, and its Name must resolve in
            // UiGlobalContext, because both are used for the lookup.
            private set
            {
                if (m_observation != value)
                {
                    if (m_observation != null)
                    {
                        RallazoRunningContext.Instance.UiGlobalContext[m_observation.Name].Access.AccessibilityChanged -= m_evObsAccessChanged;
                    }
                    m_observation = value;
                    RallazoRunningContext.Instance.UiGlobalContext[m_observation.Name].Access.AccessibilityChanged += m_evObsAccessChanged;
                }
            }
        }
        public int FrameCount { get; set; }
        public bool CaptureLoop { get; set; }

        public bool SaveToFile { get; set; }

        public DirectoryInfo Folder { get; set; }

        public string RootName { get; set; }

        public int StartingIndex { get; set; }

        public bool NotifyNewImage { get; set; }

        public RallazoBasket ImageCategory { get; set; }


        /// <summary>
        /// Returns the stored Camera1 entry, so edits to the result persist in this protocol. The
        /// constructor adds that entry and Clone copies every key, so the fallback only applies
        /// when the entry is absent. That fallback logs a warning and returns a fresh CameraParams
        /// that is never stored.
        /// </summary>
        public CameraParams CameraParams()
        {
            if (DicDeviceParams.ContainsKey(DeviceIdentifier.Camera1))
            {
                return (CameraParams)DicDeviceParams[DeviceIdentifier.Camera1];
            }
            RallazoLogger.LogWarning("Empty camera param returned", LogLevel.Basic, true);
            return new CameraParams();
        }

        public RallazoEncodingFormat FileEncodingFormat { get; set; }
       
        #endregion


        /// <summary>
        /// Private, so only the constructor and Clone fill it.
        /// </summary>
        private DevicesParametersDictionary DicDeviceParams = new DevicesParametersDictionary();

        public AcquisitionProtocol()
        {
            // Must exist before ObservationContext is first assigned below, because the setter
            // subscribes this delegate.
            m_evObsAccessChanged = new AccessEventHandler(OnObservationAccessibilityChanged);
            
            DicDeviceParams.Add(DeviceIdentifier.Camera1, new CameraParams());

            ObservationContext = new RallazoObservation();
            FrameCount = 1;
            CaptureLoop = false;
            SaveToFile = false;
            Folder = RallazoConfig.INSTANCE.SessionDefaultFolder;
            RootName = "";
            StartingIndex = 1;
            NotifyNewImage = false;
            ImageCategory = new RallazoBasket();
            FileEncodingFormat = new RallazoEncodingFormat(EnumFileEncodingFormat.FIT);
        }

        void NotifyAcquisitionAvailabilityChanged(bool p_availability)
        {
            if (AcquisitionAvailabilityChanged != null)
                AcquisitionAvailabilityChanged(this, new AccessEventArgs(p_availability));
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            NotifyAcquisitionAvailabilityChanged(args.Accessible);
        }
      

        /// <summary>
        /// The object initializer runs the constructor first, so the clone briefly subscribes to a
        /// fresh observation before the setter moves it to the shared one. FileEncodingFormat is
        /// not copied, and the clone keeps the constructor's FIT format.
        /// </summary>
        public AcquisitionProtocol Clone()
        {
            // only the last value are cloned
            AcquisitionProtocol clone = new AcquisitionProtocol()
            {
                ObservationContext = this.ObservationContext,
                FrameCount = FrameCount,
                CaptureLoop = this.CaptureLoop,
                SaveToFile = SaveToFile,
                Folder = Folder,
                RootName = RootName,
                StartingIndex = StartingIndex,
                NotifyNewImage = NotifyNewImage,
                ImageCategory = ImageCategory
            };

            // Replaces the constructor's default camera entry so that each key is added once, with
            // a duplicate of this protocol's value. Editing the clone's device parameters
            // therefore leaves the original untouched.
            clone.DicDeviceParams = new DevicesParametersDictionary();

            foreach (DeviceIdentifier id in DicDeviceParams.Keys)
            {
                clone.DicDeviceParams.Add(id, DicDeviceParams[id].Duplicate());
            }

            return clone;
        }

        /// <summary>
        /// Exposure is read through CameraParams(), so a missing camera entry logs a warning here
        /// as well.
        /// </summary>
        public override string ToString()
        {
            return string.Format(RallazoStrings.AcquisitionContext_ToString,
                this.CameraParams().Exposure_ms,
                FrameCount,
                StartingIndex, 
                ObservationContext.Name);
        }
    }
}
