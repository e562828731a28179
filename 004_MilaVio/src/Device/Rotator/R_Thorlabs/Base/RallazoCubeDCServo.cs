/*
 * Wraps one Thorlabs DC servo cube, either a T-Cube or a K-Cube, behind a single API chosen by the
 * prefix passed to Create. Create stores the serial number and prefix and builds the matching
 * library object. Every other member then dispatches on m_devicePrefix, either through
 * GENERIC_MOTOR, the common base type of both cubes, or through explicit T/K branches. Failures
 * are caught and logged, and reported as false, null or zero rather than thrown. Create must come
 * before any other call. Close tears the device down and resets the prefix to -1, after which
 * every call falls into the no-device branch.
 */
namespace MilaVio.Device.Rotator.R_Thorlabs.Base
{
    using System;
    using MilaVio.Common.Log;
    using MilaVio.Resources.Localization;
    using Thorlabs.MotionControl.DeviceManagerCLI;
    using Thorlabs.MotionControl.GenericMotorCLI;
    using Thorlabs.MotionControl.GenericMotorCLI.AdvancedMotor;
    using Thorlabs.MotionControl.GenericMotorCLI.ControlParameters;
    using Thorlabs.MotionControl.GenericMotorCLI.Settings;
    using Thorlabs.MotionControl.KCube.DCServoCLI;
    using Thorlabs.MotionControl.TCube.DCServoCLI;

    /// <summary>
    /// Rallazo customization of thorlabs cube DCServo (T-Cube or K-Cube)
    /// </summary>
    public class RallazoCubeDCServo
    {
        /// <summary>
        /// Member 'DevicePrefix' in TCubeDCServo.cs and KCubeDCServo.cs
        /// </summary>
        private int m_devicePrefix = -1;

        /// <summary>
        /// Member 'm_serialNumber' in TCubeDCServo.cs and KCubeDCServo.cs
        /// </summary>
        private string m_serialNumber = "";

        /// <summary>
        /// One or the other, depending on <see cref="m_devicePrefix"/>
        /// </summary>
        private KCubeDCServo m_deviceK;

        /// <summary>
        /// One or the other, depending on <see cref="m_devicePrefix"/>
        /// </summary>
        private TCubeDCServo m_deviceT;

