/*
 * WPF panel for one observation, with a title bar and sections for definition, images, process and
 * results. Each section is a child control that receives the observation or its process from the
 * shared UiContext. Status changes from any child colour the title and section headers by status
 * and pass a data-changed notice up through Commons. Definition edits can change the extraction
 * parameters, which resets the process, saves the observation and refreshes every section.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Observation.Basket;

using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Definition;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation
{
    /// <summary>
    /// Interaction logic for UserControl_observation.xaml
    /// </summary>
    public partial class UserControl_observation : UserControl, IUiObsCommons
    {
        UcCommons m_commons;
        /// <summary>
        /// The setter keeps this control's own Commons object, which holds the update callback, and
        /// copies only Viewer into it. The images, process and result children are given the passed
        /// object itself.
        /// </summary>
        public UcCommons Commons
        {
            get { return m_commons; }
            set { m_commons.Viewer = value.Viewer; uc_images.Commons = uc_process.Commons = uc_result.Commons = value; }
        }

        /// <summary>
        /// Read through Commons, so it is null until SetContext has provided a UiContext that has
        /// an observation.
        /// </summary>
        RallazoObservation Observation => Commons.UiContext.Observation;

        public event EventHandler OnNameChange;

        public UserControl_observation()
        {
            // OnObservationUpdated is passed in as the callback, which returns updates from the
            // shared Commons to this panel.
            m_commons = new UcCommons(new AccessEventHandler(OnObservationUpdated));

            // status update
            InitializeComponent();
            LoadStrings();

            uc_process.Commons.DataChanged += OnChildStatusChanged;
            uc_definition.StatusChanged += OnChildStatusChanged;
            uc_images.OnStatusChanged   += OnChildStatusChanged;
            uc_process.Commons.DataChanged += OnChildStatusChanged;
            uc_result.Commons.DataChanged  += OnChildStatusChanged;

            uc_definition.DefinitionChanged += OnDefinitionChanged;
            uc_definition.ResetProcess      += OnResetProcess;
        }

        private void LoadStrings()
        {
            label_obs.Content = RallazoStrings.UCObservation_title;
            button_changeTitle.Content = RallazoStrings.UCObservation_rename;
            button_export.Content = RallazoStrings.UCObservation_export;
            uc_definitionHeader.HeaderText = RallazoStrings.UCObservation_definition;
            uc_imagesHeader.HeaderText     = RallazoStrings.UCObservation_Images;
            uc_processHeader.HeaderText    = RallazoStrings.UCObservation_process;
            uc_outputHeader.HeaderText     = RallazoStrings.UCObservation_output;
        }

        public void SetPreviewMode()
        {
            button_changeTitle.IsEnabled = false;
            uc_images.SetPreviewMode();
            uc_definition.SetPreviewMode();
        }

        private void NotifyStatusChanged()
        {
            this.UpdateUiColor();
            Commons.NotifyDataChanged(null);
        }

        /// <summary>
        /// May be called from any thread; off the UI thread it queues itself on the dispatcher and
        /// returns. The definition header shows the worse of the object and context statuses. The
        /// output header always shows NotApplicable.
        /// </summary>
        private void UpdateUiColor()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => this.UpdateUiColor());
                return;
            }


            if (!this.IsInitialized || Observation == null)
                return;

            // display color according to the status...
            var status_data    = Observation.GetStatus_SourceData();
            var definition_status = uc_definition.OBSERVATION.ObsObject.Status;
            if (uc_definition.OBSERVATION.Context.Status > definition_status)
                definition_status = uc_definition.OBSERVATION.Context.Status;

            dockpanel_title      .Background = RallazoStatus.GetBrush(status_data, true);
            uc_definitionHeader.HeaderBackground  = RallazoStatus.GetBrush(definition_status, false);
            uc_processHeader   .HeaderBackground = RallazoStatus.GetBrush(Observation.Process.GetStatus(), false);
            uc_imagesHeader.HeaderBackground        = RallazoStatus.GetBrush(Observation.Baskets.Status(), false);
            uc_outputHeader    .HeaderBackground = RallazoStatus.GetBrush(ERallazoStatus.NotApplicable, false);
        }

        private void OnChildStatusChanged(object sender, EventArgs args)
        {
            // To call at the end !!!
            NotifyStatusChanged();
        }


        /// <summary>
        /// User has requested changes in observation definition. Here it is possible to adjust other parameters
        /// in order to get functional and coherent structure.
        /// Example : in case of spectroscopy, requesting PriorityBrightness parameter only in case the 
        /// object is a point like spectroscopy
        /// </summary>
        private void OnDefinitionChanged(object sender, EventArgs e)
        {
            // The extraction step should have background only for point-like objects. An extended
            // object with HasBackground true, or a point-like object with HasBackground false, has
            // the flag corrected and the process reset, because earlier results no longer match.
            if (Observation.Process.Params.StepParamsMgr.ContainsKey(Process.Common.ERallazoProcessStep.extraction))
            {
                var step = Observation.Process.Params.StepParamsMgr[Process.Common.ERallazoProcessStep.extraction] as ProcessStepParams_Extraction;
                if (step.HasBackground == (Observation.ObsObject.ObjectType == ERallazoObjectType.Extended))
                {
                    step.HasBackground = (Observation.ObsObject.ObjectType == ERallazoObjectType.PointLike);
                    OnResetProcess(sender, e);
                }
            }
        }

        /// <summary>
        /// Reset comes first so that the saved file no longer refers to the cleared results;
        /// Refresh then redraws every section from the observation.
        /// </summary>
        private void OnResetProcess(object sender, EventArgs e)
        {
            Observation.ResetProcess();

            // Notify the UI observation change
            Observation.Save();
            Refresh();
        }

        private void OnCalibStatusChanged(object sender, EventArgs args)
        {
            // Acts only once the control is loaded and the basket tab could be set up.
            if (IsLoaded && uc_images.InitializeBasketTab())
            {
                this.OnChildStatusChanged(sender, args);
            }
        }

        private void RequestImageRefresh(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => this.RequestImageRefresh(sender, e));
                return;
            }

            uc_images.Refresh();
        }

        /// <summary>
        /// UiContext must be set before anything else, because the Observation property reads it.
        /// Without an observation the children are left as they were.
        /// </summary>
        public void SetContext(UiContext_Observation context, Object observation)
        {
            Commons.UiContext = context;
            if (Observation == null)
                return;

            uc_definition.SetSource(Observation);
            uc_images.SetSource(Commons.UiContext);
            uc_process.SetContext(context, Observation.Process);
            uc_result.SetContext(context, Observation.Process.Results);

            label_title.Content = RallazoUiTools.TxtToLabel(Observation.Name);

            UpdateUiColor();
            Commons.UiContext.UpdateBasketIndexes();
        }

        public void Refresh()
        {
            uc_definition.SetSource(Observation);
            uc_images.Refresh();
            uc_process.Refresh();
            uc_result.Refresh();

            label_title.Content = RallazoUiTools.TxtToLabel(Observation.Name);

            UpdateUiColor();
        }

        void OnObservationUpdated(object sender, EventArgs e)
        {
            // Refresh is queued on the UI thread because the notice can arrive from another
            // thread.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(()=> Refresh()));
        }

        /// <summary>
        /// Changing observation name. Then the tab control title bar is refreshed.
        /// </summary>
        private void button_changeTitle_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the event; renaming is left to its subscribers.
            if(this.OnNameChange != null)
                this.OnNameChange(this, new EventArgs());
        }


        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.OnChildStatusChanged(this, null);
        }

        public void InviteUserToCheckObjectName()
        {
            uc_definition.InviteUserToCheckName();
        }

        private void uc_session_OnDataChanged(object sender, EventArgs e)
        {
            this.Observation.Save();
        }

        private void button_export_Click(object sender, RoutedEventArgs e)
        {
            this.Observation.Export();
        }
    }
}
