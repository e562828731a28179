/*
 * Renders a processed spectrum as an OxyPlot chart in a WPF user control and writes it to PNG, PDF
 * or SVG files or to the clipboard. SetContext loads the saved chart parameters, stores the
 * observation, spectrum and order, hands them to uc_parameters and queues a Refresh. After that,
 * each change event from uc_parameters copies its ChartParameters and redraws. Refresh clears the
 * model and rebuilds it in a fixed order: title, axes, annotation lines, colour band, signature
 * axis, then the spectrum curve. Export first runs the change handler to rebuild, then writes each
 * selected format under a root filename in the session folder, while the parameters reach the XML
 * file only when the save button is clicked.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using MilaVio.Common;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools.LambdaToRGB;
using MilaVio.Observation;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static System.Math;

namespace MilaVio.Spectrum.ChartCreation
    {
    /// <summary>
    /// Spectrum image creator
    /// </summary>
    public partial class UC_ExportSpectrum : UserControl
        {
        /// <summary>
        /// Formats known to Save_Oxyplot; only png, pdf and svg have a case there, so fit and dat
        /// produce no exporter and no file.
        /// </summary>
        enum EnumFileType
            {
            png,pdf,svg,fit,dat
            }

        /// <summary>
        /// Observation data
        /// </summary>
        private RallazoObservation Observation { get; set; } = new RallazoObservation();

        /// <summary>
        /// Spectrum to process
        /// </summary>
        private Img.RallazoImageProcess Spectrum { get; set; } = new Img.RallazoImageProcess();
        /// <summary>
        /// -1 means no order; RefreshTitle appends the order only when it differs from -1 and the
        /// process is echelle.
        /// </summary>
        private int Order = -1;

        /// <summary>
        /// Trace current m_filename for export
        /// </summary>
        private string m_filename { get; set; } = "";


        /// <summary>
        /// OxyPlot model
        /// </summary>
        private OxyplotModel_ExportSpectrum OxyplotModel { get; set; } = new OxyplotModel_ExportSpectrum();

        /// <summary>
        /// Chart parameters
        /// </summary>
        private SpectrumChartCreationParameters ChartParameters { get; set; } = new SpectrumChartCreationParameters();

        /// <summary>
        /// Chart parameters filename
        /// </summary>
        private string ChartParametersFilename { get { return Config.RallazoConfig.UserApplicationDataFolder + " SpectrumImageCreationParameters.xml"; } }

        /// <summary>
        /// Available colors dictionnary
        /// </summary>
        private Dictionary<string, OxyColor> color_dictionary = new Dictionary<string, OxyColor>();

        private List<Expander> m_list_expander = new List<Expander>();
        /// <summary>
        /// Captured after InitializeComponent so the save button can return to its normal colour
        /// after being turned LightCoral by an unsaved change.
        /// </summary>
        private Brush m_default_button_brush;

        /// <summary>
        /// Constructor
        /// </summary>
        public UC_ExportSpectrum()
            {
            // Saved parameters replace the defaults only when the XML file exists; otherwise the
            // default-constructed parameters stay in use.
            if (File.Exists(ChartParametersFilename))
                ChartParameters.Load(ChartParametersFilename);

            // Keyed by colour name, so brushes that map to the same name keep only the first one.
            // RefreshSpectrum looks up Spectrum_ColorName here, and a name missing from the
            // dictionary throws KeyNotFoundException, which Refresh catches and logs.
            foreach (var b in SpectrumChartCreationLineDefinition.GetBrushesList())
                {
                var c = b.ToOxyColor();
                var name = c.GetColorName();
                if (!color_dictionary.ContainsKey(name))
                    color_dictionary.Add(name, c);
                }

            // Named elements such as button_save_configuration are created by InitializeComponent,
            // so every access to them must come after this call.
            InitializeComponent();
            m_default_button_brush = button_save_configuration.Background;
            button_export.Content = RallazoStrings.ExportSpectrum_Export;
            textblock_clipboard.Text = RallazoStrings.CopyToClipboard;
            button_save_configuration.Content = RallazoStrings.SpectrumChartSaveConfiguration;
            groupbox_graph_builder.Header = RallazoStrings.ChartSpectrumParams_GraphBuilder;

            // The OxyplotModel wrapper becomes the data context, so bindings on this control
            // resolve against it.
            DataContext = OxyplotModel;
            // Events raised before IsInitialized is true, or during SetContext, are ignored by the
            // handler's guard.
            uc_parameters.OnChartParametersChanged += OnChartParametersChanged;
            }

        /// <summary>
        /// True while SetContext runs, so change events raised by uc_parameters.SetContext do not
        /// redraw with half-set context; the single redraw comes from Refresh_WithTimer instead.
        /// </summary>
        private bool m_initializing;

        /// <summary>
        /// Event on Chart parameters changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChartParametersChanged(object sender, EventArgs e)
            {
            // Skips redraws during construction and while SetContext is still assigning
            // observation, spectrum and order.
            if (m_initializing || !IsInitialized)
                return;
            // Takes the parameters object held by uc_parameters, so a later save writes whatever
            // that control currently holds.
            ChartParameters = uc_parameters.ChartParameters;

            // A boxed true sender marks an unsaved edit and colours the save button. Export passes
            // null, so it refreshes without marking anything.
            if ((sender is bool) && (bool)sender)
                button_save_configuration.Background = Brushes.LightCoral;

            Refresh();
            }

        /// <summary>
        /// Give context to this window : observation and spectrum
        /// </summary>
        public void SetContext(RallazoObservation observation, Img.RallazoImageProcess spectrum, int order)
            {
            m_initializing = true;
            if (File.Exists(ChartParametersFilename))
                ChartParameters.Load(ChartParametersFilename);

            // Raw ADU data forces vertical tick labels on in the loaded parameters before they are
            // handed to uc_parameters.
            if (observation.Process.Params.KeepRawAduLevel)
                ChartParameters.VerticalAxis_AreTickesVisible = true;

            Observation = observation;
            Spectrum = spectrum;
            Order = order;
            uc_parameters.SetContext(ChartParameters, observation, spectrum, order);

            // The refresh is queued on the dispatcher, so it does not run inline inside this call.
            Refresh_WithTimer();
            m_initializing = false;
            }

        /// <summary>
        /// Refresh the chart
        /// </summary>
        public void Refresh()
            {
            // Any exception is logged and swallowed. A failure partway through leaves the model
            // cleared and only partly rebuilt, and the final OxyplotModel.Refresh is skipped.
            try
                {
                OxyplotModel.Clear();

                RefreshTitle();
                RefreshAxis();
                RefreshLines();
                // Runs after RefreshAxis and reads screen sizes and actual axis ranges left by the
                // previous render.
                Refresh2dSpectrum();
                RefreshMiscellaneous();
                // Added after the band's scatter series, so the curve comes later in the series
                // list than the colour band.
                RefreshSpectrum();

                OxyplotModel.Refresh();
                }
            catch (Exception ex)
                {
                RallazoLogger.LogError("Spectrum exporter error : " + ex.Message);
                }
            }

        /// <summary>
        /// Add the spectrum line
        /// </summary>
        private void RefreshSpectrum()
            {
            // The curve is placed from the first pixel's wavelength and the per-pixel step, both
            // in angstroms.
            var s = OxyplotModel.AddSpectrumLine(Spectrum.DATA, Spectrum.PixelLambdaStart_Angstrom, Spectrum.PixelLambdaStep_Angstrom);
            s.Color = color_dictionary[ChartParameters.Spectrum_ColorName];
            }


        /// <summary>
        /// Draws one vertical annotation per listed line, only when Lines_Show is set. The label is
        /// the legend plus the wavelength with at most four decimals, so 4861.3 prints as "4861.3"
        /// and 6562.85171 as "6562.8517".
        /// </summary>
        private void RefreshLines()
            {
            if (ChartParameters.Lines_Show)
                foreach (var r in ChartParameters.Lines_List)
                    OxyplotModel.AddVerticalAnnotationLine(r.Wavelength, r.Legend + " " + r.Wavelength.ToString("0.####"), r.SelectedLabel.Background.ToOxyColor());
            }

        /// <summary>
        /// Covers three cases: hidden gives an empty title, default builds the title from
        /// observation data, and otherwise the custom text is used.
        /// </summary>
        private void RefreshTitle()
            {
            if (!ChartParameters.Title_Show)
                {
                OxyplotModel.SetTitle("");
                return;
                }

            if (ChartParameters.Title_Default)
                {
                // 5 is only the initial capacity; the builder grows as parts are appended.
                var sb = new StringBuilder(5);
                sb.Append(Observation.ObsObject.Name);
                // For an echelle order 34 this gives "<object name> - <localized order label> 34".
                if (Observation.Process.ProcessIdentifier.IsEchelle() && Order != -1)
                    sb.Append(string.Format(" - {0} {1}", RallazoStrings.UC_ToolCalibX_labelOrder, Order));

                double exposure, magnitude;
                if (ChartParameters.Title_Date)
                    {
                        // The image date is converted to UTC before formatting with the user's
                        // Title_DateFormat string.
                        Observation.GetImagesDate(out System.DateTime date_obs);
                    var date = date_obs.ToUniversalTime().ToString(ChartParameters.Title_DateFormat);
                    sb.Append(" - " + date);
                    }
                if (ChartParameters.Title_Observer)
                    sb.Append(" - " + Observation.Context.Observer.Name);
                if (ChartParameters.Title_Instrument)
                    sb.Append(" - " + Observation.Context.Instrument.Name);

                // The magnitude suffix is added only when GetExposure succeeds for the main object
                // basket in the current session folder.
                if (Observation.Process.Params.KeepRawAduLevel)
                    {
                    if (Observation.Baskets.GetBasket_MainObject().GetExposure(RallazoRunningContext.Instance.Session.Folder.FullName, out exposure, out magnitude))
                        {
                        var raw_adu_title = string.Format(RallazoStrings.ChartCreation_TitleRawAdu, magnitude);
                        sb.Append(" - " + raw_adu_title);
                        }
                    }

                OxyplotModel.SetTitle(sb.ToString());
                }
            else
                OxyplotModel.SetTitle(ChartParameters.Title_Custom);
            }


        /// <summary>
        /// Refresh axis
        /// </summary>
        private void RefreshAxis()
            {
            // H Axis
            OxyplotModel.HorizontalAxis.MinorGridlineStyle = ChartParameters.HorizontalAxis_MinorLinesStyle;
            // Gridline styles apply even when the axis title is hidden.
            OxyplotModel.HorizontalAxis.MajorGridlineStyle = ChartParameters.HorizontalAxis_MajorLinesStyle;
            if (ChartParameters.HorizontalAxis_IsVisible)
                {
                OxyplotModel.HorizontalAxis.Title = ChartParameters.HorizontalAxis_Legend;
                // An empty units string becomes null so the axis shows no unit.
                OxyplotModel.HorizontalAxis.Unit = ChartParameters.HorizontalAxis_Units.Length > 0 ? ChartParameters.HorizontalAxis_Units : null;
                }
            else
                {
                OxyplotModel.HorizontalAxis.Title = null;
                OxyplotModel.HorizontalAxis.Unit = null;
                }
            // Pan and zoom are disabled on both horizontal axes, so the displayed and exported
            // range is the one set below.
            OxyplotModel.HorizontalAxis.IsPanEnabled = false;
            OxyplotModel.HorizontalAxis_Color.IsPanEnabled = false;
            OxyplotModel.HorizontalAxis.IsZoomEnabled = false;
            OxyplotModel.HorizontalAxis_Color.IsZoomEnabled = false;

            // With ticks hidden, the labels are still laid out but painted transparent rather than
            // removed.
            if (ChartParameters.HorizontalAxis_AreTickesVisible)
                {
                OxyplotModel.HorizontalAxis.TickStyle = TickStyle.Outside;
                OxyplotModel.HorizontalAxis.TextColor = OxyColors.Black;
                }
            else
                {
                OxyplotModel.HorizontalAxis.TickStyle = TickStyle.None;
                OxyplotModel.HorizontalAxis.TextColor = OxyColors.Transparent;
                }

            // Each bound is independently either the custom value or the spectrum's own wavelength
            // limit.
            OxyplotModel.HorizontalAxis.Minimum = ChartParameters.HorizontalAxisRange_IsCustomMin ? ChartParameters.HorizontalAxisRange_CustomMin : Spectrum.PixelLambdaStart_Angstrom;
            OxyplotModel.HorizontalAxis.Maximum = ChartParameters.HorizontalAxisRange_IsCustomMax ? ChartParameters.HorizontalAxisRange_CustomMax : Spectrum.PixelLambdaEnd_Angstrom;

            OxyplotModel.VerticalAxis.MinorGridlineStyle = ChartParameters.VerticalAxis_MinorLinesStyle;
            OxyplotModel.VerticalAxis.MajorGridlineStyle = ChartParameters.VerticalAxis_MajorLinesStyle;
            OxyplotModel.VerticalAxis.IsPanEnabled = false;
            OxyplotModel.VerticalAxis.IsZoomEnabled = false;

            // V Axis
            var vmin = ChartParameters.VerticalAxisRange_CustomMin;
            var vmax = ChartParameters.VerticalAxisRange_CustomMax;
            // Taken over the whole data array. An empty array makes Min throw, which Refresh
            // catches and logs.
            var min = Spectrum.DATA.Min();
            var max = Spectrum.DATA.Max();
            // Automatic bounds get a 2% margin, for example min 0 and max 1.2 give pc 0.024 and a
            // range of -0.024 to 1.224. Custom bounds are used exactly as entered.
            var pc = (max - min) * 0.02;
            if (!ChartParameters.VerticalAxisRange_IsCustomMin)
                vmin = min - pc;
            if (!ChartParameters.VerticalAxisRange_IsCustomMax)
                vmax = max + pc;
            OxyplotModel.VerticalAxis.Minimum = vmin;
            OxyplotModel.VerticalAxis.Maximum = vmax;

            if (ChartParameters.Spectrum2d_Show && !ChartParameters.Spectrum2D_IsBackground)
                {
                // If I draw a color spectrum in the foreground, the chart is absolutly not visible in this area.
                // I update the vmin to decal this preservation V area.
                var barheight = ChartParameters.Spectrum2D_Height / 100;
                // A foreground band would hide the curve, so the minimum is lowered by the range
                // times Spectrum2D_Height/100, leaving room below the data.
                var barvalue = (vmax - vmin) * barheight;
                OxyplotModel.VerticalAxis.Minimum = OxyplotModel.VerticalAxis.Minimum - barvalue;
                }

            // Hidden vertical ticks use the same transparent-label approach as the horizontal
            // axis.
            if (ChartParameters.VerticalAxis_AreTickesVisible)
                {
                OxyplotModel.VerticalAxis.TickStyle = TickStyle.Outside;
                OxyplotModel.VerticalAxis.TextColor = OxyColors.Black;
                }
            else
                {
                OxyplotModel.VerticalAxis.TickStyle = TickStyle.None;
                OxyplotModel.VerticalAxis.TextColor = OxyColors.Transparent;
                }

            if (ChartParameters.VerticalAxis_IsVisible)
                {
                // Legend priority: the custom legend if it is not empty, otherwise the raw ADU
                // text when raw levels are kept, otherwise relative intensity.
                OxyplotModel.VerticalAxis.Title = ChartParameters.VerticalAxis_Legend.Length > 0 ? ChartParameters.VerticalAxis_Legend : Observation.Process.Params.KeepRawAduLevel ? RallazoStrings.RawAduLevelIntensity : RallazoStrings.SpectrumImageCreation_RelativeIntensity;
                OxyplotModel.VerticalAxis.Unit = ChartParameters.VerticalAxis_Units.Length > 0 ? ChartParameters.VerticalAxis_Units : null;
                }
            else
                {
                OxyplotModel.VerticalAxis.Title = null;
                OxyplotModel.VerticalAxis.Unit = null;
                }
            }

        /// <summary>
        /// Refresh 2D spectrum
        /// </summary>
        private void Refresh2dSpectrum()
            {
            // Builds the colour band as one colour-axis range per screen pixel, then places
            // scatter markers that draw it.
            if (ChartParameters.Spectrum2d_Show)
                {
                OxyplotModel.VerticalAxis_Locked.IsPanEnabled = false;

                var datas = Spectrum.DATA;
                var maxvalue = datas.Max();
                var rce = OxyplotModel.HorizontalAxis_Color;
                rce.ClearRanges();

                var lambdastart = Spectrum.PixelLambdaStart_Angstrom;
                var lambdaend = Spectrum.PixelLambdaEnd_Angstrom;
                
                // Uses the colour axis width from the last render, floored at 1. Before any render
                // the width can be 0, giving a single range that spans the whole spectrum.
                var rce_screenwidth = (int)Max(OxyplotModel.HorizontalAxis_Color.ScreenMax.X - OxyplotModel.HorizontalAxis_Color.ScreenMin.X, 1);
                // For example, 4000 to 7000 Å over 600 pixels gives a 5 Å step and 600 ranges.
                var lambdastep = (Spectrum.PixelLambdaEnd_Angstrom - Spectrum.PixelLambdaStart_Angstrom) / rce_screenwidth;
                // Opacity 0 to 1 maps to 0 to 255; 0.5 gives 127 because the cast truncates 127.5.
                var dataopacity = (byte)(ChartParameters.Spectrum2D_Opacity * 255);

                // Value of the minimum intensity, not absolutly 0
                var accentuation_value = ChartParameters.Spectrum2D_IntensityAccentuation / 100;
                // Raises dark pixels so the weakest signal still shows some colour; accentuation
                // scales this floor against the spectrum maximum.
                var minimumintensity = maxvalue * accentuation_value;
                var availablerange = (maxvalue - minimumintensity);

                // The loop stops before lambdaend, so the last range may extend up to one step
                // past it.
                for (var lambda = lambdastart; lambda < lambdaend; lambda += lambdastep)
                    {
                    OxyColor oxycolor;

                    // Wavelength Color
                    double r = 1, g = 1, b = 1;
                    if (ChartParameters.Spectrum2d_ColorType != default(Spectrum2dColorType))
                        {
                        // HumanVision_model_2 uses method1; every other non-default type uses
                        // method2.
                        if (ChartParameters.Spectrum2d_ColorType == Spectrum2dColorType.HumanVision_model_2)
                            LambdaToRGB_method1.GetRGB(lambda, out r, out g, out b);
                        else
                            {
                            LambdaToRGB_method2.wavelengthToRGB(lambda, out r, out g, out b);
                            if (ChartParameters.Spectrum2d_ColorType == Spectrum2dColorType.HumanvisionWithoutAttenuation)
                                {
                                // Set the max value to 1
                                var colorrgbmaxvalue = Max(r, Max(g, b));
                                // Scales the brightest channel to 1, so (0.4, 0.2, 0) becomes (1,
                                // 0.5, 0).
                                var colorrgbmaxvalueinverted = 1 / colorrgbmaxvalue;
                                r *= colorrgbmaxvalueinverted;
                                g *= colorrgbmaxvalueinverted;
                                b *= colorrgbmaxvalueinverted;
                                }
                            }
                        }

                    // Value Color
                    var pixelindex = Spectrum.GetPixelIndexForLambda(lambda);
                    // Clamped so wavelengths that map outside the data read the first or last
                    // sample.
                    pixelindex = Min(Max(pixelindex, 0), datas.Length - 1);
                    // For example, maxvalue 2 with an accentuation fraction of 0.1 gives a floor
                    // of 0.2 and an available range of 1.8. A sample of 1 then gives (0.5 × 1.8 +
                    // 0.2) / 2 = 0.55, capped at 1.
                    var intensity = Min(((datas[pixelindex] / maxvalue * availablerange) + minimumintensity) / maxvalue, 1);
                    r *= intensity;
                    g *= intensity;
                    b *= intensity;

                    oxycolor = OxyColor.FromArgb(dataopacity, (byte)(r * 255), (byte)(g * 255), (byte)(b * 255));

                    // Each range covers one step from lambda, colouring that slice of the colour
                    // axis.
                    rce.AddRange(lambda, lambda + lambdastep, oxycolor);
                    }
                // The band is drawn by this series: each marker takes its colour from axis_x_color
                // through its Value, which is the wavelength.
                var scatter = new OxyPlot.Series.ScatterSeries();
                OxyplotModel.PlotModel.Series.Add(scatter);

                // Triangle lie
                var triangle = new ScreenPoint[4];
                // The base height is the full plot area for a background band and half of it for a
                // foreground band. A 400 px area in the foreground with Spectrum2D_Height 20 gives
                // 200 × 20 / 100 = 40 px.
                var pcscreenheight = OxyplotModel.PlotModel.PlotArea.Height * (ChartParameters.Spectrum2D_IsBackground ? 1 : 0.5);
                var barheight = pcscreenheight * ChartParameters.Spectrum2D_Height / 100;
                var lw = 1;
                // Screen y grows downward, so negative y extends the 2 px wide rectangle upward
                // from the point.
                triangle[0] = new ScreenPoint(-lw, -barheight);
                triangle[1] = new ScreenPoint(-lw, 0);
                triangle[2] = new ScreenPoint(lw, 0);
                triangle[3] = new ScreenPoint(lw, -barheight);

                scatter.ColorAxisKey = "axis_x_color";
                scatter.XAxisKey = "axis_x";
                scatter.YAxisKey = "axis_y_locked";
                scatter.MarkerType = MarkerType.Custom;
                scatter.MarkerOutline = triangle;

                var ay = OxyplotModel.VerticalAxis_Locked;
                // Spectrum2D_VerticalPosition is a percentage of the locked axis range from the
                // last render; on a 0 to 100 axis, 10 places the band at 10.
                var vpixel = ay.ActualMinimum + (ChartParameters.Spectrum2D_VerticalPosition * (ay.ActualMaximum - ay.ActualMinimum) / 100);

                var lambda_double = lambdastart;
                scatter.Points.Clear();
                // One marker per step, at the same wavelengths as the colour ranges.
                for (var i = 0; lambda_double < lambdaend; i++, lambda_double += lambdastep)
                    scatter.Points.Add(new ScatterPoint(lambda_double, vpixel, 1, lambda_double, null));
                }
            }

        /// <summary>
        /// The signature is shown as the title of a dedicated vertical axis: grey, 10 pt, 85% along
        /// the axis.
        /// </summary>
        private void RefreshMiscellaneous()
            {
            // Signature
            if (ChartParameters.Miscellaneous_ShowSignature)
                {
                OxyplotModel.VerticalAxis_Signature.TitleColor = OxyColors.Gray;
                OxyplotModel.VerticalAxis_Signature.TitleFontSize = 10;
                OxyplotModel.VerticalAxis_Signature.TitlePosition = 0.85;
                OxyplotModel.VerticalAxis_Signature.AxisTitleDistance = -10;
                OxyplotModel.VerticalAxis_Signature.Title = RallazoStrings.ExportSpectrum_PrivitoSignature;
                OxyplotModel.VerticalAxis_Signature.IsAxisVisible = true;
                }
            else
                OxyplotModel.VerticalAxis_Signature.IsAxisVisible = false;
            }


        /// <summary>
        /// Export the chart as images
        /// </summary>
        private void button_export_Click(object sender, RoutedEventArgs e)
            {
            // Exports at the on-screen or custom size. The result window then lists a path for
            // each enabled format and an empty string for each disabled one, whether or not the
            // write succeeded.
            Export(false);

            // Result
            var wnd = new Window_ChartCreated();
            // Computed again here; it matches the name Export used as long as the parameters have
            // not changed in between.
            GetRootFilename(out string filename);

            string f1 = "";
            if (ChartParameters.Export_Format_PNG)
                f1 = filename + ".png";

            string f2 = "";
            if (ChartParameters.Export_Format_PDF)
                f2 = filename + ".pdf";

            string f3 = "";
            if (ChartParameters.Export_Format_SVG)
                f3 = filename + ".svg";

            wnd.SetData(f1, f2, f3);
            wnd.ShowDialog();
            }

        /// <summary>
        /// Export all
        /// </summary>
        public void Export(bool force_custom_size = false)
            {
            try
                {
                // Pulls the latest parameters from uc_parameters and redraws before writing. A
                // null sender leaves the unsaved marker alone.
                OnChartParametersChanged(null, null);

                GetRootFilename(out string filename);
                // The target folder is created if it is missing, so a custom filename with
                // subfolders can be written.
                var fi = new FileInfo(filename);
                if (!fi.Directory.Exists)
                    fi.Directory.Create();

                // Image size
                GetChartWidthAndHeight(force_custom_size, out int width, out int height);

                // Save_Oxyplot catches and logs its own errors, so one failing format does not
                // stop the others.
                if (ChartParameters.Export_Format_PDF)
                    Save_Oxyplot(EnumFileType.pdf, width, height, filename + ".pdf");

                if (ChartParameters.Export_Format_PNG)
                    Save_Oxyplot(EnumFileType.png, width, height, filename + ".png");

                if (ChartParameters.Export_Format_SVG)
                    Save_Oxyplot(EnumFileType.svg, width, height, filename + ".svg");
                }
            catch (Exception ex)
                {
                RallazoLogger.LogError("Spectrum exporter error : " + ex.Message);
                }
            }

        /// <summary>
        /// When forced, both custom dimensions are used. Otherwise each dimension is independently
        /// custom or the plot's actual size, truncated, so 812.6 becomes 812.
        /// </summary>
        private void GetChartWidthAndHeight(bool force_custom_size, out int width, out int height)
            {
            width = ChartParameters.Export_CustomChartWidth;
            height = ChartParameters.Export_CustomChartHeight;
            if (!force_custom_size)
                {
                if (!ChartParameters.Export_UseCustomChartWidth)
                    width = (int)uc_plot.ActualWidth;

                if (!ChartParameters.Export_UseCustomChartHeight)
                    height = (int)uc_plot.ActualHeight;
                }
            }


        /// <summary>
        /// Compute base filename for export
        /// </summary>
        public void GetRootFilename(out string filename)
            {
            // Builds the path in the session folder from the custom or default filename, then
            // removes any extension, so "spectrum.png" becomes ".../spectrum".
            string path;
            if (ChartParameters.Export_UseCustomFilename)
                path = RallazoRunningContext.Instance.Session.Folder.FullName + @"\" + ChartParameters.Export_CustomFilename;
            else
                path = RallazoRunningContext.Instance.Session.Folder.FullName + @"\" + uc_parameters.DefaultFilename;

            // extension and filename
            var fi = new FileInfo(path);
            var e = fi.Extension.Length == 0 ? 0 : fi.Extension.Length;
            filename = fi.FullName.Substring(0, fi.FullName.Length - e);
            }

        /// <summary>
        /// Exceptions are caught per format and logged with the format name.
        /// </summary>
        private void Save_Oxyplot(EnumFileType file_type, int width, int height, string filename)
            {
            try
                {
                IExporter exporter = null;
                switch (file_type)
                    {
                    case EnumFileType.png:
                        var png_exporter = new OxyPlot.Wpf.PngExporter
                            {
                            Width = width,
                            Height = height,
                            };
                        // The transparent option applies only to PNG.
                        if (ChartParameters.Miscellaneous_TransparentPngBackground)
                            png_exporter.Background = OxyColors.Transparent;
                        exporter = png_exporter;
                        break;

                    case EnumFileType.pdf:
                        // PDF pages are white where the chart paints nothing; the transparent
                        // option applies only to PNG.
                        exporter = new PdfExporter
                            {
                            Width = width,
                            Height = height,
                            };
                        break;

                    case EnumFileType.svg:
                        exporter = new OxyPlot.SvgExporter
                            {
                            Width = width,
                            Height = height,
                            };
                        break;
                    }

                // The exporter stays null for fit and dat, so nothing is written for them.
                if (exporter != null)
                    OxyplotModel.Export(exporter, filename);
                }
            catch (Exception ex)
                {
                RallazoLogger.LogError("Oxyplot exporter error for type " + Enum.GetName(typeof(EnumFileType), file_type) + ": " + ex.Message);
                }
            }


        /// <summary>
        /// OemPlus is sent again as the numeric-keypad add key and D6 as the keypad subtract key,
        /// through WinForms SendKeys, which waits until the keys are processed.
        /// </summary>
        private void uc_plot_KeyUp(object sender, KeyEventArgs e)
            {
            switch (e.Key)
                {
                case Key.OemPlus:
                    System.Windows.Forms.SendKeys.SendWait("{ADD}");
                    break;
                case Key.D6:
                    System.Windows.Forms.SendKeys.SendWait("{SUBTRACT}");
                    break;
                }
            }

        private void Refresh_WithTimer()
            {
            // Joining the current thread just blocks it for 10 ms before the refresh is queued.
            Thread.CurrentThread.Join(10);
            Dispatcher.InvokeAsync(() => Refresh());
            }

        /// <summary>
        /// Passes the plot's actual size to uc_parameters.
        /// </summary>
        private void uc_plot_SizeChanged(object sender, SizeChangedEventArgs e)
            {
            if (!IsInitialized)
                return;
            uc_parameters.ActualChartWidth = uc_plot.ActualWidth;
            uc_parameters.ActualChartHeight = uc_plot.ActualHeight;
            }

        private void button_clipboard_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                // Uses the same size rules as a non-forced export.
                GetChartWidthAndHeight(false, out int width, out int height);

                var exporter = new OxyPlot.Wpf.PngExporter
                    {
                    Width = width,
                    Height = height,
                    };
                if (ChartParameters.Miscellaneous_TransparentPngBackground)
                    exporter.Background = OxyColors.Transparent;
                // Copies the model as it currently stands, with no refresh beforehand.
                Clipboard.SetImage(exporter.ExportToBitmap(OxyplotModel.PlotModel));
                }
            catch (Exception ex)
                {
                RallazoLogger.LogError("Oxyplot copy to clipboard error: " + ex.Message);
                }
            }

        private void button_save_configuration_Click(object sender, RoutedEventArgs e)
            {
            // Clears the unsaved marker and writes the current parameters to the XML file in the
            // user application data folder.
            button_save_configuration.Background = m_default_button_brush;
            ChartParameters.Save(ChartParametersFilename);
            }
        }
    }
