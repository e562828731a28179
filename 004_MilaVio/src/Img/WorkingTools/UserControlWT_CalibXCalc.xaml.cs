/*
 * A working-tool panel that fits a polynomial from pixel position to wavelength using the
 * reference lines listed in listbox_lineIdf, then shows up to five coefficients. Link registers
 * the panel on a display. OnActivated subscribes to image changes and, if the display has a
 * free-area selection tool, follows that selection as WorkingArea. OnDesactivated removes both
 * subscriptions. The compute button gathers the valid reference points, checks there are enough of
 * them for the chosen order, calls MathLib.fitPoly and, on success, writes the coefficients to the
 * text boxes through SetCoefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MilaVio.Common.Log;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.CalibX.Manual;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.WorkingTools
{
    /// <summary>
    /// Logique d'interaction pour UserControlWT_CalibXCalc.xaml
    /// </summary>
    public partial class UserControlWT_CalibXCalc : UserControl, IRallazoWorkingTools
    {
        #region Events
        /// <summary>
        /// This tool asks for no mouse-move callbacks, so OnMouseMove does nothing.
        /// </summary>
        public Boolean RequestMouseMoveEvent { get { return false; } }
        public void OnMouseMove(Point pt, MouseEventArgs e) { }

        /// <summary>
        /// The delegates are built once in the constructor and kept in fields, so the same
        /// instances are added in OnActivated and removed in OnDesactivated.
        /// </summary>
        RallazoImageEventHandler m_eventHandlerImage;
        EventHandler m_eventHandlerSelectedAreaChanged;
        #endregion //Events

        #region Properties
        /// <summary>
        /// Set only when the display has a free-area tool at activation; otherwise it stays null,
        /// which OnDesactivated checks before unsubscribing.
        /// </summary>
        RallazoUCImage_Area m_toolArea;

        RallazoAreaInt WorkingArea { get; set; }
        UserControl_WorkshopImage ImageWorkShop { get; set; }
        UserControl_DisplayImage Display { get; set; }

        MenuItem m_menuItem = null;
        ToggleButton m_menuButton = null;
        #endregion //Properties

        #region Init
        /// <summary>
        /// The menu item and toggle button are built before InitializeComponent, and the panel
        /// stays collapsed until it is activated.
        /// </summary>
        public UserControlWT_CalibXCalc(UserControl_WorkshopImage p_ucImageWorkShop)
        {
            // menu items
            m_menuItem = new MenuItem();
            {
                m_menuItem.Header = GetToolName();
                m_menuItem.IsCheckable = true;
            }
            m_menuButton = new ToggleButton();
            {
                m_menuButton.Content = GetToolName();
            }

            m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            m_eventHandlerSelectedAreaChanged = new EventHandler(OnWorkingAreaChanged);
            ImageWorkShop = p_ucImageWorkShop;
            InitializeComponent();

            LoadStrings();

            this.Visibility = Visibility.Collapsed;

            listbox_lineIdf.Items.Clear();
            for (Int32 i = 0; i < m_arCoefs.Length; i++) { m_arCoefs[i] = 0; }
        }

        private void LoadStrings()
        {
            label_headerPixel.Content = "Pixel";
            label_headerWavelength.Content = "WaveLength (µm)";
            label_headerPolynom.Content = "Calcul du polynome";
            label_order.Content = RallazoStrings.UCWT_CalibX_labelOrder;
            togglebutton_spline.Content = "Spline";
            button_compute.Content = RallazoStrings.UC_ProcessCalibRI_buttonCompute;

            label_coef0.Content = "Coef A0";
            label_coef1.Content = "Coef A1";
            label_coef2.Content = "Coef A2";
            label_coef3.Content = "Coef A3";
            label_coef4.Content = "Coef A4";
        }

        #region IRallazoWorkingTools
        public Boolean UseToggleButton()
        {
            return true;
        }

        public String GetToolName()
        {
            return "CalibX Tool";
        }
        #endregion IRallazoWorkingTools

        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;
            p_inDisplay.RegisterWorkingTool(this, true);
        }
        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            p_inDisplay.UnregisterTool(this);
        }

        public void OnActivated(object sender, RoutedEventArgs args)
        {
            RallazoUCImage_Tool tag = null;
            // GetTool returns false when no free-area tool is registered, and the selection
            // tracking is then skipped.
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out tag))
            {
                m_toolArea = (RallazoUCImage_Area)tag;
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }

            Display.ImageChanged += m_eventHandlerImage;

            this.Visibility = Visibility.Visible;
            // Both menu controls take their checked state from visibility, so they read true here
            // and false after OnDesactivated.
            m_menuButton.IsChecked = m_menuItem.IsChecked = this.Visibility == Visibility.Visible;
        }
        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            this.Visibility = Visibility.Collapsed;

            Display.ImageChanged -= m_eventHandlerImage;
            if (m_toolArea != null)
            {
                m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
            }
            m_menuButton.IsChecked = m_menuItem.IsChecked = this.Visibility == Visibility.Visible;
        }

        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {

        }
        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
            // This relies on m_toolArea being set, and it is only subscribed in OnActivated after
            // that assignment.
            WorkingArea = m_toolArea.GetReversedSelectionArea();
        }
        #endregion //Init

        #region UI Events
        #endregion //UI Events
        #region Events

        #region CalibX


        /// <summary>
        /// Holds coefficients A0 to A4; fitPoly fills it in place and SetCoefs may replace the
        /// whole array.
        /// </summary>
        Double[] m_arCoefs = new Double[5];

        private void Compute() 
        {

            // Combo index 0 gives a first-order (linear) fit, index 1 a quadratic, and so on.
            Int32 order = combo_order.SelectedIndex + 1;

            var ar_XStart = new List<Double>(listbox_lineIdf.Items.Count);
            var ar_YStart = new List<Double>(listbox_lineIdf.Items.Count);
            var ar_Weights = new List<Double>(listbox_lineIdf.Items.Count);
            // Each item's Content is cast to UC_ReferencePoint. Only lines whose identifier is
            // valid enter the fit, each with weight 1.0, so every point counts equally.
            foreach (ListBoxItem item in listbox_lineIdf.Items)
            {
                UC_ReferencePoint line = item.Content as UC_ReferencePoint;
                if (line.LINE_IDENTIFIER.IsValid())
                {
                    // Pixels are one-based for the fit, as in the other calibration tools.
                    ar_XStart.Add(line.LINE_IDENTIFIER.Pixel + 1);
                    ar_YStart.Add(line.LINE_IDENTIFIER.WaveLength);
                    ar_Weights.Add(1.0);
                }
            }

            // An order-n polynomial has n+1 coefficients, so at least n+1 points are needed. For
            // example, order 2 with 2 points gives 2-1=1<2, so the error is logged and the
            // previous coefficients stay unchanged.
            if (ar_XStart.Count - 1 < order)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.UCWT_CalibXCalc_Compute_NotEnoughReference, order),
                    LogLevel.Basic);
                return;
            }

            // Zeroed before the fit, so any coefficient the fit does not write reads zero.
            for (Int32 i = 0; i < m_arCoefs.Length; i++) { m_arCoefs[i] = 0; }
            double sigma = 0;

            MathLib lib = new MathLib();
            
            // The text boxes are refreshed only when fitPoly reports success.
            if(lib.fitPoly(ar_XStart.Count, order, ar_XStart.ToArray(), ar_YStart.ToArray(), ar_Weights.ToArray(), m_arCoefs, ref sigma))
            {
                SetCoefs(m_arCoefs);
            }
        }



        #endregion //CalibX
        #endregion //Events

        #region Sub UI Events

        #region CalibX
        #endregion //CalibX

        #endregion //Sub UI Events

        private void butoon_compute_Click(object sender, RoutedEventArgs e)
        {
            Compute();
        }


        public void SetCoefs(Double[] p_inCoefs)
        {
            // Keeps the caller's array reference and does not copy it.
            m_arCoefs = p_inCoefs; 
            // IsInitialized protects against the text boxes not existing yet. Each box is filled
            // only if the array is long enough, in "E" format, e.g. 0.5 shows as 5.000000E-001.
            if(IsInitialized)
            {
                if (m_arCoefs.Length > 0) textbox_coefA0.Text = m_arCoefs[0].ToString("E");
                if (m_arCoefs.Length > 1) textbox_coefA1.Text = m_arCoefs[1].ToString("E");
                if (m_arCoefs.Length > 2) textbox_coefA2.Text = m_arCoefs[2].ToString("E");
                if (m_arCoefs.Length > 3) textbox_coefA3.Text = m_arCoefs[3].ToString("E");
                if (m_arCoefs.Length > 4) textbox_coefA4.Text = m_arCoefs[4].ToString("E");
            }
        }



        /// <summary>
        /// The host gets the menu item and toggle button through these two getters.
        /// </summary>
        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }
        public ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }
    }
}
