/*
 * Wraps a Thorlabs DC servo rotator, on a T-Cube or K-Cube controller, behind the
 * RallazoDevice_Rotator interface. GetDetectedItem lists the attached controllers and stores each
 * serial number and type number in a DetectedDeviceItem. Connect takes such an item, creates and
 * connects m_device, waits for its settings, starts polling, enables the motor and forces
 * quickest-direction rotational-range mode. Run passes RotatorParams to Rotate, which homes the
 * drive first if needed and then moves to the absolute angle. Velocity and acceleration are
 * applied by SetVelocity and kept through WriteXml and ReadXml, and the property reads fall back
 * to 0 or false while the device is not connected.
 */
using MilaVio.Common.Com;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Device.Rotator.R_Thorlabs.Base;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;

namespace MilaVio.Device.Rotator.R_Thorlabs
{
    /// <summary>
    /// <para> Describes a rotator driven through the Thorlabs motion control library. </para>
    /// 
    /// <para> Handles rotator connection, home, velocity and position setting </para>
    /// 
    /// <para>The KPRM1E rotator is driven by the KDC101 DC servo driver</para>
    /// 
    /// </summary>
    public class Rotator_Thorlabs : RallazoDevice_Rotator
    {

        /// <summary>
        /// Get list of detected Thorlblas rotators connected on this computer.
        /// </summary>
        /// <returns></returns>
        public static List<DetectedDeviceItem> GetDetectedItem()
        {
            // Filled from both controller families; it is returned as it stands even when
            // enumeration stops partway.
            List<DetectedDeviceItem> deviceInfos = new List<DetectedDeviceItem>();

            // Anything thrown outside the per-device blocks, for example by BuildDeviceList, is
            // swallowed, and the list collected so far is returned, which may be empty.
            try
            {
                // Refreshes the library's device list; GetDeviceList below reads from it.
                Thorlabs.MotionControl.DeviceManagerCLI.DeviceManagerCLI.BuildDeviceList();

                // First pass: T-Cube DC servo serial numbers, so these entries come before the
                // K-Cube ones in the result.
                foreach (string serialNumber in Thorlabs.MotionControl.DeviceManagerCLI.DeviceManagerCLI.GetDeviceList(Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.DevicePrefix))
                {
                    try
                    {
                        using (Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo tCub = Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.CreateTCubeDCServo(serialNumber))
                        {
                            // Each controller is opened only long enough to read its configuration
                            // name and type number and is then disconnected; the using block
                            // disposes it even if a call throws.
                            tCub.Connect(serialNumber);

                            Thorlabs.MotionControl.GenericMotorCLI.Settings.MotorConfiguration deviceConfiguration = tCub.GetMotorConfiguration(serialNumber);

                            DetectedDeviceItem di = new DetectedDeviceItem()
                            {
                                Class = typeof(Rotator_Thorlabs),
                                DeviceType = ERallazoDeviceType.Rotator,
                                ImageName = tCub.DeviceTypeNo == 83 ? "Thorlabs_19740-lrg.jpg" : "RotatorNull.png",
                                ConnexionParameters = new ConnexionParameters_NumericIdentifier(tCub.DeviceTypeNo),
                                Name = "Thorlabs " + deviceConfiguration.DeviceSettingsName,
                                SerialNumber = serialNumber
                            };

                            tCub.Disconnect();

                            deviceInfos.Add(di);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing controller is logged and left out, and the loop goes on with
                        // the next serial number.
                        RallazoLogger.LogError(RallazoStrings.UcThorlabs_DetectDevicesError + ex.Message);
                    }

                }

                // Second pass: K-Cube DC servo controllers, handled the same way as the T-Cube
                // ones.
                foreach (string serialNumber in Thorlabs.MotionControl.DeviceManagerCLI.DeviceManagerCLI.GetDeviceList(Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.DevicePrefix))
                {
                    try
                    {
                        using (Thorlabs.MotionControl.GenericMotorCLI.AdvancedMotor.GenericAdvancedMotorCLI kCub = Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.CreateKCubeDCServo(serialNumber))
                        {
                            kCub.Connect(serialNumber);
                            Thorlabs.MotionControl.GenericMotorCLI.Settings.MotorConfiguration deviceConfiguration = kCub.GetMotorConfiguration(serialNumber);

                            DetectedDeviceItem di = new DetectedDeviceItem()
                            {
                                Class = typeof(Rotator_Thorlabs),
                                DeviceType = ERallazoDeviceType.Rotator,
                                ImageName = kCub.DeviceTypeNo == 27 ? "thorlabs_KPRM1E.jpg" : "RotatorNull.png",
                                ConnexionParameters = new ConnexionParameters_NumericIdentifier(kCub.DeviceTypeNo),
                                Name = "Thorlabs " + deviceConfiguration.DeviceSettingsName,
                                SerialNumber = serialNumber
                            };

                            kCub.Disconnect();

                            deviceInfos.Add(di);
                        }
                    }
                    catch (Exception ex)
                    {
                        RallazoLogger.LogError(RallazoStrings.UcThorlabs_DetectDevicesError + ex.Message);
                    }
                }
            }
            catch
            {
            }

            return deviceInfos;
        }

        /// <summary>
        /// Base device (Thorlabs)
        /// </summary>
        public RallazoCubeDCServo DEVICE
        {
            // Gives callers such as the user control direct access to m_device for homing and
            // connection checks.
            get { return m_device; }
        }

        /// <summary>
        /// Created once with the object; Connect calls Create and Connect on this same instance,
        /// and the other members read its state.
        /// </summary>
        RallazoCubeDCServo m_device = new RallazoCubeDCServo();

        /// <summary>
        /// Custom connexion parameters.
        /// </summary>
        ConnexionParameters_NumericIdentifier ConnexionId
        {
            // Null when the stored parameters are not a ConnexionParameters_NumericIdentifier;
            // Connect then throws on Identifier, and its catch logs the error and returns false.
            get { return this.m_deviceId.ConnexionParameters as ConnexionParameters_NumericIdentifier; }
        }

        public override bool Connected
        {
            // Reads the live state of m_device; the setter only forwards to the base, so assigning
            // a value does not change what this getter returns.
            get { return m_device.IsConnected; }
            set
            {
                base.Connected = value;
            }
        }

        public override bool IsHomed
        {
            get
            {
                // A disconnected rotator reports false without querying m_device.
                if (Connected) return m_device.IsHomed;
                return false;
            }
        }

        #region capabilities
        /// <summary>
        /// Get maximum value for Acceleration
        /// </summary>
        public decimal CAP_ACCELERATION
        {
            get
            {
                // Returns 0 when disconnected or when no settings are available; the user control
                // writes this value back into the acceleration box when its text does not parse.
                if (Connected)
                {
                    Thorlabs.MotionControl.GenericMotorCLI.Settings.MotorDeviceSettings deviceSettings = m_device.MotorDeviceSettings;

                    Thorlabs.MotionControl.GenericMotorCLI.Settings.MotorDeviceSettings settings = m_device.MotorDeviceSettings;
                    if (settings != null)
                        return settings.Physical.MaxAccnUnit;
                }
                return 0;
            }
        }
        /// <summary>
        /// Get maximum value for Velocity
        /// </summary>
        public decimal CAP_VELOCITY
        {
            get
            {
                // Same fallback as CAP_ACCELERATION: 0 unless the device is connected and its
                // settings object exists.
                if (Connected)
                {
                    Thorlabs.MotionControl.GenericMotorCLI.Settings.MotorDeviceSettings settings = m_device.MotorDeviceSettings;
                    if (settings != null)
                        return settings.Physical.MaxVelUnit;
                }
                return 0;
            }
        }
        #endregion capabilities

        #region extended properties

        /// <summary>
        /// The actual rotator position
        /// </summary>
        public override decimal POSITION
        {
            get
            {
                // 0 when disconnected, so Run reports an angle of 0 for a disconnected device.
                if (Connected) return m_device.Position;
                return 0;
            }
        }

        /// <summary>
        /// Acceleration value
        /// </summary>
        public decimal ACCELERATION
        {
            get
            {
                // Reads the live velocity parameters; WriteXml saves this value, so saving while
                // disconnected writes 0.
                if (Connected) return m_device.VelocityParams.Acceleration;
                return 0;
            }
        }

        /// <summary>
        /// Velocity
        /// </summary>
        public decimal VELOCITY
        {
            get
            {
                if (Connected) return m_device.VelocityParams.MaxVelocity;
                return 0;
            }
        }
        #endregion extended properties

        /// <summary>
        /// Constructors
        /// </summary>
        public Rotator_Thorlabs()
        {
            // Homing and aborting are advertised from construction, before any device is
            // connected.
            this.CanHome = true;
            m_CanAbortRotation = true;
        }

        ~Rotator_Thorlabs()
        {
        }

        /// <summary>
        /// Instantiate UC
        /// </summary>
        /// <returns></returns>
        public override UserControl GetUserControl()
        {
            UserControl_Thorlabs uc = new UserControl_Thorlabs();
            // The control keeps this instance and reads its properties to fill its labels.
            uc.SetSource(this);
            return uc;
        }

        /// <summary>
        /// Disconnect device
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                // Close is called only on a connected device; a failure is logged, and the base
                // flag is cleared whether or not Close succeeded.
                if (Connected == true)
                {
                    m_device.Close();
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.Rotator_Thorlabs_disconnectionError, ex.Message));
            }

