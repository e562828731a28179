/*
 * Working-tool user control for the spectrum workshop that follows the
 * IRallazoWorkingToolsSpectrum pattern. The constructor creates a checkable menu item and a toggle
 * button named from the UCWTContinuum_ToolName resource string, stores the workshop profile and
 * starts collapsed. Activation and deactivation toggle visibility and keep the check marks on both
 * controls matching it. Each image reported through OnImageAdded is kept by its ID.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Localization = MilaVio.Resources.Localization;
using MilaVio.Common.Units;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace MilaVio.Img.WorkingToolsSpectrum
{
    /// <summary>
    /// Logique d'interaction pour UCWT_VisibilitySelector.xaml
    /// </summary>
    public partial class UCWT_VisibilitySelector : UserControl, IRallazoWorkingToolsSpectrum
    {
        #region membres
        private RallazoAreaInt                          m_workingArea       { get; set; }
        private UserControl_WorkshopProfil          m_workshopProfile   { get; set; }
        /// <summary>
        /// Looked up through m_workshopProfile on every access rather than cached, so it reflects
        /// the profile's current uc_display_curve.
        /// </summary>
        private UserControl_DisplayProfil           m_display           { get { return m_workshopProfile.uc_display_curve; } }
        private Dictionary<int, RallazoImageProcess>    m_dicImage          = new Dictionary<int, RallazoImageProcess>();

        private RallazoImageProcessEventHandler         m_ehImageAdded                  ;
        private RallazoImageProcessEventHandler         m_ehImageRemoved                ;
        private System.EventHandler                 m_eventHandlerSelectedAreaChanged;

        private MenuItem                            m_menuItem                      ;
        private ToggleButton                        m_menuButton                    ;
        #endregion membres

        public UCWT_VisibilitySelector(UserControl_WorkshopProfil p_workshopProfile)
        {
            // Both controls carry the same localized label and are built before
            // InitializeComponent, which is possible because GetToolName reads only a resource
            // string.
            m_menuItem = new MenuItem() { Header = this.GetToolName(), IsCheckable = true };
            m_menuButton     = new ToggleButton() { Content = this.GetToolName() };
            m_ehImageAdded = OnImageAdded;
            m_ehImageRemoved = OnImageRemoved;
            m_eventHandlerSelectedAreaChanged = OnWorkingAreaChanged;
            m_workshopProfile = p_workshopProfile; 

            InitializeComponent(); LoadStrings();
            // Hidden from the start, and only OnActivated makes it visible.
            this.Visibility = Visibility.Collapsed;
        }

        void LoadStrings()
        {

        }

        #region interface IRallazoWorkingToolsSpectrum

        public bool             UseToggleButton() { return true; }
        public string           GetToolName() { return Localization.RallazoStrings.UCWTContinuum_ToolName; }

        public void             Link(RallazoAreaInt p_WorkingArea)
        {
            m_workingArea = p_WorkingArea;
        }

        public void             Unlink(UserControl_DisplayProfil p_inDisplay)
        {

        }

        public void             OnActivated(object sender, RoutedEventArgs args)
        {
            this.Visibility = Visibility.Visible;
            // The assignment runs right to left: the menu item's IsChecked is set from the
            // visibility test and the button gets the same value. This gives true here and false
            // in OnDesactivated.
            m_menuButton.IsChecked =    m_menuItem.IsChecked = (this.Visibility == Visibility.Visible);
        }

        public void             OnDesactivated(object sender, RoutedEventArgs args)
        {
            this.Visibility = Visibility.Collapsed;
            m_menuButton.IsChecked = m_menuItem.IsChecked = (this.Visibility == Visibility.Visible);
        }

        public void             OnImageAdded(object sender, RallazoImageProcessEventArgs args)
        {
            // A second image with an ID already present makes Dictionary.Add throw
            // ArgumentException, so IDs must be unique for each control.
            m_dicImage.Add(args.ID, args.Image);
        }

        public void             OnImageRemoved(object sender, RallazoImageProcessEventArgs args)
        {

        }

        public void             OnWorkingAreaChanged(object sender, EventArgs args)
        {

        }

        public MenuItem         GetMenuItem() { return m_menuItem; } 
        public ButtonBase       GetMenuButton() { return m_menuButton; }

        #endregion interface IRallazoWorkingToolsSpectrum
    }
}
