/*
 * Computes and draws a histogram of pixel values (ADU) over chosen areas of the image shown in a
 * linked display. The areas come from the observation's process parameters, or from the running
 * context when no observation is set: a spectrum band for Lisa, Alpy600 and Uvex, or two spots for
 * polarimetry. A non-empty free-area selection can replace them. DataContextUpdated reads the
 * scope and bar-count text boxes and rebuilds the areas, then OnWorkingAreaChanged bins the pixels
 * through HistogramData and RefreshHisto draws the bars. Link must run first so that Display is
 * set; OnActivated subscribes to image and selection events, and OnDesactivated removes them.
 */
using Microsoft.Win32;
using MilaVio.Common.Context;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Observation;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Img.WorkingTools
{
    /// <summary>
    /// Logique d'interaction pour UCWT_CmosHistogram.xaml
    /// </summary>
    public partial class UCWT_CmosHistogram : UserControl, IRallazoWorkingTools
    {
        /// <summary>
        /// Kept in fields so the same delegate instances can be removed again in OnDesactivated.
        /// </summary>
        private RallazoImageEventHandler m_eventHandlerImage = null;
        private EventHandler m_eventHandlerSelectedAreaChanged = null;

        /// <summary>
        /// Set by OnActivated only when the display has a free-area tool, and null otherwise;
        /// GetAreaList reads the current selection from it.
        /// </summary>
        private RallazoUCImage_Area m_toolArea = null;
        private ToggleButton m_menuButton = null;
        private MenuItem m_menuItem = null;

        private RallazoAreaInt m_WorkingArea = new RallazoAreaInt();
        private RallazoAreaInt WorkingArea { get { return m_WorkingArea; } set { m_WorkingArea = value; } }

        private UserControl_DisplayImage Display { get; set; }

        private HistogramData m_histogram = new HistogramData();
        /// <summary>
        /// Starts at 40, but DataContextUpdated overwrites it with the parsed bar-count text box,
        /// and int.TryParse writes 0 when parsing fails.
        /// </summary>
        private int m_nbColumn = 40;
        /// <summary>
        /// The start buttons keep this between 0 and ColumnsCount - 1.
        /// </summary>
        private int m_columnStartIndex = 0;

        /// <summary>
        /// Scope bounds in ADU; the histogram covers end minus start, split into m_nbColumn equal
        /// steps.
        /// </summary>
        private int m_scope_start_adu;
        private int m_scope_end_adu;
        private int m_total_pixel_count;
        /// <summary>
        /// Areas derived from the process parameters; they are cleared and rebuilt on every
        /// DataContextUpdated.
        /// </summary>
        private List<RallazoAreaInt> ObservationAreas = new List<RallazoAreaInt>();

        public UCWT_CmosHistogram()
        {
            // The menu item and toggle button are created here and handed out by GetMenuItem and
            // GetMenuButton; the control stays collapsed until OnActivated.
            m_menuItem = new MenuItem() { Header = GetToolName(), IsCheckable = true };
            m_menuButton = new ToggleButton() { Content = GetToolName() };
            m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            m_eventHandlerSelectedAreaChanged = new EventHandler(OnWorkingAreaChanged);

            InitializeComponent();
            LoadStrings();

            this.Visibility = Visibility.Collapsed;
        }

        private void LoadStrings()
        {
            button_title.Content = RallazoStrings.UCWTHistogram_toolName;
        }
        public bool UseToggleButton() { return true; }
        public static string ToolName { get { return RallazoStrings.UCWTHistogram_toolName + "CMOS"; } }
        public string GetToolName() { return ToolName; }

        public bool RequestMouseMoveEvent { get { return false; } }

        /// <summary>
        /// Appelé quand la souris bouge dans l'image
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="e"></param>
        public void OnMouseMove(Point pt, MouseEventArgs e)
        {
        }

        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;

            p_inDisplay.RegisterWorkingTool(this, true);
        }

        private RallazoObservation Observation { get; set; }

        public void SetDataContext(object data)
        {
            Observation = data as RallazoObservation;
            // A data object that is not a RallazoObservation leaves Observation null, so the
            // running-context branch supplies the areas.
            DataContextUpdated(null, null);
        }

        public void DataContextUpdated(object sender, EventArgs e)
        {
            this.ObservationAreas.Clear();

            // On a parse failure, TryParse sets the field to 0. An empty or zero scope or bar
            // count then makes ComputeLinearRepartition return early.
            int.TryParse(this.textbox_adu_start.Text, out this.m_scope_start_adu);
            int.TryParse(this.textbox_adu_end.Text, out this.m_scope_end_adu);
            int.TryParse(this.textbox_nb_bar.Text, out this.m_nbColumn);

            if (this.Display != null) { grid_histo.Visibility = Visibility.Visible;}

            if (this.Observation != null)
            {
                ProcessParams paramProcess = Observation.Process.Params;

                switch (Observation.Process.ProcessIdentifier.Type)
                {
                    case ERallazoProcessType.Lisa:
                    case ERallazoProcessType.Alpy600:
                    case ERallazoProcessType.Uvex:
                        {
                            // Asks for the extraction step's parameters, which hold the spectrum
                            // band and its binning reference.
                            ProcessStepParams_Extraction step_extraction = paramProcess.GetStep
                                (-1, ERallazoProcessStep.extraction, false) as ProcessStepParams_Extraction;

                            // When the band is defined at binning 1, it is divided by the image's
                            // vertical binning so that it matches the binned rows; with BinningY
                            // 2, a band given in unbinned rows is halved.
                            int bin_y = step_extraction.IsBin1Reference ? Display.CurrentImage.BinningY : 1;

                            this.ObservationAreas.Add(RallazoAreaInt.CreateFromHorizontalArea(
                                step_extraction.SpectrumArea / bin_y,
                                Display.CurrentImage.Width));
                        }
                        break;

                    case ERallazoProcessType.Polarimetry:
                        {
                            ProcessParams_Polarimetry paramPola = paramProcess as ProcessParams_Polarimetry;

                            // Returns before OnWorkingAreaChanged runs, so the histogram keeps its
                            // previous drawing.
                            if (paramPola == null)
                                return;

                            this.ObservationAreas.Add(paramPola.GetSpotARect());
                            this.ObservationAreas.Add(paramPola.GetSpotBRect());

                        }
                        break;
                }
            }
            else
            {
                // With no observation, the areas come from the parameters held by the running
                // context for the matching process type.
                if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Alpy600, Observation))
                {
                    ProcessParams_Alpy paramProcessAlpy = RallazoRunningContext.Instance.PARAMS_ALPY;
                    if (paramProcessAlpy != null)
                    {
                        int bin_y = paramProcessAlpy.Extraction.IsBin1Reference ? Display.CurrentImage.BinningY : 1;
                        ObservationAreas.Add(RallazoAreaInt.CreateFromHorizontalArea(
                            paramProcessAlpy.Extraction.SpectrumArea / bin_y,
                            Display.CurrentImage.Width));
                    }
                }
                else if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Lisa, Observation))
                {
                    // The Lisa parameters have the same Alpy type, so the same Extraction band and
                    // binning rule apply.
                    ProcessParams_Alpy paramProcessLisa = RallazoRunningContext.Instance.PARAMS_LISA;
                    if (paramProcessLisa != null)
                    {
                        int bin_y = paramProcessLisa.Extraction.IsBin1Reference ? Display.CurrentImage.BinningY : 1;
                        ObservationAreas.Add(RallazoAreaInt.CreateFromHorizontalArea(
                            paramProcessLisa.Extraction.SpectrumArea / bin_y,
                            Display.CurrentImage.Width));
                    }
                }
                else if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Polarimetry, Observation))
                {
                    ProcessParams_Polarimetry paramProcessPola = RallazoRunningContext.Instance.PARAMS_POLARIMETRY;
                    if (paramProcessPola != null)
                    {
                        ObservationAreas.Add(paramProcessPola.GetSpotARect());
                        ObservationAreas.Add(paramProcessPola.GetSpotBRect());
                    }
                }
            }

            // Recomputes and redraws the histogram with the new scope, bar count and areas.
            OnWorkingAreaChanged(sender, e);
        }

        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            p_inDisplay.UnregisterTool(this);
        }

        public void OnActivated(object sender, RoutedEventArgs args)
        {
            // When a free-area tool exists, its current selection becomes the working area and
            // later selection changes redraw the histogram.
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out m_toolArea))
            {
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }

            Display.ImageChanged += m_eventHandlerImage;

            Visibility = Visibility.Visible;
            // Sets both the toggle button and the menu item to checked, because Visibility was set
            // to Visible just above.
            m_menuItem.IsChecked = (m_menuButton.IsChecked = Visibility == System.Windows.Visibility.Visible ? true : false).Value;
            
            // Reads the text boxes and builds the areas at once, so the histogram is drawn on
            // activation.
            DataContextUpdated(sender, args);
        }

        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            Display.ImageChanged -= m_eventHandlerImage;

            if (m_toolArea != null)
                m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;

            Visibility = Visibility.Collapsed;
            m_menuItem.IsChecked = (m_menuButton.IsChecked = Visibility == System.Windows.Visibility.Visible ? true : false).Value;
        }

        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
            DataContextUpdated(sender, args);
        }

        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
            // Before Link there is no image to bin, so nothing is computed.
            if (Display == null)
                return;

            var areas = GetAreaList();
            // The scope width is end minus start. For example, start 100 and end 1100 with 40
            // columns gives a width of 1000 and steps of 25 ADU.
            this.m_histogram.ComputeLinearRepartition(Display.CurrentImage, m_scope_start_adu, m_scope_end_adu - m_scope_start_adu, m_nbColumn, areas, out this.m_total_pixel_count);
            this.m_histogram.Log();

            RefreshHisto();
        }

        private List<RallazoAreaInt> GetAreaList()
        {
            List<RallazoAreaInt> areas = null;
            
            // A free-area selection replaces the observation areas only when it has a width and
            // either there are no observation areas or it differs from the image in both width and
            // height. Because && binds tighter than ||, a 2000x300 selection on a 2000x1000 image
            // keeps the observation areas, while a 500x300 selection is used.
            if (m_toolArea != null)
            {
                //une selection est active, on surcharge les zones spots & spectres
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                
                if (this.WorkingArea.Width > 0)
                {
                    if (ObservationAreas.Count == 0 || WorkingArea.Width != this.Display.CurrentImage.Width && WorkingArea.Height != this.Display.CurrentImage.Height)
                    {
                        areas = new List<RallazoAreaInt>(1);
                        areas.Add(WorkingArea);
                    }
                }
            }

            if (areas == null)
                areas = this.ObservationAreas;

            return areas;
        }

        public void RefreshHisto()
        {
            double maxScopeValue = 0;

            // Scales the drawing to the grid's actual size, which is 0 until layout has run.
            this.path_curve.Data = CreatePathGeometry(this.m_histogram, m_total_pixel_count, this.grid_curves.ActualHeight, this.grid_curves.ActualWidth, out maxScopeValue);
            // The top label is the tallest column's share of all counted pixels, shown with two
            // digits; 500 out of 2000 shows 25%.
            label_legendTop.Content = (m_total_pixel_count > 0 ? maxScopeValue * 100.0 / m_total_pixel_count : 0.0).ToString("00") + "%";
            label_legendBot.Content = (0).ToString("00") + "%";
        }

        private static PathGeometry CreatePathGeometry(HistogramData histogram, int total_pixel_count, double displayHeight, double displayWidth, out double outMaxVal)
        {
            double colMinVal = Double.MaxValue;
            double colMaxVal = 0;

            PathFigure pathFigure = new PathFigure();
            bool isFirstEntry = false;
            PathSegmentCollection pathSegmentCollection;

            for (int idxCol = 0; idxCol < histogram.ColumnsCount; idxCol++)
            {
                var col = histogram.ColumnsData[idxCol];

                if (col.PixelCount < colMinVal) { colMinVal = col.PixelCount; }
                if (col.PixelCount > colMaxVal) { colMaxVal = col.PixelCount; }
            }

            // When every column is empty, a tiny maximum avoids dividing by zero and keeps all
            // bars on the baseline.
            if (colMaxVal == 0)
                colMaxVal = 0.0001;

            outMaxVal = colMaxVal;

            //coords

            pathSegmentCollection = new PathSegmentCollection();

            double columnWidth = displayWidth / histogram.ColumnsCount;
            // Scales the tallest column to the full height. WPF's Y axis points down, so the top
            // of a bar is the height minus the scaled count; with height 200 and a maximum of 500
            // the ratio is 0.4, and a column of 250 tops out at y = 100.
            double ratioY = displayHeight / colMaxVal;
            double ratioX = displayWidth / histogram.ColumnsCount;

            Point ptColumn = new Point();

            for (int idxCol = 0; idxCol < histogram.ColumnsCount; idxCol++)
            {
                var col = histogram.ColumnsData[idxCol];

                ptColumn.X = idxCol * columnWidth;
                ptColumn.Y = displayHeight;

                //Dessin des colonnes
                double value = displayHeight - (col.PixelCount * ratioY);


                // The figure starts at the bottom-left corner of the first column.
                if (!isFirstEntry)
                {
                    isFirstEntry = true;
                    pathFigure.StartPoint = new Point(ptColumn.X, ptColumn.Y);
                }

                AddColumn(pathSegmentCollection, ptColumn, ratioX, value);
            }

            pathFigure.Segments = pathSegmentCollection;

            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(pathFigure);

            PathGeometry aPathGeometry = new PathGeometry();
            aPathGeometry.Figures = pathFigureCollection;

            return aPathGeometry;
        }

        private static void AddColumn(PathSegmentCollection pathSegmentCollection, Point ptStart, double columnWidth, double value)
        {
            // Each column adds four segments: up its left edge, across the top, and down to the
            // baseline. Consecutive columns meet on the baseline, so the figure outlines adjacent
            // bars.
            pathSegmentCollection.Add(new LineSegment(new Point(ptStart.X, ptStart.Y), true));
            pathSegmentCollection.Add(new LineSegment(new Point(ptStart.X, value), true));
            pathSegmentCollection.Add(new LineSegment(new Point(ptStart.X + columnWidth, value), true));
            pathSegmentCollection.Add(new LineSegment(new Point(ptStart.X + columnWidth, ptStart.Y), true));
        }

        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }

        public ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }

        /// <summary>
        /// At least two columns are kept. The text box is not updated, so the next
        /// DataContextUpdated re-reads it and replaces this count.
        /// </summary>
        private void button_lessHistogram(object sender, RoutedEventArgs e)
        {
            if (this.m_nbColumn > 2)
            {
                this.m_nbColumn--;
                this.OnWorkingAreaChanged(sender, e);
            }
        }

        private void button_moreHistogram(object sender, RoutedEventArgs e)
        {
            this.m_nbColumn++;
            this.OnWorkingAreaChanged(sender, e);
        }

        private void button_startLess_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_columnStartIndex > 0)
            {
                this.m_columnStartIndex--;
                this.OnWorkingAreaChanged(sender, e);
            }
        }

        private void button_startMore_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last column of the current histogram.
            if (this.m_columnStartIndex < (this.m_histogram.ColumnsCount - 1))
            {
                this.m_columnStartIndex++;
                this.OnWorkingAreaChanged(sender, e);
            }
        }

        private void grid_curves_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void button_title_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads the text boxes, rebuilds the areas and redraws.
            this.DataContextUpdated(null, null);
        }

        /// <summary>
        /// One histogram bin: the ADU range it covers and how many pixels fell into it.
        /// </summary>
        private class HistogramColumn
        {
            public double Start, End;
            public int PixelCount;

            public override string ToString()
            {
                return string.Format("[{0}] [{1}] {2}", this.Start.ToString("00000"), this.End.ToString("00000"), this.PixelCount);
            }
        }

        private class HistogramData
        {
            public List<HistogramColumn> ColumnsData = new List<HistogramColumn>();
            public int ColumnsCount { get { return this.ColumnsData.Count; } }
            /// <summary>
            /// The largest PixelCount after the last computation.
            /// </summary>
            public int ColumnMaxValue = 0;
            public double StepX = 0;
            public void Log()
            {
            }

            /// <summary>
            /// Bins every pixel of the areas into column_count equal steps starting at start_adu.
            /// On the early return, the previous columns stay in place and only the total is reset
            /// to 0.
            /// </summary>
            public void ComputeLinearRepartition(RallazoImageAcq image, int start_adu, int scope_width_adu, int column_count, List<RallazoAreaInt> lstArea, out int total_pixel_count)
            {
                total_pixel_count = 0;

                if (column_count <= 0 || scope_width_adu < 1)
                    return;

                int[] data = image.DATA;

                this.ColumnsData.Clear();

                this.StepX = (scope_width_adu / (double)column_count);

                for (int i = 0; i < column_count; i++)
                {
                    HistogramColumn column = new HistogramColumn() { PixelCount = 0 };

                    column.Start = start_adu + this.StepX * i;
                    // End is set one below the next column's Start, which is exact only when StepX
                    // is a whole number.
                    column.End = column.Start + this.StepX - 1;

                    this.ColumnsData.Add(column);
                }

                //calcul de l'histogramme
                foreach (RallazoAreaInt wa in lstArea)
                {
                    // Rows run from Bottom up to, but not including, Top, both clamped to the
                    // image height; the data is row-major, so a row begins at Width * y.
                    int teta = Math.Min(wa.Bottom, image.Height);

                    for (int y = teta; y < Math.Min(wa.Top, image.Height); y++)
                    {
                        int idx = wa.Left + (image.Width * y);

                        // x only counts pixels. The count is limited to the image's right edge,
                        // and idx walks the row from Left.
                        for (int x = Math.Min(wa.Width, image.Width - wa.Left) - 1; x >= 0; x--)
                        {
                            //incrémenter des colonnes
                            int value = data[idx++];
                            // Floor sends values below start_adu to negative indices, which are
                            // dropped. Value 137 with start 100 and StepX 25 gives 1.48, so column
                            // 1.
                            int colIndex = (int)Math.Floor((value - start_adu) / StepX);

                            if (colIndex >= 0 && colIndex < this.ColumnsData.Count)
                            {
                                this.ColumnsData[colIndex].PixelCount++;
                            }
                        }

                        // Every row adds the area's full width, including pixels outside the
                        // scope; this total is the denominator of the percentage label.
                        total_pixel_count += wa.Width;
                    }
                }

                this.ColumnMaxValue = 0;

                foreach (HistogramColumn column in this.ColumnsData)
                {
                    if (column.PixelCount > this.ColumnMaxValue)
                        this.ColumnMaxValue = column.PixelCount;
                }
            }
        }

        /// <summary>
        /// Fits the scope to the data: it takes the mean and the population standard deviation of
        /// all pixels in the current areas, then sets the scope to the mean plus or minus six
        /// deviations.
        /// </summary>
        private void button_auto_Click(object sender, RoutedEventArgs e)
        {
            var areas = GetAreaList();
            // This call refreshes m_total_pixel_count; the two passes below read the raw pixels
            // again to get the mean and the deviation.
            this.m_histogram.ComputeLinearRepartition(Display.CurrentImage, m_scope_start_adu, m_scope_end_adu - m_scope_start_adu, m_nbColumn, areas, out this.m_total_pixel_count);

            int pixel_count = 0;
            double sum_value = 0;

            int[] data = Display.CurrentImage.DATA;

            foreach (RallazoAreaInt wa in areas)
            {
                int teta = Math.Min(wa.Bottom, Display.CurrentImage.Height);

                for (int y = teta; y < Math.Min(wa.Top, Display.CurrentImage.Height); y++)
                {
                    int idx = wa.Left + (Display.CurrentImage.Width * y);

                    for (int x = Math.Min(wa.Width, Display.CurrentImage.Width - wa.Left) - 1; x >= 0; x--)
                    {
                        int value = data[idx++];
                        sum_value += value;
                    }

                    // Unlike the histogram total, this count is limited to the image's right edge.
                    pixel_count += Math.Min(wa.Width, Display.CurrentImage.Width - wa.Left);
                }
            }

            double mean_value = sum_value / pixel_count;

            double sum_of = 0;

            foreach (RallazoAreaInt wa in areas)
            {
                int teta = Math.Min(wa.Bottom, Display.CurrentImage.Height);

                for (int y = teta; y < Math.Min(wa.Top, Display.CurrentImage.Height); y++)
                {
                    int idx = wa.Left + (Display.CurrentImage.Width * y);

                    for (int x = Math.Min(wa.Width, Display.CurrentImage.Width - wa.Left) - 1; x >= 0; x--)
                    {
                        int value = data[idx++];
                        sum_of += Math.Pow(value - mean_value, 2);
                    }
                }
            }

            // Dividing by the pixel count gives the population variance.
            sum_of /= pixel_count;

            double ecart_type = Math.Sqrt(sum_of);
            int threshold = 6;

            // Casting truncates toward zero. A mean of 1000 with a deviation of 50 gives a scope
            // from 700 to 1300.
            this.m_scope_start_adu = (int)(mean_value - threshold * ecart_type);
            this.m_scope_end_adu = (int)(mean_value + threshold * ecart_type);

            this.textbox_adu_start.Text = this.m_scope_start_adu.ToString();
            this.textbox_adu_end.Text = this.m_scope_end_adu.ToString();

            // The text boxes now hold the new bounds, so the shared refresh re-reads them and
            // redraws with the fitted scope.
            button_title_Click(null, null);
        }
    }
}
