/*
 * Edits the registration step parameters of an observation and runs the registration step per
 * basket. SetContext keeps the ProcessStepParams_Registration object and fills the list with one
 * navigator per preprocess basket, each wired to the compute handler. Refresh copies the
 * parameters into the text boxes and check boxes and refreshes every navigator. Each edit handler
 * writes a changed value back into the parameters and saves the observation; the intercorrelation
 * toggle also resets the geometry status and notifies listeners. A compute request disables every
 * navigator's buttons and runs the registration step on a BackgroundWorker, with completion posted
 * back to the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.IO;

using MilaVio.Img;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Observation.Common;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using WINDOWS = System.Windows;
using MilaVio.Config;

namespace MilaVio.Observation.Process.Step.Registration
{
    /// <summary>
    /// Interaction logic for UserControl_Registration.xaml
    /// </summary>
    public partial class UserControl_Registration : UserControl, IUiObsCommons
    {
        #region IUiObsCommons

        private UcCommons m_commons;
        public UcCommons Commons
        {
            get
            {
                return this.m_commons;
            }
            set
            {
                // Only Viewer is kept locally, and the full value is forwarded to every navigator
                // in the list. An item of any other type would make the cast throw.
                this.m_commons.Viewer = value.Viewer;
                // Forward commons request to children
                foreach (UserControl_NavigateBasketProcess child in this.listbox_main.Items)
                {
                    child.Commons = value;
                }
            }
        }
        #endregion

        #region Private members

        /// <summary>
        /// Null until SetContext receives a ProcessStepParams_Registration. Refresh returns early
        /// while it is null, but the edit handlers dereference it directly.
        /// </summary>
        private ProcessStepParams_Registration ParamsRegistration { get; set; }

        #endregion


        #region GUI Event handling


        public UserControl_Registration()
        {
            this.m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
        }

        /// <summary>
        /// Notify for changes into the current param of this step
        /// </summary>
        private void NotifyStatusChanged()
        {
            // The geometry step status is reset first, then the observation is saved, and
            // listeners are told last, after both.
            this.Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.geometry);
            this.Commons.UiContext.Observation.Save();
            this.Commons.NotifyDataChanged(null);
        }

        #endregion


        /// <summary>
        /// Implements observation interface
        /// </summary>
        public override string ToString()
        {
            return MilaVio.Resources.Localization.RallazoStrings.UC_Process_HeaderRegistration;
        }

        public void SetContext(UiContext_Observation context, object paramRegistration)
        {
            this.Commons.UiContext = context;
            // Any other argument type gives null here, which keeps Refresh from filling the
            // controls.
            this.ParamsRegistration = paramRegistration as ProcessStepParams_Registration;

            // Add the list of baskets associated with the subSources
            this.listbox_main.Items.Clear();
            foreach (RallazoBasket basket in this.Commons.UiContext.Observation.Baskets.GetBaskets_PreProcess())
            {
                UserControl_NavigateBasketProcess baskerNavigator = new UserControl_NavigateBasketProcess();
                // Compute and compute-all both go to the same handler, which acts only on the ID
                // carried in the event arguments.
                baskerNavigator.ComputeClicked += new BasketImageEventHandler(button_compute_Click);
                baskerNavigator.ComputeAllClicked += new BasketImageEventHandler(button_compute_Click);
                baskerNavigator.Commons = this.Commons;
                baskerNavigator.Commons.DataChanged += new EventHandler(uc_imageindex_IndexChanged);
                // Each navigator browses the preprocess output of its basket, with registration
                // given as the second step.
                baskerNavigator.SetContext(this.Commons.UiContext, new UiContextParams_BasketNavigator(
                    basket,
                    ERallazoProcessStep.preprocess,
                    false,
                    ERallazoProcessStep.registration,
                    false));

                this.listbox_main.Items.Add(baskerNavigator);
            }
            this.Refresh();
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // Calls are ignored before initialization. The update is posted to the dispatcher so
            // every navigator's buttons change on the UI thread.
            if (this.IsInitialized)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                    delegate ()
                    {
                        foreach (UserControl_NavigateBasketProcess child in listbox_main.Items)
                        {
                            child.SetButtonEnabledStates(args.Accessible);
                        }
                    }));
            }
        }

        public void Refresh()
        {
            if (!this.IsInitialized || this.ParamsRegistration == null)
                return;

            // Writing Text raises the matching TextChanged handler, which compares the parsed text
            // with the stored value. Any difference the two-decimal format introduces to
            // LesserSquare_DELTA is therefore written back and saved.
            this.textbox_lesserSquare_delta.Text = this.ParamsRegistration.LesserSquare_DELTA.ToString("0.00");
            this.textbox_lesserSquare_oversampling.Text = this.ParamsRegistration.LesserSquare_OVERSAMPLING.ToString();
            this.checkbox_crop.IsChecked = this.ParamsRegistration.Crop;

            // Update childs views
            foreach (UserControl_NavigateBasketProcess child in this.listbox_main.Items)
            {
                child.Refresh();
            }

            // Update significant check boxes
            this.checkbox_interco.IsChecked = this.ParamsRegistration.Activated && this.ParamsRegistration.Mode == ERegistrationType.Intercorrelation;
            this.checkbox_lesserSquare.IsChecked = this.ParamsRegistration.UseLesserSquare;
        }

        private void uc_imageindex_IndexChanged(object sender, EventArgs e)
        {
        }

        #region Pour les interco

        private void checkbox_interco_Click(object sender, WINDOWS.RoutedEventArgs e)
        {
            // Update the dedicated registration params
            bool needNotify = false;

            // IsChecked.Value throws if the box is ever in the indeterminate state.
            if (this.ParamsRegistration.Activated != this.checkbox_interco.IsChecked.Value)
            {
                this.ParamsRegistration.Activated = this.checkbox_interco.IsChecked.Value;
                needNotify = true;
            }

            if (this.checkbox_interco != null)
            {
                // Checking forces the mode to intercorrelation; unchecking only clears Activated
                // and leaves Mode as it was.
                if ((bool)this.checkbox_interco.IsChecked)
                {
                    if (this.ParamsRegistration.Mode != ERegistrationType.Intercorrelation)
                    {
                        this.ParamsRegistration.Mode = ERegistrationType.Intercorrelation;
                        needNotify = true;
                    }
                }
            }

            if (needNotify)
            {
                // When the process type is known this saves once here, and NotifyStatusChanged
                // saves again.
                if (this.Commons.UiContext.Observation.Process.ProcessIdentifier.Type != ERallazoProcessType.Unknown)
                    this.Commons.UiContext.Observation.Save();
                this.NotifyStatusChanged();
            }
            // Refresh runs whether or not anything changed, pulling the box back in line with
            // Activated and Mode.
            this.Refresh();
        }
        #endregion

        #region Events
        private void uc_source_DisplayClicked(object sender, RallazoHandler.FileEventArgs e)
        {
            // The path is the session folder plus the event's file name; a missing file ends the
            // handler without any display.
            FileInfo file = new FileInfo(RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + e.FILENAME);
            if (!file.Exists)
                return;

            RallazoImageAcq img;
            // When the library cannot load the image, nothing is shown.
            if (RallazoImageLibrary.Instance.GetImage(file.FullName, out img))
            {
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(img);
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(this.Commons.UiContext.Observation, true);
                this.Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D,
                    string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Registration, this.Commons.UiContext.Observation.Name, file.Name));
            }
        }

        /// <summary>
        /// Execute process on view's basket object
        /// </summary>
        private void button_compute_Click(object sender, BasketImageEventArgs e)
        {
            // Disable GUI buttons while processing
            foreach (UserControl_NavigateBasketProcess child in this.listbox_main.Items)
            {
                // The buttons of every navigator, not only the one that raised the request, are
                // turned off before StartProcess is tried.
                child.SetButtonEnabledStates(false);
            }

            ObsProcess process = this.Commons.UiContext.Observation.GetComputeProcess();
            process.Params.BASKET_IMAGE_ID = e.ID.Duplicate();
            if (!process.StartProcess())
                return;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(Compute);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            bw.RunWorkerAsync(process);
        }

        /// <summary>
        /// Run processing in a background worker
        /// </summary>
        public void Compute(object sender, DoWorkEventArgs e)
        {
            // Gives the worker thread the configured language as its culture so localized text and
            // formatting follow the UI setting.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

            ObsProcess process = (ObsProcess)e.Argument;
            try
            {
                e.Result = process.ProcessStep(ProcessExecContext.GetContext(
                    ERallazoProcessStep.registration,
                    process.Params.BASKET_IMAGE_ID));
            }
            finally
            {
                // Runs even if ProcessStep throws; the completion handler then sees the error.
                process.EndProcess();
            }
        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                delegate ()
                {
                    // The short-circuit order matters: e.Result is read only when the work neither
                    // threw nor was cancelled, since reading it in either case throws.
                    this.ProcessFinished(e.Error == null && !e.Cancelled && (bool)e.Result);
                }));
        }

        private void ProcessFinished(bool p_result)
        {
        }

        #endregion

        #region Specific sub-registration methods

        private void textbox_lesserSquare_delta_TextChanged(object sender, TextChangedEventArgs e)
        {
            double num;
            // Text that fails to parse is replaced by the stored value in the two-decimal format,
            // and that assignment raises this handler once more.
            if (!RallazoConvert.TryParse(textbox_lesserSquare_delta.Text, out num))
            {
                textbox_lesserSquare_delta.Text = this.ParamsRegistration.LesserSquare_DELTA.ToString("0.00");
                return;
            }
            if (num != this.ParamsRegistration.LesserSquare_DELTA)
            {
                this.ParamsRegistration.LesserSquare_DELTA = num;
                this.Commons.UiContext.Observation.Save();
            }
        }

        private void textbox_lesserSquare_oversampling_TextChanged(object sender, TextChangedEventArgs e)
        {
            int num;
            // Int32.TryParse rejects empty text, so clearing the box puts the stored value
            // straight back.
            if (!Int32.TryParse(textbox_lesserSquare_oversampling.Text, out num))
            {
                textbox_lesserSquare_oversampling.Text = this.ParamsRegistration.LesserSquare_OVERSAMPLING.ToString();
                return;
            }

            // Each text change that parses to a new value saves the observation. With the old text
            // selected, typing 12 saves after 1 and again after 12.
            if (num != this.ParamsRegistration.LesserSquare_OVERSAMPLING)
            {
                this.ParamsRegistration.LesserSquare_OVERSAMPLING = num;
                this.Commons.UiContext.Observation.Save();
            }
        }

        private void checkbox_lesserSquare_Checked(object sender, WINDOWS.RoutedEventArgs e)
        {
            if (this.checkbox_lesserSquare != null)
            {
                // The null checks skip a call that comes while the field is unset or the box is
                // indeterminate. The observation is saved only when UseLesserSquare actually
                // changes.
                if (this.checkbox_lesserSquare.IsChecked != null)
                {
                    if (this.ParamsRegistration.UseLesserSquare != (bool)this.checkbox_lesserSquare.IsChecked)
                    {
                        this.ParamsRegistration.UseLesserSquare = (bool)this.checkbox_lesserSquare.IsChecked;
                        this.Commons.UiContext.Observation.Save();
                    }

                }
            }
        }

        private void checkbox_crop_Click(object sender, WINDOWS.RoutedEventArgs e)
        {
            if (this.checkbox_crop != null)
            {
                if (this.checkbox_crop.IsChecked != null)
                {
                    // As with the other options, the observation is saved only when Crop actually
                    // changes.
                    if (this.ParamsRegistration.Crop != (bool)this.checkbox_crop.IsChecked)
                    {
                        this.ParamsRegistration.Crop = (bool)this.checkbox_crop.IsChecked;
                        this.Commons.UiContext.Observation.Save();
                    }

                }
            }
        }

        #endregion
    }
}
