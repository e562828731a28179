/*
 * Connects a RallazoLogger to a CircularFiles log. The Log and LogList handlers only queue items
 * under a lock and start a 500 ms one-shot timer; the timer callback, on a thread-pool thread,
 * later drains the queue and writes the kept items as CSV lines. SetFileInfos creates the file set
 * and configures the timer, Link subscribes the handlers, and Unlink removes them and releases
 * file 1. Reload reads file 1 back into the logger while unlinked and then links again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using System.Windows;
using MilaVio.Common.Tools;
using MilaVio.Config;

namespace MilaVio.Common.Log
{
    /// <summary>
    /// This class allows to link file storage and event log RallazoLogger connection
    /// </summary>
    /// <example>
    /// LogFileTracer tracer = new LogFileTracer();
    /// tracer.SetFileInfos(fname, sizeInMo, countFiles);
    /// tracer.Link(logger);
    /// </example>
    public class LogFileTracer
    {
        #region Members

        /// <summary>
        /// Null until SetFileInfos; OnTimerLog skips writing while it is null.
        /// </summary>
        private CircularFiles m_logFile;

        private RallazoLogger m_logger;

        /// <summary>
        /// Created once in the constructor so that Link and Unlink add and remove the same delegate
        /// instances.
        /// </summary>
        private LogEventHandler m_logHandler;
        private LogListEventHandler m_logListHandler;
        private EventHandler m_clearLogHandler;

        private object m_lockObj = new object();
        /// <summary>
        /// Items waiting for the next timer tick. The handlers fill it and OnTimerLog and
        /// OnClearEvent empty it, always under m_lockObj.
        /// </summary>
        private Queue<LogItem> m_queueLogText = new Queue<LogItem>(100);

        // description of the timer used for restart logs
        private System.Timers.Timer m_timerLog = new System.Timers.Timer();
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public LogFileTracer()
        {
            // points to above listners
            m_logHandler = new LogEventHandler(OnLogEvent);
            m_logListHandler = new LogListEventHandler(OnLogListEvent);

            m_clearLogHandler = new EventHandler(OnClearEvent);
        }

        public void SetFileInfos(string filename, uint fileLength, ushort fileCount, string header_line = "")
        {
            m_logFile = new CircularFiles(filename, fileLength, fileCount);
            m_logFile.SetHeaderLine(header_line);

            // description of the timer used for restart logs
            m_timerLog.Elapsed += new ElapsedEventHandler(OnTimerLog);
            // AutoReset is false, so each Start gives one tick. Items that arrive while the timer
            // is running join that tick, so a burst of events within 500 ms is written together.
            m_timerLog.Interval = 500;
            m_timerLog.AutoReset = false;
        }

        #endregion

        #region Logger management


        /// <summary>
        /// Registers the current tracer to a specified logger
        /// </summary>
        /// <param name="logger">Logger object</param>
        public void Link(RallazoLogger logger)
        {
            m_logger = logger;
            logger.Log += m_logHandler;
            logger.LogList += m_logListHandler;
            logger.ClearLogs += m_clearLogHandler;
        }

        public void Unlink()
        {
            if (m_logger != null)
            {
                try
                {
                    m_logger.Log -= m_logHandler;
                    m_logger.LogList -= m_logListHandler;
                    m_logger.ClearLogs -= m_clearLogHandler;

                    // release used file
                    m_logFile.StopWrite();
                }
                catch { }
            }
        }

        public string GetCurrentFilename()
        {
            return m_logFile.GetFilename(1);
        }

        #endregion

        #region Event actions to update UI

        /// <summary>
        /// Event Handler associated to the log addition in currently opened observation session
        /// </summary>
        private void OnLogEvent(object source, LogEventArgs e)
        {
            lock (m_lockObj)
            {
                m_queueLogText.Enqueue(e.Item);
                // Checked under the lock, so a burst of events schedules only one pending tick.
                if (m_timerLog.Enabled == false)
                {
                    m_timerLog.Start();
                }
            }
        }

        /// <summary>
        /// Event Handler associated to the log list addition in currently opened observation session
        /// </summary>
        private void OnLogListEvent(object source, LogListEventArgs e)
        {
            lock (m_lockObj)
            {
                foreach(LogItem item in e.Logs)
                {
                    m_queueLogText.Enqueue(item);
                }
                if (m_timerLog.Enabled == false)
                {
                    m_timerLog.Start();
                }
            }
        }

        /// <summary>
        /// Event used to Clear the tracer / Reset
        /// </summary>
        private void OnClearEvent(object source, EventArgs e)
        {
            lock (m_lockObj)
            {
                m_queueLogText.Clear();
            }
            // Called outside m_lockObj; CircularFiles.Clear takes its own lock.
            m_logFile.Clear();
        }

        private void OnTimerLog(object source, ElapsedEventArgs args)
        {
            if (m_timerLog.Enabled)
            {
                m_timerLog.Stop();
            }

            // While LogToFile is off nothing is dequeued, so items stay queued until a later tick
            // runs with it on.
            if (RallazoConfig.INSTANCE.LogToFile && m_logFile != null)
            {
                // Items are moved to a local queue under the lock and written afterwards, so the
                // handlers can keep enqueuing during file I/O.
                Queue<LogItem> queueLogTxtCopy = new Queue<LogItem>(m_queueLogText.Count);
                lock (m_lockObj)
                {
                    while (m_queueLogText.Count > 0)
                    {
                        LogItem item = m_queueLogText.Dequeue();
                        // Written items are those with STATUS_LOG_ONLY false, plus status-only
                        // items at LogLevel.Expert; the viewer uses the same rule.
                        if (item.STATUS_LOG_ONLY == false || item.LEVEL == LogLevel.Expert)
                        {
                            queueLogTxtCopy.Enqueue(item);
                        }
                    }
                }
                while (queueLogTxtCopy.Count > 0)
                {
                    m_logFile.WriteLine(queueLogTxtCopy.Dequeue().ToCsvString());
                }
            }
        }

        /// <summary>
        /// Returns true only when file 1 exists and every line parses; lines that fail are skipped
        /// but make the result false.
        /// </summary>
        public bool Reload()
        {
            if (m_logFile == null)
            {
                // circularlog is not init
                return false;
            }

            // While unlinked, any Log, LogList or ClearLogs event raised by the logger does not
            // reach this tracer's handlers.
            Unlink();
            // Unlink already does this; the second call returns at the null check.
            m_logFile.StopWrite();
            string filename = m_logFile.GetFilename(1);
            try
            {
                FileInfo fileInfo = new FileInfo(filename);
                if (!fileInfo.Exists)
                    return false;
                bool allValid = true;
                // FileShare.ReadWrite lets the file open even if another handle still has it open
                // for writing.
                using (FileStream fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader stream = new StreamReader(fileStream))
                    {
                        string line;
                        List<LogItem> logList = new List<LogItem>();

                        while ((line = stream.ReadLine()) != null)
                        {
                            try
                            {
                                LogItem itm = null;
                                if (LogItem.FromCsvString(line, out itm) == false)
                                {
                                    allValid = false;
                                }
                                else
                                {
                                    logList.Add(itm);
                                }
                            }
                            catch { }
                        }
                        // The logger is cleared and refilled only after the whole file has been
                        // read, so an exception during reading leaves it as it was.
                        m_logger.Clear();
                        m_logger.LogTextList(logList); // add as on list
                    }
                    fileStream.Close();
                }
                return allValid;
            }
            catch (Exception excp)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.ObsProcessTraceMgr_ReadLogFile_Error, filename, excp.Message), LogLevel.Basic, false);
            }
            finally
            {
                // Runs on every exit path, including the early false return and exceptions, so the
                // tracer is always linked again.
                Link(m_logger);
            }
            return false;
        }

        #endregion
    }
}
