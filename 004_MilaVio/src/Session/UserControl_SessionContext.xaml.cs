/*
 * Edits the context and data reduction process of a session through nested controls: a context
 * editor, a process selector, a parameter editor and a list of required devices. SetSessionContext
 * hands the model to these controls and fills the selector. Refresh redraws them and rebuilds the
 * device list from the disk acquisition sequence item of the shared running context. Changes from
 * the children are passed up as OnStatusChanged, which also refreshes this control, or as
 * OnDataChanged. Devices are reselected through a dialog, and the list is redrawn when the shared
 * device dictionary reports a change.
 */
#region using ...

using MilaVio.Common;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Device;
using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Process;
using MilaVio.Sequence;
using MilaVio.Sequence.Disk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#endregion using ...

namespace MilaVio.Session
{
    /// <summary>
    /// Logique d'interaction pour UserControl_SessionContext.xaml
    /// </summary>
  
    public partial class UserControl_SessionContext : UserControl
    {
        #region properties
        // Session
        public RallazoContext SessionContext
        {
            // The context is held as the WPF DataContext, so bindings in the XAML read from it.
            get { return (RallazoContext)this.DataContext; }
            set { this.DataContext = value; }
        }

        // process
        bool m_DataChanged;
        /// <summary>
        /// Setting any value, true or false, raises OnDataChanged at once and then clears the flag,
        /// so it never stays true between calls.
        /// </summary>
        bool DataChanged
        {
            get { return this.m_DataChanged; }
            set { this.m_DataChanged = value; this.ManageDataChanged(); }
        }

