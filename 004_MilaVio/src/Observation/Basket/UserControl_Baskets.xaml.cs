/*
 * Shows the current observation's baskets in a list and loads the selected one into the uc_basket
 * editor. For every basket except Object ones, the header's parameter control is also shown. An
 * edit reported by the child resets and saves the observation, refreshes basket indexes, and
 * raises OnStatusChanged. Ctrl+C and Ctrl+V copy baskets, or paste baskets and file lists, through
 * the shared RallazoRunningContext.DragNDropSource. A button launches acquisition from a chosen
 * observation sequence. Handlers that can arrive off the UI thread re-post themselves through the
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Observation;
using MilaVio.Observation.Common;
using MilaVio.Sequence;
using MilaVio.Sequence.Observation;
using MilaVio.Resources.Localization;
using MilaVio.Acquisition;
using MilaVio.Common.Tools;
using MilaVio.Resources.Style;

namespace MilaVio.Observation.Basket
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Baskets.xaml
    /// </summary>
    public partial class UserControl_Baskets : UserControl
    {
        #region Members
        /// <summary>
        /// Created once in the constructor with OnAccessChanged as its callback; the Commons setter
        /// never replaces this instance.
        /// </summary>
        private UcCommons m_commons;
        #endregion

        #region Accessors

        private RallazoObservation Observation
        {
            get { return Commons.UiContext.Observation; }
        }

        /// <summary>
        /// Null when no observation is set, which InitializeBasketTab treats as an empty list.
        /// </summary>
        public RallazoBasketArray DataSource
        {
            get
            {
                return this.Observation?.Baskets;
            }
        }

        /// <summary>
        /// The setter copies only Viewer into the existing m_commons and passes the given object on
        /// to uc_basket; the UiContext is set separately through SetSource.
        /// </summary>
        public UcCommons Commons
        {
            get { return m_commons; }
            set
            {
                m_commons.Viewer = value.Viewer;
                if (this.uc_basket != null)
                    this.uc_basket.Commons = value;
            }
        }
        #endregion

        #region Events
        public event EventHandler OnStatusChanged;
        #endregion

        /// <summary>
        /// Remembers the last selected list index per observation, so that InitializeBasketTab can
        /// restore it when that observation is shown again.
        /// </summary>
        private System.Collections.Generic.Dictionary<RallazoObservation, int> m_dicSelectedIndex = new System.Collections.Generic.Dictionary<RallazoObservation, int>();

        #region Constructor
        public UserControl_Baskets()
        {
            m_commons = new UcCommons(OnAccessChanged);

            InitializeComponent();

            // Runs after InitializeComponent because the named controls it fills exist only once
            // the XAML is loaded.
            LoadStrings();
        }

        /// <summary>
        /// Charge les traductions en cours dans les controles graphiques
        /// </summary>
        private void LoadStrings()
        {
            button_acquireSequence.Content = RallazoStrings.UC_Baskets_AcquireSequence;
            groupbox_baskets.Header = RallazoStrings.UC_Baskets_groupbox_baskets;
            groupbox_basketContent.Header = RallazoStrings.UC_Baskets_groupbox_basket;
        }

        /// <summary>
        /// Hooks the child editor's edit and status events and the global acquisition status event
        /// that drives the acquire button.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            uc_basket.DataChanged += OnBasketDataChanged;
            uc_basket.OnStatusChanged += OnChildStatusChanged;

            AcquisitionEvent.Instance.StatusChanged += OnAcquisitionStatusChanged;
        }

        /// <summary>
        /// Access changes are posted to the UI thread and ignored until the control is initialized.
        /// </summary>
        private void OnAccessChanged(object sender, AccessEventArgs e)
        {
            if (this.IsInitialized)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                    delegate ()
                    {
                        button_acquireSequence.IsEnabled = e.Accessible;
                    }));
            }
        }
        #endregion

        /// <summary>
        /// Disables the editor and every RallazoTabItem in the list. This cast assumes each such
        /// item wraps a ScrollViewer whose content is a UC_Basket.
        /// </summary>
        public void SetPreviewMode()
        {
            uc_basket.IsEnabled = false;
            for (int i = 0; i < listbox_baskets.Items.Count; i++)
            {
                if (listbox_baskets.Items[i] is RallazoTabItem)
                {
                    UC_Basket _ctrl_basket = (UC_Basket)((ScrollViewer)((RallazoTabItem)listbox_baskets.Items[i]).Content).Content;
                    _ctrl_basket.IsEnabled = false;
                }
            }
        }

        #region inherited methods
        private void NotifyStatusChanged()
        {
            if (OnStatusChanged != null)
                OnStatusChanged(this, new EventArgs());
        }

        /// <summary>
        /// A status change in the child recolours the list first, then is passed on to this
        /// control's listeners.
        /// </summary>
        private void OnChildStatusChanged(object sender, RoutedEventArgs args)
        {
            Refresh();
            NotifyStatusChanged();
        }
        #endregion

        #region methods
        public void SetSource(UiContext_Observation context)
        {
            Commons.UiContext = context;
            InitializeBasketTab();
        }

        /// <summary>
        /// Called from the acquisition side, possibly off the UI thread, so it re-posts itself
        /// there. The button is enabled only while acquisition is Available.
        /// </summary>
        public void OnAcquisitionStatusChanged(object source, AcqStatusEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(new Action(delegate () { OnAcquisitionStatusChanged(source, e); }));
                return;
            }

            button_acquireSequence.IsEnabled = e.m_status == AcquisitionStatus.Available;
        }

        /// <summary>
        /// Recolours each list item from its basket's current status, then refreshes the editor;
        /// every list item must implement IPrivitoListBoxItem.
        /// </summary>
        public void Refresh()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(new Action(delegate () { Refresh(); }));
                return;
            }
            
            foreach (IPrivitoListBoxItem _item in listbox_baskets.Items)
            {
                RallazoBasket _basket = _item.ContentUI as RallazoBasket;
                if (_basket != null)
                {
                    _item.SetBackgroundBrush(RallazoStatus.GetBrush(_basket.Status, true));
                }
            }
            uc_basket.Refresh();
        }

        /// <summary>
        /// Rebuilds the list from DataSource and restores the remembered selection when it is still
        /// in range, otherwise selecting 0. For example, a remembered index of 5 with 3 baskets
        /// selects 0. Setting SelectedIndex raises SelectionChanged, which loads the editor and
        /// records the index. This method always returns true.
        /// </summary>
        public bool InitializeBasketTab()
        {
            listbox_baskets.Items.Clear();

            if (DataSource == null)
                return true;

            foreach (BasketId key in DataSource.Keys)
            {
                IPrivitoListBoxItem _item = CreateListBoxItem(DataSource[key]);
                listbox_baskets.Items.Add(_item);
            }
            if (listbox_baskets.Items.Count > 0)
            {
                separator_main.Visibility = uc_params.Visibility = uc_basket.Visibility = System.Windows.Visibility.Visible;
                if (m_dicSelectedIndex.ContainsKey(Observation))
                {
                    if(m_dicSelectedIndex[Observation] < listbox_baskets.Items.Count)
                        listbox_baskets.SelectedIndex = m_dicSelectedIndex[Observation];
                    else
                        listbox_baskets.SelectedIndex = 0;
                }
                else
                    listbox_baskets.SelectedIndex = 0;
            }
            else
                separator_main.Visibility = uc_params.Visibility = uc_basket.Visibility = System.Windows.Visibility.Collapsed;

            return true;
        }

        /// <summary>
        /// A Boolean sender of false means nothing was modified, so only the notification and
        /// refresh run. Any other sender, including this control when pasting, counts as modified.
        /// </summary>
        private void OnBasketDataChanged(object sender, EventArgs e)
        {
            bool hasBeenModified = true;
            if (sender is Boolean)
                hasBeenModified = (Boolean)sender;

            if (hasBeenModified)
            {
                // The process is reset before saving, so the saved observation no longer carries
                // results from before the edit.
                Observation.ResetProcess();
                //Ensure modification is saved
                Observation.Save();

                // Update baskets file names, after image save to have file name updated as well
                Commons.UiContext.UpdateBasketIndexes();

                // Runs last, once the save and index update are done, so listeners see the updated
                // observation.
                RallazoRunningContext.NotifyProcessStatusChanged();
            }

            NotifyStatusChanged();
            Refresh();
        }
        #endregion

        #region Events
        /// <summary>
        /// Wraps a basket in a list item whose background reflects the basket's current status.
        /// </summary>
        public static IPrivitoListBoxItem CreateListBoxItem(RallazoBasket p_basket)
        {
            UserControl_ListBoxItem item = new UserControl_ListBoxItem();
            ((IPrivitoListBoxItem)item).ContentUI = p_basket;
            ((IPrivitoListBoxItem)item).SetBackgroundBrush(RallazoStatus.GetBrush(p_basket.Status, true));
            // Finalize Creation
            return item;
        }

        /// <summary>
        /// Records the new index for the current observation and points the editor at the selected
        /// basket. Object baskets hide the parameter panel; every other class shows its header's
        /// own user control.
        /// </summary>
        private void listbox_baskets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IPrivitoListBoxItem _item = listbox_baskets.SelectedItem as IPrivitoListBoxItem;
            if (_item != null)
            {
                if (!m_dicSelectedIndex.ContainsKey(Observation))
                    m_dicSelectedIndex.Add(Observation, -1);
                m_dicSelectedIndex[Observation] = listbox_baskets.SelectedIndex;

                RallazoBasket _basket = _item.ContentUI as RallazoBasket;
                uc_basket.SetSource(Commons.UiContext, _basket);

                // display / hide params TabPage
                if (_basket.Header.Id.RallazoType.Value == Process.EnumRallazoImageClass.Object)
                    separator_main.Visibility = uc_params.Visibility = label_params.Visibility = System.Windows.Visibility.Collapsed;
                else
                {
                    uc_params.Content = _basket.Header.GetUserControl();
                    separator_main.Visibility = uc_params.Visibility = label_params.Visibility = System.Windows.Visibility.Visible;
                }
            }// if _item is not null
            else
            {
                if (Observation != null && !m_dicSelectedIndex.ContainsKey(Observation))
                    m_dicSelectedIndex.Remove(Observation);
                // With no selection, for example after the list is cleared, the editor is emptied.
                uc_basket.SetSource(Commons.UiContext, null);
            }
        }

        #endregion

        #region Drag and Drop
        /// <summary>
        /// Manage keys to drag'n'drop files from/to basket
        /// </summary>
        private void tabControl_images_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Ctrl combinations are handled; plain key presses leave the event untouched.
            if (!e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) && !e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                return;

            // Collects the baskets behind the selected list items, skipping items that do not
            // carry a basket.
            List<RallazoBasket> l_selectedBaskets = new List<RallazoBasket>(listbox_baskets.SelectedItems.Count);
            foreach (object item in listbox_baskets.SelectedItems)
            {
                IPrivitoListBoxItem _item = item as IPrivitoListBoxItem;
                if (_item != null)
                {
                    RallazoBasket _l_currentBasket = _item.ContentUI as RallazoBasket;
                    if (_l_currentBasket != null)
                        l_selectedBaskets.Add(_l_currentBasket);
                }
            }
            if (e.Key == Key.C)
            {
                if (l_selectedBaskets.Count == 0)
                    return;

                e.Handled = false; // Manage copy of texts from parameters editor UI
                // Copy selected baskets in drag 'n' drop source -only for internal privito usage
                if (!(sender is UC_Basket))
                    RallazoRunningContext.Instance.DragNDropSource = l_selectedBaskets;
            }
            else if (e.Key == Key.V)
            {
                if (l_selectedBaskets.Count == 0)
                    return;

                // A single copied basket is pasted into the first selected basket. Several copied
                // baskets are each pasted into the basket with the same Id in this observation,
                // skipping those it lacks. Either branch marks the data modified, even when
                // nothing was added.
                bool modified = false;
                if(RallazoRunningContext.Instance.DragNDropSource is List<RallazoBasket>)
                {
                    List<RallazoBasket> l_copiedBaskets  = RallazoRunningContext.Instance.DragNDropSource as List<RallazoBasket>;
                    RallazoBasket l_currentBasket = l_selectedBaskets[0];

                    if(l_copiedBaskets.Count == 1)
                        PasteImages(l_copiedBaskets[0], l_currentBasket);
                    else
                    {
                        foreach(RallazoBasket l_basket in l_copiedBaskets)
                            if(DataSource.TryGetValue(l_basket.Header.Id, out l_currentBasket))
                                PasteImages(l_basket, l_currentBasket);
                    }
                    modified = true;
                }
                else if (RallazoRunningContext.Instance.DragNDropSource is List<string>)
                {
                    // Pasted file paths all go into the first selected basket, without the
                    // duplicate check that PasteImages applies.
                    List<string> imagesToPaste = RallazoRunningContext.Instance.DragNDropSource as List<string>;
                    RallazoBasket basket = l_selectedBaskets[0];
                    foreach (string file in imagesToPaste)
                        basket.Add(file);
                    modified = true;
                }
                if (modified)
                    OnBasketDataChanged(this, null);
            }
        }
        /// <summary>
        /// Appends the source files missing from the destination, keeping their order. For example,
        /// source {a, b} into destination {b} gives {b, a}.
        /// </summary>
        private void PasteImages(RallazoBasket basket_source, RallazoBasket basket_destination)
        {
            for (int i = 0; i < basket_source.Count; i++)
            {
                string l_file = basket_source[i];
                if (!basket_destination.Contains(l_file))
                    basket_destination.Add(l_file);
            }
        }
        #endregion

        #region Acquisition
        /// <summary>
        /// Offers the sequences matching the observation's process. A cancelled dialog or a
        /// sequence that is not an observation sequence ends here, the latter with a logged error.
        /// Images then arrive through ImageAdded if an acquisition window was opened.
        /// </summary>
        private void button_acquireSequence_Click(object sender, RoutedEventArgs e)
        {
            Window_SequenceSelector win_selector = new Window_SequenceSelector(this.Observation.Process.ProcessIdentifier);
            if (!win_selector.ShowDialog().Value)
                return;

            RallazoSequence_Observation sequence = win_selector.GetSelectedSequence() as RallazoSequence_Observation;
            if (sequence == null)
            {
                RallazoLogger.LogError(RallazoStrings.UC_Baskets_AcqSeq_BadType, LogLevel.Basic, true);
                return;
            }

            var win = WindowMain.ShowAcquisition(this);

            if (win != null)
            {
                AcqSource_SequenceObs l_source = new AcqSource_SequenceObs(sequence, Observation);
                l_source.OnObservationUpdated += new EventHandler(ImageAdded);
                win.SetAcqSource(l_source);
            }
        }

        /// <summary>
        /// Raised by the acquisition source, possibly off the UI thread, so it re-posts itself
        /// before notifying listeners and recolouring the list.
        /// </summary>
        private void ImageAdded(object sender, EventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(new Action(delegate () { ImageAdded(sender, e); }));
                return;
            }
            
            NotifyStatusChanged();
            Refresh();
        }
        #endregion
    }
}
