namespace Thorlabs.MotionControl.Tools.Logging
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Extended version of the EventLoggerEntry. The reason being there is a parameter
    /// for an extended type being used. These extended types cannot be instantiated into
    /// the original EventLoggerEntry based on the structure of the class.
    /// </summary>
    public class ExtendedEventLogEntry : ExtendedEventLoggerEntry<ExtendedLoggingCatagory>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedEventLoggerEntry"/> class.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="extendedType">Type of the extended.</param>
        /// <param name="description">The description.</param>
        /// <param name="details">The details.</param>
        /// <param name="recorded">The recorded.</param>
        public ExtendedEventLogEntry(string eventId, ExtendedLoggingCatagory extendedType, string description, Dictionary<string, object> details = null, DateTime? recorded = null)
            : base(eventId, extendedType, description, details, recorded)
        {
        }
    }




    /// <summary>
    /// Class ExtendedEventLogEntry.
    /// </summary>
    public class ExtendedEventLoggerEntry<T> : EventLoggerEntry
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedEventLoggerEntry"/> class.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="extendedType">Type of the extended.</param>
        /// <param name="description">The description.</param>
        /// <param name="details">The details.</param>
        /// <param name="recorded">The recorded.</param>
        public ExtendedEventLoggerEntry(string eventId, T extendedType, string description, Dictionary<string, object> details = null, DateTime? recorded = null)
            : base(eventId, description, EventCatagory.DiagnosticExt, null, details, recorded)
        {
            // Every extended entry is recorded under EventCatagory.DiagnosticExt; the finer
            // category lives only in ExtendedType.
            ExtendedType = extendedType;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the type of the extended.
        /// </summary>
        /// <value>The type of the extended.</value>
        public T ExtendedType { get; private set; }

        #endregion
    }
}