        /// <summary>
        /// Before initialization the value is only stored and Refresh applies it later. Hidden
        /// keeps the label's layout space instead of collapsing it.
        /// </summary>
        public bool ShowTitle
        {
            get { return this.m_showTitle; }
            set
            {
                this.m_showTitle = value;
                if (this.IsInitialized)
                {
                    if (value)
                    {
                        this.label_title.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.label_title.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        Brush m_brush_default_label_background;
        #endregion properties

        #region events

        /// <summary>
        /// Notify the parent Window that something changed in the context title's status (e.g. it's 'defined')
        /// </summary>
        public event EventHandler OnStatusChanged;

        /// <summary>
        /// Notify the parent Window that something changed in the contents of this Control
        /// </summary>
        public event EventHandler OnDataChanged;

        #endregion events

        #region Contructor and Initialization
        public UserControl_SessionContext()
        {
            // Assigned before InitializeComponent so that bindings created while the XAML loads
            // already find a context.
            this.SessionContext = new RallazoContext();
            this.InitializeComponent();
            this.LoadStrings();

            // local needed event registration
          	this.ucDataReductionProcess.ParamsChanged += this.OnProcessParametersChanged;
            this.ucContext.OnStatusChanged += this.ucContext_OnStatusChanged;
            this.ucContext.OnDataChanged += this.ucContext_OnDataChanged;
            this.ucProcessSelector.ProcessChanged += this.ucProcessSelector_ProcessChanged;
            // The device dictionary belongs to the shared running context, so a device change made
            // anywhere redraws this control's list.
            RallazoRunningContext.Instance.SOURCE_ACQ_ITEM_DISK.SEQUENCE_ITEM.DicDeviceParams.OnChanged += this.OnDeviceListChanged;

            // Background brush of the title label as set in the XAML, kept before anything changes
            // it.
            this.m_brush_default_label_background = this.label_title.Background;
        }

        /// <summary>
        /// Load the localized strings of the control
        /// </summary>
        private void LoadStrings()
        {
            this.label_title.Content = MilaVio.Resources.Localization.RallazoStrings.UCSessionContext_title;
            this.label_only_for_new_observation.Content = MilaVio.Resources.Localization.RallazoStrings.UCSessionContext_OnlyForNewObservation;
            this.expander_processDetails.Header = MilaVio.Resources.Localization.RallazoStrings.UCSessionContext_deviceDetails;

        }

        /// <summary>
        /// User control initialization routine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            
        }


        #endregion

        #region events management


        /// <summary>
        /// Refreshes before raising the event so that handlers see an up-to-date display.
        /// </summary>
        private void NotifyStatusChanged()
        {
            this.Refresh();
            // notify nested window of modifications
            if (this.OnStatusChanged != null)
            {
                this.OnStatusChanged(this, new EventArgs());
            }
        }


        private void NotifyDataChanged()
        {
            // notify nested window of modifications
            if (this.OnDataChanged != null)
            {
                this.OnDataChanged(this, new EventArgs());
            }
        }


        #endregion events management
        #region UI update
        /// <summary>
        /// Controller method - Sets the model to be managed by this controller
        /// </summary>
        /// <param name="p_inSource"></param>
        public void SetSessionContext(RallazoContext p_inSource, MilaVio.Observation.Process.ObsProcessDefinition process_definition)
        {
            // A null context is ignored, and any exception during setup is swallowed, leaving the
            // control in whatever state it reached. The selector gets every process in the
            // inventory except image color ones, which appear only at Expert log level; with no
            // inventory the selector is left as it was.
            try
            {
                if (p_inSource != null)
                {
                    this.SessionContext = p_inSource;
                    this.ProcessDefinition = process_definition;
          

                    this.ucContext.SetSessionContext(this.SessionContext);
                   
                    this.ucDataReductionProcess.SetContext(this.ProcessDefinition);
                    // update process selector
                    List<ObsProcessDefinition> allowedProcess = new List<ObsProcessDefinition>();
                    if (RallazoRunningContext.Instance.ProcessInventory != null)
                    {
                        foreach (ProcessReference p in RallazoRunningContext.Instance.ProcessInventory.DicProcess.Values)
                        {
                            if((RallazoConfig.INSTANCE.LogLevel == LogLevel.Expert)
                                || (p.Definition.ID.Type != ERallazoProcessType.ImageColor)
                                )
                                allowedProcess.Add(p.Definition);
                        }
                        this.ucProcessSelector.SetProcesses(allowedProcess.ToArray());
                    }

                    Refresh();
                }
            }
            catch ( Exception )
            {
                return;
            }
        }


        /// <summary>
        /// Does nothing before initialization or without a context. The device list is cleared and
        /// refilled each time; each item shows the device name and carries its identifier as
        /// DataContext.
        /// </summary>
        private void Refresh()
        {
            if (! this.IsInitialized )
                return;

            this.ShowTitle = this.m_showTitle;

            if (this.SessionContext == null)
                return;

            this.ucContext.Refresh();
         
            // refresh process section
            this.ucProcessSelector.DefaultProcess = this.ProcessDefinition.ID;

            // Refresh device list display
            AcqSource_ItemDisk acqSource = RallazoRunningContext.Instance.SOURCE_ACQ_ITEM_DISK;

            this.listview_required_devices.Items.Clear();
            foreach ( DeviceIdentifier id in acqSource.SEQUENCE_ITEM.DicDeviceParams.GetDeviceList() )
            {
                this.listview_required_devices.Items.Add( new ListViewItem() { Content= id.Name() ,DataContext = id});
            }
        }

        #endregion UI update
        #region UI events
        
        /// <summary>
        /// Sets the control in preview mode (disabled)
        /// </summary>
        public void SetPreviewMode()
        {
            this.IsEnabled = false;;
        }

        private void button_edit_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = true;
        }

        /// <summary>
        /// Called when the "visibility" property  is listened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the control raises OnDataChanged whether or not anything changed.
            if (!this.IsVisible)
            {
                // handled when the user control is not visible anymore
                // (header "text changed" property if available is not supported yet in this version of the .Net framework)
                this.ManageDataChanged();
            }
        }

        private void ManageDataChanged()
        {
            this.NotifyDataChanged();
            this.m_DataChanged = false;
        }

        private void ucContext_OnStatusChanged(object sender, EventArgs e)
        {
            this.NotifyStatusChanged();
        }

        /// <summary>
        /// A data change in the context editor refreshes the whole control before it is passed on.
        /// </summary>
        private void ucContext_OnDataChanged(object sender, EventArgs e)
        {
            this.Refresh();
            this.NotifyDataChanged();
        }


        #endregion UI events

        #region information

        /// <summary>
        /// Starts as an empty definition so that Refresh can read its ID before SetSessionContext
        /// provides one.
        /// </summary>
        public ObsProcessDefinition ProcessDefinition { get; set; } = new ObsProcessDefinition();

        #endregion information

        #region process management

        /// <summary>
        /// Parameter edits go through DataChanged, which raises OnDataChanged at once.
        /// </summary>
        private void OnProcessParametersChanged(object sender, EventArgs e)
        {
            this.DataChanged = true;
        }

        private bool m_showTitle = true;

        #endregion process management

        /// <summary>
        /// Ignores null and a definition equal (by ==) to the current one, so reselecting raises no
        /// events. A new choice goes to the parameter editor, raises OnDataChanged through
        /// DataChanged, then refreshes and raises OnStatusChanged.
        /// </summary>
        private void ucProcessSelector_ProcessChanged(object sender, ObsProcessDefinition process_definition)
        {
            if (process_definition == null )
                return;

            if (this.ProcessDefinition == process_definition)
                return;

            this.ProcessDefinition = process_definition;
            this.ucDataReductionProcess.SetContext(this.ProcessDefinition);
            this.DataChanged = true;

            this.NotifyStatusChanged();
        }

        /// <summary>
        /// Opens the device list dialog on the current devices and, when confirmed, writes the
        /// selection back to the shared dictionary. The list view is not touched here; it is
        /// redrawn only through OnDeviceListChanged, when the dictionary raises OnChanged.
        /// </summary>
        private void button_select_device_Click(object sender, RoutedEventArgs e)
        {
            RallazoRunningContext context = RallazoRunningContext.Instance;
            SequenceItem seq = context.SOURCE_ACQ_ITEM_DISK.SEQUENCE_ITEM;
            DevicesParametersDictionary param = seq.DicDeviceParams;
            Window_deviceList window = new Window_deviceList(param.GetDeviceList());
            if ((bool)window.ShowDialog())
            {
                List<DeviceIdentifier> outList = window.GetSelectedList();
                param.UpdateDeviceIds(outList);
            }
        }

        private void OnDeviceListChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }

    }
}
