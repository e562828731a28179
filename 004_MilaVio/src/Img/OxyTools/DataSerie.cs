using System;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Annotations;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;

namespace MilaVio.Img.OxyTools
{
    /// <summary>
    /// Two end points and the plotted series for one line drawn on a plot.
    /// </summary>
    public class OxyplotLineData
    {
        public PointD       PT1             = new PointD();
        public PointD       PT2             = new PointD();
        public LineSeries   lineSerie       = new LineSeries();
    }

    //
    //   a triplet class to make it easier to define scaling
    //
    public class OxyplotScaleData
    {
        public bool   IncludeForAutoScale = true;
        //
        // Scale of spectrum
        //
        public double   Y_MAX   ;
        public double   Y_MIN   ;

        public double   Y_MAX_NORM   ;
        public double   Y_MIN_NORM   ;

        public double   X_MAX   ;
        public double   X_MIN   ;
        public double   X_NOR   ;

        /// <summary>
        /// Each minimum starts at Double.MaxValue and each maximum at Double.MinValue, so the first
        /// real value compared replaces them.
        /// </summary>
        public OxyplotScaleData()
        {
            Y_MAX = Double.MinValue;
            Y_MIN = Double.MaxValue;

            Y_MAX_NORM = Double.MinValue;
            Y_MIN_NORM = Double.MaxValue;

            X_MAX = Double.MinValue;
            X_MIN = Double.MaxValue;
            X_NOR = Double.MinValue;
        }
    }

    //
    //   a triplet class to make it easier to define data/line_kine/scale
    //
    public class OxyplotSpectrumData
    {
        public RallazoImageProcess Spectrum = new RallazoImageProcess();                     // Valeur du spectre en lui-même  et association à la caméra qui émet ces spectres
        public LineSeries       Line_Series = new LineSeries();                 // Ligne de référence dans le graphique (polynome_background_correction, selection de zone halpha, ...)
        public OxyplotScaleData SCALE = new OxyplotScaleData();                     // Fonctions de redimensionnement d'image

        public bool IncludeForAutoScale
        {
            get { return SCALE.IncludeForAutoScale; }
            set {
                    SCALE.IncludeForAutoScale = value;
                    
                    // The first and last 10 samples are left out of the scaling; spectra of 20
                    // samples or fewer keep their previous scale.
                    uint MARGIN = 10;
                    
                    // hack : Avoid out of y axis spikes when activating series like Halpha.
                    if (value && Spectrum.DATA.Length > MARGIN * 2)
                    {
                        // NaN is the value left when no trimmed sample is available.
                        SCALE.Y_MAX        = Double.NaN;
                        SCALE.Y_MIN        = Double.NaN;

                        SCALE.Y_MAX_NORM   = Double.NaN;
                        SCALE.Y_MIN_NORM   = Double.NaN;

                        // Example: 1000 samples give 980 values, taken from indices 10 to 989.
                        double[] data_sorted = new double[Spectrum.DATA.Length-MARGIN*2];

                        // remove the first values
                        for (int i = (int)MARGIN; i < Spectrum.DATA.Length-MARGIN; i++)
                        {
                            data_sorted[i - MARGIN] = Spectrum.DATA[i];
                        }

                        // Sort values by ascending order
                        System.Array.Sort(data_sorted);

                        // Discard the values under 1% and over 99% to remove unexpected high and unexpected low values (out of the y axis etc.)
                        if (data_sorted.Length > 0)
                        {
                            // With 980 sorted values, index 970 gives the 99% value and index 9
                            // the 1% value; Y_MAX is the largest value times 1.1.
                            SCALE.Y_MAX_NORM = data_sorted[(int)(data_sorted.Length * 0.99)];
                            SCALE.Y_MAX = data_sorted[(data_sorted.Length-1)] * 1.1;
                            SCALE.Y_MIN = data_sorted[0];
                            SCALE.Y_MIN_NORM = data_sorted[(int)(data_sorted.Length * 0.01)];
                        }

                        // Add margin at the top and the bottom of the Y Axis
                        double margin_top_bottom_Y_axis = Math.Max(SCALE.Y_MAX_NORM * 0.1, SCALE.Y_MIN * 0.1);                        
                        // The bottom margin is half the top margin. Example: Y_MAX_NORM 500 gives
                        // a margin of 50, so 25 below and 50 above.
                        SCALE.Y_MIN         -= margin_top_bottom_Y_axis  / 2.0;
                        SCALE.Y_MIN_NORM    -= margin_top_bottom_Y_axis  / 2.0;

                        SCALE.Y_MAX         += margin_top_bottom_Y_axis;
                        SCALE.Y_MAX_NORM    += margin_top_bottom_Y_axis;

                        SCALE.X_MIN = Spectrum.PixelLambdaStart_Angstrom;
                        // X_MAX and X_NOR both take the wavelength after Width steps from the
                        // start.
                        SCALE.X_MAX = Spectrum.PixelLambdaStart_Angstrom + Spectrum.Width * Spectrum.PixelLambdaStep_Angstrom;
                        SCALE.X_NOR = Spectrum.PixelLambdaStart_Angstrom + Spectrum.Width * Spectrum.PixelLambdaStep_Angstrom ;

                        // Example: a range of 1000 Å widens by 3 Å on each side.
                        double margin_X_axis = (SCALE.X_MAX - SCALE.X_MIN)*0.003;
                        SCALE.X_MIN -= margin_X_axis;
                        SCALE.X_MAX += margin_X_axis;
                        SCALE.X_NOR += margin_X_axis;
                    }
                }
        }
    }

