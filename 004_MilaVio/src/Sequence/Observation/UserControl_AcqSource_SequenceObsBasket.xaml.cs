/*
 * Editor panel for a basket observation source, bound through its DataContext. When the context
 * changes, it finds the observation basket matching the sequence item's basket id and shows that
 * basket's id. Its session button brings up the main window's session window. Selection changes
 * coming from elsewhere are raised again to its own subscribers.
 */
using MilaVio.Acquisition;
using MilaVio.Device;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Sequence.Observation
{
    /// <summary>
    /// Logique d'interaction pour UserControl_AcqSource_SequenceObsBasket.xaml
    /// </summary>
    public partial class UserControl_AcqSource_SequenceObsBasket : UserControl, IAcqSource_UserControl
    {
        #region Properties

        /// <summary>
        /// Null whenever the DataContext is absent or of another type. SelectedItem assumes it is
        /// set.
        /// </summary>
        private AcqSource_ItemObsBasket SOURCE
        {
            get
            {
                return this.DataContext as AcqSource_ItemObsBasket;
            }
        }

        #endregion Properties

        #region Events specific

        public event EventHandler OnSourceModified;

        public event SequenceItemEventHandler SelectedSequenceItemChanged;

        #endregion Events specific

        #region C'tor

        public UserControl_AcqSource_SequenceObsBasket()
        {
            this.InitializeComponent();
            LoadStrings();
        }

        #endregion C'tor

        private void LoadStrings()
        {
            this.label_basket.Content = RallazoStrings.Acquisition_Context_basket;
            this.label_obs.Content = RallazoStrings.Acquisition_Context_Observation;
        }

        #region Event

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SOURCE == null)
            {
                return;
            }

            // Keys are compared with IsEqual instead of being looked up directly, and the cast
            // assumes the item is a SequenceItem_Observation. If no key matches, the labels keep
            // their previous content. If several keys match, the last one shown wins.
            foreach (BasketId id in SOURCE.OBSERVATION.Baskets.Keys)
            {
                if (!id.IsEqual(((SequenceItem_Observation)SOURCE.SEQUENCE_ITEM).BASKET_ID))
                {
                    continue;
                }

                RallazoBasket imageList = SOURCE.OBSERVATION.Baskets[id];

                this.label_basketContent.Content = imageList.Header.Id.ToString();
                this.label_basketContent.DataContext = imageList;
            }
        }

        public void NotifySequenceItemSelectionChanged(object sender, SequenceItemEventArgs e)
        {
            // Invoke subscribed event
            if (SelectedSequenceItemChanged != null)
            {
                SelectedSequenceItemChanged(this, e);
            }
        }

        #endregion Event

        public SequenceItem SelectedItem
        {
            get
            {
                return SOURCE.SEQUENCE_ITEM;
            }
            set
            {
                SOURCE.SEQUENCE_ITEM = value;
            }
        }

        private void button_session_Click(object sender, RoutedEventArgs e)
        {
            WindowMain w = null;
            // If several main windows are open, the last one enumerated is used. With none, the
            // click does nothing.
            foreach (Window win in Application.Current.Windows)
            {
                if (win is WindowMain)
                {
                    w = (WindowMain)win;
                }
            }
            if (w != null)
            {
                // A visible session window is only brought to the front. Otherwise the main
                // window's new-session handler is called.
                if (w.m_winSession.IsVisible)
                {
                    w.m_winSession.Activate();
                }
                else
                {
                    w.Button_NewSession_Click(this, new RoutedEventArgs());
                }
            }
        }
    }
}
