/*
 * Hosts one basket control for each pre-processed basket of an observation, showing the spot
 * photometry results per image and running the photometry step in the background. A compute
 * request from any basket control disables every basket's buttons, stores the selected basket
 * image id on the observation's compute process and starts it on a BackgroundWorker. When the
 * worker ends, the outcome is marshalled back to the UI thread, the basket controls are rebound to
 * the fresh results and the observation is saved. Changing the selected image rebinds results and,
 * if the 2D image workspace is already showing this observation, loads the new image into it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;


namespace MilaVio.Observation.Process.Step.Polarimetry
{
    /// <summary>
    /// Logique d'interaction pour UC_PolPhotometry.xaml
    /// </summary>
    public partial class UC_PolPhotometry : UserControl, IUiObsCommons
    {
        private UcCommons m_commons;
        private ObsProcess_Polarimetry m_process;

        public UcCommons Commons
        {
            get { return m_commons; }
            // Only the viewer is copied from the given object; the existing commons and its
            // UiContext are kept.
            set { m_commons.Viewer = value.Viewer; }
        }

        private ProcessStepParams_Geometry ParamsGeometry { get; set; }

        private UC_PolPhotometryBasket SELECTED_UC
        {
            get { return listbox_main.SelectedItem as UC_PolPhotometryBasket; }
        }
        private RallazoBasket SELECTED_BASKET
        {
            get { if (SELECTED_UC != null) return SELECTED_UC.BASKET; else return null; }
        }

        public UC_PolPhotometry() 
        {
            // The commons must exist before InitializeComponent, since its accessibility callback
            // dispatches to this control.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            LoadStrings();
        }
        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }
        private void LoadStrings()
        {
        }
        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderPhotometry;
        }
        public void SetContext(UiContext_Observation context, object paramPolPhotometry)
        {
            Commons.UiContext = context;
            if (Commons.UiContext.Observation == null)
                return;
            // Rebuilding clears earlier basket controls, so calling SetContext again does not
            // duplicate them.
            listbox_main.Items.Clear();
            List<RallazoBasket> bsks = Commons.UiContext.Observation.Baskets.GetBaskets_PreProcess();
            foreach (RallazoBasket bsk in bsks)
            {
                UC_PolPhotometryBasket uc = new UC_PolPhotometryBasket();
                uc.SetContext(Commons.UiContext, bsk);
                ProcessResults_Polarimetry results = Commons.UiContext.Observation.Process.Results as ProcessResults_Polarimetry;
                // A basket without stored photometry results gets a control with no data bound.
                if (results.DIC_PHOTOMETRY_RESULTS.ContainsKey(bsk.Header.Id))
                    uc.SetDataContext(results.DIC_PHOTOMETRY_RESULTS[bsk.Header.Id].IMAGES_SPOTS_RESULTS);
                // Both the single and the "compute all" requests share one handler, and the event
                // args carry which basket image is processed.
                uc.Compute += button_compute_Click;
                uc.ComputeAll += button_compute_Click;
                uc.EditParams += button_edit_Click;
                uc.IndexChanged += uc_imageindex_IndexChanged;
                listbox_main.Items.Add(uc);
            }
        }
        public void Refresh()
        {
            foreach (UC_PolPhotometryBasket uc in listbox_main.Items)
            {
                uc.Refresh();
            }
        }
        private void uc_imageindex_IndexChanged(object sender, BasketImageEventArgs e)
        {
            foreach (UC_PolPhotometryBasket uc in listbox_main.Items)
            {
                if (uc.BASKET.Header.Id == e.ID.Basket_Id)
                {
                    int index = e.ID.Image;
                    ProcessResults_Polarimetry results = Commons.UiContext.Observation.Process.Results as ProcessResults_Polarimetry;
                    // Results are rebound only when the basket has a result entry that covers the
                    // newly selected image index.
                    if (results != null && results.DIC_PHOTOMETRY_RESULTS != null 
                        && results.DIC_PHOTOMETRY_RESULTS.ContainsKey(uc.BASKET.Header.Id)
                        && results.DIC_PHOTOMETRY_RESULTS[uc.BASKET.Header.Id].IMAGES_SPOTS_RESULTS.Count > index)
                        uc.SetDataContext(results.DIC_PHOTOMETRY_RESULTS[uc.BASKET.Header.Id].IMAGES_SPOTS_RESULTS);

                    // When the shared 2D workspace is already displayed for this same observation,
                    // the image is reloaded into it and the search stops.
                    if (Commons.Viewer.GetContent() != null
                        && Commons.Viewer.GetContent().Equals(RallazoRunningContext.Instance.IMAGE_WS_2D)
                        && RallazoRunningContext.Instance.IMAGE_WS_2D.ObservationContext.Name == Commons.UiContext.Observation.Name)
                    {
                        button_edit_Click(sender, e);
                        return;
                    }
                    break;
                }
            }
        }
        private void button_compute_Click(object sender, BasketImageEventArgs e)
        {
            foreach (UC_PolPhotometryBasket uc in listbox_main.Items)
            {
                // Buttons are switched back on in this control only through
                // OnObservationAccessibilityChanged.
                uc.SetButtonEnabledState(false);
            }
            ObsProcess computeProcess = Commons.UiContext.Observation.GetComputeProcess();
            computeProcess.Params.BASKET_IMAGE_ID = e.ID.Duplicate();  // Set the basket image Id before starting the process by the background worker
            // If the process cannot be started, the buttons stay disabled and no worker is
            // created.
            if (!computeProcess.StartProcess())
                return;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(Compute);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            bw.RunWorkerAsync(computeProcess);
        }
        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread takes the configured language, so messages and formatting produced
            // during the step match the UI.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            // m_process is written on the worker thread and later read on the UI thread by
            // ProcessFinished to fetch the results.
            m_process = e.Argument as ObsProcess_Polarimetry;
            try
            {
                e.Result = m_process.ProcessStep(ProcessExecContext.GetContext(ERallazoProcessStep.photometry, m_process.Params.BASKET_IMAGE_ID));
            }
            finally
            {
                // EndProcess runs right after the step returns, pairing with StartProcess on the UI
                // side; it also runs if ProcessStep throws.
                m_process.EndProcess();
            }
        }
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // The short-circuit avoids reading e.Result when the worker threw, since
            // BackgroundWorker raises an exception when Result is read after an error.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    (Action)(() => { ProcessFinished(e.Error == null && (bool)e.Result); })
                );
        }
        private void ProcessFinished(bool p_result)
        {
            if (p_result)
            {
                // Any exception while rebinding is swallowed so the observation is still saved
                // below.
                try
                {
                    foreach (UC_PolPhotometryBasket uc in listbox_main.Items)
                    {
                        Dictionary<BasketId, PolarimetryBasketResults> results = m_process.ResultsPolarimetry.DIC_PHOTOMETRY_RESULTS;
                        if (results.ContainsKey(uc.BASKET.Header.Id))
                            uc.SetDataContext(results[uc.BASKET.Header.Id].IMAGES_SPOTS_RESULTS);
                    }
                }
                catch (Exception) { }
            }
            // The observation is saved whether or not the step succeeded.
            Commons.UiContext.Observation.Save();
        }
        public void OnObservationAccessibilityChanged(Object sender, AccessEventArgs args)
        {
            if (IsInitialized)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            foreach (UC_PolPhotometryBasket uc in listbox_main.Items)
                            {
                                uc.SetButtonEnabledState(args.Accessible);
                            }
                        }));
            }
        }
        private void PhotometryTool_ValuesChanged(object sender, EventArgs e)
        {
        }
        private void button_edit_Click(object sender, BasketImageEventArgs e)
        {
            // Nothing happens while the control is hidden.
            if (IsVisible)
            {
                RallazoImageAcq img;
                FileInfo imgFile = null;
                int index = e.ID.Image;
                RallazoBasket bsk = Commons.UiContext.Observation.Baskets[e.ID.Basket_Id];
                // An index outside the basket shows an empty image and a blank file name in the
                // viewer title; a file that fails to load leaves the viewer unchanged.
                if (index >= 0 && index < bsk.Count)
                {
                    imgFile = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(bsk.Header.Id, ERallazoProcessStep.preprocess, index));
                    if (!RallazoImageLibrary.Instance.GetImage(imgFile.FullName, out img))
                        return;
                }
                else
                    img = new RallazoImageAcq();
                // The image is set before the observation context, and the workspace is then shown
                // with a title built from the observation and file names.
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(img);
                RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(Commons.UiContext.Observation);
                Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format(RallazoStrings.FreeDesk_PolarimetryPhotometryEdit, Commons.UiContext.Observation.Name, imgFile == null ? "" : imgFile.Name));
            }
        }
    }
}
