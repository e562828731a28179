using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Common.Units;
using System.Windows.Media;

namespace MilaVio.Img
{
    public partial class UserControl_profil : UserControl
    {
        /// <summary>
        /// Set by UpdateProfilDisplay, after min subtraction, to the range of column sums.
        /// GetValueAt uses it to undo the vertical scaling.
        /// </summary>
        private double m_maxColPixelSum;
        private double m_minColPixelSum = Double.MaxValue;

        /// <summary>
        /// Gets the mouse position.
        /// </summary>
        /// <value>
        /// The mouse position.
        /// </value>
        public Point MousePosition { get; set; }

        /// <summary>
        /// Gets the source image.
        /// </summary>
        /// <value>
        /// The source image.
        /// The source image is used to calculate the profile 
        /// </value>
        public RallazoImageAcq SourceImage { get; set; }

        /// <summary>
        /// Gets the working area.
        /// </summary>
        /// <value>
        /// The working area.
        /// The working area determines the analysis portion of the image.
        /// </value>
        public RallazoArea WorkingArea { get; set; }

        /// <summary>
        /// Sets the render origin point.
        /// </summary>
        /// <value>
        /// The render origin.
        /// </value>
        public Point RenderOrigin
        {
            set
            {
                canvas.RenderTransformOrigin = value;
            }
        }

        /// <summary>
        /// Gets the source zoom scale.
        /// </summary>
        /// <value>
        /// The source zoom.
        /// </value>
        public TransformGroup SourceTransformGroup { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserControl_profil"/> class.
        /// </summary>
        public UserControl_profil()
        {
            MousePosition = new Point();
            InitializeComponent();

            //Initialize canvas transform
            TransformGroup localZoom = new TransformGroup();
            ScaleTransform scl = new ScaleTransform();
            localZoom.Children.Add(scl);
            TranslateTransform trf = new TranslateTransform();
            localZoom.Children.Add(trf);
            canvas.RenderTransform = localZoom;
        }

        /// <summary>
        /// Gets the value at the display px of the profile.
        /// </summary>
        /// <param name="p_inPosition">The position on the profile display</param>
        /// <returns>
        /// The value in the col sum
        /// </returns>
        /// <remarks>
        /// The profile display is a graph of the calculated sum value of
        /// each column of the working area.
        /// 
        /// The px refers to the x coordinate in the graph.
        /// </remarks>
        public double GetValueAt(Point p_inPosition)
        {
            // The offset is calculated this way since translations are made after scaling, both in this class and in the RallazoImage class
            p_inPosition.X -= GetXOffset();

            // Stays 0 when the position falls outside the plotted columns.
            double clm = 0;

            //Verify that data is valid
            PathGeometry pgeo = path_pofil.Data as PathGeometry;
            PolyBezierSegment seg = (pgeo != null && pgeo.Figures.Count > 0 && pgeo.Figures[0].Segments.Count > 0) ? pgeo.Figures[0].Segments[0] as PolyBezierSegment : null;
            // seg is null if no profile has been drawn yet. Each plotted column covers one unit
            // of x, so the truncated X serves as the point index.
            if (seg != null && p_inPosition.X >= 0 && p_inPosition.X < seg.Points.Count)
            {
                // The 2-unit margin must match the one in UpdateProfilDisplay, or the inverse is
                // off.
                double imgHeight = scrollviewer.ActualHeight - 2;
                double valueScaleFactor = imgHeight / m_maxColPixelSum;

                //Get value from graph
                clm = seg.Points[((int)p_inPosition.X)].Y;

                //Make correction on value
                clm = ((imgHeight - clm) / valueScaleFactor) + m_minColPixelSum;
            }
            return clm;
        }

        /// <summary>
        /// Updates the profil display according to the current source image and working area.
        /// </summary>
        public void UpdateProfilDisplay()
        {
            //Do nothing if there is nothing to do
            if (ActualHeight < 5.0) return;

            //Update the profile
            if (SourceImage != null)
            {
                if (WorkingArea == null)
                {
                    // With no working area set, the whole image is used and stored back into
                    // WorkingArea.
                    WorkingArea = new RallazoArea(new RallazoAreaInt { Left = 0, Bottom = 0, Right = SourceImage.Width, Top = SourceImage.Height });
                }
                // Same object as WorkingArea, so the wide-image branch below also changes the
                // public property.
                RallazoArea workingArea = WorkingArea;
                // For images more than five times wider than tall, only a straight band is summed.
                // The band starts at mid-height and is a tenth of the height tall.
                if (SourceImage.Height*5 < SourceImage.Width)
                {
                    //It is worth calculating a profil of a small part of the image
                    workingArea.Y = SourceImage.Height / 2;
                    workingArea.Height = SourceImage.Height / 10;
                    workingArea.PolynomialCoefficients = new double[0];
                }                
                double[] colSumValue = new double[workingArea.Width];

                m_maxColPixelSum = 0;
                m_minColPixelSum = double.MaxValue;

                //Calculate values for each column
                for (int clm = workingArea.Left; clm < workingArea.Right; clm++)
                {
                    int i = clm - workingArea.Left;
                    colSumValue[i] = 0;

                    // The curved bounds are clamped to the image rows. The upper bound is
                    // exclusive, so row Height-1 is never summed.
                    int j1 = Math.Max( workingArea.BottomCurved(clm), 0);
                    int j2 = Math.Min(workingArea.TopCurved(clm), SourceImage.Height - 1);

                    for (int j = j1; j < j2; j++)
                    {
                        // Unchecked read. Columns must lie inside the image, because only rows are
                        // clamped.
                        colSumValue[i] += SourceImage.GetAtUnsafe (clm, j);
                    }

                    //Update per column record
                    if (m_maxColPixelSum < colSumValue[i])
                    {
                        m_maxColPixelSum = colSumValue[i];
                    }
                    if (m_minColPixelSum > colSumValue[i])
                    {
                        m_minColPixelSum = colSumValue[i];
                    }
                }

                //Fit graph to display
                double imgHeight = scrollviewer.ActualHeight - 2;

                for (int i = 0; i < workingArea.Width; i++)
                {
                    // Shifting by the minimum makes the lowest column sum sit on the baseline.
                    colSumValue[i] = colSumValue[i] - m_minColPixelSum;
                }
                m_maxColPixelSum = m_maxColPixelSum - m_minColPixelSum;
                
                //Create profile display
                PolyBezierSegment seg = new PolyBezierSegment();
                // If every column has the same sum the range is zero, and every point is placed
                // on the baseline.
                double valueScaleFactor = m_maxColPixelSum > 0 ? imgHeight / m_maxColPixelSum : 0;

                for (int col = 0; col < workingArea.Width; col++)
                {
                    // Each point is centred in its column (x + 0.5). y is flipped, because canvas
                    // y grows downward.
                    seg.Points.Add(new Point(col + 0.5, imgHeight - (colSumValue[col] * valueScaleFactor)));
                }
                // An empty working area leaves the previous path and its position in place.
                if (seg.Points.Count > 0)
                {
                    PathFigure pfig = new PathFigure();
                    pfig.StartPoint = seg.Points[0];
                    pfig.Segments.Add(seg);

                    PathGeometry pg = new PathGeometry();
                    pg.Figures.Clear();
                    pg.Figures.Add(pfig);

                    path_pofil.Data = pg;

                    MoveDisplay();
                }    
            }

        }

        /// <summary>
        /// Handles the MouseMove event of the image control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Point currentPoint = e.MouseDevice.GetPosition(canvas);

            // Stored in image coordinates, by adding back the working-area offset that GetValueAt
            // removes.
            MousePosition = new Point(currentPoint.X + GetXOffset(), currentPoint.Y);
        }

