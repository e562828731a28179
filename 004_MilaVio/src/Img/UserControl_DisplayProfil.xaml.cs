/*
 * Wraps a spectrum plot model that it also uses as DataContext, and lets callers place curves,
 * straight lines and annotations in it by integer ids. Each add or set call passes the data to the
 * model and records the id locally: curve and line ids map to their legends, and annotation ids
 * map to the button id they belong to. Curve ids can be chosen as the lowest free id, while line
 * and annotation ids come from the caller.
 */
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;
using System.Windows.Media;
using MilaVio.Img.OxyTools;
using System.Windows.Input;
using MilaVio.Common.Units;
using OxyPlot.Annotations;
using System;
using System.Windows;
using OxyPlot;
using OxyPlot.Wpf;
using System.Linq;

namespace MilaVio.Img
{
    /// <summary>
    /// Interaction logic for UserControl_DisplayProfil.xaml
    /// </summary>
    public partial class UserControl_DisplayProfil
    {
        /// <summary>
        /// Holds the last useNorm value passed to FitToScreen.
        /// </summary>
        private bool m_useNorm;

        public RallazoOxyPlotModel_spectrum OxyplotModel { get; set; }

        /// <summary>
        /// Curves and lines share this key space, so a line id is never handed out as a new curve
        /// id.
        /// </summary>
        private Dictionary<int, string> m_dicCurve = new Dictionary<int, string>();
        /// <summary>
        /// Overwritten when an annotation id is set again, so each annotation maps to its latest
        /// button id.
        /// </summary>
        public Dictionary<int, int> m_dicAnnotationId = new Dictionary<int, int>();
        public UserControl_DisplayProfil()
        {
            // The model exists before InitializeComponent and becomes DataContext afterwards.
            this.OxyplotModel = new RallazoOxyPlotModel_spectrum();
            InitializeComponent();
            this.DataContext = this.OxyplotModel;
        }


        /// <summary>
        /// Returns the lowest non-negative key not in use, e.g. keys {0, 1, 3} give 2; -1 only once
        /// every id is taken.
        /// </summary>
        private int GetAvailableId_image()
        {
            for (int i = 0; i < int.MaxValue; i++)
            {
                if (!(m_dicCurve.ContainsKey(i)))
                {
                    return i;
                }
            }
            return -1;
        }
        public void ShowProfil(int profilId, bool visibility)
        {
            this.OxyplotModel.Show(profilId, visibility);
        }

        public void ShowAnnotation(int annotation_id, bool visibility)
        {
            OxyplotModel.ShowAnnotation(annotation_id, visibility);
        }
        public int AddCurve(RallazoImageProcess curve, Brush color, string legend, EAduUnit adu_type, bool autoScale = true)
        {
            int l_id = this.GetAvailableId_image();
            SetCurve(l_id, curve, color, legend, adu_type, autoScale);
            return l_id;
        }
        public bool GetCurve(int id, out RallazoImageProcess curve)
        {
            return this.OxyplotModel.GetSpectrum(id, out curve);
        }
        /// <summary>
        /// A null profile removes the id and returns null. Otherwise the legend under the id is
        /// replaced and only that series is refreshed.
        /// </summary>
        public OxyPlot.Series.LineSeries SetCurve(int id, RallazoImageProcess profil, Brush color, string legend, EAduUnit adu_type, bool autoScale = true)
        {
            if (null == profil)
            {
                this.RemoveProfil(id);
                return null;
            }
            var color_oxy = color.ToOxyColor();
            OxyPlot.Series.LineSeries l_series = this.OxyplotModel.SetCurve(id, profil, color_oxy, legend, autoScale, adu_type);
            if (m_dicCurve.ContainsKey(id))
            {
                m_dicCurve.Remove(id);
            }
            m_dicCurve.Add(id, legend);
            this.UpdateProfilDisplay(id);

            if (profil.HasCalibration)
            {
                // Axis step is a six-hundredth of the calibrated range, at least 5, e.g. 4000 to
                // 10000 Angstrom gives 10 and 4000 to 5000 gives 5.
                double l_step = System.Math.Max((profil.PixelLambdaEnd_Angstrom - profil.PixelLambdaStart_Angstrom) / 600, 5);
                // Display specter
                OxyplotModel.SetHorizontalAxisVisibleSpectralColor(l_step);
            }

            return l_series;
        }
        /// <summary>
        /// The caller supplies the id, which is returned unchanged.
        /// </summary>
        public int AddLine(int profilId, PointD pt1, PointD pt2, Brush color, int thickness, string legend)
        {
            this.SetLine(profilId, pt1, pt2, color, thickness, legend);
            return profilId;
        }
        public void SetLine(int id, PointD pt1, PointD pt2, Brush color, int thickness, string legend)
        {
            var color_oxy = color.ToOxyColor();
            this.OxyplotModel.AddLine(id, pt1, pt2, thickness, color_oxy, legend);
            if (m_dicCurve.ContainsKey(id))
            {
                m_dicCurve.Remove(id);
            }
            m_dicCurve.Add(id, legend);
            this.UpdateProfilDisplay(id);
        }

