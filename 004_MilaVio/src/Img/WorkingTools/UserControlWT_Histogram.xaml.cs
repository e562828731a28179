/*
 * Draws, inside an image display, a bar histogram of the pixel values found in one or more image
 * areas. Link stores the display. OnActivated then hooks the display's image change to
 * DataContextUpdated and the free-area tool's selection change to OnWorkingAreaChanged.
 * DataContextUpdated rebuilds the spectrum or spot areas for the current process type.
 * OnWorkingAreaChanged chooses between the user's selection and those areas, and has HistogramData
 * fill its bars in linear or around-the-mean mode. RefreshHisto then turns the bars into two path
 * geometries. The bar count, the first bar used for vertical scaling and the chosen areas persist
 * between calls, and the bar-count and start buttons recompute through OnWorkingAreaChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Common.Context;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Observation;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.WorkingTools {
    public partial class UserControlWT_Histogram : UserControl, IRallazoWorkingTools {
        /// <summary>
        /// Both delegates are created once in the constructor and kept, so OnActivated adds and
        /// OnDesactivated removes these same instances.
        /// </summary>
        private RallazoImageEventHandler m_eventHandlerImage;
        private EventHandler m_eventHandlerSelectedAreaChanged;
        /// <summary>
        /// Free-area selection tool fetched from the display at activation. While it is null,
        /// OnWorkingAreaChanged uses only the observation areas.
        /// </summary>
        private RallazoUCImage_Area m_toolArea;
        private ToggleButton m_menuButton;
        private MenuItem m_menuItem;
        /// <summary>
        /// Index of the first bar that counts toward the vertical scale. Bars before it are still
        /// drawn, but can be clipped at the top.
        /// </summary>
        private int m_columnStartIndex;

        /// <summary>
        /// Returning false tells the display not to forward mouse moves, which is why OnMouseMove
        /// has no body.
        /// </summary>
        public bool RequestMouseMoveEvent {
            get {
                return false;
            }
        }

        public void OnMouseMove(Point pt, MouseEventArgs e) {
        }

        /// <summary>
        /// Overwritten from the free-area tool's selection on activation and on every selection
        /// change. The value given to Link survives only while no such tool is found.
        /// </summary>
        private RallazoAreaInt WorkingArea {
            get {
                return m_WorkingArea;
            }
            set {
                m_WorkingArea = value;
            }
        }

        private UserControl_DisplayImage Display {
            get;
            set;
        }

        private RallazoAreaInt m_WorkingArea = new RallazoAreaInt();
        private HistogramData m_histogram = new HistogramData();
        /// <summary>
        /// Number of bars. It starts at 40, and the minus button never takes it below two.
        /// </summary>
        private int m_nbColumn = 40;
        /// <summary>
        /// Cleared and refilled on every DataContextUpdated. These areas are used whenever the
        /// user's selection does not qualify in OnWorkingAreaChanged.
        /// </summary>
        private List<RallazoAreaInt> ObservationAreas = new List<RallazoAreaInt>();

        /// <summary>
        /// The menu item and toggle button are kept checked in step with the control's visibility.
        /// The tool starts collapsed until OnActivated shows it.
        /// </summary>
        public UserControlWT_Histogram() {
            m_menuItem = new MenuItem { Header = GetToolName(), IsCheckable = true };
            m_menuButton = new ToggleButton { Content = GetToolName() };
            m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            m_eventHandlerSelectedAreaChanged = new EventHandler(OnWorkingAreaChanged);
            InitializeComponent();
            LoadStrings();
            // Running the title handler once flips the side panel's width from its markup value.
            button_title_Click(this, null);
            this.Visibility = Visibility.Collapsed;
        }

        private void LoadStrings() {
            button_title.Content = RallazoStrings.UCWTHistogram_toolName;
            label_invalidADU.Content = RallazoStrings.UCWTHistogram_invalidADU;
        }

        public bool UseToggleButton() {
            return true;
        }

        public static string ToolName {
            get {
                return RallazoStrings.UCWTHistogram_toolName;
            }
        }

        public string GetToolName() {
            return ToolName;
        }

        /// <summary>
        /// OnActivated reads Display without a null check, so Link must run before activation.
        /// </summary>
        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay) {
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;
            p_inDisplay.RegisterWorkingTool(this, true);
        }

        private RallazoObservation Observation {
            get;
            set;
        }

        /// <summary>
        /// The as cast yields null for anything that is not an observation. DataContextUpdated then
        /// falls back to the running context's parameters.
        /// </summary>
        public void SetDataContext(object data) {
            this.Observation = data as RallazoObservation;
            DataContextUpdated(null, null);
        }

        /// <summary>
        /// With no display or image, it shows a message in place of the grid and stops. Otherwise
        /// it collects the areas tied to the process type, then recomputes through
        /// OnWorkingAreaChanged.
        /// </summary>
        public void DataContextUpdated(object sender, EventArgs e) {
            ObservationAreas.Clear();
            if (Display == null || Display.CurrentImage == null) {
                grid_histo.Visibility = Visibility.Hidden;
                // Display or its image is always null inside this branch, so the no-image text is
                // the one shown.
                if (Display == null || Display.CurrentImage == null || Display.CurrentImage.DATA.Length == 0) {
                    label_invalidADU.Content = RallazoStrings.UCWTHistogram_noImage;
                }
                else {
                    label_invalidADU.Content = RallazoStrings.UCWTHistogram_invalidADU;
                }
                label_invalidADU.Visibility = Visibility.Visible;
                return;
            }
            grid_histo.Visibility = Visibility.Visible;
            label_invalidADU.Visibility = Visibility.Hidden;

            // Process types missing from this switch add no area. In that case the histogram
            // relies on the user's selection alone.
            if (this.Observation != null) {
                ProcessParams processParams = this.Observation.Process.Params;
                switch (this.Observation.Process.ProcessIdentifier.Type) {
                    case ERallazoProcessType.Alpy600:
                    case ERallazoProcessType.Lisa:
                    case ERallazoProcessType.Uvex:
                        ProcessStepParams_Extraction extraction = processParams.GetStep(-1, ERallazoProcessStep.extraction, false) as ProcessStepParams_Extraction;
                        // When the spectrum area is given in bin-1 rows, it is divided by the
                        // image's vertical binning. For example, rows 200 to 240 on a 2x binned
                        // image become 100 to 120.
                        int binning = extraction.IsBin1Reference ? Display.CurrentImage.BinningY : 1;
                        ObservationAreas.Add(RallazoAreaInt.CreateFromHorizontalArea(extraction.SpectrumArea / binning, Display.CurrentImage.Width));
                        break;
                    case ERallazoProcessType.Polarimetry:
                        ProcessParams_Polarimetry polarimetry = processParams as ProcessParams_Polarimetry;
                        // Returning here skips OnWorkingAreaChanged, so the histogram keeps its
                        // last drawing.
                        if (polarimetry == null) {
                            return;
                        }
                        ObservationAreas.Add(polarimetry.GetSpotARect());
                        ObservationAreas.Add(polarimetry.GetSpotBRect());
                        break;
                }
            }
            else if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Alpy600, this.Observation)) {
                ProcessParams_Alpy alpy = RallazoRunningContext.Instance.PARAMS_ALPY;
                if (alpy != null) {
                    int binning = alpy.Extraction.IsBin1Reference ? Display.CurrentImage.BinningY : 1;
                    ObservationAreas.Add(RallazoAreaInt.CreateFromHorizontalArea(alpy.Extraction.SpectrumArea / binning, Display.CurrentImage.Width));
                }
            }
            else if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Lisa, this.Observation)) {
                // Lisa parameters share the ProcessParams_Alpy type, so the same binning
                // conversion applies.
                ProcessParams_Alpy lisa = RallazoRunningContext.Instance.PARAMS_LISA;
                if (lisa != null) {
                    int binning = lisa.Extraction.IsBin1Reference ? Display.CurrentImage.BinningY : 1;
                    ObservationAreas.Add(RallazoAreaInt.CreateFromHorizontalArea(lisa.Extraction.SpectrumArea / binning, Display.CurrentImage.Width));
                }
            }
            else if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Polarimetry, this.Observation)) {
                ProcessParams_Polarimetry polarimetry = RallazoRunningContext.Instance.PARAMS_POLARIMETRY;
                if (polarimetry != null) {
                    ObservationAreas.Add(polarimetry.GetSpotARect());
                    ObservationAreas.Add(polarimetry.GetSpotBRect());
                }
            }
            OnWorkingAreaChanged(sender, e);
        }

        public void Unlink(UserControl_DisplayImage p_inDisplay) {
            p_inDisplay.UnregisterTool(this);
        }

        /// <summary>
        /// Looks up the free-area tool, starts listening to it and to image changes, then shows the
        /// tool and runs a full refresh. If the tool is absent, m_toolArea is left null by
        /// GetTool's out parameter.
        /// </summary>
        public void OnActivated(object sender, RoutedEventArgs args) {
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out m_toolArea)) {
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }
            Display.ImageChanged += m_eventHandlerImage;
            this.Visibility = Visibility.Visible;
            // The toggle button takes a nullable bool, while the menu item takes a plain one,
            // hence the .Value.
            bool? isVisible = this.Visibility == Visibility.Visible;
            m_menuButton.IsChecked = isVisible;
            m_menuItem.IsChecked = isVisible.Value;
            DataContextUpdated(sender, args);
        }

        /// <summary>
        /// Removes both subscriptions and collapses the control. m_toolArea is checked because
        /// activation may not have found the tool.
        /// </summary>
        public void OnDesactivated(object sender, RoutedEventArgs args) {
            Display.ImageChanged -= m_eventHandlerImage;
            if (m_toolArea != null) {
                m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
            }
            this.Visibility = Visibility.Collapsed;
            bool? isVisible = this.Visibility == Visibility.Visible;
            m_menuButton.IsChecked = isVisible;
            m_menuItem.IsChecked = isVisible.Value;
        }

        public void OnImageChanged(object sender, RallazoImageEventArgs args) {
            DataContextUpdated(sender, args);
        }

        /// <summary>
        /// The user's selection is used only when it has a width and there are either no
        /// observation areas or it differs from the image in both width and height. Otherwise the
        /// observation areas are histogrammed.
        /// </summary>
        public void OnWorkingAreaChanged(object sender, EventArgs args) {
            if (Display == null) {
                return;
            }
            List<RallazoAreaInt> areas = null;
            if (m_toolArea != null) {
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                if (WorkingArea.Width > 0) {
                    // For example, on a 1000x500 image, a 300x100 selection is used. A 1000x100
                    // selection gives way to observation areas whenever there are any.
                    if (ObservationAreas.Count == 0 || WorkingArea.Width != Display.CurrentImage.Width && WorkingArea.Height != Display.CurrentImage.Height) {
                        areas = new List<RallazoAreaInt>(1);
                        areas.Add(WorkingArea);
                    }
                }
            }
            if (areas == null) {
                areas = ObservationAreas;
            }
            // A checked box selects the mean plus or minus three standard deviations range.
            // Unchecked, the bars span zero to the image's ADU capacity.
            if (checkbox_method.IsChecked.Value) {
                m_histogram.ComputeAroundMax(Display.CurrentImage, m_nbColumn, areas);
            }
            else {
                m_histogram.ComputeLinearRepartition(Display.CurrentImage, m_nbColumn, areas);
            }
            m_histogram.Log();
            RefreshHisto();
        }

        /// <summary>
        /// Builds the black outline from every bar but the last, and draws the last bar alone in a
        /// second path. Both are scaled to the tallest bar from m_columnStartIndex onward.
        /// </summary>
        public void RefreshHisto() {
            List<int> columnsSelected = new List<int>(m_histogram.ColumnsCount);
            List<int> columnsForScale = new List<int>(m_histogram.ColumnsCount);
            double maxValue;
            double maxValueRed;
            for (int index = 0; index < m_histogram.ColumnsCount; index++) {
                if (index != m_histogram.ColumnsCount - 1) {
                    columnsSelected.Add(index);
                }
                if (index >= m_columnStartIndex) {
                    columnsForScale.Add(index);
                }
            }
            // The shaded rectangle covers the bars left out of scaling. For example, with 40 bars,
            // start index 4 and a 400 px column, it is 40 px wide.
            rectangle_curveNotScaled.Width = column1.ActualWidth * m_columnStartIndex / m_histogram.ColumnsCount;
            rectangle_curveNotScaled.Height = row2.ActualHeight;
            path_curve.Data = CreatePathGeometry(m_histogram, columnsSelected, columnsForScale, grid_curves.ActualHeight, grid_curves.ActualWidth, out maxValue);

            // The last bar is stroked red when it holds more than two pixels. In linear mode, that
            // bar also collects out-of-range values.
            bool saturated = m_histogram.ColumnsData[m_histogram.ColumnsData.Count - 1].PixelCount > 2;
            columnsSelected.Clear();
            columnsSelected.Add(m_histogram.ColumnsCount - 1);
            path_curveRed.Data = CreatePathGeometry(m_histogram, columnsSelected, columnsForScale, grid_curves.ActualHeight, grid_curves.ActualWidth, out maxValueRed);
            if (saturated) {
                path_curveRed.Stroke = Brushes.Red;
            }
            else {
                path_curveRed.Stroke = Brushes.Transparent;
            }

            // The top legend is the tallest scaled bar as a share of all counted pixels. For
            // example, 500 of 2000 pixels shows "25%". The bottom legend is always "00%".
            double topPercent = 100d * Math.Max(maxValue, maxValueRed) / m_histogram.TotalPixelCount;
            label_legendTop.Content = topPercent.ToString("00") + "%";
            label_legendBot.Content = 0.ToString("00") + "%";
        }

        /// <summary>
        /// Produces one continuous outline for the selected bars, with heights scaled so the
        /// largest count among columnForScale reaches the top. That largest count is returned
        /// through outMaxVal.
        /// </summary>
        private static PathGeometry CreatePathGeometry(HistogramData histogram, List<int> columnSelected, List<int> columnForScale, double displayHeight, double displayWidth, out double outMaxVal) {
            double maxVal = 0d;
            PathFigure figure = new PathFigure();
            bool started = false;
            for (int index = 0; index < histogram.ColumnsCount; index++) {
                if (columnForScale.Contains(index)) {
                    HistogramColumn column = histogram.ColumnsData[index];
                    if (column.PixelCount > maxVal) {
                        maxVal = column.PixelCount;
                    }
                }
            }
            // A zero maximum is replaced by a tiny value so scaleY stays finite.
            if (maxVal == 0d) {
                maxVal = 0.0001;
            }
            outMaxVal = maxVal;

            PathSegmentCollection segments = new PathSegmentCollection();
            // Maps bar Start values in ADU, taken relative to the first bar's Start, to pixels, so
            // bar i lands at i times the column width in both linear and around-max modes.
            double scaleX = displayWidth / (histogram.ColumnsCount * histogram.StepX);
            double scaleY = displayHeight / maxVal;
            double columnWidth = displayWidth / histogram.ColumnsCount;
            Point point = default(Point);
            for (int index = 0; index < histogram.ColumnsCount; index++) {
                if (columnSelected.Contains(index)) {
                    HistogramColumn column = histogram.ColumnsData[index];
                    point.X = (column.Start - histogram.ColumnsData[0].Start) * scaleX;
                    point.Y = displayHeight;
                    // WPF's y axis points down, so a bar's top is the height minus its scaled
                    // count, clamped at zero. For example, with a 200 px height, a maximum of 100
                    // and a count of 50, the top sits at 100.
                    double top = Math.Max(0d, -column.PixelCount * scaleY + displayHeight);
                    if (!started) {
                        started = true;
                        // The figure starts at the bottom-left of the first selected bar, so no
                        // line is drawn from the origin.
                        figure.StartPoint = new Point(point.X, point.Y);
                    }
                    AddColumn(segments, point, columnWidth, top);
                }
            }
            figure.Segments = segments;
            PathFigureCollection figures = new PathFigureCollection();
            figures.Add(figure);
            return new PathGeometry { Figures = figures };
        }

        /// <summary>
        /// Traces one bar as bottom-left, top-left, top-right, bottom-right. A following bar starts
        /// where this one ends on the baseline, so the bars join into one outline.
        /// </summary>
        private static void AddColumn(PathSegmentCollection pathSegmentCollection, Point ptStart, double columnWidth, double value) {
            pathSegmentCollection.Add(new LineSegment(new Point(ptStart.X, ptStart.Y), true));
            pathSegmentCollection.Add(new LineSegment(new Point(ptStart.X, value), true));
            pathSegmentCollection.Add(new LineSegment(new Point(ptStart.X + columnWidth, value), true));
            pathSegmentCollection.Add(new LineSegment(new Point(ptStart.X + columnWidth, ptStart.Y), true));
        }

        public MenuItem GetMenuItem() {
            return m_menuItem;
        }

        public ButtonBase GetMenuButton() {
            return m_menuButton;
        }

        /// <summary>
        /// Removing a bar is refused once only two are left. A successful click recomputes the
        /// histogram.
        /// </summary>
        private void button_lessHistogram(object sender, RoutedEventArgs e) {
            if (m_nbColumn > 2) {
                m_nbColumn--;
                OnWorkingAreaChanged(sender, e);
            }
        }

        /// <summary>
        /// Each click adds a bar and recomputes the histogram.
        /// </summary>
        private void button_moreHistogram(object sender, RoutedEventArgs e) {
            m_nbColumn++;
            OnWorkingAreaChanged(sender, e);
        }

        /// <summary>
        /// Moves the scaling start one bar left, stopping at the first bar.
        /// </summary>
        private void button_startLess_Click(object sender, RoutedEventArgs e) {
            if (m_columnStartIndex > 0) {
                m_columnStartIndex--;
                OnWorkingAreaChanged(sender, e);
            }
        }

        /// <summary>
        /// Moves the scaling start one bar right, keeping it at or below the last bar's index.
        /// </summary>
        private void button_startMore_Click(object sender, RoutedEventArgs e) {
            if (m_columnStartIndex < m_histogram.ColumnsCount - 1) {
                m_columnStartIndex++;
                OnWorkingAreaChanged(sender, e);
            }
        }

        /// <summary>
        /// Toggles the side panel between hidden, with zero width, and shown, at 25 units wide,
        /// together with its buttons.
        /// </summary>
        private void button_title_Click(object sender, RoutedEventArgs e) {
            if (column0.Width.Value > 0d) {
                column0.Width = new GridLength(0d);
                stackPanel_moreLessColumn.Visibility = Visibility.Hidden;
                return;
            }
            column0.Width = new GridLength(25d);
            stackPanel_moreLessColumn.Visibility = Visibility.Visible;
        }

        private void grid_curves_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }

        private void checkbox_method_Click(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// One bar: its ADU range, from Start up to End, and the number of pixels counted in it.
        /// </summary>
        private class HistogramColumn {
            public double Start;
            public double End;
            public int PixelCount;

            public override string ToString() {
                return string.Format("[{0}] [{1}] {2}", Start.ToString("00000"), End.ToString("00000"), PixelCount);
            }
        }

        /// <summary>
        /// Bars from the latest Compute call, with the totals that RefreshHisto and
        /// CreatePathGeometry read.
        /// </summary>
        private class HistogramData {
            public int TotalPixelCount;
            /// <summary>
            /// Set only by the linear computation.
            /// </summary>
            public int ColumnMaxValue;
            /// <summary>
            /// Width of each bar in ADU, which CreatePathGeometry uses to map Start values to
            /// pixels.
            /// </summary>
            public double StepX;
            public List<HistogramColumn> ColumnsData = new List<HistogramColumn>();

            public int ColumnsCount {
                get {
                    return ColumnsData.Count;
                }
            }

            public void Log() {
            }

            /// <summary>
            /// Splits the range from zero to the image's ADU capacity into nbColumn equal bars and
            /// counts every pixel of the areas into them.
            /// </summary>
            public void ComputeLinearRepartition(RallazoImageAcq image, int nbColumn, List<RallazoAreaInt> lstArea) {
                int[] data = image.DATA;
                ColumnsData.Clear();
                // When the image has no capacity, 65535 is used, the 16-bit maximum.
                double maxAdu = double.IsNaN(image.MaxPixelAduCapacity) ? 65535d : image.MaxPixelAduCapacity;
                StepX = maxAdu / nbColumn;
                for (int index = 0; index < nbColumn; index++) {
                    HistogramColumn column = new HistogramColumn();
                    column.PixelCount = 0;
                    column.Start = StepX * index;
                    column.End = StepX * (index + 1);
                    ColumnsData.Add(column);
                }
                TotalPixelCount = 0;
                foreach (RallazoAreaInt area in lstArea) {
                    // Rows are walked from Bottom, inclusive, to Top, exclusive, both clamped to
                    // the image height. Bottom is therefore the lower row index.
                    int firstRow = Math.Min(area.Bottom, image.Height);
                    int lastRow = Math.Min(area.Top, image.Height);
                    for (int row = firstRow; row < lastRow; row++) {
                        // DATA is row-major, so a pixel at x, row sits at x plus the image width
                        // times the row.
                        int pixelIndex = area.Left + image.Width * row;
                        // Clamping the width keeps the scan within the row when the area extends
                        // past the right edge.
                        int width = Math.Min(area.Width, image.Width - area.Left);
                        for (int x = 0; x < width; x++) {
                            // The raw pixel value divided by the bar width, rounded down, picks the
                            // bar; e.g. 65535 ADU over 40 bars gives StepX 1638.375, so 3277 lands
                            // in bar 2. Values below zero or at or above maxAdu fall through to
                            // the last bar, which is why the last bar doubles as the saturation
                            // count.
                            int columnIndex = (int)Math.Floor(data[pixelIndex++] / StepX);
                            if (columnIndex < ColumnsData.Count && columnIndex >= 0) {
                                ColumnsData[columnIndex].PixelCount++;
                            }
                            else {
                                ColumnsData[ColumnsData.Count - 1].PixelCount++;
                            }
                        }
                        // Adds the area's full width once for every row walked.
                        TotalPixelCount += area.Width;
                    }
                }
                // The tallest bar is recorded after all areas are counted.
                ColumnMaxValue = 0;
                foreach (HistogramColumn column in ColumnsData) {
                    if (column.PixelCount > ColumnMaxValue) {
                        ColumnMaxValue = column.PixelCount;
                    }
                }
            }

            /// <summary>
            /// Makes three passes over the areas: mean, then variance, then counts. The bars span
            /// mean plus or minus three standard deviations.
            /// </summary>
            public void ComputeAroundMax(RallazoImageAcq image, int nbColumn, List<RallazoAreaInt> lstArea) {
                int[] data = image.DATA;
                TotalPixelCount = 0;
                double sum = 0d;
                foreach (RallazoAreaInt area in lstArea) {
                    int firstRow = Math.Min(area.Bottom, image.Height);
                    int lastRow = Math.Min(area.Top, image.Height);
                    for (int row = firstRow; row < lastRow; row++) {
                        int pixelIndex = area.Left + image.Width * row;
                        int width = Math.Min(area.Width, image.Width - area.Left);
                        for (int x = 0; x < width; x++) {
                            sum += data[pixelIndex++];
                            TotalPixelCount++;
                        }
                    }
                }
                // Divides the summed ADU by the number of pixels actually visited.
                double mean = sum / TotalPixelCount;

                double variance = 0d;
                foreach (RallazoAreaInt area in lstArea) {
                    int firstRow = Math.Min(area.Bottom, image.Height);
                    int lastRow = Math.Min(area.Top, image.Height);
                    for (int row = firstRow; row < lastRow; row++) {
                        int pixelIndex = area.Left + image.Width * row;
                        int width = Math.Min(area.Width, image.Width - area.Left);
                        for (int x = 0; x < width; x++) {
                            variance += Math.Pow(data[pixelIndex++] - mean, 2d);
                        }
                    }
                }
                variance /= TotalPixelCount;
                // For example, a mean of 1000 and a standard deviation of 100 give a half range of
                // 300. With 40 bars that is a start of 700 and a StepX of 15, so a pixel of 1000
                // lands in bar 20.
                double halfRange = Math.Sqrt(variance) * 3d;

                ColumnsData.Clear();
                StepX = halfRange * 2d / nbColumn;
                double start = mean - halfRange;
                for (int index = 0; index < nbColumn; index++) {
                    HistogramColumn column = new HistogramColumn();
                    column.PixelCount = 0;
                    column.Start = StepX * index + start;
                    column.End = column.Start + StepX;
                    ColumnsData.Add(column);
                }

                foreach (RallazoAreaInt area in lstArea) {
                    int firstRow = Math.Min(area.Bottom, image.Height);
                    int lastRow = Math.Min(area.Top, image.Height);
                    for (int row = firstRow; row < lastRow; row++) {
                        int pixelIndex = area.Left + image.Width * row;
                        int width = Math.Min(area.Width, image.Width - area.Left);
                        for (int x = 0; x < width; x++) {
                            // Pixels outside the three-sigma range belong to no bar and are
                            // dropped, unlike in the linear mode.
                            int columnIndex = (int)Math.Floor((data[pixelIndex++] - start) / StepX);
                            if (columnIndex >= 0 && columnIndex < nbColumn) {
                                ColumnsData[columnIndex].PixelCount++;
                            }
                        }
                    }
                }
            }
        }
    }
}
