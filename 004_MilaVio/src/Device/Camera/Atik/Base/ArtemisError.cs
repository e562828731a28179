/*
 * Turns numeric error codes from the camera driver into readable, localized text. ArtemisError
 * wraps one ARTEMISERROR value through the RallazoEnum base, and a constructor with no arguments
 * defaults to ARTEMIS_NOT_IMPLEMENTED. Name and the static GetName return the same message for a
 * given code.
 */
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
namespace MilaVio.Device.Camera.Atik.Base
{
    /// <summary>
    /// Artemis error codes
    /// </summary>
    public class ArtemisError: RallazoEnum<ARTEMISERROR>
    {
        

        //Copy the original constructors
        public ArtemisError() : base(ARTEMISERROR.ARTEMIS_NOT_IMPLEMENTED)  { }
        public ArtemisError(ARTEMISERROR p_value) : base(p_value)   { }

        // And implement the Name method and the casting operator
        public override string Name()
        {
            // This delegates to the static lookup using the stored Value, so an instance's name
            // always matches GetName for the same code.
            return GetName(Value);
        }
        /// <summary>
        /// The implicit conversion lets a raw ARTEMISERROR be assigned or returned wherever an
        /// ArtemisError is expected, creating a new wrapper each time.
        /// </summary>
        public static implicit operator ArtemisError(ARTEMISERROR p_src) { return new ArtemisError(p_src); }

        /// <summary>
        /// Maps a driver error code to a localized message from RallazoStrings.
        /// </summary>
        public static string GetName(ARTEMISERROR p_src)
        {
            string r_val = "";
            // Each listed code maps to its own resource string. Text comes from RallazoStrings, so
            // it follows that class's culture lookup.
            switch (p_src)
            {
                case ARTEMISERROR.ARTEMIS_OK: r_val = RallazoStrings.ArtemisError_OK; break;

                

                case ARTEMISERROR.ARTEMIS_INVALID_PARAMETER: r_val = RallazoStrings.ArtemisError_INVALID_PARAMETER; break;
                case ARTEMISERROR.ARTEMIS_NOT_CONNECTED: r_val = RallazoStrings.ArtemisError_NOT_CONNECTED; break;
                case ARTEMISERROR.ARTEMIS_NOT_IMPLEMENTED: r_val = RallazoStrings.ArtemisError_NOT_IMPLEMENTED; break;
                case ARTEMISERROR.ARTEMIS_NO_RESPONSE: r_val = RallazoStrings.ArtemisError_NO_RESPONSE; break;
                case ARTEMISERROR.ARTEMIS_INVALID_FUNCTION: r_val = RallazoStrings.ArtemisError_INVALID_FUNCTION; break;
                case ARTEMISERROR.ARTEMIS_NOT_INITIALIZED: r_val = RallazoStrings.ArtemisError_NOT_INITIALIZED; break;
                case ARTEMISERROR.ARTEMIS_OPERATION_FAILED: r_val = RallazoStrings.ArtemisError_OPERATION_FAILED; break;

                // Any code without its own case, including values outside the named members, falls
                // back to the generic unknown-error message instead of throwing.
                default: r_val = RallazoStrings.ArtemisError_UNKNOWN; break;
            }
            return r_val;
        }//GetName
    }//class ArtemisError
}//namespace
