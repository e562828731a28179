/*
 * Pairs a selection rectangle in WPF coordinates with a WPF Rectangle shape and brush for drawing
 * it, plus an area-changed event that NotifyAreaCHanged raises.
 */
using System;
using System.Windows;
using System.Windows.Shapes;

namespace MilaVio.Img
{
    public class RallazoWinRectangle
    {
        public Rect RectSelCoordinates;

        public event EventHandler OnAreaChanged;
        /// <summary>
        /// Nothing is raised when no handler is attached, and handlers receive empty EventArgs.
        /// </summary>
        public void NotifyAreaCHanged()
        {
            if (this.OnAreaChanged != null)
                this.OnAreaChanged(this, new EventArgs());
        }
        public System.Windows.Shapes.Rectangle WinRect = new System.Windows.Shapes.Rectangle();
        public System.Windows.Media.Brush RecBrush = System.Windows.Media.Brushes.SeaShell;
    }
}
