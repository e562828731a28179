/*
 * A WPF control that shows one processing step of an observation as a source file and a result
 * file, and lets the user open either one. SetSource stores the observation, both files, the step
 * and the two spectrum flags, then calls Refresh. Refresh rebuilds the two labels, colouring a
 * label when its file is missing while the step status is known, and shows or hides the "add to
 * viewer" menu items. Double-clicking a label calls DisplayFile, which either hands the file to
 * the owner through DisplayImage or shows it in the 2D or 1D viewer inside ClientFrame. The
 * compute button is passed on only as the ComputeClicked event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Observation.Common;
using MilaVio.Spectrum;
using MilaVio.Resources.Localization;
using System.IO;
using OxyPlot.Series;
using MilaVio.Observation.Basket;
using FITS;
using OxyPlot.Wpf;
using static MilaVio.Spectrum.RallazoSpectrumDefines;

namespace MilaVio.Observation.Process.Common
{
    /// <summary>
    /// UC_ProcessSource2Result.xaml : UserControl of navigation
    /// </summary>
    public partial class UC_ProcessSource2Result : UserControl
    {
        #region Event implementation
        /// <summary>
        /// Event data for DisplayImage; DisplayFile fills ID with the integer value of a
        /// RallazoProfilTypeKey (Object for the source, Calibrated for the result).
        /// </summary>
        public class DisplayImageEventArgs : EventArgs
        {
            public FileInfo FILE;
            public int ID;
            public DisplayImageEventArgs(FileInfo file, int id)
            {
                FILE = file;
                ID = id;
            }
        }

        #endregion Event implementation

        /// <summary>
        /// State written only by SetSource and read by Refresh, DisplayFile, GetClientTitle and the
        /// context-menu handlers.
        /// </summary>
        private RallazoObservation m_observation;
        private FileInfo m_fiSource;
        private FileInfo m_fiResult;
        private ERallazoProcessStep m_step;
        private Boolean m_isSourceSpectrum = false, m_isResultSpectrum = false;

        /// <summary>
        /// Passed as showTool to Viewer2D.SetContext when the source label is double-clicked; it
        /// has no effect on the 1D path.
        /// </summary>
        public Boolean ShowUiTools_Source { get; set; } = true;

        public Boolean ShowUiTools_Target { get; set; } = true;

        public event EventHandler ComputeClicked;
        public event EventHandler<DisplayImageEventArgs> DisplayImage;
        public event EventHandler SourceImageDisplayed;
        public event EventHandler TargetImageDisplayed;

        /// <summary>
        /// Both viewers default to the shared instances held by the running context, read when the
        /// control is constructed.
        /// </summary>
        public UserControl_WorkshopImage Viewer2D { get; set; } = RallazoRunningContext.Instance.IMAGE_WS_2D;
        public UserControl_WorkshopProfil Viewer1D { get; set; } = RallazoRunningContext.Instance.IMAGE_DP_1D;
        /// <summary>
        /// When left null, DisplayFile shows nothing itself and raises DisplayImage instead.
        /// </summary>
        public UserControl_FreeDesk ClientFrame { get; set; }

        public UC_ProcessSource2Result()
        {
            InitializeComponent();

            // Runs after InitializeComponent because the named controls it fills only exist from
            // then on.
            LoadString();
        }
        private void LoadString()
        {
            button_compute.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
            label_header.Content = RallazoStrings.UC_NavigateBasketProcess_labelHeader;
            label_labelResult.Content = RallazoStrings.UC_NavigateBasketProcess_labelResult;
            menu_viewHeaderSource.Header = RallazoStrings.Menu_viewHeader;
            menu_viewHeaderResult.Header = RallazoStrings.Menu_viewHeader;
            menu_addSourceToViewer.Header = RallazoStrings.Menu_AddCurveToViewer;
            menu_addResultToViewer.Header = RallazoStrings.Menu_AddCurveToViewer;
        }

        private void NotifyDisplay(DisplayImageEventArgs args)
        {         
            if (DisplayImage != null)
                DisplayImage(this, args);
        }

        /// <summary>
        /// All fields are assigned before Refresh so it sees the new file pair and step;
        /// sourceHeader replaces the localized header set in LoadString.
        /// </summary>
        public void SetSource(RallazoObservation p_obs, string sourceHeader, FileInfo p_fiSource, Boolean is_source_spectrum, FileInfo p_fiResult, Boolean is_result_spectrum, ERallazoProcessStep p_step)
        {
            label_header.Content = sourceHeader;

            m_observation = p_obs;

            m_fiSource = p_fiSource;
            m_fiResult = p_fiResult;

            m_step = p_step;

            m_isSourceSpectrum = is_source_spectrum;
            m_isResultSpectrum = is_result_spectrum;

            Refresh();
        }
        /// <summary>
        /// DataContext keeps the raw text while Content holds the TxtToLabel form; a non-missing
        /// label copies the header background, which clears an earlier coral colour.
        /// </summary>
        private void SetUiSourceString(String text, bool missing)
        {
            if (this.IsInitialized)
            {
                label_Source.DataContext = text;
                label_Source.Content = RallazoUiTools.TxtToLabel(text);
                label_Source.ToolTip = string.Format(RallazoStrings.DblClicToDisplay, text);

                if (missing)
                    label_Source.Background = Brushes.LightCoral;
                else
                    label_Source.Background = label_header.Background;
            }
        }
        private void SetUiResultString(String name, bool missing)
        {
            if (this.IsInitialized)
            {
                label_Result.DataContext = name;
                label_Result.Content = RallazoUiTools.TxtToLabel(name);
                label_Result.ToolTip = string.Format(RallazoStrings.DblClicToDisplay, name);

                if (missing)
                    label_Result.Background = Brushes.LightCoral;
                else
                    label_Result.Background = label_header.Background;
            }
        }
        public void Refresh()
        {
            try
            {
                // With no observation or session, both labels show "-" and are never marked
                // missing.
                if (m_observation == null || RallazoRunningContext.Instance == null || RallazoRunningContext.Instance.Session == null)
                {
                    SetUiSourceString("-", false);
                    SetUiResultString("-", false);
                }
                else
                {
                    ERallazoStatus status = m_observation.Process.GetStatus(m_step);

                    // A missing source shows an empty label and turns coral unless the step status
                    // is Unknown.
                    if (File.Exists(m_fiSource.FullName))
                        SetUiSourceString(m_fiSource.Name, false);
                    else
                        SetUiSourceString("", status != ERallazoStatus.Unknown);

                    // A missing result is flagged only when the source exists and the status is
                    // known; if both files are absent, only the source turns coral, pointing at
                    // the first missing file.
                    if (File.Exists(m_fiResult.FullName))
                        SetUiResultString(m_fiResult.Name, false);
                    else
                        SetUiResultString("", File.Exists(m_fiSource.FullName) ? (status != ERallazoStatus.Unknown) : false);
                }

                // These run on both branches, so the menu items follow the spectrum flags even
                // when the labels show "-".
                menu_addSourceToViewer.Visibility = m_isSourceSpectrum ? Visibility.Visible : Visibility.Collapsed;
                menu_addResultToViewer.Visibility = m_isResultSpectrum ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception e)
            {
                // Any exception is only logged, and the labels keep whatever state they had
                // reached.
                RallazoLogger.LogError("UI Source_Result error: " + e.Message);
            }
        }

        private void button_compute_Click(object sender, RoutedEventArgs e)
        {
            if (ComputeClicked != null)
                ComputeClicked(this, new EventArgs());
        }

        private void label_Result_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            DisplayFile(m_fiResult, ShowUiTools_Target, RallazoProfilTypeKey.Calibrated);

            // Raised with null arguments even when DisplayFile returned early because the file was
            // missing or could not be loaded.
            if (TargetImageDisplayed != null)
                TargetImageDisplayed(this, null);
        }

        private void label_Source_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DisplayFile(m_fiSource, ShowUiTools_Source, RallazoProfilTypeKey.Object);

            if (SourceImageDisplayed != null)
                SourceImageDisplayed(this, null);
        }        

        /// <summary>
        /// id becomes the curve id in Viewer1D or the ID in DisplayImageEventArgs.
        /// </summary>
        public void DisplayFile(FileInfo file, bool showTool, RallazoProfilTypeKey id = RallazoProfilTypeKey.Object)
        {
            try
            {
                // A file that does not exist is ignored silently: no event, no viewer change.
                if (!File.Exists(file.FullName))
                    return;

                if (ClientFrame == null)
                {
                    NotifyDisplay(new DisplayImageEventArgs(file, (int)id));
                    return;
                }

                FitsHeader header;
                // An unreadable FITS header ends the display without any message.
                if (!FitsReader.LoadHeader(file.FullName, out header))
                    return;

                //: check format of the result
                Int32 height;
                header.GetHeight(out height);

                // A header height above 1 means a 2D image; a height of 1 (a single-row spectrum
                // profile, for example) goes to the 1D curve viewer.
                if (height > 1)
                {
                    RallazoImageAcq img;
                    if (!RallazoImageLibrary.Instance.GetImage(file.FullName, out img))
                        return;

                    // The step title is a format string: {0} receives the observation name and {1}
                    // the file name.
                    ClientFrame.SetContent(Viewer2D, String.Format(GetClientTitle(), m_observation.Name, file.Name));

                    Viewer2D.SetCurrentImage( img);
                    Viewer2D.SetContext(m_observation, showTool);                   
                }
                else
                {
                    RallazoImageProcess img;
                    RallazoImageLibrary.Instance.GetImage(file.FullName, out img);

                    // Previous curves are cleared so the viewer holds only this file.
                    Viewer1D.RemoveAll();

                    ClientFrame.SetContent(Viewer1D, String.Format(GetClientTitle(), m_observation.Name, file.Name));

                    // With KeepRawAduLevel set, the unit is left Unknown; otherwise the curve is
                    // treated as 16-bit unsigned ADU.
                    Viewer1D.SetCurve((Int32)id, img, file.Name, m_observation.Process.Params.KeepRawAduLevel ? EAduUnit.Unknown : EAduUnit.Adu16BitsUnsigned);
                    // Rescales the plot axes to the newly loaded curve.
                    Viewer1D.uc_display_curve.OxyplotModel.Fit(true, true, true);
                }
            }
            catch (Exception e)
            {
                // Display errors are logged at info level, not as errors.
                RallazoLogger.LogInfo("Displaying file failure : " + e.Message);
            }

        }

        /// <summary>
        /// Each listed step maps to its own localized title format; any other step falls back to
        /// "{0} {1}", which yields "observation file".
        /// </summary>
        private String GetClientTitle()
        {
            switch (m_step)
            {
                case ERallazoProcessStep.master:
                    return RallazoStrings.FreeDesk_Master;
                case ERallazoProcessStep.preprocess:
                    return RallazoStrings.FreeDesk_PreProcess;
                case ERallazoProcessStep.extraction:
                    return RallazoStrings.FreeDesk_Extraction;
                case ERallazoProcessStep.stack:
                    return RallazoStrings.FreeDesk_Stack;
                case ERallazoProcessStep.geometry:
                    return RallazoStrings.FreeDesk_Geometry;
                case ERallazoProcessStep.calibIR:
                    return RallazoStrings.FreeDesk_IR;
                case ERallazoProcessStep.registration:
                    return RallazoStrings.FreeDesk_Registration;
                case ERallazoProcessStep.Scale:
                    return RallazoStrings.FreeDesk_Scale;
                case ERallazoProcessStep.Crop:
                    return RallazoStrings.FreeDesk_Crop;
                case ERallazoProcessStep.echelleFinal:
                    return RallazoStrings.FreeDesk_Final;
            }
            return "{0} {1}";
        }

        #region ContextMenu Source       

        private void menu_viewHeaderSource_Click(object sender, RoutedEventArgs e)
        {
            // Opens the FITS header viewer on the source path; existence is not checked here.
            RallazoRunningContext.Instance.WinFitViewer.Show(m_fiSource.FullName);
        }
        private void menu_addSourceToViewer_Click(object sender, RoutedEventArgs e)
        {
            // The menu item is visible only when the source is flagged as a spectrum, so this
            // handler is reached only in that case.
            RallazoRunningContext.Instance.WinFitViewer.AddSpectrum(m_fiSource.FullName);
        }
        #endregion ContextMenu

        #region ContextMenu Result

        private void menu_viewHeaderResult_Click(object sender, RoutedEventArgs e)
        {
            // Same as the source header view, but for the result file.
            RallazoRunningContext.Instance.WinFitViewer.Show(m_fiResult.FullName);
        }
        private void menu_addResultToViewer_Click(object sender, RoutedEventArgs e)
        {
            // Reached only when the result is flagged as a spectrum, because Refresh hides the
            // menu item otherwise.
            RallazoRunningContext.Instance.WinFitViewer.AddSpectrum(m_fiResult.FullName);
        }
        #endregion ContextMenu       

        private void ContextMenuSource_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void ContextMenuResult_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }
    }
}
