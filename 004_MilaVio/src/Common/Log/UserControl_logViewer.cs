/*
 * Shows a logger's entries in a virtual list. The ListBox holds only as many rows as fit its
 * height, and scroll_log picks which stored entries fill them, with the newest at the top. Link
 * subscribes to a RallazoLogger; the handlers run on whatever thread logged, so they only enqueue
 * under m_lockObj. A 250 ms timer, running while the control is loaded, moves queued items into
 * m_lstLog and posts a redraw to the dispatcher. ManageLogItem moves to the UI thread to show a
 * message box or reveal the process-step menu. The lock button freezes the view at the entry count
 * when it was pressed.
 */
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Localization = MilaVio.Resources.Localization;

namespace MilaVio.Common.Log
{
    /// <summary>
    /// Interaction logic for UserControl_logViewer.xaml
    /// </summary>
    public partial class UserControl_logViewer : UserControl
    {
        /// <summary>
        /// delegate event for Show Date Check UI functionality
        /// </summary>
        public event MilaVio.Common.Tools.EventHandlerBool ShowDate;
        /// <summary>
        /// delegate event for Show Time Check UI functionality
        /// </summary>
        public event MilaVio.Common.Tools.EventHandlerBool ShowTime;
        /// <summary>
        /// delegate event for Show Type Check UI functionality
        /// </summary>
        public event MilaVio.Common.Tools.EventHandlerBool ShowType;
        /// <summary>
        /// delegate event for Show Progess Level Info Check UI functionality
        /// </summary>
        public event MilaVio.Common.Tools.EventHandlerBool ShowPlvl;

        /// <summary>
        /// The logger
        /// </summary>
        private RallazoLogger m_logger = null;
        /// <summary>
        /// The log file tracer, to allow opening file from app
        /// </summary>
        private LogFileTracer m_fileTracer = null;

        /// <summary>
        /// Ensemble of fifo container, to synchronize logging
        /// </summary>
        private object m_lockObj = new object();
        /// <summary>
        /// FIFO logger container
        /// </summary>
        private Queue<LogItem> m_queueLogText = new Queue<LogItem>(1024);
        /// <summary>
        /// the logging timer
        /// </summary>
        private System.Timers.Timer m_timerLog = new System.Timers.Timer();
        /// <summary>
        /// ListBox log container
        /// </summary>
        private List<LogItem> m_lstLog = new List<LogItem>(1500);    // 1500 items in log
        /// <summary>
        /// LogEvent handler
        /// </summary>
        private LogEventHandler m_logEventHandler = null;
        /// <summary>
        /// Kept in a field like the other handlers so Link can detach exactly the same delegate
        /// later.
        /// </summary>
        private LogListEventHandler m_logLstEventHandler = null;
        /// <summary>
        /// LogClear event handler
        /// </summary>
        private EventHandler m_clearLogHandler = null;
        /// <summary>
        /// Lock index for lock display, to freeze display 
        /// </summary>
        private int m_lockIndex = 0;

