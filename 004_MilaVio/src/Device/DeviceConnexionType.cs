/*
 * Maps connection-type enum values to short invariant text names and back. InvariantName and Parse
 * use the same four names, so a name written by one is read back to the same value by the other;
 * any other value gives an empty name, and any other text gives Unknown.
 */
using MilaVio.Common.Tools;

namespace MilaVio.Device
{
    public class DeviceConnexionType : RallazoEnum<EDeviceConnexionType>
    {
        public DeviceConnexionType(EDeviceConnexionType connexion_type) : base(connexion_type)
        {
        }

        public override string InvariantName()
        {
            switch (this.Value)
            {
                case EDeviceConnexionType.IP :  return "IP";
                case EDeviceConnexionType.Serial : return "Serial";
                case EDeviceConnexionType.NumericIdentifier: return "Id";
                case EDeviceConnexionType.TextIdentifier: return "TextId";
            }

            // Values outside the four named cases, such as Unknown, get an empty name, and Parse
            // turns that empty name back into Unknown.
            return "";
        }

        public static string GetInvariantName(EDeviceConnexionType connexion_type)
        {
            return new DeviceConnexionType(connexion_type).InvariantName();
        }

        public static EDeviceConnexionType Parse(string text)
        {
            switch (text)
            {
                case "IP": return EDeviceConnexionType.IP;
                case "Serial": return EDeviceConnexionType.Serial;
                case "Id": return EDeviceConnexionType.NumericIdentifier;
                case "TextId": return EDeviceConnexionType.TextIdentifier;
            }

            // Matching is exact and case-sensitive, so "ip" or "IP " also yield Unknown.
            return EDeviceConnexionType.Unknown;
        }
    }
}
