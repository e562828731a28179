using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Thorlabs.MotionControl.Tools.Common;
using Thorlabs.MotionControl.Tools.Logging;

namespace Thorlabs.MotionControl.Tools.Common
{
    /// <summary>
    /// Error Event Logger
    /// </summary>
    public static class ErrorLogger
    {
        /// <summary>
        /// Error List main list which holds all the entries.
        /// </summary>
        static readonly List<ErrorLoggerEvent> _eventList = new List<ErrorLoggerEvent>();

        /// <summary>
        /// List used by <see cref="EventListChanged"/> to store log events for refreshing the display.
        /// </summary>
        static List<ErrorLoggerEvent> _eventUpdateQueue;

        /// <summary>
        /// Timestamp that the <see cref="_eventUpdateQueue"/> was updated.
        /// </summary>
        static long _lastUpdate;

        /// <summary>
        /// Watchdog used for refreshing the GUI if hasn't been saved in a few seconds.
        /// </summary>
        static Timer _watchDog;

        /// <summary>
        /// Id of the thread that initialized the logger.
        /// </summary>
        static readonly int _mainThreadId;

        /// <summary>
        /// Lock used to synchronise access to the event lists.
        /// </summary>
        static readonly object _lockObject = new object();

        /// <summary>
        /// Central log that every recorded event, and any failure while recording, is forwarded to.
        /// </summary>
        static readonly ThorlabsLogger Logger = new ThorlabsLogger("General");


        /// <summary>
        /// Occurs when [event list changed].
        /// </summary>
        public static event EventHandler<ErrorListChangeEventArgs> EventListChanged;

        /// <summary>
        /// Initializes the <see cref="ErrorLogger"/> class.
        /// </summary>
        static ErrorLogger()
        {

            // The static constructor runs once, on first use of the class, so the thread that
            // first touches the logger becomes the "main" thread that the display methods compare
            // against.
            EnableConsole = false;
            Settings = new ErrorLogSettings();
            // The thread id is stored, so no other thread counts as the main thread, whatever its
            // name.
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            // The timer fires every second, starting one second after creation, and flushes any
            // queued display updates that the choke held back. It runs on a thread-pool thread and
            // takes the lock while flushing.
            _watchDog = new Timer(o => ProcessEventQueue(DateTime.Now), null, 1000, 1000);
        }

        static IErrorLoggerDisplay _errorLoggerDisplay;
        /// <summary>
        /// Optional reference to a GUI display class if available.
        /// </summary>
        public static IErrorLoggerDisplay ErrorLoggerDisplay
        {
            get { return _errorLoggerDisplay; }
            set { _errorLoggerDisplay = value; }
        }

        // write output to console.
        /// <summary>
        /// Gets or sets a value indicating whether [enable console].
        /// </summary>
        /// <value><c>true</c> if [enable console]; otherwise, <c>false</c>.</value>
        public static bool EnableConsole { get; set; }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public static ErrorLogSettings Settings { get; set; }

        #region Lists

        /// <summary>
        /// Gets the error list.
        /// </summary>
        /// <value>The error list.</value>
        public static IEnumerable<ErrorLoggerEvent> EventList
        {
            get
            {

                List<ErrorLoggerEvent> copy;
                lock (_lockObject)
                {

                    // A snapshot is taken under the lock, so callers can enumerate the result
                    // while other threads keep logging.
                    copy = _eventList.Select(x => x).ToList();
                }

                return copy;
            }
        }

        /// <summary>
        /// Gets only the error events from EventList. Used for getting the error count.
        /// </summary>
        /// <value>The error list.</value>
        public static IEnumerable<ErrorLoggerEvent> ErrorList
        {
            get
            {

                List<ErrorLoggerEvent> errorList;
                lock (_lockObject)
                {

                    // Filtering happens inside the lock and the result is materialised with
                    // ToList, so the result does not change after the call returns.
                    errorList = _eventList.Where(i => i.Type == LoggingCatagory.Error).ToList();
                }

                return errorList;
            }
        }

        /// <summary>
        /// True if any errors present in log.
        /// </summary>
        public static bool ErrorsRecorded => ErrorList.Any();