        /// <summary>
        /// Visibility of the "open file" button
        /// </summary>
        public bool ShowOpenFileButton
        {
            get
            {
                // Until the button is initialized, the getter reports false and the setter drops
                // the value.
                if (!button_openLog.IsInitialized)
                    return false;
                return (button_openLog.Visibility == Visibility.Visible);
            }
            set
            {
                if (!button_openLog.IsInitialized)
                    return;
                button_openLog.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Display information or not
        /// </summary>
        public bool SHOW_DATE { get; set; }
        public bool SHOW_TIME { get; set; }
        public bool SHOW_TYPE { get; set; }
        public bool SHOW_PLVL { get; set; }

        /// <summary>
        /// ctor
        /// </summary>
        public UserControl_logViewer()
        {
            // All columns start shown; the menu check marks are not touched here, whereas the
            // SetShow*CheckState methods update both.
            SHOW_DATE = true;
            SHOW_TIME = true;
            SHOW_TYPE = true;
            SHOW_PLVL = true;

            // Must run before Reset and LoadStrings, which use the named controls.
            InitializeComponent();

            // manage sequencer display
            menuitem_showPlvl.Visibility = Visibility.Collapsed;


            // log
            Reset();

            // time : 250ms, logger refresh time
            m_timerLog.Elapsed += OnTimerLog;
            // System.Timers.Timer fires on a thread-pool thread, which is why OnTimerLog posts its
            // UI work to the dispatcher.
            m_timerLog.Interval = 250;

            LoadStrings();
        }
        

        /// <summary>
        /// Init / reset of user interface
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Called each time UI is loaded (opened)
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // While the control is unloaded, events still enqueue items but nothing drains the
            // queue until the next load.
            m_timerLog.Start();
        }

        /// <summary>
        /// UI UnLoad (close)
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            m_timerLog.Stop();
        }

        /// <summary>
        /// Initialize Ui strings
        /// </summary>
        private void LoadStrings()
        {
            button_openLog.Content = Localization.RallazoStrings.Tools_UCLogViewer_button_openLog;
            togglebutton_lock.Content = Localization.RallazoStrings.Tools_UCLogViewer_button_lock;
        }

        /// <summary>
        /// Connect a logger
        /// </summary>
        /// <param name="logger"></param>
        public void Link(RallazoLogger logger)
        {
            // Reset first clears whatever a previous logger left in the view. Detaching the stored
            // delegates from that old logger keeps a relinked control from getting each event
            // twice.
            Reset();
            if (m_logger != null)
            {
                if (m_logEventHandler != null)
                    m_logger.Log -= m_logEventHandler;
                if (m_clearLogHandler != null)
                    m_logger.ClearLogs -= m_clearLogHandler;
                if (m_logLstEventHandler != null)
                    m_logger.LogList -= m_logLstEventHandler;
            }

            // Each handler delegate is created once and reused, so the -= above removes the same
            // instance that was added.
            if (m_logEventHandler == null)
                m_logEventHandler = new LogEventHandler(OnLogEvent);
            if (m_clearLogHandler == null)
                m_clearLogHandler = new EventHandler(OnClearEvent);
            if (m_logLstEventHandler == null)
                m_logLstEventHandler = new LogListEventHandler(OnLogListEvent);

            // The logger must not be null: the += lines below would throw.
            m_logger = logger;

            m_logger.Log += m_logEventHandler;
            m_logger.LogList += m_logLstEventHandler;
            m_logger.ClearLogs += m_clearLogHandler;

        }

        public void SetFileTracer(LogFileTracer fileTracer)
        {
            // Needed before the open-log button can work; otherwise the click ends in its catch
            // and logs an error.
            m_fileTracer = fileTracer;
        }

        /// <summary>
        /// Reset logger / timer / log list
        /// </summary>
        public void Reset()
        {
            if (!IsInitialized)
                return;
            // Locks so the timer thread cannot drain the queue while it is being cleared.
            lock (m_lockObj)
            {
                // log
                m_queueLogText.Clear();
                m_lstLog.Clear();
            }

            // reset display
            scroll_log.Minimum = 0;
            scroll_log.Maximum = 0;
            scroll_log.Value = 0;
            scroll_log.ViewportSize = 0;
            scroll_log.SmallChange = 1;
            listbox_log.Items.Clear();

            listbox_log_SizeChanged(this, null);
        }

        private void OnLogListEvent(object source, LogListEventArgs e)
        {
            // The whole batch goes in under one lock, so its items stay together and in order.
            lock (m_lockObj)
            {
                foreach(var log in e.Logs)
                    m_queueLogText.Enqueue(log);
            }

            // Show dialog if needed
            if (m_queueLogText.Count > 0)
            {
                // Only the item at the head of the queue is passed to ManageLogItem, not every
                // item in the batch.
                LogEventArgs args = new LogEventArgs(m_queueLogText.Peek());
                ManageLogItem(args);
            }
        }

