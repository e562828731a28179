/*
 * Hosts the acquisition panel: a source-specific editor, a sequence item editor, a device status
 * view, and a start/stop button, with a preview tab at index 0 and an acquire tab. SetAcqSource
 * builds the editor for the chosen IAcqSource. Edits flow back through OnAcqSourceValueChanged,
 * which also publishes camera parameters to the running context. Starting asks the source for a
 * runner, runs it asynchronously and polls its progress on a 200 ms timer. The runner's finish
 * event, or an Available status from AcquisitionEvent, returns the controls to idle, and callbacks
 * from other threads are re-posted to the Dispatcher first.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Device;
using MilaVio.Resources.Localization;
using MilaVio.Sequence.Observation;
using MilaVio.Img;
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Sequence;
using MilaVio.Device.Camera;
using System.Windows.Threading;
using System.Timers;

namespace MilaVio.Acquisition
{
    /// <summary>
    /// Logique d'interaction pour AcqController.xaml
    /// </summary>
    public partial class UserControl_AcqController : UserControl
    {
        /// <summary>
        /// Set through SetAcqSource. The device, source-modified and start handlers dereference it
        /// without a null check, so they assume a source has been set.
        /// </summary>
        public IAcqSource CURRENT_ACQSOURCE { get; set; }
        IAcqSource_UserControl UC_ACQSOURCE { get; set; }
        public event EventHandler OnAcqSourceDataUpdated;
        public event EventHandler OnAcqStart;
        public event EventHandler OnAcqEnd;

        /// <summary>
        /// Obtained from the source on each start and kept after the run ends, so the timer tick
        /// only tests it for null, not for a live run.
        /// </summary>
        public IAcqSource_Runner CURRENT_ACQRUNNER { get; set; }
        DateTime m_dtStartup;

        /// <summary>
        /// No synchronizing object is set, so Elapsed is raised on a thread-pool thread; its
        /// handler therefore checks dispatcher access.
        /// </summary>
        System.Timers.Timer m_timerRunStatusUpdate = new System.Timers.Timer(200);

        public UserControl_AcqController()
        {
            InitializeComponent();
            LoadStrings();
        }

        void LoadStrings()
        {
            button_selectDevice.Content = RallazoStrings.UC_AcqCtrl_SelectDev;
            tabItem_acquire.Header = RallazoStrings.UC_AcqCtrl_Acquire;

            tabitem_preview.Header = RallazoStrings.UC_AcqCtrl_Preview;
            checkbox_loop.Content = RallazoStrings.UC_AcqCtrl_Loop;
        }

        /// <summary>
        /// Subscribes to the child controls, the device context and AcquisitionEvent. The direct
        /// OnDeviceChanged call sets the Go button once for Camera1 without waiting for a device
        /// event. AutoReset keeps the timer firing every 200 ms until it is stopped.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            ucSeqItem.ShowDeviceLabel = false;
            ucSeqItem.ShowDefineCheckBox = false;
            ucSeqItem.ShowDeviceSelection = false;
            ucSeqItem.OnDeviceChanged += OnRequiredDeviceChanged;
            ucSeqItem.OnParamChanged += OnSequenceItemParamChanged;
            ucButtonGo.Start += ucButtonGo_Start;
            ucButtonGo.Stop += ucButtonGo_Stop;

            RallazoDeviceContext.Instance.OnNewDevice += OnDeviceChanged;
            OnDeviceChanged(this, DeviceIdentifier.Camera1);

            AcquisitionEvent.Instance.StatusChanged += OnAcquisitionStatusChanged;

            m_timerRunStatusUpdate.AutoReset = true;
            m_timerRunStatusUpdate.Elapsed += OnTimerRefreshAcqStatus;
        }

       
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshGoButton();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ucButtonGo.IsChecked == true)
            {
                ucButtonGo.IsChecked = false;
            }
        }

        void OnRequiredDeviceChanged(object source, EventArgs e)
        {
            CURRENT_ACQSOURCE.Save();
            ucDeviceStatus.UpdateUI();
            RefreshGoButton();
        }

        void OnSequenceItemParamChanged(object source, IDeviceParams device_parameters)
        {
            OnAcqSourceValueChanged();
        }

        /// <summary>
        /// The editor's DataContext must hold a SequenceItem: the as cast yields null otherwise,
        /// and the next line reads its DicDeviceParams. When the item carries Camera1 parameters,
        /// they replace the running context's camera parameters and are saved.
        /// </summary>
        void OnAcqSourceValueChanged()
        {
            UC_ACQSOURCE.SelectedItem = ucSeqItem.DataContext as SequenceItem;

            if (UC_ACQSOURCE.SelectedItem.DicDeviceParams.ContainsKey(DeviceIdentifier.Camera1))
            {
                RallazoRunningContext.Instance.PARAMS_CAMERA = UC_ACQSOURCE.SelectedItem.DicDeviceParams[DeviceIdentifier.Camera1] as CameraParams;
                RallazoRunningContext.Instance.SaveCameraParams();
            }

            RefreshGoButton();
        }

        void OnDeviceChanged(object source, DeviceIdentifier e)
        {
            RefreshGoButton();
        }

        /// <summary>
        /// Can be called from any thread, so the comparison runs on the Dispatcher. It refreshes
        /// only when the button's enabled state differs from the reported accessibility. Even then,
        /// the new state comes from CanRun, not from args.Accessible.
        /// </summary>
        public void AcquisitionAvailabilityChanged(object sender, AccessEventArgs args)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        if (ucButtonGo.IsEnabled != args.Accessible)
                        {
                            RefreshGoButton();
                        }
                    }));
        }

        /// <summary>
        /// Only Available is acted on: the button is unchecked and polling stops, on the UI thread.
        /// Busy and every other status leave the controls as they are.
        /// </summary>
        private void OnAcquisitionStatusChanged(object sender, AcqStatusEventArgs args)
        {
            if (args.m_status == AcquisitionStatus.Available)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                    delegate ()
                    {
                        ucButtonGo.IsChecked = false;
                        ucButtonGo.Uncheck();

                        m_timerRunStatusUpdate.Stop();
                    }));
            }
        }

        /// <summary>
        /// The null test runs on the timer thread. Each tick that passes it is re-posted and
        /// re-enters on the UI thread, where CheckAccess succeeds.
        /// </summary>
        private void OnTimerRefreshAcqStatus(object sender, ElapsedEventArgs args)
        {
            if (CURRENT_ACQRUNNER == null) return;

            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(new Action(delegate { OnTimerRefreshAcqStatus(sender, args); }));
                return;
            }

            ucButtonGo.UpdateAcq();
        }

        /// <summary>
        /// Does nothing before initialization or when no source is set. Otherwise the button is
        /// enabled exactly when the source reports that it can run. It marshals first, because some
        /// callers are background events.
        /// </summary>
        void RefreshGoButton()
        {
            if (IsInitialized) //initialized only
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.InvokeAsync(new Action(delegate { RefreshGoButton(); }));
                    return;
                }

                if (CURRENT_ACQSOURCE != null)
                {
                    ucButtonGo.IsEnabled = CURRENT_ACQSOURCE.CanRun();
                }
            }
        }

        #region acquisition source

        void NotifyOnAcqSourceDataUpdated()
        {
            if (OnAcqSourceDataUpdated != null)
                OnAcqSourceDataUpdated(this, new EventArgs());
        }

        private void OnChildDataChanged(object sender, EventArgs e)
        {
            NotifyOnAcqSourceDataUpdated();
        }

        /// <summary>
        /// Setting an equal source returns early and keeps the existing editor. For a non-null
        /// source, the editor type must implement IAcqSource_UserControl and have a parameterless
        /// constructor. The sequence editor is rebound only when the new editor exposes a selected
        /// item; otherwise it keeps its previous binding.
        /// </summary>
        public void SetAcqSource(IAcqSource p_seqLink)
        {
            if (CURRENT_ACQSOURCE != null && CURRENT_ACQSOURCE.Equals(p_seqLink))
            {
                return;
            }

            // A null source hides the device selection button.
            button_selectDevice.Visibility = p_seqLink != null && p_seqLink.CanSelectDevice ? Visibility.Visible : Visibility.Collapsed;

            CURRENT_ACQSOURCE = p_seqLink;

            if (CURRENT_ACQSOURCE != null)
            {
                Type type = CURRENT_ACQSOURCE.GetUserControlType();
                UC_ACQSOURCE = (IAcqSource_UserControl)Activator.CreateInstance(type);

                UC_ACQSOURCE.OnSourceModified += OnAcqSourceModified;

                UC_ACQSOURCE.DataContext = CURRENT_ACQSOURCE;
                uc_source.Content = UC_ACQSOURCE;

                if (UC_ACQSOURCE.SelectedItem != null)
                {
                    ucSeqItem.DataContext = UC_ACQSOURCE.SelectedItem;
                }
            }

            ucDeviceStatus.SetSource(CURRENT_ACQSOURCE);

            RefreshGoButton();
        }

        /// <summary>
        /// Rebinds the sequence editor before calling OnAcqSourceValueChanged, which reads the item
        /// back from that DataContext.
        /// </summary>
        private void OnAcqSourceModified(object sender, EventArgs e)
        {
            ucSeqItem.DataContext = UC_ACQSOURCE.SelectedItem;
            CURRENT_ACQSOURCE.Save();
            OnAcqSourceValueChanged();
        }

        #endregion
  

        #region acquisition

        //stop button
        private void ucButtonGo_Stop(object sender, RoutedEventArgs e)
        {            
            // In preview mode the run stops at once without asking. Otherwise a dialog asks how to
            // interrupt, and a stop is requested only when the dialog is confirmed and the run has
            // not finished meanwhile. A deferred stop disables the button until OnRunFinished
            // refreshes it.
            if (CURRENT_ACQRUNNER != null)
            {
                if (CURRENT_ACQSOURCE.PREVIEW_MODE.ACTIVATED)
                {
                    CURRENT_ACQRUNNER.RequestStop(true);
                }
                else
                {
                    // cancel
                    Window_InterruptAcquisition win = new Window_InterruptAcquisition();
                    win.SetObsoleteEvent(ref OnAcqEnd);
                    bool? r = win.ShowDialog();
                    if (r.HasValue && r.Value && !CURRENT_ACQRUNNER.PROGRESS_STATUS.IsFinished)
                    {
                        CURRENT_ACQRUNNER.RequestStop(win.InterruptNow);
                        if (!win.InterruptNow)
                        {
                            ucButtonGo.IsEnabled = false;
                        }
                    }
                }
            }
        }

        private void ucButtonPreview_Start(object sender, RoutedEventArgs e)
        {
        }

        //start button
        private void ucButtonGo_Start(object sender, RoutedEventArgs e)
        {
            // A source that cannot run only unchecks the button, returning before any control is
            // disabled. Otherwise the editors are locked and OnAcqStart is raised before the
            // runner exists. The loop and preview flags are then copied into the source before
            // StartAcq reads LOOPACTIVED and the run begins. The timer starts after Run_Async.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(new Action(delegate { ucButtonGo_Start(sender, e); }));
                return;
            }

            if (!CURRENT_ACQSOURCE.CanRun())
            {
                ucButtonGo.Uncheck();
                return;
            }

            ucDeviceStatus.IsEnabled = ucSeqItem.IsEnabled = tabcontrol_acq.IsEnabled = button_selectDevice.IsEnabled = false;

            if (OnAcqStart != null)
            {
                OnAcqStart(sender, e);
            }

            CURRENT_ACQRUNNER = CURRENT_ACQSOURCE.GetRunner();
            CURRENT_ACQRUNNER.SOURCE = CURRENT_ACQSOURCE;
            // Called with null arguments to copy the current checkbox state, because the loop flag
            // is otherwise written only on click.
            checkbox_loop_Click(this, null);

            // En attendant que ça ne soit complètement intégré dans l'accès aux protocoles d'acquisition.
            // correction d'un problème d'oubli de mise à jour d'un activ ou non d'un mode "preview".
            CURRENT_ACQSOURCE.PREVIEW_MODE.ACTIVATED = tabcontrol_acq.SelectedIndex == 0;

            CURRENT_ACQRUNNER.OnRunFinished += OnRunFinished;
            CURRENT_ACQRUNNER.OnRunProgress += OnRunInProgress;
            m_dtStartup = DateTime.Now;

            ucButtonGo.StartAcq(CURRENT_ACQSOURCE.PREVIEW_MODE.LOOPACTIVED);
            CURRENT_ACQRUNNER.Run_Async();

            m_timerRunStatusUpdate.Start();

            tabItem_acquire.IsEnabled = false;
        }

        /// <summary>
        /// Restores on the UI thread everything the start handler disabled. It stops polling before
        /// raising OnAcqEnd with the runner's result arguments.
        /// </summary>
        void OnRunFinished(object sender, AcqResultEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(new Action(delegate { OnRunFinished(sender, e); }));
                return;
            }

            RefreshGoButton();
            ucButtonGo.Uncheck();
            
            m_timerRunStatusUpdate.Stop();

            tabItem_acquire.IsEnabled = true;
            ucDeviceStatus.IsEnabled = ucSeqItem.IsEnabled = tabcontrol_acq.IsEnabled = button_selectDevice.IsEnabled = true;

            if (OnAcqEnd != null)
            {
                OnAcqEnd(sender, e);
            }
        }

        /// <summary>
        /// Progress pushed by the runner complements the timer, which calls UpdateAcq without a
        /// status.
        /// </summary>
        void OnRunInProgress(object sender, AcqProgressStatusEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(new Action(delegate { OnRunInProgress(sender, e); }));
                return;
            }

            ucButtonGo.UpdateAcq(e.PROGRESS_STATUS);
        }

        private void ucButtonPreview_Stop(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        #region preview_mode

        private void button_selectDevice_Click(object sender, RoutedEventArgs e)
        {
            ucSeqItem.ucDevicesSettings.AddRemoveDevice();
        }

        /// <summary>
        /// Index 0 is the preview tab. The flag is written into the source, then the button and the
        /// devices editor's preview mode follow it. The handler is ignored while no source is set.
        /// </summary>
        private void tabcontrol_acq_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CURRENT_ACQSOURCE == null)
            {
                return;
            }

            CURRENT_ACQSOURCE.PREVIEW_MODE.ACTIVATED = tabcontrol_acq.SelectedIndex == 0;

            RefreshGoButton();
            ucSeqItem.ucDevicesSettings.PreviewMode = CURRENT_ACQSOURCE.PREVIEW_MODE.ACTIVATED;
        }

        /// <summary>
        /// IsChecked is read with .Value, so the checkbox must not be in its indeterminate state.
        /// </summary>
        private void checkbox_loop_Click(object sender, RoutedEventArgs e)
        {
            if (CURRENT_ACQSOURCE == null)
            {
                return;
            }

            CURRENT_ACQSOURCE.PREVIEW_MODE.LOOP = checkbox_loop.IsChecked.Value;
        }

        #endregion
    }
}
