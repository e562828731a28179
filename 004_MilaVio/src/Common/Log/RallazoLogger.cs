/*
 * Turns log messages into LogItem or LogItemProcess objects and hands them to subscribers through
 * events; the logger keeps no entries of its own. CLogLevel supplies localized names for the
 * levels. A single static instance serves the static helpers. Every Error, Warning and Info
 * overload builds an item with its type and level and ends in LogText(LogItem, bool), which raises
 * Log only when a handler is attached and the item passes the level filter. LogTextList and Clear
 * raise LogList and ClearLogs directly, without that filter.
 */
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Common;
using MilaVio.Resources;
using System;
using System.Collections.Generic;
using Localization = MilaVio.Resources.Localization;

namespace MilaVio.Common.Log
{
    /// <summary>
    /// Name gives localized text for Basic and Expert and an empty string for any other value.
    /// </summary>
    public class CLogLevel : RallazoEnum<LogLevel>
    {
        public CLogLevel() : base(LogLevel.Basic)
        {
        }
        public CLogLevel(LogLevel lvl) : base(lvl)
        {
        }

        public override string Name()
        {
            switch (Value)
            {
                case LogLevel.Basic:
                    return Localization.RallazoStrings.Config_Win_logLevel_Basic;
                case LogLevel.Expert:
                    return Localization.RallazoStrings.Config_Win_logLevel_Expert;
                default:
                    return "";
            }
        }
    }

    /// <summary>
    /// Logger class
    /// provides thread-safe log mechanism
    /// </summary>
    public class RallazoLogger
    {
        /// <summary>
        /// Starts from the level stored in config, read when each logger is constructed, including
        /// the static instance.
        /// </summary>
        private LogLevel m_level = RallazoConfig.INSTANCE.LogLevel;

        /// <summary>
        /// Built together with the type; the static LogError, LogWarning and LogInfo helpers all
        /// route through it. The public constructor can still create separate loggers, each with
        /// its own subscribers.
        /// </summary>
        private static RallazoLogger m_instance = new RallazoLogger();

        /// <summary>
        /// Log events happen when sender class calls LogText functions
        /// </summary>
        public event LogEventHandler Log;

        /// <summary>
        /// Log List in one call
        /// </summary>
        public event LogListEventHandler LogList;

        /// <summary>
        /// Event event when clearing logs
        /// </summary>
        public event EventHandler ClearLogs;

        /// <summary>
        /// Log level
        /// </summary>
        public LogLevel Level
        {
            get { return m_level; }
            set
            {
                m_level = value;
                // Also written back to config, so a logger constructed later starts from this
                // level.
                RallazoConfig.INSTANCE.LogLevel = value;
            }
        }

        /// <summary>
        /// Global Log Instance for quick access
        /// </summary>
        public static RallazoLogger INSTANCE
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RallazoLogger()
        {
        }

        /// <summary>
        /// Clear Logs
        /// </summary>
        public void Clear()
        {
            // Raised with null event args; with no subscriber nothing happens. The level is left
            // unchanged.
            if (ClearLogs != null)
                ClearLogs(this, null);
        }

        /// <summary>
        /// Log text
        /// </summary>
        /// <param name="log">Log</param>
        public void LogText(LogItem log)
        {
            LogText(log, false);
        }

        public void LogTextList(List<LogItem> lstLog)
        {
            // The whole list goes out in one event with no level filtering, unlike LogText.
            if (LogList != null)
                LogList(this, new LogListEventArgs(lstLog));
        }

        /// <summary>
        /// Log text
        /// </summary>
        /// <param name="log">Text</param>
        /// <param name="p_inShowDialog">show Dialog</param>
        public void LogText(LogItem log, bool p_inShowDialog)
        {
            // An item passes when its level value is at or below the logger's Level, so raising
            // Level lets more items through. The dialog flag only travels in the event args; the
            // logger itself shows nothing.
            if (log.LEVEL <= Level && Log != null)
            {
                Log(this, new LogEventArgs(log, p_inShowDialog));
            }
        }

        /// <summary>
        /// log text with step
        /// </summary>
        /// <param name="step"></param>
        /// <param name="text"></param>
        public void LogText(Observation.Process.Common.ERallazoProcessStep step, string text)
        {
            LogText(new LogItemProcess(step, text));
        }

        public void LogText(Observation.Process.Common.ERallazoProcessStep step, string text, bool show)
        {
            LogText(new LogItemProcess(step, text), show);
        }

        public void LogText(LogItemProcess log)
        {
            LogText(log, false);
        }

        public void LogText(LogItemProcess log, bool show_dialog)
        {
            // The upcast selects the LogItem overload; without it, overload resolution would pick
            // this same method again and recurse endlessly.
            LogText(log as LogItem, show_dialog);
        }

