// Stand-in for ASCOM.Utilities.Util (ASCOM Platform, not served here). It reports the platform
// level of this stand-in (its assembly version) and the current Julian date.
using System;

namespace ASCOM.Utilities
{
    public class Util : IDisposable
    {
        static readonly Version s_version = typeof(Util).Assembly.GetName().Version;

        /// <summary>Julian date of the current UTC time (OLE date 0 is JD 2415018.5).</summary>
        public double JulianDate { get { return DateTime.UtcNow.ToOADate() + 2415018.5; } }
        public double PlatformVersion { get { return s_version.Major + s_version.Minor / 10.0; } }
        public int MajorVersion { get { return s_version.Major; } }
        public int MinorVersion { get { return s_version.Minor; } }
        public int ServicePack { get { return s_version.Build; } }
        public int BuildNumber { get { return s_version.Revision; } }

        public void Dispose() { }
    }
}
