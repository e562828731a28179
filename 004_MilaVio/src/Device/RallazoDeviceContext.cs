/*
 * Builds and holds the single registry of connected devices that the rest of the program reads
 * through Instance. The constructor registers the four fixed devices and the USIS devices read
 * from YAML templates. For each fixed device it restores the saved settings, recreates the saved
 * class, reconnects it and keeps it only if the unit's identity matches. The typed properties swap
 * entries in DEVICES, raise OnNewDevice and start or stop that device's timer. The timers created
 * by RestartTimers then raise OnDeviceUpdated periodically.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Device.Camera;
using MilaVio.Device.FilterWheel;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Device.Rotator;
using MilaVio.Device.USIS;

using USIS;

namespace MilaVio.Device
{
    public class RallazoDeviceContext
    {
        //  PROPERTIES
        public static RallazoDeviceContext Instance { get { return s_handle; } }
        /// <summary>
        /// Holds the four fixed entries added by the constructor plus one entry per USIS device
        /// read from the templates. The typed properties below read and replace entries here, so
        /// replacing a device through them keeps this map, the events and the timers in step.
        /// </summary>
        public Dictionary<DeviceIdentifier, IRallazoDevice> DEVICES { get; private set; }

        //  METHODS
        private RallazoDeviceContext()
        {
            // All steps share one try block, so the first exception, for example a failed cast or
            // a template error, abandons every remaining step; devices not yet handled keep
            // whatever instance they hold at that moment.
            try
            {
                // The fixed entries must exist before anything reads the typed properties, because
                // their getters index DEVICES directly and would throw KeyNotFoundException.
                DEVICES = new Dictionary<DeviceIdentifier, IRallazoDevice>();
                DEVICES.Add(DeviceIdentifier.Camera1            , new RallazoDevice_Camera());
                DEVICES.Add(DeviceIdentifier.Rotator1           , new RallazoDevice_Rotator());
                DEVICES.Add(DeviceIdentifier.FilterWheel1       , new RallazoDevice_FilterWheel());
                DEVICES.Add(DeviceIdentifier.LightSource1       , new RallazoDevice_LightSourceSelector());

                //  Usis devices are not constant -> read yaml templates
                ReadUsisDevices();

                //  Get registered devices
                if (RallazoConfig.INSTANCE.CameraAutoConnectAtStartup)
                {
                    // After LoadXml(1) succeeds, the DetectedInfo loaded into the default instance
                    // decides which class to create and what to connect to. With auto-connect on
                    // and a failed load, the default camera added above is kept and no file is
                    // written.
                    if (this.Camera.LoadXml(1))
                    {
                        // The old instance is kept in a local because the assignment below
                        // replaces the dictionary entry it was read from.
                        RallazoDevice_Camera temp_camera = this.Camera;
                        if (temp_camera.DetectedInfo.DeviceType == ERallazoDeviceType.Camera)
                        {
                            // The saved class must derive from RallazoDevice_Camera, or the cast
                            // throws and ends the whole startup sequence through the catch below.
                            this.Camera = (RallazoDevice_Camera)Activator.CreateInstance(temp_camera.DetectedInfo.Class);
                            if (this.Camera.Connect(temp_camera.DetectedInfo, false))
                            {
                                // Connecting is not enough: the serial number the connected camera
                                // reports must equal the saved one, otherwise a fresh unconnected
                                // default replaces it.
                                if (this.Camera.SerialNumber.CompareTo(temp_camera.DetectedInfo.SerialNumber) == 0)
                                {
                                    // Settings are loaded again into the newly created instance,
                                    // since the first LoadXml filled only the default that was
                                    // replaced.
                                    this.Camera.LoadXml(1);
                                    this.Camera.NotifyCropingChanged();
                                }
                                else
                                {
                                    this.Camera = new RallazoDevice_Camera();
                                }

                            }
                            else
                                this.Camera = new RallazoDevice_Camera();
                        }
                        else
                            this.Camera = new RallazoDevice_Camera();
                    }
                }
                else
                    this.Camera = new RallazoDevice_Camera();

                // Rotator and filter wheel follow the camera pattern without a device-type check
                // and regardless of the auto-connect setting. When nothing loads, SaveXml(1)
                // writes the default instance's settings to slot 1.
                if (this.Rotator.LoadXml(1))
                {
                    RallazoDevice_Rotator temp_rotator = this.Rotator;
                    // The cast throws when the saved class is not a rotator class, and the outer
                    // catch then ends startup.
                    this.Rotator = (RallazoDevice_Rotator)Activator.CreateInstance(temp_rotator.DetectedInfo.Class);
                    if (this.Rotator.Connect(temp_rotator.DetectedInfo, false))
                    {
                        if (this.Rotator.SerialNumber.CompareTo(temp_rotator.DetectedInfo.SerialNumber) == 0)
                        {
                            this.Rotator.LoadXml(1);
                        }
                        else
                        {
                            this.Rotator = new RallazoDevice_Rotator();
                        }
                    }
                    else
                        this.Rotator = new RallazoDevice_Rotator();
                }
                else
                    this.Rotator.SaveXml(1);

                if (this.Filterwheel.LoadXml(1))
                {
                    RallazoDevice_FilterWheel temp_filterwheel = this.Filterwheel;
                    this.Filterwheel = (RallazoDevice_FilterWheel)Activator.CreateInstance(temp_filterwheel.DetectedInfo.Class);
                    if (this.Filterwheel.Connect(temp_filterwheel.DetectedInfo, false))
                    {
                        // Filter wheels are matched by text identifier rather than serial number;
                        // identifier is null when the saved connection parameters are of another
                        // type.
                        string identifier = (temp_filterwheel.DetectedInfo.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_TextIdentifier)?.Identifier;
                        // With a null TextIdentifier the null-conditional comparison yields null,
                        // which is not equal to 0, so a fresh default wheel is used.
                        if (this.Filterwheel.TextIdentifier?.CompareTo(identifier) == 0)
                        {
                            this.Filterwheel.LoadXml(1);
                        }
                        else
                        {
                            this.Filterwheel = new RallazoDevice_FilterWheel();
                        }
                    }
                    else
                        this.Filterwheel = new RallazoDevice_FilterWheel();
                }
                else
                    this.Filterwheel.SaveXml(1);

                if (this.LightSourceSelector.LoadXml(1))
                {
                    RallazoDevice_LightSourceSelector temp_cal = this.LightSourceSelector;
                    // If the saved type is not LightSource, the loaded default instance stays in
                    // place without any connection attempt.
                    if (temp_cal.DetectedInfo.DeviceType == ERallazoDeviceType.LightSource)
                    {
                        this.LightSourceSelector = (RallazoDevice_LightSourceSelector)Activator.CreateInstance(temp_cal.DetectedInfo.Class);
                        if (this.LightSourceSelector.Connect(temp_cal.DetectedInfo, false))
                        {
                            string identifier = (temp_cal.DetectedInfo.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_TextIdentifier)?.Identifier;
                            // Serial light sources have no text identifier on either side, and
                            // match as such.
                            if (string.Equals(this.LightSourceSelector.TextIdentifier, identifier))
                            {
                                this.LightSourceSelector.LoadXml(1);
                            }
                            else
                            {
                                this.LightSourceSelector = new RallazoDevice_LightSourceSelector();
                            }
                        }
                        else
                            this.LightSourceSelector = new RallazoDevice_LightSourceSelector();
                    }
                }
                else
                    this.LightSourceSelector.SaveXml(1);

                //  Get registered Usis devices
                foreach (DeviceIdentifier identifier in DEVICES.Keys)
                {
                    // USIS devices reconnect in place: the template-built instance is neither
                    // recreated nor identity-checked, and OnNewDevice fires only when Connect
                    // succeeds. Each one uses its own DeviceNumber as its settings slot.
                    if (identifier.DeviceType == ERallazoDeviceType.Usis)
                    {
                        RallazoDevice_USIS usis = DEVICES[identifier] as RallazoDevice_USIS;
                        if (usis.LoadXml(identifier.DeviceNumber))
                        {
                            if (usis.Connect(usis.DetectedInfo, false))
                            {
                                NotifyDeviceChangedEvent(identifier);
                            }
                        }
                        else
                            usis.SaveXml(identifier.DeviceNumber);
                    }
                }
            }
            catch(Exception e)
            {
                // Only the message is logged; the instance is still created and Instance still
                // returns it.
                RallazoLogger.LogError("Initializing devices error: " + e.Message);
            }
        }

        //  TIMERS
        private System.Windows.Threading.DispatcherTimer m_timerRefreshCamera = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer m_timerRefreshRotator = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer m_timerRefreshFilterWheel = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer m_timerRefreshCalibrator = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer m_timerRefreshUSIS = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Each call builds new timers and attaches the handlers; the timers from the field
        /// initializers have no Tick handler, so periodic refresh events begin only after this
        /// call.
        /// </summary>
        public void RestartTimers()
        {
            //  Camera status
            #region CAMERA status timer
            m_timerRefreshCamera = new System.Windows.Threading.DispatcherTimer();
            m_timerRefreshCamera.Tick += OnTimerRefreshCamera;
            // The camera is polled every 2 seconds.
            m_timerRefreshCamera.Interval = new TimeSpan(0, 0, 2);
            m_timerRefreshCamera.Start();
            #endregion

            //  Rotator
            #region Rotator timer
            m_timerRefreshRotator = new System.Windows.Threading.DispatcherTimer();
            m_timerRefreshRotator.Tick += OnTimerRefreshRotator;
            m_timerRefreshRotator.Interval = new TimeSpan(0, 0, 2);
            m_timerRefreshRotator.Start();
            #endregion

            //  FilterWheel
            #region FilterWheel timer
            m_timerRefreshFilterWheel = new System.Windows.Threading.DispatcherTimer();
            m_timerRefreshFilterWheel.Tick += OnTimerRefreshFilterWheel;
            // 250 ms, so four filter-wheel update events per second.
            m_timerRefreshFilterWheel.Interval = new TimeSpan(0, 0, 0, 0, 250);
            m_timerRefreshFilterWheel.Start();
            #endregion

            //  LightSource
            #region LightSource timer
            m_timerRefreshCalibrator = new System.Windows.Threading.DispatcherTimer();
            m_timerRefreshCalibrator.Tick += OnTimerRefreshCalibrator;
            // 500 ms for the light source.
            m_timerRefreshCalibrator.Interval = new TimeSpan(0, 0, 0, 0, 500);
            m_timerRefreshCalibrator.Start();
            #endregion

            //  USIS
            #region USIS timer
            m_timerRefreshUSIS = new System.Windows.Threading.DispatcherTimer();
            m_timerRefreshUSIS.Tick += OnTimerRefreshUSIS;
            // Days, hours, minutes, seconds and milliseconds: every 5 seconds.
            m_timerRefreshUSIS.Interval = new TimeSpan(0, 0, 0, 5, 0);
            m_timerRefreshUSIS.Start();
            #endregion
        }

        public RallazoDevice_Camera Camera {
            get
            {
                // Returns null after the setter stored null; the cast throws if the entry holds
                // another device class.
                return (RallazoDevice_Camera)DEVICES[DeviceIdentifier.Camera1];
            }
            set
            {
                if (DEVICES.ContainsKey(DeviceIdentifier.Camera1))
                {
                    DEVICES[DeviceIdentifier.Camera1] = value;
                }
                else
                {
                    DEVICES.Add(DeviceIdentifier.Camera1, value);
                }
                // The entry is stored before notifying, so handlers that read Camera see the new
                // instance and the ContainsKey guard in NotifyDeviceChangedEvent passes.
                NotifyDeviceChangedEvent(DeviceIdentifier.Camera1);

                // A null device stops its periodic refresh; any other value starts the timer
                // currently in the field.
                if (value == null)
                    m_timerRefreshCamera.Stop();
                else
                    m_timerRefreshCamera.Start();
            }
        }

        /// <summary>
        /// Same add-or-replace, notify and timer pattern as Camera, driving the rotator timer.
        /// </summary>
        public RallazoDevice_Rotator Rotator
        {
            get
            {
                return (RallazoDevice_Rotator)DEVICES[DeviceIdentifier.Rotator1];
            }
            set
            {
                if (DEVICES.ContainsKey(DeviceIdentifier.Rotator1))
                {
                    DEVICES[DeviceIdentifier.Rotator1] = value;
                }
                else
                {
                    DEVICES.Add(DeviceIdentifier.Rotator1, value);
                }
                NotifyDeviceChangedEvent(DeviceIdentifier.Rotator1);

                if (value == null)
                    m_timerRefreshRotator.Stop();
                else
                    m_timerRefreshRotator.Start();
            }
        }

        /// <summary>
        /// Same pattern as Camera, driving the filter-wheel timer.
        /// </summary>
        public RallazoDevice_FilterWheel Filterwheel
        {
            get
            {
                return (RallazoDevice_FilterWheel)DEVICES[DeviceIdentifier.FilterWheel1];
            }
            set
            {
                if (DEVICES.ContainsKey(DeviceIdentifier.FilterWheel1))
                {
                    DEVICES[DeviceIdentifier.FilterWheel1] = value;
                }
                else
                {
                    DEVICES.Add(DeviceIdentifier.FilterWheel1, value);
                }
                NotifyDeviceChangedEvent(DeviceIdentifier.FilterWheel1);

                if (value == null)
                    m_timerRefreshFilterWheel.Stop();
                else
                    m_timerRefreshFilterWheel.Start();
            }
        }

        /// <summary>
        /// Same pattern as Camera, driving the timer that raises light-source updates.
        /// </summary>
        public RallazoDevice_LightSourceSelector LightSourceSelector
        {
            get
            {
                return (RallazoDevice_LightSourceSelector)DEVICES[DeviceIdentifier.LightSource1];
            }
            set
            {
                if (DEVICES.ContainsKey(DeviceIdentifier.LightSource1))
                {
                    DEVICES[DeviceIdentifier.LightSource1] = value;
                }
                else
                {
                    DEVICES.Add(DeviceIdentifier.LightSource1, value);
                }
                NotifyDeviceChangedEvent(DeviceIdentifier.LightSource1);

                if (value == null)
                    m_timerRefreshCalibrator.Stop();
                else
                    m_timerRefreshCalibrator.Start();

            }
        }


        /// <summary>
        /// Returns false with an empty array when the folder is missing. Otherwise it returns true
        /// with the culture-filtered list, which may be empty.
        /// </summary>
        private bool getDeviceYamlFiles(string folder, out FileInfo[] files)
        {
            files = new FileInfo[0];
            DirectoryInfo dir = new DirectoryInfo(folder);
            if (!dir.Exists)
            {
                return false;
            }

            List<FileInfo> _files = new List<FileInfo>();
            files = dir.GetFiles("*.yaml");
            // Only the two-letter code is compared, so fr-FR and fr-CA both select French
            // templates.
            bool isFrench = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "fr";
            foreach(FileInfo file in files)
            {
                // With spectro.yaml and spectro.fr.yaml present, a French UI keeps only
                // spectro.fr.yaml and any other UI keeps only spectro.yaml.
                if(file.Name.Contains(".fr.yaml"))
                {
                    if(isFrench)
                    {
                        _files.Add(file);
                    }
                }
                else
                {
                    if (!isFrench)
                    {
                        _files.Add(file);
                    }
                }
            }
            files = _files.ToArray();

            return true;
        }

        /// <summary>
        /// The result of getDeviceYamlFiles is ignored; a missing folder leaves an empty array, so
        /// no USIS devices are added.
        /// </summary>
        private void ReadUsisDevices()
        {
            string folder = RallazoConfig.INSTANCE.USIS_TemplateFolder;
            FileInfo[] files;
            getDeviceYamlFiles(folder, out files);
            // Numbering runs across all files: two devices in the first file and one in the second
            // give 1, 2 and 3. Because DeviceNumber also picks the saved settings slot, adding,
            // removing or reordering templates changes which saved settings each device loads.
            int deviceNumber = 1;
            foreach(FileInfo file in files)
            {
                // A file that fails to read is skipped without logging.
                if(USIS_Device.ReadDevice_Yaml(file.FullName, out USIS_Device[] usis_devices))
                {
                    foreach (var device in usis_devices)
                    {
                        var rallazo_usis = new RallazoDevice_USIS()
                        {
                            Device = device     //This will update detected info
                        };

                        // Setting Device already filled DetectedInfo; these assignments overwrite
                        // type, name, class and image for every USIS entry.
                        rallazo_usis.DetectedInfo.DeviceType    = ERallazoDeviceType.Usis;
                        rallazo_usis.DetectedInfo.Name          = rallazo_usis.Device.Name;
                        rallazo_usis.DetectedInfo.Class         = typeof(RallazoDevice_USIS);
                        rallazo_usis.DetectedInfo.ImageName     = "UVEXSE0021-400x400.png";

                        DEVICES.Add(new DeviceIdentifier(ERallazoDeviceType.Usis, deviceNumber++), rallazo_usis);
                    }
                }
            }
        }

        /// <summary>
        /// Created once during type initialization. Because the constructor catches its own
        /// exceptions, a device failure still yields a usable instance.
        /// </summary>
        private static RallazoDeviceContext s_handle = new RallazoDeviceContext();

        /// <summary>
        /// Raised by NotifyDeviceChangedEvent: when a typed property is set, when a USIS device
        /// reconnects at startup, or when a UI reports a change.
        /// </summary>
        public event EventHandler<DeviceIdentifier> OnNewDevice;
        private void OnTimerRefreshCamera(object sender, EventArgs e)
        {
            // Refresh runs on a new thread so the dispatcher tick does not block. OnDeviceUpdated
            // is therefore raised on that worker thread, and a new thread starts on every tick
            // even if the previous one is still running.
            Thread thread = new Thread(new ThreadStart(RefreshCamera));
            thread.Name = "CameraStatusResfresh";
            thread.Start();
        }

        private void RefreshCamera()
        {
            // An update is raised only when Refresh reports true, and nothing is saved.
            if(this.Camera.Refresh())
                NotifyDeviceUpdated(DeviceIdentifier.Camera1, false);
        }

        private void OnTimerRefreshRotator(object sender, EventArgs e)
        {
            // No hardware query happens here; this only raises OnDeviceUpdated on the dispatcher
            // thread without saving.
            NotifyDeviceUpdated(DeviceIdentifier.Rotator1, false);
        }

        private void OnTimerRefreshFilterWheel(object sender, EventArgs e)
        {
            NotifyDeviceUpdated(DeviceIdentifier.FilterWheel1, false);
        }

        private void OnTimerRefreshCalibrator(object sender, EventArgs e)
        {
            NotifyDeviceUpdated(DeviceIdentifier.LightSource1, false);
        }

        public event EventHandler<DeviceIdentifier> OnDeviceUpdated;
        public event EventHandler<IDeviceParams> OnDeviceTargetParametersChanged;

        private void OnTimerRefreshUSIS(object sender, EventArgs e)
        {
            // The timer is stopped during the pass and restarted afterwards, so the next 5-second
            // interval counts from the end of the pass.
            m_timerRefreshUSIS.Stop();
            // Handlers must not add devices: adding to DEVICES while its keys are enumerated makes
            // the loop throw.
            foreach (DeviceIdentifier identifier in DEVICES.Keys)
            {
                if (identifier.DeviceType == ERallazoDeviceType.Usis)
                {
                    // Only connected USIS devices are reported.
                    if(DEVICES[identifier].Connected)
                    {
                        NotifyDeviceUpdated(identifier, false);
                    }
                }
            }
            m_timerRefreshUSIS.Start();
        }

        // Devices can be updated through UIs
        public void NotifyDeviceChangedEvent(DeviceIdentifier device_identifier)
        {
            // Unregistered identifiers are ignored without raising anything.
            if (!DEVICES.ContainsKey(device_identifier))
                return;

            if (OnNewDevice != null)
            {
                OnNewDevice(this, device_identifier);
            }
        }

        public void NotifyDeviceTargetParametersChanged(object sender, IDeviceParams e)
        {
            // The sender is forwarded unchanged, and no registration check is made.
            OnDeviceTargetParametersChanged?.Invoke(sender, e);
        }

        public void NotifyDeviceUpdated(DeviceIdentifier device_identifier, bool p_save)
        {
            if (!DEVICES.ContainsKey(device_identifier))
                return;

            // The event is raised before saving, so handlers see the state that is about to be
            // written.
            if (OnDeviceUpdated != null)
            {
                OnDeviceUpdated(this, device_identifier);
            }

            if (p_save)
            {
                // With p_save true, the settings are written to the slot given by the identifier's
                // DeviceNumber.
                DEVICES[device_identifier].SaveXml(device_identifier.DeviceNumber);
            }
        }

        public List<DeviceIdentifier> GetFullList()
        {
            ERallazoDeviceType[] types = RallazoEnum<ERallazoDeviceType>.Values();
            // Length-2 is only an initial capacity and does not limit the list.
            List<DeviceIdentifier> identifiers = new List<DeviceIdentifier>(types.Length-2)
                ;
            foreach (ERallazoDeviceType type in types)
            {
                // Each non-USIS type gets one identifier numbered 1, whether or not such a device
                // is connected.
                if ((type != ERallazoDeviceType.Null) && (type != ERallazoDeviceType.Unknown) && (type != ERallazoDeviceType.Usis))
                {
                    identifiers.Add(new DeviceIdentifier(type, 1));
                }
            }
            // USIS identifiers are appended after the fixed types, in the dictionary's key order.
            foreach (DeviceIdentifier identifier in DEVICES.Keys)
            {
                if (identifier.DeviceType == ERallazoDeviceType.Usis)
                {
                    identifiers.Add(identifier);
                }
            }
            return identifiers;
        }
    }
}
