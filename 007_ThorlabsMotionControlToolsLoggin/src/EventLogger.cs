/*
 * Keeps an in-memory list of log entries, counts them by kind, trims each kind to a buffer limit,
 * and passes every accepted entry on to an optional file logger and the console. Each Record
 * method builds an EventLoggerEntry and hands it to EventBuilderAppend, which does nothing unless
 * a file logger is set and running. Entries for change subscribers are batched in a queue that
 * ProcessEventQueue hands out, either right away on append or from a one-second timer. One static
 * lock, shared by every instance, guards the list, the counters and the queue; subscribers and the
 * file logger are called outside it. Display calls go to an optional IEventLoggerDisplay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Thorlabs.MotionControl.Tools.Logging
{
    public class EventLogger
    {
        /// <summary>
        /// Static, so every EventLogger instance serializes on this single lock rather than on one
        /// of its own.
        /// </summary>
        private static readonly object _lockObject = new object();
        private readonly List<EventLoggerEntry> _eventList = new List<EventLoggerEntry>();
        /// <summary>
        /// Holds entries appended since the last flush and is null when nothing is pending. It is
        /// filled only while EventListChanged has subscribers, and ProcessEventQueue swaps it out
        /// whole.
        /// </summary>
        private List<EventLoggerEntry> _eventUpdateQueue;
        /// <summary>
        /// Whole seconds (ticks divided by TicksPerSecond) of the last flush, compared by the
        /// update choke in EventBuilderAppend.
        /// </summary>
        private long _lastUpdate;
        /// <summary>
        /// Keeps the flush timer referenced; its callback runs on a thread-pool thread, not the
        /// creating thread.
        /// </summary>
        private Timer _watchDog;

        private IEventLoggerDisplay _eventLoggerDisplay;
        readonly int _mainThreadId;
        private FileLogger _fileLogger;
        /// <summary>
        /// Incremented together with _currentErrorCount on each error; neither is lowered when
        /// trimming removes entries, and only ClearList or ClearEventLog resets them.
        /// </summary>
        private int _totalErrorCount;
        private int _currentErrorCount;
        private int _currentWarningCount;
        private int _currentDiagnosticCount;
        private int _currentDiagnosticExtCount;
        /// <summary>
        /// The comms counters track DiagnosticExt entries whose Description starts with "Tx:" or
        /// "Rx:"; those entries are not added to _currentDiagnosticExtCount.
        /// </summary>
        private int _currentCommsRxCount;
        private int _currentCommsTxCount;
        private int _currentInformationCount;
        /// <summary>
        /// Counts Header and Timing entries together.
        /// </summary>
        private int _currentNonErrorCount;

        public event EventHandler<EventListChangeEventArgs> EventListChanged;

        /// <summary>
        /// Starts with no file logger, so IsEnabled is false and every Record call is ignored until
        /// SetFileLogger supplies a running one.
        /// </summary>
        internal EventLogger()
        {
            EnableConsole = false;
            Settings = new EventLogSettings();
            // Compared by id in DisplayError, so no other thread counts as the creating thread.
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            // Flushes pending change notifications once a second, starting one second after
            // construction, stamped with DateTime.Now.
            _watchDog = new Timer((o) => ProcessEventQueue(DateTime.Now), null, 1000, 1000);
            _fileLogger = null;
            _totalErrorCount = 0;
            _currentErrorCount = 0;
            _currentWarningCount = 0;
            _currentDiagnosticCount = 0;
            _currentDiagnosticExtCount = 0;
            _currentCommsRxCount = 0;
            _currentCommsTxCount = 0;
            _currentInformationCount = 0;
            _currentNonErrorCount = 0;
        }

        /// <summary>
        /// Builds its own FileLogger from the given name, file name, start flag and file count
        /// limit; whether recording starts at once depends on that logger's IsRunning.
        /// </summary>
        internal EventLogger(string loggerName, string fileName, bool autoStart = true, int? maxFileCount = null)
        {
            EnableConsole = false;
            Settings = new EventLogSettings();
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            _watchDog = new Timer((o) => ProcessEventQueue(DateTime.Now), null, 1000, 1000);
            _fileLogger = new FileLogger(loggerName, fileName, autoStart, maxFileCount);
            _totalErrorCount = 0;
            _currentErrorCount = 0;
            _currentWarningCount = 0;
            _currentDiagnosticCount = 0;
            _currentDiagnosticExtCount = 0;
            _currentCommsRxCount = 0;
            _currentCommsTxCount = 0;
            _currentInformationCount = 0;
            _currentNonErrorCount = 0;
        }

        /// <summary>
        /// Uses a FileLogger supplied by the caller, which may be null.
        /// </summary>
        internal EventLogger(FileLogger fileLogger)
        {
            EnableConsole = false;
            Settings = new EventLogSettings();
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            _watchDog = new Timer((o) => ProcessEventQueue(DateTime.Now), null, 1000, 1000);
            _fileLogger = fileLogger;
            _totalErrorCount = 0;
            _currentErrorCount = 0;
            _currentWarningCount = 0;
            _currentDiagnosticCount = 0;
            _currentDiagnosticExtCount = 0;
            _currentCommsRxCount = 0;
            _currentCommsTxCount = 0;
            _currentInformationCount = 0;
            _currentNonErrorCount = 0;
        }

        /// <summary>
        /// Replaces the file logger; a running one enables recording and null disables it.
        /// </summary>
        internal void SetFileLogger(FileLogger fileLogger)
        {
            _fileLogger = fileLogger;
        }

        public int TotalErrorCount
        {
            get { return _totalErrorCount; }
        }

        public int CurrentErrorCount
        {
            get { return _currentErrorCount; }
        }

        public int CurrentNonErrorCount
        {
            get { return _currentNonErrorCount; }
        }

        public int CurrentWarningCount
        {
            get { return _currentWarningCount; }
        }

        public int CurrentDiagnosticCount
        {
            get { return _currentDiagnosticCount; }
        }

        public int CurrentDiagnosticExtCount
        {
            get { return _currentDiagnosticExtCount; }
        }

        public int CurrentCommsTxCount
        {
            get { return _currentCommsTxCount; }
        }

        public int CurrentCommsRxCount
        {
            get { return _currentCommsRxCount; }
        }

        public int CurrentInformationCount
        {
            get { return _currentInformationCount; }
        }

        /// <summary>
        /// Null when no file logger is set.
        /// </summary>
        public string LoggerName
        {
            get { return _fileLogger?.LoggerName;  }
        }

        /// <summary>
        /// With kill true the file logger is dropped, so StartFileLogging has no effect until
        /// SetFileLogger supplies another.
        /// </summary>
        public void StopFileLogging(bool kill)
        {
            _fileLogger?.StopLogging();

            if (kill)
            {
                _fileLogger = null;
            }
        }

        /// <summary>
        /// Does nothing when no file logger is set.
        /// </summary>
        public void StartFileLogging(bool append)
        {
            _fileLogger?.StartLogging(append);
        }

        public IEventLoggerDisplay EventLoggerDisplay
        {
            get
            {
                return _eventLoggerDisplay;
            }
            set
            {
                _eventLoggerDisplay = value;
            }
        }
        
        
        public bool EnableConsole { get; set; }

        /// <summary>
        /// Gates all recording: when there is no file logger or it is not running, the in-memory
        /// list stops growing too, not just the file output.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _fileLogger != null && _fileLogger.IsRunning;
            }
        }

        public EventLogSettings Settings { get; set; }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while other threads
        /// keep appending.
        /// </summary>
        public IEnumerable<EventLoggerEntry> EventList
        {
            get
            {
                List<EventLoggerEntry> retList;
                lock (_lockObject)
                {
                    retList = _eventList.Select(x => x).ToList();
                }
                return retList;
            }
        }

        /// <summary>
        /// Snapshot of only the Error entries still in the list, after any trimming.
        /// </summary>
        public IEnumerable<EventLoggerEntry> ErrorList
        {
            get
            {
                List<EventLoggerEntry> retList;
                lock(_lockObject)
                {                
                    retList = _eventList.Where(i => i.Type == EventCatagory.Error).ToList();
                }
                return retList;
            }
        }

        /// <summary>
        /// Reflects the errors still held rather than TotalErrorCount, so it turns false after a
        /// clear.
        /// </summary>
        public bool ErrorsRecorded
        {
            get
            {
                return ErrorList.Any();
            }
        }

        /// <summary>
        /// For each kind whose counter is above Settings.LogBufferLimit, removes that kind's oldest
        /// entries and keeps its newest LogBufferLimit; a limit of zero or less turns trimming off.
        /// Example: with a limit of 100 and 103 Error entries listed, Take(3) picks the three
        /// oldest. Counters are not lowered, so once a kind has passed the limit, each later call
        /// checks and trims that kind again.
        /// </summary>
        private void StripExcessEntries()
        {   //This needs to be retrived in a lock since it is called from a lock.   
            List<EventLoggerEntry> toBeRemoved = new List<EventLoggerEntry>();

            if (Settings.LogBufferLimit > 0 && _currentErrorCount > Settings.LogBufferLimit)
            {
                var matching = _eventList.Where(item => item.Type == EventCatagory.Error).ToList();
                toBeRemoved.AddRange(
                    matching.Take(matching.Count - Settings.LogBufferLimit));
            }

            if (Settings.LogBufferLimit > 0 && _currentWarningCount > Settings.LogBufferLimit)
            {
                var matching = _eventList.Where(item => item.Type == EventCatagory.Warning).ToList();
                toBeRemoved.AddRange(
                    matching.Take(matching.Count - Settings.LogBufferLimit));
            }

            if (Settings.LogBufferLimit > 0 && _currentDiagnosticCount > Settings.LogBufferLimit)
            {
                var matching = _eventList.Where(item => item.Type == EventCatagory.Diagnostic).ToList();
                toBeRemoved.AddRange(
                    matching.Take(matching.Count - Settings.LogBufferLimit));
            }

            if (Settings.LogBufferLimit > 0 && _currentDiagnosticExtCount > Settings.LogBufferLimit)
            {
                var matching = _eventList.Where(item => item.Type == EventCatagory.DiagnosticExt).ToList();
                toBeRemoved.AddRange(
                    matching.Take(matching.Count - Settings.LogBufferLimit));
            }

            // The comms kinds are matched by Description prefix alone, whatever the entry's Type.
            if (Settings.LogBufferLimit > 0 && _currentCommsTxCount > Settings.LogBufferLimit)
            {
                var matching = _eventList.Where(item => item.Description.StartsWith("Tx:")).ToList();
                toBeRemoved.AddRange(
                    matching.Take(matching.Count - Settings.LogBufferLimit));
            }

            if (Settings.LogBufferLimit > 0 && _currentCommsRxCount > Settings.LogBufferLimit)
            {
                var matching = _eventList.Where(item => item.Description.StartsWith("Rx:")).ToList();
                toBeRemoved.AddRange(
                    matching.Take(matching.Count - Settings.LogBufferLimit));
            }

            if (Settings.LogBufferLimit > 0 && _currentInformationCount > Settings.LogBufferLimit)
            {
                var matching = _eventList.Where(item => item.Type == EventCatagory.Info).ToList();
                toBeRemoved.AddRange(
                    matching.Take(matching.Count - Settings.LogBufferLimit));
            }

            // Header and Timing share one counter and are trimmed as one group.
            if (Settings.LogBufferLimit > 0 && _currentNonErrorCount > Settings.LogBufferLimit)
            {
                var matching = _eventList.Where(item => item.Type == EventCatagory.Header || item.Type == EventCatagory.Timing).ToList();
                toBeRemoved.AddRange(
                    matching.Take(matching.Count - Settings.LogBufferLimit));
            }

            // Gathering all kinds first and removing them in one pass keeps the Where queries
            // above from running over a list that is being changed.
            _eventList.RemoveAll(item => toBeRemoved.Contains(item));
        }

        /// <summary>
        /// This is the append path shared by every Record method. Under the lock it adds the entry,
        /// bumps the counter for its kind, trims, and queues the entry for subscribers. Outside the
        /// lock it may then flush the queue, echo the entry to the console, and pass it to the file
        /// logger.
        /// </summary>
        public void EventBuilderAppend(EventLoggerEntry eventEntry)
        {
            if (!IsEnabled)
                return;

            lock (_lockObject)
            {
                _eventList.Add(eventEntry);

                if (eventEntry.Type == EventCatagory.Error)
                {
                    _currentErrorCount++;
                    _totalErrorCount++;
                    StripExcessEntries();
                }

                if (eventEntry.Type == EventCatagory.Warning)
                {
                    _currentWarningCount++;
                    StripExcessEntries();
                }

                if (eventEntry.Type == EventCatagory.Diagnostic)
                {
                    _currentDiagnosticCount++;
                    StripExcessEntries();
                }

                if (eventEntry.Type == EventCatagory.DiagnosticExt)
                {
                    // A DiagnosticExt entry counts as comms when its Description starts with "Tx:"
                    // or "Rx:", and as a plain extended diagnostic otherwise.
                    bool isStandardDiagnostic = true;

                    if (eventEntry.Description.StartsWith("Tx:"))
                    {
                        _currentCommsTxCount++;
                        StripExcessEntries();
                        isStandardDiagnostic = false;
                    }

                    if (eventEntry.Description.StartsWith("Rx:"))
                    {
                        _currentCommsRxCount++;
                        StripExcessEntries();
                        isStandardDiagnostic = false;
                    }

                    if (isStandardDiagnostic)
                    {
                        _currentDiagnosticExtCount++;
                        StripExcessEntries();
                    }
                }

                if (eventEntry.Type == EventCatagory.Info)
                {
                    _currentInformationCount++;
                    StripExcessEntries();
                }

                if (eventEntry.Type == EventCatagory.Header || eventEntry.Type == EventCatagory.Timing)
                {
                    _currentNonErrorCount++;
                    StripExcessEntries();
                }

                // Entries are queued only while someone subscribes, so entries appended with no
                // subscribers are never delivered later.
                if (EventListChanged != null)
                {
                    if (_eventUpdateQueue == null)
                    {
                        _eventUpdateQueue = new List<EventLoggerEntry>();
                    }
                    _eventUpdateQueue.Add(eventEntry);
                }
            }

            //Manage UI Updates
            if (eventEntry.Type == EventCatagory.Error ||
                eventEntry.Type == EventCatagory.Warning ||
                eventEntry.Type == EventCatagory.Info ||
                eventEntry.Type == EventCatagory.Header ||
                eventEntry.Type == EventCatagory.Diagnostic ||
                eventEntry.Type == EventCatagory.DiagnosticExt ||
                !Settings.UpdateChoke ||
                _lastUpdate != eventEntry.Recorded.Ticks/TimeSpan.TicksPerSecond)
            {
                // Every kind listed in the condition flushes at once, so only the remaining kinds,
                // such as Timing, are choked. With Settings.UpdateChoke on, they flush here only
                // when their recorded second differs from _lastUpdate; otherwise the timer flushes
                // them. Example: with _lastUpdate at 500, a Timing entry at second 500 waits,
                // while one at 501 flushes.
                ProcessEventQueue(eventEntry.Recorded);
            }
            
            //Manage console echo of output
            if (EnableConsole)
            {
                // Echoes only the Description, without time or kind.
                Console.WriteLine(eventEntry.Description);
            }

            //Manage saving to file
            _fileLogger?.AddLogEntry(eventEntry);
        }

        /// <summary>
        /// Hands the pending queue to subscribers in one batch, with a null sender. The swap and
        /// the _lastUpdate stamp happen under the lock, so each queued entry goes out at most once
        /// even when the timer and an append flush at the same time. t is the entry's time on
        /// append and DateTime.Now from the timer.
        /// </summary>
        private void ProcessEventQueue(DateTime t)
        {
            List<EventLoggerEntry> updateList = null;

            lock (_lockObject)
            {
                // With no subscribers, a pending queue is left in place for a later flush.
                if (EventListChanged != null && _eventUpdateQueue != null)
                {
                    updateList = _eventUpdateQueue;
                    _eventUpdateQueue = null;
                    _lastUpdate = t.Ticks/TimeSpan.TicksPerSecond;
                }
            }

            // Call outside of lock to avoid race condition
            if (updateList != null)
            {
                // The handler is read a second time here. If the last subscriber is removed after
                // the check above, the batch is dropped.
                EventListChanged?.Invoke(null, new EventListChangeEventArgs(updateList));
            }
        }

        /// <summary>
        /// Formats the numeric id with a leading dollar sign, so 42 becomes "$42", then calls the
        /// string overload.
        /// </summary>
        public void RecordError(int eventID, string title, string error, Dictionary<string, object> pars = null, string detail = null)
        {
            if (!IsEnabled)
                return;

            RecordError(string.Format("${0}", eventID), title, error, pars, detail);
        }

        /// <summary>
        /// The message is the title, an optional " - " detail, then ": " and the error; for
        /// example, title "Move", detail "X" and error "timeout" give "Move - X: timeout". Any
        /// exception thrown while building or appending the entry is discarded here.
        /// </summary>
        public void RecordError(string eventID, string title, string error, Dictionary<string, object> pars = null, string detail = null)
        {
            if (!IsEnabled)
                return;

            try
            {
                if (!String.IsNullOrEmpty(detail))
                {
                    title = title + " - " + detail;
                }

                EventLoggerEntry entry = new EventLoggerEntry(eventID, title + ": " + error, EventCatagory.Error, null, pars);
                EventBuilderAppend(entry);
            }
            catch (Exception)
            {
            }
        }

        public void RecordError(int eventID, string title, Exception ex, Dictionary<string, object> pars = null, string detail = null)
        {
            if (!IsEnabled)
                return;

            RecordError(string.Format("${0}", eventID), title, ex, pars, detail);
        }

        /// <summary>
        /// Uses the same message layout as the string-error overload but takes ex.Message and keeps
        /// the exception on the entry. Failures are discarded the same way, including the one
        /// raised by a null ex.
        /// </summary>
        public void RecordError(string eventID, string title, Exception ex, Dictionary<string, object> pars = null, string detail = null)
        {
            if (!IsEnabled)
                return;

            try
            {
                if (!String.IsNullOrEmpty(detail))
                {
                    title = title + " - " + detail;
                }

                EventLoggerEntry entry = new EventLoggerEntry(eventID, title + ": " + ex.Message, EventCatagory.Error, ex, pars);
                EventBuilderAppend(entry);
            }
            catch (Exception)
            {
            }
        }

        public void RecordWarning(int eventID, string info, string error, Dictionary<string, object> pars = null)
        {
            if (!IsEnabled)
                return;

            RecordWarning(string.Format("${0}", eventID), info, error, pars);
        }

        /// <summary>
        /// Unlike RecordError, nothing here catches exceptions, so failures from appending reach
        /// the caller.
        /// </summary>
        public void RecordWarning(string eventID, string info, string error, Dictionary<string, object> pars = null)
        {
            if (!IsEnabled)
                return;

            EventLoggerEntry entry = new EventLoggerEntry(eventID, info + ": " + error, EventCatagory.Warning, null, pars);
            EventBuilderAppend(entry);
        }

        public void RecordWarning(int eventID, string functionName, Exception ex, Dictionary<string, object> pars = null)
        {
            if (!IsEnabled)
                return;
            
            RecordWarning(string.Format("${0}", eventID), functionName, ex, pars);
        }

        /// <summary>
        /// Puts ex.Message in the text and keeps the exception so its full text appears in saved
        /// output.
        /// </summary>
        public void RecordWarning(string eventID, string functionName, Exception ex, Dictionary<string, object> pars = null)
        {
            if (!IsEnabled)
                return;
            
            EventLoggerEntry entry = new EventLoggerEntry(eventID, functionName + ": " + ex.Message, EventCatagory.Warning, ex, pars);
            EventBuilderAppend(entry);
        }

        /// <summary>
        /// Written only when Settings.LogHeader is on.
        /// </summary>
        public void RecordHeader(string eventID, string info)
        {
            if (!Settings.LogHeader || !IsEnabled)
                return;

            EventLoggerEntry entry = new EventLoggerEntry(eventID, info, EventCatagory.Header);
            EventBuilderAppend(entry);
        }

        public void RecordInfo(int eventID, string info, Dictionary<string, object> pars = null)
        {
            if (!IsEnabled)
                return;

            RecordInfo(string.Format("${0}", eventID), info, pars);
        }

        /// <summary>
        /// Info entries are also kept when only LogDiagnostics is on.
        /// </summary>
        public void RecordInfo(string eventID, string info, Dictionary<string, object> pars = null)
        {
            if (!IsEnabled)
                return;

            if (Settings.LogInfo || Settings.LogDiagnostics)
            {
                EventLoggerEntry entry = new EventLoggerEntry(eventID, info, EventCatagory.Info, null, pars);
                EventBuilderAppend(entry);
            }
        }

        /// <summary>
        /// The numeric overloads check only IsEnabled; the LogDiagnostics setting is applied by the
        /// string overload they call.
        /// </summary>
        public void RecordDiagnostic(int eventID, string error, Dictionary<string, object> pars = null)
        {
            if (!IsEnabled)
                return;

            RecordDiagnostic(string.Format("${0}", eventID), error, pars);
        }

        public void RecordDiagnostic(string eventID, string error, Dictionary<string, object> pars = null)
        {
            if (!Settings.LogDiagnostics || !IsEnabled)
                return;

            EventLoggerEntry entry = new EventLoggerEntry(eventID, error, EventCatagory.Diagnostic, null, pars);
            EventBuilderAppend(entry);
        }

        public void RecordDiagnostic(int eventID, string functionName, string error, Dictionary<string, object> pars = null)
        {
            if (!IsEnabled)
                return;

            RecordDiagnostic(string.Format("${0}", eventID), functionName, error, pars);
        }

        public void RecordDiagnostic(string eventID, string functionName, string error, Dictionary<string, object> pars = null)
        {
            if (!Settings.LogDiagnostics || !IsEnabled)
                return;

            EventLoggerEntry entry = new EventLoggerEntry(eventID, functionName + ": " + error, EventCatagory.Diagnostic, null, pars);
            EventBuilderAppend(entry);
        }

        /// <summary>
        /// Gated by Settings.LogDiagnosticsExt; appends an ExtendedEventLogEntry stamped with
        /// DateTime.Now.
        /// </summary>
        public void RecordDiagnosticExt(string eventID, ExtendedLoggingCatagory catagory, string message, Dictionary<string, object> pars = null)
        {
            if (!Settings.LogDiagnosticsExt || !IsEnabled)
                return;

            EventBuilderAppend(new ExtendedEventLogEntry(eventID, catagory, message, pars, DateTime.Now));
        }

        /// <summary>
        /// Gated by Settings.LogTiming; in EventBuilderAppend, Timing entries are the kind subject
        /// to the update choke.
        /// </summary>
        public void TimingRecord(string eventID, string error)
        {
            if (!Settings.LogTiming || !IsEnabled)
                return;

            EventLoggerEntry entry = new EventLoggerEntry(eventID, error, EventCatagory.Timing);
            EventBuilderAppend(entry);
        }

        public void TimingRecord(string eventID, string functionName, string error)
        {
            if (!Settings.LogTiming || !IsEnabled)
                return;

            EventLoggerEntry entry = new EventLoggerEntry(eventID, functionName + ": " + error, EventCatagory.Timing);
            EventBuilderAppend(entry);
        }

        /// <summary>
        /// Empties the list and resets every counter, TotalErrorCount included, then calls
        /// subscribers with a null sender and null arguments, so handlers must accept null
        /// EventListChangeEventArgs.
        /// </summary>
        public void ClearList()
        {
            lock (_lockObject)
            {
                _eventList.Clear();
                _totalErrorCount = 0;
                _currentErrorCount = 0;
                _currentWarningCount = 0;
                _currentDiagnosticCount = 0;
                _currentDiagnosticExtCount = 0;
                _currentCommsRxCount = 0;
                _currentCommsTxCount = 0;
                _currentInformationCount = 0;
                _currentNonErrorCount = 0;
            }
            EventListChanged?.Invoke(null, null);
        }

        /// <summary>
        /// Does the same as ClearList.
        /// </summary>
        public void ClearEventLog()
        {
            lock (_lockObject)
            {
                _eventList.Clear();
                _totalErrorCount = 0;
                _currentErrorCount = 0;
                _currentWarningCount = 0;
                _currentDiagnosticCount = 0;
                _currentDiagnosticExtCount = 0;
                _currentCommsRxCount = 0;
                _currentCommsTxCount = 0;
                _currentInformationCount = 0;
                _currentNonErrorCount = 0;
            }
            EventListChanged?.Invoke(null, null);
        }

        /// <summary>
        /// Writes each entry through BuildOutputString with Header as the threshold, so only
        /// entries whose Type compares at or above Header in the enum order are included.
        /// </summary>
        public StringBuilder BuildOutput(IEnumerable<EventLoggerEntry> eventList)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (EventLoggerEntry eventLoggerEntry in eventList)
            {
                eventLoggerEntry.BuildOutputString(stringBuilder, EventCatagory.Header);
            }
            return stringBuilder;
        }

        /// <summary>
        /// Overwrites any existing file at path. A write failure is recorded as an error with the
        /// path as detail rather than thrown.
        /// </summary>
        public void SaveLog(string path, IEnumerable<EventLoggerEntry> eventList)
        {
            StringBuilder output = BuildOutput(eventList);
            
            //Save Log To file
            try
            {
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(path))
                {
                    file.WriteLine(output.ToString());
                }
            }
            catch (Exception ex)
            {
                RecordError(Logging.EventGroupId(9), "Error Saving Log", ex, detail: path);
            }
        }

        public StringBuilder BuildOutput()
        {
            return BuildOutput(EventList);
        }

        public void SaveLog(string path)
        {
            SaveLog(path, EventList);
        }

        public void DisplayEventLog(string title)
        {
            _eventLoggerDisplay?.DisplayEventLog(title);
        }

        public void DisplayEventLog()
        {
            _eventLoggerDisplay?.DisplayEventLog();
        }

        /// <summary>
        /// Produces one line per Error entry still held, each line being the entry's Description.
        /// </summary>
        public string GetErrors()
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (EventLoggerEntry item in ErrorList)
            {
                stringBuilder.Append((item?.ToString() + Environment.NewLine));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Does nothing when no display is set.
        /// </summary>
        public void DisplayMessage(string title, string detail = null, bool includeErrors = true, bool flagErrors = true)
        {
            _eventLoggerDisplay?.DisplayMessage(title, detail, includeErrors, flagErrors);
        }

        /// <summary>
        /// Off the creating thread the failure is only recorded, not shown; on that thread it goes
        /// to the display, or nowhere if none is set.
        /// </summary>
        public void DisplayError(string functionName, Exception ex, Dictionary<string, object> pars = null, string details = null)
        {
            if (_mainThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                RecordError(Logging.EventGroupId(10), functionName, ex, pars, details);
            }
            else
            {
                _eventLoggerDisplay?.DisplayError(functionName, ex, pars, details);
            }
        }

        /// <summary>
        /// Same thread routing as the exception overload, with error text in place of an exception
        /// and its own group id.
        /// </summary>
        public void DisplayError(string functionName, string error = null, Dictionary<string, object> pars = null, string details = null)
        {
            if (_mainThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                RecordError(Logging.EventGroupId(11), functionName, error, pars, details);
            }
            else
            {
                _eventLoggerDisplay?.DisplayError(functionName, error, pars, details);
            }
        }
    }
}
