using System.Windows.Controls;

using MilaVio.Common.Context;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;
using MilaVio.Observation;

namespace MilaVio.Observation
{
    /// <summary>
    /// Interaction logic for UserControl_ObservationBasketSelection.xaml
    /// </summary>
    public partial class UserControl_ObservationBasketSelection : UserControl
    {

        public event System.EventHandler OnInfoChanged;
        public RallazoObservation SELECTED_OBSERVATION { get; set; }
        public RallazoBasket SELECTED_BASKET { get; set; }


        /// <summary>
        /// Constructor.
        /// </summary>
        public UserControl_ObservationBasketSelection()
        {
            // Starts with a new empty observation so SELECTED_OBSERVATION is not null before a
            // context is known; SELECTED_BASKET stays null.
            this.SELECTED_OBSERVATION = new RallazoObservation();
            this.InitializeComponent();

            // In the constructor the control is not loaded yet, so this call returns immediately.
            this.UpdateFromCurrentContext();
        }


        #region ** Event handling


        /// <summary>
        /// Notifies the info changed.
        /// </summary>
        private void NotifyInfoChanged()
        {
            // Copies nothing; a handler removed between the check and the call could still be
            // invoked.
            if (this.OnInfoChanged != null)
            {
                this.OnInfoChanged(this, new System.EventArgs());
            }
        }


        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Loadstrings();
        }


        /// <summary>
        /// Loadstrings this instance.
        /// </summary>
        private void Loadstrings()
        {
            this.label_observation.Content = RallazoStrings.Acquisition_Context_Observation; // "Observation:";
            this.label_basket.Content = RallazoStrings.Acquisition_Context_basket; // "Basket:";
            this.label_class.Content = RallazoStrings.Acquisition_Context_Class; // "Class:";
            this.button_session.Content = RallazoStrings.Acquisition_Context_button_DisplaySession; // "Display session";
        }

        #endregion


        #region ** Controls interraction


        /// <summary>
        /// Handles the Click event of the button_session control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void button_session_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowMain winMain = null;
            // The last WindowMain found in the application's window list is used.
            foreach (System.Windows.Window win in System.Windows.Application.Current.Windows)
            {
                if (win is WindowMain)
                {
                    winMain = win as WindowMain;
                }
            }

            if (winMain != null)
            {
                // A visible session window is brought forward; otherwise the main window's
                // new-session handler opens it.
                if (winMain.m_winSession.IsVisible)
                {
                    winMain.m_winSession.Activate();
                }
                else
                {
                    winMain.Button_NewSession_Click(this, new System.Windows.RoutedEventArgs());
                }
            }
        }

        #endregion

        /// <summary>
        /// Updates from current context.
        /// </summary>
        public void UpdateFromCurrentContext()
        {
            // Does nothing until the control is loaded, so callers must call it again once it is
            // shown.
            if (!this.IsLoaded)
            {
                return;
            }

            // A null active observation or basket leaves the previous selection in place instead
            // of clearing it.
            if (RallazoRunningContext.Instance.ActiveObservation != null)
            {
                this.SELECTED_OBSERVATION = RallazoRunningContext.Instance.ActiveObservation;
            }

            if (RallazoRunningContext.Instance.ActiveBasket != null)
            {
                this.SELECTED_BASKET = RallazoRunningContext.Instance.ActiveBasket;
            }

            // Listeners are notified even when neither selection changed.
            this.NotifyInfoChanged();
        }
    }
}
