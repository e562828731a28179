/*
 * Lists the processing steps of an observation, runs the whole reduction in the background and
 * then shows its results. Each step is a list item that wraps a step UserControl and carries an
 * ERallazoProcessStep in Data. Selecting an item puts its control into contentControl_process, and
 * Refresh recolors every item from the observation's process status. SetContext must run before
 * Refresh, the run button or the checkboxes, because they all read Commons.UiContext. The run
 * button starts an ObsProcess on a BackgroundWorker, and ProcessFinished returns to the UI thread
 * to export charts or images by process type, save the observation and notify listeners.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using MilaVio.Observation.Process.Step;
using MilaVio.Observation.Process.Results;
using System.ComponentModel;

using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Common.Log;
using System.Collections.Generic;
using MilaVio.Resources.Style;
using MilaVio.Observation.Basket;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using static MilaVio.Observation.Process.UserControl_ProcessMain;
using MilaVio.Config;
using System.Diagnostics;
using System.IO;
using MilaVio.Spectrum.Lines;
using MilaVio.Common.Context;

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Logique d'interaction pour UserControl_ProcessMain.xaml
    /// </summary>
    public partial class UserControl_ProcessMain : UserControl, Observation.Common.IUiObsCommons
    {
        /// <summary>
        /// Shared UI state for this control, holding the viewer and the current UiContext. It is
        /// created once in the constructor and never replaced.
        /// </summary>
        private Observation.Common.UcCommons m_commons;

        public Observation.Common.UcCommons Commons
        {
            get
            {
                return m_commons;
            }
            set
            {
                // Only the Viewer is copied from the given object, so this instance keeps its own
                // UiContext and accessibility callback. A null value throws here.
                m_commons.Viewer = value.Viewer;
            }
        }

        /// <summary>
        /// A single profile control is reused for every run. Each display path clears it with
        /// RemoveAll before adding the new spectrum.
        /// </summary>
        private UserControl_WorkshopProfil m_ucProfil = new UserControl_WorkshopProfil();

        public UserControl_ProcessMain()
        {
            // Built before InitializeComponent, so an accessibility callback can arrive before the
            // controls exist. OnObservationAccessibilityChanged guards against that with
            // IsInitialized.
            m_commons = new Observation.Common.UcCommons(OnObservationAccessibilityChanged);

            InitializeComponent();
            // Must follow InitializeComponent, because the named controls it fills only exist
            // after it.
            LoadStrings();
            // Every process status change in the running context goes through
            // OnProcessStatusUpdated and becomes a data-changed notification on Commons.
            MilaVio.Common.Context.RallazoRunningContext.Instance.OnProcessStatusChanged += OnProcessStatusUpdated;
        }

        private void OnProcessStatusUpdated(object sender, EventArgs e)
        {
            this.Commons.NotifyDataChanged(null);
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fills headers, captions and a tooltip from the localization resources, so the UI follows
        /// the configured language.
        /// </summary>
        private void LoadStrings()
        {         
            this.menuitem_removeTempFiles.Header = MilaVio.Resources.Localization.RallazoStrings.RemoveObsTempFiles;
            this.groupbox_process.Header = MilaVio.Resources.Localization.RallazoStrings.UCSessionContext_process;
            this.checkbox_SaveIntermImage.Content = MilaVio.Resources.Localization.RallazoStrings.UC_Process_checkboxSaveIntermediateImages;
            this.togglebutton_showLog.Content = MilaVio.Resources.Localization.RallazoStrings.UC_Process_toggleButtonShowLog;
            this.button_processAll.Content = MilaVio.Resources.Localization.RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
            this.checkbox_SaveIntermImage.ToolTip = MilaVio.Resources.Localization.RallazoStrings.UC_Process_checkboxSaveTmpImgTooltip;
            this.checkbox_RawAduSpectrum.Content = MilaVio.Resources.Localization.RallazoStrings.RawAduLevelSpectrum;
        }

        /// <summary>
        /// Empties the step list only. The content control keeps the last step's control, because
        /// the selection handler ignores a null selection.
        /// </summary>
        public void ClearStep()
        {
            listbox_process.Items.Clear();
        }

        /// <summary>
        /// The caller may pass its own item type; otherwise the default list item is used. Each new
        /// item starts with the Incomplete brush until Refresh recolors it from the real status.
        /// </summary>
        public void AddStep(UserControl ucProcStep, Common.ERallazoProcessStep step, Resources.Style.IPrivitoListBoxItem ucProcStepButton = null)
        {
            if (ucProcStepButton == null)
            {
                ucProcStepButton = new Resources.Style.UserControl_ListBoxItem();
            }

            ucProcStepButton.ContentUI = ucProcStep;
            ucProcStepButton.Data = step;
            ucProcStepButton.SetBackgroundBrush(Observation.Common.RallazoStatus.GetBrush(Observation.Common.ERallazoStatus.Incomplete, true));

            listbox_process.Items.Add(ucProcStepButton);
        }

        /// <summary>
        /// Linear scan that returns on the first match. Every item must carry an
        /// ERallazoProcessStep in Data, because ExistStep, RemoveStep and Refresh all cast Data
        /// back to that type.
        /// </summary>
        public bool ExistStep(Common.ERallazoProcessStep step)
        {
            for (int ind = 0; ind < listbox_process.Items.Count; ind++)
            {
                // Every list item must implement IPrivitoListBoxItem and carry an ERallazoProcessStep
                // as Data. Any other item makes this cast fail.
                Common.ERallazoProcessStep privitoListBoxStep = (Common.ERallazoProcessStep)(listbox_process.Items[ind] as Resources.Style.IPrivitoListBoxItem).Data;

                if (privitoListBoxStep == step)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The duplicate check compares only the item already at insertIndex, not the whole list.
        /// With the list [A, B], InsertStep(B, 1, true) does nothing, but InsertStep(B, 0, true)
        /// adds a second B. When insertIndex is not below Count, the check is skipped.
        /// </summary>
        public void InsertStep(UserControl ucProcStep, Common.ERallazoProcessStep step, int insertIndex, bool checkAlreadyExist = false)
        {
            if(checkAlreadyExist && (listbox_process.Items.Count > insertIndex))
            {
                Common.ERallazoProcessStep privitoListBoxStep = (Common.ERallazoProcessStep)(listbox_process.Items[insertIndex] as Resources.Style.IPrivitoListBoxItem).Data;

                if(privitoListBoxStep == step)
                    return;
            }

            // Unlike AddStep, this always uses the default list item type.
            Resources.Style.IPrivitoListBoxItem ucProcStepButton = new Resources.Style.UserControl_ListBoxItem();

            ucProcStepButton.ContentUI = ucProcStep;
            ucProcStepButton.Data = step;
            ucProcStepButton.SetBackgroundBrush(Observation.Common.RallazoStatus.GetBrush(Observation.Common.ERallazoStatus.Incomplete, true));

            listbox_process.Items.Insert(insertIndex, ucProcStepButton);
        }

        /// <summary>
        /// Removes the first item whose Data matches and stops there, so any later duplicate of the
        /// same step stays in the list.
        /// </summary>
        public bool RemoveStep(Common.ERallazoProcessStep step)
        {
            for (int ind = 0; ind < listbox_process.Items.Count; ind++)
            {
                Common.ERallazoProcessStep privitoListBoxStep = (Common.ERallazoProcessStep)(listbox_process.Items[ind] as Resources.Style.IPrivitoListBoxItem).Data;

                if(privitoListBoxStep == step)
                {
                    listbox_process.Items.RemoveAt(ind);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same effect as ClearStep: only the items are removed, and the displayed content and
        /// process state are left as they are.
        /// </summary>
        public void ClearSteps()
        {
            listbox_process.Items.Clear();
        }

        /// <summary>
        /// Matches by reference on the wrapped control. If several items wrap the same control, the
        /// last one stays selected. With no match, the selection is unchanged.
        /// </summary>
        public void SelectStep(UserControl ucProcStep)
        {
            foreach (Resources.Style.IPrivitoListBoxItem procItem in listbox_process.Items)
            {
                if (procItem.ContentUI == ucProcStep)
                {
                    listbox_process.SelectedItem = procItem;
                }
            }
        }

        private void listbox_process_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem becomes null when the list is cleared or the selection removed. The
            // early return then leaves the previous step control on display.
            IPrivitoListBoxItem item = listbox_process.SelectedItem as IPrivitoListBoxItem;
            if (item == null)
                return;
            contentControl_process.Content = item.ContentUI;
        }

        /// <summary>
        /// The process must be an ObsProcess. Any other object becomes null through the cast, and
        /// the next line throws.
        /// </summary>
        public void SetContext(Observation.Common.UiContext_Observation context, object process)
        {
            this.Commons.UiContext = context;
            ObsProcess pr = process as ObsProcess;

            // The log view is linked to the results tracer, and the file tracer is reloaded before
            // it is handed over, so the view shows the persisted log.
            this.uc_log.Link(pr.Results.TRACER);
            pr.ProcessTracer.Reload();
            this.uc_log.SetFileTracer(pr.ProcessTracer);

            // Setting IsChecked from code raises no Click, so the checkbox handlers do not write
            // these values back or reset the status.
            this.checkbox_RawAduSpectrum.IsChecked = pr.Params.KeepRawAduLevel;
            this.checkbox_SaveIntermImage.IsChecked = pr.Params.SaveStepResults;

            Refresh();
        }

        /// <summary>
        /// Ignored until the controls are initialized. The update is posted to the dispatcher, so
        /// the button is always touched on the UI thread whatever thread raised the event.
        /// </summary>
        public void OnObservationAccessibilityChanged(object sender, MilaVio.Common.Tools.AccessEventArgs args)
        {
            if (!IsInitialized)
                return;

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                this.button_processAll.IsEnabled = args.Accessible;
            }));
        }

        /// <summary>
        /// Does nothing without a context. Off the UI thread it re-posts itself with InvokeAsync
        /// and returns, so the recoloring always runs on the dispatcher thread.
        /// </summary>
        public void Refresh()
        {
            if (Commons.UiContext == null)
            {
                return;
            }

            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(new Action(() =>
                {
                    Refresh();
                }));
                return;
            }

            foreach (Resources.Style.IPrivitoListBoxItem procItem in listbox_process.Items)
            {

                Common.ERallazoProcessStep step = (Common.ERallazoProcessStep)procItem.Data;
                // Each item's color comes from the current observation's process status for that
                // item's step, so items whose Data is not a step type would throw here.
                Observation.Common.ERallazoStatus stepStatus = Commons.UiContext.Observation.Process.GetStatus(step);

                procItem.SetBackgroundBrush(Observation.Common.RallazoStatus.GetBrush(stepStatus, true));
            }
        }

        private void button_processAll_Click(object sender, RoutedEventArgs e)
        {
            // The log is shown before the run starts, so progress written to the tracer is visible
            // at once.
            this.togglebutton_showLog.IsChecked = true;
            ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();

            // StartProcess can refuse the run, and then no worker is created. EndProcess is called
            // later, inside ProcessDataReduction, on the worker thread.
            if (!process.StartProcess())
                return;

            // A new worker is made on every click. The process goes in as the argument, and the
            // result comes back through ProcessFinished.
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += ProcessDataReduction;
            worker.RunWorkerCompleted += ProcessFinished;

            // Lancement du thread
            worker.RunWorkerAsync(process);
        }
        
        /// <summary>
        /// Carries the success flag and the process from the worker thread to the completion
        /// handler through DoWorkEventArgs.Result.
        /// </summary>
        public class ProcessResult
        {
            public bool RESULT;
            public ObsProcess PROCESS;
        }

        
        public void ProcessDataReduction(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Worker threads do not take the configured language, so the culture is set here for
            // the localized strings written during the computation.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            ObsProcess process = e.Argument as ObsProcess;

            // On an exception, the message goes to the process tracer and the stack trace to the
            // global logger. Both use the failure format with the name of the global step, and a
            // false result is still returned so the UI handler runs.
            try
            {
                ProcessResult res = new ProcessResult();
                res.RESULT = process.ComputeProcess();
                res.PROCESS = process;
                e.Result = res;
            }
            catch (Exception ee)
            {
                process.Results.TRACER.Error(string.Format(MilaVio.Resources.Localization.RallazoStrings.ProcessFailure,
                    MilaVio.Common.Tools.RallazoEnum<Process.Common.ERallazoProcessStep>.GetEnumName(Process.Common.ERallazoProcessStep.global),
                    ee.Message), LogLevel.Basic, true);

                RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.ProcessFailure,
                    MilaVio.Common.Tools.RallazoEnum<Process.Common.ERallazoProcessStep>.GetEnumName(Process.Common.ERallazoProcessStep.global),
                    ee.StackTrace), LogLevel.Basic, true);

                e.Result = new ProcessResult() { RESULT = false, PROCESS = process };
            }

            // Runs after both a normal return and a caught exception, so the process is closed
            // either way.
            process.EndProcess();
        }

        public void ProcessFinished(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The result is handed to the private overload through the dispatcher, so every viewer
            // and control update below runs on the UI thread.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                ProcessFinished(e.Result as ProcessResult);
            }));
        }
        
        /// <summary>
        /// Builds the viewer title and then, only when the run succeeded, shows results according
        /// to the process type. On failure nothing is displayed and the observation is not saved.
        /// </summary>
        private void ProcessFinished(ProcessResult processResult)
        {
            ObsProcess process = processResult.PROCESS;
            bool result = processResult.RESULT;
            string comment = this.Commons.UiContext.Observation.Name;

            RallazoObservation obs = process.OBSERVATION;

            // With raw ADU kept, the title uses the raw-ADU format. durationString holds the
            // exposure mean value from GetExposure, or "-" when GetExposure returns false.
            if (process.Params.KeepRawAduLevel)
            {
                string durationString = "-";
                double exposureDuration, exposureMeanValue;
                if (obs.Baskets.GetBasket_MainObject().GetExposure(RallazoRunningContext.Instance.Session.Folder.FullName, out exposureDuration, out exposureMeanValue))
                {
                    durationString = exposureMeanValue.ToString();
                }
                comment = string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Final_RawADU, obs.Name, durationString);
            }

            if (result)
            {
                // The main object basket is only used below, by the image types, to build result
                // file names.
                RallazoBasket basket = process.OBSERVATION.Baskets.GetBasket_MainObject();
                switch (process.OBSERVATION.Process.ProcessIdentifier.Type)
                {
                    // Both types give a single spectrum. The export chart is set in the viewer
                    // first and the profile control second, both from the same SpectrumObject.
                    case ERallazoProcessType.Alpy600:
                    case ERallazoProcessType.Lisa:
                        {                            
                            ProcessResults_Alpy600 results_alpy600 = process.OBSERVATION.Process.Results as ProcessResults_Alpy600;
                            if (results_alpy600 != null)
                            {
                                /* Mode graphique */
                                Spectrum.ChartCreation.UC_ExportSpectrum ucGraph1 = new Spectrum.ChartCreation.UC_ExportSpectrum();
                                this.Commons.Viewer.SetContent(ucGraph1, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Result, comment));
                                SaveGraph(ucGraph1, process, results_alpy600.SpectrumObject, -1, results_alpy600.TRACER);

                                /* Mode profil */
                                m_ucProfil.RemoveAll();
                                this.Commons.Viewer.SetContent(m_ucProfil, comment);
                                // The curve unit follows KeepRawAduLevel: raw_adu when raw levels
                                // are kept, normalized otherwise.
                                m_ucProfil.AddSpectrum(results_alpy600.SpectrumObject, 0, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Result, this.Commons.UiContext.Observation.Name), 
                                    process.Params.KeepRawAduLevel ? MilaVio.Common.Units.EAduUnit.raw_adu : MilaVio.Common.Units.EAduUnit.normalized, true);

                                // ai gives each Balmer annotation its own successive index
                                // starting at 10, so the first line gets 10, the next 11, and so
                                // on.
                                int ai = 10;

                                foreach (SpectralLine aLine in LinesBalmer.BalmerSpectralLines_air(15))
                                {
                                    m_ucProfil.SetAnnotationAxialLine(10, ai++, true, aLine.Wavelength, 1.0, OxyPlot.LineStyle.Dash, true, MilaVio.Resources.Localization.RallazoStrings.WndRIB_BalmerLines, aLine.NameWithWavelength(), false, Brushes.BlueViolet);
                                }

                                // Fitting comes after the spectrum and all annotations are added,
                                // so the fit takes them all into account.
                                m_ucProfil.uc_display_curve.FitToScreen(true, true, false);
                            }
                            break;
                        }
                    case ERallazoProcessType.Uvex:
                        {
                            // Same chart-then-profile flow as the cases above, but it reads its
                            // own results class. A failed cast shows nothing and falls through to
                            // the save.
                            ProcessResults_Uvex results_uvex = process.OBSERVATION.Process.Results as ProcessResults_Uvex;
                            if (results_uvex != null)
                            {
                                /* Mode graphique */
                                Spectrum.ChartCreation.UC_ExportSpectrum ucGraph1 = new Spectrum.ChartCreation.UC_ExportSpectrum();
                                this.Commons.Viewer.SetContent(ucGraph1, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Result, comment));
                                SaveGraph(ucGraph1, process, results_uvex.SpectrumObject, -1, results_uvex.TRACER);

                                /* Mode profil */
                                m_ucProfil.RemoveAll();
                                this.Commons.Viewer.SetContent(m_ucProfil, comment);
                                m_ucProfil.AddSpectrum(results_uvex.SpectrumObject, 0, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Result, this.Commons.UiContext.Observation.Name),
                                    process.Params.KeepRawAduLevel ? MilaVio.Common.Units.EAduUnit.raw_adu : MilaVio.Common.Units.EAduUnit.normalized, true);

                                int ai = 10;

                                foreach (SpectralLine aLine in LinesBalmer.BalmerSpectralLines_air(15))
                                {
                                    m_ucProfil.SetAnnotationAxialLine(10, ai++, true, aLine.Wavelength, 1.0, OxyPlot.LineStyle.Dash, true, MilaVio.Resources.Localization.RallazoStrings.WndRIB_BalmerLines, aLine.NameWithWavelength(), false, Brushes.BlueViolet);
                                }

                                m_ucProfil.uc_display_curve.FitToScreen(true, true, false);
                            }
                            break;
                        }
                    case ERallazoProcessType.eShel:
                    case ERallazoProcessType.Whoppshel:
                        {
                            // Echelle results keep one spectrum per order for each basket. Without
                            // an Object1 entry, nothing is displayed.
                            ProcessResults_Echelle results_echelle = process.OBSERVATION.Process.Results as ProcessResults_Echelle;
                            if (results_echelle != null)
                            {
                                if (results_echelle.DicBasketOrderSpectrum.ContainsKey(BasketId.Object1))
                                {
                                    /* Mode graphique */
                                    Spectrum.ChartCreation.UC_ExportSpectrum ucGraph1 = new Spectrum.ChartCreation.UC_ExportSpectrum();
                                    // The chart title starts with an empty name. Each order then
                                    // overwrites it, so it ends on the last order handled.
                                    this.Commons.Viewer.SetContent(ucGraph1, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Result, ""));

                                    // One export per order, in the dictionary's key order. The
                                    // order number is passed to SaveGraph, unlike the
                                    // single-spectrum cases, which pass -1.
                                    foreach (int aOrder in results_echelle.DicBasketOrderSpectrum[BasketId.Object1].Keys)
                                    {
                                        string resultTitle = string.Format("{0} {1} {2}", this.Commons.UiContext.Observation.Name, MilaVio.Resources.Localization.RallazoStrings.Order_LowerCase, aOrder);
                                        this.Commons.Viewer.SetTitle(string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Result, resultTitle));
                                        RallazoImageProcess spectrum = results_echelle.DicBasketOrderSpectrum[BasketId.Object1][aOrder];
                                        SaveGraph(ucGraph1, process, spectrum, aOrder, results_echelle.TRACER);
                                    }

                                    /* Mode profil */
                                    RallazoImageProcess finalAbscissaSpectrum = new RallazoImageProcess();
                                    // The params must be the echelle type, or processPrm is null
                                    // and the next statement throws.
                                    Process.Params.ProcessParams_Echelle processPrm = process.Params as Process.Params.ProcessParams_Echelle;

                                    string profileTitle = string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Result, this.Commons.UiContext.Observation.Name);

                                    FileInfo finalFile;
                                    // Merge is true only if merging is enabled, a final file name
                                    // for order -1 exists, and that file loads. Because &&
                                    // short-circuits, Load is attempted only when the first two
                                    // checks succeed.
                                    bool merge = ((processPrm.Final.Merge) && (this.Commons.UiContext.Observation.Process.GetFinalFilename(-1, out finalFile) &&
                                        finalAbscissaSpectrum.Load(finalFile.FullName, true)));
                                    if (!merge)
                                    {
                                        // Without a merge, the profile shows the order currently
                                        // selected in the UiContext. If the run produced no
                                        // spectrum for that order, nothing is drawn and the
                                        // profile is left as it was.
                                        profileTitle = string.Format("{0} {1} {2}", this.Commons.UiContext.Observation.Name, MilaVio.Resources.Localization.RallazoStrings.Order_LowerCase, this.Commons.UiContext.Order.Order);
                                        if (results_echelle.DicBasketOrderSpectrum[BasketId.Object1].ContainsKey(this.Commons.UiContext.Order.Order))
                                        {
                                            finalAbscissaSpectrum = results_echelle.DicBasketOrderSpectrum[BasketId.Object1][this.Commons.UiContext.Order.Order];
                                        }
                                        else
                                        {
                                            finalAbscissaSpectrum = null;
                                        }
                                    }

                                    if (finalAbscissaSpectrum != null)
                                    {
                                        
                                        m_ucProfil.RemoveAll();
                                        this.Commons.Viewer.SetContent(m_ucProfil, profileTitle);
                                        m_ucProfil.AddSpectrum(finalAbscissaSpectrum, 0, profileTitle, process.Params.KeepRawAduLevel ? MilaVio.Common.Units.EAduUnit.raw_adu : MilaVio.Common.Units.EAduUnit.normalized, true);

                                        int ai = 10;

                                        foreach (SpectralLine aLine in LinesBalmer.BalmerSpectralLines_air(15))
                                        {
                                            m_ucProfil.SetAnnotationAxialLine(10, ai++, true, aLine.Wavelength, 1.0, OxyPlot.LineStyle.Dash, true, MilaVio.Resources.Localization.RallazoStrings.WndRIB_BalmerLines, aLine.NameWithWavelength(), false, Brushes.BlueViolet);
                                        }

                                        /* Mode 2D */
                                        if (merge && results_echelle.DicBasketOrderSpectrum.ContainsKey(BasketId.Object1))
                                        {
                                            foreach (int aOrder in results_echelle.DicBasketOrderSpectrum[BasketId.Object1].Keys)
                                            {
                                                if ((aOrder % 2) == 0)
                                                {
                                                    Process.Step.CalibY.ResponseBuilder.Window_ResponseTool_eShel.DisplayOrderColumn(aOrder, results_echelle.DicBasketOrderSpectrum[BasketId.Object1][aOrder], true, m_ucProfil);
                                                }
                                            }
                                        }

                                        m_ucProfil.uc_display_curve.FitToScreen(true, true, false);
                                    }
                                }

                            }
                            break;
                        }
                    case ERallazoProcessType.ImageColor:
                        {
                            Img.RallazoImageAcq colorImage;
                            // Each image type loads its final image from the library by the file
                            // name for its last step, at order -1. If the lookup fails, nothing is
                            // shown, but the observation is still saved.
                            if (MilaVio.Common.Tools.RallazoImageLibrary.Instance.GetImage(process.GetFilename(basket.Header.Id, Observation.Process.Common.ERallazoProcessStep.colorization, -1), out colorImage))
                            {
                                MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(colorImage);
                                // The 2D workspace is a shared instance from the running context.
                                // Its image and context are replaced before it is put in the
                                // viewer.
                                MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(this.Commons.UiContext.Observation, true /*affiche l'entree dans le presse-papier*/);
                                this.Commons.Viewer.SetContent(MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Result, this.Commons.UiContext.Observation.Name));
                            }
                            break;
                        }
                    case ERallazoProcessType.Image:
                        {
                            Img.RallazoImageAcq stackImage;
                            if (MilaVio.Common.Tools.RallazoImageLibrary.Instance.GetImage(process.GetFilename(basket.Header.Id, Observation.Process.Common.ERallazoProcessStep.stack, -1), out stackImage))
                            {
                                MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(stackImage);
                                MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(this.Commons.UiContext.Observation, true /*affiche l'entree dans le presse-papier*/);
                                this.Commons.Viewer.SetContent(MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Result, this.Commons.UiContext.Observation.Name));
                            }
                            break;
                        }
                    case ERallazoProcessType.Polarimetry:
                        {
                            Img.RallazoImageAcq polsumImage;
                            if (MilaVio.Common.Tools.RallazoImageLibrary.Instance.GetImage(process.GetFilename(basket.Header.Id, Observation.Process.Common.ERallazoProcessStep.polarimetry, -1), out polsumImage))
                            {
                                MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(polsumImage);
                                MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(this.Commons.UiContext.Observation, true /*affiche l'entree dans le presse-papier*/);
                                this.Commons.Viewer.SetContent(MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Result, this.Commons.UiContext.Observation.Name));
                            }
                            break;
                        }
                }

                // Reached only on success, after whichever display ran, including cases where the
                // cast or lookup failed and nothing was shown.
                this.Commons.UiContext.Observation.Save();
                this.Commons.NotifyDataChanged(null);
            }        
        }

        private static RallazoImageAcq s_result = new RallazoImageAcq();

        /// <summary>
        /// Sets the chart context and exports it, then counts the enabled formats to choose the
        /// singular or plural message. For example, PNG and PDF enabled with a root of "dir/obs_1"
        /// give the plural message followed by " obs_1.png obs_1.pdf".
        /// </summary>
        private static void SaveGraph(Spectrum.ChartCreation.UC_ExportSpectrum uc_export, Observation.Process.ObsProcess process, RallazoImageProcess spectrum, int order, RallazoLogger tracer)
        {
            uc_export.SetContext(process.OBSERVATION, spectrum, order);

            uc_export.Export(true);

            string tracerText;
            int num = 0;
            if (uc_export.uc_parameters.ChartParameters.Export_Format_PNG)
                num++;
            if (uc_export.uc_parameters.ChartParameters.Export_Format_PDF)
                num++;
            if (uc_export.uc_parameters.ChartParameters.Export_Format_SVG)
                num++;

            if (num > 0)
            {
                if (num == 1)
                    tracerText = MilaVio.Resources.Localization.RallazoStrings.ChartCreated;
                else tracerText = MilaVio.Resources.Localization.RallazoStrings.ChartsCreated;

                string outputFilename;
                // Only the file name part of the export root is kept for the log text; the
                // directory is dropped.
                uc_export.GetRootFilename(out outputFilename);
                outputFilename = new System.IO.FileInfo(outputFilename).Name;
                if (uc_export.uc_parameters.ChartParameters.Export_Format_PNG)
                    tracerText += " " + outputFilename + ".png";
                if (uc_export.uc_parameters.ChartParameters.Export_Format_PDF)
                    tracerText += " " + outputFilename + ".pdf";
                if (uc_export.uc_parameters.ChartParameters.Export_Format_SVG)
                    tracerText += " " + outputFilename + ".svg";

                // The entry is written only when the text is longer than 25 characters. It is
                // always logged under the echelleFinal step, whatever the process type.
                if (tracerText.Length > 25)
                    tracer.LogText(Process.Common.ERallazoProcessStep.echelleFinal, tracerText + ".");
            }
        }

        private void togglebutton_showLog_Click(object sender, RoutedEventArgs e)
        {
            // The log panel's visibility follows the toggle: visible when it is checked, collapsed
            // otherwise.
            if (this.togglebutton_showLog.IsChecked.Value == true)
            {
                this.uc_log.Visibility = Visibility.Visible;
            }
            else
            {
                this.uc_log.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Timing routine over the main object and calibration baskets. It loads their images as
        /// process images and as acquisition images, then writes integer, double and float FITS
        /// copies next to each entry, reads the float copies back, and logs the count and
        /// milliseconds for each phase.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            /* DEVELOPPEUR SEUL */
            List<RallazoBasket> baskets = new List<RallazoBasket>();
            baskets.Add(this.Commons.UiContext.Observation.Baskets.GetBasket_MainObject());
            baskets.Add(this.Commons.UiContext.Observation.Baskets.GetBasket_CalibObject());

            Stopwatch chrono = new Stopwatch();
            List<RallazoImageProcess> images_dbl = new List<RallazoImageProcess>();

            chrono.Restart();
            foreach (RallazoBasket aBasket in baskets)
            {
                foreach (RallazoImageProcess aImage in aBasket.LoadImages_Process(this.Commons.UiContext.Observation.Process.Results.TRACER))
                {
                    images_dbl.Add(aImage);
                }
            }
            chrono.Stop();
            RallazoLogger.LogInfo("Lecture Dbl count: " + images_dbl.Count + " time: " + chrono.ElapsedMilliseconds, LogLevel.Basic, false);

            List<RallazoImageAcq> images_int = new List<RallazoImageAcq>();

            chrono.Restart();
            foreach (RallazoBasket aBasket in baskets)
            {
                foreach (RallazoImageAcq aImage in aBasket.LoadImages_Acq(this.Commons.UiContext.Observation.Process.Results.TRACER))
                {
                    images_int.Add(aImage);
                }
            }
            chrono.Stop();
            RallazoLogger.LogInfo("Lecture int count: " + images_int.Count + " time: " + chrono.ElapsedMilliseconds, LogLevel.Basic, false);

            FileFITS fits = new FileFITS();
            FileFITS.FITS_2D properties = new FileFITS.FITS_2D();
            FileFITS.FITS properties2 = new FileFITS.FITS();
            IsisImage isis_img = new IsisImage();

            properties2.naxis = 2;
            properties.bitpix = properties2.bitpix = 64;
            // The sizes come from the first process image, so at least one must load or this line
            // throws.
            properties.naxis1 = properties2.naxis1 = images_dbl[0].Width;
            properties.naxis2 = properties2.naxis2 = images_dbl[0].Height;

            // The float copy is made from the first process image only, and that same buffer is
            // written for every entry in the float phase.
            float[] data_float = new float[images_dbl[0].DATA.Length];
            for (int i = 0; i < data_float.Length; i++)
            {
                data_float[i] = (float)images_dbl[0].DATA[i];
            }

            isis_img.imax = properties.naxis1;
            isis_img.jmax = properties.naxis2;

            chrono.Restart();
            foreach (RallazoBasket aBasket in baskets)
            {
                for (int i = 0; i < aBasket.Count; i++)
                {
                    isis_img.pic = images_int[i].DATA;

                    // Output names are the basket entry with a suffix appended, so each entry gets
                    // its own int, dbl and flt file.
                    fits.writeFits32(aBasket[i] + "int.fit", isis_img, properties);
                }
            }
            chrono.Stop();
            RallazoLogger.LogInfo("Ecriture int count: " + images_int.Count + " time: " + chrono.ElapsedMilliseconds, LogLevel.Basic, false);

            chrono.Restart();
            foreach (RallazoBasket aBasket in baskets)
            {
                for (int i = 0; i < aBasket.Count; i++)
                {
                    fits.writeFits_Bess_double(aBasket[i] + "dbl.fit", images_dbl[i].DATA, properties2);
                }
            }
            chrono.Stop();
            RallazoLogger.LogInfo("Ecriture DBL count: " + images_int.Count + " time: " + chrono.ElapsedMilliseconds, LogLevel.Basic, false);

            chrono.Restart();
            foreach (RallazoBasket aBasket in baskets)
            {
                for (int i = 0; i < aBasket.Count; i++)
                {
                    fits.writeFits_Bess(aBasket[i] + "flt.fit", data_float, properties2);
                }
            }
            chrono.Stop();
            RallazoLogger.LogInfo("Ecriture float count: " + images_int.Count + " time: " + chrono.ElapsedMilliseconds, LogLevel.Basic, false);

            chrono.Restart();
            foreach (RallazoBasket aBasket in baskets)
            {
                for (int i = 0; i < aBasket.Count; i++)
                {
                    // Reads each float file back only to time loading. The loaded image and
                    // properties are overwritten on each pass.
                    fits.LoadImage(aBasket[i] + "flt.fit", out isis_img, out properties);
                }
            }
            chrono.Stop();
            RallazoLogger.LogInfo("Lecture float count: " + images_int.Count + " time: " + chrono.ElapsedMilliseconds, LogLevel.Basic, false);
        }

        private void menuitem_removeTempFiles_Click(object sender, RoutedEventArgs e)
        {
            ObsProcess op = Commons.UiContext.Observation.Process;
            // Hands the files produced from the first listed process step onward to the progress
            // window, which deletes them.
            MilaVio.Common.Tools.Window_progressInfo.Delete(op.GetFromStepFiles(op.PROCESS_STEP[0]), null);
        }

        private void checkbox_RawAduSpectrum_Click(object sender, RoutedEventArgs e)
        {
            ObsProcess op = Commons.UiContext.Observation.Process;

            // Writes only when the checkbox differs from the parameter. It then resets the process
            // status, because the result unit depends on this flag, and saves the observation.
            if (op.Params.KeepRawAduLevel != this.checkbox_RawAduSpectrum.IsChecked.Value)
            {
                op.Params.KeepRawAduLevel = this.checkbox_RawAduSpectrum.IsChecked.Value;
                op.ResetStatus();
                Commons.UiContext.Observation.Save();
            }
        }

        private void checkbox_SaveIntermImage_Click(object sender, RoutedEventArgs e)
        {
            ObsProcess op = Commons.UiContext.Observation.Process;

            // Unlike the raw ADU option, changing this one saves the observation without resetting
            // the process status.
            if (op.Params.SaveStepResults != this.checkbox_SaveIntermImage.IsChecked.Value)
            {
                op.Params.SaveStepResults = this.checkbox_SaveIntermImage.IsChecked.Value;
                Commons.UiContext.Observation.Save();
            }
        }
    }
}