        /// <summary>
        /// The event is placed at the head of the list and is announced to the display at once as a
        /// single insert. It skips both the buffer cap and the update queue.
        /// </summary>
        private static void ErrorBuilderInsert(ErrorLoggerEvent errorEvent)
        {
            lock (_lockObject)
            {
                _eventList.Insert(0, errorEvent);
                if (EventListChanged != null)
                    EventListChanged?.Invoke(null, new ErrorListChangeEventArgs(errorEvent, true));
                if (EnableConsole)
                    Console.WriteLine(errorEvent.Description);
            }

            // This call sits outside this method's own lock. Callers such as RecordError still
            // hold the lock around this method, so the forward to the central log runs under it
            // anyway.
            errorEvent.SendToLog();
        }

        /// <summary>
        /// Appends the given error to the end of the list
        /// </summary>
        /// <param name="errorEvent">The error.</param>
        public static void ErrorBuilderAppend(ErrorLoggerEvent errorEvent)
        {
            lock (_lockObject)
            {
                _eventList.Add(errorEvent);
                // Errors are never counted toward the buffer limit and are never trimmed. Only the
                // other types are capped.
                int c = _eventList.Count(x => x.Type != LoggingCatagory.Error);
                // A limit of 0 or less means there is no cap.
                if (Settings.LogBufferLimit > 0 && c > Settings.LogBufferLimit)
                {
                    // Each pass removes the oldest non-error event, searching from the front of
                    // the list. For example, with a limit of 3 and 4 non-errors, one pass removes
                    // the first non-error it finds.
                    while (c - Settings.LogBufferLimit > 0)
                    {
                        int i = 0;
                        while (i<_eventList.Count && _eventList[i].Type == LoggingCatagory.Error)
                        {
                            i++;
                        }
                        // If only errors remain, setting c to 0 ends the loop so it cannot spin
                        // forever.
                        if (i < _eventList.Count)
                        {
                            _eventList.RemoveAt(i);
                            c--;
                        }
                        else
                            c = 0;
                    }
                }
                // Events are only queued while a handler is attached. Events logged with no
                // subscriber are never replayed to a display that attaches later.
                if (EventListChanged != null)
                {
                    // we are adding individual events fast, and the GUI can't keep up.
                    if (_eventUpdateQueue == null)
                        _eventUpdateQueue = new List<ErrorLoggerEvent>();
                    _eventUpdateQueue.Add(errorEvent);

                    // Errors, warnings and info flush the queue at once. Diagnostic and timing
                    // events flush at most once per wall-clock second while UpdateChoke is on, and
                    // the watchdog timer delivers the rest. For example, if _lastUpdate is 100 and
                    // the event is recorded at second 100.7, it stays queued; at 101.2 it flushes.
                    if (errorEvent.Type == LoggingCatagory.Error || 
                        errorEvent.Type == LoggingCatagory.Warning || 
                        errorEvent.Type == LoggingCatagory.Info ||
                        !Settings.UpdateChoke ||
                        _lastUpdate != errorEvent.Recorded.Ticks / TimeSpan.TicksPerSecond)
                        ProcessEventQueue(errorEvent.Recorded);

                }
                if (EnableConsole)
                    Console.WriteLine(errorEvent.Description);
            }

            errorEvent.SendToLog();
        }

        /// <summary>
        /// Processes the event queue.
        /// </summary>
        static void ProcessEventQueue(DateTime t)
        {
            // The queue is handed to handlers as is and then dropped, so handlers own that list. A
            // later event starts a new list.
            lock (_lockObject)
            {
                if (EventListChanged != null && _eventUpdateQueue != null)
                {
                    EventListChanged?.Invoke(null, new ErrorListChangeEventArgs(_eventUpdateQueue));
                    _eventUpdateQueue = null;
                    // The value is stored in whole seconds since DateTime's epoch, to match the
                    // comparison in ErrorBuilderAppend.
                    _lastUpdate = t.Ticks / TimeSpan.TicksPerSecond;
                }
            }
        }


