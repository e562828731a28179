/*
 * Hosts the wavelength-calibration step of an echelle reduction, one order at a time. Two child
 * panels show the blaze-step input and the calibration output, one panel for the object basket and
 * one for the calibration basket. A compute request from either panel runs the step on a
 * background worker. SetContext stores the shared UiContext and calls Refresh, which points both
 * panels at the file names from GetImageName for the current order and shows that order's fit RMS.
 * The calibrate button runs a wizard against a backed-up process and, on acceptance, copies back
 * only the current order's calibration parameters and reference lines.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using OxyPlot;
using OxyPlot.Series;

using MathNet.Numerics;

using MilaVio.Img;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Common.Tools.AODL;
using MilaVio.Common.Log;
using MilaVio.Common.Context;
using MilaVio.Common.Tools.GnuPlot;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process.Step.CalibXeShel
{
    public partial class UC_CalibX_eShel : UserControl, IUiObsCommons
    {
        /// <summary>
        /// Built in the constructor with the accessibility callback and kept for the control's
        /// lifetime; the Commons setter does not replace it.
        /// </summary>
        private UcCommons m_commons;
        public UcCommons Commons
        {
            get { return m_commons; }
            // Only the viewer is taken from the assigned value; it goes into the existing
            // m_commons and becomes the client frame of both child panels, so their displays land
            // in the same viewer.
            set
            {
                m_commons.Viewer = value.Viewer;                uc_calibration.ClientFrame = uc_object.ClientFrame = value.Viewer; 
            }
        }

        /// <summary>
        /// Basket chosen by the last compute request; Compute and the completion handler read it
        /// later, so a second request before the first finishes changes what both see.
        /// </summary>
        private BasketId m_process_basket_identifier = null;

        private UserControl_WorkshopProfil m_ucProfil = new UserControl_WorkshopProfil();
        private UserControl_WorkshopImage m_ucImage = new UserControl_WorkshopImage();
        private Img.WorkingTools.UCWT_CalibX_Display m_ucwt_calibx_display = new Img.WorkingTools.UCWT_CalibX_Display();

        public UC_CalibX_eShel()
        {
            // Created before InitializeComponent so the accessibility callback is wired before any
            // XAML-driven event can reach the control.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            // The calibration display tool is registered once here and reused by the
            // full-calibration view.
            m_ucImage.AddTools(m_ucwt_calibx_display, true, false, true);
            uc_object.Background = listbox_basket.Background;
            uc_calibration.Background = listbox_basket.Background;

            // The calibration document button stays hidden, so its handler is reachable only if
            // this visibility is changed.
            this.button_generate_calibration_doc.Visibility = Visibility.Collapsed;

            LoadStrings();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-applying the stored context on every load refreshes the panels when the control
            // is shown again; a hidden control skips the work.
            if (!IsVisible) return;
           this.SetContext(this.Commons.UiContext, null); 
        }
         
        private void NotifyStatusChanged()
        {
            // Resets the status of the calibration step, saves the observation, then notifies
            // listeners, in that order, so listeners see saved data.
            Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.echelleCalibX);
            Commons.UiContext.Observation.Save();
            Commons.NotifyDataChanged(null);
        }

        private void LoadStrings()
        {
            this.button_calibrate.Content = RallazoStrings.UC_ProcessWavelength_buttonCalibrate;
            this.button_showFullCalib.Content = RallazoStrings.CalibX_ShowFullCalibration;
            this.button_calibrate.Content = RallazoStrings.UC_ProcessWavelength_buttonCalibrate;
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderWavelength;
        }

        public void SetContext(UiContext_Observation context, Object not_used)
        {  
            this.Commons.UiContext = context;
            var observation = this.Commons.UiContext.Observation;

            // The full-calibration button appears only for echelle processes, because its handler
            // needs the eShel results.
            button_showFullCalib.Visibility = Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle() ? Visibility.Visible : Visibility.Collapsed;

            this.Refresh();
        }

        public void Refresh()
        {
            RallazoObservation observation = this.Commons.UiContext.Observation;
            if (observation == null) return;
            // The current order selects both the file names and the RMS shown below.
            int current_order = Commons.UiContext.Order.Order;

            BasketHeader UC_Object_Header = Commons.UiContext.Observation.Baskets.GetBasket_MainObject().Header;
            BasketHeader UC_Calib_Header = Commons.UiContext.Observation.Baskets.GetBasket_CalibObject().Header;

            // Each panel gets a source image (blaze output) and a target image (calibration
            // output) for the same basket.
            this.uc_object.SetSource(observation, UC_Object_Header.Name, GetImageName(true, false), true
                                                , GetImageName(false, false), true 
                                                , ERallazoProcessStep.echelleCalibX);

            this.uc_calibration.SetSource(observation, UC_Calib_Header.Name, GetImageName(true, true), true
                                                   , GetImageName(false, true), true
                                                   , ERallazoProcessStep.echelleCalibX);

            ProcessResults_Echelle results = observation.Process.Results as ProcessResults_Echelle;

            if (results.CalibrationX.ContainsKey(current_order))
            {
                double rms = results.CalibrationX[current_order].RMS;
                // Positive RMS values below 0.001 are raised to 0.001 so the "0.###" format cannot
                // show them as 0; for example 0.0004 shows "0.001" and 0.01234 shows "0.012". An
                // RMS of exactly zero is treated as no result and shows "-".
                if ((rms < 0.001) && (rms > 0)) rms = 0.001;
                label_RMS.Content = (rms != 0) ? rms.ToString("0.###") : "-";
            }
            else
            {
                // No calibration entry for this order also shows "-".
                label_RMS.Content = "-";
            }
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // Skipped until initialization finishes, because the named child controls do not exist
            // before InitializeComponent.
            if (this.IsInitialized)
            {
                // The callback may arrive off the UI thread, so the enable changes are queued on
                // the dispatcher.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    this.uc_object.IsEnabled = args.Accessible;
                    this.uc_calibration.IsEnabled = args.Accessible;
                    this.button_calibrate.IsEnabled = args.Accessible;
                    this.button_showFullCalib.IsEnabled = args.Accessible; 
                }));
            }
        }




        // IMAGES
        private System.IO.FileInfo GetImageName(bool p_source, bool is_calibration)
        {
            RallazoBasket basket;
            if (is_calibration)
                basket = this.Commons.UiContext.Observation.Baskets.GetBasket_CalibObject();
            else
                basket = this.Commons.UiContext.Observation.Baskets.GetBasket_MainObject();
                
            // The source image is the blaze step's output, which is the input to this calibration;
            // the target is this step's own output.
            ERallazoProcessStep step = (p_source) ? ERallazoProcessStep.blaze : ERallazoProcessStep.echelleCalibX;

            System.IO.FileInfo image = null;
            // Echelle files are per order, so the current order goes into the file name; other
            // processes pass -1 for the order.
            if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
            {
                ProcessResults_Echelle results = ((ObsProcess_eShel)this.Commons.UiContext.Observation.Process).ResultsEshel;
                image = new System.IO.FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(basket.Header.Id, step, -1, Commons.UiContext.Order.Order));
            }
            else
            {
                image = new System.IO.FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(basket.Header.Id, step, -1, -1));
            }
                
            return image;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both panels reload their images whenever visibility flips, either way.
            this.uc_object.Refresh();
            this.uc_calibration.Refresh();
        }

        private RallazoImageProcess GetImage(bool p_source, bool p_Calib)
        {
            // Returns null when there is no main object basket, even when the calibration image is
            // requested.
            if (this.Commons.UiContext.Observation.Baskets.GetBasket_MainObject() == null) return null;
            RallazoImageProcess imageProcess;

            // The image is looked up by the full path of the file name built by GetImageName.
            RallazoImageLibrary.Instance.GetImage(GetImageName(p_source, p_Calib).FullName, out imageProcess);
            return imageProcess;
        }

        // COMPUTE /////////////////////////////////////////////
        private void button_calibrate_Click(object sender, RoutedEventArgs e)
        {
            // Without a calibration basket the wizard has nothing to work on, so the click is
            // ignored.
            if (this.Commons.UiContext.Observation.Baskets.GetBasket_CalibObject() == null) return;

            var wizard = new Window_CalibX_eShel_Wizard();
            // A duplicate of the process is taken before the wizard runs so that it can be put
            // back on cancel.
            ObsProcess save_process = this.Commons.UiContext.Observation.Process.Duplicate(true, true) as ObsProcess_eShel;

            wizard.SetContext(this.Commons.UiContext, null);

            bool? result = wizard.ShowDialog();

            // ShowDialog returns a nullable bool, and only an explicit true counts as acceptance;
            // closing the window counts as cancel.
            if (result.HasValue && (result.Value))
            {
                ProcessParams_Echelle params_eshel = wizard.Commons.UiContext.Observation.Process.Params as ProcessParams_Echelle;
                ProcessParams_Echelle params_eshel_current = Commons.UiContext.Observation.Process.Params as ProcessParams_Echelle;
            

                // Only the current order's calibration step parameters are copied from the wizard,
                // so the other orders keep their settings.
                params_eshel_current.StepParamsMgr[Commons.UiContext.Order.Order].Set(ERallazoProcessStep.echelleCalibX, params_eshel.GetStep(Commons.UiContext.Order.Order, ERallazoProcessStep.echelleCalibX, false));
                params_eshel_current.CalibrationDetection.ReferencesLines = params_eshel.CalibrationDetection.ReferencesLines;

                // The step status is reset before saving so the stored results are marked for
                // recomputation along with the new parameters.
                Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.echelleCalibX);
            
                Commons.UiContext.Observation.Save();
                Commons.NotifyDataChanged(null);
            }
            else
            {
                // On cancel, the process is replaced with the copy taken before the wizard opened.
                Commons.UiContext.Observation.Process = save_process;
            }
        
        }

        private void Process(BasketId basket_identifier)
        {
            if (Commons.UiContext.Observation == null) return;

            ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();
            // If StartProcess refuses, nothing is stored and no worker starts.
            if (!process.StartProcess()) return;

            // Stored before the worker starts, because Compute and ProcessFinished read the basket
            // from this field.
            m_process_basket_identifier = basket_identifier;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Compute;
            worker.RunWorkerCompleted += ProcessFinished;
            worker.RunWorkerAsync(process);
        }

        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread takes the configured language for both cultures, so localized text
            // and number formats match the UI thread.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            ObsProcess process = (ObsProcess)e.Argument;
            // The image id uses -1 for the image index, and the order comes from the shared
            // context at the time the worker runs.
            ProcessExecContext context = ProcessExecContext.GetContext(ERallazoProcessStep.echelleCalibX, BasketImageId.GetId(m_process_basket_identifier, -1), Commons.UiContext.Order);
            // Compute
            try
            {
                e.Result = process.ProcessStep(context);
            }
            finally
            {
                // EndProcess runs even when ProcessStep throws, pairing every successful
                // StartProcess with an end.
                process.EndProcess();
            }
        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                // Reading e.Result rethrows any exception Compute raised, so a failed step
                // is logged and handled as a false result.
                if (e.Error != null) RallazoLogger.LogError(e.Error.Message);
                this.ProcessFinished(e.Error == null && (bool) e.Result);
            }));            
        }
        private void ProcessFinished(bool p_result)
        {
           RallazoObservation observation = this.Commons.UiContext.Observation;
           // Spectra are plotted in raw ADU when the parameters keep raw levels, otherwise in
           // percent.
           EAduUnit unit = observation.Process.Params.KeepRawAduLevel ? EAduUnit.raw : EAduUnit.percent;
            // The basket stored by Process decides which panel is refreshed; any class other than
            // object or calibration leaves the display unchanged.
            EnumRallazoImageClass img_class = this.m_process_basket_identifier.RallazoType.Value ;
            switch (img_class)
            {
                case EnumRallazoImageClass.Object:
                    this.uc_object.Refresh();
                    // The profile is cleared even on failure, so a failed run leaves an empty
                    // profile rather than stale curves.
                    this.m_ucProfil.RemoveAll();
                    if (p_result)
                    {
                        var image_spectrumSuivi_avant = GetImageName(false, false);   
                        // On success the calibrated spectrum (the target image) is plotted and the
                        // profile is shown in the viewer, titled with the observation and file
                        // name.
                        this.m_ucProfil.AddSpectrum(GetImage(false, false), 0, image_spectrumSuivi_avant.Name, unit, true);
                        this.Commons.Viewer.SetContent(this.m_ucProfil, RallazoUiTools.TxtToLabel(String.Format(RallazoStrings.FreeDesk_CalibrationX, observation.Name, image_spectrumSuivi_avant.Name)));
                    }
                    break;

                case EnumRallazoImageClass.Calibration:
                    this.uc_calibration.Refresh();
                    this.m_ucProfil.RemoveAll();
                    if (p_result)
                    {
                        // Same as the object branch, but uses the calibration basket's calibrated
                        // spectrum.
                        var image_spectrumSuivi_apres = GetImageName(false, true);               
                        this.m_ucProfil.AddSpectrum(GetImage(false, true), 0, image_spectrumSuivi_apres.Name, unit, true);
                        this.Commons.Viewer.SetContent(this.m_ucProfil, RallazoUiTools.TxtToLabel(String.Format(RallazoStrings.FreeDesk_CalibrationX, observation.Name, image_spectrumSuivi_apres.Name)));
                    }
                    break;
            }
        }

        private void checkbox_spline_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void Button_showFullCalib_Click(object sender, RoutedEventArgs e)
        {
            // Only echelle processes carry the eShel results read below.
            if (!Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle()) return;

            ObsProcess_eShel observation_process = Commons.UiContext.Observation.Process as ObsProcess_eShel;
            m_ucwt_calibx_display.SetDataContext(observation_process);
           
            // Reloads the order-separation images without deleting obsolete files, so existing
            // processed files survive this display-only action.
            ProcessExecContext context = ProcessExecContext.GetContext(ERallazoProcessStep.ordersSeparation);
            context.DeleteProcessObsoletesFiles = false;
            Commons.UiContext.Observation.Process.LoadProcessedImage(context, false);

            // Shows the first calibration image's acquisition; the title names the calibration
            // basket's blaze-step file.
            RallazoImageAcq img_acq_full = observation_process.ResultsEshel.ImagesCalibration[0].GetImageAcq();
            m_ucImage.SetCurrentImage(img_acq_full);

            string title = String.Format(RallazoStrings.FreeDesk_CalibrationX, this.Commons.UiContext.Observation.Name, GetImageName(true, true).Name);
            title = RallazoUiTools.TxtToLabel(title);
            Commons.Viewer.SetContent(m_ucImage, title);
        }

        private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection on every change keeps the basket list from holding a
            // selection; setting -1 again raises no further change.
            this.listbox_basket.SelectedIndex = -1;
        }

        private void Uc_calibration_ComputeClicked(object sender, EventArgs e)
        {
            // Each panel's compute request runs the step for its own basket; the completion
            // handler uses this id to pick the panel to refresh.
            this.Process(BasketId.Calibration1);
        }

        private void Uc_object_ComputeClicked(object sender, EventArgs e)
        {
            this.Process(BasketId.Object1);
        }

        private void Uc_object_TargetImageDisplayed(object sender, EventArgs e)
        {
            
        }

        private void Uc_calibration_TargetImageDisplayed(object sender, EventArgs e)
        {
            // seulement si le graphique affiche le profil
            var content = Commons.Viewer.GetContent() as UserControl_WorkshopProfil;
            // Marks reference lines only when the viewer currently shows a profile; an image view
            // is left alone.
            if (content == null) return; 

            ObsProcess_eShel process_eshel = Commons.UiContext.Observation.Process as ObsProcess_eShel;            
            int current_order = Commons.UiContext.Order.Order;
            // Orders without calibration results get no markers.
            if (!process_eshel.ResultsEshel.CalibrationX.ContainsKey(current_order)) return;
            double[] lambda_found = process_eshel.ResultsEshel.CalibrationX[current_order].ReferenceLine_lambda_found;

            // All markers share annotation id 10, and their indices count up from 10, one per
            // line.
            int line_id = 10;
            int line_index = 10;


            foreach (var ref_line in lambda_found)
            {
                // Each found reference wavelength becomes a dashed vertical line labelled with two
                // decimals, for example 6562.817 becomes "6562.82".
                content.SetAnnotationAxialLine(line_id, line_index++, true, ref_line, 1.0, OxyPlot.LineStyle.Dash, true, RallazoStrings.UcCalibXeShelTool_ReferenceLines, ref_line.ToString("#.##"), false, Brushes.BlueViolet);
            }

            // Rescales the curve so the profile and the new markers are in view.
            content.uc_display_curve.FitToScreen(true, true, false);

        }

        
        
        private void Button_generate_calibration_doc_Click(object sender, RoutedEventArgs e)
        {

            RallazoAodl.Test();

            string file_ext = "odt";
            // The default name is the observation name plus ".calibration.odt" in the session
            // folder.
            string file_name = String.Format("{0}\\{1}.calibration.{2}", RallazoRunningContext.Instance.Session.Folder, this.Commons.UiContext.Observation.Name, file_ext);


            System.IO.FileInfo result;
            if (RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_ODT, true, file_name, out result) == false) return;
              
            // Any existing file is deleted before generation starts, so a later failure leaves no
            // file at that path.
            if (result.Exists == true) result.Delete();

            try
            {

                RallazoAodl calibration_doc = new RallazoAodl();


                calibration_doc.AddHeader("theoretical order lambda\n");
                calibration_doc.NewParagraph();

                foreach (int order in OrderTools.TheoricalOrdersCenterLambda_eShel_ang.Keys)
                {
                    // Lists every theoretical order centre in Angstroms, with the order
                    // zero-padded to three digits and the wavelength given to four decimals.
                    calibration_doc.AddText("order:" + order.ToString("000") + " lambda: " + OrderTools.TheoricalOrdersCenterLambda_eShel_ang[order].ToString("0.0000") + "\n");
                }


                calibration_doc.AddEndPage();


                ObsProcess_eShel process_eshel = Commons.UiContext.Observation.Process as ObsProcess_eShel;

                // images des ordres 
                for (int order = process_eshel.ParamsEshel.Orders.Min; order <= process_eshel.ParamsEshel.Orders.Max; order++)
                {
                    string file_name_image = String.Format("{0}\\{1}_order_{2}", RallazoRunningContext.Instance.Session.Folder, this.Commons.UiContext.Observation.Name, order);
                    RallazoGnuPlot.CreateSpectrumGraph_eShel(this.Commons.UiContext.Observation, order, file_name_image);
                }

                // Joining the current thread with a timeout simply blocks this (UI) thread for 500
                // ms before the per-order pages are built.
                Thread.CurrentThread.Join(500);


                for (int order = process_eshel.ParamsEshel.Orders.Min; order <= process_eshel.ParamsEshel.Orders.Max; order++)
                {
                    bool automatic_calibration = process_eshel.ParamsEshel.CalibrationX(order).Method == ProcessStepParams_CalibX_Echelle.WavelengthCalibrationMethod.automatic;

                    // Indexing by order throws when an order has no calibration result; the catch
                    // below then logs the error, and no document is saved.
                    var results = process_eshel.ResultsEshel.CalibrationX[order];

                    calibration_doc.AddText(String.Format("ORDER {0}\n", order));
                    calibration_doc.AddText(String.Format("Theoretical central lambda: {0}\n", OrderTools.TheoricalOrdersCenterLambda_eShel_ang[order]));
                    calibration_doc.AddText(String.Format("Min lambda: {0}\n", results.MinLambda));
                    calibration_doc.AddText(String.Format("Max lambda: {0}\n", results.MaxLambda));
                    calibration_doc.AddText(String.Format("RMS: {0}\n", results.RMS));

                    string file_name_spectrum = String.Format("{0}\\{1}_order_{2}", RallazoRunningContext.Instance.Session.Folder, this.Commons.UiContext.Observation.Name, order);
                    RallazoGnuPlot.CreateSpectrumGraph_eShel(this.Commons.UiContext.Observation, order, file_name_spectrum);

                    // The graph file is expected at the graph base name with ".png" appended.
                    calibration_doc.AddImage(file_name_spectrum + ".png", 20, 10);

                    calibration_doc.AddText("\n");
                    calibration_doc.AddEndPage();
                }

                // Written only if every order succeeded; any exception is logged with an "ODT
                // error" prefix and not rethrown.
                calibration_doc.Save(result.FullName);
            }

            catch (Exception ex) { RallazoLogger.LogError("ODT error: " + ex.Message); } 
        }
    }
}
