namespace Thorlabs.MotionControl.Tools.Logging
{
    /// <summary>
    /// Event IDs naming the part of the program an event comes from.
    /// </summary>
    public static class EventLogRoles
    {
        /// <summary>Events about the application as a whole, such as the user level it runs at.</summary>
        public const string ApplicationEventRole = "Application";
    }
}