        /// <summary>
        /// Example: center 10 and width 4 make a band from 8 to 12 in X, spanning all of Y through
        /// double.MinValue and double.MaxValue.
        /// </summary>
        public OxyPlot.Annotations.RectangleAnnotation SetAnnotationColumn(int button_id, int annotation_id, double center_x, double width, string legend, double legend_angle, Brush brush)
        {
            double l_deltaX = width / 2;
            double l_min = center_x - l_deltaX;
            double l_max = center_x + l_deltaX;
            return SetAnnotationRectangle(button_id, annotation_id, l_min, l_max, double.MinValue, double.MaxValue, legend, legend_angle, brush);
        }
        /// <summary>
        /// Horizontal band spanning all of X, with the legend unrotated; the rectangle it creates
        /// is not returned.
        /// </summary>
        public void SetAnnotationRaw(int button_id, int annotation_id, double center_y, double height, string legend, Brush brush)
        {
            double l_deltaY = height / 2;
            double l_min = center_y - l_deltaY;
            double l_max = center_y + l_deltaY;
            SetAnnotationRectangle(button_id, annotation_id, double.MinValue, double.MaxValue, l_min, l_max, legend, 0, brush);
        }
        /// <summary>
        /// Draws a vertical or horizontal line through the model and records its button id.
        /// </summary>
        public OxyPlot.Annotations.LineAnnotation SetAnnotationAxialLine(int button_id, int annotation_id, bool vertical, double position, double thickness, OxyPlot.LineStyle line_style, bool topmost, string legend, bool centered_legend, Brush brush)
        {
            var res = this.OxyplotModel.SetAnnotationAxialLine(annotation_id, vertical, position, brush.ToOxyColor(), thickness, line_style, topmost, legend, centered_legend);
            if (m_dicAnnotationId.ContainsKey(annotation_id))
            {
                m_dicAnnotationId.Remove(annotation_id);
            }
            m_dicAnnotationId.Add(annotation_id, button_id);
            return res;
        }
        public OxyPlot.Annotations.RectangleAnnotation SetAnnotationRectangle(int button_id, int annotation_id, double min_x, double max_x, double min_y, double max_y, string legend, double legend_rotation, Brush brush)
        {
            var res = this.OxyplotModel.SetAnnotationRectangle(annotation_id, min_x, max_x, min_y, max_y, brush.ToOxyColor(), legend, legend_rotation);
            if (m_dicAnnotationId.ContainsKey(annotation_id))
            {
                m_dicAnnotationId.Remove(annotation_id);
            }
            m_dicAnnotationId.Add(annotation_id, button_id);
            return res;
        }

        /// <summary>
        /// Stores useNorm before the model fits the chosen axes.
        /// </summary>
        public void FitToScreen(bool horizontal, bool vertical, bool useNorm = false)
        {
            m_useNorm = useNorm;
            this.OxyplotModel.Fit(horizontal, vertical, useNorm);
        }
        public void RemoveAll()
        {
            // Clears curves, then lines, then annotations.
            RemoveProfilAll();
            RemoveLinesAll();
            RemoveAnnotationAll();
        }
        public void RemoveProfilAll()
        {
            this.OxyplotModel.Clear();
            this.m_dicCurve.Clear();
        }
        /// <summary>
        /// Only the model is cleared, so line ids stay in m_dicCurve and AddCurve keeps skipping
        /// them.
        /// </summary>
        public void RemoveLinesAll()
        {
            OxyplotModel.ClearLines();
        }
        /// <summary>
        /// Clears the id map and always passes false to the model, whatever all holds.
        /// </summary>
        public void RemoveAnnotationAll(bool all = false)
        {
            this.m_dicAnnotationId.Clear();
            this.OxyplotModel.ClearAnnotations(false);
        }
        /// <summary>
        /// Remove line
        /// </summary>
        public void RemoveLine(int id)
        {
            OxyplotModel.RemoveLine(id);
        }
        public void RemoveProfil(int profilId)
        {
            // Removes from the model first; an id missing from the map is skipped.
            this.OxyplotModel.RemoveSpectrum(profilId);
            if (m_dicCurve.ContainsKey(profilId))
            {
                m_dicCurve.Remove(profilId);
            }
        }
        public void SetTitle(string p_title)
        {
            this.OxyplotModel.PlotModel.Title = p_title;
        }

        /// <summary>
        /// Refreshes the whole model; the overload below refreshes one id.
        /// </summary>
        public void UpdateProfilDisplay()
        {

            this.OxyplotModel.UpdateModel();
        }
        public void UpdateProfilDisplay(int key)
        {
            this.OxyplotModel.UpdateModel(key);
        }

        /// <summary>
        /// Re-sends OemPlus as numeric-keypad Add and D6 as Subtract, waiting for them to be
        /// processed, so code that handles only the keypad keys also reacts to these two.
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
    }
}