    /// <summary>
    /// Rectangle selection on the spectrum plot, stored as a middle point and an end point; the
    /// drawn band is mirrored about the middle X.
    /// </summary>
    public class RallazoOxySelection
    {
        #region membres
        private DataPoint           m_middle_point;
        private DataPoint           m_end_point;

        public RectangleAnnotation  RECTANGLE_ANNOTATION;
        public string               IDENTIFIER;
        #endregion membres

        #region Constructeurs

        public RallazoOxySelection(OxyColor p_color, string p_id)
        {
            m_middle_point = new DataPoint(0.0, 0.0);
            m_end_point = new DataPoint(0.0, 0.0);
            // The annotation is tied to the axis whose key is "axis_x".
            RECTANGLE_ANNOTATION = new RectangleAnnotation() { XAxisKey = "axis_x" };
            IDENTIFIER = "";

            IDENTIFIER = p_id;
            RECTANGLE_ANNOTATION.Fill = OxyColor.FromArgb(128, p_color.R, p_color.G, p_color.B);
            RECTANGLE_ANNOTATION.Text = p_id;
            RECTANGLE_ANNOTATION.MinimumX = 0.0;
            RECTANGLE_ANNOTATION.MaximumX = 0.0;
        }

        #endregion constructeurs

        #region Notification d'events
        public DataPoint MIDDLE_AREA_START_POINT
        {
            get { return m_middle_point; }
            set { m_middle_point = value; NotifyValuesChanged(); }
        }

        public DataPoint AREA_END_POINT
        {
            get { return m_end_point; }
            set { m_end_point = value; NotifyValuesChanged(); }
        }

        public event AreaChangedEventHandler ValuesChanged;
        public event AreaChangedEventHandler SelectionEnded;

        private void NotifyValuesChanged()
        {
            // Left edge = middle − (end − middle). Example: middle 100 and end 150 give 50…150,
            // with the left edge clamped at 0.
            RECTANGLE_ANNOTATION.MinimumX = MIDDLE_AREA_START_POINT.X - (AREA_END_POINT.X - MIDDLE_AREA_START_POINT.X);
            
            if (RECTANGLE_ANNOTATION.MinimumX < 0)
                RECTANGLE_ANNOTATION.MinimumX = 0;

            RECTANGLE_ANNOTATION.MaximumX = AREA_END_POINT.X;

            if (ValuesChanged != null) ValuesChanged(this, new AreaChangedEventArgs(GetArea()));
        }

        public void NotifySelectionEnded()
        {
            if (SelectionEnded != null) SelectionEnded(this, new AreaChangedEventArgs(GetArea()));
        }

        #endregion Notification

        #region conversion
        /// <summary>
        /// Récupération de la zone RallazoArea associé aux valeurs en pixels au centre du rectangleAnnotation
        /// </summary>
        /// <returns></returns>
        public RallazoAreaInt GetArea()
        {
            RallazoAreaInt areaTmp = new RallazoAreaInt();

            try
            {
                // The same mirrored left edge as in NotifyValuesChanged, truncated to int and
                // clamped at 0.
                areaTmp.Left    = (int)(m_middle_point.X * 2 - m_end_point.X);
                if (areaTmp.Left < 0) areaTmp.Left = 0;

                areaTmp.Right   = (int)(m_end_point.X);
                areaTmp.Top     = (int)(m_middle_point.Y);
                areaTmp.Bottom  = (int)(m_end_point.Y);

                // Top is kept as the larger Y, so the two points can be given in either vertical
                // order.
                if (areaTmp.Top < areaTmp.Bottom)
                {
                    areaTmp.Top = areaTmp.Bottom;
                    areaTmp.Bottom = (int)(m_middle_point.Y);
                }
            }
            catch (Exception exc)
            {
                Common.Log.RallazoLogger.LogError(String.Format(Resources.Localization.RallazoStrings.RallazoOxySel_GetAreaError, exc.Message),
                                              Common.Log.LogLevel.Expert,
                                              false);
            }

            return areaTmp;
        }

        /// <summary>
        /// Modifie le centre du rectangleAnnotation a les dimensions de la zone RallazoArea passé en paramètres
        /// </summary>
        /// <param name="p_area"></param>
        public void SetArea(RallazoAreaInt p_area)
        {
            // Left and Right are converted to the middle and end points, so the displayed left
            // edge is Left.
            m_middle_point = new DataPoint((p_area.Left + p_area.Right) / 2.0, p_area.Top);
            m_end_point = new DataPoint(p_area.Right, p_area.Bottom);
            NotifyValuesChanged();
        }

        #endregion conversion
    }
}
