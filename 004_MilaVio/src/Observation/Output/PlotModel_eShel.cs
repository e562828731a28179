/*
 * Holds an OxyPlot model that draws spectra against a wavelength axis, whose background can be
 * tinted band by band with visible colors, and straight line series each given by two points.
 * Spectra and lines are kept in two dictionaries keyed by caller-chosen integers, and adding under
 * an existing key replaces that entry. Series points are only built when UpdateModel runs. The
 * parameterless overload rebuilds every series and gathers the combined extents into m_axisScale,
 * which UpdateAxis then zooms to, so Fit calls the two in that order. Mouse moves are converted to
 * data coordinates through the first stored spectrum and raised as MouseMoved.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Img.OxyTools;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace MilaVio.Observation.Output
{
    /// <summary>
    /// Plot model class to display eShel spectra
    /// </summary>
    public class PlotModel_eShel : INotifyPropertyChanged
    {
        private PlotModel m_plotModel = null;
        private bool m_useNorm = false;

        public PlotModel PlotModeleShel
        {
            get { return m_plotModel; }
            // Raising PropertyChanged lets a view bound to PlotModeleShel pick up a replaced
            // model.
            set
            {
                m_plotModel = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged("PlotModeleShel");
            }
        }

        /// <summary>
        /// Wavelenth Axis reference pour le plot
        /// </summary>
        public RangeColorAxis HorizontalAxis_Color { get; set; }

        /// <summary>
        /// Vertical axis reference pour le plot
        /// </summary>
        public LinearAxis VerticalAxis { get; set; }

        /// <summary>
        /// Key of the color axis. AddCurve gives its series the same literal as XAxisKey, so both
        /// must change together.
        /// </summary>
        public string HorizontalAxisName = "axis_x_color";

        /// <summary>
        /// Spectrum entries keyed by the caller's int; each holds its LineSeries, the source image
        /// data and whether it counts for auto-scaling.
        /// </summary>
        private Dictionary<int, OxyplotSpectrumData> m_dicSpectrum = new Dictionary<int, OxyplotSpectrumData>();
        /// <summary>
        /// Line entries whose series get exactly two points, PT1 and PT2, in UpdateModelVertical.
        /// </summary>
        private Dictionary<int, OxyplotLineData> m_dicLine = new Dictionary<int, OxyplotLineData>();
        private Dictionary<int, Annotation> m_dicAnnotation = new Dictionary<int, Annotation>();
        /// <summary>
        /// Combined extents of the auto-scaled spectra, replaced with a fresh instance at the start
        /// of each full UpdateModel.
        /// </summary>
        private OxyplotScaleData m_axisScale = new OxyplotScaleData();

        /// <summary>
        /// Plot model class to display spectrum
        /// </summary>
        public PlotModel_eShel()
        {   
            // Create the plot model
            m_plotModel = new PlotModel();
            // Of these handlers, MouseMove is the one that feeds the public MouseMoved event.
            m_plotModel.MouseDown += MouseLeftButtonDown;
            m_plotModel.MouseMove += MouseMove;
            m_plotModel.MouseUp += MouseLeftButtonUp;

            // Add axis color
            RangeColorAxis axis_color = new RangeColorAxis();
            axis_color.Key = HorizontalAxisName;
            axis_color.Position = AxisPosition.Bottom;
            axis_color.AxisDistance = 0;
            axis_color.MajorGridlineStyle = LineStyle.None;
            axis_color.MinorGridlineStyle = LineStyle.Dot;
            axis_color.Unit = RallazoStrings.Angstrom;
            axis_color.Title = RallazoStrings.Wavelength;
            axis_color.TextColor = OxyColors.Black;
            axis_color.TickStyle = TickStyle.Inside;
            HorizontalAxis_Color = axis_color;
            // PlotModeleShel returns m_plotModel here, so both axes land on the same model.
            PlotModeleShel.Axes.Add(HorizontalAxis_Color);

            // Add vertical axis
            LinearAxis axis_vertical = new LinearAxis();
            // Must match AXIS_Y in AddCurve, or spectrum series will not bind to this axis.
            axis_vertical.Key = "axis_y";
            axis_vertical.Position = AxisPosition.Left;
            axis_vertical.MajorGridlineStyle = LineStyle.None;
            axis_vertical.MinorGridlineStyle = LineStyle.Dot;
            axis_vertical.Title = "ADU";

            VerticalAxis = axis_vertical;
            m_plotModel.Axes.Add(VerticalAxis);
        }

        /// <summary>
        /// Fit
        /// </summary>
        public void Fit(bool horizontal, bool vertical, bool useNorm)
        {
            if (m_plotModel == null)
                return;

            // The model is rebuilt first because UpdateAxis reads m_axisScale, which only the
            // parameterless UpdateModel refills.
            UpdateModel(horizontal, vertical);

            UpdateAxis(horizontal, vertical, useNorm);
        }

        /// <summary>
        /// Update axis
        /// </summary>
        public void UpdateAxis(bool horizontal, bool vertical, bool useNorm)
        {
            m_useNorm = useNorm;

            // Axis scale
            double valMax = useNorm ? m_axisScale.X_NOR : m_axisScale.X_MAX;

            // Vertical
            double maxVal = useNorm ? m_axisScale.Y_MAX_NORM : m_axisScale.Y_MAX;
            // In normalized mode the vertical range and the horizontal upper bound (X_NOR) come
            // from the normalized extents, while X_MIN is shared by both modes.
            double minVal = useNorm ? m_axisScale.Y_MIN_NORM : m_axisScale.Y_MIN;

            // Horizontal
            if (horizontal && m_axisScale.X_MIN <= valMax)
            {
                HorizontalAxis_Color.Zoom(m_axisScale.X_MIN, valMax);
            }

            // Zoom is applied only when min <= max, so an inverted range is never set on an axis.
            if (vertical && minVal <= maxVal)
            {
                VerticalAxis.Zoom(minVal, maxVal);
            }

            // A redraw is requested only when at least one axis was asked for.
            if (horizontal || vertical)
                RefreshDisplay();
        }

        public void ShowAxisLegend(bool show)
        {
            m_plotModel.IsLegendVisible = show;
        }

        /// <summary>
        /// Set axis legend
        /// </summary>
        public void SetHorizontalAxisLegend(string horizontal_axis_legend, string horizontal_axis_unit)
        {
            // Set Horizontal axis
            HorizontalAxis_Color.Unit = horizontal_axis_unit;
            HorizontalAxis_Color.Title = horizontal_axis_legend;
        }

        /// <summary>
        /// Set axis legend
        /// </summary>
        public void SetVerticalAxisLegend(string vertical_axis_legend, string vertical_axis_unit)
        {
            // Set vertical axis
            VerticalAxis.Unit = vertical_axis_unit;
            VerticalAxis.Title = vertical_axis_legend;
        }

        /// <summary>
        /// Builds one color band per step from lambda_start up to and including lambda_end, so
        /// lambda_step must be positive or the loop never ends. Example: start 3900, end 4100, step
        /// 100 gives bands 3900–4000 (black, below 4000), 4000–4100 and 4100–4200, colored from
        /// 4000 and 4100.
        /// </summary>
        public bool SetHorizontalAxisVisibleSpectralColor(double lambda_start, double lambda_end, double lambda_step)
        {
            HorizontalAxis_Color.ClearRanges();

            const int lambdaMin = 4000;
            const int lambdaMax = 7000;

            for (double x = lambda_start; x <= lambda_end; x += lambda_step)
            {
                double R, G, B;
                if ((x < lambdaMin) || (x > lambdaMax))
                {
                    R = 0;
                    G = 0;
                    B = 0;
                }
                else
                {
                    MilaVio.Common.Tools.LambdaToRGB.LambdaToRGB_method2.wavelengthToRGB(x, out R, out G, out B);
                }
                // The components are multiplied by 255 and truncated to bytes, so they are
                // expected in 0..1.
                OxyPlot.OxyColor color = OxyPlot.OxyColor.FromRgb((byte)(R * 255), (byte)(G * 255), (byte)(B * 255));

                HorizontalAxis_Color.AddRange(x, x + lambda_step, color);
            }

            return lambdaMin < lambdaMax;
        }

        /// <summary>
        /// Show / Hide a series
        /// </summary>
        public void Show(int key, bool Visible)
        {
            // Spectrum keys are checked first, so a key present in both dictionaries changes only
            // the spectrum. Hiding a spectrum also drops it from the auto-scale extents at the
            // next UpdateModel.
            if (m_dicSpectrum.ContainsKey(key))
            {
                m_dicSpectrum[key].Line_Series.IsVisible = Visible;
                m_plotModel.InvalidatePlot(false);
            }
            else if (m_dicLine.ContainsKey(key))
            {
                m_dicLine[key].lineSerie.IsVisible = Visible;
                m_plotModel.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// Add a curve in plot model
        /// </summary>
        public void AddCurve(int key, RallazoImageProcess spectrum, OxyColor color, string legend, bool autoScale)
        {
            // The old series is removed first so the later Add does not throw on a duplicate key.
            if (m_dicSpectrum.ContainsKey(key))
            {
                RemoveSpectrum(key);
            }

            const string AXIS_X = "axis_x_color";
            const string AXIS_Y = "axis_y";

            // The series starts empty and gets its points only when UpdateModel runs.
            LineSeries serie = new LineSeries
            {
                XAxisKey = AXIS_X,
                YAxisKey = AXIS_Y,
                Color = color,
                StrokeThickness = 1,
                MarkerSize = 3,
                MarkerType = MarkerType.None,
                CanTrackerInterpolatePoints = false,
                Title = legend,
            };

            m_plotModel.Series.Add(serie);
            OxyplotSpectrumData spectrumData = new OxyplotSpectrumData
            {
                Line_Series = serie,
                Spectrum = spectrum,
                IncludeForAutoScale = autoScale,
            };

            m_dicSpectrum.Add(key, spectrumData);
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            if (m_plotModel == null)
                return;
            // Removing all series also drops the line series, so ClearLines then only has to empty
            // its dictionary. Annotations are not touched.
            m_plotModel.Series.Clear();
            m_dicSpectrum.Clear();
            ClearLines();
        }

        /// <summary>
        /// Clear lines
        /// </summary>
        public void ClearLines(bool updateUI = true)
        {
            // The loop only removes series from the plot and does not change the dictionary being
            // enumerated, which is emptied afterwards.
            foreach (int key in m_dicLine.Keys)
            {
                m_plotModel.Series.Remove(m_dicLine[key].lineSerie);
            }
            m_dicLine.Clear();
        }

        /// <summary>
        /// Clear les annotations
        /// </summary>
        public void ClearAnnotations()
        {
            if (m_plotModel == null)
                return;
            m_dicAnnotation.Clear();
        }

        /// <summary>
        /// Suppression
        /// </summary>
        public bool RemoveSpectrum(int key)
        {
            // Returns false and changes nothing when the key is unknown.
            if (m_dicSpectrum.ContainsKey(key))
            {
                m_plotModel.Series.Remove(m_dicSpectrum[key].Line_Series);
                m_plotModel.InvalidatePlot(false);
                m_dicSpectrum.Remove(key);
                return true;
            }

            return false;
        }

        /// <summary>
        /// AddLine
        /// Ajout d'une droite verticale dans un graph spectre
        /// </summary>
        /// Le spectre doit déjà exister
        public void AddLine(int key, PointD pt1, PointD pt2, double strokeThickness, OxyColor color, string legend)
        {
            // With no axis keys, OxyPlot binds this series to the model's default horizontal and
            // vertical axes. Its points are filled only by UpdateModelVertical, so it draws empty
            // until then.
            if (m_dicLine.ContainsKey(key))
            {
                RemoveLine(key);
            }

            LineSeries serie = new LineSeries
            {
                Color = color,
                StrokeThickness = strokeThickness,
                MarkerSize = 3,
                MarkerType = MarkerType.None,
                CanTrackerInterpolatePoints = false,
                Title = legend,
            };

            OxyplotLineData lineData = new OxyplotLineData
            {
                lineSerie = serie,
                PT1 = pt1,
                PT2 = pt2
            };
            m_dicLine.Add(key, lineData);

            m_plotModel.Series.Add(serie);

            m_plotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Suppression d'une ligne
        /// </summary>
        public bool RemoveLine(int key)
        {
            // No redraw is requested here, so the line stays visible until the next refresh.
            if (m_dicLine.ContainsKey(key))
            {
                m_plotModel.Series.Remove(m_dicLine[key].lineSerie);
                m_dicLine.Remove(key);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Compute polynome
        /// valeur : en px
        /// arCoefs : coef polynomiaux
        /// </summary>
        private double ComputeWavelenght(int val, double[] arCoefs)
        {
            // Evaluates the polynomial c0 + c1·v + c2·v² + …, with the power of val built up in
            // fact. Example: coefficients [4000, 0.5, 0.001] and val 10 give 4000 + 5 + 0.1 =
            // 4005.1. An empty array gives 0.
            double lambda = 0;
            double fact = 1;
            for (int i = 0; i < arCoefs.Length; i++)
            {
                lambda = lambda + fact * arCoefs[i];
                fact = fact * val;
            }

            return lambda;
        }

        /// <summary>
        /// Update Model
        /// </summary>
        public void UpdateModel(bool horizontal = true, bool vertical = true)
        {
            // The extents start fresh so spectra that were removed or hidden no longer widen the
            // axes. Each per-key UpdateModel then widens them again.
            m_axisScale = new OxyplotScaleData();

            // Spectrum
            foreach (int key in m_dicSpectrum.Keys)
            {
                UpdateModel(key, false);
            }

            // Lines
            foreach (int key in m_dicLine.Keys)
            {
                UpdateModelVertical(key, false);
            }

            // Horizontal
            if (horizontal)
            {
                // double.MinValue for X_MAX, and double.MaxValue for X_MIN below, are read as "no
                // spectrum contributed", and the axis limit is then left as it was.
                if (m_axisScale.X_MAX != double.MinValue)
                {
                    HorizontalAxis_Color.AbsoluteMaximum = HorizontalAxis_Color.AbsoluteMaximum = m_axisScale.X_MAX;
                }
                if (m_axisScale.X_MIN != double.MaxValue)
                {
                    HorizontalAxis_Color.AbsoluteMinimum = HorizontalAxis_Color.AbsoluteMinimum = m_axisScale.X_MIN;
                }
            }
            // Vertical
            if (vertical)
            {
                if (m_axisScale.Y_MAX != double.MinValue)
                {
                    VerticalAxis.AbsoluteMaximum = m_axisScale.Y_MAX;
                }
                if (m_axisScale.Y_MIN != double.MaxValue)
                {
                    VerticalAxis.AbsoluteMinimum = m_axisScale.Y_MIN;
                }
            }
            // Avoid min == max
            if (VerticalAxis.AbsoluteMinimum == VerticalAxis.AbsoluteMaximum)
            {
                VerticalAxis.AbsoluteMaximum += 10;
            }
            return;
        }

        /// <summary>
        /// Update
        /// </summary>
        public void UpdateModel(int key, bool refresh)
        {
            // X values are start + i·step when the spectrum has a nonzero start wavelength,
            // otherwise the pixel index. Example: start 6500, step 0.1 puts sample 3 at 6500.3.
            if (!m_dicSpectrum.ContainsKey(key))
                return;

            LineSeries lineSerie = m_dicSpectrum[key].Line_Series;
            double lambdaOffset = m_dicSpectrum[key].Spectrum.PixelLambdaStart_Angstrom;
            double deltaLambda = m_dicSpectrum[key].Spectrum.PixelLambdaStep_Angstrom;

            lineSerie.Points.Clear();

            if (m_dicSpectrum[key].Spectrum.DATA.Length > 0)
            {
                double[] adu = m_dicSpectrum[key].Spectrum.DATA;
                for (int i = 0; i < adu.Length; i++)
                {
                    double lambda;
                    if (lambdaOffset != 0)
                    {
                        lambda = lambdaOffset + i * deltaLambda;
                    }
                    else
                    {
                        lambda = i;
                    }

                    lineSerie.Points.Add(new OxyPlot.DataPoint(lambda, adu[i]));
                }

                // The extents come from the entry's own SCALE, not from the points just built.
                // Each field only widens the accumulator: max fields keep the larger value and min
                // fields the smaller.
                if (m_dicSpectrum[key].IncludeForAutoScale && m_dicSpectrum[key].Line_Series.IsVisible)
                {
                    if (m_axisScale.X_MAX < m_dicSpectrum[key].SCALE.X_MAX) m_axisScale.X_MAX = m_dicSpectrum[key].SCALE.X_MAX;
                    if (m_axisScale.X_MIN > m_dicSpectrum[key].SCALE.X_MIN) m_axisScale.X_MIN = m_dicSpectrum[key].SCALE.X_MIN;
                    if (m_axisScale.X_NOR < m_dicSpectrum[key].SCALE.X_NOR) m_axisScale.X_NOR = m_dicSpectrum[key].SCALE.X_NOR;
                    if (m_axisScale.Y_MAX < m_dicSpectrum[key].SCALE.Y_MAX) m_axisScale.Y_MAX = m_dicSpectrum[key].SCALE.Y_MAX;
                    if (m_axisScale.Y_MIN > m_dicSpectrum[key].SCALE.Y_MIN) m_axisScale.Y_MIN = m_dicSpectrum[key].SCALE.Y_MIN;
                    if (m_axisScale.Y_MAX_NORM < m_dicSpectrum[key].SCALE.Y_MAX_NORM) m_axisScale.Y_MAX_NORM = m_dicSpectrum[key].SCALE.Y_MAX_NORM;
                    if (m_axisScale.Y_MIN_NORM > m_dicSpectrum[key].SCALE.Y_MIN_NORM) m_axisScale.Y_MIN_NORM = m_dicSpectrum[key].SCALE.Y_MIN_NORM;
                }
            }

            // Passing refresh false lets the full UpdateModel rebuild many series and redraw once,
            // through the caller.
            if (refresh)
                RefreshDisplay();
        }

        /// <summary>
        /// Update vertical
        /// </summary>
        public void UpdateModelVertical(int key, bool refresh)
        {
            // Unknown keys are ignored. The segment is rebuilt from the stored PT1 and PT2 each
            // time.
            if (!m_dicLine.ContainsKey(key))
                return;

            LineSeries line_serie = m_dicLine[key].lineSerie;

            line_serie.Points.Clear();
            line_serie.Points.Add(new OxyPlot.DataPoint(m_dicLine[key].PT1.X, m_dicLine[key].PT1.Y));
            line_serie.Points.Add(new OxyPlot.DataPoint(m_dicLine[key].PT2.X, m_dicLine[key].PT2.Y));

            if (refresh)
                RefreshDisplay();
        }

        /// <summary>
        /// Force le rafraichissement du graph spectre
        /// </summary>
        public void RefreshDisplay()
        {
            // A failed redraw is logged and swallowed: the message at Basic level and the stack
            // trace at Expert level.
            try
            {
                m_plotModel.InvalidatePlot(true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoOxyPlotModel_spectrum_Refresh_error, e.Message), LogLevel.Basic, false);
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoOxyPlotModel_spectrum_Refresh_error, e.StackTrace), LogLevel.Expert, false);
            }
        }

        private void MouseLeftButtonDown(object sender, OxyMouseDownEventArgs e)
        {
        }

        /// <summary>
        /// Carries the pointer position both in data coordinates (CURVE) and in screen pixels
        /// (SCREEN).
        /// </summary>
        public class OxyMouseArgs : EventArgs
        {

            public DataPoint CURVE;
            public ScreenPoint SCREEN;

            public OxyMouseArgs(DataPoint curve, ScreenPoint screen)
            {
                CURVE = curve;
                SCREEN = screen;
            }
        }
        public event EventHandler<OxyMouseArgs> MouseMoved;

        /// <summary>
        /// Runs only when someone listens and at least one spectrum exists. The position is mapped
        /// through the axes of the series that Values.First() returns in the dictionary's
        /// enumeration order. Any exception from the mapping or the handlers is swallowed.
        /// </summary>
        private void MouseMove(object sender, OxyMouseEventArgs e)
        {
            if (MouseMoved != null)
            {
                if (m_dicSpectrum.Count > 0)
                {
                    try
                    {
                        DataPoint dataPoint = m_dicSpectrum.Values.First().Line_Series.InverseTransform(e.Position);
                        OxyMouseArgs myArgs = new OxyMouseArgs(dataPoint, e.Position);

                        MouseMoved(sender, myArgs);
                    }
                    catch
                    {

                    }
                }
            }
        }

        private void MouseLeftButtonUp(object sender, OxyMouseEventArgs e)
        {
        }

        // Declare the event
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot null it.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
