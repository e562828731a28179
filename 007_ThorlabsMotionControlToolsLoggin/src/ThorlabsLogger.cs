namespace Thorlabs.MotionControl.Tools.Logging
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.ServiceModel;

    using Microsoft.Practices.EnterpriseLibrary.Logging;

    /// <summary>
    /// A high-level wrapper around the Enterprise Library Logger 
    /// </summary>
    public class ThorlabsLogger
    {
        #region Public Properties

        /// <summary>
        /// Gets the name of the invoking assembly.
        /// </summary>
        /// <value>The name of the invoking assembly.</value>
        public string InvokingAssemblyName 
        {
            get;
            private set;
        }

        /// <summary>
        /// When true, AddInstanceProperties adds nothing, so entries carry no "invoking assembly"
        /// property.
        /// </summary>
        public bool HideInvokingAssemblyName 
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the categories to be used with LogEntries.
        /// </summary>
        /// <value>The categories.</value>
        public string[] Categories
        {
            get;
            private set;
        }

        /// <summary>
        /// Becomes the ExtendedProperties of every entry made by CreateBaseLogEntry, shared by
        /// reference. No constructor sets it, so it is null until assigned; merging skips a null.
        /// </summary>
        public IDictionary<string, object> LogProperties { get; set; }

        #endregion

        #region Exception Information Extraction

        // keys to use when items are to be added that are specific to the outermost exception
        public const string InvokingAssemblyNameKey = "invoking assembly";

        /// <summary>
        /// These strings are the keys written into ExtendedProperties, so changing one changes the
        /// property names in the written log.
        /// </summary>
        public const string OuterExceptionMessage = "oExMessage"; 
        public const string OuterExceptionClassname = "oExClassname";
        public const string OuterExceptionMethod = "oExMethod";
        public const string OuterExceptionMethodClassname = "oExMethodClass";
        public const string OuterExceptionStackTrace = "oExStackTrace";

        // alt, MappedExceptions, etc
        public const string OuterExceptionI2SId = "oExI2SId";
        /// <summary>
        /// The ToString() text of a FaultException is stored under this key.
        /// </summary>
        public const string OuterExceptionFaultException = "oExFaultException";

        // keys to use when items are to be added that are specific to the base exception if different from outer
        public const string BaseExceptionMessage = "bExMessage";
        public const string BaseExceptionClassname = "bExClassname";
        public const string BaseExceptionMethod = "bExMethod";
        public const string BaseExceptionMethodClassname = "bExMethodClass";
        public const string BaseExceptionStackTrace = "bExStackTrace";
        public const string BaseExceptionI2SId = "bExI2SId";
        public const string BaseExceptionFaultException = "bExFaultException";

        /// <summary>
        /// keys used to construct auto-genned dictionaries from exceptions
        /// </summary>
        internal class ExceptionPartDictionaryKeys
        {
            internal string ExceptionMessage;
            internal string ExceptionClassname;
            internal string ExceptionMethod;
            internal string ExceptionMethodClassname;
            internal string ExceptionStackTrace;
            internal string ExceptionI2SId;
            internal string ExceptionFaultException;
        }

        /// <summary>
        /// Key set for the exception passed in.
        /// </summary>
        private static readonly ExceptionPartDictionaryKeys _outerExceptionKeys =
            new ExceptionPartDictionaryKeys
            {
                ExceptionMessage = OuterExceptionMessage,
                ExceptionClassname = OuterExceptionClassname,
                ExceptionMethod = OuterExceptionMethod,
                ExceptionMethodClassname = OuterExceptionMethodClassname,
                ExceptionStackTrace = OuterExceptionStackTrace,
                ExceptionI2SId = OuterExceptionI2SId,
                ExceptionFaultException = OuterExceptionFaultException
            };

        /// <summary>
        /// Key set for the base or inner exception. ExceptionFaultException is left null, and
        /// ConditionallyAddItem skips a null key, so a FaultException found at this level is not
        /// stored whole.
        /// </summary>
        private static readonly ExceptionPartDictionaryKeys _baseExceptionKeys =
            new ExceptionPartDictionaryKeys
            {
                ExceptionMessage = BaseExceptionMessage,
                ExceptionClassname = BaseExceptionClassname,
                ExceptionMethod = BaseExceptionMethod,
                ExceptionMethodClassname = BaseExceptionMethodClassname,
                ExceptionStackTrace = BaseExceptionStackTrace,
                ExceptionI2SId = BaseExceptionI2SId,
            };

        /// <summary>
        /// Add relevant information from the given Exception to the given IDictionary
        /// </summary>
        /// <param name="dictionary">The dictionary into which to put information from the exception</param>
        /// <param name="ex">The exception containing the desired information</param>
        public virtual void AddPropertiesFromException(IDictionary<string, object> dictionary, System.Exception ex)
        {
            // A null exception adds nothing and leaves the dictionary as it was.
            if(ex == null) {return;}

            // Outer details go in first. Outer and base use distinct keys, and ex.Data entries get
            // the prefix "o_", "b_" or "i_", so levels don't overwrite each other. For example,
            // Data key "port" on both levels becomes "o_port" and "b_port".
            AddExceptionInfoToDictionary(dictionary, ex, _outerExceptionKeys, "o_");

            // extract from base exception
            var bex = ex.GetBaseException();
            // GetBaseException returns the innermost exception of the chain unless overridden.
            // This branch records the outer and the deepest cause and skips any levels in between.
            if(!object.ReferenceEquals(ex, bex))
            {
                AddExceptionInfoToDictionary(dictionary, bex, _baseExceptionKeys, "b_");
            }
            else
            {
                // extract from inner exception if different than outer
                var inner = ex.InnerException;
                // Reached when GetBaseException returns ex itself. A type that overrides it can
                // still carry an InnerException, which is then recorded under the base keys with
                // the "i_" prefix.
                if(inner != null && !object.ReferenceEquals(ex, inner))
                {
                    AddExceptionInfoToDictionary(dictionary, inner, _baseExceptionKeys, "i_");
                }
            }
        }

        /// <summary>
        /// Extracts the Log Properties from an exception, returning them within a Dictionary
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>A dictionary with properties extracted from the exception</returns>
        public virtual Dictionary<string, object> ExtractPropertiesFromException(Exception ex)
        {
            // Returns null, not an empty dictionary, for a null exception; MergeDictionaries skips
            // null inputs.
            if(ex == null) {return null;}
            var props = new Dictionary<string, object>();
            AddPropertiesFromException(props, ex);

            return props;
        }

        /// <summary>
        /// Copies message, stack trace, type, throwing method, FaultException text and string-keyed
        /// Data entries of one exception into the dictionary, using the given key set.
        /// </summary>
        private static void AddExceptionInfoToDictionary(
                                            IDictionary<string, object> dictionary, 
                                            Exception ex, 
                                            ExceptionPartDictionaryKeys exceptionKeys,
                                            string exDataKeyPrefix)
        {
            // Null or empty values, such as the StackTrace of an exception that was never thrown,
            // are left out rather than stored as empty.
            ConditionallyAddItem(dictionary, exceptionKeys.ExceptionMessage, ex.Message);
            ConditionallyAddItem(dictionary, exceptionKeys.ExceptionStackTrace, ex.StackTrace);
            ConditionallyAddItem(dictionary, exceptionKeys.ExceptionClassname, ex.GetType().FullName);

            // TargetSite can be null, for example when the exception was never thrown. Then no
            // method keys are written.
            var targetSite = ex.TargetSite;
            if(targetSite != null)
            {
                ConditionallyAddItem(dictionary, exceptionKeys.ExceptionMethod, targetSite.Name);
                if(targetSite.DeclaringType != null)
                {
                    ConditionallyAddItem(dictionary, exceptionKeys.ExceptionMethodClassname, targetSite.DeclaringType.FullName);
                }
            }

            // check for FaultExceptions
            if(ex is FaultException)
            {
                // ToString includes the type, message, inner exceptions and stack trace in one
                // string.
                ConditionallyAddItem(dictionary, exceptionKeys.ExceptionFaultException, ex.ToString());
            }

            // check data dictionary with prefix
            foreach(DictionaryEntry tEntry in ex.Data)
            {
                // Non-string Data keys are skipped. String keys are prefixed so they cannot clash
                // with the fixed keys above.
                if(tEntry.Key is string)
                {
                    ConditionallyAddItem(dictionary, exDataKeyPrefix + (string)tEntry.Key, tEntry.Value);
                }
            }
        }

        private static void ConditionallyAddItem(IDictionary<string, object> dictionary, string keyname, object val)
        {
            // Skips null values, empty strings, a null dictionary and a null or empty key. An
            // existing entry with the same key is overwritten, not kept.
            if(val == null ||
               (val is string && string.IsNullOrEmpty((string)val)) ||
               dictionary == null ||
               string.IsNullOrEmpty(keyname)) {return;}

            dictionary[keyname] = val;
        }

        #endregion

        /// <summary>
        /// Creates a LogEntry instance.
        /// </summary>
        /// <param name="eventId">The EventId.</param>
        /// <param name="severity">The Severity.</param>
        /// <param name="priority">The Priority.</param>
        /// <param name="message">The message.</param>
        /// <param name="ex">The Exception.</param>
        /// <param name="properties">Additional Properties</param>
        /// <returns>
        /// A new LogEntry instance.
        /// </returns>
        public LogEntry CreateLogEntry(int eventId, System.Diagnostics.TraceEventType severity, int priority, object message, System.Exception ex, IDictionary<string, object> properties)
        {
            // Returns the entry whether or not logging is enabled; unlike
            // ConditionalCreateBaseLogEntry, no filtering is done.
            var logEntry = CreateBaseLogEntry(eventId, severity, priority);
            AddAdditionalInformation(logEntry, message, ex, properties);
            return logEntry;
        }

        /// <summary>
        /// Creates a LogEntry instance from easily-accessed parameters 
        /// </summary>
        /// <param name="eventId">The Event Id</param>
        /// <param name="severity">The Severity</param>
        /// <param name="priority">The Priority</param>
        /// <returns>A new LogEntry instance with settings uses for Thorlabs Logging</returns>
        public LogEntry CreateBaseLogEntry(int eventId, System.Diagnostics.TraceEventType severity, int priority)
        {
            // ExtendedProperties starts as the shared LogProperties instance.
            // AddAdditionalInformation never adds to that instance; it assigns a new dictionary or
            // leaves it as it is.
            return new LogEntry
                {
                    Categories = Categories,
                    EventId = eventId,
                    ExtendedProperties = LogProperties,
                    Priority = priority,
                    Severity = severity,
                };
        }

        /// <summary>
        /// Creates a LogEntry instance but only if a log write would take place. 
        /// </summary>
        /// <param name="eventId">The Event Id</param>
        /// <param name="severity">The Severity</param>
        /// <param name="priority">The Priority</param>
        /// <returns>A new LogEntry instance or null</returns>
        /// <remarks>
        /// This method checks whether logging is enabled. If not, it returns null, otherwise it calls
        /// CreateBaseLogEntry and returns that instance after checking it against the thrashold.
        /// </remarks>
        public LogEntry ConditionalCreateBaseLogEntry(int eventId, System.Diagnostics.TraceEventType severity, int priority)
        {
            // The entry is built before the check because ShouldLog filters on its categories,
            // priority and severity.
            var logEntry = CreateBaseLogEntry(eventId, severity, priority);
            // Any exception while querying the logger is swallowed and treated as "do not log", so
            // the check itself never throws out of this method.
            try
            {
                if(Logger.IsLoggingEnabled() && Logger.ShouldLog(logEntry))
                {
                    return logEntry;
                }
            }
            catch(Exception) 
            { }

            return null;
        }

        public LogEntry ConditionalCreateBaseLogEntry(int eventId, System.Diagnostics.TraceEventType severity)
        {
            // -1 is the priority that every shorthand overload in this class passes.
            return ConditionalCreateBaseLogEntry(eventId, severity, -1);
        }

       

        /// <summary>
        /// Add Additioinal Information to a LogEntry. This includes, handling the message and the LogEntry's Extended
        /// Properties, as well as the exception information if an exception is passed in. 
        /// </summary>
        /// <param name="logEntry">The LogEntry to add the information to.</param>
        /// <param name="message">String message, function returning a string, or other object</param>
        ///<param name="ex">Exception, can be <c>null</c>.</param>
        /// <param name="properties">Additional Log Properties. the outermost, most recently thrown exception
        /// will be converted into a Log Properties dictionary and merged with this </param>
        /// <remarks>
        /// This method handles all of the little "specialties" and work required to get all of the relevant
        /// information into a LogEntry to be saved.
        /// </remarks>
        public void AddAdditionalInformation(LogEntry logEntry, object message, System.Exception ex, IDictionary<string, object> properties)
        {
            if(logEntry == null)
            {
                throw new ArgumentNullException("logEntry");
            }

            // deal with extended properties 
            if(ex != null || properties != null)
            {
                // Merge order is LogProperties, then exception details, then caller properties. A
                // later key replaces an earlier one, and the invoking assembly name is added last
                // of all. E.g. LogProperties {"axis": 1} with properties {"axis": 2} gives "axis"
                // = 2.
                var dictionaryFromException = (ex == null
                                                   ? null
                                                   : ExtractPropertiesFromException(ex));
                // merge with existing dictionary
                logEntry.ExtendedProperties = MergeDictionaries(logEntry.ExtendedProperties, dictionaryFromException, properties);
            }
            else
            {
                // Built in a fresh dictionary so LogProperties is never written to. If it gets any
                // entry, it is merged with ExtendedProperties into a new dictionary. Otherwise
                // ExtendedProperties stays as CreateBaseLogEntry set it.
                var instanceProperties = new Dictionary<string, object>();
                AddInstanceProperties(instanceProperties);
                if(instanceProperties.Count > 0)
                {
                    logEntry.ExtendedProperties = MergeDictionaries(logEntry.ExtendedProperties, instanceProperties);
                }
            }

            // deal with message
            if(message != null)
            {
                // A null message leaves Message as it was on the entry.
                if(message is string)
                {
                    logEntry.Message = (string)message;
                }
                else if(message is Func<string>)
                {
                    // The delegate runs only here. When reached through Write it runs only after
                    // the logging check passed, so costly text is built only for entries that are
                    // kept. A null result sets a null Message, and an exception thrown by it
                    // propagates to the caller.
                    logEntry.Message = ((Func<string>)message)();
                }
                else
                {
                    logEntry.Message = message.ToString();
                }
            }
        }

        /// <summary>
        /// Add Additioinal Information and let EntLib write to the log
        /// </summary>
        /// <param name="logEntry">The LogEntry to add the information to.</param>
        /// <param name="message">String message, function returning a string, or other object</param>
        ///<param name="ex">Exception, can be <c>null</c>.</param>
        /// <param name="properties">Additional Log Properties. the outermost, most recently thrown exception
        /// will be converted into a Log Properties dictionary and merged with this </param>
        /// <remarks>
        /// This method handles all of the little "specialties" and work required to get all of the relevant
        /// information into a LogEntry to be saved.
        /// </remarks>
        public void AddAdditionalInformationAndWrite(LogEntry logEntry, object message, Exception ex, IDictionary<string, object> properties)
        {
            // No enablement check here; Write does it first through ConditionalCreateBaseLogEntry.
            AddAdditionalInformation(logEntry, message, ex, properties);

            // finally, write the entry
            Logger.Write(logEntry);
        }



        /// <summary>
        /// Creates a LogEntry instance with properties dictionary.
        /// </summary>
        /// <param name="eventId">The EventId.</param>
        /// <param name="severity">The Severity.</param>
        /// <param name="message">The message.</param>
        /// <param name="properties">Additional Log Properties.</param>
        /// <returns>A new LogEntry instance.</returns>
        public LogEntry CreateLogEntry(int eventId, System.Diagnostics.TraceEventType severity, object message, IDictionary<string, object> properties)
        {
            return CreateLogEntry(eventId, 
                                  severity, 
                                  /*priority*/ -1, 
                                  message, 
                                  /*no exception*/null, 
                                  /*properties*/ properties);
        }

        /// <summary>
        /// Creates a LogEntry instance.
        /// </summary>
        /// <param name="eventId">The EventId.</param>
        /// <param name="severity">The Severity.</param>
        /// <param name="message">The message.</param>
        /// <returns>A new LogEntry instance.</returns>
        public LogEntry CreateLogEntry(int eventId, System.Diagnostics.TraceEventType severity, object message)
        {
            return CreateLogEntry(eventId, 
                                  severity, 
                                  /*priority*/-1, 
                                  message, 
                                  null, 
                                  null);
        }

        #region Private Methods

        /// <summary>
        /// Merges very broad dictionaries consisting of irrelevant IDictionaries with a variable number of
        /// Entries in Key/Value Pair format into a single dictionary, 
        /// </summary>
        /// <param name="dictionaries">A array of IDictionaries. Note that a special check is made for dictionaries
        /// with <c>String</c> keys and <c>Object</c> values because that's the entry format that we typically use</param>
        /// <returns>A dictionary containing the merged items</returns>
        private IDictionary<string, object> MergeDictionaries(
            params IDictionary<string, object>[] dictionaries)
        {
            // dst stays null until the first non-null dictionary, which is copied rather than
            // reused, so no input dictionary is modified.
            Dictionary<string, object> dst = null;
            foreach(var src in dictionaries)
            {
                if(src != null)
                {
                    if(dst == null)
                    {
                        // Copying the first dictionary's comparer keeps, for example,
                        // case-insensitive key matching in the merged result. Comparers of later
                        // dictionaries are not used.
                        if (src is Dictionary<string, object>)
                        {
                            // try to use the StringComparer that the dictionary was initialized with
                            var sDictionaryComparer = (src as Dictionary<string, object>).Comparer;
                            // clone the strucute
                            dst = new Dictionary<string, object>(src, sDictionaryComparer);
                        }
                        else
                        {
                            // Other IDictionary types get the default comparer, which matches keys
                            // by exact ordinal comparison.
                            dst = new Dictionary<string, object>(src);
                        }
                    }
                    else
                    {
                        // copy entries into dst dictionary
                        foreach (var tKvp in src)
                        {
                            // A key already present is replaced by the later dictionary's value.
                            dst[tKvp.Key] = tKvp.Value;
                        }
                    }
                }
            }

            // if no non-null dictionaries were passed in, then dst == null
            if(dst == null)
            {
                // A dictionary is always returned, even when every input is null, so the instance
                // properties still have somewhere to go.
                dst = new Dictionary<string, object>();
            }

            // Added after merging, so the invoking assembly name overrides a caller property that
            // uses the same key.
            AddInstanceProperties(dst);

            return dst;
        }

        /// <summary>
        /// Adds the properties specific to this instance, such as the invoking assembly name.
        /// </summary>
        /// <param name="properties"></param>
        protected virtual void AddInstanceProperties(IDictionary<string, object> properties)
        {
            // A null or empty name is skipped by ConditionallyAddItem, so no empty property is
            // written.
            if(!HideInvokingAssemblyName)
            {
                ConditionallyAddItem(properties, InvokingAssemblyNameKey, InvokingAssemblyName);
            }
        }
        #endregion

        public void Write(int eventId, System.Diagnostics.TraceEventType severity, int priority, object message, System.Exception ex, IDictionary<string, object> properties)
        {
            // A null message throws even when logging is disabled, because this check runs before
            // ConditionalCreateBaseLogEntry.
            if(message == null) { throw new ArgumentNullException("message"); }

            // Null means logging is off, the filter rejected the entry, or the check threw.
            var logEntry = ConditionalCreateBaseLogEntry(eventId, severity, priority);

            // if we are not gonna save it, just get out
            if(logEntry == null) { return;  }

            AddAdditionalInformationAndWrite(logEntry, message, ex, properties);
        }

        public void Write(int eventId, System.Diagnostics.TraceEventType severity, DateTime timeStamp, int priority, object message, System.Exception ex, IDictionary<string, object> properties)
        {
            if(message == null) { throw new ArgumentNullException("message"); }

            var logEntry = ConditionalCreateBaseLogEntry(eventId, severity, priority);
            if (logEntry == null) { return; }
            // Set after the filter check, so the timestamp plays no part in ShouldLog.
            logEntry.TimeStamp = timeStamp;

            AddAdditionalInformationAndWrite(logEntry, message, ex, properties);
        }

        public void Write(int eventId, System.Diagnostics.TraceEventType severity, int priority, object message, IDictionary<string, object> properties)
        {
            Write(eventId, severity, priority, message, null, properties);
        }

        public void Write(int eventID, string msg, System.Diagnostics.TraceEventType severity, System.Exception ex)
        {
            Write(eventID, severity, /*priority*/-1, msg, ex, /*properties*/null);
        }

        public void Write(int eventId, System.Diagnostics.TraceEventType severity, int priority, Func<string> message, IDictionary<string, object> properties)
        {
            // The cast to object selects the object overload above. Without it, this call would
            // resolve back to this same method and recurse without end.
            Write(eventId, severity, priority, (object)message, properties);

        }

        public void Write(int eventId, System.Diagnostics.TraceEventType severity, object message)
        {
            Write(eventId, severity, /*priority*/ -1, message, (IDictionary<string, object>)null);
        }

        public void Write(int eventId, System.Diagnostics.TraceEventType severity, Func<string> message)
        {
            Write(eventId, severity, /*priority*/ -1, (object)message, (IDictionary<string, object>)null);
        }
        #region Helper Methods (Write(Severity, ...)

        public void WriteCritical(int eventId, object message)
        {
            Write(eventId, TraceEventType.Critical, /*priority*/ -1, message, (IDictionary<string, object>)null);
        }

        public void WriteError(int eventId, object message)
        {
            Write(eventId, TraceEventType.Error, /*priority*/ -1, message, (IDictionary<string, object>)null);
        }

        public void WriteWarning(int eventId, object message)
        {
            Write(eventId, TraceEventType.Warning, /*priority*/ -1, message, (IDictionary<string, object>)null);
        }

        public void WriteInformation(int eventId, object message)
        {
            Write(eventId, TraceEventType.Information, /*priority*/ -1, message, (IDictionary<string, object>)null);
        }

        public void WriteVerbose(int eventId, object message)
        {
            Write(eventId, TraceEventType.Verbose, /*priority*/ -1, message, (IDictionary<string, object>)null);
        }

        #endregion


        #region Helper Methods (Write(Severity, ...), plus Properties

        public void WriteCritical(int eventId, object message, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Critical, /*priority*/ -1, message, properties);
        }

        public void WriteError(int eventId, object message, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Error, /*priority*/ -1, message, properties);
        }

        public void WriteWarning(int eventId, object message, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Warning, /*priority*/ -1, message, properties);
        }

        public void WriteInformation(int eventId, object message, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Information, /*priority*/ -1, message, properties);
        }

        public void WriteVerbose(int eventId, object message, IDictionary<string, object> properties)
        {
            Write(eventId, System.Diagnostics.TraceEventType.Verbose, /*priority*/ -1, message, properties);
        }

        #endregion

        #region Helper Methods (Write(Severity, ...), plus Functions/Properties
        
         public void WriteCritical(int eventId, Func<string> message, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Critical, /*priority*/ -1, message, properties);
        }

        public void WriteError(int eventId, Func<string> message, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Error, /*priority*/ -1, message, properties);
        }

        public void WriteWarning(int eventId, Func<string> message, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Warning, /*priority*/ -1, message, properties);
        }

        public void WriteInformation(int eventId, Func<string> message, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Information, /*priority*/ -1, message, properties);
        }

        public void WriteVerbose(int eventId, Func<string> message, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Verbose, /*priority*/ -1, message, properties);
        }
        #endregion

        #region Helper Methods (Write(Severity, ...), plus Exceptoin

        public void WriteCritical(int eventId, Func<string> message, Exception ex, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Critical, /*priority*/ -1, message, ex, properties);
        }

        public void WriteError(int eventId, Func<string> message, Exception ex, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Error, /*priority*/ -1, message, ex, properties);
        }

        public void WriteWarning(int eventId, Func<string> message, Exception ex, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Warning, /*priority*/ -1, message, ex, properties);
        }

        public void WriteInformation(int eventId, Func<string> message, Exception ex, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Information, /*priority*/ -1, message, ex, properties);
        }

        public void WriteVerbose(int eventId, Func<string> message, Exception ex, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Verbose, /*priority*/ -1, message, ex, properties);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Helper method for Log(TraceEventType, ...) methods that include an Exception
        /// </summary>
        /// <param name="eventId">Event ID of the event</param>
        /// <param name="message">General message</param>
        /// <param name="ex">The exception containing the details of the exception that has been encountered</param>
        /// <param name="properties">Additional Properties containing other information to include in this log,
        /// for instance, the serial number of the Motor that has thrown an exec.</param>
        public void WriteCritical(int eventId, object message, Exception ex, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Critical, /*priority*/ -1, message, ex, properties);
        }

        /// <summary>
        /// Helper method for Log(TraceEventType, ...) methods that include an Exception
        /// </summary>
        /// <param name="eventId">Event ID of the event</param>
        /// <param name="message">General message</param>
        /// <param name="ex">The exception containing the details of the exception that has been encountered</param>
        /// <param name="properties">Additional Properties containing other information to include in this log,
        /// for instance, the serial number of the Motor that has thrown an exec.</param>
        public void WriteError(int eventId, object message, Exception ex, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Error, /*priority*/ -1, message, ex, properties);
        }

        /// <summary>
        /// Helper method for Log(TraceEventType, ...) methods that include an Exception
        /// </summary>
        /// <param name="eventId">Event ID of the event</param>
        /// <param name="message">General message</param>
        /// <param name="ex">The exception containing the details of the exception that has been encountered</param>
        /// <param name="properties">Additional Properties containing other information to include in this log,
        /// for instance, the serial number of the Motor that has thrown an exec.</param>
        public void WriteWarning(int eventId, object message, Exception ex, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Warning, /*priority*/ -1, message, ex, properties);
        }

        /// <summary>
        /// Helper method for Log(TraceEventType, ...) methods that include an Exception
        /// </summary>
        /// <param name="eventId">Event ID of the event</param>
        /// <param name="message">General message</param>
        /// <param name="ex">The exception containing the details of the exception that has been encountered</param>
        /// <param name="properties">Additional Properties containing other information to include in this log,
        /// for instance, the serial number of the Motor that has thrown an exec.</param>
        public void WriteInformation(int eventId, object message, Exception ex, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Information, /*priority*/ -1, message, ex, properties);
        }

        /// <summary>
        /// Helper method for Log(TraceEventType, ...) methods that include an Exception
        /// </summary>
        /// <param name="eventId">Event ID of the event</param>
        /// <param name="message">General message</param>
        /// <param name="ex">The exception containing the details of the exception that has been encountered</param>
        /// <param name="properties">Additional Properties containing other information to include in this log,
        /// for instance, the serial number of the Motor that has thrown an exec.</param>
        public void WriteVerbose(int eventId, object message, Exception ex, IDictionary<string, object> properties)
        {
            Write(eventId, TraceEventType.Verbose, /*priority*/ -1, message, ex, properties);
        }

        public void WriteCritical(int eventId, object message, Exception ex)
        {
            Write(eventId, TraceEventType.Critical, /*priority*/ -1, message, ex, null);
        }

        public void WriteError(int eventId, object message, Exception ex)
        {
            Write(eventId, TraceEventType.Error, /*priority*/ -1, message, ex, null);
        }
        public void WriteWarning(int eventId, object message, Exception ex)
        {
            Write(eventId, TraceEventType.Warning, /*priority*/ -1, message, ex, null);
        }
        public void WriteInformation(int eventId, object message, Exception ex)
        {
            Write(eventId, TraceEventType.Information, /*priority*/ -1, message, ex, null);
        }
        public void WriteVerbose(int eventId, object message, Exception ex)
        {
            Write(eventId, TraceEventType.Verbose, /*priority*/ -1, message, ex, null);
        }
        #endregion
        
        #region Instance Constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ThorlabsLogger"/> class.
        /// </summary>
        public ThorlabsLogger(string category, bool hideInvokingAssembly = false) : this(new string[1] { category }, Assembly.GetCallingAssembly())
        {
            // Runs after the chained constructor has set the flag to false, so this assignment is
            // the one that takes effect. GetCallingAssembly in the initializer records the
            // assembly that called this constructor.
            HideInvokingAssemblyName = hideInvokingAssembly;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThorlabsLogger"/> class.
        /// </summary>
        /// <param name="categories">The categories.</param>
        public ThorlabsLogger(string[] categories, bool hideInvokingAssembly = false) : this(categories, Assembly.GetCallingAssembly())
        {
            HideInvokingAssemblyName = hideInvokingAssembly;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThorlabsLogger"/> class.
        /// </summary>
        /// <param name="categories">The categories.</param>
        /// <param name="invokingAssembly">The assembly invoking this wrapper.</param>
        public ThorlabsLogger(string[] categories, Assembly invokingAssembly)
        {
            // The categories array is stored as passed, so later changes to its elements show up
            // in this logger's Categories.
            if(categories == null)
            {
                throw new ArgumentNullException("categories");
            }
            if(invokingAssembly == null)
            {
                throw new ArgumentNullException("invokingAssembly");
            }

            Categories = categories;
            // Only the simple name is kept, without version or culture.
            InvokingAssemblyName = invokingAssembly.GetName().Name;
            HideInvokingAssemblyName = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThorlabsLogger"/> class.
        /// </summary>
        /// <param name="categories">The categories.</param>
        /// <param name="invokingAssemblyName">The Name of the assembly invoking this wrapper.</param>
        public ThorlabsLogger(string[] categories, string invokingAssemblyName)
        {
            if(categories == null)
            {
                throw new ArgumentNullException("categories");
            }
            // An empty name is accepted, but ConditionallyAddItem then leaves the "invoking
            // assembly" property out.
            if(invokingAssemblyName == null)
            {
                throw new ArgumentNullException("invokingAssemblyName");
            }

            Categories = categories;
            InvokingAssemblyName = invokingAssemblyName;
            HideInvokingAssemblyName = false;
        }

        #endregion
        
    }
}