        /// <summary>
        /// Adjust display to source image zoom and translate parameters.
        /// </summary>
        public void MoveDisplay()
        {
            // Without a source transform the canvas keeps its own transform. GetXOffset, however,
            // needs SourceTransformGroup and would fail.
            if (SourceTransformGroup == null) return;

            // Retrieve source zoom parameters
            TranslateTransform srcTrf = (TranslateTransform)SourceTransformGroup.Children.First(tr => tr is TranslateTransform);
            ScaleTransform srcScl = (ScaleTransform)SourceTransformGroup.Children.First(tr => tr is ScaleTransform);

            //Retrieve local zoom parameters
            TranslateTransform localTrf = (TranslateTransform) ((TransformGroup)canvas.RenderTransform).Children.First(tr => tr is TranslateTransform);
            ScaleTransform localScl = (ScaleTransform)((TransformGroup)canvas.RenderTransform).Children.First(tr => tr is ScaleTransform);

            // Apply translate
            localTrf.X =  srcTrf.X + GetXOffset();

            // Apply zoom
            localScl.ScaleX = srcScl.ScaleX;
        }


        /// <summary>
        /// Gets the x offset of the display.
        /// </summary>
        /// <returns></returns>
        private double GetXOffset()
        {
            // Get the scale factor to be taken into account in the calculation of the x offset
            ScaleTransform srcScl = (ScaleTransform)SourceTransformGroup.Children.First(tr => tr is ScaleTransform);

            // The source scale is applied because translations come after scaling. For example,
            // Left 100 at a 2x zoom gives an offset of 200.
            double offsetX = 0;
            if ( WorkingArea != null )
            {
                offsetX = WorkingArea.Left * srcScl.ScaleX;
            }
            return offsetX;
        }

        /// <summary>
        /// Handles the SizeChanged event of the scrollviewer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void scrollviewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Update of the X Y curves
            UpdateProfilDisplay();
        }

    }
}