        /// <summary>
        /// Records a error from exception.
        /// </summary>
        /// <param name="eventGroup">The event group.</param>
        /// <param name="title">The title.</param>
        /// <param name="error">The error message.</param>
        /// <param name="pars">The parameters passed.</param>
        /// <param name="detail">The detail.</param>
        /// <param name="insert">if set to <c>true</c> [insert].</param>
        public static void RecordError(int eventGroup, string title, string error, Dictionary<string, object> pars = null, string detail = null, bool insert = false)
        {
            try
            {
                // The detail is joined to the title, for example "Move - axis 2: timeout".
                if (!string.IsNullOrEmpty(detail))
                    title = title + " - " + detail;
                lock (_lockObject)
                {
                    ErrorLoggerEvent errorEvent = new ErrorLoggerEvent(eventGroup, title + ": " + error, LoggingCatagory.Error, null, pars);
                    if (insert)
                        ErrorBuilderInsert(errorEvent);
                    else
                        ErrorBuilderAppend(errorEvent);
                }
            }
            catch (Exception ex)
            {
                // Any failure while recording is routed straight to the central log rather than
                // back into this logger, which avoids recursion.
                Logger.WriteError(Logging.Logging.EventGroupId(1), "Error raised while processing exception" + error, ex);
            }
        }

