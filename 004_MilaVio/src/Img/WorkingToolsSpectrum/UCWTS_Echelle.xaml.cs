/*
 * User control for a spectrum working tool that plugs into a workshop profile through
 * IRallazoWorkingToolsSpectrum. It builds its own menu item and toggle button labelled with the
 * localized tool name, shows or hides itself when activated or deactivated, and records the images
 * announced to it by id. Link stores the working area it is given. The control starts collapsed,
 * so it stays hidden until OnActivated runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Localization = MilaVio.Resources.Localization;
using MilaVio.Common.Units;

namespace MilaVio.Img.WorkingToolsSpectrum
{
    /// <summary>
    /// Logique d'interaction pour UCWTS_Echelle.xaml
    /// </summary>
    public partial class UCWTS_Echelle : UserControl, IRallazoWorkingToolsSpectrum
    {
        #region membres
        private RallazoAreaInt                          m_workingArea   { get; set; }
        private UserControl_WorkshopProfil          ProfilWorkshop  { get; set; }
        /// <summary>
        /// Reads through ProfilWorkshop on each access, so the workshop passed to the constructor
        /// must be non-null whenever this is used.
        /// </summary>
        private UserControl_DisplayProfil           m_display       { get { return ProfilWorkshop.uc_display_curve; } }
        private Dictionary<int, RallazoImageProcess>    m_dicImage      = new Dictionary<int, RallazoImageProcess>();

        private RallazoImageProcessEventHandler         m_ehImageAdded                  ;
        private RallazoImageProcessEventHandler         m_ehImageRemoved                ;
        private System.EventHandler                 m_eventHandlerSelectedAreaChanged;

        private MenuItem                            m_menuItem                      ;
        private ToggleButton                        m_menuButton                    ;
        #endregion membres

        #region constructeur
        public UCWTS_Echelle(UserControl_WorkshopProfil profil_workshop)
        {
            // The menu item and button are created before InitializeComponent, which works because
            // GetToolName only reads a resource string.
            m_menuItem = new MenuItem() { Header = this.GetToolName(), IsCheckable = true };
            m_menuButton     = new ToggleButton() { Content = this.GetToolName() };
            // Method groups are turned into delegates once and held in fields, so the same
            // instances are available later.
            m_ehImageAdded = OnImageAdded;
            m_ehImageRemoved = OnImageRemoved;
            m_eventHandlerSelectedAreaChanged = OnWorkingAreaChanged;
            ProfilWorkshop = profil_workshop;

            InitializeComponent(); LoadStrings();
            this.Visibility = Visibility.Collapsed;
        }

        void LoadStrings()
        {

        }

        #endregion constructeur

        #region interface IRallazoWorkingToolsSpectrum

        public bool             UseToggleButton() { return true; }
        public string           GetToolName() { return Localization.RallazoStrings.UWTS_Echelle; }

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
            // The check state comes from the Visibility just set, so both controls end up checked
            // here and unchecked in OnDesactivated.
            m_menuButton.IsChecked =    m_menuItem.IsChecked = (this.Visibility == Visibility.Visible);
        }

        public void             OnDesactivated(object sender, RoutedEventArgs args)
        {
            this.Visibility = Visibility.Collapsed;
            m_menuButton.IsChecked = m_menuItem.IsChecked = (this.Visibility == Visibility.Visible);
        }

        public void             OnImageAdded(object sender, RallazoImageProcessEventArgs args)
        {
            // Dictionary.Add throws ArgumentException if an image with the same ID was already
            // recorded.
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

        #region actions

       
        private void checkbox_show_orders_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion actions
    }
}
