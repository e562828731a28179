/*
 * Wraps an OxyPlot PlotModel that draws one-dimensional spectra, straight line segments,
 * annotations and mouse-drawn selection rectangles, each kept in a keyed dictionary so callers can
 * replace, hide or remove items by id. Two bottom axes share the horizontal range: a linear pixel
 * axis and a RangeColorAxis painted with wavelength colors, and whether a spectrum is calibrated
 * decides which one is shown and which one new series bind to. Callers register content with
 * SetCurve or AddLine, then call Fit or UpdateModel, which rebuild the points and the autoscale
 * bounds that UpdateAxis zooms to. The mouse handlers edit the selection named by
 * SetEditAreaActivation and raise MouseMoved with each spectrum's data coordinates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Series;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.OxyTools
{
	public class RallazoOxyPlotModel_spectrum : INotifyPropertyChanged
	{
		/// <summary>
		/// The setter only stores and notifies; the axes and mouse handlers set up in the
		/// constructor stay attached to the model created there.
		/// </summary>
		public PlotModel PlotModel
		{
			get { return m_plotModel; }

			set
			{
				m_plotModel = value;
				OnPropertyChanged("PlotModel");
			}
		}

		PlotModel m_plotModel;

		public RangeColorAxis HorizontalAxis_Color { get; set; }
		public LinearAxis HorizontalAxis { get; set; }
		public LinearAxis VerticalAxis { get; set; }

		private double m_horizontalCalibrationStep = 1.0;

		//dictionary which keeps track of the data series
		public Dictionary<Int32, OxyplotSpectrumData> m_dicSpectrum;
		public Dictionary<Int32, OxyplotLineData> m_dicLine;
		public Dictionary<Int32, Annotation> m_dicAnnotation;
		public Dictionary<String, RallazoOxySelection> m_dicSelection;

		/// <summary>
		/// True between a left press on a registered selection and the next mouse release; while
		/// set, mouse moves update that selection's end point.
		/// </summary>
		private Boolean m_toolSelectArea;

		private Boolean m_hasCalibration;
		private Boolean m_useNorm;

		private String m_strSelectionActive = "";

		public RallazoOxyPlotModel_spectrum()
		{
			//
			// Create the plot model
			//
			m_dicSpectrum = new Dictionary<int, OxyplotSpectrumData>();
			m_dicLine = new Dictionary<int, OxyplotLineData>();
			m_dicAnnotation = new Dictionary<int, Annotation>();
			m_dicSelection = new Dictionary<string, RallazoOxySelection>();

			// Mouse handlers are attached once here, so every mouse event of this model reaches
			// the selection and MouseMoved logic below.
			m_plotModel = new PlotModel();
			m_plotModel.MouseDown += MouseLeftButtonDown;
			m_plotModel.MouseMove += MouseMove;
			m_plotModel.MouseUp += MouseLeftButtonUp;

			//
			// X axis (color pseudo axis)
			//
			HorizontalAxis_Color = new RangeColorAxis();
			HorizontalAxis_Color.Key = "axis_x_color";
			HorizontalAxis_Color.Position = AxisPosition.Bottom;
			HorizontalAxis_Color.AxisDistance = 0;
			HorizontalAxis_Color.MajorGridlineStyle = LineStyle.Solid;
			HorizontalAxis_Color.MinorGridlineStyle = LineStyle.Dot;
			HorizontalAxis_Color.Unit = RallazoStrings.Angstrom;
			HorizontalAxis_Color.Title = RallazoStrings.Wavelength;
			HorizontalAxis_Color.IsAxisVisible = false;
			HorizontalAxis_Color.AxisChanged += OnColorHorizontalAxisChanged;
			m_plotModel.Axes.Add(HorizontalAxis_Color);
			SetHorizontalAxisVisibleSpectralColor(50.0);          // Visible spectral range is 4000 to 7000Å

			//
			// X axis
			//
			HorizontalAxis = new LinearAxis();
			HorizontalAxis.Key = "axis_x";
			HorizontalAxis.Position = AxisPosition.Bottom;
			HorizontalAxis.AxisDistance = 0;
			HorizontalAxis.MajorGridlineStyle = LineStyle.Solid;
			HorizontalAxis.MinorGridlineStyle = LineStyle.Dot;
			HorizontalAxis.Title = "Pixel";
			HorizontalAxis.AxisChanged += OnHorizontalAxisChanged;
			m_plotModel.Axes.Add(HorizontalAxis);

			//
			// Y axis
			//
			VerticalAxis = new LinearAxis();
			VerticalAxis.Key = "axis_y";
			VerticalAxis.Position = AxisPosition.Left;
			VerticalAxis.MajorGridlineStyle = LineStyle.Solid;
			VerticalAxis.MinorGridlineStyle = LineStyle.Dot;
			VerticalAxis.Title = RallazoStrings.RelativeIntensity;
			m_plotModel.Axes.Add(VerticalAxis);
		}

		void OnColorHorizontalAxisChanged( object sender, AxisChangedEventArgs e )
		{
		}

		/// <summary>
		/// Copies the pixel axis's current range onto the color axis so the two bottom axes stay
		/// aligned after a pan or zoom; the colored bands are rebuilt only when the color axis is
		/// shown.
		/// </summary>
		void OnHorizontalAxisChanged( object sender, AxisChangedEventArgs e )
		{
			HorizontalAxis_Color.Minimum = HorizontalAxis.ActualMinimum;
			HorizontalAxis_Color.Maximum = HorizontalAxis.ActualMaximum;

			if( HorizontalAxis_Color.IsAxisVisible )
			{
				RefreshHorizontalAxisColor( HorizontalAxis.ActualMinimum, HorizontalAxis.ActualMaximum );
			}
		}

		/// <summary>
		/// Order matters: UpdateModel must refill the points and bounds before UpdateAxis zooms to
		/// them, and the color bands are rebuilt last for the new range.
		/// </summary>
		public void Fit( Boolean horizontal, Boolean vertical, Boolean useNorm )
		{
			if( m_plotModel == null )
				return;

			UpdateModel( horizontal, vertical );

			UpdateAxis( horizontal, vertical, useNorm );

			RefreshHorizontalAxisColor();
		}

		/// <summary>
		/// With useNorm the right edge comes from m_axisNorX and the vertical range from the
		/// normalized bounds, while the left edge is always m_axisMinX. If no spectrum contributed,
		/// the minimums stay at Double.MaxValue and the maximums at Double.MinValue, so the min
		/// &lt;= max checks skip the zoom and the axes keep their range.
		/// </summary>
		public void UpdateAxis( Boolean horizontal, Boolean vertical, Boolean useNorm )
		{
			m_useNorm = useNorm;

			var max_X = ( useNorm ) ? m_axisNorX : m_axisMaxX;
			var max_Y = ( useNorm ) ? m_axisMaxNormY : m_axisMaxY;
			var min_Y = ( useNorm ) ? m_axisMinNormY : m_axisMinY;

			if( ( horizontal ) && ( m_axisMinX <= max_X ) )
			{
				HorizontalAxis_Color.Zoom( m_axisMinX, max_X );
				HorizontalAxis.Zoom( m_axisMinX, max_X );
			}

			if( ( vertical ) && ( min_Y <= max_Y ) )
			{
				VerticalAxis.Zoom(min_Y, max_Y);
			}

			if( horizontal | vertical )
			{
				RefreshDisplay();
			}
		}

		public void ShowAxisLegend( Boolean show )
		{
			m_plotModel.IsLegendVisible = show;
		}

		public void SetHorizontalAxisLegend( String horizontal_axis_legend, String horizontal_axis_unit )
		{
			HorizontalAxis_Color.Unit = horizontal_axis_unit;
			HorizontalAxis_Color.Title = horizontal_axis_legend;

			HorizontalAxis.Unit = horizontal_axis_unit;
			HorizontalAxis.Title = horizontal_axis_legend;

		}

		public void SetVerticalAxisLegend( String vertical_axis_legend, String vertical_axis_unit )
		{
			VerticalAxis.Unit = vertical_axis_unit;
			VerticalAxis.Title = vertical_axis_legend;

		}

		/// <summary>
		/// Rebuilds the color bands in steps of m_horizontalCalibrationStep from min to max, using
		/// the color axis's current range when an argument is NaN. With min 3900, max 4100 and step
		/// 50, five bands start at 3900, 3950, 4000, 4050 and 4100; the first two fall outside
		/// 4000–7000 and are white. A NaN bound makes the loop run zero times, and the step must be
		/// positive for the loop to end.
		/// </summary>
		public void RefreshHorizontalAxisColor( Double minimum = double.NaN, Double maximum = double.NaN )
		{
			HorizontalAxis_Color.ClearRanges();

			Int32 start_lambda = 4000;
			Int32 end_lambda = 7000;

			var min = double.IsNaN(minimum) ? HorizontalAxis_Color.ActualMinimum : minimum;
			var max = double.IsNaN(maximum) ? HorizontalAxis_Color.ActualMaximum : maximum;

			for( var lambda = min; lambda <= max; lambda += m_horizontalCalibrationStep )
			{
				Double R;
				Double G;
				Double B;

				if( ( lambda < start_lambda ) || ( lambda > end_lambda ) )
				{
					B = G = R = 1.0;
				}
				else
				{
					MilaVio.Common.Tools.LambdaToRGB.LambdaToRGB_method2.wavelengthToRGB( lambda, out R, out G, out B );
				}
				// Channels in 0..1 are scaled and truncated to bytes, so 1.0 gives 255.
				var c = OxyColor.FromRgb( (Byte)( R * 255 ), (Byte)( G * 255 ), (Byte)( B * 255 ) );
				HorizontalAxis_Color.AddRange( lambda, lambda + m_horizontalCalibrationStep, c );
			}
		}

		/// <summary>
		/// Stores the band width used by RefreshHorizontalAxisColor, then repaints with it.
		/// </summary>
		public void SetHorizontalAxisVisibleSpectralColor( Double lambda_step )
		{
			m_horizontalCalibrationStep = lambda_step;

			RefreshHorizontalAxisColor();
		}

		/// <summary>
		/// Spectra are looked up before lines, so if the same key is in both dictionaries only the
		/// spectrum changes. An unknown key does nothing.
		/// </summary>
		public void Show( Int32 key, Boolean Visible )
		{
			if( m_dicSpectrum.ContainsKey( key ) )
			{
				m_dicSpectrum[key].Line_Series.IsVisible = Visible;
				m_plotModel.InvalidatePlot( false );
				return;
			}

			if( m_dicLine.ContainsKey( key ) )
			{
				m_dicLine[key].lineSerie.IsVisible = Visible;
				m_plotModel.InvalidatePlot( false );
				return;
			}
		}

		public void ShowSelection( String id, Boolean Visible )
		{
			if( m_dicSelection.ContainsKey( id ) )
			{
				var p_annotation = m_dicSelection[id].RECTANGLE_ANNOTATION;

				// Removing before the optional re-add keeps at most one copy of the rectangle in
				// the model, and hiding leaves the selection registered so it can be shown again.
				m_plotModel.Annotations.Remove( p_annotation );

				if( Visible )
				{
					m_plotModel.Annotations.Add( p_annotation );
				}

				m_plotModel.InvalidatePlot( false );
			}
		}

		public void ShowAnnotation( Int32 id, Boolean Visible )
		{
			if( m_dicAnnotation.ContainsKey( id ) )
			{
				var p_annotation = m_dicAnnotation[id];

				m_plotModel.Annotations.Remove( p_annotation );

				if( Visible )
				{
					m_plotModel.Annotations.Add( p_annotation );
				}

				m_plotModel.InvalidatePlot( false );
			}
		}

		/// <summary>
		/// Reuses the annotation stored under id when it is a LineAnnotation; any other type under
		/// that id is logged, dropped from the plot and dictionary, and replaced. The line always
		/// binds to the pixel axis "axis_x". A thickness of zero or less keeps the current stroke
		/// thickness. When centered_legend is false the text color is left unchanged.
		/// </summary>
		public LineAnnotation SetAnnotationAxialLine( Int32 id, Boolean vertical, Double position, OxyColor color, Double thickness, LineStyle line_style, Boolean topmost, String legend, Boolean centered_legend )
		{
			LineAnnotation annotation = null;

			if( m_dicAnnotation.ContainsKey( id ) )
			{
				annotation = m_dicAnnotation[id] as LineAnnotation;
				if( annotation == null )
				{
					RallazoLogger.LogWarning( "Invalid OxyPlot annotation type line", LogLevel.Expert );
					m_plotModel.Annotations.Remove( m_dicAnnotation[id] );
					m_dicAnnotation.Remove( id );
				}
			}

			if( annotation == null )
			{
				annotation = new LineAnnotation();
				m_dicAnnotation.Add( id, annotation );
			}

			annotation.LineStyle = line_style;
			annotation.XAxisKey = "axis_x";
			annotation.Color = color;
			annotation.Layer = topmost ? AnnotationLayer.AboveSeries : AnnotationLayer.BelowAxes; 
			
			if( thickness > 0 )
			{
				annotation.StrokeThickness = thickness;
			}

			if( vertical )
			{
				annotation.Type = LineAnnotationType.Vertical;
				annotation.X = position;
			}
			else
			{
				annotation.Type = LineAnnotationType.Horizontal;
				annotation.Y = position;
			}

			annotation.Text = legend;
			annotation.TextOrientation = AnnotationTextOrientation.AlongLine;

			if( centered_legend )
			{
				annotation.TextColor = color;
			}

			if( !m_plotModel.Annotations.Contains( annotation ) )
			{
				m_plotModel.Annotations.Add( annotation );
			}

			return annotation;
		}

		/// <summary>
		/// Follows the same reuse-or-replace rule as SetAnnotationAxialLine, but binds to the
		/// horizontal axis active at call time, so a rectangle made before a calibrated spectrum is
		/// added stays on the pixel axis.
		/// </summary>
		public RectangleAnnotation SetAnnotationRectangle( Int32 id, Double min_x, Double max_x, Double min_y, Double max_y, OxyColor color, String legend, Double legend_rotation )
		{
			RectangleAnnotation annotation = null;

			if( m_dicAnnotation.ContainsKey( id ) )
			{
				annotation = m_dicAnnotation[id] as RectangleAnnotation;
				if( annotation == null )
				{
					RallazoLogger.LogWarning( "Invalid OxyPlot annotation type rectangle", LogLevel.Expert );
					m_plotModel.Annotations.Remove( m_dicAnnotation[id] );
					m_dicAnnotation.Remove( id );
				}
			}

			if( annotation == null )
			{
				annotation = new RectangleAnnotation();
				m_dicAnnotation.Add( id, annotation );
			}

			String currentHorizontalAxis = GetActiveHorizontalAxisName();

			annotation.MinimumX = min_x;
			annotation.MaximumX = max_x;
			annotation.MinimumY = min_y;
			annotation.MaximumY = max_y;
			annotation.Fill = color;
			annotation.Layer = AnnotationLayer.BelowAxes; 
			annotation.Stroke = OxyColors.Black;
			annotation.StrokeThickness = 1.0;
			annotation.Text = legend;
			annotation.TextVerticalAlignment = VerticalAlignment.Top;
			annotation.TextRotation = legend_rotation;
			annotation.XAxisKey = currentHorizontalAxis;

			if( m_plotModel != null && !m_plotModel.Annotations.Contains( annotation ) )
			{
				m_plotModel.Annotations.Add( annotation );
			}

			return annotation;
		}

		/// <summary>
		/// On a miss the out value is a new, default RallazoImageProcess rather than null, so the
		/// return value is what tells the caller whether the key exists.
		/// </summary>
		public bool GetSpectrum( Int32 key, out RallazoImageProcess spectrum )
		{
			if( m_dicSpectrum.ContainsKey( key ) )
			{
				spectrum = m_dicSpectrum[key].Spectrum;
				return true;
			}

			spectrum = new RallazoImageProcess();
			return false;
		}

		/// <summary>
		/// Decides by the HasCalibration of the first spectrum the dictionary enumerates; with no
		/// spectra the pixel axis is used.
		/// </summary>
		private string GetActiveHorizontalAxisName()
		{
			string axis_name = "axis_x";

			if (m_dicSpectrum.Values.Count > 0)
			{
				OxyplotSpectrumData spectrum = m_dicSpectrum.Values.First();
				if( spectrum.Spectrum.HasCalibration )
					axis_name = "axis_x_color";
			}

			return axis_name;
		}

		/// <summary>
		/// Any spectrum already under key is removed first. The entry is added before the axis is
		/// chosen, so into an empty dictionary the new spectrum's own calibration picks the axis.
		/// The series starts empty; points are filled only by UpdateModel.
		/// </summary>
		public LineSeries SetCurve(Int32 key, RallazoImageProcess spectrum, OxyColor color, String legend, Boolean autoScale, Common.Units.EAduUnit adu_type)
		{
			if (m_dicSpectrum.ContainsKey(key))
			{
				RemoveSpectrum(key);
			}

			OxyplotSpectrumData spectrum_data = new OxyplotSpectrumData
			{
				Spectrum = spectrum,
				IncludeForAutoScale = autoScale,
			};

			m_dicSpectrum.Add( key, spectrum_data );

			String currentHorizontalAxis = GetActiveHorizontalAxisName();

			LineSeries lineSerie = new LineSeries()
			{
				XAxisKey = currentHorizontalAxis,
				YAxisKey = "axis_y",
				Color = color,
				StrokeThickness = 1,
				MarkerSize = 3,
				MarkerType = MarkerType.None,
				CanTrackerInterpolatePoints = false,
				Title = legend,
			};
			m_plotModel.Series.Add( lineSerie );

			spectrum_data.Line_Series = lineSerie;

			// With calibration, the color axis carries the labels and the pixel axis stays in the
			// model but is made invisible through a transparent font, no ticks and no grid; the
			// else branch reverses this.
			if( spectrum.HasCalibration )
			{
				m_hasCalibration = true;
				HorizontalAxis_Color.IsAxisVisible = true;
				HorizontalAxis_Color.Title = RallazoStrings.Wavelength;
				HorizontalAxis_Color.Unit = RallazoStrings.Angstrom;

				HorizontalAxis.Title = null;
				HorizontalAxis.Unit = null;
				HorizontalAxis.TickStyle = TickStyle.None;
				HorizontalAxis.TextColor = OxyColors.Transparent;
				HorizontalAxis.MajorGridlineStyle = LineStyle.None;
				HorizontalAxis.MinorGridlineStyle = LineStyle.None;
			}
			else
			{
				HorizontalAxis_Color.ClearRanges();
				HorizontalAxis_Color.Title = null;
				HorizontalAxis_Color.Unit = null;
				HorizontalAxis_Color.IsAxisVisible = false;
				HorizontalAxis.Title = "Pixel";
				HorizontalAxis.TickStyle = TickStyle.Outside;
				HorizontalAxis.TextColor = OxyColors.Black;
				HorizontalAxis.MajorGridlineStyle = LineStyle.Automatic;
				HorizontalAxis.MinorGridlineStyle = LineStyle.Automatic;
			}

			var au = new Common.Units.AduUnit( adu_type );

			VerticalAxis.Title = au.Name();

			return lineSerie;
		}

		/// <summary>
		/// Series.Clear also drops the line series from the plot, and ClearLines then empties
		/// m_dicLine. Annotations and selections are left in place.
		/// </summary>
		public void Clear()
		{
			if (m_plotModel == null)
				return;

			m_plotModel.Series.Clear();
			m_dicSpectrum.Clear();

			m_hasCalibration = false;

			ClearLines(true);
		}

		public void ClearLines(Boolean updateUI = true)
		{
			foreach (var key in m_dicLine.Keys)
			{
				m_plotModel.Series.Remove(m_dicLine[key].lineSerie);
			}
			m_dicLine.Clear();
		}

		/// <summary>
		/// With all set, every annotation goes, selection rectangles included, although
		/// m_dicSelection keeps its entries. Otherwise only rectangles owned by a registered
		/// selection are kept.
		/// </summary>
		public void ClearAnnotations( Boolean all = false )
		{
			if (m_plotModel == null)
				return;

			if( all )
			{
				m_plotModel.Annotations.Clear();
				m_dicAnnotation.Clear();
				return;
			}

			for( var i = 0; i < m_plotModel.Annotations.Count; i++ )
			{
				var a = m_plotModel.Annotations[i];

				var bFind = false;
				foreach( var v in m_dicSelection.Values )
				{
					if( v.RECTANGLE_ANNOTATION.Equals( a ) )
					{
						bFind = true;
						break;
					}
				}
				if( !bFind )
				{
					m_plotModel.Annotations.Remove(a);
					// Stepping back counters the shift after a removal. For [A, S, B] with S a
					// selection rectangle: A is removed at i = 0, i returns to 0 and keeps S, then
					// B is removed at i = 1.
					--i;
				}
			}
			m_dicAnnotation.Clear();
		}

		/// <summary>
		/// Only the series and dictionary entry are removed; the autoscale bounds keep any
		/// contribution from this spectrum until UpdateModel runs again.
		/// </summary>
		public Boolean RemoveSpectrum(Int32 key)
		{
			if (m_dicSpectrum.ContainsKey(key))
			{
				m_plotModel.Series.Remove(m_dicSpectrum[key].Line_Series);
				m_plotModel.InvalidatePlot(false);
				m_dicSpectrum.Remove(key);
				return true;
			}
			return false;
		}

		public void AddEditArea(String name, RallazoOxySelection p_sel)
		{
			if (m_dicSelection.ContainsKey(name))
			{
				RemoveEditArea(name);
			}

			m_dicSelection.Add(name, p_sel);

			if (!m_plotModel.Annotations.Contains(p_sel.RECTANGLE_ANNOTATION))
			{
				m_plotModel.Annotations.Add(p_sel.RECTANGLE_ANNOTATION);
			}
		}

		public void RemoveEditArea(String name)
		{
			if (m_dicSelection.ContainsKey(name))
			{
				if (m_plotModel.Annotations.Contains(m_dicSelection[name].RECTANGLE_ANNOTATION))
				{
					m_plotModel.Annotations.Remove(m_dicSelection[name].RECTANGLE_ANNOTATION);
				}
				m_dicSelection.Remove(name);
			}
		}

		/// <summary>
		/// The series is added with no points; UpdateModelVertical fills its two endpoints during
		/// UpdateModel. Lines never change the autoscale bounds.
		/// </summary>
		public void AddLine(Int32 key, Common.Units.PointD pt1, Common.Units.PointD pt2, Double strokeThickness, OxyColor color, String legend)
		{
			if (m_dicLine.ContainsKey(key))
			{
				RemoveLine(key);
			}

			String currentHorizontalAxis = GetActiveHorizontalAxisName();

			LineSeries lineSerie = new LineSeries()
			{
				XAxisKey = currentHorizontalAxis,
				YAxisKey = "axis_y",
				Color = color,
				StrokeThickness = strokeThickness,
				MarkerSize = 3,
				MarkerType = MarkerType.None,
				CanTrackerInterpolatePoints = false,
				Title = legend,
			};

			OxyplotLineData line_data = new OxyplotLineData
			{
				lineSerie = lineSerie,
				PT1 = pt1,
				PT2 = pt2,
			};

			m_dicLine.Add( key, line_data );

			m_plotModel.Series.Add( lineSerie );

			m_plotModel.InvalidatePlot( true );
		}

		public Boolean RemoveLine(Int32 key)
		{
			if (m_dicLine.ContainsKey(key))
			{
				m_plotModel.Series.Remove(m_dicLine[key].lineSerie);
				m_dicLine.Remove(key);
				return true;
			}
			return false;
		}


		/// <summary>
		/// Names the selection that later mouse events edit; a name not in m_dicSelection makes the
		/// mouse handlers leave selections alone.
		/// </summary>
		public void SetEditAreaActivation(String name)
		{
			m_strSelectionActive = name;
		}

		/// <summary>
		/// Evaluates a polynomial with arCoefs[i] as the coefficient of val to the power i. For
		/// coefficients {4000, 2.5} and val 100 the result is 4000 + 250 = 4250; an empty array
		/// gives 0.
		/// </summary>
		private Double ComputeWavelenght(Int32 val, Double[] arCoefs)
		{
			Double result = 0;
			Double v = 1.0;
			for (Int32 i = 0; i < arCoefs.Length; ++i)
			{
				result += v * arCoefs[i];
				v *= val;
			}
			return result;
		}

		/// <summary>
		/// Sentinels mean "no data yet": maximums start at Double.MinValue and minimums at
		/// Double.MaxValue, and UpdateModel resets them to these values before every rebuild.
		/// </summary>
		private Double m_axisMaxX = Double.MinValue;
		private Double m_axisMinX = Double.MaxValue;
		private Double m_axisNorX = Double.MinValue;
		private Double m_axisMaxY = Double.MinValue;
		private Double m_axisMinY = Double.MaxValue;
		private Double m_axisMaxNormY = Double.MinValue;
		private Double m_axisMinNormY = Double.MaxValue;

		/// <summary>
		/// Absolute limits are set only from bounds that a spectrum actually changed, and the
		/// horizontal ones go to both bottom axes. The normalized bounds are not applied as limits
		/// here; UpdateAxis uses them.
		/// </summary>
		public void UpdateModel( Boolean horizontal = true, Boolean vertical = true )
		{
			m_axisNorX = Double.MinValue;
			m_axisMaxX = Double.MinValue;
			m_axisMinX = Double.MaxValue;
			m_axisMaxNormY = Double.MinValue;
			m_axisMaxY = Double.MinValue;
			m_axisMinY = Double.MaxValue;
			m_axisMinNormY = Double.MaxValue;

			foreach (var key in m_dicSpectrum.Keys)
			{
				UpdateModel(key, false);
			}

			foreach (var key in m_dicLine.Keys)
			{
				UpdateModelVertical(key, false);
			}

			if( horizontal )
			{
				if (m_axisMaxX != Double.MinValue)
				{
					HorizontalAxis.AbsoluteMaximum = HorizontalAxis_Color.AbsoluteMaximum = m_axisMaxX;
				}

				if (m_axisMinX != Double.MaxValue)
				{
					HorizontalAxis.AbsoluteMinimum = HorizontalAxis_Color.AbsoluteMinimum = m_axisMinX;
				}
			}

			if (vertical)
			{
				if (m_axisMaxY != Double.MinValue)
				{
					VerticalAxis.AbsoluteMaximum = m_axisMaxY;
				}

				if (m_axisMinY != Double.MaxValue)
				{
					VerticalAxis.AbsoluteMinimum = m_axisMinY;
				}
			}

			// Equal vertical limits would leave a zero-height range, so the top is raised by 10.
			if (VerticalAxis.AbsoluteMinimum == VerticalAxis.AbsoluteMaximum)
			{
				VerticalAxis.AbsoluteMaximum += 10;
			}
		}

		/// <summary>
		/// Calibrated x is lambda_start + i * lambda_step, so with start 4000 and step 2.5 the
		/// sample at i = 10 lands at 4025; uncalibrated x is the sample index. An empty DATA array
		/// leaves the series empty and the bounds unchanged.
		/// </summary>
		public void UpdateModel(Int32 key, Boolean refresh = true)
		{
			if (!m_dicSpectrum.ContainsKey(key))
				return;

			LineSeries lineSerie = m_dicSpectrum[key].Line_Series;
			Double lambda_start = m_dicSpectrum[key].Spectrum.PixelLambdaStart_Angstrom;
			Double lambda_step = m_dicSpectrum[key].Spectrum.PixelLambdaStep_Angstrom;
			lineSerie.Points.Clear();

			if (m_dicSpectrum[key].Spectrum.DATA.Length > 0 )
			{
				//
				// Draw curve
				//

				Double x;
				var arData = m_dicSpectrum[key].Spectrum.DATA;
				var bCalibrated = m_dicSpectrum[key].Spectrum.HasCalibration;

				for ( var i = 0; i < arData.Length; i++)
				{
					if( bCalibrated )
					{
						x = lambda_start + i * lambda_step;
					}
					else
					{
						x = i;
					}
					lineSerie.Points.Add(new DataPoint(x, arData[i]));
				}

				// Bounds come from the spectrum's SCALE values, not from the points just added,
				// and only visible spectra marked for autoscale count.
				if (m_dicSpectrum[key].IncludeForAutoScale && m_dicSpectrum[key].Line_Series.IsVisible )
				{
					if (m_axisMaxX < m_dicSpectrum[key].SCALE.X_MAX)
						m_axisMaxX = m_dicSpectrum[key].SCALE.X_MAX;

					if (m_axisMinX > m_dicSpectrum[key].SCALE.X_MIN)
						m_axisMinX = m_dicSpectrum[key].SCALE.X_MIN;

					if (m_axisNorX < m_dicSpectrum[key].SCALE.X_NOR)
						m_axisNorX = m_dicSpectrum[key].SCALE.X_NOR;

					if (m_axisMaxY < m_dicSpectrum[key].SCALE.Y_MAX)
						m_axisMaxY = m_dicSpectrum[key].SCALE.Y_MAX;

					if (m_axisMinY > m_dicSpectrum[key].SCALE.Y_MIN)
						m_axisMinY = m_dicSpectrum[key].SCALE.Y_MIN;

					if (m_axisMaxNormY < m_dicSpectrum[key].SCALE.Y_MAX_NORM)
						m_axisMaxNormY = m_dicSpectrum[key].SCALE.Y_MAX_NORM;

					if (m_axisMinNormY > m_dicSpectrum[key].SCALE.Y_MIN_NORM)
						m_axisMinNormY = m_dicSpectrum[key].SCALE.Y_MIN_NORM;
				}
			}

			if (refresh)
			{
				RefreshDisplay();
			}
		}

		/// <summary>
		/// Rebuilds a line series from its two stored endpoints; an unknown key does nothing.
		/// </summary>
		public void UpdateModelVertical(Int32 key, Boolean refresh)
		{
			if (!m_dicLine.ContainsKey(key))
				return;

			LineSeries lineSerie = m_dicLine[key].lineSerie;

			lineSerie.Points.Clear();

			lineSerie.Points.Add(new DataPoint(m_dicLine[key].PT1.X, m_dicLine[key].PT1.Y));
			lineSerie.Points.Add(new DataPoint(m_dicLine[key].PT2.X, m_dicLine[key].PT2.Y));

			if (refresh)
			{
				RefreshDisplay();
			}
		}

		/// <summary>
		/// InvalidatePlot(true) makes the model update its data before redrawing. A failure is
		/// logged twice: the message at Basic level and the stack trace at Expert level.
		/// </summary>
		public void RefreshDisplay()
		{
			try
			{
				m_plotModel.InvalidatePlot( true );
			}
			catch( Exception e )
			{
				RallazoLogger.LogError( string.Format( RallazoStrings.RallazoOxyPlotModel_spectrum_Refresh_error, e.Message ), LogLevel.Basic );
				RallazoLogger.LogError( string.Format( RallazoStrings.RallazoOxyPlotModel_spectrum_Refresh_error, e.StackTrace ), LogLevel.Expert );
			}
		}

		void MouseLeftButtonDown(object sender, OxyMouseDownEventArgs e)
		{
			if (e.ChangedButton == OxyMouseButton.Left)
			{
				if (m_dicSelection.ContainsKey(m_strSelectionActive))
				{
					// The press position is converted through the pixel axis and the vertical
					// axis, whichever bottom axis is currently shown.
					m_dicSelection[m_strSelectionActive].MIDDLE_AREA_START_POINT = Axis.InverseTransform( e.Position, HorizontalAxis, VerticalAxis );
					m_toolSelectArea = true;
				}
			}
		}

		/// <summary>
		/// Carries the cursor position in data coordinates (CURVE) together with its screen
		/// position (SCREEN).
		/// </summary>
		public class OxyMouseArgs : EventArgs
		{
			public OxyPlot.DataPoint CURVE;
			public OxyPlot.ScreenPoint SCREEN;

			public OxyMouseArgs( OxyPlot.DataPoint curve, OxyPlot.ScreenPoint screen ) : base()
			{
				CURVE = curve;
				SCREEN = screen;
			}
		}
		public event EventHandler<OxyMouseArgs> MouseMoved;

		/// <summary>
		/// Mouse move
		/// </summary>
		void MouseMove(object sender, OxyMouseEventArgs e)
		{
			if (m_toolSelectArea)
			{
				if (m_dicSelection.ContainsKey(m_strSelectionActive))
				{
					m_dicSelection[m_strSelectionActive].AREA_END_POINT = Axis.InverseTransform( e.Position, HorizontalAxis, VerticalAxis );
					m_plotModel.InvalidatePlot( false );
				}
			}

			// MouseMoved is raised once per spectrum whose series already has an X axis attached,
			// each with the position converted through that series' own axes. An exception stops
			// the loop for the remaining spectra and is dropped, so nothing reaches the caller.
			if ( MouseMoved != null)
			{
				if( m_dicSpectrum.Count > 0 )
				{
					try
					{
						foreach (var cur_spectrum in m_dicSpectrum.Values)
						{
							if (cur_spectrum.Line_Series.XAxis != null)
							{
								OxyMouseArgs m_args = new OxyMouseArgs( cur_spectrum.Line_Series.InverseTransform( e.Position ), e.Position );
								MouseMoved.Invoke( sender, m_args );
							}
						}
					}
					catch( Exception )
					{
					}
				}
			}
		}

		void MouseLeftButtonUp(object sender, OxyMouseEventArgs e)
		{
			// Any button release ends the drag, and the active selection is notified even if no
			// drag was started.
			m_toolSelectArea = false;
			if (m_dicSelection.ContainsKey(m_strSelectionActive))
			{
				m_dicSelection[m_strSelectionActive].NotifySelectionEnded();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate first means the null check and the call use the same handler
			// list even if a subscriber detaches in between.
			var propertyChanged = PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}

	}
}
