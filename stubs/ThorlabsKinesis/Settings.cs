// Stand-in for Thorlabs.MotionControl.GenericMotorCLI.Settings and .ControlParameters (Thorlabs
// Kinesis, not served here): the settings objects MilaVio's rotator reads and writes.
namespace Thorlabs.MotionControl.GenericMotorCLI.Settings
{
    /// <summary>
    /// These defaults are fixed numbers, whereas in Kinesis the values come from the connected
    /// device and its settings.
    /// </summary>
    public class MotorDeviceSettings : DeviceManagerCLI.DeviceSettings
    {
        public PhysicalSettings Physical { get; set; } = new PhysicalSettings();
        public RotationSettings Rotation { get; set; } = new RotationSettings();
        public ControlSettings Control { get; set; } = new ControlSettings();

        internal MotorDeviceSettings Copy()
        {
            return new MotorDeviceSettings
            {
                Physical = new PhysicalSettings { MaxAccnUnit = Physical.MaxAccnUnit, MaxVelUnit = Physical.MaxVelUnit },
                Rotation = new RotationSettings { RotationDirection = Rotation.RotationDirection, RotationMode = Rotation.RotationMode },
                Control = new ControlSettings { DefAccn = Control.DefAccn, DefMaxVel = Control.DefMaxVel },
            };
        }
    }

    public class PhysicalSettings
    {
        public decimal MaxAccnUnit { get; set; } = 20;
        public decimal MaxVelUnit { get; set; } = 25;
    }

    public class RotationSettings
    {
        public enum RotationDirections { Forwards, Reverse, Quickest }
        public enum RotationModes { LinearRange, RotationalUnlimited, RotationalRange }

        public RotationDirections RotationDirection { get; set; } = RotationDirections.Forwards;
        public RotationModes RotationMode { get; set; } = RotationModes.LinearRange;
    }

    public class ControlSettings
    {
        public decimal DefAccn { get; set; } = 10;
        public decimal DefMaxVel { get; set; } = 10;
    }

    public class MotorConfiguration
    {
        public string DeviceSettingsName { get; set; } = "";

        /// <summary>Nothing to reload: the stand-in keeps its configuration in memory.</summary>
        public void UpdateCurrentConfiguration() { }
    }
}

namespace Thorlabs.MotionControl.GenericMotorCLI.ControlParameters
{
    public class VelocityParameters
    {
        public decimal MinVelocity { get; set; }
        public decimal MaxVelocity { get; set; }
        public decimal Acceleration { get; set; }
    }
}