        /// <summary>
        /// Records a error from exception.
        /// </summary>
        /// <param name="eventGroup">The event group.</param>
        /// <param name="title">The title.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="pars">The parameters passed.</param>
        /// <param name="detail">The detail.</param>
        /// <param name="insert">if set to <c>true</c> [insert].</param>
        public static void RecordError(int eventGroup, string title, Exception ex, Dictionary<string, object> pars = null, string detail = null, bool insert = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(detail))
                    title = title + " - " + detail;
                lock (_lockObject)
                {
                    // If ex is null this line throws, and the catch then throws again when it
                    // reads ex.Message.
                    ErrorLoggerEvent errorEvent = new ErrorLoggerEvent(eventGroup, title + ": " + ex.Message, LoggingCatagory.Error, ex, pars);
                    if (insert)
                        ErrorBuilderInsert(errorEvent);
                    else
                        ErrorBuilderAppend(errorEvent);
                }
            }
            catch (Exception ex2)
            {
                Logger.WriteError(Logging.Logging.EventGroupId(1), "Error raised while processing exception" + ex.Message, ex2);
            }
        }

        /// <summary>
        /// Records a warning from exception.
        /// </summary>
        /// <param name="eventGroup">The event group.</param>
        /// <param name="info">The info.</param>
        /// <param name="error">The error message.</param>
        /// <param name="pars">The parameters passed.</param>
        public static void RecordWarning(int eventGroup, string info, string error, Dictionary<string, object> pars = null)
        {
            lock (_lockObject)
            {
                ErrorBuilderAppend(new ErrorLoggerEvent(eventGroup, info + ": " + error, LoggingCatagory.Warning, null, pars));
            }
        }

        /// <summary>
        /// Records a warning from exception.
        /// </summary>
        /// <param name="eventGroup">The event group.</param>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="pars">The parameters passed.</param>
        public static void RecordWarning(int eventGroup, string functionName, Exception ex, Dictionary<string, object> pars = null)
        {
            lock (_lockObject)
            {
                ErrorBuilderAppend(new ErrorLoggerEvent(eventGroup, functionName + ": " + ex.Message, LoggingCatagory.Warning, ex, pars));
            }
        }

        /// <summary>
        /// Records information
        /// </summary>
        /// <param name="eventGroup">The event group.</param>
        /// <param name="info">The info message.</param>
        /// <param name="pars">The pars list.</param>
        public static void RecordInfo(int eventGroup, string info, Dictionary<string, object> pars = null)
        {
            // Enabling diagnostics also enables info, so diagnostics acts as the higher verbosity
            // level.
            if (Settings.LogInfo || Settings.LogDiagnostics)
            {
                lock (_lockObject)
                {
                    ErrorBuilderAppend(new ErrorLoggerEvent(eventGroup, info, LoggingCatagory.Info, null, pars));
                }
            }
        }

        /// <summary>
        /// Records diagnostic event.
        /// </summary>
        /// <param name="eventGroup">The event group.</param>
        /// <param name="error">The error.</param>
        /// <param name="pars">The pars.</param>
        public static void RecordDiagnostic(int eventGroup, string error, Dictionary<string, object> pars = null)
        {
            if (Settings.LogDiagnostics)
            {
                lock (_lockObject)
                {
                    ErrorBuilderAppend(new ErrorLoggerEvent(eventGroup, error, LoggingCatagory.Diagnostic, null, pars));
                }
            }
        }

        /// <summary>
        /// Records diagnostic event.
        /// </summary>
        /// <param name="eventGroup">The event group.</param>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="error">The error.</param>
        /// <param name="pars">The pars.</param>
        public static void RecordDiagnostic(int eventGroup, string functionName, string error, Dictionary<string, object> pars = null)
        {
            if (Settings.LogDiagnostics)
            {
                lock (_lockObject)
                {
                    ErrorBuilderAppend(new ErrorLoggerEvent(eventGroup, functionName + ": " + error, LoggingCatagory.Diagnostic, null, pars));
                }
            }
        }


        /// <summary>
        /// Records timing event.
        /// </summary>
        /// <param name="eventGroup">The event group.</param>
        /// <param name="error">The error.</param>
        public static void TimingRecord(int eventGroup, string error)
        {
            // Timing events are dropped entirely unless LogTiming is set. They are neither listed
            // nor forwarded to the central log.
            if (Settings.LogTiming)
            {
                lock (_lockObject)
                {
                    ErrorBuilderAppend(new ErrorLoggerEvent(eventGroup, error, LoggingCatagory.Timing, null));
                }
            }
        }

        /// <summary>
        /// Records timing event.
        /// </summary>
        /// <param name="eventGroup">The event group.</param>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="error">The error.</param>
        public static void TimingRecord(int eventGroup, string functionName, string error)
        {
            if (Settings.LogTiming)
            {
                lock (_lockObject)
                {
                    ErrorBuilderAppend(new ErrorLoggerEvent(eventGroup, functionName + ": " + error, LoggingCatagory.Timing, null));
                }
            }
        }


        /// <summary>
        /// Clears the event list.
        /// </summary>
        public static void ClearList()
        {
            lock (_lockObject)
            {
                _eventList.Clear();
                // A null args object signals that the list was cleared. Handlers must check for
                // null before reading ErrorEventList.
                if (EventListChanged != null)
                    EventListChanged?.Invoke(null, null);
            }
        }

        /// <summary>
        /// Clears the event list.
        /// </summary>
        public static void ClearErrorLog()
        {
            
            lock (_lockObject)
            {
                _eventList.Clear();
            }
            // Unlike ClearList, this raises the notification outside the lock, so a handler can
            // call back into the logger without holding it.
            if (EventListChanged != null)
                EventListChanged?.Invoke(null, null);
        }

        /// <summary>
        /// Formats the error list ready for TextBox output
        /// </summary>
        /// <returns></returns>
        public static StringBuilder BuildOutput(IEnumerable<ErrorLoggerEvent> eventList)
        {
            lock (_lockObject)
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (var item in eventList)
                {
                    // Passing Header as the minimum category writes every category, because Header
                    // has the lowest enum value.
                    item.BuildOutputString(stringBuilder, LoggingCatagory.Header);
                }
                return stringBuilder;
            }
        }

        /// <summary>
        /// Saves the log to a file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="eventList">The event list.</param>
        public static void SaveLog(string path, IEnumerable<ErrorLoggerEvent> eventList)
        {
            // Formatting happens before the file is opened, so a formatting failure is not caught
            // below.
            var sb = BuildOutput(eventList);
            try
            {
                using (var sw = new StreamWriter(path))
                {
                    sw.WriteLine(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                // A write failure is logged as an error that includes the path, not thrown to the
                // caller.
                RecordError(Logging.Logging.EventGroupId(9), "Error Saving Log", ex, null, path);
            }
        }

        /// <summary>
        /// Formats the error list ready for TextBox output
        /// </summary>
        /// <returns></returns>
        public static StringBuilder BuildOutput()
        {
            return BuildOutput(EventList);
        }

        /// <summary>
        /// Saves the log to a file.
        /// </summary>
        /// <param name="path">The path.</param>
        public static void SaveLog(string path)
        {
            SaveLog(path, EventList);
        }
        #endregion

        #region Display commands

        /// <summary>
        /// Displays the log file.
        /// </summary>
        public static void DisplayErrorLog(string title)
        {
            if (_errorLoggerDisplay != null)
                _errorLoggerDisplay.DisplayErrorLog(title);
        }

        /// <summary>
        /// Displays the log file.
        /// </summary>
        public static void DisplayErrorLog()
        {
            if (_errorLoggerDisplay != null)
                _errorLoggerDisplay.DisplayErrorLog();
        }

        /// <summary>
        /// Gets the errors.
        /// </summary>
        /// <returns></returns>
        public static string GetErrors()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in ErrorList)
                sb.Append(item + Environment.NewLine);
            return sb.ToString();
        }

        #endregion

        #region User messages

        /// <summary>
        /// Displays the message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="detail">The detail.</param>
        /// <param name="includeErrors">if set to <c>true</c> [include errors].</param>
        /// <param name="flagErrors">if set to <c>true</c> [flag errors].</param>
        public static void DisplayMessage(string title, string detail = null, bool includeErrors = true, bool flagErrors = true)
        {
            if (_errorLoggerDisplay != null)
                _errorLoggerDisplay.DisplayMessage(title, detail, includeErrors, flagErrors);
        }
        
        /// <summary>
        /// Displays the error.
        /// </summary>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="ex">The ex.</param>
        /// <param name="pars">The pars.</param>
        /// <param name="details">The details.</param>
        public static void DisplayError(string functionName, Exception ex, Dictionary<string, object> pars = null, string details = null)
        {
            // Calls from any thread other than the one that initialised the logger are only
            // recorded as errors and are never shown. This keeps the display off other threads.
            if (_mainThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                ErrorLogger.RecordError(Logging.Logging.EventGroupId(10), functionName, ex, pars, details);
                return;
            }
            if (_errorLoggerDisplay != null)
                _errorLoggerDisplay.DisplayError(functionName, ex, pars, details);
        }

        /// <summary>
        /// Displays the error.
        /// </summary>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="error">The ex.</param>
        /// <param name="pars">The pars.</param>
        /// <param name="details">The details.</param>
        public static void DisplayError(string functionName, string error = null, Dictionary<string, object> pars = null, string details = null)
        {
            // The same thread rule applies as in the exception overload, under a different event
            // group.
            if (_mainThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                ErrorLogger.RecordError(Logging.Logging.EventGroupId(11), functionName, error, pars, details);
                return;
            }
            if (_errorLoggerDisplay != null)
                _errorLoggerDisplay.DisplayError(functionName, error, pars, details);
        }

        #endregion

        #region ErrorLoggerEvent class

        /// <summary>
        /// The event recorded in the ErrorLogger class.
        /// </summary>
        public class ErrorLoggerEvent
        {
            private string _eventIdStr;

            /// <summary>
            /// Initializes a new instance of the <see cref="ErrorLoggerEvent"/> class.
            /// </summary>
            /// <param name="eventId">The event id.</param>
            /// <param name="description">The description.</param>
            /// <param name="type">The type.</param>
            /// <param name="ex">The ex.</param>
            /// <param name="details">The details.</param>
            /// <param name="recorded">The recorded.</param>
            public ErrorLoggerEvent(int eventId, string description, LoggingCatagory type = LoggingCatagory.Error, Exception ex = null, Dictionary<string, object> details = null, DateTime? recorded = null)
            {
                Recorded = recorded ?? DateTime.Now;
                Description = description;
                Type = type;
                // The lookup throws KeyNotFoundException for any category that is missing from
                // _traceEventTypes.
                LogEventType = _traceEventTypes[type];
                EventID = eventId;
                ExceptionDetails = ex;
                ExtendedDetails = details;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ErrorLoggerEvent"/> class.
            /// </summary>
            /// <param name="eventId">The event id.</param>
            /// <param name="eventIdStr">The event id string.</param>
            /// <param name="description">The description.</param>
            /// <param name="type">The type.</param>
            /// <param name="ex">The ex.</param>
            /// <param name="details">The details.</param>
            /// <param name="recorded">The recorded.</param>
            public ErrorLoggerEvent(int eventId, string eventIdStr, string description, LoggingCatagory type = LoggingCatagory.Error, Exception ex = null, Dictionary<string, object> details = null, DateTime? recorded = null)
            {
                Recorded = recorded ?? DateTime.Now;
                Description = description;
                Type = type;
                LogEventType = _traceEventTypes[type];
                EventID = eventId;
                EventIDStr = eventIdStr;
                ExceptionDetails = ex;
                ExtendedDetails = details;
            }

            /// <summary>
            /// Gets the recorded.
            /// </summary>
            /// <value>The recorded.</value>
            public DateTime Recorded { get; private set; }

            /// <summary>
            /// Gets the description.
            /// </summary>
            /// <value>The description.</value>
            public string Description { get; private set; }
            
            static readonly Dictionary<LoggingCatagory, TraceEventType> _traceEventTypes = new Dictionary<LoggingCatagory, TraceEventType>
            {
                { LoggingCatagory.Error, TraceEventType.Error },
                { LoggingCatagory.Warning, TraceEventType.Warning },
                { LoggingCatagory.Info, TraceEventType.Information },
                { LoggingCatagory.Diagnostic, TraceEventType.Verbose },
                { LoggingCatagory.DiagnosticExt, TraceEventType.Verbose },
                { LoggingCatagory.Timing, TraceEventType.Verbose },
                { LoggingCatagory.Header, TraceEventType.Information },
            };

            /// <summary>
            /// Gets the type.
            /// </summary>
            /// <value>The type.</value>
            public LoggingCatagory Type { get; private set; }

            /// <summary>
            /// Gets the event id.
            /// </summary>
            /// <value>The event id.</value>
            public int EventID { get; private set; }

            /// <summary>
            /// Gets the event id string.
            /// </summary>
            /// <value>The event id string.</value>
            public string EventIDStr
            {
                // When no string id is given, the numeric id is used, formatted in the invariant
                // culture.
                get { return string.IsNullOrEmpty(_eventIdStr) ? EventID.ToString(CultureInfo.InvariantCulture) : _eventIdStr; }
                private set { _eventIdStr = value; }
            }

            public TraceEventType LogEventType { get; private set; }

            /// <summary>
            /// Gets the ex.
            /// </summary>
            /// <value>The ex.</value>
            public Exception ExceptionDetails { get; private set; }

            /// <summary>
            /// Gets the extended details.
            /// </summary>
            /// <value>The details.</value>
            public Dictionary<string, object> ExtendedDetails { get; private set; }

            public void SendToLog()
            {
                // The -1 is passed unchanged to Logger.Write alongside the event's own values.
                Logger.Write(EventID, LogEventType, Recorded, -1, Description, ExceptionDetails, ExtendedDetails);
            }

            /// <summary>
            /// Writes the output string to the <param name="stringBuilder"></param>.
            /// </summary>
            /// <param name="stringBuilder">The string builder.</param>
            /// <param name="loggingCatagory">The logging catagory.</param>
            public void BuildOutputString(StringBuilder stringBuilder, LoggingCatagory loggingCatagory)
            {
                // Filtering relies on the enum's numeric order. Only categories at or above the
                // given value are written, for example Warning (4) lets through Warning, Info,
                // Diagnostic, DiagnosticExt and Timing, but not Error (2).
                if (Type >= loggingCatagory)
                {
                    stringBuilder.Append(Recorded.ToString("HH:mm:ss.fff"));
                    stringBuilder.Append(" \t");
                    stringBuilder.Append(Type);
                    stringBuilder.Append(" \t");
                    stringBuilder.Append(EventIDStr);
                    stringBuilder.Append(" \t");
                    stringBuilder.Append(Description);
                    if (ExtendedDetails != null && ExtendedDetails.Any())
                    {
                        // A single detail stays on the description line, while several details
                        // start on a new line, one tab-indented line each.
                        if (ExtendedDetails.Count > 1)
                            stringBuilder.AppendLine();
                        foreach (var item in ExtendedDetails)
                            stringBuilder.AppendLine(" \t" + item.Key + " = " + item.Value);
                    }
                    else if (ExceptionDetails != null)
                    {
                        stringBuilder.AppendLine();
                        // Each non-empty line of the exception text is tab-indented under the
                        // event.
                        string[] details = ExceptionDetails.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var item in details)
                            stringBuilder.AppendLine("\t" + item);
                    }
                    else
                        stringBuilder.AppendLine();
                }
            }

            /// <summary>
            /// Returns a <see cref="System.String" /> that represents this instance.
            /// </summary>
            /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
            public override string ToString()
            {
                return Description;
            }
            
        }

        /// <summary>
        /// Extended error log event for supporting diagnostic logging for debugging classes.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class ExtendedErrorLoggerEvent<T> : ErrorLoggerEvent
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ExtendedErrorLoggerEvent{T}"/> class.
            /// </summary>
            /// <param name="eventId">The event id.</param>
            /// <param name="extendedType">Type of the extended.</param>
            /// <param name="description">The description.</param>
            /// <param name="details">The details.</param>
            /// <param name="recorded">The recorded.</param>
            public ExtendedErrorLoggerEvent(int eventId, T extendedType, string description, Dictionary<string, object> details = null,
                DateTime? recorded = null) :
                base(eventId, description, LoggingCatagory.DiagnosticExt, null, details, recorded)
            {
                ExtendedType = extendedType;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ExtendedErrorLoggerEvent{T}"/> class.
            /// </summary>
            /// <param name="eventId">The event id.</param>
            /// <param name="eventIdStr">The event id string.</param>
            /// <param name="extendedType">Type of the extended.</param>
            /// <param name="description">The description.</param>
            /// <param name="details">The details.</param>
            /// <param name="recorded">The recorded.</param>
            public ExtendedErrorLoggerEvent(int eventId, string eventIdStr, T extendedType, string description, Dictionary<string, object> details = null,
                DateTime? recorded = null) :
                base(eventId, eventIdStr, description, LoggingCatagory.DiagnosticExt, null, details, recorded)
            {
                ExtendedType = extendedType;
            }

            /// <summary>
            /// Gets the type of the extended.
            /// </summary>
            /// <value>The type of the extended.</value>
            public T ExtendedType { get; private set; }
        }

        #endregion

        #region event args

        /// <summary>
        /// This carries either one event, flagged as an insert at the head of the list, or a batch
        /// of queued events to append.
        /// </summary>
        public class ErrorListChangeEventArgs : EventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ErrorListChangeEventArgs"/> class.
            /// </summary>
            /// <param name="eventItem">The event item.</param>
            /// <param name="insert">if set to <c>true</c> [insert].</param>
            public ErrorListChangeEventArgs(ErrorLoggerEvent eventItem, bool insert = false)
            {
                ErrorEventList = new List<ErrorLoggerEvent> {eventItem};
                Insert = insert;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ErrorListChangeEventArgs"/> class.
            /// </summary>
            /// <param name="eventList">The event list to add / display.</param>
            public ErrorListChangeEventArgs(IList<ErrorLoggerEvent> eventList)
            {
                ErrorEventList = eventList;
                Insert = false;
            }

            public IList<ErrorLoggerEvent> ErrorEventList { get; private set; }

            public bool Insert { get; private set; }
        }
        #endregion

        #region settings

        /// <summary>
        /// Error Log Settings
        /// </summary>
        public class ErrorLogSettings
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ErrorLogSettings"/> class.
            /// </summary>
            public ErrorLogSettings()
            {
                LogErrors = true;
                LogWarnings = true;
                LogInfo = ConfigDocumentSettings.ReadSetting("LogInfo", false);
                LogDiagnostics = ConfigDocumentSettings.ReadSetting("LogDiagnostics", false);
                LogTiming = ConfigDocumentSettings.ReadSetting("LogTiming", false);
                // A value of 0, the default, leaves the buffer unbounded.
                LogBufferLimit = ConfigDocumentSettings.ReadSetting("LogBufferLimit", 0);
                LogDiagnosticsExt = false;
                UpdateChoke = true;
                ClearOnDisplay = true;
                ClearOnStart = true;
            }

            public bool ClearOnStart { get; set; }

            public bool ClearOnDisplay { get; set; }

            /// <summary>
            /// When this is true, high-volume diagnostic and timing updates to the display are
            /// batched to about once per second.
            /// </summary>
            public bool UpdateChoke { get; set; }

            public int LogBufferLimit { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [log info].
            /// </summary>
            /// <value><c>true</c> if [log info]; otherwise, <c>false</c>.</value>
            public bool LogInfo { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [log diagnostics].
            /// </summary>
            /// <value><c>true</c> if [log diagnostics]; otherwise, <c>false</c>.</value>
            public bool LogDiagnostics { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [log diagnostics ext].
            /// </summary>
            /// <value><c>true</c> if [log diagnostics ext]; otherwise, <c>false</c>.</value>
            public bool LogDiagnosticsExt { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [log warnings].
            /// </summary>
            /// <value><c>true</c> if [log warnings]; otherwise, <c>false</c>.</value>
            public bool LogWarnings { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [log errors].
            /// </summary>
            /// <value><c>true</c> if [log errors]; otherwise, <c>false</c>.</value>
            public bool LogErrors { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [log timing].
            /// </summary>
            /// <value><c>true</c> if [log timing]; otherwise, <c>false</c>.</value>
            public bool LogTiming { get; set; }
        }
        #endregion
    }
}
