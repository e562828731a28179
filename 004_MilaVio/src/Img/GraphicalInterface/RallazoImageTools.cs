/*
 * Wraps an ESRLIMAGETOOLS value in the RallazoEnum base and turns it into a display name read from
 * the localized resource strings. Name() passes the stored Value to the static GetName, which
 * callers can also use on a bare enum value.
 */
using MilaVio.Common.Tools;
using Localization = MilaVio.Resources.Localization;

namespace MilaVio.Img.GraphicalInterface
{
    public class RallazoImageTools : RallazoEnum<ESRLIMAGETOOLS>
    {
        public RallazoImageTools()                      : base(ESRLIMAGETOOLS.None               ) { }
        public RallazoImageTools(ESRLIMAGETOOLS p_value): base(p_value                          ) { }
        public override string Name()             { return GetName(this.Value); }

        /// <summary>
        /// Lets an ESRLIMAGETOOLS value be used directly wherever an RallazoImageTools is expected.
        /// </summary>
        public static implicit operator RallazoImageTools(ESRLIMAGETOOLS p_src) { return new RallazoImageTools(p_src); }

        /// <summary>
        /// Any enum value without its own case, such as a number cast into the enum, falls to
        /// default and yields the Unknown string rather than throwing.
        /// </summary>
        public static string GetName(ESRLIMAGETOOLS p_src)
        {
            string nameTmp = "";

            switch(p_src)
            {
                case(ESRLIMAGETOOLS.None           ): nameTmp = Localization.RallazoStrings.RallazoImageTool_None          ; break;
	            case(ESRLIMAGETOOLS.Display        ): nameTmp = Localization.RallazoStrings.RallazoImageTool_Display       ; break;
                case(ESRLIMAGETOOLS.Area           ): nameTmp = Localization.RallazoStrings.RallazoImageTool_Area          ; break;
                case(ESRLIMAGETOOLS.Free           ): nameTmp = Localization.RallazoStrings.RallazoImageTool_Free          ; break;
	            default                            : nameTmp = Localization.RallazoStrings.RallazoImageTool_Unknown         ; break;
            }

            return nameTmp;
        }
    }
}
