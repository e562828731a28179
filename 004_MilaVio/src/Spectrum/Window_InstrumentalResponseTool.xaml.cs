/*
 * Builds an instrumental response curve from a measured one-row spectrum and a reference spectrum,
 * plots each stage, and saves the curve as a FITS file. The source comes from a dropped file, a
 * file dialog or a spectrum observation of the active session. The reference comes from a
 * selection dialog. Each is divided by its own value at m_normWavelength when it arrives. Almost
 * every control handler ends in Compute, which rebuilds all derived spectra from those two stored
 * inputs through optional bounds, optional line removal, division, continuum smoothing and
 * correction of a copy of the source.
 */
using MathNet.Numerics.Interpolation;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Calibration;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Spectrum
{
    /// <summary>
    /// Logique d'interaction pour Window_InstrumentalResponseTool.xaml
    /// </summary>
    public partial class Window_InstrumentalResponseTool : Window
    {
        public event EventHandler FinalImageSaved;

        /// <summary>
        /// Kept so the save button can build its default file name next to the loaded source.
        /// </summary>
        FileInfo m_fiSource = null;
        /// <summary>
        /// Normalized source as loaded. Each Compute run starts again from it, so bounds and line
        /// removal from earlier runs do not pile up.
        /// </summary>
        RallazoImageProcess m_imgSource = null;
        RallazoImageProcess m_imgSourceBounded = null;
        RallazoImageProcess m_imageRef = null;
        RallazoImageProcess m_imgRefBounded = null;
        /// <summary>
        /// After a successful Compute this holds the smoothed ratio of source to reference, and
        /// that curve is what button_createRI_Click writes to disk.
        /// </summary>
        RallazoImageProcess m_imgIR = null;

        /// <summary>
        /// Continuum smoothing factor set by UpdateCoef from the two sliders. Its initial value of
        /// 1 matches the slider positions that button_resetContinuum_Click restores.
        /// </summary>
        double m_coef = 1;
        double m_normWavelength = 4500;
        /// <summary>
        /// Half-width used both for Balmer line removal and for the horizontal bar drawn at each
        /// line marker.
        /// </summary>
        double m_lineWidth = 30;
        /// <summary>
        /// First plot-line id for Balmer markers. Each marker uses two consecutive ids, one for its
        /// vertical line and one for its horizontal bar.
        /// </summary>
        int m_indexBalmer = 10;
        /// <summary>
        /// First plot-line id for atmospheric markers. DisplayAtmosphericLines draws two markers,
        /// so they use ids 30 to 33.
        /// </summary>
        int m_indexAtmospheric = 30;

        RallazoImageProcess m_imgResult = null;

        /// <summary>
        /// While false, closing only hides the window. Loaded spectra and settings stay in place
        /// for the next time it is shown.
        /// </summary>
        public bool CanCloseWindow = false;

        //----------------------------------------------------------


        public Window_InstrumentalResponseTool()
        {
            // Running the bounds handler here sets the bound controls' enabled state from the
            // checkbox. Its Compute call returns early because no spectra are loaded yet, which
            // leaves the save button and the Balmer checkbox disabled.
            InitializeComponent();
            checkbox_boundsActive_Click(this, null);
            LoadStrings();
            SetProfilsGroups();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, so the observation list follows changes in the session
            // made while the window was in the background.
            RefreshObs();
        }

        private void RefreshObs()
        {
            // Only observations whose process is a spectrum type are offered as sources.
            List<RallazoObservation> listObs = new List<RallazoObservation>(RallazoRunningContext.Instance.ActiveSession.OBSERVATIONS.Count);

            //--- prepare a list of valid observations ---
            foreach (var entry in RallazoRunningContext.Instance.ActiveSession.OBSERVATIONS)
            {
                if (RallazoProcessType.IsSpectrumType(entry.Value.Context.Process.ID.Type))
                    listObs.Add(entry.Value);
            }

            //--- Check if we need to refresh the list ---
            bool forceReset = false;

            // The combo box is rebuilt only when something changed: a different count, a different
            // observation at the same position, or an item whose enabled state no longer matches
            // whether its file exists.
            if (listObs.Count != combobox_observation.Items.Count)
                forceReset = true;
            else
            {
                for (int i = 0; i < listObs.Count; i++)
                {
                    if (listObs[i] != ((ComboBoxItem)combobox_observation.Items[i]).DataContext)
                    {
                        forceReset = true;
                        break;
                    }

                    var cbi = (ComboBoxItem)combobox_observation.Items[i];
                    bool isValid = GetObservationFile((RallazoObservation)cbi.DataContext).Exists;
                    if (cbi.IsEnabled != isValid)
                    {
                        forceReset = true;
                        break;
                    }
                }
            }

            if (!forceReset)
                return;

            //--- Refresh ---
            ComboBoxItem previousSelection = (ComboBoxItem)combobox_observation.SelectedItem;
            // The selection is remembered by observation reference so it can be restored after the
            // rebuild.
            RallazoObservation previousObs = null;
            if (previousSelection != null)
                previousObs = previousSelection.DataContext as RallazoObservation;

            combobox_observation.Items.Clear();

            foreach (RallazoObservation obs in listObs)
            {
                FileInfo fi = GetObservationFile(obs);
                // An item whose file is missing stays in the list but is disabled, so it cannot be
                // picked.
                int idxItem = combobox_observation.Items.Add(new ComboBoxItem()
                {
                    Content = obs.Name,
                    DataContext = obs,
                    IsEnabled = fi != null && fi.Exists,
                });

                if (obs == previousObs)
                {
                    combobox_observation.SelectedIndex = idxItem;
                }
            }
        }

        enum EImgId
        {
            /// <summary>
            /// These values double as profile ids for the plot. SetProfilsGroups and RemoveImage
            /// depend on the exact numbers.
            /// </summary>
            source = 1,
            reference = 2,
            response = 3, 
            responseSmoothed = 4, 
            result = 5,
        }

        //----------------------------------------------------------

        private void LoadStrings()
        {
            this.Title = RallazoStrings.Wnd_RiBuilder_title;
            button_loadSource.Content = RallazoStrings.Wnd_FitViewer_buttonLoad;
            label_headerSource.Content = RallazoStrings.WndRIB_Source;
            label_headerReference.Content = RallazoStrings.WndRIB_Reference;
            label_headerBounds.Content = RallazoStrings.WndRIB_Bounds;
            label_headerLines.Content = RallazoStrings.WndRIB_Lines;
            label_headerContinuum.Content = RallazoStrings.WndRIB_Continuum;
            label_headerResponse.Content = RallazoStrings.WndRIB_Response;

            label_headerRefFromFile.Content = label_headerFromFiles.Content = RallazoStrings.WndRIB_FromFiles;
            label_headerFromObs.Content = RallazoStrings.WndRIB_FromObs;
            button_selectRef.Content = RallazoStrings.UC_ProcessCalibRI_buttonSelect;

            checkbox_boundsActive.Content = RallazoStrings.Camera_UCSettings_buttonActivate;
            label_low.Content = RallazoStrings.WndRIB_Low;
            label_high.Content = RallazoStrings.WndRIB_High;
            button_boundHigh.Content = button_boundLow.Content = RallazoStrings.Camera_UCSettings_buttonSet;

            checkbox_rayBalmer.Content = RallazoStrings.WndRIB_BalmerLines;
            checkbox_showRayBalmer.Content = RallazoStrings.UCWT_Polarimetry_display;
            checkbox_linesAtmo.Content = RallazoStrings.WndRIB_AtmosphericLines;
            checkbox_showLinesAtmo.Content = RallazoStrings.UCWT_Polarimetry_display;
            label_headerLinesWidth.Content = RallazoStrings.WinCamConf_labelWidth;

            label_coarse.Content = RallazoStrings.WndRIB_Coarse;
            label_fine.Content = RallazoStrings.WndRIB_Fine;

            button_createRI.Content = RallazoStrings.PageAcquisition_button_saveFile;
            button_resetContinuum.Content = RallazoStrings.UCThreshold_Reset;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!CanCloseWindow)
            {
                e.Cancel = true;
                // Cancelling the close and hiding the window keeps this instance alive. Only when
                // CanCloseWindow is true does the close go ahead.
                this.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void ucViewer_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Note that you can have more than one file.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Only the first dropped file is loaded, and any others are ignored.
                if (files.Length == 0)
                    return;

                LoadFile(new FileInfo(files[0]));
            }
        }

        private void button_loadSource_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fi;
            if (RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_ImagesAll, false, RallazoRunningContext.Instance.ActiveSession.Folder.FullName, out fi))
            {
                LoadFile(fi);
            }
        }

        public bool LoadFile(FileInfo fi)
        {
            try
            {
                RallazoImageProcess img = new RallazoImageProcess();

                // The file must be a spectrum, meaning an image exactly one pixel high. Anything
                // taller is logged as an error and leaves the current source unchanged.
                if (img.Load(fi.FullName, true))
                {
                    if (img.Height != 1)
                    {
                        RallazoLogger.LogError(RallazoStrings.Win_IrToolsError_RequireSpectrum, LogLevel.Basic);
                        return false;
                    }

                    m_fiSource = fi;
                    label_source.Content = fi.Name;
                    m_imgSource = img;

                    // Normalization: if the value at m_normWavelength is 2500, every sample is
                    // divided by 2500 and that point becomes 1. The reference gets the same
                    // treatment, so before smoothing their ratio at that wavelength is 1.
                    double normFactor = m_imgSource.GetValueForWaveLength(m_normWavelength);
                    m_imgSource.Div(normFactor);
                    // Until the next Compute, the plotted source is an unbounded copy of the
                    // normalized spectrum.
                    m_imgSourceBounded = new RallazoImageProcess(m_imgSource);

                    SetImage(EImgId.source, m_imgSourceBounded, label_source.Content.ToString());

                    Compute();

                    return true;   
                }
            }
            catch (Exception ex)
            {
                // Any exception during loading or normalization is logged and reported as false. A
                // failed Load returns false without logging here.
                RallazoLogger.LogError(string.Format(RallazoStrings.WndFitViewer_LoadFile_Error, ex.Message), LogLevel.Basic);
            }
            return false;
        }

        //----------------------------------------------------------
        // Crap to remember position/size/state of the window
        //----------------------------------------------------------

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Window position and size go into the configuration on every change.
            RallazoConfig.INSTANCE.WindowsRiBuilder_Left = (int)this.Left;
            RallazoConfig.INSTANCE.WindowsRiBuilder_Top = (int)this.Top;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RallazoConfig.INSTANCE.WindowsRiBuilder_Width = (int)this.Width;
            RallazoConfig.INSTANCE.WindowsRiBuilder_Height = (int)this.Height;
            RallazoConfig.INSTANCE.WindowsRiBuilder_WinState = this.WindowState;
        }

        //----------------------------------------------------------

        private void combobox_observation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cbi = combobox_observation.SelectedItem as ComboBoxItem;
            if (cbi == null)
                return;

            RallazoObservation obs = cbi.DataContext as RallazoObservation;
            if (obs == null)
                return;

            bool isFinalImage;
            // The flag tells whether the fallback final file was used instead of the
            // wavelength-calibrated step file.
            FileInfo fi = GetObservationFile(obs, out isFinalImage);

            if (isFinalImage)
            {
                var param = obs.ProcessParams as ProcessParams_Spectrometry;
                if (param == null)
                    return;

                // A final file whose spectrometry parameters show a non-neutral instrumental
                // response has probably been corrected already. The user is warned, but the file
                // is still loaded.
                if (!param.CalibrationIR.NEUTRAL)
                {
                    MessageBox.Show(String.Format(RallazoStrings.Win_irTools_WarnSourceObs_irCorrected, obs.Name), RallazoStrings.Warning);
                }
            }
            LoadFile(fi);
        }

        private static FileInfo GetObservationFile(RallazoObservation obs, out bool isFinalFile)
        {
            isFinalFile = false;

            // First choice is the main object's wavelength-calibration step file. When that file
            // does not exist, the method falls back to the observation's final file and sets
            // isFinalFile. If neither exists, it returns the missing step file.
            var basket = obs.Baskets.GetBasket_MainObject();
            FileInfo fi = RallazoProcessStep.GetFileInfo(obs.Name, basket.Header, ERallazoProcessStep.calibWavelength, -1);
            if (!fi.Exists)
            {
                var fileFinal = obs.GetComputeProcess().FindFinalFile();
                if (fileFinal != null)
                {
                    fi = fileFinal;
                    isFinalFile = true;
                }
            }

            return fi;
        }

        
        private static FileInfo GetObservationFile(RallazoObservation obs)
        {
            bool isFinalFile;
            // Overload for callers that only need the file and not which kind it is.
            return GetObservationFile(obs, out isFinalFile);
        }



        //----------------------------------------------------------

        private void slider_coef_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Dragging only updates m_coef and its label. The costly Compute runs when the mouse
            // button is released.
            UpdateCoef();
        }

        private void slider_coef_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Compute();
        }

        private void slider_coefFine_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateCoef();
        }

        private void slider_coefFine_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Compute();
        }

        private void UpdateCoef()
        {
            // Coarse slider plus fine offset, used as an exponent. Coarse 0 with fine 5 gives
            // exp(0) = 1. Fine 10 gives exp(1) ≈ 2.72, and fine 0 gives exp(-1) ≈ 0.37.
            double newCoef = Math.Exp(slider_coef.Value + ((slider_coefFine.Value - 5) / 5));
   
            if (m_coef != newCoef)
            {
                m_coef = newCoef;
                // The label is refreshed only while the window is visible.
                if (this.IsVisible)
                {
                    label_coef.Content = m_coef.ToString("0.00");
                }
            }
        }
        

        //----------------------------------------------------------

        private void button_selectRef_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new Window_ReferenceSpectrumSelection();
            if (wnd.ShowDialog().Value)
            {
                m_imageRef = wnd.IMAGE_REFERENCE;
                label_refType.Content = wnd.REF;
                // The dialog may return no reference. In that case normalization is skipped and
                // the next Compute stops early.
                if (m_imageRef != null)
                {
                    double normFactor = m_imageRef.GetValueForWaveLength(m_normWavelength);
                    m_imageRef.Div(normFactor);
                }

                SetImage(EImgId.reference, m_imageRef, label_refType.Content.ToString());

                Compute();
            }
        }

        private void SetImage(EImgId id, RallazoImageProcess spectrum, string legend)
        {
            // The enum value is passed as the integer key the viewer uses for this profile.
            ucImg.SetImage((int)id, spectrum, legend, (int)id);
        }

        private void Compute()
        {
            // The save button is disabled first so that every early return below leaves it
            // disabled. Only a run that reaches the end enables it again.
            button_createRI.IsEnabled = false;

            if (m_imgSource == null || m_imageRef == null)
            {
                // Balmer removal cannot be switched until both spectra are present.
                checkbox_rayBalmer.IsEnabled = false;
                return;
            }
            checkbox_rayBalmer.IsEnabled = true;

            // Working copies are rebuilt from the stored inputs on every run.
            m_imgIR = new RallazoImageProcess(m_imgSource);
            m_imgRefBounded = new RallazoImageProcess(m_imageRef);
            m_imgSourceBounded = new RallazoImageProcess(m_imgSource);

            //--- Bounds ---

            if (checkbox_boundsActive.IsChecked.Value)
            {
                double lowWl, highWl;
                // If either bound text fails to parse, bounding is silently skipped. The spectra
                // are then used over their full range.
                if (RallazoConvert.TryParse(text_boundLow.Text, out lowWl) &&
                    RallazoConvert.TryParse(text_boundHigh.Text, out highWl))
                {
                    // The range is clamped to what both spectra cover. For example, a source
                    // spanning 3800 to 7200, a reference spanning 3500 to 7000 and requested
                    // bounds of 3000 to 7500 give 3800 to 7000.
                    lowWl = Math.Max(Math.Max(lowWl, m_imgIR.PixelLambdaStart_Angstrom), m_imageRef.PixelLambdaStart_Angstrom);
                    highWl = Math.Min(Math.Min(highWl, m_imgIR.GetWaveLengthForPixel(m_imgIR.Width)), m_imageRef.GetWaveLengthForPixel(m_imageRef.Width));
                    m_imgIR.Bound(lowWl, highWl);
                    m_imgRefBounded.Bound(lowWl, highWl);
                    m_imgSourceBounded.Bound(lowWl, highWl);
                }
            }

            // The plotted source and reference are the bounded copies before line removal. The
            // lines are removed only from the working copies that are divided.
            SetImage(EImgId.reference, m_imgRefBounded, label_refType.Content.ToString());
            SetImage(EImgId.source, m_imgSourceBounded, label_source.Content.ToString());

            //--- Remove Balmer ---
            if (checkbox_rayBalmer.IsChecked.Value)
            { 
                // Removing the same lines from both spectra before division keeps the features out
                // of the ratio.
                m_imgIR = LinesBalmer.Remove(m_imgIR, m_lineWidth);
                m_imgRefBounded = LinesBalmer.Remove(m_imgRefBounded, m_lineWidth);
            }

            //--- Remove atmospheric lines ---
            if (checkbox_linesAtmo.IsChecked.Value)
            { 
                m_imgIR = LinesAtmosphere.Remove(m_imgIR);
                m_imgRefBounded = LinesAtmosphere.Remove(m_imgRefBounded);
            }
            

            //--- Compute IR ---

            if (!m_imgIR.Divide(m_imgRefBounded))
            {
                // When division fails, the previously plotted curves stay on screen and the save
                // button stays disabled.
                RallazoLogger.LogError(RallazoStrings.Win_IrToolsCompute_Failure, LogLevel.Basic);
                return;
            }

            // The raw ratio is plotted before smoothing so the two can be compared in the same
            // plot group.
            SetImage(EImgId.response, m_imgIR, RallazoStrings.Win_IrTools_RiCurve);
            
            // m_imgIR is replaced by the smoothed continuum, so the smoothed curve is what gets
            // applied and saved.
            m_imgIR = m_imgIR.ComputeContinuum(m_coef);
            
            SetImage(EImgId.responseSmoothed, m_imgIR, RallazoStrings.Win_IrTools_RiCurveSmoothed);
            // The corrected result is built from the full, unbounded source, not from the bounded
            // copy.
            m_imgResult = new RallazoImageProcess(m_imgSource);

            //--- Apply IR ---

            if (ProcessStep_IR.ApplyIR(ref m_imgResult, m_imgIR, RallazoLogger.INSTANCE))
            {
                SetImage(EImgId.result, m_imgResult, RallazoStrings.Win_IrTools_SourceCorrected);
            }
            else
            {
                // This drops a stale corrected spectrum when applying the curve fails.
                ucImg.RemoveImage((int)EImgId.result);
            }

            button_createRI.IsEnabled = true;
        }



        void SetProfilsGroups()
        {
            // Group 1 overlays the raw and smoothed response curves. Group 2 overlays the
            // reference with the corrected source. The source profile is in neither group.
            var group_IR= new ProfilGroupDefinition();
            group_IR.GroupId = 1;
            group_IR.Label = RallazoStrings.ProfilGroupIR;
            group_IR.ProfilIds.Add((int)EImgId.response);
            group_IR.ProfilIds.Add((int)EImgId.responseSmoothed);
            ucImg.SetImagesGroup(group_IR);


            var group_ReferenceSource = new ProfilGroupDefinition();
            group_ReferenceSource.GroupId = 2;
            group_ReferenceSource.Label = RallazoStrings.ProfilGroupRefResult;
            group_ReferenceSource.ProfilIds.Add((int)EImgId.reference);
            group_ReferenceSource.ProfilIds.Add((int)EImgId.result);
            ucImg.SetImagesGroup(group_ReferenceSource);
        }

        //----------------------------------------------------------

        private void button_createRI_Click(object sender, RoutedEventArgs e)
        {
            if (m_fiSource == null)
                return;

            // The extension is replaced by "_RI.fit", so "star.fits" in the same folder becomes
            // "star_RI.fit".
            var path = m_fiSource.FullName.Substring(0, m_fiSource.FullName.Length - m_fiSource.Extension.Length) + "_RI.fit";

            FileInfo fiInfo;
            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_FITS, true, path, out fiInfo))
                return;
            
            m_imgIR.Save(fiInfo, true);

            // The user is asked only when something subscribes. The event is raised with the saved
            // file's name as its sender.
            if (FinalImageSaved != null)
            {
                if(MessageBox.Show("Do you want to set this curve ", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    FinalImageSaved(fiInfo.Name, new EventArgs());
                }
            }
        }

        //----------------------------------------------------------

        private void checkbox_rayBalmer_Click(object sender, RoutedEventArgs e)
        {
            // Markers show only when removal and display are both checked. The display checkbox
            // can only be used while removal is on.
            DisplayBalmerLines(checkbox_rayBalmer.IsChecked.Value && checkbox_showRayBalmer.IsChecked.Value);
            checkbox_showRayBalmer.IsEnabled = checkbox_rayBalmer.IsChecked.Value;
            Compute();
        }

        private void DisplayBalmerLines(bool show)
        {
            // Balmer marker ids start at m_indexBalmer and use two per line.
            DisplayLines(LinesBalmer.LINES_BALMER, m_indexBalmer, Brushes.OrangeRed, show);
        }

        private void DisplayAtmosphericLines(bool show)
        {
            // Markers are placed using the response curve, so nothing is drawn before one exists.
            if (m_imgIR == null)
                return;

            double min;
            double max;
            GetMinMax(out min, out max);

            // A local copy of the start id is advanced, so m_indexAtmospheric itself never changes
            // between calls.
            int indexUI = m_indexAtmospheric;

            // Each of the two atmospheric entries is drawn as a single marker, with half-widths of
            // 100 and 125 instead of m_lineWidth.
            DisplayLines(LinesAtmosphere.LINES_ATMOSPHERE[0], 100, max, min, ref indexUI, Brushes.RosyBrown, show);
            DisplayLines(LinesAtmosphere.LINES_ATMOSPHERE[1], 125, max, min, ref indexUI, Brushes.RosyBrown, show);

            ucImg.uc_image.m_plotModel.UpdateModel(true, true);
        }

        private void DisplayLines(double[] lines, int indexUI, Brush color, bool show)
        {
            // When showing, the vertical extent of the markers comes from the response curve's
            // overall minimum and maximum, computed once for all lines. When hiding, two ids are
            // removed per line, in the same order the show branch adds them.
            int idxUi = indexUI;

            if (show)
            { 
                double min;
                double max;
                GetMinMax(out min, out max);

                foreach (double curLine in lines)
                {
                    DisplayLines(curLine, m_lineWidth, max, min, ref idxUi, color, show);                
                }

                ucImg.uc_image.m_plotModel.UpdateModel(true, true);
            }
            else
            {
                foreach (double curLine in lines)
                {
                    ucImg.uc_image.RemoveLine(idxUi++);
                    ucImg.uc_image.RemoveLine(idxUi++);
                }
            }
        }

        private void GetMinMax(out double min, out double max)
        {
            // With no data, min stays at double.MaxValue and max at double.MinValue.
            min = double.MaxValue;
            max = double.MinValue;

            foreach (double val in m_imgIR.DATA)
            {
                if (val > max)
                    max = val;
                if (val < min)
                    min = val;
            }
        }

        private void DisplayLines(double line, double linesWidth, double top, double bottom, ref int indexUI, Brush color, bool show)
        {
            if (show)
            {
                // The horizontal bar spans line ± linesWidth at the curve's value there. For
                // example, a line at 5000 with width 30 gives a bar from 4970 to 5030.
                double lineDw = line - linesWidth;
                double lineUp = line + linesWidth;
                double at = m_imgIR.GetValueForWaveLength(line);

                // Both branches advance indexUI by two, so a caller walking several lines keeps
                // its ids in step with the ones added earlier.
                ucImg.uc_image.AddLine(indexUI++, new PointD(line, bottom), new PointD(line, top), color, 1);
                ucImg.uc_image.AddLine(indexUI++, new PointD(lineDw, at), new PointD(lineUp, at), color, 1);
            }
            else
            {
                ucImg.uc_image.RemoveLine(indexUI++);
                ucImg.uc_image.RemoveLine(indexUI++);
            }
        }


        private void radiobutton_neutral_Checked(object sender, RoutedEventArgs e)
        {
            // Neutral mode hides the reference, bounds and continuum panels.
            grid_reference.Visibility = grid_bounds.Visibility = grid_continuum.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void radiobutton_star_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void slider_raywidth_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Markers are redrawn at the new width, or hidden when there is no curve yet, before
            // the spectra are recomputed.
            DisplayBalmerLines(m_imgIR != null && checkbox_rayBalmer.IsChecked.Value && checkbox_showRayBalmer.IsChecked.Value);
            Compute();
        }

        private void slider_raywidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the width and its label change while dragging. The markers and Compute follow
            // on mouse release.
            m_lineWidth = slider_raywidth.Value;
            label_rayWidth.Content = m_lineWidth.ToString("0");
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // Sets the slider to the field's starting width so the slider, its label and
            // m_lineWidth agree from the start.
            this.slider_raywidth.Value = m_lineWidth;
        }

        private void checkbox_boundsActive_Click(object sender, RoutedEventArgs e)
        {
            bool value = checkbox_boundsActive.IsChecked.Value;
            // The bound texts and their Set buttons are usable only while bounding is active.
            label_low.IsEnabled = text_boundLow.IsEnabled = button_boundLow.IsEnabled = label_high.IsEnabled = text_boundHigh.IsEnabled = button_boundHigh.IsEnabled = value;
            Compute();
        }

        private void button_boundLow_Click(object sender, RoutedEventArgs e)
        {
            // The Set buttons just rerun Compute, which reads both bound texts again.
            Compute();
        }

        private void button_boundHigh_Click(object sender, RoutedEventArgs e)
        {
            Compute();
        }

        private void checkbox_showRayBalmer_Click(object sender, RoutedEventArgs e)
        {
            DisplayBalmerLines(checkbox_showRayBalmer.IsChecked.Value);
            Compute();
        }

        private void button_resetContinuum_Click(object sender, RoutedEventArgs e)
        {
            // These positions give exp(0 + (5 - 5) / 5) = 1. The sliders' change handlers update
            // m_coef before Compute runs.
            slider_coef.Value = 0;
            slider_coefFine.Value = 5;
            Compute();
        }

        private void checkbox_linesAtmo_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the Balmer checkbox: markers need both boxes checked, and the display box is
            // usable only while removal is on.
            DisplayAtmosphericLines(checkbox_linesAtmo.IsChecked.Value && checkbox_showLinesAtmo.IsChecked.Value);
            checkbox_showLinesAtmo.IsEnabled = checkbox_linesAtmo.IsChecked.Value;
            Compute();
        }

        private void checkbox_showLinesAtmo_Click(object sender, RoutedEventArgs e)
        {
            DisplayAtmosphericLines(checkbox_showLinesAtmo.IsChecked.Value);
            Compute();
        }
    }
}