        /// <summary>
        /// Retrieves the relevant object instantiated (<see cref="m_deviceK"/> or <see cref="m_deviceT"/>)
        /// </summary>
        private GenericMotorCLI GENERIC_MOTOR
        {
            get
            {
                // The prefix is compared with the library's own constants. Before Create, after
                // Close, or after Create with an unknown prefix, neither constant matches.
                if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                {
                    return m_deviceT;
                }
                else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                {
                    return m_deviceK;
                }
                else
                {
                    // A null here is what the guarded methods below test for. The unguarded ones
                    // hit a NullReferenceException, which their catch blocks log.
                    return null;
                }
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        /// <param name="sn">See Thorlabs sample program</param>
        /// <param name="prefix"><see cref="m_devicePrefix"/></param>
        /// <returns>'true' on success</returns>
        public bool Create(string sn, int prefix)
        {
            try
            {
                // Both values are stored before the branch, so the catch below can log them even
                // when the factory throws. If the factory throws, the prefix still matches while
                // the device field stays null, and later direct T/K calls throw and log.
                m_serialNumber = sn;
                m_devicePrefix = prefix;

                if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                {
                    // Only the library object is built here. Opening the connection is the
                    // separate Connect call, which reuses m_serialNumber.
                    m_deviceT = TCubeDCServo.CreateTCubeDCServo(sn);
                }
                else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                {
                    m_deviceK = KCubeDCServo.CreateKCubeDCServo(sn);
                }
                else
                {
                    // An unknown prefix returns false without a log entry. The prefix and serial
                    // stay stored, so GENERIC_MOTOR yields null until the next Create or Close.
                    return false;
                }

                RallazoLogger.LogInfo(String.Format("Thorlabs RallazoCube creation success (prefix:{0}, serialNumber={1})", m_devicePrefix, m_serialNumber));
                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube create error {0} (prefix:{1}, serialNumber={2})", e.Message, m_devicePrefix, m_serialNumber));
            }
            return false;
        }

        /// <summary>
        /// SR implementation
        /// </summary>
        public void Close()
        {
            try
            {
                // Teardown order is disable, stop polling, disconnect, dispose. Each of these
                // methods catches its own exceptions, so a failure in one step does not skip the
                // later ones. Disconnect already disposes, so Dispose reaches the library object a
                // second time.
                DisableDevice();
                StopPolling();
                Disconnect();
                Dispose();

                // release object
                if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                {
                    // Only the field for the current prefix is cleared. With an unknown prefix
                    // neither field is touched.
                    m_deviceT = null;
                }
                else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                {
                    m_deviceK = null;
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube Close error {0}", e.Message));
            }

            // These resets sit outside the try, so they run even after a logged error. The wrapper
            // always leaves Close in the no-device state, and a new Create is needed to use it
            // again.
            m_devicePrefix = -1;
            m_serialNumber = "";
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (GENERIC_MOTOR != null)
                {
                    // Returning true only means the library call did not throw. IsConnected is the
                    // property that reads the actual link state.
                    GENERIC_MOTOR.Connect(m_serialNumber);
                    return true;
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube Connect error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }

            // Reached when no cube exists or when Connect threw.
            return false;
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    if (GENERIC_MOTOR != null)
                    {
                        // Reads the library's connection flag from whichever cube the prefix
                        // selects.
                        return GENERIC_MOTOR.IsConnected;
                    }
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(String.Format(RallazoStrings.Rotator_Thorlabs_IsConnectedFailure, e.Message));
                }

                // False covers three cases alike: no device, an unknown prefix, or an error while
                // reading.
                return false;
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                try
                {
                    // Unlike the GENERIC_MOTOR members, this reads the typed field directly. If
                    // the field is null while the prefix matches, the exception is logged and
                    // false is returned.
                    if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                    {
                        return m_deviceT.IsEnabled;
                    }
                    else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                    {
                        return m_deviceK.IsEnabled;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(String.Format("Thorlabs RallazoCube IsEnabled error {0} (prefix:{1})", e.Message, m_devicePrefix));
                }

                return false;
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public bool IsHomed
        {
            get
            {
                try
                {
                    // IsConnected is checked first, so a cube that is not connected reports not
                    // homed without its Status being read.
                    if (IsConnected == false)
                    {
                        return false;
                    }
                    else if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                    {
                        return m_deviceT.Status.IsHomed;
                    }
                    else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                    {
                        return m_deviceK.Status.IsHomed;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(String.Format("Thorlabs RallazoCube IsHomed error {0} (prefix:{1})", e.Message, m_devicePrefix));
                }

                return false;
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public bool Home(int waitTimeout_ms)
        {
            try
            {
                if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                {
                    // The timeout is passed straight to the library's Home. True below only means
                    // no exception came back from the call.
                    m_deviceT.Home(waitTimeout_ms);
                }
                else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                {
                    m_deviceK.Home(waitTimeout_ms);
                }
                else
                {
                    // An unknown prefix gives false without any log entry, unlike the exception
                    // path.
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube Home error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }

            return false;
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public MotorDeviceSettings MotorDeviceSettings
        {
            get
            {
                try
                {
                    if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                    {
                        // Returns the settings object held by the library cube. It is null when
                        // there is no matching device or when reading fails.
                        return m_deviceT.MotorDeviceSettings;
                    }
                    else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                    {
                        return m_deviceK.MotorDeviceSettings;
                    }
                    return null;
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(String.Format("Thorlabs RallazoCube MotorDeviceSettings error {0} (prefix:{1})", e.Message, m_devicePrefix));
                }

                return null;
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public decimal Position
        {
            get
            {
                try
                {
                    if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                    {
                        // Position is in the library's own units. On no device or on an error,
                        // decimal.Zero is returned, which looks the same as a real zero position.
                        return m_deviceT.Position;
                    }
                    else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                    {
                        return m_deviceK.Position;
                    }
                    return decimal.Zero;
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(String.Format("Thorlabs RallazoCube Position error {0} (prefix:{1})", e.Message, m_devicePrefix));
                }

                return decimal.Zero;
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// Get (can be null) / Set implementation
        /// </summary>
        public VelocityParameters VelocityParams
        {
            get
            {
                try
                {
                    if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                    {
                        // The getter may return null, so callers must check before reading
                        // velocity fields.
                        return m_deviceT.GetVelocityParams();
                    }
                    else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                    {
                        return m_deviceK.GetVelocityParams();
                    }
                    return null;
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(String.Format("Thorlabs RallazoCube VelocityParams get error {0} (prefix:{1})", e.Message, m_devicePrefix));
                }

                return null;
            }

            set
            {
                try
                {
                    if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                    {
                        // The value is passed through unchanged. With an unknown prefix the setter
                        // silently does nothing, and library errors are only logged.
                        m_deviceT.SetVelocityParams(value);
                    }
                    else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                    {
                        m_deviceK.SetVelocityParams(value);
                    }
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(String.Format("Thorlabs RallazoCube VelocityParams set error {0} (prefix:{1})", e.Message, m_devicePrefix));
                }
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public void DisableDevice()
        {
            try
            {
                if (GENERIC_MOTOR != null)
                {
                    // Guarded by the null check, so calling this with no cube created is a no-op.
                    GENERIC_MOTOR.DisableDevice();
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube DisableDevice error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public void StopPolling()
        {
            try
            {
                if (GENERIC_MOTOR != null)
                {
                    // Stops the library's status polling. IsMoving, IsHomed and Position read
                    // Status or Position from the cube, so this is the step Close takes before
                    // disconnecting.
                    GENERIC_MOTOR.StopPolling();
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube StopPolling error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (GENERIC_MOTOR != null)
                {
                    // Guarded, so a repeated call after the object is gone is a no-op, while a
                    // second call on a live object is left to the library.
                    GENERIC_MOTOR.Dispose();
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube Dispose error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }
        }

        /// <summary>
        /// SR implementation : in Close(), "Device cannot be closed or disconnected according to the current device, device settings or state."
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (GENERIC_MOTOR != null)
                {
                    // Disconnect and Dispose are issued together here. Close therefore still calls
                    // Dispose afterwards on the same object.
                    GENERIC_MOTOR.Disconnect();
                    GENERIC_MOTOR.Dispose();
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube Disconnect error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public bool IsSettingsInitialized()
        {
            try
            {
                // There is no null guard here. With no cube, the call throws, the catch logs it,
                // and the method returns false.
                return GENERIC_MOTOR.IsSettingsInitialized();
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube D error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }
            return false;
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public void WaitForSettingsInitialized(int timeout_ms)
        {
            try
            {
                // The timeout is handed to the library. Since nothing is returned, a timeout or an
                // error can only be seen in the log, and callers then find out through
                // IsSettingsInitialized.
                GENERIC_MOTOR.WaitForSettingsInitialized(timeout_ms);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube WaitForSettingsInitialized error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public void StartPolling(int ms)
        {
            try
            {
                // The argument is the polling interval in milliseconds, passed through. With no
                // cube, the exception is caught and logged and polling does not start.
                GENERIC_MOTOR.StartPolling(ms);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube StartPolling error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public void EnableDevice()
        {
            try
            {
                // The motor is enabled through the common base type. An error is only logged, so
                // IsEnabled is the way to confirm the result.
                GENERIC_MOTOR.EnableDevice();
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube EnableDevice error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }
        }


        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public MotorConfiguration GetMotorConfiguration()
        {
            try
            {
                if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                {
                    // The stored serial from Create is used to look up the configuration.
                    return m_deviceT.GetMotorConfiguration(m_serialNumber);
                }
                else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                {
                    return m_deviceK.GetMotorConfiguration(m_serialNumber);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube GetMotorConfiguration error {0} (prefix:{1}, serialNumber:{2})", e.Message, m_devicePrefix, m_serialNumber));
            }

            // Null covers an unknown prefix, no device and an exception alike.
            return null;
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public void SetSettings(DeviceSettings settings, bool updateDevice, bool persist)
        {
            try
            {
                if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                {
                    // The updateDevice and persist flags are forwarded as given. An unknown prefix
                    // makes this a silent no-op.
                    m_deviceT.SetSettings(settings, updateDevice, persist);
                }
                else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                {
                    m_deviceK.SetSettings(settings, updateDevice, persist);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube SetSettings error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public bool IsMoving
        {
            get
            {
                try
                {
                    if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                    {
                        // Reads the live motion flag from the cube's status.
                        return m_deviceT.Status.IsMoving;
                    }
                    else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                    {
                        return m_deviceK.Status.IsMoving;
                    }
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(String.Format("Thorlabs RallazoCube IsMoving error {0} (prefix:{1})", e.Message, m_devicePrefix));
                }

                // False is also returned on no device or on an error. A loop waiting for motion to
                // end will therefore stop at once in those cases.
                return false;
            }
        }

        /// <summary>
        /// See Thorlabs.MotionControl.TCube.DCServoCLI.TCubeDCServo.cs or Thorlabs.MotionControl.KCube.DCServoCLI.KCubeDCServo.cs, same code
        /// </summary>
        public void MoveTo(decimal position, int timeout_ms)
        {
            try
            {
                if (m_devicePrefix == TCubeDCServo.DevicePrefix)
                {
                    // The timeout is passed to the library's MoveTo. Since failures are only
                    // logged, callers must read Position or IsMoving to confirm the move.
                    m_deviceT.MoveTo(position, timeout_ms);
                }
                else if (m_devicePrefix == KCubeDCServo.DevicePrefix)
                {
                    m_deviceK.MoveTo(position, timeout_ms);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("Thorlabs RallazoCube MoveTo error {0} (prefix:{1})", e.Message, m_devicePrefix));
            }
        }
    }
}
