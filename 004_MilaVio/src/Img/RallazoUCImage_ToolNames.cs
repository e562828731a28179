/*
 * Holds ten static read-only strings that name image tools: the working and spectrum rectangles,
 * the top and bottom sky rectangles, the 2D display, sight, ring, text, free area and curve.
 */
namespace MilaVio.Img
{
    public class RallazoUCImage_ToolNames
    {
        public static readonly string RECTANGLE_WORKING_AREA = "workingArea";
        public static readonly string RECTANGLE_AREA_SPECTRUM = "spectrumArea";
        public static readonly string RECTANGLE_AREA_BACKGROUND_TOP = "SkyTop";
        public static readonly string RECTANGLE_AREA_BACKGROUND_BOTTOM = "SkyBottom";
        public static readonly string IMAGE_DISPLAY2D = "ImageDisplay2D";
        public static readonly string SIGHT = "Sight";
        public static readonly string RING = "Ring";
        public static readonly string TEXT = "Text";
        public static readonly string FREE_AREA = "FreeArea";
        public static readonly string CURVE = "curve";
    }
}
