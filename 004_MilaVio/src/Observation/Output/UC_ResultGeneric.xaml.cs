/*
 * WPF control that shows, exports and opens the final result of a processed observation.
 * SetContext stores the UI context, takes the main-object basket and refreshes. Refresh runs again
 * when the control becomes visible and when the running context reports a process status change.
 * It enables the control only when the final result file exists and loads that file into the
 * embedded graph. The button handlers look the result up in the image library by file name and
 * show it in the shared viewer, save it as FIT or DAT through a save dialog, open it in the
 * separate FIT viewer window, or replay the processing log. Every handler and Refresh read
 * Commons.UiContext, so SetContext must come first.
 */
using Microsoft.Win32;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Output
{
    public partial class UC_ResultGeneric : UserControl, IUiObsCommons
    {
        /// <summary>
        /// Created in the constructor with this control's accessibility callback; the Commons
        /// setter copies only Viewer into it, so the callback and UiContext stay this control's
        /// own.
        /// </summary>
        private UcCommons m_commons; 
        private Basket.RallazoBasket m_basketObject;
        /// <summary>
        /// Static, so the calibration/object toggle in button_show2D_Click is shared by every
        /// instance of this control.
        /// </summary>
        private static bool _showCalibrationFrame;       
        public UcCommons Commons { 
            get => m_commons;
            set
            {
                m_commons.Viewer = value.Viewer;   
            }
        }
        /// <summary>
        /// A single log viewer is reused for every log display and reset before each reload.
        /// </summary>
        private UserControl_logViewer m_ucTrace = new UserControl_logViewer();

        public UC_ResultGeneric()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);           
            InitializeComponent();

            // Status notifications call Refresh directly; Refresh re-dispatches itself when it is
            // not on the UI thread.
            RallazoRunningContext.Instance.OnProcessStatusChanged += OnProcessStatusUpdated;
            LoadStrings();
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // Notifications that arrive before initialization finishes are ignored; the enable
            // change is posted to the dispatcher so it runs on the UI thread.
            if (!IsInitialized) return;
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                IsEnabled = args.Accessible;
            }));
        }
        private void LoadStrings()
        {
            button_exportFIT.Content = RallazoStrings.UC_Result_buttonExportFIT;
            button_exportDAT.Content = RallazoStrings.UC_Result_buttonExportDAT;
            button_display.Content = RallazoStrings.UC_Result_buttonDisplay;
            button_displayLog.Content = RallazoStrings.UC_Result_buttonDisplayLog;
            button_openInViewer.Content = RallazoStrings.OpenInViewer;
        }
        private FileInfo GetResultFilename()
        {
            if (Commons.UiContext.Observation != null) return Commons.UiContext.Observation.Process.FindFinalFile();
            return null;      
        }
        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }
        public void SetContext(UiContext_Observation context, object data = null)
        {
            Commons.UiContext = context; 
            // Display and log buttons do nothing while this is null, and the export buttons fall
            // back to its first entry when no final file is found.
            m_basketObject = Commons.UiContext.Observation.Baskets.GetBasket_MainObject();
            Refresh();
        }
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible) return;
            Refresh();
        }              
        public void Refresh()
        {
            // When called from another thread, the same call is queued on the dispatcher and this
            // one returns, so everything below runs on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync((Action)(() =>
                {
                    Refresh();
                }));
                return;
            }
            // A hidden control skips the work; IsVisibleChanged calls Refresh again when it
            // becomes visible.
            if (!IsVisible) return;

            FileInfo file = GetResultFilename();
            // The control is enabled only for a final file that exists on disk; a null observation
            // already yields a null file in GetResultFilename.
            IsEnabled = (file != null && file.Exists);
            
            if(Commons.UiContext.Observation == null) return;
            Visibility visibilityPngExport = Visibility.Visible;
            // Despite the variable name, this governs the DAT export button, which is collapsed
            // for Image processes and visible for every other type.
            if (Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Image)
                visibilityPngExport = Visibility.Collapsed;
            button_exportDAT.Visibility = visibilityPngExport;
            // Reuses the PNG handler to load the final file into ucGraph at the currently selected
            // order; that handler never reads its event arguments, so null is passed.
            button_exportPNG_Click(this, null);
        }     
        private void OnProcessStatusUpdated(object sender,EventArgs e)
        {
            Refresh();
        }

        private void button_display_Click(object sender, RoutedEventArgs e)
        {
            if (m_basketObject == null) return;
            FileInfo fileIn = GetResultFilename();
            if (fileIn == null) return;
            // Spectral process types are shown as a 1-D spectrum and Image as a 2-D image;
            // ImageColor, Polarimetry and any other type leave the viewer unchanged.
            ERallazoProcessType curType = Commons.UiContext.Observation.Process.ProcessIdentifier.Type;
            switch (curType)
            {
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                case ERallazoProcessType.eShel:
                case ERallazoProcessType.Whoppshel:
                    Img.RallazoImageProcess spectrum;
                    if (!RallazoImageLibrary.Instance.GetImage(fileIn.Name, out spectrum)) return;
                    // The shared 1-D display is emptied first so that only this result is shown;
                    // the unit is raw ADU or percent depending on KeepRawAduLevel.
                    RallazoRunningContext.Instance.IMAGE_DP_1D.RemoveAll();
                    RallazoRunningContext.Instance.IMAGE_DP_1D.AddSpectrum(spectrum, 0 ,fileIn.Name,Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? MilaVio.Common.Units.EAduUnit.ADU : MilaVio.Common.Units.EAduUnit.Percent, true);
                    Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_DP_1D, string.Format(RallazoStrings.FreeDesk_Result, Commons.UiContext.Observation.Name));
                    break;
                case ERallazoProcessType.Image:
                    Img.RallazoImageAcq img;             
                    if (!RallazoImageLibrary.Instance.GetImage(fileIn.Name, out img)) return;
                    RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(img);
                    RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(Commons.UiContext.Observation);
                    Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format(RallazoStrings.FreeDesk_Result, Commons.UiContext.Observation.Name));
                    break;
                case ERallazoProcessType.ImageColor:
                    break;
                case ERallazoProcessType.Polarimetry:
                    break;
                default:
                    break;
            }           
        }
        private void button_displayLog_Click(object sender, RoutedEventArgs e)
        {
            if (m_basketObject == null) return;
            m_ucTrace.Reset();
            LogFileTracer tracer = new LogFileTracer();
            RallazoObservation observation = Commons.UiContext.Observation;
            // Linking the tracer and the log viewer to the same new logger routes the reloaded log
            // lines to the viewer, and the tracer is unlinked once the reload is done.
            tracer.SetFileInfos(Commons.UiContext.Observation.GetFilenameLog().FullName, 0, 1, observation.Process.TracerHeaderLine);                         
            RallazoLogger logger = new RallazoLogger();
            tracer.Link(logger);
            m_ucTrace.Link(logger);
            m_ucTrace.SetFileTracer(tracer);          
            tracer.Reload();      
            tracer.Unlink();                
            Commons.Viewer.SetContent(m_ucTrace, string.Format(RallazoStrings.FreeDesk_Result, Commons.UiContext.Observation.Name));
        }
        private void button_openInViewer_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fileIn = GetResultFilename();
            if (fileIn == null) return;
            // The viewer window is shown only if the file loaded.
            if (!RallazoRunningContext.Instance.WinFitViewer.LoadFile(fileIn.FullName)) return;
            RallazoRunningContext.Instance.WinFitViewer.Show();
        }
        private void button_exportFIT_Click(object sender, RoutedEventArgs e)
        {
            Img.RallazoImageProcess image;
            string filename = "";
            FileInfo fileIn = GetResultFilename();
            if (fileIn == null)
            {
                // Without a final file, the first entry of the main-object basket is exported
                // instead; an empty basket exports nothing.
                if (m_basketObject.Count == 0) return;
                filename = m_basketObject[0];
            }
            else
            {               
                filename = fileIn.Name;
            }
            if (!RallazoImageLibrary.Instance.GetImage(filename, out image))
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.UC_Result_Export_FileNotFound, filename), LogLevel.Basic);
                return;
            }
            FileInfo saveFileInfo = null;
            // The suggested path is the session folder plus the file name; cancelling the dialog
            // returns without saving.
            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_All, true, RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + filename, out saveFileInfo)) return;
            image.Save(saveFileInfo, false);          
        }
        private void button_exportDAT_Click(object sender, RoutedEventArgs e)
        {
            Img.RallazoImageProcess image;
            string filename = "";
            FileInfo fileIn = GetResultFilename();    
            if (fileIn == null)
            {
                if (m_basketObject.Count == 0) return;
                filename = m_basketObject[0];
            }
            else
            {
                filename = fileIn.Name;
            }
            if (!RallazoImageLibrary.Instance.GetImage(filename, out image))
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.UC_Result_Export_FileNotFound, filename), LogLevel.Basic);
                return;
            }
            FileInfo saveFileInfo = null;
            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_DAT, true,
                RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + Path.ChangeExtension(filename, ".dat"), out saveFileInfo)) return;
            
            image.WriteDatFile(saveFileInfo);          
        }
        private void button_exportPNG_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fileIn = GetResultFilename();
            if (fileIn == null) return;
            // Reads the final file from disk into a new image rather than from the image library,
            // and plots it at the order currently selected in the UI context.
            Img.RallazoImageProcess result = new Img.RallazoImageProcess();
            result.Load(fileIn.FullName, true);                    
            int order = Commons.UiContext.Order.Order;
            ucGraph.SetContext(Commons.UiContext.Observation, result, order);          
        }

        private void button_show2D_Click(object sender, RoutedEventArgs e)
        {
            RallazoObservation observation = Commons.UiContext.Observation;
            if (!(observation.Process is ObsProcess_Alpy600)) return;
            ObsProcess_Alpy600 obsProcessAlpy = observation.Process as ObsProcess_Alpy600;
            double[] c = obsProcessAlpy.ResultsAlpy.CalibrationX.PixelToLambdaCoefficients;
            Img.RallazoImageAcq image = new Img.RallazoImageAcq();
            // The flag is flipped before it is used, so the first click shows the calibration
            // frame, the next the object frame, and so on.
            _showCalibrationFrame = !_showCalibrationFrame;

            // Loads the geometry-step file of the chosen basket's first header id.
            image.Load(obsProcessAlpy.GetFilename(observation.Baskets[_showCalibrationFrame ? BasketId.Calibration1 : BasketId.Object1].Header.Id, Process.Common.ERallazoProcessStep.geometry, 0, -1), true);
            // The first two calibration coefficients act as start and step: with c = [4000, 2],
            // pixel 0 is at 4000 Å and each pixel adds 2 Å.
            image.PixelLambdaStart_Angstrom = c[0];
            image.PixelLambdaStep_Angstrom = c[1];
            image.Colorize(true, image.PixelLambdaStart_Angstrom, image.PixelLambdaEnd_Angstrom, false);

            RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(image);
            Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D, "Test color");
        }
    }
}