        /// <summary>
        /// error logging
        /// </summary>
        /// <param name="p_txt">error text</param>
        public void Error(string p_txt)
        {
            // Always Basic level and no dialog.
            Error(p_txt, LogLevel.Basic, false);
        }

        /// <summary>
        /// error logging
        /// </summary>
        /// <param name="p_txt">text</param>
        /// <param name="p_lvl">level</param>
        public void Error(string p_txt, LogLevel p_lvl = LogLevel.Basic, bool showMessageBox = false)
        {
            LogText(new LogItem
            {
                LEVEL = p_lvl,
                TIMESTAMP = DateTime.Now,
                TYPE = ELogType.Error,
                LOG = p_txt
            }, showMessageBox);
        }

        /// <summary>
        /// Error logging
        /// </summary>
        /// <param name="p_txt">text</param>
        /// <param name="p_lvl">level</param>
        public void Error(Observation.Process.Common.ERallazoProcessStep step, string p_txt, bool p_inShowDialog = false)
        {
            // The level is fixed at Basic, whatever the logger's current Level is.
            LogText(new LogItemProcess
            {
                PROCESS_STEP = step,
                LEVEL = LogLevel.Basic,
                TIMESTAMP = DateTime.Now,
                TYPE = ELogType.Error,
                LOG = p_txt,
            }, p_inShowDialog);
        }

        /// <summary>
        /// STATUS_LOG_ONLY is only carried on the item for subscribers; the logger does not act on
        /// it.
        /// </summary>
        public void Error(Observation.Process.Common.ERallazoProcessStep p_process_step, string p_txt, LogLevel p_lvl, bool p_is_status_log_only, bool show_dialog)
        {
            LogText(new LogItemProcess
            {
                PROCESS_STEP = p_process_step,
                LEVEL = p_lvl,
                TIMESTAMP = DateTime.Now,
                TYPE = ELogType.Error,
                LOG = p_txt,
                STATUS_LOG_ONLY = p_is_status_log_only
            }, show_dialog);
        }

        public void Warning(string p_txt, LogLevel p_lvl = LogLevel.Basic, bool p_inShowDialog = false)
        {
            LogText(new LogItem
            {
                LEVEL = p_lvl,
                TIMESTAMP = DateTime.Now,
                TYPE = ELogType.Warning,
                LOG = p_txt
            }, p_inShowDialog);
        }

        /// <summary>
        /// A process-step information item; it shares the same filter and dialog path as the errors
        /// above.
        /// </summary>
        public void Info(Observation.Process.Common.ERallazoProcessStep p_process_step, string p_txt, LogLevel p_lvl = LogLevel.Basic, bool p_is_status_log_only = false, bool showMessageBox = false)
        {
            LogText(new LogItemProcess
            {
                PROCESS_STEP = p_process_step,
                LEVEL = p_lvl,
                TIMESTAMP = DateTime.Now,
                TYPE = ELogType.Information,
                LOG = p_txt,
                STATUS_LOG_ONLY = p_is_status_log_only
            }, showMessageBox);
        }

        public void Info(string p_txt, LogLevel p_lvl, bool p_inShowDialog)
        {
            LogText(new LogItem
            {
                LEVEL = p_lvl,
                TIMESTAMP = DateTime.Now,
                TYPE = ELogType.Information,
                LOG = p_txt
            }, p_inShowDialog);
        }

        public void Info(string p_txt)
        {
            Info(p_txt, LogLevel.Basic, false);
        }

        /// <summary>
        /// A call with just a string binds here rather than to the next overload, because C#
        /// prefers a candidate that needs no omitted optional arguments.
        /// </summary>
        public static void LogError(string p_txt)
        {
            INSTANCE.Error(p_txt);
        }

        public static void LogError(string p_txt, LogLevel p_lvl = LogLevel.Basic, bool showMessageBox = false)
        {
            INSTANCE.Error(p_txt, p_lvl, showMessageBox);
        }

        /// <summary>
        /// Always uses Basic level; the flag only controls the dialog.
        /// </summary>
        public static void LogError(string p_txt, bool show_with_message)
        {
            INSTANCE.Error(p_txt, LogLevel.Basic, show_with_message);
        }

        public static void LogWarning(string p_txt, LogLevel p_lvl = LogLevel.Basic, bool p_inShowDialog = false)
        {
            INSTANCE.Warning(p_txt, p_lvl, p_inShowDialog);
        }

        /// <summary>
        /// The level must be given here; a call with only the text goes to the overload below.
        /// </summary>
        public static void LogInfo(string p_txt, LogLevel p_lvl, bool p_inShowDialog = false)
        {
            INSTANCE.Info(p_txt, p_lvl, p_inShowDialog);
        }

        public static void LogInfo(string p_txt)
        {
            INSTANCE.Info(p_txt);
        }
    }
}
