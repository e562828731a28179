/*
 * Carries the entries handed to EventListChanged subscribers: either one entry wrapped in a new
 * list, or a given list used as passed.
 */
using System;
using System.Collections.Generic;

namespace Thorlabs.MotionControl.Tools.Logging
{
    public class EventListChangeEventArgs : EventArgs
    {
        public EventListChangeEventArgs(EventLoggerEntry entryItem)
        {
            EventList = new List<EventLoggerEntry>() { entryItem };
        }

        public EventListChangeEventArgs(IList<EventLoggerEntry> eventList)
        {
            EventList = eventList;
        }

        public IList<EventLoggerEntry> EventList { get; private set; }
    }
}
