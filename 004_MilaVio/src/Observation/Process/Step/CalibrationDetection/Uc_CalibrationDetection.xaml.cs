/*
 * Manages the calibration-detection step of an echelle observation, covering a primary and a
 * secondary order. It shows each order's file, the RMS from its results, and a parameter editor.
 * Editing the parameters copies them into the observation, resets the step status, saves and
 * refreshes. The "calibrate" buttons open a dialog on a duplicated context and copy its parameters
 * and results back only when the dialog is confirmed. The "process" buttons run the step for one
 * order on a BackgroundWorker and refresh on the dispatcher when it completes. Double-clicking a
 * file label plots that order's spectrum with one annotation for each identified reference line.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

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
using MilaVio.Spectrum;

namespace MilaVio.Observation.Process.Step.CalibrationDetection
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibrationDetection.xaml
    /// </summary>
    public partial class UC_CalibrationDetection : UserControl, IUiObsCommons
    {
        /// <summary>
        /// Created in the constructor with the accessibility handler and kept for the control's
        /// lifetime.
        /// </summary>
        UcCommons m_commons;
        /// <summary>
        /// Order chosen by the last Process call. It is stored in a field because Compute reads it
        /// on the worker thread.
        /// </summary>
        MilaVio.Observation.Process.Common.OrderTarget m_process_order_target;

        public UcCommons Commons
        {
            get { return m_commons; }
            // Only the viewer is taken from the assigned value. The existing commons, with its
            // context and handler, stays in place.
            set { m_commons.Viewer = value.Viewer; }
        }

        //--------------------------------------------------------------------------//
        ObsProcess_eShel ProcessEshel
        {
            // Null when there is no observation or when its process is not an eShel process. The
            // parameter and result accessors below depend on this.
            get { return Commons.UiContext.Observation?.Process as ObsProcess_eShel; }
        }

        //--------------------------------------------------------------------------//
        ProcessStepParams_CalibrationDetection_eShel ParamsCalibDetection
        {
            get { return ProcessEshel?.ParamsEshel.CalibrationDetection; }
            // The assignment is dropped when there is no eShel process.
            set { if (ProcessEshel != null) ProcessEshel.ParamsEshel.CalibrationDetection = value; }
        }

        //--------------------------------------------------------------------------//
        ProcessStepResults_EchelleCalibrationDetection ResultsCalibDetection
        {
            get { return ProcessEshel?.ResultsEshel.CalibrationDetection; }
            set { if (ProcessEshel != null) ProcessEshel.ResultsEshel.CalibrationDetection = value; }
        }

        //--------------------------------------------------------------------------//
        ERallazoProcessStep ProcessStepType
        {
            // context exists ?
            get
            {
                // With no observation, the step type is unknown. Otherwise it is
                // echelleCalibDetection for echelle processes and calibX for any other.
                if (Commons.UiContext.Observation == null) return ERallazoProcessStep.unknown;
                return Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle()
                    ? ERallazoProcessStep.echelleCalibDetection
                    : ERallazoProcessStep.calibX;
            }
        }

        //------------------------------------------------------------------------//
        UserControl_WorkshopProfil m_ucProfil = new UserControl_WorkshopProfil();

        //--------------------------------------------------------------------------//
        public UC_CalibrationDetection()
        {
            // The commons must exist before InitializeComponent, since handlers wired in XAML such
            // as Loaded read Commons.
            m_commons = new UcCommons(new AccessEventHandler(OnObservationAccessibilityChanged));

            InitializeComponent();
            // Parameter edits go through OnParametersChanged, which writes them into the
            // observation.
            uc_params.DataChanged += OnParametersChanged;
            LoadStrings();

            uc_params.Left = false;

            // Both pixel-offset labels are hidden, although Refresh still fills
            // label_pixel_offset.
            label_pixel_offset_label.Visibility = label_pixel_offset.Visibility = Visibility.Collapsed;
        }

        //--------------------------------------------------------------------------//
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-applies the current context each time the control loads visibly, so the labels
            // match any changes made elsewhere.
            if (!IsVisible) return;

            // update
            SetContext(Commons.UiContext, ParamsCalibDetection);
        }

        //--------------------------------------------------------------------------//
        void NotifyStatusChanged()
        {
            // The step's status is reset before the save, so the stored observation no longer
            // reports the old result as current.
            Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ProcessStepType);
            Commons.UiContext.Observation.Save();
            Commons.NotifyDataChanged(null);
        }

        //--------------------------------------------------------------------------//
        void LoadStrings()
        {
            button_process_primary.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
            button_process_secondary.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
            label_primary.Content = RallazoStrings.PrimaryOrder;
            label_secondary.Content = RallazoStrings.SecondaryOrder;
        }

        //--------------------------------------------------------------------------//
        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderCalibrationDetection;
        }

        //--------------------------------------------------------------------------//
        public void SetContext(UiContext_Observation context, object not_used)
        {
            // The context is stored even when the process is not eShel. The editor and labels are
            // then left unchanged.
            Commons.UiContext = context;
            if (ParamsCalibDetection == null) return;

            // The editor receives the parameters together with the observation's order range as
            // bounds.
            uc_params.SetSource(ParamsCalibDetection,
                ProcessEshel.ParamsEshel.Orders.Min,
                ProcessEshel.ParamsEshel.Orders.Max);

            Refresh();
        }

        //--------------------------------------------------------------------------//
        public void Refresh()
        {
            // context exists ?
            if (Commons.UiContext.Observation == null) return;
            // Without a calibration basket there is no file or result to show.
            if (Commons.UiContext.Observation.Baskets.GetBasket_CalibObject() == null) return;
            // These headers are read but not used here; the main basket must still exist or
            // this throws.
            var mainHeader = Commons.UiContext.Observation.Baskets.GetBasket_MainObject().Header;
            // Both orders are shown from the same parameter and result objects. An order's file
            // name comes from GetImageName, and its RMS from FullRange.
            var calibHeader = Commons.UiContext.Observation.Baskets.GetBasket_CalibObject().Header;

            // primary
            textbox_primary_order.Content = ParamsCalibDetection.Primary.Order.ToString();
            textbox_secondary_order.Content = ParamsCalibDetection.Secondary.Order.ToString();

            label_primary_File.Content = RallazoUiTools.TxtToLabel(GetImageName(ParamsCalibDetection.Primary.Order).Name);
            label_primary_RMS.Content = ResultsCalibDetection.Primary.FullRange.RMS.ToString("0.##");

            // secondary
            label_secondary_File.Content =
                RallazoUiTools.TxtToLabel(GetImageName(ParamsCalibDetection.Secondary.Order).Name);
            label_secondary_RMS.Content = ResultsCalibDetection.Secondary.FullRange.RMS.ToString("0.##");

            // label_pixel_offset shows HorizontalPixelOffsetPerVerticalPixel from the results.
            label_pixel_offset.Content = ResultsCalibDetection.HorizontalPixelOffsetPerVerticalPixel.ToString();

            // The editor is re-sourced on every refresh, including the refresh that follows a
            // parameter edit.
            uc_params.SetSource(ParamsCalibDetection, ProcessEshel.ParamsEshel.Orders.Min,
                ProcessEshel.ParamsEshel.Orders.Max);
        }

        //--------------------------------------------------------------------------//
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // The change is queued on the dispatcher so the controls are updated on the UI thread.
            // The editor and all four buttons follow args.Accessible together.
            if (IsInitialized)
                Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        uc_params.IsEnabled = button_calibrate_primary.IsEnabled =
                            button_calibrate_secondary.IsEnabled =
                                button_process_secondary.IsEnabled =
                                    button_process_primary.IsEnabled = args.Accessible;
                    }));
        }

        //--------------------------------------------------------------------------//
        FileInfo GetImageName(int order)
        {
            // The path is built from the calibration basket's header id and the blaze step.
            RallazoBasket basket = Commons.UiContext.Observation.Baskets.GetBasket_CalibObject();
            ERallazoProcessStep step = ERallazoProcessStep.blaze;
            FileInfo fi = null;
            // For echelle processes the order is added to the path, with -1 in the slot before it.
            // For order 34 the call is GetFilename(id, blaze, -1, 34). Other processes ignore the
            // order.
            if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
            {
                var ech_res = ((ObsProcess_eShel)Commons.UiContext.Observation?.Process).ResultsEshel;
                fi = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(basket.Header.Id,
                    step,
                    -1, order));
            }
            else
            {
                fi = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(basket.Header.Id, step));
            }
            return fi;
        }

        //--------------------------------------------------------------------------//
        RallazoImageProcess GetImage(int order)
        {
            // Returns null when there is no main basket. Otherwise the image loaded for the
            // order's file is returned, or null if loading fails.
            if (Commons.UiContext.Observation.Baskets.GetBasket_MainObject() == null) return null;

            RallazoImageProcess image = null;
            RallazoImageLibrary.Instance.GetImage(GetImageName(order).FullName, out image);
            return image;
        }

        //--------------------------------------------------------------------------//
        void OnParametersChanged(object sender, EventArgs e)
        {
            ProcessStepParams_CalibrationDetection_eShel source = uc_params.Parameters;
            {
                // The editor's values are copied into the observation's parameter object. Then the
                // status is reset, the observation saved and listeners notified, and finally the
                // labels are refreshed.
                ParamsCalibDetection.Copy(source);
                NotifyStatusChanged();
                Refresh();
            }
        }

        //--------------------------------------------------------------------------//
        void Button_calibrate_primary_Click(object sender, RoutedEventArgs e)
        {
            // The dialog works on a duplicate, so the observation is untouched unless the dialog
            // is confirmed. Only the primary order is targeted, since OrderAll is cleared.
            UiContext_Observation context = Commons.UiContext.Duplicate(false);
            context.Order.OrderAll = false;
            context.Order.Order = ParamsCalibDetection.Primary.Order;
            calibrate_order(context);
        }

        //--------------------------------------------------------------------------//
        void Button_calibrate_secondary_Click(object sender, RoutedEventArgs e)
        {
            // Same as the primary button, but it targets the secondary order.
            UiContext_Observation context = Commons.UiContext.Duplicate(false);

            context.Order.OrderAll = false;
            context.Order.Order = ParamsCalibDetection.Secondary.Order;
            calibrate_order(context);
        }

        //--------------------------------------------------------------------------//
        void calibrate_order(UiContext_Observation context)
        {
            // Without a calibration basket no dialog opens.
            if (Commons.UiContext.Observation.Baskets.GetBasket_CalibObject() == null) return;

            Window_CalibrationDetection w = new Window_CalibrationDetection();

            w.SetContext(context, null);
            var result = w.ShowDialog();
            // Only a confirmed dialog changes anything. A cancelled one leaves parameters, results
            // and saved state as they were.
            if (result == true)
            {
                var process = w.Commons.UiContext.Observation.Process as ObsProcess_eShel;
                ParamsCalibDetection.Copy(process.ParamsEshel.CalibrationDetection);
                ResultsCalibDetection.Copy(process.ResultsEshel.CalibrationDetection);

                int order_primary = process.ParamsEshel.CalibrationDetection.Primary.Order;
                int order_secondary = process.ParamsEshel.CalibrationDetection.Secondary.Order;

                // sauvegarder les réglages de calibration "automatique"
                var ref_process = Commons.UiContext.Observation?.Process as ObsProcess_eShel;
                // Besides the detection parameters and results, the Automatic flag of each order's
                // calibration settings is copied back from the dialog. The orders used are the
                // ones the dialog ended with.
                ref_process.ParamsEshel.CalibrationX(order_primary).Automatic =
                    process.ParamsEshel.CalibrationX(order_primary).Automatic;
                ref_process.ParamsEshel.CalibrationX(order_secondary).Automatic =
                    process.ParamsEshel.CalibrationX(order_secondary).Automatic;

                Commons.UiContext.Observation.Save();
                Commons.NotifyDataChanged(null);

                // The observation is saved and listeners notified first. SetContext then reloads
                // the editor and labels from the updated data.
                SetContext(Commons.UiContext, null);
            }
        }

        //--------------------------------------------------------------------------//
        void Process(MilaVio.Observation.Process.Common.OrderTarget target_order)
        {
            if (Commons.UiContext.Observation == null) return;

            var process = Commons.UiContext.Observation.GetComputeProcess();

            // When the process cannot be started, nothing runs and the stored target stays as
            // before.
            if (!process.StartProcess())
                return;

            // Set before the worker starts, so Compute sees this order.
            m_process_order_target = target_order;

            var worker = new System.ComponentModel.BackgroundWorker();

            // Compute runs on a pool thread. ProcessFinished runs on completion and receives
            // Compute's result or exception.
            worker.DoWork += Compute;
            worker.RunWorkerCompleted += this.ProcessFinished;
            worker.RunWorkerAsync(process);
        }

        //--------------------------------------------------------------------------//
        public void Compute(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The worker thread gets the configured language for both culture settings, so
            // formatting and localized text match the UI.
            System.Threading.Thread.CurrentThread.CurrentCulture =
                System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

            var process = (ObsProcess)e.Argument;

            // Always runs the echelle calibration-detection step on the Calibration1 basket image,
            // limited to the order chosen in Process.
            ProcessExecContext context = ProcessExecContext.GetContext(ERallazoProcessStep.echelleCalibDetection,
                BasketImageId.GetId(BasketId.Calibration1), m_process_order_target);

            try
            {
                // The step's return value becomes the worker's result, which ProcessFinished
                // treats as a bool.
                e.Result = process.ProcessStep(context);
            }
            finally
            {
                // Also runs when ProcessStep throws, so the process is always ended.
                process.EndProcess();
            }
        }

        //------------------------------------------------------------------------//
        public void ProcessFinished(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The && ensures e.Result is read only when there was no error, because reading it
            // after a failure would throw. The outcome is then handled on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() => this.ProcessFinished(e.Error == null && (bool)e.Result)));
        }

        //------------------------------------------------------------------------//
        void ProcessFinished(bool p_result)
        {
            // The labels are refreshed whether the step succeeded or failed.
            Refresh();
        }

        //--------------------------------------------------------------------------//
        void Button_process_primary_Click(object sender, RoutedEventArgs e)
        {
            // Runs the step for the primary order only. The second argument is false.
            Process(MilaVio.Observation.Process.Common.OrderTarget.Get(ParamsCalibDetection.Primary.Order, false));
        }

        //--------------------------------------------------------------------------//
        void Button_process_secondary_Click(object sender, RoutedEventArgs e)
        {
            Process(MilaVio.Observation.Process.Common.OrderTarget.Get(ParamsCalibDetection.Secondary.Order, false));
        }
        //--------------------------------------------------------------------------//

        private void Listbox_rank_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // raz
            listbox_rank.SelectedIndex = -1;
        }

        //--------------------------------------------------------------------------//
        private void DisplayFile(FileInfo file_info, string title)
        {
            try
            {
                // The image is loaded once to check that it can be read. Without a viewer nothing
                // is shown.
                if (!file_info.Exists) return;

                RallazoImageProcess image = null;
                if (!RallazoImageLibrary.Instance.GetImage(file_info.FullName, out image)) return;

                if (Commons.Viewer != null)
                {
                    RallazoImageLibrary.Instance.GetImage(file_info.FullName, out image);
                    // The shared 1D viewer is placed in the frame with the given title. It is
                    // cleared and then given the spectrum as a single curve with unknown units.
                    Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_DP_1D, title);
                    RallazoRunningContext.Instance.IMAGE_DP_1D.RemoveAll();
                    RallazoRunningContext.Instance.IMAGE_DP_1D.AddSpectrum(image, 0, file_info.Name, MilaVio.Common.Units.EAduUnit.Unknown);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at info level and not raised.
                RallazoLogger.LogInfo("Displaying file failure : " + ex.Message, LogLevel.Basic, true);
            }
        }

        //--------------------------------------------------------------------------//
        void Label_primary_File_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DisplayFile(GetImageName(ParamsCalibDetection.Primary.Order), "Primary");

            // draw reference lines
            var viewer = RallazoRunningContext.Instance.IMAGE_DP_1D;
            // Annotation ids start at 10 and increase per line, so three identified lines get ids
            // 10, 11 and 12.
            int line = 10;
            int magnitude = 10;
            for (int k = 0; k < ResultsCalibDetection.Primary.FullRange.ReferenceLine_Identified_Pixel.Length; k++)
            {
                // The identified pixel and the wavelength share index k. The pixel is reduced by
                // one before plotting, and the wavelength label is formatted with "#.##", so
                // 6562.817 becomes "6562.82".
                var pix = ResultsCalibDetection.Primary.FullRange.ReferenceLine_Identified_Pixel[k] - 1;
                var lambda = ResultsCalibDetection.Primary.FullRange.ReferenceLine_lambda_found[k];

                viewer.SetAnnotationAxialLine(magnitude,
                    line++,
                    true, pix, 1D,
                    OxyPlot.LineStyle.Dash,
                    true,
                    RallazoStrings.ChartSpectrumParams_Lines,
                    lambda.ToString("#.##"),
                    false,
                    Brushes.BlueViolet);
            }

            // The view is fitted to the curve and its annotations once all lines are drawn.
            viewer.uc_display_curve.FitToScreen(true, true);
        }

        //--------------------------------------------------------------------------//
        void Label_secondary_File_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Works like the primary handler, but uses the secondary order's results and passes 2
            // as the annotations' magnitude value instead of 10.
            DisplayFile(GetImageName(ParamsCalibDetection.Secondary.Order), "Secondary");

            // draw reference lines
            var viewer = RallazoRunningContext.Instance.IMAGE_DP_1D;
            int line = 10;
            int magnitude = 2;
            for (int k = 0; k < ResultsCalibDetection.Secondary.FullRange.ReferenceLine_Identified_Pixel.Length; k++)
            {
                var pix = ResultsCalibDetection.Secondary.FullRange.ReferenceLine_Identified_Pixel[k] - 1;
                var lambda = ResultsCalibDetection.Secondary.FullRange.ReferenceLine_lambda_found[k];

                viewer.SetAnnotationAxialLine(magnitude,
                    line++,
                    true, pix, 1D,
                    OxyPlot.LineStyle.Dash,
                    true,
                    RallazoStrings.ChartSpectrumParams_Lines,
                    lambda.ToString("#.##"),
                    false,
                    Brushes.BlueViolet);
            }

            viewer.uc_display_curve.FitToScreen(true, true);
        }
    }
}
