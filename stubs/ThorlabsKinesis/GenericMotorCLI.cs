// Stand-in for Thorlabs.MotionControl.GenericMotorCLI, its AdvancedMotor part and the T-Cube and
// K-Cube DC servo classes (Thorlabs Kinesis, not served here): the simulated cubes the device
// manager lists. A cube connects only when listed; once connected it keeps its settings and moves
// to the positions it is given (homing goes to 0). Members are those MilaVio's rotator calls.
using System;
using System.Threading;
using Thorlabs.MotionControl.DeviceManagerCLI;
using Thorlabs.MotionControl.GenericMotorCLI.ControlParameters;
using Thorlabs.MotionControl.GenericMotorCLI.Settings;

namespace Thorlabs.MotionControl.GenericMotorCLI
{
    public class MotorStatus
    {
        public bool IsHomed { get; internal set; }
        public bool IsMoving { get; internal set; }
    }

    public abstract class GenericMotorCLI : IDisposable
    {
        readonly string m_serialNumber;
        MotorDeviceSettings m_settings = new MotorDeviceSettings();
        VelocityParameters m_velocity = new VelocityParameters { MaxVelocity = 10, Acceleration = 10 };

        protected GenericMotorCLI(string serialNumber, int deviceTypeNo)
        {
            m_serialNumber = serialNumber;
            DeviceTypeNo = deviceTypeNo;
        }

        public int DeviceTypeNo { get; }
        public bool IsConnected { get; private set; }
        public bool IsEnabled { get; private set; }
        public MotorStatus Status { get; } = new MotorStatus();
        public decimal Position { get; private set; }
        public MotorDeviceSettings MotorDeviceSettings { get { CheckConnected(); return m_settings.Copy(); } }

        void CheckConnected()
        {
            if (!IsConnected)
                throw new InvalidOperationException("Device " + m_serialNumber + " is not connected");
        }

        public void Connect(string serialNumber)
        {
            if (serialNumber != m_serialNumber || !DeviceManagerCLI.DeviceManagerCLI.IsListed(serialNumber))
                throw new InvalidOperationException("Device " + serialNumber + " is not attached");
            IsConnected = true;
        }

        public void Disconnect()
        {
            IsConnected = false;
            IsEnabled = false;
        }

        public void Dispose()
        {
            Disconnect();
        }

        public bool IsSettingsInitialized() { return IsConnected; }

        /// <summary>
        /// The timeout is ignored here: settings are ready as soon as the cube connects, and an
        /// unconnected cube throws at once instead of waiting up to timeout_ms as Kinesis does.
        /// </summary>
        public void WaitForSettingsInitialized(int timeout_ms)
        {
            if (!IsSettingsInitialized())
                throw new TimeoutException("Settings of " + m_serialNumber + " not initialized");
        }

        /// <summary>Status is kept up to date by every call, there is nothing to poll.</summary>
        public void StartPolling(int ms) { CheckConnected(); }
        public void StopPolling() { }

        public void EnableDevice() { CheckConnected(); IsEnabled = true; }
        public void DisableDevice() { IsEnabled = false; }

        public MotorConfiguration GetMotorConfiguration(string serialNumber)
        {
            CheckConnected();
            // Kinesis loads the motor configuration from its settings files, while this stub only
            // names it after the class and serial number.
            return new MotorConfiguration { DeviceSettingsName = GetType().Name + " " + serialNumber };
        }

        /// <summary>
        /// The updateDevice and persist flags are ignored, and only a MotorDeviceSettings is kept,
        /// as a copy held in memory.
        /// </summary>
        public void SetSettings(DeviceSettings settings, bool updateDevice, bool persist)
        {
            CheckConnected();
            if (settings is MotorDeviceSettings motor)
                m_settings = motor.Copy();
        }

        public VelocityParameters GetVelocityParams()
        {
            CheckConnected();
            return new VelocityParameters { MinVelocity = m_velocity.MinVelocity, MaxVelocity = m_velocity.MaxVelocity, Acceleration = m_velocity.Acceleration };
        }

        public void SetVelocityParams(VelocityParameters velocity)
        {
            CheckConnected();
            m_velocity = velocity;
        }

        public void Home(int waitTimeout_ms)
        {
            Move(0, waitTimeout_ms);
            Status.IsHomed = true;
        }

        public void MoveTo(decimal position, int waitTimeout_ms)
        {
            if (!Status.IsHomed)
                throw new InvalidOperationException("Device " + m_serialNumber + " is not homed");
            Move(position, waitTimeout_ms);
        }

        /// <summary>Moves at the set velocity, blocking until the position is reached or the timeout is over.</summary>
        void Move(decimal position, int waitTimeout_ms)
        {
            CheckConnected();
            if (!IsEnabled)
                throw new InvalidOperationException("Device " + m_serialNumber + " is not enabled");
            if (m_settings.Rotation.RotationMode == RotationSettings.RotationModes.RotationalRange)
                position = ((position % 360) + 360) % 360;
            decimal distance = Math.Abs(position - Position);
            // Travel time is distance over MaxVelocity with no acceleration ramp, so a 90 move at
            // MaxVelocity 10 sleeps 900 ms; Acceleration is never used.
            int duration_ms = m_velocity.MaxVelocity > 0 ? (int)(distance / m_velocity.MaxVelocity * 1000) : 0;
            if (duration_ms > waitTimeout_ms)
                throw new TimeoutException("Move of " + m_serialNumber + " timed out");
            Status.IsMoving = true;
            Thread.Sleep(duration_ms);
            Position = position;
            Status.IsMoving = false;
        }
    }
}

namespace Thorlabs.MotionControl.GenericMotorCLI.AdvancedMotor
{
    public abstract class GenericAdvancedMotorCLI : GenericMotorCLI
    {
        protected GenericAdvancedMotorCLI(string serialNumber, int deviceTypeNo) : base(serialNumber, deviceTypeNo) { }
    }
}

namespace Thorlabs.MotionControl.TCube.DCServoCLI
{
    public class TCubeDCServo : GenericMotorCLI.AdvancedMotor.GenericAdvancedMotorCLI
    {
        public const int DevicePrefix = 83;
        TCubeDCServo(string serialNumber) : base(serialNumber, DevicePrefix) { }
        public static TCubeDCServo CreateTCubeDCServo(string serialNumber) { return new TCubeDCServo(serialNumber); }
    }
}

namespace Thorlabs.MotionControl.KCube.DCServoCLI
{
    public class KCubeDCServo : GenericMotorCLI.AdvancedMotor.GenericAdvancedMotorCLI
    {
        public const int DevicePrefix = 27;
        KCubeDCServo(string serialNumber) : base(serialNumber, DevicePrefix) { }
        public static KCubeDCServo CreateKCubeDCServo(string serialNumber) { return new KCubeDCServo(serialNumber); }
    }
}
