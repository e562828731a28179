/*
 * Holds the process-wide user access level, which can only rise, and derives feature switches and
 * title suffixes from it. The level comes from either a "/Lxx" argument passed to SetLevel or a
 * "UserLevel=" entry read from a file by ReadUserLevel. That file can also carry a NoSplash flag.
 * State is static, so every caller sees the same level once it is set.
 */
using System;
using Thorlabs.MotionControl.Tools.Common;
using Thorlabs.MotionControl.Tools.Logging;

namespace Ralritras.MotionControl.Tools.Common
{
    public static class AccessLevels
    {
        /// <summary>
        /// Starts at the lowest level with an empty suffix, so until a higher level is set, titles
        /// are left unchanged.
        /// </summary>
        private static AccessLevelType _accessLevel = AccessLevelType.LS;
        private static String _accessLevelString = "";

        #region Enumerations
        public enum AccessLevelType
        {
            [StringValue("Standard User")]
            LS,
            [StringValue("Advanced User")]
            LA,
            [StringValue("Superuser")]
            LX
        }
        #endregion

        public static void SetLevel(String accessLevel)
        {
            // Only arguments starting "/L" are considered; Substring(1, 2) then takes the two
            // letters after the slash, e.g. "/LX" gives "LX", which TryParse maps to the enum
            // member.
            if (accessLevel.Length >= 3 && accessLevel.Substring(0, 2) == "/L")
            {
                AccessLevelType level;
                if (Enum.TryParse(accessLevel.Substring(1, 2), out level))
                {
                    // Because the new level is merged with the current one by maximum, a later
                    // "/LS" cannot lower an earlier "/LX".
                    _accessLevel = GetHighestAccessLevel(_accessLevel, level);
                    EventLogManager.DefaultLogger.RecordInfo(EventLogRoles.ApplicationEventRole, "Set User Level", new System.Collections.Generic.Dictionary<string, object> { { "User Level", _accessLevel.GetStringValue() } });
                    switch (_accessLevel)
                    {
                        case AccessLevelType.LA:
                            _accessLevelString = "Advanced User";
                            break;
                        case AccessLevelType.LX:
                            _accessLevelString = "Superuser";
                            break;
                    }
                }
            }
        }

        public static AccessLevelType AccessLevel { get { return _accessLevel; } }
        /// <summary>
        /// Full comms logging needs the top level, while restricted settings open for any level
        /// above standard.
        /// </summary>
        public static Boolean EnableAllCommsLoggingLevels { get { return _accessLevel == AccessLevelType.LX; } }
        public static Boolean EnableRestrictedSettings { get { return _accessLevel != AccessLevelType.LS; } }
        public static Boolean NoSplashScreen { get; private set; }

        /// <summary>
        /// Appends a user level string to a string if a UserLevel has been set
        /// </summary>
        /// <param name="s">The string to append to</param>
        /// <returns>The string with the appended UserLevel string if applicable</returns>
        public static String AccessLevelString(String s)
        {
            // Three cases: a template with "{0}" is filled with the suffix; at standard level the
            // text is returned as is; otherwise " ({0})" is appended and the call recurses once,
            // e.g. "Settings" at LA becomes "Settings (Advanced User)".
            if (s.Contains("{0}"))
            {
                return String.Format(s, _accessLevelString);
            }
            else if (_accessLevel == AccessLevelType.LS)
            {
                return s;
            }
            else
            {
                return AccessLevelString(s + " ({0})");
            }
        }

        /// <summary>
        /// Return whichever particular access level is highest, e.g. for enablements
        /// </summary>
        /// <param name="al1">One of the access levels to compare.</param>
        /// <param name="al2">The other. Draw.</param>
        /// <returns></returns>
        private static AccessLevelType GetHighestAccessLevel(AccessLevelType al1, AccessLevelType al2)
        {
            // Comparison uses the enum order LS < LA < LX, so the later-declared member wins.
            return al1 > al2 ? al1 : al2;
        }

        public static void ReadUserLevel(string path)
        {
            if (System.IO.File.Exists(path))
            {
                var content = System.IO.File.ReadAllText(path);

                // The key is matched case-insensitively; the 10 characters of "UserLevel=" are
                // skipped and the next three are taken, e.g. "UserLevel=/LA" yields "/LA".
                // Substring throws if fewer than three characters follow.
                var index = content.IndexOf("UserLevel=", StringComparison.InvariantCultureIgnoreCase);
                if (index >= 0)
                {
                    AccessLevels.SetLevel(content.Substring(index + 10, 3));
                }
                index = content.IndexOf("NoSplash=", StringComparison.InvariantCultureIgnoreCase);
                if (index >= 0)
                {
                    // Exactly one character after "NoSplash=" is parsed and must be a digit; any
                    // value above 0, e.g. "NoSplash=1", suppresses the splash screen.
                    AccessLevels.NoSplashScreen = int.Parse(content.Substring(index + 9, 1)) > 0;
                }
            }
        }
    }
}
