/*
 * Runs a WPF toggle button that starts and stops an acquisition and shows its progress on three
 * bars (whole run, current series, current frame) with matching labels. Checking the button raises
 * Start; a user uncheck raises Stop, while Uncheck resets the display and clears the button
 * without raising Stop. StartAcq prepares the bars for a determinate or indeterminate run, and
 * SetIndeterminateAcq switches to an open-ended display. The caller then pushes AcqProgressStatus
 * snapshots through UpdateAcq, which recomputes every value from DateTime.Now against the start
 * times and durations held in the stored snapshot.
 */
namespace MilaVio.Acquisition
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using MilaVio.Resources.Localization;

    /// <summary>
    /// Interaction logic for UserControl_ButtonAcquire.xaml
    /// </summary>
    public partial class UserControl_ButtonAcquire : UserControl
    {
        #region --- ATTRIBUTS ---
        /// <summary>
        /// When true, UpdateAcq shows only the elapsed time and the raw image index, and the three
        /// update helpers return early. It is set only by SetIndeterminateAcq and cleared by
        /// StartAcq.
        /// </summary>
        private bool m_IndeterminateAcq = false;
        /// <summary>
        /// True only while Uncheck clears the toggle, so the synchronously raised Unchecked handler
        /// skips Stop for that programmatic uncheck.
        /// </summary>
        private bool m_uncheckLock = false;

        /// <summary>
        /// Latest progress snapshot, read by every update helper; StartAcq and UpdateAcq(progress)
        /// replace it.
        /// </summary>
        private AcqProgressStatus m_progress = new AcqProgressStatus();
        #endregion

        #region --- OBJECTIFS ---
        /// <summary>
        /// Setting this raises the toggle's Checked or Unchecked handler, so true raises Start and
        /// false raises Stop.
        /// </summary>
        public bool? IsChecked { get => togglebutton_acquire.IsChecked; set => togglebutton_acquire.IsChecked = value; }

        public event RoutedEventHandler Start;
        public event RoutedEventHandler Stop;
        #endregion

        /// <summary>
        /// Constructeur
        /// </summary>
        public UserControl_ButtonAcquire()
        {
            InitializeComponent();
            LoadStrings();
        }

        /// <summary>
        /// Après l'ouverture du UserControl
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Bars stay hidden until StartAcq or SetIndeterminateAcq shows them.
            progressBar_full.Visibility = Visibility.Collapsed;
            progressBar_serie.Visibility = Visibility.Collapsed;
            progressBar_frame.Visibility = Visibility.Collapsed;
        }

        private void LoadStrings()
        {
            label_buttonAcq.Content = RallazoStrings.UCAcquireButton_Start;
        }

        private void togglebutton_acquire_Checked(object sender, RoutedEventArgs e)
        {
            label_buttonAcq.Content = RallazoStrings.UCAcquireButton_Stop;
            // Start is raised after the label switches to its stop text, with the toggle button as
            // sender.
            if (Start != null)
                Start.Invoke(sender, e);
        }

        public void Uncheck()
        {
            // Callers on other threads get the reset posted to the UI thread and return before it
            // has happened.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => { Uncheck(); });
                return;
            }
            progressBar_full.Visibility = Visibility.Collapsed;
            progressBar_serie.Visibility = Visibility.Collapsed;
            progressBar_frame.Visibility = Visibility.Collapsed;

            label_buttonAcq.Content = RallazoStrings.UCAcquireButton_Start;

            // The lock must wrap the IsChecked assignment because Unchecked fires inside it.
            m_uncheckLock = true;
            this.togglebutton_acquire.IsChecked = false;
            m_uncheckLock = false;

            // Gray marks the figures as stale; StartAcq restores the label colour from the button
            // label's foreground.
            this.label_frameRemainingTime.Foreground = this.label_nbImageAcquired.Foreground = this.label_remainingTime.Foreground = this.label_serie.Foreground = this.label_total.Foreground = System.Windows.Media.Brushes.LightGray;
        }

        private void togglebutton_acquire_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!m_uncheckLock && Stop != null)
                Stop.Invoke(sender, e);
        }

        public void SetIndeterminateAcq()
        {
            m_IndeterminateAcq = true;

            // Reglage global
            progressBar_full.Visibility = Visibility.Visible;
            // m_progress is not reset here, so the first UpdateAcq shows the previous snapshot's
            // index and start time.
            progressBar_full.IsIndeterminate = true;

            // Reglage serie
            progressBar_serie.Visibility = Visibility.Visible;

            // Reglage acq
            progressBar_frame.Visibility = Visibility.Visible;

            UpdateAcq();
        }

        public void StartAcq(bool indeterminate)
        {
            m_progress = new AcqProgressStatus();
            m_IndeterminateAcq = false;
            // Reglage global
            progressBar_full.Visibility = Visibility.Visible;
            progressBar_full.IsIndeterminate = indeterminate;
            // A zero maximum keeps the bar empty until UpdateGlobal sets it from TOTAL.DURATION.
            progressBar_full.Maximum = 0;
            progressBar_full.Minimum = 0;
            progressBar_full.Value = 0;

            // Reglage serie
            progressBar_serie.Visibility = indeterminate ? Visibility.Collapsed : Visibility.Visible;
            progressBar_serie.Maximum = 0;
            progressBar_serie.Minimum = 0;
            progressBar_serie.Value = 0;

            // Reglage acq
            progressBar_frame.Visibility = Visibility.Visible;

            this.label_frameRemainingTime.Foreground = this.label_nbImageAcquired.Foreground = this.label_remainingTime.Foreground = this.label_serie.Foreground = this.label_total.Foreground = label_buttonAcq.Foreground;

            // In an indeterminate run the remaining-time, series and total labels are hidden.
            label_remainingTime.Visibility = label_serie.Visibility = label_total.Visibility = indeterminate ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UpdateCurrentFrame()
        {
            // Cleared on each pass and set again once the frame time runs out; UpdateGlobal and
            // UpdateSerie run before this, so they see the previous pass's value.
            m_progress.IsDownloadingImage = false;
            // Update acquisition text
            if (m_IndeterminateAcq)
            {
                label_frameRemainingTime.Content = "";
                label_nbImageAcquired.Content = "";
                return;
            }
            else if (m_progress.IsFinished)
            {
                label_frameRemainingTime.Content = "0s";
                return;
            }
            else
            {
                if (m_progress.IsWorking)
                {
                    label_frameRemainingTime.Content = RallazoStrings.UC_ButtonAcquire_Rotating;
                    progressBar_frame.IsIndeterminate = true;
                }
                else
                {
                    progressBar_frame.IsIndeterminate = false;
                    // Example: start 10:00:00, duration 5 s, now 10:00:02.3 leaves 2.7 s, shown as
                    // "3s"; after 10:00:05 the span is negative and the label switches to the
                    // downloading text.
                    TimeSpan timeSpan = m_progress.IMAGE.START_TIME.Add(m_progress.IMAGE.DURATION) - DateTime.Now;
                    if (timeSpan.TotalSeconds >= 0)
                        label_frameRemainingTime.Content = Math.Ceiling(timeSpan.TotalSeconds).ToString("0") + "s";
                    else
                    {
                        m_progress.IsDownloadingImage = true;
                        label_frameRemainingTime.Content = RallazoStrings.UC_ButtonAcquire_Downloading;
                    }
                }

                // Progress bar
                if (progressBar_frame.Maximum != m_progress.IMAGE.DURATION.TotalMilliseconds)
                    progressBar_frame.Maximum = m_progress.IMAGE.DURATION.TotalMilliseconds;
                // Elapsed time past the end exceeds Maximum; the WPF ProgressBar coerces Value to
                // Maximum, so the bar stays full while downloading.
                progressBar_frame.Value = (DateTime.Now - m_progress.IMAGE.START_TIME).TotalMilliseconds;

                // A non-looping preview always shows a count of one, as "n/1"; a looping preview
                // shows no count.
                if (m_progress.IsPreview.ACTIVATED)
                {
                    // Mode preview
                    if (m_progress.IsPreview.LOOP)
                        label_nbImageAcquired.Content = $"{m_progress.IMAGE.CURRENT + 1}";
                    else
                        label_nbImageAcquired.Content = $"{m_progress.IMAGE.CURRENT + 1}/{1}";
                }
                else
                {
                    label_nbImageAcquired.Content = $"{m_progress.IMAGE.CURRENT + 1}/{m_progress.IMAGE.COUNT}";
                }
            }

            int img;
            // Clamps the shown index to the count: with COUNT 10, CURRENT 3 gives "4/10" and
            // CURRENT 9 gives "10/10". The indeterminate and finished branches return before this.
            if (m_progress.TOTAL.COUNT > m_progress.TOTAL.CURRENT + 1)
                img = m_progress.TOTAL.CURRENT + 1;
            else
                img = m_progress.TOTAL.COUNT;
            label_total.Content = $"{img}/{m_progress.TOTAL.COUNT}";
        }

        private void UpdateSerie()
        {
            if (m_IndeterminateAcq)
                return;
            if (m_progress.SERIE.COUNT <= 1)
            {
                // The label is cleared and the bar hidden only when the label still has text, so
                // repeated single-series updates change nothing.
                if (label_serie.Content.ToString().Length > 0)
                {
                    label_serie.Content = "";
                    progressBar_serie.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // The series bar reappears only while the toggle is checked, so updates arriving
                // after Uncheck leave it hidden.
                if (togglebutton_acquire.IsChecked == true && progressBar_serie.Visibility == Visibility.Collapsed)
                    progressBar_serie.Visibility = Visibility.Visible;

                if (progressBar_serie.Maximum != m_progress.SERIE.DURATION.TotalMilliseconds)
                    progressBar_serie.Maximum = m_progress.SERIE.DURATION.TotalMilliseconds;

                // While an image downloads, the series bar holds its last value; while IsWorking
                // it drops to zero.
                if (!m_progress.IsDownloadingImage)
                {
                    if (!m_progress.IsWorking)
                        progressBar_serie.Value = (DateTime.Now - m_progress.SERIE.START_TIME).TotalMilliseconds;
                    else
                        progressBar_serie.Value = 0;
                }

                label_serie.Content = $"{m_progress.SERIE.CURRENT + 1}/{m_progress.SERIE.COUNT}";
            }
        }

        private void UpdateGlobal()
        {
            if(m_IndeterminateAcq)
                return;
            
            if(!m_progress.IsWorking){ 
                if (!m_progress.IsDownloadingImage)
                {
                    progressBar_full.Value = (DateTime.Now - m_progress.TOTAL.START_TIME).TotalMilliseconds;
                    TimeSpan time = m_progress.TOTAL.START_TIME.Add(m_progress.TOTAL.DURATION) - DateTime.Now;
                    if (time.TotalSeconds < 0)
                        time = new TimeSpan(0);
                    // Negative remaining time is clamped to zero; "hh" prints only the hours
                    // component, so 1 h 2 min 5 s becomes "01:02:05s" and whole days are dropped.
                    label_remainingTime.Content = time.ToString(@"hh\:mm\:ss")+"s";
                }

                // The maximum follows TOTAL.DURATION only while not working.
                if (progressBar_full.Maximum != m_progress.TOTAL.DURATION.TotalMilliseconds)
                    progressBar_full.Maximum = m_progress.TOTAL.DURATION.TotalMilliseconds;
            }
        }

        public void UpdateAcq()
        {
            if(m_IndeterminateAcq)
            {
                // Shows CURRENT as is, not plus one as in determinate mode, with the time elapsed
                // since TOTAL.START_TIME.
                label_nbImageAcquired.Content = m_progress.IMAGE.CURRENT;
                label_remainingTime.Content = (DateTime.Now - m_progress.TOTAL.START_TIME).ToString(@"hh\:mm\:ss");
                label_total.Content = "";
            }
            else
            {
                UpdateGlobal();
                UpdateSerie();
                // Order matters: the frame pass sets IsDownloadingImage, which the global and
                // series passes read on the next call.
                UpdateCurrentFrame();
            }
        }

        public void UpdateAcq(AcqProgressStatus progress)
        {
            // Stores the caller's snapshot; later calls to UpdateAcq() reuse it until replaced.
            m_progress = progress;
            UpdateAcq();
        }

        private void UserControl_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {

        }


        private void UserControl_ToolTipClosing(object sender, ToolTipEventArgs e)
        {

        }
    }
}