            base.Connected = false;
        }

        /// <summary>
        /// Connection
        /// </summary>
        /// <param name="p_inDeviceId"></param>
        /// <param name="show_connexion_dialog"></param>
        /// <returns></returns>
        public override bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
        {
            // The base call runs first, and its return value is ignored.
            base.Connect(p_inDeviceId, show_connexion_dialog);

            try
            {
                // The device list is rebuilt before Create so that it reflects the controllers
                // attached now.
                Thorlabs.MotionControl.DeviceManagerCLI.DeviceManagerCLI.BuildDeviceList();
                m_device.Create(p_inDeviceId.SerialNumber, this.ConnexionId.Identifier);
                m_device.Connect();

                // A device that is still not connected after Connect ends the attempt with a
                // logged false, before any settings are touched.
                if (m_device.IsConnected == false)
                {
                    RallazoLogger.LogError(RallazoStrings.Rotator_Thorlabs_ConnexionFailure);
                    return false;
                }

                // If settings are not ready yet, the code waits up to 5000 ms and gives up with
                // false if they are still not initialized.
                if (!m_device.IsSettingsInitialized())
                {
                    // wait for the settings
                    m_device.WaitForSettingsInitialized(5000);

                    // check if it is ok
                    if (!m_device.IsSettingsInitialized())
                    {
                        RallazoLogger.LogError(RallazoStrings.Rotator_Thorlabs_InitializationFailure);
                        return false;
                    }
                }

                // Start polling and enable
                m_device.StartPolling(250);
                // Polling every 250 ms keeps Position, IsMoving and IsHomed current for the
                // properties above, and the motor is enabled only after its settings are ready.
                m_device.EnableDevice();

                m_device.GetMotorConfiguration().UpdateCurrentConfiguration();

                Thorlabs.MotionControl.GenericMotorCLI.Settings.MotorDeviceSettings settings = m_device.MotorDeviceSettings;

                // Quickest direction with rotational range is forced, and SetSettings is called
                // only when either value differs, so a controller already set this way is left
                // unchanged.
                if (settings.Rotation.RotationDirection != Thorlabs.MotionControl.GenericMotorCLI.Settings.RotationSettings.RotationDirections.Quickest
                    || settings.Rotation.RotationMode != Thorlabs.MotionControl.GenericMotorCLI.Settings.RotationSettings.RotationModes.RotationalRange)
                {
                    settings.Rotation.RotationDirection = Thorlabs.MotionControl.GenericMotorCLI.Settings.RotationSettings.RotationDirections.Quickest;
                    settings.Rotation.RotationMode = Thorlabs.MotionControl.GenericMotorCLI.Settings.RotationSettings.RotationModes.RotationalRange;
                    m_device.SetSettings(settings, true, true);

                }

                // Settings are read again after the possible write and logged at Expert level, so
                // the log shows what the controller now holds.
                Thorlabs.MotionControl.GenericMotorCLI.Settings.MotorDeviceSettings retr_settings = m_device.MotorDeviceSettings;
                RallazoLogger.LogInfo("Rotator motor setting retrieved: " + retr_settings.Rotation.RotationDirection.ToString() + ", " + retr_settings.Rotation.RotationMode.ToString(), LogLevel.Expert);

                m_CanAbortRotation = true;

                // Identity fields are filled only on success, from the detected item.
                Vendor = "Thorlabs";
                Model = p_inDeviceId.Name;
                SerialNumber = p_inDeviceId.SerialNumber;
                DeviceImageSourceName = p_inDeviceId.ImageName;

                RallazoLogger.LogInfo(String.Format(RallazoStrings.Rotator_connect_success, Model, SerialNumber));

                return true;
            }
            catch (Exception ex)
            {
                // Model here still holds whatever it had before this call, because it is assigned
                // only on the success path.
                RallazoLogger.LogError(String.Format(RallazoStrings.Rotator_connect_failure, Model, ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Is the stepper still moving ?
        /// </summary>
        /// <returns></returns>
        public override bool IsPositioned()
        {
            // A disconnected device counts as positioned, so a caller waiting for the motion to
            // end returns at once.
            if (m_device.IsConnected == false) return true;
            return (m_device.IsMoving == false);
        }

        /// <summary>
        /// Set the velocity parameters of the rotator
        /// </summary>
        /// <param name="velocity"></param>
        /// <param name="acceleration"></param>
        /// <returns></returns>
        public bool SetVelocity(int velocity, int acceleration)
        {
            // Returns false and writes nothing while disconnected.
            if (m_device.IsConnected == false) return false;

            try
            {
                Thorlabs.MotionControl.GenericMotorCLI.Settings.MotorDeviceSettings deviceSettings = m_device.MotorDeviceSettings;
                // The values are written to two places: the default control settings through
                // SetSettings, and the live VelocityParams, whose minimum velocity is reset to 0.
                // The int arguments widen to decimal without loss.
                deviceSettings.Control.DefAccn = acceleration;
                deviceSettings.Control.DefMaxVel = velocity;
                m_device.SetSettings(deviceSettings, true, true);

                Thorlabs.MotionControl.GenericMotorCLI.ControlParameters.VelocityParameters vel = m_device.VelocityParams;
                vel.MaxVelocity = velocity;
                vel.MinVelocity = 0;
                vel.Acceleration = acceleration;
                m_device.VelocityParams = vel;
            }
            catch (Exception ex)
            {
                // The error is shown to the user as well as logged; if SetSettings throws,
                // VelocityParams is not written.
                RallazoLogger.LogError(String.Format(RallazoStrings.Rotator_Thorlabs_SettingVelocityFailure, ex.Message), show_with_message: true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// <para>Before drive can be moved to absolute position (MoveTo), it has to be homed.</para>
        /// <para> During homing, motor drives to datum (reference point)</para>
        /// 
        /// </summary>
        /// <param name="p_params"></param>
        /// <returns></returns>
        public override bool Rotate(RotatorParams p_params)
        {
            try
            {
                // MoveTo needs a homed drive, so homing with a 60000 ms timeout comes first; if
                // homing throws, no move is tried and the method returns false.
                if (!m_device.IsHomed)
                {
                    RallazoLogger.LogInfo("Rotator not homed: homing in progress", LogLevel.Expert);
                    try
                    {
                        m_device.Home(60000);
                    }
                    catch (Exception ex)
                    {
                        RallazoLogger.LogError(ex.Message, show_with_message: true);
                        return false;
                    }
                }
                RallazoLogger.LogInfo("Rotator homed, setting direction and mode...", LogLevel.Expert);

                // The drive is enabled again if it was disabled after Connect.
                if (!m_device.IsEnabled)
                {
                    m_device.EnableDevice();
                }

                RallazoLogger.LogInfo("Rotator enabled, moving...." + p_params.Angle_deg.ToString(), LogLevel.Expert);
                // The double angle is cast to decimal and the call waits up to 60000 ms; true only
                // means MoveTo returned without throwing.
                m_device.MoveTo((decimal)p_params.Angle_deg, 60000);
                
                return true;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and shown along with Vendor and Model, and the
                // method returns false.
                RallazoLogger.LogError(String.Format(RallazoStrings.Rotator_Thorlabs_RotateFailure, Vendor, Model, ex.Message), show_with_message: true);
                return false;
            }
        }

        /// <summary>
        /// Reception of the Run command.
        /// </summary>
        public override IDeviceResults Run(IDeviceParams p_params)
        {
            // Anything other than RotatorParams gives null, which yields Succeeded false with no
            // motion.
            RotatorParams prms = p_params as RotatorParams;

            RotatorResults results = new RotatorResults() { ANGLE_DEG = (prms != null) ? prms.Angle_deg : 0, dtStarted = DateTime.Now };

            results.Succeeded = (prms != null) ? Rotate(prms) : false;
            // The requested angle is replaced by the position read after the move, so the result
            // holds the measured angle even when Rotate failed; for example, a request for 45 that
            // leaves the rotator at 10 reports 10.
            results.ANGLE_DEG = (double)POSITION;

            // dtStarted and dtEnded span the whole Rotate call, homing included.
            results.dtEnded = DateTime.Now;

            return results;
        }
        #region Load & Save Parameters
        /// <summary>
        /// Write data to given node
        /// </summary>
        /// <param name="p_nodeParent"></param>
        /// <returns></returns>
        public override bool WriteXml(XmlNode p_nodeParent)
        {
            bool status = true;

            // The base data is written first; if that fails, nothing Thorlabs-specific is added.
            if (!base.WriteXml(p_nodeParent)) return false;

            // gets specific node
            XmlNode node = RallazoXmlTools.FindNode(p_nodeParent, "Rotator", true);

            if (node == null) return false;

            // Adds a Thorlabs child under Rotator with format version 1 and the live acceleration
            // and velocity; a failed attribute clears status, but the remaining attributes are
            // still written.
            XmlNode nodeSV = RallazoXmlTools.AddNode(node, "Thorlabs");

            if (nodeSV == null) return false;

            if (!RallazoXmlTools.SetAttribute(nodeSV, "Version", "1")) status = false;
            if (!RallazoXmlTools.SetAttribute(nodeSV, "Acceleration", this.ACCELERATION)) status = false;
            if (!RallazoXmlTools.SetAttribute(nodeSV, "Velocity", this.VELOCITY)) status = false;

            return status;
        }

        /// <summary>
        /// Read data from given node
        /// </summary>
        /// <param name="p_nodeParent"></param>
        /// <returns></returns>
        public override bool ReadXml(XmlNode p_nodeParent)
        {
            bool status = true;

            try
            {
                // A base failure is recorded in status, but the Thorlabs values are still read.
                if (!base.ReadXml(p_nodeParent)) { status = false; }

                // gets specific node
                XmlNode node = RallazoXmlTools.FindNode(p_nodeParent, "Rotator");

                if (node == null) return false;

                XmlNode nodeST = RallazoXmlTools.FindNode(node, "Thorlabs");

                if (nodeST == null) return false;

                int version;
                RallazoXmlTools.ReadAttribute(nodeST, "Version", out version);

                decimal acceleration;
                // A missing or unreadable attribute clears status, and then neither value is
                // applied.
                if (!RallazoXmlTools.ReadAttribute(nodeST, "Acceleration", out acceleration)) status = false;

                decimal velocity;
                if (!RallazoXmlTools.ReadAttribute(nodeST, "Velocity", out velocity)) status = false;

                if (status)
                {
                    // The int cast truncates toward zero, so 12.7 becomes 12. status reflects only
                    // the reading: the result of SetVelocity, which is false while disconnected,
                    // is not checked.
                    this.SetVelocity((int)velocity, (int)acceleration);
                }

                return status;
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the method returns false.
                RallazoLogger.LogError(String.Format(RallazoStrings.Rotator_Load_error, ex.Message));
            }

            return false;
        }
        #endregion Load & Save Parameters
    }
}
