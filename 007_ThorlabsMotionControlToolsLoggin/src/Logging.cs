/*
 * Turns a local event number into a group event ID by adding the EventGroup offset.
 */
using System;

namespace Thorlabs.MotionControl.Tools.Logging
{
    public class Logging
    {
        public static int EventGroup = 210000;

        /// <summary>
        /// Example: eventId 5 gives 210005.
        /// </summary>
        public static int EventGroupId(int eventId)
        {
            return eventId + EventGroup;
        }
    }
}
