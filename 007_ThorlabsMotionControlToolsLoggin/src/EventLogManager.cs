namespace Thorlabs.MotionControl.Tools.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Static Event Log Manager class, used to track if Event Logging is turned on and host the DefaultLogger
    /// </summary>
    public static class EventLogManager
    {
        #region Fields

        private static readonly Dictionary<string, EventLogger> _loggerCollection;
        private static readonly string _defaultLogger;

        private static string _defaultFileLoggerFile;
        private static EventLogger _defaultEventLogger;

        #endregion

        #region Construction

        /// <summary>
        /// Static Class Constructor, performs initializations and creations on static functions, fields and properties
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline"),
        SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        static EventLogManager()
        {
            // Maps logger names to their loggers; every access in this class goes through a lock
            // on this dictionary.
            _loggerCollection = new Dictionary<string, EventLogger>();
            // The key the static constructor uses for the initial collection entry, and the name
            // the default file logger is created with.
            _defaultLogger = "defaultLogger";

            // Takes the same lock as every other access, so the first entry is added under the
            // collection's locking rule.
            lock (_loggerCollection)
            {
                // This collection entry is a separate instance from the one DefaultLogger returns;
                // ShutDown stops both.
                _loggerCollection[_defaultLogger] = new EventLogger();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the default logger.
        /// </summary>
        /// <param name="defaultFileLoggerFile">The base file location to build default file logger file names off.</param>
        /// <param name="maxFileCount">Maximum number of log files to keep</param>
        /// <param name="maxBufferCount">The maximum buffer count.</param>
        /// <param name="maxErrorBufferLimit">The maximum error buffer limit.</param>
        public static void InitializeDefaultLogger(string defaultFileLoggerFile, int maxFileCount, int maxBufferCount, int maxErrorBufferLimit)
        {
            // Locks on the interned name string, the same object DefaultLogger locks on, so
            // initialization and lazy creation cannot interleave.
            lock (_defaultLogger)
            {
                _defaultFileLoggerFile = defaultFileLoggerFile;

                //Catch the default records as well. These records often get display/triggered.
                _defaultEventLogger = new EventLogger(_defaultLogger, _defaultFileLoggerFile, true, maxFileCount);
                // Buffer limits are set after construction, so they override the defaults from
                // EventLogSettings (1000 and 100).
                _defaultEventLogger.Settings.LogBufferLimit = maxBufferCount;
                _defaultEventLogger.Settings.ErrorBufferLimit = maxErrorBufferLimit;
            }
        }

        /// <summary>
        /// Gets the default logger instance.
        /// </summary>
        /// <value>The default logger instance.</value>
        public static EventLogger DefaultLogger
        {
            get
            {
                lock (_defaultLogger)
                {
                    // Falls back to a logger without a file if InitializeDefaultLogger has not run
                    // yet; a later InitializeDefaultLogger call replaces this instance.
                    return _defaultEventLogger ?? (_defaultEventLogger = new EventLogger());
                }
            }
        }

        /// <summary>
        /// Ensure return for program shutdown, all loggers should be disposed of properly.
        /// 
        /// At present the only real requirement is to allow the event log file manager that is buffering events so save
        /// to flush its buffer and wind down the file, which is done with the StopUsingThread flag set to true
        /// </summary>
        public static void ShutDown()
        {
            // Loop through all loggers and turn them off
            foreach (KeyValuePair<string, EventLogger> element in LoggerCollection)
            {
                // Passing true stops each logger the same way StopLogger does when removal is
                // requested.
                element.Value.StopFileLogging(true);
            }

            // Shut down default logger
            _defaultEventLogger?.StopFileLogging(true);
        }

        /// <summary>
        /// Externally turn ON logger if it's present.
        /// 
        /// Just a wrapper.
        /// </summary>
        /// <param name="logger"></param>
        public static void StartFileLogging(string logger, bool append)
        {
            // EventLogger throws for unknown names, so the check keeps this wrapper silent for a
            // missing logger.
            if (IsLoggerAvailable(logger))
            {
                EventLogger(logger).StartFileLogging(append);
            }
        }

        /// <summary>
        /// Externally turn OFF logger if its present.
        /// 
        /// Just a wrapper.
        /// </summary>
        /// <param name="logger"></param>
        public static void StopFileLogging(string logger)
        {
            // Same guard as StartFileLogging; an unknown name does nothing.
            if (IsLoggerAvailable(logger))
            {
                EventLogger(logger).StopFileLogging(false);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Maintains a collection of loggers, loggers must be turned on from start with StartFileLogging
        /// 
        /// It will always have in it right now at least 1 logger, and that is the default logger,
        /// Identified by the token "defaultLogger"
        /// </summary>
        internal static Dictionary<string, EventLogger> LoggerCollection
        {
            get
            {
                lock (_loggerCollection)
                {
                    // Returns the live dictionary. The lock covers only reading the reference, so
                    // code that enumerates the result runs outside it.
                    return _loggerCollection;
                }
            }
        }

        /// <summary>
        /// Creates a new event logger
        /// </summary>
        /// <param name="logger">Logger identifier, if the logger already exists, you must specify whether to overwrite or append.</param>
        /// <param name="filename">The full filename string of the log file to use</param>
        /// <param name="appendLog">Whether to append the log file to the end if it exists.</param>
        /// <returns>The EventLogger created, Null if failed</returns>
        public static EventLogger CreateLogger(string logger, string filename, bool appendLog)
        {
            lock (_loggerCollection)
            {
                // An existing logger is stopped first so its file thread winds down before it is
                // replaced or restarted.
                if (IsLoggerAvailable(logger))
                {
                    // By default if we are overwriting a logger, clear the buffers
                    // Basically the same as RemoveLogger, but doesn't delete the key
                    _loggerCollection[logger].StopFileLogging(!appendLog);
                }

                // A new instance is made when the name is new or appending is off. When appending,
                // the stopped existing logger is reused and restarted.
                if (!IsLoggerAvailable(logger) || appendLog == false)
                {
                    _loggerCollection[logger] = new EventLogger(logger, filename, false);
                }

                // Runs for both new and reused loggers, passing appendLog so an overwrite
                // truncates the file.
                _loggerCollection[logger].StartFileLogging(appendLog);

                // Raised while the collection lock is held; handlers that call back into this
                // class on another thread would block.
                LoggerStateChanged?.Invoke(_loggerCollection[logger], new LoggerStateEventArgs(logger, true));

                return _loggerCollection[logger];
            }
        }

        /// <summary>
        /// Creates a new event logger
        /// </summary>
        /// <param name="logger">Logger identifier, if the logger already exists, you must specify whether to overwrite or append.</param>
        /// <param name="fileLogger">The full filename string of the log file to use</param>
        /// <param name="appendLog">Whether to append the log file to the end if it exists.</param>
        /// <returns>The EventLogger created, Null if failed</returns>
        public static EventLogger CreateLogger(string logger, FileLogger fileLogger, bool appendLog)
        {
            lock (_loggerCollection)
            {
                if (IsLoggerAvailable(logger))
                {
                    // By default if we are overwriting a logger, clear the buffers
                    // Basically the same as RemoveLogger, but doesn't delete the key
                    _loggerCollection[logger].StopFileLogging(!appendLog);
                }

                if (!IsLoggerAvailable(logger) || appendLog == false)
                {
                    // Built without a file; the supplied FileLogger is attached next and is not
                    // started here.
                    _loggerCollection[logger] = new EventLogger();
                }

                _loggerCollection[logger].SetFileLogger(fileLogger);

                LoggerStateChanged?.Invoke(_loggerCollection[logger], new LoggerStateEventArgs(logger, true));

                return _loggerCollection[logger];
            }
        }

        /// <summary>
        /// Stops an event logger
        /// </summary>
        /// <param name="logger">Logger identifier</param>
        /// <param name="remove">Remove after stopping</param>
        public static void StopLogger(string logger, bool remove)
        {
            lock (_loggerCollection)
            {
                if (_loggerCollection.ContainsKey(logger))
                {
                    _loggerCollection[logger].StopFileLogging(remove);

                    //Remove it by default, as its not being used anymore anyway.
                    //It will be silent to events, and if turned on again it will be started slightly differently.
                    if (remove)
                    {
                        _loggerCollection.Remove(logger);
                    }

                    // The sender is null because the logger may already have been removed.
                    LoggerStateChanged?.Invoke(null, new LoggerStateEventArgs(logger, false));
                }
            }
        }

        /// <summary>
        /// Determines whether [is logger enabled] [the specified logger name].
        /// </summary>
        /// <param name="loggerName">Name of the logger.</param>
        /// <returns>
        ///   <c>true</c> if [is logger enabled] [the specified logger name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsLoggerAvailable(string loggerName)
        {
            lock (_loggerCollection)
            {
                // A key mapped to null counts as unavailable.
                return _loggerCollection.ContainsKey(loggerName) && _loggerCollection[loggerName] != null;
            }
        }

        /// <summary>
        /// Checks to see if the logger exists and is enabled.
        /// </summary>
        /// <param name="loggerName">Name of the logger.</param>
        /// <returns>
        ///   <c>true</c> if [is logger enabled] [the specified logger name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsLoggerEnabled(string loggerName)
        {
            // Both checks run under separate locks, so a logger removed between them makes
            // EventLogger throw.
            return IsLoggerAvailable(loggerName) && EventLogger(loggerName).IsEnabled;
        }

        /// <summary>
        /// Gets an event logger from the log manager allowing it to be used to process log events.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="create">if set to <c>true</c> [create].</param>
        /// <returns></returns>
        public static EventLogger EventLogger(string logger, bool create = false)
        {
            lock (_loggerCollection)
            {
                if (_loggerCollection.ContainsKey(logger))
                {
                    return _loggerCollection[logger];
                }
                else
                {
                    // An unknown name throws instead of returning null.
                    throw new IndexOutOfRangeException(String.Format("Event Logger {0} doesn't exists", logger));
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// If an event logging engine is started or stopped then raise this event
        /// </summary>
        public static event EventHandler<LoggerStateEventArgs> LoggerStateChanged;

        #endregion

        #region LoggerStateEventArgs Internal Class

        /// <summary>
        /// Args data type for LoggerStateChange
        /// </summary>
        public class LoggerStateEventArgs : EventArgs
        {
            #region Construction

            /// <summary>
            /// The logger name is stored as SequenceID, and true (started) or false (stopped) as
            /// SequenceState.
            /// </summary>
            public LoggerStateEventArgs(string sequenceID, bool running)
            {
                SequenceID = sequenceID;
                SequenceState = running;
            }

            #endregion

            #region Properties

            public string SequenceID { get; }

            public bool SequenceState { get; }

            #endregion
        }

        #endregion
    }
}