        /// <summary>
        /// Log event
        /// </summary>
        private void OnLogEvent(object source, LogEventArgs e)
        {
            // Only enqueued here; the timer moves the item to the display list later.
            lock (m_lockObj)
            {
                // log event put log, logger timer equeue
                m_queueLogText.Enqueue(e.Item);
            }

            // Show dialog if needed
            ManageLogItem(e);
        }

        private void ManageLogItem(LogEventArgs e)
        {
            // Without a dialog, the only work left is revealing the process-step menu. Non-process
            // items leave at once, and on the UI thread so does any item once the menu is already
            // visible; off the UI thread the call is posted and tested again there.
            if (e.ShowDialog == false)
            {
                // Without dialog, only a process log that reveals the process step menu needs handling
                if (!(e.Item is LogItemProcess) || (Dispatcher.CheckAccess() && (menuitem_showPlvl.Visibility == Visibility.Visible)))
                    return;
            }

            // Posted asynchronously, so the logging thread never waits for a message box to close.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher?.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { ManageLogItem(e); }));
                return;
            }
            // Only reveals the menu while fewer than two entries have reached m_lstLog. For
            // example, after the timer has moved two entries, a later process item no longer
            // reveals it.
            if ((m_lstLog.Count < 2) && (e.Item is LogItemProcess) && (menuitem_showPlvl.Visibility != Visibility.Visible)) 
                menuitem_showPlvl.Visibility = Visibility.Visible;

            if (e.ShowDialog == true)
            {
                // The box is owned by the window hosting this control, with the log type's name as
                // its caption.
                MessageBox.Show(Window.GetWindow(this), e.Item.LOG, Common.Tools.RallazoEnum<ELogType>.GetEnumName(e.Item.TYPE));
            }
        }

