/*
 * Builds an OxyPlot model used to export a spectrum chart. The constructor creates the model and
 * five axes. Callers then add spectrum lines and dashed vertical markers, refresh the model, and
 * pass it to an exporter that writes a file. Series and annotations find their axes only through
 * the key strings "axis_x" and "axis_y", so those keys must match the ones set in CreateAxis.
 * Clear removes series and annotations but keeps the axes and the coloured bands, so one instance
 * can serve several exports.
 */
using System;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;
using System.ComponentModel;
using OxyPlot.WindowsForms;
using MilaVio.Common.Tools;

namespace MilaVio.Spectrum.ChartCreation
{
        internal class OxyplotModel_ExportSpectrum
        {
        private PlotModel m_plotModel = null;
        public PlotModel PlotModel
        {
            get { return m_plotModel; }
            // Raises PropertyChanged on every assignment, even when the model is the same; the
            // null-conditional call does nothing when nobody is subscribed, as during
            // construction.
            set { m_plotModel = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PlotModel")); }
        }

        public RangeColorAxis HorizontalAxis_Color { get; set; } = null;
        public LinearAxis HorizontalAxis { get; set; } = null;
        public LinearAxis VerticalAxis { get; set; } = null;
        public LinearAxis VerticalAxis_Locked { get; set; } = null;
        public LinearAxis VerticalAxis_Signature { get; set; } = null;

        public OxyplotModel_ExportSpectrum()
        {
            PlotModel = new PlotModel();
            CreateAxis();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetTitle(string title)
        {
            PlotModel.Title = title;
        }

        private void CreateAxis()
        {
            // Holds the colour bands built by SetHorizontalAxisVisibleSpectralColor and is not
            // drawn as an axis; HorizontalAxis shares the bottom position and carries the visible
            // ticks and gridlines.
            HorizontalAxis_Color = new RangeColorAxis()
            {
                Key = "axis_x_color",
                Position = AxisPosition.Bottom,
                AxisDistance = 0,
                MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                MinorGridlineStyle = OxyPlot.LineStyle.Dot,
                IsAxisVisible = false
            };
            PlotModel.Axes.Add(HorizontalAxis_Color);
            // The bands are filled as soon as the axis is added, 50 wide; callers can rebuild them
            // later with another step.
            SetHorizontalAxisVisibleSpectralColor(50);

            HorizontalAxis = new LinearAxis()
            {
                Key = "axis_x",
                Position = AxisPosition.Bottom,
                AxisDistance = 0,
                MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                MinorGridlineStyle = OxyPlot.LineStyle.Dot,
            };

            PlotModel.Axes.Add(HorizontalAxis);

            VerticalAxis = new LinearAxis()
            {
                Key = "axis_y",
                Position = AxisPosition.Left,
                MajorGridlineStyle = OxyPlot.LineStyle.None,
                MinorGridlineStyle = OxyPlot.LineStyle.None,
                Title = "ADU",
            };
            PlotModel.Axes.Add(VerticalAxis);

            VerticalAxis_Signature = new LinearAxis()
            {
                Key = "axis_y_signature",
                Position = AxisPosition.Right,
                MajorGridlineStyle = OxyPlot.LineStyle.None,
                MinorGridlineStyle = OxyPlot.LineStyle.None,
                TickStyle = TickStyle.None,
                TextColor = OxyColors.Transparent
            };
            PlotModel.Axes.Add(VerticalAxis_Signature);

            // Keeps a fixed range of 0 to 100 and is not drawn; nothing in this class plots
            // against it or against the signature axis.
            VerticalAxis_Locked = new LinearAxis()
            {
                Key = "axis_y_locked",
                Position = AxisPosition.Left,
                MajorGridlineStyle = OxyPlot.LineStyle.None,
                MinorGridlineStyle = OxyPlot.LineStyle.None,
                IsAxisVisible = false,
                Minimum = 0.0,
                Maximum = 100.0,
            };
            PlotModel.Axes.Add(VerticalAxis_Locked);
        }

        /// <summary>
        /// Rebuilds the colour bands from 4000 up to 7000 in steps of lambda_step. With a step of
        /// 50 the loop runs for 4000, 4050, ... 6950, which gives 60 bands, each [lambda, lambda +
        /// 50) and coloured from its lower edge. A step that does not divide 3000 makes the last
        /// band end past 7000.
        /// </summary>
        public void SetHorizontalAxisVisibleSpectralColor(double lambda_step)
        {
            // Clearing first stops repeated calls from stacking old bands under the new ones.
            HorizontalAxis_Color.ClearRanges();

            int lambda_min = 4000;
            int lambda_max = 7000;

            for (double lambda = lambda_min; lambda < lambda_max; lambda += lambda_step)
            {
                Common.Tools.LambdaToRGB.LambdaToRGB_method2.wavelengthToRGB(lambda, out double r, out double g, out double b);
                // Each channel is multiplied by 255 and the byte cast truncates, so 0.5 becomes
                // 127, not 128.
                r *= 255.0;
                g *= 255.0;
                b *= 255.0;

                OxyColor color = OxyColor.FromRgb((byte)r, (byte)g, (byte)b);
                HorizontalAxis_Color.AddRange(lambda, lambda + lambda_step, color);
            }
        }

        /// <summary>
        /// The x values are spaced evenly, starting at x_axis_start and growing by x_axis_step per
        /// value. The values {10, 20, 30} with start 4000 and step 2 land at x 4000, 4002 and 4004.
        /// An empty array adds a series with no points.
        /// </summary>
        public LineSeries AddSpectrumLine(double[] y_axis_values, double x_axis_start, double x_axis_step)
        {
            LineSeries spectrum_series = new LineSeries
            {
                XAxisKey = "axis_x",
                YAxisKey = "axis_y",

                StrokeThickness = 1,

                MarkerSize = 3,
                MarkerType = MarkerType.None,

                CanTrackerInterpolatePoints = false,
            };

            double x_axis_value = x_axis_start;
            foreach (var pt in y_axis_values)
            {
                spectrum_series.Points.Add(new DataPoint(x_axis_value, pt));
                x_axis_value += x_axis_step;
            }

            PlotModel.Series.Add(spectrum_series);

            return spectrum_series;
        }

        /// <summary>
        /// Draws a dashed vertical line at x_axis_value on the horizontal axis, with the legend
        /// written along it and the line kept below the axes layer.
        /// </summary>
        public LineAnnotation AddVerticalAnnotationLine(double x_axis_value, string legend, OxyColor color)
        {
            var line_annotation = new LineAnnotation
            {
                LineStyle = OxyPlot.LineStyle.Dash,
                XAxisKey = "axis_x",
                Color = color,
                Layer = AnnotationLayer.BelowAxes,
                Type = LineAnnotationType.Vertical,
                X = x_axis_value,
                Text = legend,
                TextOrientation = AnnotationTextOrientation.AlongLine,
            };
            PlotModel.Annotations.Add(line_annotation);

            return line_annotation;
        }

        public void Clear()
        {
            PlotModel.Series.Clear();
            PlotModel.Annotations.Clear();
        }

        /// <summary>
        /// Passing true makes OxyPlot re-read the series data, which is needed after points or
        /// series are added.
        /// </summary>
        public void Refresh()
        {
            PlotModel.InvalidatePlot(true);
        }

        public void Export(IExporter exporter, string filename)
        {
            exporter.ExportToFile(PlotModel, filename);
        }
    }
}
