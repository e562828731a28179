/*
 * Shows a logger's messages in a ListView that holds only as many rows as fit on screen, while a
 * separate scrollbar chooses which slice of the in-memory list those rows display. Logger events
 * may arrive on any thread; they only enqueue items under a lock and post the newest message to
 * the status label through the Dispatcher. A repeating 250 ms timer moves queued items into
 * m_lstLog and posts a UI update that resets the scroll range and refills the rows. Link must be
 * given a logger before anything appears, and SetFileTracer must be called before the open-log
 * button works.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Timers;
using System.Diagnostics;

using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;

using System.Xml.Serialization;
using MilaVio.Config;

namespace MilaVio.Common.Log
{
    /// <summary>
    /// Interaction logic for UserControl_logViewerWithStatus.xaml
    /// </summary>

    public partial class UserControl_logViewerWithStatus : UserControl
    {
        #region Objects

        /// <summary>
        /// The logger currently linked; Link unsubscribes from it before switching to another one.
        /// </summary>
        private RallazoLogger m_logger;
        private LogFileTracer m_fileTracer;
        private LogEventHandler m_logEventHandler;
        private LogListEventHandler m_logLstEventHandler;
        private EventHandler m_clearLogHandler;
        #endregion
        #region Internals

        private object m_lockObj = new object();
        /// <summary>
        /// Filled by the event handlers and drained by OnTimerLog, both under m_lockObj; only the
        /// emptiness checks read it without the lock.
        /// </summary>
        private Queue<LogItem> m_queueLogText = new Queue<LogItem>(1024);
        private System.Timers.Timer m_timerLog = new System.Timers.Timer();

        /// <summary>
        /// All items kept for display, in arrival order; the scrollbar value is an index into this
        /// list.
        /// </summary>
        private List<LogItem> m_lstLog = new List<LogItem>(1500);

        #endregion

        /// <summary>
        /// Get date visiblity (in columns)
        /// </summary>
        public bool SHOW_DATE { get; set; }
        /// <summary>
        /// Get time visiblity (in columns)
        /// </summary>
        public bool SHOW_TIME { get; set; }
        /// <summary>
        /// Get type visiblity (in columns)
        /// </summary>
        public bool SHOW_TYPE { get; set; }
        /// <summary>
        /// Get process level visiblity (in columns)
        /// </summary>
        public bool SHOW_PLVL { get; set; }

        /// <summary>
        /// Raised when the date visibility is changed from the contextual menu
        /// </summary>
        public event EventHandlerBool ShowDate;
        /// <summary>
        /// Raised when the time visibility is changed from the contextual menu
        /// </summary>
        public event EventHandlerBool ShowTime;
        /// <summary>
        /// Raised when the type visibility is changed from the contextual menu
        /// </summary>
        public event EventHandlerBool ShowType;
        /// <summary>
        /// Raised when the process level visibility is changed from the contextual menu
        /// </summary>
        public event EventHandlerBool ShowPlvl;

        public UserControl_logViewerWithStatus()
        {
            // vars
            SHOW_DATE = true;
            SHOW_TIME = true;
            SHOW_TYPE = true;
            SHOW_PLVL = true;

            // description of the timer used for restart logs
            InitializeComponent();
            label_status.FontSize += 1;

            // Reset returns at once while the control is not yet initialized.
            Reset();
            m_timerLog.Elapsed += new ElapsedEventHandler(OnTimerLog);
            // AutoReset keeps its default of true, so the queue is polled every 250 ms while the
            // control is loaded.
            m_timerLog.Interval = 250;
            LoadStrings();
        }



        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            m_timerLog.Start();
        }

        /// <summary>
        /// While unloaded, items keep queueing and appear after the next Loaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // stop logview timer
            m_timerLog.Stop();
        }

        #region Event interface

        /// <summary>
        /// Offset added to the scroll index while locked.
        /// </summary>
        private int m_lockIndex = 0;
        #endregion

        #region Event Handling
        /// <summary>
        /// Load user interface strings with localization
        /// </summary>
        private void LoadStrings()
        {
            button_openLog.Content = RallazoStrings.Tools_UCLogViewer_button_openLog;

            togglebutton_lock.Content = RallazoStrings.Tools_UCLogViewer_button_lock;
        }

        /// <summary>
        /// Set listview related to one logger.
        /// Must be defined only at init process
        /// </summary>
        public void Link(RallazoLogger logger)
        {
            // The view is cleared before switching loggers so that items from the previous logger
            // are not mixed in.
            Reset();
            if (m_logger != null)
            {
                //unlink old logger
                if (m_logEventHandler != null)
                {
                    m_logger.Log -= m_logEventHandler;
                }
                if (m_clearLogHandler != null)
                {
                    m_logger.ClearLogs -= m_clearLogHandler;
                }
                if (m_logLstEventHandler != null)
                {
                    m_logger.LogList -= m_logLstEventHandler;
                }
            }

            // link new logger
            if (m_logEventHandler == null)
            {
                // Created once and reused, so a later Link removes exactly the delegates it added.
                m_logEventHandler = new LogEventHandler(OnLogEvent);
            }
            if (m_clearLogHandler == null)
            {
                m_clearLogHandler = new EventHandler(OnClearEvent);
            }
            if (m_logLstEventHandler == null)
            {
                m_logLstEventHandler = new LogListEventHandler(OnLogListEvent);
            }
            m_logger = logger;
            m_logger.Log += m_logEventHandler;
            m_logger.LogList += m_logLstEventHandler;
            m_logger.ClearLogs += m_clearLogHandler;
        }

        /// <summary>
        /// Cleaning of current ListView (also defined as Reset action to restart logs)
        /// </summary>
        public void Reset()
        {
            if (!IsInitialized) { return; }

            // asynchronously clean all log items
            lock (m_lockObj)
            {
                // Both lists are cleared under the lock because the timer thread adds to them.
                m_queueLogText.Clear();
                m_lstLog.Clear();
            }

            // set default values
            scroll_log.Minimum = 0;
            // A zero range and value make row 0 show index 0.
            scroll_log.Maximum = 0;
            scroll_log.Value = 0;
            scroll_log.ViewportSize = 0;
            scroll_log.SmallChange = 1;

            // Refilling from the empty list blanks every row.
            UpdateRowsCount(listview_log);

            // next update will clear
            FillLogView();
        }

        #endregion

        #region Event actions to update UI

        /// <summary>
        /// Event Handler associated to the log addition in currently opened observation session
        /// </summary>
        private void OnLogListEvent(object source, LogListEventArgs e)
        {
            lock (m_lockObj)
            {
                foreach (LogItem itm in e.Logs)
                {
                    m_queueLogText.Enqueue(itm);
                }
            }
            // Only the last item of a batch reaches the status label. The single-argument
            // LogEventArgs leaves ShowDialog false, so a list never opens a message box.
            if (m_queueLogText.Count > 0 && e.Logs.Count > 0)
            {
                LogEventArgs evt_item = new LogEventArgs(e.Logs[e.Logs.Count - 1]);
                ManageLogItemShowDialogProperty(evt_item);
            }
        }

        /// <summary>
        /// Event Handler associated to the log addition
        /// </summary>
        private void OnLogEvent(object source, LogEventArgs e)
        {
            lock (m_lockObj)
            {
                m_queueLogText.Enqueue(e.Item);
            }
            ManageLogItemShowDialogProperty(e);
        }

        private void ManageLogItemShowDialogProperty(LogEventArgs e)
        {
            // Label and MessageBox need the UI thread, so a call from another thread re-posts
            // itself through the Dispatcher and returns.
            if (!Dispatcher.CheckAccess())
            {
                // if using another thread               
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                           new Action(() =>
                           {
                               this.ManageLogItemShowDialogProperty(e);
                           }));
                return;
            }

            // update label_status
            label_status.Content = RallazoUiTools.TxtToLabel(e.Item.LOG);

            if (e.ShowDialog == true)
            {
                // The message box title is the enum name of the item's type.
                MessageBox.Show(Window.GetWindow(this), e.Item.LOG, RallazoEnum<ELogType>.GetEnumName(e.Item.TYPE));
            }
        }

        /// <summary>
        /// Event used to Clear the tracer / Reset
        /// </summary>
        private void OnClearEvent(object source, EventArgs e)
        {
            // Marshalled like the status update, because Reset touches the scrollbar and the rows.
            if (!Dispatcher.CheckAccess())
            {
                // if using another thread               
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                           new Action(() =>
                           {
                               this.OnClearEvent(source, e);
                           }));
                return;
            }
            Reset();
        }



        /// <summary>
        /// No SynchronizingObject is set, so this runs on a thread-pool thread. It touches only the
        /// queue and the list here and posts the UI work to the Dispatcher.
        /// </summary>
        private void OnTimerLog(object source, ElapsedEventArgs args)
        {
            if (m_queueLogText.Count > 0)
            {
                int nbElem = 0;
                int nb_item_added = 0;

                lock (m_lockObj)
                {
                    while (m_queueLogText.Count > 0)
                    {
                        LogItem item = m_queueLogText.Dequeue();
                        // Same filter as LogFileTracer: status-only items are kept only at
                        // LogLevel.Expert.
                        if (item.STATUS_LOG_ONLY == false || item.LEVEL == LogLevel.Expert)
                        {
                            m_lstLog.Add(item);
                            nb_item_added++;
                        }
                        nbElem++;
                    }
                }
                // nbElem counts every item dequeued, so a UI update is posted even when all of
                // them were filtered out.
                if(nbElem > 0)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        // Maximum is the first index that still fills the last row: 120 items and
                        // 30 rows give 90. With fewer items than rows the result is negative, and
                        // RangeBase coerces it up to Minimum 0.
                        scroll_log.Maximum = m_lstLog.Count - listview_log.Items.Count;
                        // When unlocked, the value advances by the number of kept items so the
                        // newest stay in view. For example, with value 90 and 5 new items, the
                        // maximum becomes 95 and the value 95. When locked, the value stays and
                        // the rows keep showing the same items.
                        if (togglebutton_lock.IsChecked.Value == false && scroll_log.Maximum > 0)
                        {
                            // it is necessary to be sure to see all log items. Otherwise the current item and those which appear after don't be selected.
                            scroll_log.Value += nb_item_added;
                        }
                        FillLogView();
                        UpdateColumnsWidth(listview_log);
                    }));
                }
            }
        }

        /// <summary>
        /// Builds one text line from the optional "yyyy/MM/dd " and "HH:mm:ss " parts, the step
        /// name (only for LogItemProcess), the type name and then the message. The tooltip is the
        /// bare message, and an index outside the list gives two empty strings.
        /// </summary>
        private void GetLogLine(int index, out string content, out string tooltip)
        {
            content = "";
            tooltip = "";
            if (index >= 0 && index < m_lstLog.Count)
            {
                LogItem logItm = m_lstLog[index];
                LogItemProcess procLogItm = logItm as LogItemProcess;
                tooltip = logItm.LOG;
                if (SHOW_DATE)
                {
                    content += logItm.TIMESTAMP.ToString(@"yyyy/MM/dd ");
                }
                if (SHOW_TIME)
                {
                    content += logItm.TIMESTAMP.ToString(@"HH:mm:ss ");
                }
                if (SHOW_PLVL && procLogItm != null)
                {
                    content += RallazoEnum<ERallazoProcessStep>.GetEnumName(procLogItm.PROCESS_STEP) + " ";
                }
                if (SHOW_TYPE)
                {
                    content += RallazoEnum<ELogType>.GetEnumName(logItm.TYPE) + " ";
                }
                content += logItm.LOG;
            }
        }

        #endregion

        #region GUI interaction

        /// <summary>
        /// A scroll change can follow a resize, so the row count is refreshed first. The viewport
        /// size is set to the number of visible rows so the thumb length matches the fraction
        /// shown.
        /// </summary>
        private void scroll_log_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                UpdateRowsCount(listview_log);

                scroll_log.ViewportSize = listview_log.Items.Count;
                FillLogView();

            }
            catch (Exception)
            {
                // event like when :
                // Object reference not set to an instance of an object
            }
        }

        /// <summary>
        /// Row i shows m_lstLog at the scroll value plus i, plus m_lockIndex while the lock is on.
        /// Rows past the end of the list get null content and an empty tooltip, which blanks them.
        /// </summary>
        private void FillLogView()
        {
            try
            {
                // fill the listview

                for (int i = 0; i < listview_log.Items.Count; i++)
                {
                    int index = (int)scroll_log.Value + i;
                    if (togglebutton_lock.IsChecked.Value)
                    {
                        index += m_lockIndex;
                    }
                    string content = "";
                    LogItemProcess logItm = null;
                    if (index >= 0 && index < m_lstLog.Count)
                    {
                        LogItem item = m_lstLog[index];
                        logItm = item as LogItemProcess;
                        // A plain LogItem is copied into a LogItemProcess with step global, so
                        // every filled row's Content has the same type.
                        if(logItm == null)
                        {
                            logItm = new LogItemProcess(ERallazoProcessStep.global);
                            logItm.Copy(item);
                        }
                        content = logItm.LOG;
                    }
                    ((ListViewItem)listview_log.Items[i]).Content = logItm;
                    ((ListViewItem)listview_log.Items[i]).ToolTip = content;
                }
            }
            catch (Exception)
            {
                // i don't know why but sometimes, 
                // Object reference not set to an instance of an object
            }
        }

        private void button_openLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without SetFileTracer, m_fileTracer is null and this line throws; the exception
                // is caught below and reported through LogError.
                string logCurrentFilename = m_fileTracer.GetCurrentFilename();
                Process.Start(RallazoConfig.INSTANCE.LogExternalEditor, logCurrentFilename);
            }
            catch (Exception excp)
            {
                RallazoLogger.LogError(RallazoStrings.Tools_UCLogViewer_openLogError + excp.Message, LogLevel.Basic, false);
            }
        }

        public void SetFileTracer(LogFileTracer fileTracer)
        {
            m_fileTracer = fileTracer;
        }

        private void togglebutton_lock_Checked(object sender, RoutedEventArgs e)
        {
            // The scroll value is not advanced while locked, so the view needs no extra offset.
            m_lockIndex = 0;
        }

        private void listview_log_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A standard wheel notch has a Delta of 120, and the integer division by 30 turns that
            // into 4 rows. The sign is flipped so that turning the wheel down moves toward higher,
            // newer indices.
            int direction = -e.Delta;
            double scroll_delta = direction / 30;
            // The step is clamped so the value stays between Minimum and Maximum.
            if(scroll_log.Value + scroll_delta > scroll_log.Maximum)
            {
                scroll_delta = scroll_log.Maximum - scroll_log.Value;
            }
            if(scroll_log.Value + scroll_delta < scroll_log.Minimum)
            {
                scroll_delta = scroll_log.Minimum - scroll_log.Value;
            }
            scroll_log.Value += scroll_delta;
        }

        #endregion

        #region Contextual Menu
        /// <summary>
        /// Sets the flag and the menu check together without refilling rows or raising ShowDate, so
        /// a stored setting can be applied without triggering the event.
        /// </summary>
        public void SetShowDateCheckState(bool isChecked)
        {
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
            // Returns when the menu state already matches the flag, so no refill and no ShowDate
            // event happen; the other toggles always refill and raise their event.
            if (SHOW_DATE == this.menuitem_showDate.IsChecked)
            {
                return;
            }
            SHOW_DATE = this.menuitem_showDate.IsChecked;
            FillLogView();
            if (ShowDate != null)
            {
                ShowDate(this, new EventArgsBool(SHOW_DATE));
            }
        }

        private void menuitem_showTime_Click(object sender, RoutedEventArgs e)
        {
            SHOW_TIME = this.menuitem_showTime.IsChecked;
            FillLogView();
            if (ShowTime != null)
            {
                ShowTime(this, new EventArgsBool(SHOW_TIME));
            }
        }

        private void menuitem_showType_Click(object sender, RoutedEventArgs e)
        {
            SHOW_TYPE = this.menuitem_showType.IsChecked;
            FillLogView();
            if (ShowType != null)
            {
                ShowType(this, new EventArgsBool(SHOW_TYPE));
            }
        }

        private void menuitem_showPlvl_Click(object sender, RoutedEventArgs e)
        {
            SHOW_PLVL = this.menuitem_showPlvl.IsChecked;
            FillLogView();
            if (ShowPlvl != null)
            {
                ShowPlvl(this, new EventArgsBool(SHOW_PLVL));
            }
        }

        private void menuitem_clear_Click(object sender, RoutedEventArgs e)
        {
            // Clears only this view's queue and list; the logger and the log files are not
            // touched.
            OnClearEvent(sender, e);
        }

        #endregion

        #region Constant listView row height
        private void Listview_log_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateColumnsWidth(this.listview_log);
        }

        private void Listview_log_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateColumnsWidth(this.listview_log);
            UpdateRowsCount(this.listview_log);
            // The row count may have changed with the height, so the scroll range is recomputed
            // before the refill.
            scroll_log.Maximum = m_lstLog.Count - listview_log.Items.Count;
            FillLogView();
        }

        /// <summary>
        /// Sizes every column except the last to its content and gives the last one the remaining
        /// width. For example, a 600-wide list with other columns of 80 and 120 gives the last
        /// column 400, and the width never goes below 0.
        /// </summary>
        private void UpdateColumnsWidth(ListView listView)
        {
            try
            {
                GridView gridView = listView.View as GridView;
                int index = gridView.Columns.Count - 1; // last index

                if (Double.IsNaN(listView.ActualWidth))
                {
                    listView.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                }
                double newSize = listView.ActualWidth;
                // calculate useful width for the last column
                for (int i = 0; i < gridView.Columns.Count; i++)
                {
                    if (i != index)
                    {
                        newSize -= gridView.Columns[i].ActualWidth;
                        // Assigning the actual width and then NaN changes the property twice, so
                        // the column auto-sizes again to its current content.
                        gridView.Columns[i].Width = gridView.Columns[i].ActualWidth;
                        gridView.Columns[i].Width = double.NaN;
                    }
                }

                // Set last to auto column size
                gridView.Columns[index].Width = (newSize < 0) ? 0 : newSize;
            }
            catch (Exception)
            {
                // not able to set the width
            }
        }

        /// <summary>
        /// Fits the number of rows to the viewport: floor(viewer height / row height - 1), with one
        /// row's height reserved for the header. A viewer of 430 with rows of 20 gives floor(20.5)
        /// = 20. Rows are then added or removed from the end.
        /// </summary>
        private void UpdateRowsCount(ListView listView)
        {
            try
            {
                if (listView.ActualHeight <= 0)
                {
                    // the window is not opened
                    return;
                }
                // The value 20 is used only while no row exists yet; otherwise the first row's
                // height applies, and zero means that row has not been laid out, so the method
                // returns.
                double itemHeight = 20;
                // prevent the empty header
                if (listView.Items.Count > 0)
                {
                    itemHeight = ((ListViewItem)listView.Items[0]).ActualHeight;
                    if (itemHeight == 0)
                    {
                        return;
                    }
                }
                // Expects the first child of the template's first child to be the ScrollViewer; a
                // null at either step returns without changes, and GetChild throws when there is
                // no child, which the catch absorbs.
                DependencyObject obj = VisualTreeHelper.GetChild(listView, 0);
                if (obj == null)
                {
                    return;
                }
                ScrollViewer sw = VisualTreeHelper.GetChild(obj, 0) as ScrollViewer;

                // For something kinky reason sometimes these will be null
                if (sw == null)
                {
                    return;
                }

                int headerHeight = 1;

                int itemsPerPage = (int)Math.Floor((sw.ActualHeight / itemHeight) - headerHeight);
                if (itemsPerPage == listView.Items.Count)
                {
                    return;
                }
                // New rows also route mouse-wheel events to listview_log_MouseWheel, so scrolling
                // still works while the pointer is over a row.
                for (int i = listView.Items.Count; i < itemsPerPage; ++i)
                {
                    ListViewItem item = new ListViewItem();

                    // mouse wheel
                    item.MouseWheel += new MouseWheelEventHandler(listview_log_MouseWheel);

                    listView.Items.Add(item);
                }

                for (int i = listView.Items.Count; i > itemsPerPage; i--)
                {
                    if (i <= 0)
                    {
                        break;
                    }
                    // Removes rows from the end down to itemsPerPage; a negative itemsPerPage
                    // stops at zero rows through the i <= 0 check.
                    listView.Items.RemoveAt(i - 1);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