        /// <summary>
        /// Clear Log event
        /// </summary>
        private void OnClearEvent(object source, EventArgs e)
        {
            // Reset touches controls, so a clear raised from another thread is re-posted to the UI
            // thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher?.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { OnClearEvent(source, e); }));
                return;
            }
            Reset();
        }
        /// <summary>
        /// Refresh Timer event
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private void OnTimerLog(object source, ElapsedEventArgs args)
        {
            // A cheap check outside the lock skips locking when nothing is queued; the drain
            // itself runs under the lock.
            if (m_queueLogText.Count > 0)
            {
                int iCount = 0;
                lock (m_lockObj)
                {
                    // Drains the whole queue in FIFO order, so m_lstLog keeps the order in which
                    // items were logged.
                    while (m_queueLogText.Count > 0)
                    {
                        m_lstLog.Add(m_queueLogText.Dequeue());
                        iCount++;
                    }
                }

                // refresh
                if (iCount > 0)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        // Maximum is the number of entries that do not fit: for example, 50
                        // entries and 12 rows give 38.
                        scroll_log.Maximum = m_lstLog.Count - listbox_log.Items.Count;
                        scroll_log_ValueChanged(this, null);
                    }));
                }
            }
        }

        /// <summary>
        /// Retrun a log string to display
        /// </summary>
        /// <param name="index">log list index</param>
        /// <returns></returns>
        private void GetLogLine(int index, out string content, out string tooltip)
        {
            content = "";
            tooltip = "";
            // An index outside the list gives an empty line and tooltip; these fill the rows
            // beyond the oldest entry.
            if ((index >= 0) && (index < m_lstLog.Count))
            {
                LogItem logItem = m_lstLog[index];
                LogItemProcess logProcess = logItem as LogItemProcess;

                tooltip = logItem.LOG;

                // Builds the line in the order date, time, process step, type, then text, each
                // optional part followed by a space. The tooltip always holds only the text.
                if (SHOW_DATE)
                    content += logItem.TIMESTAMP.ToString("yyyy/MM/dd ");
                if (SHOW_TIME)
                    content += logItem.TIMESTAMP.ToString("HH:mm:ss ");
                if ((SHOW_PLVL) && (logProcess != null))
                    content += Common.Tools.RallazoEnum<Observation.Process.Common.ERallazoProcessStep>.GetEnumName(logProcess.PROCESS_STEP) + " ";
                if (SHOW_TYPE)
                    content += Common.Tools.RallazoEnum<ELogType>.GetEnumName(logItem.TYPE) + " ";
                content += logItem.LOG;
            }
        }

        private void scroll_log_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                for (int i = 0; i < listbox_log.Items.Count; i++)
                {
                    // Row i shows entry Count - Value - 1 - i. With 50 entries and Value 0, row 0
                    // shows index 49 (the newest) and row 1 shows 48; Value 3 moves row 0 to 46.
                    // While locked, m_lockIndex replaces Count, so new entries do not shift the
                    // view.
                    int iIndex = -(int)scroll_log.Value - i - 1;
                    if (togglebutton_lock.IsChecked.Value)
                        iIndex += m_lockIndex;
                    else
                        iIndex += m_lstLog.Count;

                    string strLine, strToolTip;
                    GetLogLine(iIndex, out strLine, out strToolTip);
                    ((ListBoxItem)listbox_log.Items[i]).Content = strLine;
                    ((ListBoxItem)listbox_log.Items[i]).ToolTip = strToolTip;
                }
                // The viewport equals the row count, so the thumb size tracks how much of the log
                // is visible.
                scroll_log.ViewportSize = listbox_log.Items.Count;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(Localization.RallazoStrings.Tools_UCLogViewer_refreshError + ex.Message,
                    LogLevel.Basic, false);
            }
        }

        private void listbox_log_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Nothing can be sized before layout has given the list a height.
                if (listbox_log.ActualHeight <= 0)
                    return;

                // Twenty units is used only while there are no rows. Otherwise the first row's
                // real height is used, and the method waits for another call while that row is not
                // yet measured.
                double dItemHeight = 20;

                if (listbox_log.Items.Count > 0)
                {
                    dItemHeight = ((ListBoxItem)listbox_log.Items[0]).ActualHeight;
                    if (dItemHeight == 0)
                        return;
                }

                // Relies on the ListBox template having its ScrollViewer as the first child of the
                // first child; with any other structure it returns without resizing.
                DependencyObject border = VisualTreeHelper.GetChild(listbox_log, 0);
                if (border == null)
                    return;

                ScrollViewer scroll = VisualTreeHelper.GetChild(border, 0) as ScrollViewer;
                if (scroll == null)
                    return;

                // For example, a viewer 245 high with 20-high rows gives floor(12.25) = 12 rows.
                // Missing rows are added with the wheel handler, and surplus rows are removed from
                // the end.
                int iNewItemCount = (int)Math.Floor(scroll.ActualHeight / dItemHeight);
                for (int i = listbox_log.Items.Count; i < iNewItemCount; i++)
                {
                    ListBoxItem item = new ListBoxItem();
                    item.MouseWheel += new MouseWheelEventHandler(listbox_log_MouseWheel);
                    listbox_log.Items.Add(item);
                }
                for (int i = listbox_log.Items.Count; i > iNewItemCount; i--)
                {
                    if (i <= 0)
                        break;
                    listbox_log.Items.RemoveAt(i - 1);
                }

                // Recomputed because the row count changed, then every row is refilled.
                scroll_log.Maximum = m_lstLog.Count - listbox_log.Items.Count;
                scroll_log_ValueChanged(this, null);

            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this failure is also shown in a dialog.
                RallazoLogger.LogError("listbox_log_SizeChanged failure: " + ex.Message,
                    LogLevel.Basic, true);
            }
        }

        private void button_openLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string fileName = m_fileTracer.GetCurrentFilename();
                // Opens the tracer's current file in the editor named in config; any failure is
                // logged, not thrown.
                System.Diagnostics.Process.Start(RallazoConfig.INSTANCE.LogExternalEditor, fileName);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(Localization.RallazoStrings.Tools_UCLogViewer_openLogError + ex.Message,
                    LogLevel.Basic, false);
            }
        }

        private void togglebutton_lock_Checked(object sender, RoutedEventArgs e)
        {
            // Pins the view to the entries present now; later entries stay hidden until the button
            // is released.
            m_lockIndex = m_lstLog.Count;
        }

        private void listbox_log_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // This is integer division before the conversion to double, so one standard 120 notch
            // moves 4 entries. Forward wheel lowers Value, which shows newer entries. The two
            // tests below clamp the result to the scrollbar range.
            double dElem = -e.Delta / 30;
            if ((scroll_log.Value + dElem) > scroll_log.Maximum)
                dElem = scroll_log.Maximum - scroll_log.Value;
            if ((scroll_log.Value + dElem) < scroll_log.Minimum)
                dElem = scroll_log.Minimum - scroll_log.Value;
            scroll_log.Value += dElem;
        }

        public void SetShowDateCheckState(bool isChecked)
        {
            // Updates the flag and the menu check together but neither redraws nor raises
            // ShowDate.
            menuitem_showDate.IsChecked = SHOW_DATE = isChecked;
        }

        public void SetShowTimeCheckState(bool isChecked)
        {
            menuitem_showTime.IsChecked = SHOW_TIME = isChecked;
        }

        public void SetShowTypeCheckState(bool isChecked)
        {
            menuitem_showType.IsChecked = SHOW_TYPE = isChecked;
        }

        public void SetShowPlvlCheckState(bool isChecked)
        {
            menuitem_showPlvl.IsChecked = SHOW_PLVL = isChecked;
        }

        private void menuitem_showDate_Click(object sender, RoutedEventArgs e)
        {
            // Returns early when the state is unchanged, unlike the time, type and step handlers,
            // which always redraw and raise their event.
            if (SHOW_DATE == menuitem_showDate.IsChecked)
                return;
            SHOW_DATE = menuitem_showDate.IsChecked;
            scroll_log_ValueChanged(sender, null);

            if (ShowDate != null)
                ShowDate(this, new Common.Tools.EventArgsBool(SHOW_DATE));
        }

        private void menuitem_showTime_Click(object sender, RoutedEventArgs e)
        {
            SHOW_TIME = menuitem_showTime.IsChecked;
            scroll_log_ValueChanged(sender, null);

            if (ShowTime != null)
                ShowTime(this, new Common.Tools.EventArgsBool(SHOW_TIME));
        }

        private void menuitem_showType_Click(object sender, RoutedEventArgs e)
        {
            SHOW_TYPE = menuitem_showType.IsChecked;
            scroll_log_ValueChanged(sender, null);

            if (ShowType != null)
                ShowType(this, new Common.Tools.EventArgsBool(SHOW_TYPE));
        }

        private void menuitem_showPlvl_Click(object sender, RoutedEventArgs e)
        {
            SHOW_PLVL = menuitem_showPlvl.IsChecked;
            scroll_log_ValueChanged(sender, null);

            if (ShowPlvl != null)
                ShowPlvl(this, new Common.Tools.EventArgsBool(SHOW_PLVL));
        }

        private void menuitem_logLevelBasic_Click(object sender, RoutedEventArgs e)
        {
        }

        private void menuitem_logLevelExpert_Click(object sender, RoutedEventArgs e)
        {
        }

        private void menuitem_clear_Click(object sender, RoutedEventArgs e)
        {
            // Only this view is reset; the logger's ClearLogs is not raised, so other linked
            // viewers keep their entries.
            OnClearEvent(sender, e);
        }
    }
}
