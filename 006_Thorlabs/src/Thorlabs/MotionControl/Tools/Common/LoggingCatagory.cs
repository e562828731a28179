/*
 * Event categories for logged entries, each value a single distinct bit.
 */
namespace Thorlabs.MotionControl.Tools.Common
{
    public enum LoggingCatagory
    {
        /// <summary>
        /// BuildOutputString prints an event only when its category is at or above the one passed,
        /// so passing Header, the lowest, selects every category.
        /// </summary>
        [StringValue("Header")]
        Header = 0b_00000001,

        [StringValue("Error")]
        Error = 0b_00000010,

        [StringValue("Warning")]
        Warning = 0b_00000100,

        [StringValue("Information")]
        Info = 0b_00001000,

        [StringValue("Diagnostic")]
        Diagnostic = 0b_00010000,

        [StringValue("Diagnostic Ext")]
        DiagnosticExt = 0b_00100000,

        [StringValue("Timing")]
        Timing = 0b_10000000,
    }
}
