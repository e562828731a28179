/*
 * Shows CMOS sensor correction settings with a list of per-basket controls, and runs the CMOS step
 * on a BackgroundWorker. SetContext fills the radio buttons and binning fields from the
 * observation's CMOS step parameters. It then adds one UC_ProcessSource2Result per flat basket
 * when built with manage_flat_basket, followed by one UserControl_NavigateBasketProcess per
 * preprocess basket. Editing a setting only highlights the Set button; button_set_Click writes the
 * values into the parameters, resets the CMOS status and saves the observation. Compute clicks
 * start ProcessCMOS on a worker, and ProcessFinished returns to the dispatcher to refresh the list
 * and show the resulting image. m_context is shared by the click handlers and ProcessFinished, so
 * it always describes the most recently started run.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MilaVio.Observation.Process.Step.Cmos
{
    /// <summary>
    /// Logique d'interaction pour UC_CmosSensorCorrection.xaml
    /// </summary>
    public partial class UC_CmosSensorCorrection : UserControl , IUiObsCommons
    {

        #region Members
        /// <summary>
        /// Data Exchange Commons
        /// </summary>
        private UcCommons m_commons;
        /// <summary>
        /// Specialization of CmosSensorCorrection for Flat in a specific basket
        /// </summary>
        private bool m_is_flat;

        /// <summary>
        /// Context of the last started process
        /// </summary>
        private ProcessExecContext m_context = new ProcessExecContext();
        /// <summary>
        /// Default background of the Set button
        /// </summary>
        private Brush m_defaultBackground = Brushes.Gray;
        #endregion

        #region Properties
        /// <summary>
        /// Data Exchange Commons
        /// </summary>
        public UcCommons Commons
        {
            get { return m_commons; }
            set
            {
                // Only the Viewer is copied into the existing m_commons, so the UcCommons built in
                // the constructor with the accessibility callback stays in place. Each list item
                // implementing IUiObsCommons receives the new value itself.
                m_commons.Viewer = value.Viewer;
                foreach (var item in listbox_basket.Items)
                {
                    var i = item as IUiObsCommons;
                    if (i != null)
                        i.Commons = value;
                }
            }
        }
        /// <summary>
        /// Parameters to update
        /// </summary>
        private ProcessStepParams_CMOS Parameters => Observation.Process.Params.StepParamsMgr[ERallazoProcessStep.CMOS] as ProcessStepParams_CMOS;
        /// <summary>
        /// Current Observation
        /// </summary>
        private RallazoObservation Observation => this.Commons.UiContext.Observation;
        #endregion

        /// <summary>
        /// Class costructor
        /// </summary>
        /// <param name="manage_flat_basket">TRUE = Drop contents of the flat basket IN the listbox</param>
        public UC_CmosSensorCorrection(bool manage_flat_basket = false)
        {
            // Built before InitializeComponent with OnObservationAccessibilityChanged as callback;
            // that handler ignores calls while IsInitialized is false.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            m_is_flat = manage_flat_basket;
            // Captured after InitializeComponent so UiManageSet(false) can restore the XAML
            // background of the Set button.
            m_defaultBackground = button_set.Background;
            LoadStrings();
        }
        private void LoadStrings()
        {
            this.checkbox_binning.Content = RallazoStrings.UC_Master_ApplyBinning;
            this.groupbox_parameters.Header = RallazoStrings.Parameters;
            this.radiobutton_none.Content = RallazoStrings.RallazoImageTool_None;
            this.button_set.Content = RallazoStrings.Camera_UCSettings_buttonSet;
            this.checkbox_binning.Content = RallazoStrings.UC_Master_ApplyBinning;
        }

        #region Events

        /// <summary>
        /// UC Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshes whatever basket controls the last SetContext put in the list.
            Refresh();
        }


        #endregion

        #region Interfaces
        /// <summary>
        /// Define the title for the UC
        /// </summary>
        /// <returns></returns>
        public override string ToString() { return RallazoStrings.UC_Process_HeaderCMOS; }

        /// <summary>
        /// Set the context in order to navigate and refresh the UC
        /// </summary>
        /// <param name="context"></param>
        public void SetContext(UiContext_Observation context, object process_parameters)
        {
            // Must come first, because Observation and Parameters both read through
            // Commons.UiContext.
            this.Commons.UiContext = context;

            this.listbox_basket.Items.Clear();

            // Methods other than None and CMED leave both radio buttons unchanged.
            switch (Parameters.CorrectionMethod)
            {
                case ProcessStepParams_CMOS.CmosSensorCorrectionMethod.None:
                    this.radiobutton_none.IsChecked = true;
                    break;
                case ProcessStepParams_CMOS.CmosSensorCorrectionMethod.CMED:
                    this.radiobutton_CMED.IsChecked = true;
                    break;
            }
            this.checkbox_binning.IsChecked = this.Parameters.BinningActive;
            this.textbox_binning.Text = this.Parameters.Binning.ToString();

            this.listbox_basket.Items.Clear();

            // Manage Flat
            if (this.m_is_flat)
            {
                // Flat entries are added before the preprocess entries. Each one shows the
                // basket's master file as source and its CMOS file as result, with -1 for both
                // indices.
                var baskets = Observation.Baskets.GetBaskets_Flat();
                foreach (var b in baskets)
                {
                    var uc = new UC_ProcessSource2Result();
                    var uc_ctx = new UiContextParams_BasketNavigator(b, ERallazoProcessStep.CMOS, false, ERallazoProcessStep.preprocess, false);
                    uc.SetSource(Observation, b.Header.Name, new System.IO.FileInfo(Observation.Process.GetFilename(b.Header.Id, ERallazoProcessStep.master, -1, -1)), false, new System.IO.FileInfo(Observation.Process.GetFilename(b.Header.Id, ERallazoProcessStep.CMOS, -1, -1)), false, ERallazoProcessStep.CMOS);
                    this.listbox_basket.Items.Add(uc);
                    uc.ComputeClicked += uc_flat_ComputeClicked;
                    uc.DisplayImage += uc_basket_flat_DisplayImage;
                }
            }

            // List Basket "the other"
            var baskets_images = this.Observation.Baskets.GetBaskets_PreProcess();
            // Each preprocess basket gets a navigator that shares this control's Commons and
            // reports its compute clicks here.
            foreach (var b in baskets_images)
            {
                var uc = new UserControl_NavigateBasketProcess();
                var uc_ctx = new UiContextParams_BasketNavigator(b, ERallazoProcessStep.CMOS, false, ERallazoProcessStep.preprocess, false);
                uc.SetContext(context, uc_ctx);
                uc.Commons = this.Commons;


                this.listbox_basket.Items.Add(uc);
                uc.ComputeClicked += uc_basket_ComputeClicked;
                uc.ComputeAllClicked += uc_basket_ComputeAllClicked;
            }

            // Refreshes the freshly built entries once they are all in the list.
            Refresh();
        }
        /// <summary>
        /// Update the user control
        /// </summary>
        public void Refresh()
        {
            // SetContext only adds the two control types tested here; each entry refreshes itself.
            foreach (var item in this.listbox_basket.Items)
            {
                var cmos_basket = item as UserControl_NavigateBasketProcess;
                if (cmos_basket != null)
                    cmos_basket.Refresh();
                else
                {
                    var uc = item as UC_ProcessSource2Result;
                    uc.Refresh();
                }
            }
        }

        #endregion

        #region Parameters
        private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int value;
            e.Handled = int.TryParse(e.Text, out value) == false;
        }
        #endregion

        /// <summary>
        /// Event handler applying the observation state update
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // The change is posted to the dispatcher, so it runs on the control's thread whatever
            // thread raised the event.
            if (this.IsInitialized == false)
                return;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Navigators get SetButtonEnabledStates, while flat entries are simply enabled or
                // disabled as a whole.
                this.grid_parameters.IsEnabled = args.Accessible;
                foreach (var item in this.listbox_basket.Items)
                {
                    var cmos_basket = item as UserControl_NavigateBasketProcess;
                    if (cmos_basket != null)
                        cmos_basket.SetButtonEnabledStates(args.Accessible);
                    else
                    {
                        var uc = item as UC_ProcessSource2Result;
                        uc.IsEnabled = args.Accessible;
                    }
                }
            }
            ));
        }

        /// <summary>
        /// Selected item is reset
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is cleared at once, so the list never keeps a highlighted row.
            this.listbox_basket.SelectedIndex = -1;
        }

        /// <summary>
        /// Start a single CMOS correction process on a single image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void uc_basket_ComputeClicked(object sender, Basket.BasketImageEventArgs args)
        {
            // When StartProcess returns false, no worker is created and EndProcess is not called.
            var process = Observation.GetComputeProcess();
            if (process.StartProcess() == false)
                return;
            // Create a process thread
            var worker = new BackgroundWorker();
            // m_context is replaced before the worker starts, because ProcessFinished reads it
            // later to find the output file.
            worker.DoWork += new DoWorkEventHandler(ProcessCMOS);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            // Prepare thread parameters
            m_context = new ProcessExecContext
            {
                Step = ERallazoProcessStep.CMOS,
                Order = OrderTarget.Full,
                BasketImgId = args.ID,
                DeleteProcessObsoletesFiles = true
            };
            var threadParams = new ComputeParameters()
            {
                Context = m_context,
                Process = process
            };
            worker.RunWorkerAsync(threadParams);
        }

        /// <summary>
        /// Start a flat-only computation process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uc_flat_ComputeClicked(object sender, EventArgs e)
        {
            // Every flat compute click uses the Flat1 basket with image 0, whichever flat entry
            // raised it.
            var process = Observation.GetComputeProcess();
            if (process.StartProcess() == false)
                return;
            // Create a process thread
            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(ProcessCMOS);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            // Prepare thread parameters
            m_context = new ProcessExecContext
            {
                Step = ERallazoProcessStep.CMOS,
                Order = OrderTarget.Full,
                BasketImgId = Basket.BasketImageId.GetId(BasketId.Flat1, 0),
                DeleteProcessObsoletesFiles = true
            };
            var threadParams = new ComputeParameters()
            {
                Context = m_context,
                Process = process
            };
            worker.RunWorkerAsync(threadParams);
        }

        /// <summary>
        /// Start a processing thread based on the same context as UC_basket_ComputeClicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void uc_basket_ComputeAllClicked(object sender, Basket.BasketImageEventArgs args)
        {
            // Builds the same context as uc_basket_ComputeClicked; any difference in scope comes
            // only from the ID in args.
            var process = Observation.GetComputeProcess();
            if (process.StartProcess() == false)
                return;
            // Create a process thread
            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(ProcessCMOS);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            // Prepare thread parameters
            m_context = new ProcessExecContext
            {
                Step = ERallazoProcessStep.CMOS,
                Order = OrderTarget.Full,
                BasketImgId = args.ID,
                DeleteProcessObsoletesFiles = true
            };
            var threadParams = new ComputeParameters()
            {
                Context = m_context,
                Process = process
            };
            worker.RunWorkerAsync(threadParams);
        }

        #region Calibration Process
        /// <summary>
        /// Thread Parameter structure
        /// </summary>
        private class ComputeParameters
        {
            /// <summary>
            /// Handed to the worker as e.Argument, carrying the process to run and the context to
            /// run it with.
            /// </summary>
            public ObsProcess Process;
            public ProcessExecContext Context;
        }

        #region THREADS

        /// <summary>
        /// Compute CMOS Sensor Correction
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ProcessCMOS(object sender, DoWorkEventArgs e)
        {
            var argument = e.Argument as ComputeParameters;
            // The worker thread takes the configured language as both culture and UI culture, so
            // formatting and resources on that thread follow the settings.
            Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

            var context = argument.Context;
            try
            {
                // The bool returned by ProcessStep becomes e.Result, which ProcessFinished reads.
                e.Result = argument.Process.ProcessStep(context);
            }
            finally
            {
                // EndProcess runs whether ProcessStep returns normally or throws.
                argument.Process.EndProcess();
            }
        }
        /// <summary>
        /// Callback updating UI and displaying the corrected image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted work is posted to the dispatcher before any control is touched.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Result is the bool from ProcessStep; it is read only when the worker did not fail.
                if (e.Error == null && (bool)e.Result)
                {
                    // Extract Target
                    int img_id = (m_context.BasketImgId.Image == -1) ? 1 : m_context.BasketImgId.Image;
                    // An Image of -1 is mapped to 1 when building the CMOS file name. For example,
                    // a context with Image -1 reads image 1, and the flat run with Flat1 image 0
                    // reads image 0.
                    var file = new System.IO.FileInfo(this.Observation.Process.GetFilename(m_context.BasketImgId.Basket_Id, ERallazoProcessStep.CMOS, img_id, -1));
                    RallazoImageAcq img;
                    // If the image cannot be loaded, the handler returns before Refresh, so the
                    // list is not refreshed either.
                    if (RallazoImageLibrary.Instance.GetImage(file.FullName, out img) == false)
                        return;
                    // Refresh UI
                    this.Refresh();
                    // Update 2D View
                    if (Commons.Viewer != null)
                    {
                        // The viewer shows the 2D workspace titled with the observation and file
                        // names, then the image and observation are loaded into it.
                        Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D, String.Format(RallazoStrings.FreeDesk_CMOS, this.Observation.Name, file.Name));
                        RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(img);
                        RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(this.Observation, true, null);
                    }
                }
                else
                {
                    // Logged when the worker threw or when ProcessStep returned false.
                    RallazoLogger.LogError(RallazoStrings.UC_PreProcessComputeError, LogLevel.Basic, true);
                }
            }));
        }
        #endregion

        #endregion

        #region Events
        private void UiManageSet(bool active)
        {
            // LightCoral marks settings not yet applied; passing false restores the saved
            // background and disables the button.
            this.button_set.Background = (active) ? Brushes.LightCoral : m_defaultBackground;
            this.button_set.IsEnabled = active;
        }

        private void radiobutton_CMED_Click(object sender, RoutedEventArgs e)
        {
            // Clicking CMED highlights Set only when the stored method differs; clicking back to
            // the stored method does not clear the highlight.
            if (this.Parameters.CorrectionMethod != ProcessStepParams_CMOS.CmosSensorCorrectionMethod.CMED)
                UiManageSet(true);
        }

        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            int binning;
            // The preview handler allows only digits, but empty, pasted or overflowing text does
            // not parse, so nothing is applied.
            if (!Int32.TryParse(this.textbox_binning.Text, out binning))
                return;
            // The check box state and binning value are stored without further range checks.
            this.Parameters.BinningActive = this.checkbox_binning.IsChecked.Value;
            this.Parameters.Binning = binning;

            if (this.radiobutton_CMED.IsChecked.Value)
                this.Parameters.CorrectionMethod = ProcessStepParams_CMOS.CmosSensorCorrectionMethod.CMED;
            else
                this.Parameters.CorrectionMethod = ProcessStepParams_CMOS.CmosSensorCorrectionMethod.None;

            // The CMOS status in the observation's results is reset after the parameters change.
            this.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.CMOS);

            UiManageSet(false);
            // Saved before NotifyDataChanged, so listeners are told only after the new settings
            // are written.
            this.Observation.Save();
            Commons.NotifyDataChanged(null);
        }

        private void radiobutton_none_Click(object sender, RoutedEventArgs e)
        {
            if (this.Parameters.CorrectionMethod != ProcessStepParams_CMOS.CmosSensorCorrectionMethod.None)
                UiManageSet(true);
        }

        private void textbox_binning_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skipped during initialization. Text set later by SetContext matches
            // Parameters.Binning, so it does not highlight Set.
            if (!this.IsInitialized)
                return;
            int val;
            // Text that does not parse neither highlights nor clears the Set button.
            if (Int32.TryParse(this.textbox_binning.Text, out val))
                if (this.Parameters.Binning != val)
                    UiManageSet(true);
        }

        private void checkbox_binning_Click(object sender, RoutedEventArgs e)
        {
            // Highlights Set when the check box state differs from the stored BinningActive.
            if (this.checkbox_binning.IsChecked.Value != this.Parameters.BinningActive)
                UiManageSet(true);
        }

        private void uc_basket_flat_DisplayImage(object sender, UC_ProcessSource2Result.DisplayImageEventArgs e)
        {
            RallazoImageAcq img;
            // A missing image logs a warning with its path, and nothing is displayed.
            if (RallazoImageLibrary.Instance.GetImage(e.FILE.FullName, out img) == false)
            {
                RallazoLogger.LogWarning(String.Format(RallazoStrings.ImageFits_notfound, e.FILE.FullName), LogLevel.Basic, true);
                return;
            }

            var ws = RallazoRunningContext.Instance.IMAGE_WS_2D;
            // Shows the image in the same 2D workspace and with the same title format as
            // ProcessFinished.
            this.Commons.Viewer.SetContent(ws, String.Format(RallazoStrings.FreeDesk_CMOS, this.Observation.Name, e.FILE.Name));
            ws.SetCurrentImage(img);
            ws.SetContext(this.Observation, true, null);
        }
        #endregion

    }
}
