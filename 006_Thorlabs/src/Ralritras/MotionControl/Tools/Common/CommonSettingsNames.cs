/*
 * Provides the setting key names shared across tools as static string fields, so each name is
 * spelled in one place.
 */
namespace Ralritras.MotionControl.Tools.Common
{
    public static class CommonSettingsNames
    {
        public static string LogFileLimit = "LogFileLimit";
        public static string LogBufferLimit = "LogBufferLimit";
        public static string UpgradeRequired = "UpgradeRequired";
        public static string ErrorBufferLimit = "ErrorBufferLimit";
        public static string MRU_Size = "MRU_Size";
        public static string MRU_List = "MRU_List";
        public static string Windows = "Windows";
        public static string EventLogSettings = "EventLogSettings";
    }
}
