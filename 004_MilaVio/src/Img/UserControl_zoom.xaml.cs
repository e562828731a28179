/*
 * Holds one positive zoom factor and passes the user's zoom requests on as events. The factor is
 * stored in DataContext as a boxed double. The fit buttons only raise OnFitToScreen or OnFitWidth,
 * and their handlers must work out a factor and pass it back through SetZoom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Resources.Localization;

namespace MilaVio.Img
{
    public partial class UserControl_zoom : UserControl
    {
        #region members
        private double Zoom
        {
            get 
            {
                if (DataContext != null)
                    return (double)DataContext;
                return 1d;
            }
            set
            {
                DataContext = value;
            }
        }

        public event EventHandler OnZoomChanged;
        public event EventHandler OnFitToScreen;
        public event EventHandler OnFitWidth;
        #endregion // members

        #region setup
        public UserControl_zoom()
        {
            // Stored before the XAML loads, so DataContext is already a double when the elements
            // are created.
            Zoom = 1;
            InitializeComponent();
            LoadStrings();
        }
        #endregion // setup

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-applies the stored factor once the control is loaded, so handlers attached after
            // construction receive an OnZoomChanged.
            SetZoom(Zoom);
        }

        /// <summary>
        /// Loads the strings.
        /// </summary>
        private void LoadStrings()
        {
            button_zoomFitToScreen.Content = RallazoStrings.UCZoom_fit;
        }

        /// <summary>
        /// Notify a change of the zoom level
        /// </summary>
        protected void NotifyZoomChanged()
        {
            // Every event here is raised with null event arguments.
            if (OnZoomChanged != null)
                OnZoomChanged(this, null);
        }

        private void button_zoomFitToScreen_Click(object sender, RoutedEventArgs e)
        {
            if (OnFitToScreen != null)
                OnFitToScreen(this, null);
        }

        private void Button_ZoomWidth_Click(object sender, RoutedEventArgs e)
        {
            if (OnFitWidth != null)
                OnFitWidth(this, null);
        }

        private void Button_ZoomX1_Click(object sender, RoutedEventArgs e)
        {
            SetZoom(1);
            NotifyZoomChanged();
        }

        /// <summary>
        /// Sets the zoom displayed
        /// </summary>
        /// <param name="p_inZoom">The new zoom</param>
        public void SetZoom(double p_inZoom)
        {
            // Rejects zero, negative values, Double.MaxValue and infinity. NaN fails both
            // comparisons, so it is rejected too. A rejected value keeps the previous factor and
            // raises no event.
            if (p_inZoom > 0 && p_inZoom < Double.MaxValue)
            {
                Zoom = p_inZoom;
                NotifyZoomChanged();
            }
        }

        /// <summary>
        /// Gets the current zoom.
        /// </summary>
        /// <returns>The zoom</returns>
        public double GetZoom()
        {
            return Zoom;
        }
    }
}
