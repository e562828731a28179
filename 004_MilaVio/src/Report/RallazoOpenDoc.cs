/*
 * Declares a static MakeDoc2 that does no work and returns true.
 */
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;

namespace MilaVio.Report
{
    public class RallazoOpenDoc
    {
        public static bool MakeDoc2()
        { 
            return true;
        }
    }
}
