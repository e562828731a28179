namespace MilaVio.Acquisition
{
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using MilaVio.Common.Context;
    using MilaVio.Resources.Localization;

    /// <summary>
    /// Logique d'interaction pour Window_InterruptAcquisition.xaml
    /// </summary>
    public partial class Window_InterruptAcquisition : Window
    {
        #region --- PROPRIETES ---
        public bool InterruptNow { get; set; }
        public bool CloseWindow { get; set; }
        #endregion

        #region --- ATTRIBUTS ---
        /// <summary>
        /// Polls every 200 ms on a thread-pool thread for CloseWindow, which another thread may
        /// set.
        /// </summary>
        private System.Timers.Timer m_timerCloseWindow = new System.Timers.Timer(200);
        #endregion

        #region --- CONSTRUCTEUR ---
        public Window_InterruptAcquisition()
        {
            InterruptNow = false;
            CloseWindow = false;

            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// A l'initialisation de la fenetre
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Initialized(object sender, EventArgs e)
        {
            Icon = RallazoRunningContext.IconApp;

            // Hooked at initialisation so polling starts as soon as the window exists, even before
            // it is shown.
            m_timerCloseWindow.Elapsed += OnTimerCloseWindow;
            m_timerCloseWindow.Start();

            LoadStrings();
        }

        /// <summary>
        /// Traduit les strings de la fenêtre
        /// </summary>/
        private void LoadStrings()
        {
            Title = RallazoStrings.Acquisition_winInterruptAcq_Title;
            label_description.Content = RallazoStrings.Acquisition_winInterruptAcq_labelDescription;
            label_question.Content = RallazoStrings.Acquisition_winInterruptAcq_labelQuestion;
            button_interrupt.Content = RallazoStrings.Acquisition_winInterruptAcq_buttonInterrupt;
            button_wait.Content = RallazoStrings.Acquisition_winInterruptAcq_buttonWait;
        }

        /// <summary>
        /// A la demande d'interruption immediate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_interruptNow(object sender, RoutedEventArgs e)
        {
            InterruptNow = true;
            // Setting DialogResult closes a dialog opened with ShowDialog; the choice is read from
            // InterruptNow.
            DialogResult = true;
        }

        /// <summary>
        /// A la demande d'interruption apres la fin de l'image en cours
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_waitForCurrentImage(object sender, RoutedEventArgs e)
        {
            InterruptNow = false;
            DialogResult = true;
        }

        /// <summary>
        /// Demande a la fentre de s'obsoléter automatiquement au declanchement d'un evenement
        /// </summary>/
        public void SetObsoleteEvent(ref EventHandler e)
        {
            // The handler is added to the caller's delegate variable via ref; only that variable
            // is changed, so events raised through another copy do not reach this window.
            e += OnObsolete;
        }

        /// <summary>
        /// Declanche l'obsolence de la fenetre
        /// </summary>/
        private void OnObsolete(object sender, EventArgs e)
        {
            // The event can come from any thread, so closing is marshalled to the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
            {
                try
                {
                    // Setting DialogResult throws if the window was not opened with ShowDialog or
                    // is already closed; the error is ignored since the window is meant to close
                    // anyway.
                    DialogResult = false;
                }
                catch
                {
                    // No need to manage this error...
                }
            });
        }

        private void OnTimerCloseWindow(object sender, System.Timers.ElapsedEventArgs args)
        {
            // Elapsed runs off the UI thread; CloseWindow is read and Close called on the
            // dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
            {
                // Acquisition ended
                if (CloseWindow)
                {
                    // Stopped before Close so no more ticks post closes for a window already gone.
                    m_timerCloseWindow.Stop();
                    Close();
                }
            });
        }

        /// <summary>
        /// Recharge la fenetre pour la réutiliser
        /// </summary>/
        public void Reset()
        {
            // Only the choice is cleared; CloseWindow and the timer are left as they are.
            InterruptNow = false;
        }
    }
}
