/*
 * Gives log types localized display names: Name maps Information, Warning and Error to resource
 * strings and returns an empty string for any other value, and the default constructor starts at
 * Information.
 */
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Common.Log
{
    /// <summary>
    /// Log type Definition
    /// </summary>
    public class LogType : RallazoEnum<ELogType>
    {
        public LogType()
            :base(ELogType.Information)
        {

        }
        public LogType(ELogType sourceType)
            : base(sourceType)
        {
            
        }

        /// <summary>
        /// Specialization to get string value of the enum object
        /// </summary>
        public override string Name()
        {
            string text = "";
            switch (Value)
            {
                case ELogType.Information:
                    text = RallazoStrings.RallazoLog_Info;
                    break;
                case ELogType.Warning:
                    text = RallazoStrings.Warning;
                    break;
                case ELogType.Error:
                    text = RallazoStrings.RallazoLog_Error;
                    break;
            }
            return text;
        }
    }

}
