/*
 * Shows the source and result files of one calibration step and opens either one in a viewer when
 * its label is double-clicked. SetSource stores the observation and both files, and Refresh fills
 * the two labels from them. DisplayFile reads the FITS header: a file more than one pixel high
 * goes to the shared image workshop, and any other file goes to the profile workshop as a curve.
 * When no ClientFrame has been assigned, the file is not shown here. It is handed to DisplayImage
 * subscribers instead.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum;


namespace MilaVio.Observation.Process.Step.CalibrationDetection
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibrationDetectionOrder.xaml
    /// </summary>
    public partial class UC_CalibrationDetectionOrder : UserControl
    {
        /// <summary>
        /// Event data for DisplayImage: the file to show and the profile type key, cast to int.
        /// </summary>
        public class DisplayImageEventArgs : System.EventArgs
        {
            public FileInfo FILE;
            public int ID;

            public DisplayImageEventArgs(FileInfo file, int id)
            {
                FILE = file;
                ID = id;
            }
        }

        public event System.EventHandler ComputeClicked;
        public event System.EventHandler<DisplayImageEventArgs> DisplayImage;
        public event System.EventHandler SourceImageDisplayed;
        public event System.EventHandler TargetImageDisplayed;

        /// <summary>
        /// Raises DisplayImage only when someone has subscribed, so the call is harmless when
        /// nobody listens.
        /// </summary>
        void NotifyDisplay(DisplayImageEventArgs args) { if (DisplayImage != null) DisplayImage(this, args); }

        /// <summary>
        /// Frame that hosts the workshops. While it stays null, DisplayFile raises DisplayImage
        /// instead of showing anything itself.
        /// </summary>
        public UserControl_FreeDesk ClientFrame { get; set; }
        public UserControl_WorkshopImage WS_IMG { get; set; }
        public UserControl_WorkshopProfil WS_PROFIL { get; set; }

        //--------------------------------------------------------------------------//
        RallazoObservation m_observation = null;
        /// <summary>
        /// The source and result files given to SetSource. Refresh and the double-click and
        /// header-menu handlers all read them.
        /// </summary>
        FileInfo m_fiSource = null;
        FileInfo m_fiResult = null;

        //--------------------------------------------------------------------------//
        public UC_CalibrationDetectionOrder()
        {
            InitializeComponent();

            // Binds to the shared 2D image and 1D profile workshops of the running context, so
            // this control does not own them.
            this.WS_IMG = RallazoRunningContext.Instance.IMAGE_WS_2D;
            this.WS_PROFIL = RallazoRunningContext.Instance.IMAGE_DP_1D;

            LoadString();
        }

        //--------------------------------------------------------------------------//
        void LoadString()
        {
        }

        //--------------------------------------------------------------------------//
        public void SetSource(RallazoObservation p_obs,  string sourceHeader,  FileInfo p_fiSource, FileInfo p_fiResult)
        {
            // Stores the inputs first, because Refresh reads them.
            m_observation = p_obs;
            m_fiSource = p_fiSource;
            m_fiResult = p_fiResult;

            Refresh();
        }

        //--------------------------------------------------------------------------//
        void SetUiSourceString(string text, bool missing)
        {
            // Before the XAML is initialized the labels may not exist, so the call does nothing.
            // The same guard is used in SetUiResultString.
            if (IsInitialized)
            {
                // DataContext keeps the raw text, while Content receives the text passed through
                // TxtToLabel.
                label_Source.DataContext = text;
                label_Source.Content = RallazoUiTools.TxtToLabel(text);
                label_Source.ToolTip = String.Format(RallazoStrings.DblClicToDisplay, text);

                // A missing file is shown in light coral. Otherwise the label takes the header's
                // background so it blends in.
                if (missing)
                    label_Source.Background = Brushes.LightCoral;
                else
                    label_Source.Background = label_header.Background;
            }
        }

        //--------------------------------------------------------------------------//
        void SetUiResultString(string name, bool missing)
        {
            if (IsInitialized)
            {
                label_Result.DataContext = name;
                label_Result.Content = RallazoUiTools.TxtToLabel(name);
                label_Result.ToolTip = String.Format(RallazoStrings.DblClicToDisplay, name);

                if (missing)
                    label_Result.Background = Brushes.LightCoral;
                else
                    label_Result.Background = label_header.Background;
            }
        }

        //--------------------------------------------------------------------------//
        public void Refresh()
        {
            // Any exception, such as a file that was never set, is logged rather than raised, and
            // the labels keep their previous state.
            try
            {
                // Context I
                if (m_observation == null || RallazoRunningContext.Instance == null || RallazoRunningContext.Instance.Session == null)
                {
                    // With no observation, running context or session, both labels show "-"
                    // without the missing colour.
                    SetUiSourceString("-", false);
                    SetUiResultString("-", false);
                    return;
                }

                // Header
                if (m_fiSource.Exists) SetUiSourceString(m_fiSource.Name, false);
                else SetUiSourceString("", true);

                // A result file that does not exist yet gets an empty label flagged as missing.
                if (m_fiResult.Exists) SetUiResultString(m_fiResult.Name, false);
                else SetUiResultString("", true);
            }
            catch (Exception ex) { RallazoLogger.LogError("UI Source_Result error: " + ex.Message, LogLevel.Basic, false); }
        }

        //--------------------------------------------------------------------------//
        void button_compute_Click(object sender, RoutedEventArgs e)
        {
            if (ComputeClicked != null) ComputeClicked(this, new EventArgs());
        }

        //--------------------------------------------------------------------------//
        private void label_Result_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The result is displayed as a Calibrated profile. The TargetImageDisplayed event is
            // raised afterwards even if DisplayFile returned early.
            DisplayFile(m_fiResult, RallazoSpectrumDefines.RallazoProfilTypeKey.Calibrated);
            if (TargetImageDisplayed != null) TargetImageDisplayed(this, null);
        }

        //--------------------------------------------------------------------------//
        private void label_Source_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The source is displayed as an Object profile, and then SourceImageDisplayed is
            // raised.
            DisplayFile(m_fiSource, RallazoSpectrumDefines.RallazoProfilTypeKey.Object);
            if (SourceImageDisplayed != null) SourceImageDisplayed(this, null);
        }

        //--------------------------------------------------------------------------//
        private  void DisplayFile(FileInfo file, RallazoSpectrumDefines.RallazoProfilTypeKey id = RallazoSpectrumDefines.RallazoProfilTypeKey.Object)
        {
            try
            {
                // Missing files are ignored silently, and nothing is displayed or raised.
                if (!file.Exists) return;

                if (ClientFrame == null)
                {
                    NotifyDisplay(new DisplayImageEventArgs(file, (int)id));
                    return;
                }

                FITS.FitsHeader header = null;
                // Only the header is read first, so the file's height decides which workshop to
                // use before the full image is loaded.
                if (!FITS.FitsReader.LoadHeader(file.FullName, out header)) return;

                // body
                int h;
                header.GetHeight(out h);
                // A height above 1 means a 2D frame, for example 2048x512. A height of 1 is a
                // single-row spectrum.
                if (h > 1)
                {
                    RallazoImageAcq image = null;
                    if (!RallazoImageLibrary.Instance.GetImage(file.FullName, out image)) return;
                    ClientFrame.SetContent(WS_IMG, String.Format(GetClientTitle(), m_observation.Name, file.Name));
                    WS_IMG.SetCurrentImage(image);
                    // The image is set before the observation context, and both happen after the
                    // frame switches to the image workshop.
                    WS_IMG.SetContext(m_observation, true);
                }
                else
                {
                    RallazoImageProcess image = null;
                    RallazoImageLibrary.Instance.GetImage(file.FullName, out image);
                    // Existing curves are cleared so only this file's curve is shown.
                    WS_PROFIL.RemoveAll();
                    ClientFrame.SetContent(WS_PROFIL, String.Format(GetClientTitle(), m_observation.Name, file.Name));
                    // The unit follows the process parameter: raw ADU when KeepRawAduLevel is set,
                    // otherwise ADU per second.
                    WS_PROFIL.SetCurve((int)id,image, file.Name, m_observation.Process.Params.KeepRawAduLevel ? EAduUnit.Adu : EAduUnit.AduPerSecond);
                }
            }
            catch (Exception ex) { RallazoLogger.LogInfo("Displaying file failure : " + ex.Message, LogLevel.Basic, true); }
        }

        //--------------------------------------------------------------------------//
        private string GetClientTitle()
        {
            return "";
        }

        private void menu_viewHeaderSource_Click(object sender, RoutedEventArgs e)
        {
            // Opens the FITS header viewer on the source file's full path.
            RallazoRunningContext.Instance.WinFitViewer.Show(m_fiSource.FullName);
        }

        private void menu_viewHeaderResult_Click(object sender, RoutedEventArgs e)
        {
            RallazoRunningContext.Instance.WinFitViewer.Show(m_fiResult.FullName);
        }

        private void ContextMenuSource_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void ContextMenuResult_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }
    }
}
