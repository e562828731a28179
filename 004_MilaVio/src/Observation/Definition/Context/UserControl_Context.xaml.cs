/*
 * A WPF user control for choosing the observer, site and instrument of a session context. It fills
 * three combo boxes from the shared running-context libraries and writes each choice back into the
 * context, which it holds as its DataContext. Refresh rebuilds the lists and reselects the
 * context's current items, adding an item to a list when the library lacks it. It paints a label
 * orange when that item's name is empty. Selection handlers may offer to keep an outgoing item
 * that is missing from its library, then replace it in the context, set DataChanged and raise
 * OnStatusChanged. Site and instrument edits made in the detail editors reach the context only
 * when their Set button is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MilaVio.Resources.Localization ;
using MilaVio.Device.Software;
using MilaVio.Common.Context;
using MilaVio.Common.Log;


namespace MilaVio.Observation.Definition.Context
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Context.xaml
    /// </summary>
    public partial class UserControl_Context : UserControl
    {

		#region attributes
		/// <summary>
		/// Raised by NotifyStatusChanged after a combo-box selection has replaced an item in the
		/// context, once Refresh has rebuilt the lists.
		/// </summary>
		public event System.EventHandler OnStatusChanged;
		public event System.EventHandler OnDataChanged;
		/// <summary>
		/// Backing flag for DataChanged; the property setter clears it again as soon as
		/// OnDataChanged has been raised, so it is normally false between calls.
		/// </summary>
		private bool m_DataChanged = false;

		/// <summary>
		/// Replaced in the constructor by the XAML-defined backgrounds, so that orange or coral
		/// highlighting can later be undone.
		/// </summary>
		System.Windows.Media.Brush m_default_label_background = System.Windows.Media.Brushes.Transparent;
        System.Windows.Media.Brush m_default_button_background = System.Windows.Media.Brushes.Transparent;
		#endregion


		#region properties

		/// <summary>
		/// Stored in DataContext so XAML bindings see the context; the getter returns null if
		/// DataContext holds any other type.
		/// </summary>
		public RallazoContext SessionContext
		{
			get
			{
				return this.DataContext as RallazoContext;
			}
			private set
			{
				this.DataContext = value;
			}
		}
		/// <summary>
		/// Assigning true fires OnDataChanged at once through ManageDataChanged and resets the
		/// flag.
		/// </summary>
		private bool DataChanged
		{
			get
			{
				return m_DataChanged;
			}
			set
			{
				m_DataChanged = value;
				ManageDataChanged();
			}
		}
        #endregion



        #region construction

        public UserControl_Context()
        {
			// The context is assigned before InitializeComponent, so bindings find a context when
			// the XAML loads.
			SessionContext = new RallazoContext();

			//INIT COMPONENT !
			InitializeComponent();

			LoadStrings();

            // Captured before Refresh runs, because Refresh may already paint labels orange.
            m_default_label_background = label_device.Background;
			m_default_button_background = button_siteSet.Background;
			Refresh();

			// Editors and their Set buttons start collapsed; the detail buttons toggle each pair
			// together.
			button_siteSet.Visibility = Visibility.Collapsed;
			button_instrument_set.Visibility = Visibility.Collapsed;

            ucSite.Visibility = Visibility.Collapsed;
            ucInstrument.Visibility = Visibility.Collapsed;
        }

		private void LoadStrings()
		{
			label_observer.Content = RallazoStrings.UCSessionContext_observer;
			label_site.Content = RallazoStrings.UCSessionContext_site;
			label_device.Content = RallazoStrings.UCSessionContext_device;

            button_siteDetail.Content = RallazoStrings.UCSessionContext_siteDetails;
            button_instrumentDetail.Content = RallazoStrings.UCSessionContext_deviceDetails;
            button_siteSet.Content = RallazoStrings.Camera_UCSettings_buttonSet;
			button_instrument_set.Content = RallazoStrings.Camera_UCSettings_buttonSet;
		}

		#endregion



		#region methods
		/// <summary>
		/// Clears all three lists first, so each Refresh rebuilds them from the libraries. With no
		/// device inventory, observers and sites are left empty too.
		/// </summary>
		private void InitFromLibrary()
		{
			this.combobox_observerName.Items.Clear();
            combobox_site.Items.Clear();
            combobox_instrument.Items.Clear() ;

            if (RallazoRunningContext.Instance.DeviceInventory == null)
                return;

			foreach (RallazoObserver observer in RallazoRunningContext.Instance.Observers.Observers)
			{
				combobox_observerName.Items.Add(observer);
			}

			foreach (KeyValuePair<string, RallazoSite> kvp in RallazoRunningContext.Instance.ObservationSites)
			{
				combobox_site.Items.Add(kvp.Value);
			}

			foreach (RallazoInstrument instrument in RallazoRunningContext.Instance.DeviceInventory.DicInstrument.Values)
            {
				combobox_instrument.Items.Add(instrument);
			}
		}

		private void NotifyStatusChanged()
		{
            // Refresh runs before the event, so handlers see rebuilt lists and label colours.
            Refresh();
            if (OnStatusChanged != null)
            {
                OnStatusChanged(this, new EventArgs());
            }
        }

		private void NotifyDataChanged()
		{
			if (OnDataChanged != null)
			{
				OnDataChanged(this, new EventArgs());
			}
		}

		/// <summary> to init, without copy </summary>
		public void SetSessionContext(RallazoContext p_inSource)
		{
			// A null source is ignored and the current context stays in place. Both Set buttons
			// are disabled because the editors have just been loaded from the context.
			if (p_inSource == null)
				return;

            SessionContext = p_inSource;
			ucInstrument.SetInstrument(SessionContext.Instrument);
			ucSite.SetSource(SessionContext.Site);
			button_siteSet.IsEnabled = false;
			button_instrument_set.IsEnabled = false;

			Refresh();
		}

		/// <summary> From library to UI</summary>
		public void Refresh()
		{
			// Skipped until the control is initialized and holds a RallazoContext.
			if (!this.IsInitialized || SessionContext == null)
            {
				return;
			}

			// Any exception, such as a null observer or site, is logged as a warning and skips the
			// remaining steps, which can leave later lists unselected.
			try
            {
                InitFromLibrary();
                bool bSelected = false ;

				// Because the item selected here equals the context's own item, the
				// SelectionChanged handlers fired by these assignments take no action.
				foreach (RallazoObserver item in combobox_observerName.Items)
				{
					if (SessionContext.Observer.IsEqual(item))
					{
						combobox_observerName.SelectedItem = item;
						bSelected = true ;
						break;
					}
				}
				if (!bSelected)
                {
					// Items.Add returns the new index. This keeps the context observer visible and
					// selected even when it is missing from the library.
					combobox_observerName.SelectedIndex = combobox_observerName.Items.Add(SessionContext.Observer);
				}
				if (SessionContext.Observer.Name.Length > 0)
				{
					label_observer.Background = m_default_label_background;
				}
                else
                {
					label_observer.Background = System.Windows.Media.Brushes.Orange;
				}
				// Delete is disabled with fewer than two entries, so a list never drops below one
				// item through the UI.
				if (combobox_observerName.Items.Count < 2)
				{
					button_observerDel.IsEnabled = false;
				}
                else
                {
					button_observerDel.IsEnabled = true;
				}

				bSelected = false;
				foreach (RallazoSite item in combobox_site.Items)
				{
					if (item.Equals(SessionContext.Site))
					{
						combobox_site.SelectedItem = item;
						bSelected = true ;
						break;
					}
				}
				// A context site with an empty name is not appended, so the site list can end up
				// with no selection.
				if (!bSelected && SessionContext.Site.Name.Length > 0)
				{
					combobox_site.SelectedIndex = combobox_site.Items.Add(SessionContext.Site);
				}

				if (SessionContext.Site.Name.Length > 0)
				{
					label_site.Background = m_default_label_background;
				}
				else
				{
					label_site.Background = Brushes.Orange;
				}
				if (combobox_site.Items.Count < 2)
				{
					button_siteDel.IsEnabled = false;
				}
				else
				{
					button_siteDel.IsEnabled = true;
				}

				bSelected = false;
				RallazoInstrument  _selectedIn;
				foreach (RallazoInstrument item in combobox_instrument.Items)
				{
					if (SessionContext.Instrument != null && item.Equals(SessionContext.Instrument))
					{
						combobox_instrument.SelectedItem = item;
						break;
					}
				}
				// Selection is read back rather than tracked with a flag. If no list item equalled
				// the context instrument, that instrument is appended and selected.
				_selectedIn = combobox_instrument.SelectedItem as RallazoInstrument;
                if (_selectedIn == null || !_selectedIn.Equals(SessionContext.Instrument))
                {
					combobox_instrument.SelectedIndex = combobox_instrument.Items.Add(SessionContext.Instrument);
				}

				// set UI on selected instrument
				if (combobox_instrument.SelectedItem != null)
				{
					// The editor gets a duplicate, so edits there leave the list item and the
					// context untouched until button_instrument_set is pressed.
					ucInstrument.SetInstrument(((RallazoInstrument)combobox_instrument.SelectedItem).Duplicate());
				}

				if (SessionContext.Instrument.Name.Length > 0)
				{
					label_device.Background = m_default_label_background;
				}
				else
				{
					label_device.Background = System.Windows.Media.Brushes.Orange;
				}
				if (combobox_instrument.Items.Count < 2)
				{
					button_instrumentDel.IsEnabled = false ;
				}
				else
				{
					button_instrumentDel.IsEnabled = true ;
				}

				
			}
			catch (Exception ex)
			{
				RallazoLogger.LogWarning("UserControl_Context initialisation error: " + ex.Message, LogLevel.Expert, false) ;
			}
		}

		/// <summary>
		/// Disables the whole control and shows the site editor; button_edit_Click re-enables it.
		/// </summary>
		public void SetPreviewMode()
		{
			this.IsEnabled = false;
			ucSite.Visibility = Visibility.Visible;
		}
		#endregion

		#region events
		private void button_siteAdd_Click(object sender, RoutedEventArgs e)
        {
            // Example: with three sites listed, the default name is the localized prefix followed
            // by 4.
            string str_set_default_name = RallazoStrings.UCSessionContext_newSiteName + (combobox_site.Items.Count + 1);
            Window_NewSite win_newsite = new Window_NewSite();
			win_newsite.Site.Name = str_set_default_name;

			// The nullable ShowDialog result is cast to bool. On OK, the lists are reloaded from
			// the libraries before the new site is selected.
			if ((bool)win_newsite.ShowDialog())
			{
				Refresh();
				combobox_site.SelectedItem = win_newsite.Site;
			}
		}

		private void button_siteDel_Click(object sender, RoutedEventArgs e)
		{
			// Requires more than one site, a selection and confirmation. Selection moves to the
			// previous entry: removing index 2 selects 1, and removing index 0 selects the new
			// first entry. This can switch the context site through the selection handler.
			if (combobox_site.Items.Count > 1 && combobox_site.SelectedItem != null && MessageBox.Show(RallazoStrings.UCSessionContext_confirmation, RallazoStrings.UCSessionContext_confirmationQuestion, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
			{
				int index_selection = combobox_site.SelectedIndex;

				((RallazoSite)combobox_site.SelectedItem).Delete();
				combobox_site.Items.RemoveAt(index_selection);

				// set index
				combobox_site.SelectedIndex = Math.Max(index_selection - 1, 0);
			}
		}

		private void button_observerAdd_Click(object sender, RoutedEventArgs e)
		{
			Window_NewObserver win_newob = new Window_NewObserver();
			if ((bool)win_newob.ShowDialog())
			{
				RallazoRunningContext.Instance.Observers.Add(win_newob.Observer);
				combobox_observerName.SelectedIndex = combobox_observerName.Items.Add(win_newob.Observer);
			}
		}

		private void button_observerDel_Click(object sender, RoutedEventArgs e)
		{
			// The observer is removed from both the library and the list. Selection then falls
			// back to the previous entry, as with sites.
			if (combobox_observerName.Items.Count > 1)
			{
				if (MessageBox.Show(RallazoStrings.UCSessionContext_confirmation, RallazoStrings.UCSessionContext_confirmationQuestion, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
				{
					RallazoObserver observer = (RallazoObserver)combobox_observerName.SelectedItem;
					RallazoRunningContext.Instance.Observers.Remove(observer);
					int index = combobox_observerName.SelectedIndex;
					combobox_observerName.Items.RemoveAt(index);
					combobox_observerName.SelectedIndex = Math.Max(index - 1, 0);
				}
			}
		}

		private void combobox_site_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only when a site different from the context's is selected, so programmatic
            // reselection of the current site does nothing.
            if (combobox_site.SelectedItem!= null && !SessionContext.Site.Equals((RallazoSite)combobox_site.SelectedItem))
            {
                // Library membership is checked by name. When the outgoing site is not found, the
                // user may cancel, which restores the old selection and leaves the context
                // unchanged.
                if (!RallazoRunningContext.Instance.ObservationSites.Exists(SessionContext.Site.Name))
                {
					Window_KeepContextItem _keepSite = new Window_KeepContextItem() ;
					_keepSite.Init(SessionContext.Site.Name, RallazoStrings.Win_KeepSite_WarningMessage, RallazoStrings.Win_KeepSite_SaveOld);

					if (_keepSite.ShowDialog().Value == false)
					{
						combobox_site.SelectedItem = SessionContext.Site;
						return;
					}
					if (_keepSite.checkbox_save_old_user.IsChecked == true)
					{
						// Stores the outgoing site in the library under its name.
						RallazoRunningContext.Instance.ObservationSites[SessionContext.Site.Name] = SessionContext.Site ;
					}
                }
                

				// The context takes the list object itself, while the editor gets a duplicate to
				// work on.
				SessionContext.Site = (RallazoSite)combobox_site.SelectedItem;
				ucSite.SetSource(SessionContext.Site.Duplicate());
				// OnDataChanged is raised here; NotifyStatusChanged then refreshes the lists and
				// raises OnStatusChanged.
				DataChanged = true;
				NotifyStatusChanged();
			}
		}

		private void combobox_observerName_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (combobox_observerName.SelectedItem != null && !SessionContext.Observer.IsEqual((RallazoObserver)combobox_observerName.SelectedItem))
			{
				// Observer membership uses Contains on the library, unlike sites and instruments,
				// which are looked up by name.
				if (!RallazoRunningContext.Instance.Observers.Contains(SessionContext.Observer))
				{
					Window_KeepContextItem _keepObserver = new Window_KeepContextItem() ;
					_keepObserver.Init(SessionContext.Observer.Name, RallazoStrings.Win_KeepObserver_WarningMessage, RallazoStrings.Win_KeepObserver_SaveOld);
					if (_keepObserver.ShowDialog().Value == false)
                    {
						combobox_observerName.SelectedItem = SessionContext.Observer ;
						return;
					}
					if (_keepObserver.checkbox_save_old_user.IsChecked == true)
                    {
						RallazoRunningContext.Instance.Observers.Add(SessionContext.Observer);
					}
				}
				SessionContext.Observer = combobox_observerName.SelectedItem as RallazoObserver;
				DataChanged = true;
				NotifyStatusChanged();
			}
		}

		private void combobox_instrument_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A context without an instrument counts as different, and the keep dialog is skipped
			// for it.
			if (combobox_instrument.SelectedItem != null && (SessionContext.Instrument == null || !SessionContext.Instrument.Equals((RallazoInstrument)combobox_instrument.SelectedItem)))
			{
				// Instruments are looked up by name in the inventory dictionary; a kept instrument
				// is stored through SetInstrument.
				if (SessionContext.Instrument != null && !RallazoRunningContext.Instance.DeviceInventory.DicInstrument.ContainsKey(SessionContext.Instrument.Name))
				{
					Window_KeepContextItem _keepInstrument = new Window_KeepContextItem() ;
					_keepInstrument.Init(SessionContext.Instrument.Name, RallazoStrings.Win_KeepInstrument_WarningMessage, RallazoStrings.Win_KeepInstrument_SaveOld);
					if (_keepInstrument.ShowDialog().Value == false)
					{
						combobox_instrument.SelectedItem = SessionContext.Instrument ;
						return;
					}
					if (_keepInstrument.checkbox_save_old_user.IsChecked == true)
					{
						RallazoRunningContext.Instance.DeviceInventory.SetInstrument(SessionContext.Instrument) ;
					}
				}
				SessionContext.Instrument = ((RallazoInstrument)combobox_instrument.SelectedItem);
				ucInstrument.SetInstrument(SessionContext.Instrument.Duplicate());
				DataChanged = true;
				NotifyStatusChanged();
			}
		}

		private void button_edit_Click(object sender, RoutedEventArgs e)
		{
			this.IsEnabled = true;
		}

		private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Hiding flushes any pending data change. Showing re-applies the same context object,
			// which reloads both editors and all lists.
			if (!this.IsVisible)
			{
				ManageDataChanged();
			}
            else
            {
				SetSessionContext(SessionContext); // Might be change in main product, so synchronize before you reinject
			}
		}

		private void button_instrumentAdd_Click(object sender, RoutedEventArgs e)
		{
			Window_NewInstrument win_newInstrument = new Window_NewInstrument() ;
			// The new instrument always enters the list and is selected, which fires the selection
			// handler and makes it the context instrument. It reaches the inventory only if one
			// exists.
			if ((bool)win_newInstrument.ShowDialog())
			{
				RallazoInstrument newinstrument = win_newInstrument.GetInstrument() ;
				if (RallazoRunningContext.Instance.DeviceInventory != null)
					RallazoRunningContext.Instance.DeviceInventory.SetInstrument(newinstrument);
				combobox_instrument.SelectedIndex = combobox_instrument.Items.Add(newinstrument);
			}
		}

		private void button_instrumentDel_Click(object sender, RoutedEventArgs e)
		{
			// At least one instrument is always kept. The list entry is removed only when the
			// inventory reports a successful removal.
			if (combobox_instrument.Items.Count <= 1)
				return;

			RallazoInstrument  delIn = (RallazoInstrument)combobox_instrument.SelectedItem;
			if (RallazoRunningContext.Instance.DeviceInventory.Remove(delIn))
			{
				int index_selection = combobox_instrument.SelectedIndex;
				combobox_instrument.Items.RemoveAt(index_selection);

				// set index
				if (index_selection <= combobox_instrument.Items.Count)
                {
					combobox_instrument.SelectedIndex = Math.Max(index_selection - 1, 0);
				}
            }
		}

		/// <summary>
		/// The flag is cleared after notifying, so one change raises OnDataChanged only once.
		/// </summary>
		private void ManageDataChanged()
		{
			if (m_DataChanged)
			{
				NotifyDataChanged();
				m_DataChanged = false;
			}
		}
		/// <summary>
		/// An edit in the site editor highlights and enables Set, marking edits that have not yet
		/// reached the context.
		/// </summary>
		private void ucSite_OnDataUpdated(object sender, EventArgs e)
		{
			button_siteSet.Background = System.Windows.Media.Brushes.LightCoral;
			button_siteSet.IsEnabled = true;
		}

		private void ucInstrument_OnDataUpdated(object sender, EventArgs e)
		{
			button_instrument_set.Background = System.Windows.Media.Brushes.LightCoral;
			button_instrument_set.IsEnabled = true;
		}
		private void button_siteDetail_Click(object sender, RoutedEventArgs e)
		{
			// The editor and its Set button share one visibility, flipped between Visible and
			// Collapsed.
			button_siteSet.Visibility = ucSite.Visibility = (ucSite.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
		}

		private void button_instrumentDetail_Click(object sender, RoutedEventArgs e)
		{
			button_instrument_set.Visibility = ucInstrument.Visibility = (ucInstrument.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
		}

		/// <summary>
		/// Copies a duplicate of the edited site into the context, so later editor edits need
		/// another Set. Setting DataChanged raises OnDataChanged; the site list is not refreshed.
		/// </summary>
		private void button_siteSet_Click(object sender, RoutedEventArgs e)
		{
			this.button_siteSet.IsEnabled = false;
			button_siteSet.Background = m_default_button_background;
			SessionContext.Site = ucSite.Site.Duplicate();
			DataChanged = true;
		}

		private void button_instrument_set_Click(object sender, RoutedEventArgs e)
		{
			// Mirrors the site Set: the context receives a duplicate of the edited instrument and
			// OnDataChanged is raised.
			this.button_instrument_set.IsEnabled = false;
			button_instrument_set.Background = m_default_button_background;
			SessionContext.Instrument = ucInstrument.Instrument.Duplicate();
			DataChanged = true;
		}

		#endregion
	}
}
