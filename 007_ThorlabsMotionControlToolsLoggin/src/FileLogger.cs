namespace Thorlabs.MotionControl.Tools.Logging
{
    #region

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;

    #endregion

    // ReSharper disable LoopVariableIsNeverChangedInsideLoop

    /// <summary>
    /// A simple thread based text logger for appending the log text to a named file
    /// </summary>
    public class FileLogger
    {
        #region ConstDefinitions

        /// <summary>
        /// Archive threshold: 10*1024*1024 = 10,485,760 bytes.
        /// </summary>
        private readonly int _maxFileSize = 10*1024*1024;

        #endregion

        #region fields

        private readonly string _filePath;
        private readonly string _fileName;
        private readonly int? _maxFileCount;

        /// <summary>
        /// Starts signaled, so the writer thread's first wait returns at once. AutoReset clears it
        /// after each wake.
        /// </summary>
        private readonly EventWaitHandle _waitHandle = new EventWaitHandle(true, EventResetMode.AutoReset);
        private readonly Queue<EventLoggerEntry> _queue = new Queue<EventLoggerEntry>();
        private readonly object _lockObject = new object();

        private Thread _thread;
        private bool _running;

        private BuildOutputStringDelegate _buildOutputStringFunction;

        #endregion

        #region constructors and destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLogger" /> struct.
        /// </summary>
        /// <param name="loggerName">Name of the logger.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="autoStart">if set to <c>true</c> [automatic start].</param>
        /// <param name="maxFileCount">maximum number of log files to keep</param>
        public FileLogger(string loggerName, string filePath, bool autoStart = true, int? maxFileCount = null)
        {
            if (maxFileCount.HasValue)
            {
                _maxFileCount = maxFileCount.Value;
            }
            _filePath = filePath;
            // Only the file name, not the directory, goes into the cross-process mutex name.
            _fileName = Path.GetFileName(_filePath);
            LoggerName = loggerName;
            if (autoStart)
            {
                // Auto-start always appends, so an existing file is kept.
                StartLogging(true);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the name of the logger.
        /// </summary>
        /// <value>The name of the logger.</value>
        public string LoggerName { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
        public bool IsRunning => _running;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Allows setting an alternative log line formatter, that can then use the associated EventLoggerEntry details
        /// to carry out custom processing.
        /// </summary>
        /// <param name="buildOutputString">The build output string.</param>
        public void SetAlternateFormatter(BuildOutputStringDelegate buildOutputString)
        {
            lock (_lockObject)
            {
                _buildOutputStringFunction = buildOutputString;
            }
        }

        /// <summary>
        /// Starts logging to the file
        /// </summary>
        /// <param name="append">if set to <c>true</c> [append].</param>
        /// <returns>True is started.</returns>
        public bool StartLogging(bool append)
        {
            // Calling this while already running does nothing and still returns true.
            if (!_running)
            {
                try
                {
                    string dir = Path.GetDirectoryName(_filePath);
                    // GetDirectoryName returns null for a root path; that case is turned into a
                    // failure return. A bare file name (empty folder) is written in the current folder.
                    if (dir == null)
                    {
                        throw new DirectoryNotFoundException(_filePath);
                    }
                    if (dir.Length > 0 && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    // Truncation happens by deletion; the next write recreates the file.
                    if (File.Exists(_filePath) && !append)
                    {
                        File.Delete(_filePath);
                    }
                }
                catch (Exception)
                {
                    // Any setup failure leaves the logger stopped, with no thread started.
                    return false;
                }
                _running = true;

                _thread = new Thread(Execute);
                _thread.Name = LoggerName;
                _thread.Start();
            }
            return true;
        }

        /// <summary>
        /// Stops logging to the file and closes the file if any is open
        /// </summary>
        public void StopLogging()
        {
            if (_running)
            {
                // The flag is cleared before signalling, so the woken thread writes what is queued
                // in one last pass and then leaves its loop. Join waits for that pass to finish.
                _running = false;
                _waitHandle.Set();
                _thread.Join();
                _thread = null;
            }
        }

        /// <summary>
        /// Adds the log entry.
        /// </summary>
        /// <param name="logEntry">The log entry.</param>
        public void AddLogEntry(EventLoggerEntry logEntry)
        {
            // Entries added while the logger is stopped are dropped, not queued.
            if (!_running)
            {
                return;
            }

            lock (_lockObject)
            {
                _queue.Enqueue(logEntry);
                _waitHandle.Set();
            }
        }

        #endregion

        #region Methods

        private void Execute()
        {
            while (_running)
            {
                try
                {
                    // The 5-second timeout makes the loop recheck _running even when no signal
                    // arrives.
                    _waitHandle.WaitOne(5000, false); //Arbitrary time period.
                    // Exceptions are swallowed so one failed batch does not end the writer thread.
                    ProcessItems(GetNextItems());
                }
                catch (Exception)
                {
                }
            }
            // Entries queued while the last batch was being written.
            ProcessItems(GetNextItems());
        }

        /// <summary>
        /// Drains the whole queue under the lock and returns null when it is empty. The Reset
        /// discards a signal already covered by this batch.
        /// </summary>
        private List<EventLoggerEntry> GetNextItems()
        {
            lock (_lockObject)
            {
                List<EventLoggerEntry> nextItems = null;
                int count = _queue.Count;
                if (count > 0)
                {
                    nextItems = new List<EventLoggerEntry>();
                    for (; count > 0; count--)
                    {
                        nextItems.Add(_queue.Dequeue());
                    }

                    //Clear event 
                    _waitHandle.Reset();
                }
                return nextItems;
            }
        }

        private void ProcessItems(IEnumerable<EventLoggerEntry> logEntries)
        {
            if (logEntries == null)
            {
                return;
            }

            if (!logEntries.Any())
            {
                return;
            }

            StringBuilder buf = new StringBuilder();

            //append all the entries to the output
            foreach (EventLoggerEntry logEntry in logEntries)
            {
                // The formatter is read without the lock, so a change via SetAlternateFormatter
                // may apply from the next batch.
                if (_buildOutputStringFunction != null)
                {
                    _buildOutputStringFunction(logEntry, buf);
                }
                else
                {
                    // The default formatting passes Header as its category argument.
                    logEntry.BuildOutputString(buf, EventCatagory.Header);
                }
            }

            string strOutput = buf.ToString();

            // Now append the data to the file
            using (Mutex mutex = new Mutex(false, "FileLock-" + _fileName))
            {
                mutex.WaitOne();
                try
                {
                    FileInfo fileInfo = new FileInfo(_filePath);

                    // Subtracts the pending text length (in characters) from the size in bytes.
                    // Example: file 10,485,900, batch 100 gives 10,485,800 > 10,485,760, so the
                    // file is archived first.
                    if ((fileInfo.Exists) && ((fileInfo.Length - buf.Length) > _maxFileSize) && !string.IsNullOrEmpty(fileInfo.DirectoryName))
                    {
                        // File size limit reached, move file to new archive
                        string strFileExtension = Path.GetExtension(_filePath);
                        string strFileBaseName = Path.GetFileNameWithoutExtension(_filePath);
                        // The archive name is base_yyyyMMdd-HHmmss.ext, next to the live file.
                        string strArchiveFileName = string.Format("{0}_{1:yyyyMMdd-HHmmss}{2}", strFileBaseName, DateTime.Now, strFileExtension);
                        string strArchiveFilePath = Path.Combine(fileInfo.DirectoryName, strArchiveFileName);
                        File.Move(_filePath, strArchiveFilePath);

                        // if the maximum number of files has been set, delete old ones
                        if (_maxFileCount != null)
                        {
                            DirectoryInfo info = new DirectoryInfo(fileInfo.DirectoryName);
                            // Find all old archive files, ignore the current one
                            IEnumerable<FileInfo> archiveFiles = info.GetFiles(strFileBaseName + "_*" + strFileExtension).AsEnumerable();
                            // sort in descend order
                            var files = archiveFiles.OrderByDescending(item => item.LastWriteTime).ToList();
                            // Keeps the newest _maxFileCount archives by write time. Example:
                            // limit 3 with 5 archives deletes the 2 oldest.
                            if (files.Count > _maxFileCount.Value)
                            {
                                files = files.Skip(_maxFileCount.Value).ToList();
                                foreach (var file in files)
                                {
                                    file.Delete();
                                }
                            }
                        }
                    }

                    // Creates the file if it is missing, for example right after archiving.
                    File.AppendAllText(_filePath, strOutput);
                }
                catch (Exception)
                {
                }
                // Always reached, because the catch above swallows every exception, so the mutex
                // is released for other writers.
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Delegate for a log line formatter.
        /// </summary>
        /// <param name="entry">The entry to be formatted.</param>
        /// <param name="stringBuilder">The string builder.</param>
        public delegate void BuildOutputStringDelegate(EventLoggerEntry entry, StringBuilder stringBuilder);

        #endregion

    }
    
    // ReSharper restore LoopVariableIsNeverChangedInsideLoop
}
