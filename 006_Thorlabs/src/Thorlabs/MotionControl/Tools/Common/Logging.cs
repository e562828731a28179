/*
 * Offsets an event id by the shared group base: EventGroupId(5) returns "$210005".
 */
using System;

namespace Thorlabs.MotionControl.Tools.Common
{
    class Logging
    {
        public static int EventGroup = 210000;

        public static string EventGroupId(int eventId)
        {
            return String.Format("${0}", eventId + EventGroup);
        }
    }
}
