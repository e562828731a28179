/*
 * Shows curves in a plot control, uc_display_curve, and adds one toggle button per id to
 * stackpanel_curveSelector to show or hide that id's curve, spectrum group or annotation group.
 * Every add goes through SetCurve, SetGroupedSpectrum or ManageAnnotationButton. Each of these
 * first updates the id maps, then draws on the plot and creates or reuses the button. Group
 * buttons check and uncheck sets of these toggle buttons, and their Checked and Unchecked handlers
 * then drive the plot. Other parts of the control host external spectrum tools in
 * stackpanel_tools, load a profile from a FITS file scaled against the curve with id 0, and copy
 * the plot to the clipboard as a PNG bitmap.
 */
using FITS;
using MathNet.Numerics;
using OxyPlot;
using OxyPlot.Annotations;
using MilaVio.Common.Tools;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Units;
using MilaVio.Img.OxyTools;
using MilaVio.Img.WorkingToolsSpectrum;
using MilaVio.Observation;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace MilaVio.Img
{
    /// <summary>
    /// Logique d'interaction pour UserControl_WorkshopProfil.xaml
    /// </summary>
    public partial class UserControl_WorkshopProfil : UserControl
    {
        /// <summary>
        /// Assigned by the SetCurve overload that takes an observation, which reads
        /// Process.Params.KeepRawAduLevel from it to choose the RAW or ADU unit.
        /// </summary>
        public RallazoObservation Observation
        {
            get;
            set;
        }

        /// <summary>
        /// These dictionaries share one id space: m_dicButton holds one toggle button per id,
        /// whether the id came from a single curve, a spectrum group or an annotation group.
        /// Whichever call creates the button first decides its Checked and Unchecked handlers,
        /// until SetCurve takes the id over for a curve.
        /// </summary>
        Dictionary<int, ProfilGroupDefinition> m_lstGroupProfil = new Dictionary<int, ProfilGroupDefinition>();
        /// <summary>
        /// Keyed by tool name. AddTools stores a tool here only when isRequested is set, and
        /// returns early for a name already present. RemoveTools drops the entry.
        /// </summary>
        Dictionary<string, IRallazoWorkingToolsSpectrum> m_dicToolsExternals = new Dictionary<string, IRallazoWorkingToolsSpectrum>();
        Dictionary<int, ToggleButton> m_dicButton = new Dictionary<int, ToggleButton>();
        /// <summary>
        /// Maps a spectrum button id to the plot curve ids it shows or hides. SetGroupedSpectrum
        /// fills it and never adds the same curve id twice.
        /// </summary>
        Dictionary<int, List<int>> m_dicSpectrumId = new Dictionary<int, List<int>>();
        /// <summary>
        /// Maps an annotation button id to the annotation ids it shows or hides.
        /// ManageAnnotationButton fills it without duplicates.
        /// </summary>
        Dictionary<int, List<int>> m_dicLineId = new Dictionary<int, List<int>>();
        OxyPlot.Wpf.RectangleAnnotation m_annotation_rectangle = new OxyPlot.Wpf.RectangleAnnotation();

        #region Brush
        /// <summary>
        /// Colour palette read through GetBrush. Indexes wrap around its 14 entries.
        /// </summary>
        private Brush[] m_arBrush = new Brush[]
            {
                Brushes.SeaGreen,                
                Brushes.DarkSlateGray,
                Brushes.MediumVioletRed,
                Brushes.Chocolate,
                Brushes.DarkMagenta,
                Brushes.Orange,
                Brushes.BlueViolet,
                Brushes.DarkGreen,
                Brushes.Aquamarine,
                Brushes.DarkGoldenrod,
                Brushes.Brown,
                Brushes.DarkRed,
                Brushes.RoyalBlue,
                Brushes.Wheat
            };
        #endregion 
        #region Constructor
        public UserControl_WorkshopProfil()
        {
            InitializeComponent();
            // Every mouse move over the plot updates the two coordinate labels through
            // image_MouseMove.
            this.uc_display_curve.OxyplotModel.MouseMoved += image_MouseMove;
            Loadstrings();
        }
        #endregion Constructor

        /// <summary>
        /// Places the tool column on the given side of its DockPanel by reading or writing the
        /// attached Dock property of grid_tools.
        /// </summary>
        public Dock DOCKSIDE
        {
            get
            {
                return DockPanel.GetDock(grid_tools);
            }
            set
            {
                DockPanel.SetDock(grid_tools, value);
            }
        }

        /// <summary>
        /// Fills every fixed caption from the localized string table. The constructor calls it
        /// once, after InitializeComponent has created the named controls.
        /// </summary>
        private void Loadstrings()
        {
            button_clipboard.Content = RallazoStrings.CopyToClipboard;
            menuitem_copy_to_clipboard.Header = RallazoStrings.CopyToClipboard;
            this.label_zoom.Content = RallazoStrings.UCImgWS_display_zoom;
            this.label_pixel.Content = RallazoStrings.UCImgWS_display_pixel;
            groupbox_curveSelection.Header = RallazoStrings.CurveSelection;
            groupbox_viewTools.Header = RallazoStrings.ViewTools;
            button_zoomFitToScreen.Content = RallazoStrings.UCZoom_fit;
            this.label_desk_header.Content = RallazoStrings.UcWorkshopProfil_ToolsHeader;
            this.button_addProfil.Content = RallazoStrings.UcWorkshopProfil_ButtonAdd;
        }

        /// <summary>
        /// Add spectrum compatible with line positions (CalibrationWindow or Preview line)
        /// </summary>
        /// <param name="image">input image</param>
        /// <param name="legend">legend</param>
        /// <param name="brushId">legend color identifier </param>
        public void AddSpectrum(RallazoImageProcess image, int brushId, string legend, EAduUnit adu_type, bool autoscale = true)
        {
            // Both AddSpectrum overloads use id -1, so later calls reuse the toggle button created
            // by the first and replace its DataContext.
            SetCurve(-1, image, legend, brushId, adu_type);
        }

        /// <summary>
        /// Add spectrum compatible with line positions (CalibrationWindow or Preview line)
        /// </summary>
        /// <param name="p_image">input image</param>
        /// <param name="legend">legend</param>
        /// <param name="brushId">legend color identifier </param>
        public void AddSpectrum(RallazoImageProcess p_image, string legend, int brushId, RallazoObservation p_obs, EventHandler p_hDataUpdated)
        {
            // Sets Observation before the call, because the SetCurve overload reads its process
            // parameters to pick RAW or ADU.
            SetCurve(-1, p_image, legend, brushId, p_obs, p_hDataUpdated);
        }

        #region display_management
        /// <summary>
        /// Shows every curve registered under this button's id in m_dicSpectrumId. UncheckSpectrum
        /// mirrors it by hiding them. A button id with no registered curves does nothing.
        /// </summary>
        private void CheckSpectrum(object sender, RoutedEventArgs args)
        {
            ToggleButton button = (sender as ToggleButton);
            // Spectrum and line buttons carry their int id as DataContext. Curve buttons carry an
            // RallazoImageProcessEventArgs instead.
            int buttonId = ((int)button.DataContext);

            if (m_dicSpectrumId.ContainsKey(buttonId))
            {
                foreach (int profilId in m_dicSpectrumId[buttonId])
                {
                    this.uc_display_curve.ShowProfil(profilId, true);
                }
            }
        }

        private void UncheckSpectrum(object sender, RoutedEventArgs args)
        {
            ToggleButton button = (sender as ToggleButton);
            int buttonId = ((int)button.DataContext);

            if (m_dicSpectrumId.ContainsKey(buttonId))
            {
                foreach (int profilId in m_dicSpectrumId[buttonId])
                {
                    this.uc_display_curve.ShowProfil(profilId, false);
                }
            }
        }

        private void CheckLines(object sender, RoutedEventArgs args)
        {
            ToggleButton button = (sender as ToggleButton);
            int buttonId = ((int)button.DataContext);

            // ManageAnnotationButton adds the m_dicLineId entry before it creates the button, so
            // buttons made there find their id in this map.
            foreach (int lineId in m_dicLineId[buttonId])
            {
                this.uc_display_curve.ShowAnnotation(lineId, true);
            }
        }

        private void UncheckLines(object sender, RoutedEventArgs args)
        {
            ToggleButton button = (sender as ToggleButton);
            int buttonId = ((int)button.DataContext);

            foreach (int lineId in m_dicLineId[buttonId])
            {
                this.uc_display_curve.ShowAnnotation(lineId, false);
            }
        }

        /// <summary>
        /// The curve id comes from the RallazoImageProcessEventArgs that SetCurve stores as
        /// DataContext, so it follows the latest SetCurve call for that id.
        /// </summary>
        private void CheckCurve(object sender, RoutedEventArgs args)
        {
            ToggleButton button = (sender as ToggleButton);
            RallazoImageProcessEventArgs e = (RallazoImageProcessEventArgs)button.DataContext;

            this.uc_display_curve.ShowProfil(e.ID, true);
        }

        private void UncheckCurve(object sender, RoutedEventArgs args)
        {
            ToggleButton button = (sender as ToggleButton);
            RallazoImageProcessEventArgs e = (RallazoImageProcessEventArgs)button.DataContext;

            this.uc_display_curve.ShowProfil(e.ID, false);
        }

        /// <summary>
        /// Wraps a non-negative index around the palette. For example, 15 % 14 = 1 gives
        /// DarkSlateGray. Any negative index falls back to SeaGreen.
        /// </summary>
        private Brush GetBrush(int index)
        {
            if (index >= 0)
                return m_arBrush[index % m_arBrush.Length];
            else
                return m_arBrush[0];
        }

        /// <summary>
        /// Returns false with a null button when the id has no toggle button.
        /// </summary>
        public bool GetButton(int button_id, out ToggleButton button)
        {
            if (!m_dicButton.ContainsKey(button_id))
            {
                button = null;
                return false;
            }
            button = m_dicButton[button_id];
            return true;
        }

        /// <summary>
        /// Returns false with check = false for an unknown id. Otherwise it reads IsChecked.Value,
        /// which relies on the button not being in the indeterminate state.
        /// </summary>
        public bool GetButtonState(int button_id, out bool check)
        {
            if (!m_dicButton.ContainsKey(button_id))
            {
                check = false;
                return false;
            }
            check = m_dicButton[button_id].IsChecked.Value;
            return true;
        }
        #endregion Display
        #region Spectrum
        /// <summary>
        /// Set a new spectrum.
        /// </summary>
        public void SetGroupedSpectrum(int buttonId, int id, RallazoImageProcess spectrum, string legend, EAduUnit adu_type, int brushId)
        {
            // Resolves the palette index through GetBrush, then forwards to the overload that
            // takes a Brush.
            SetGroupedSpectrum(buttonId, id, spectrum, legend, adu_type, GetBrush(brushId));
        }

        /// <summary>
        /// For an existing id, it returns that button unchanged, keeping its legend and handlers. A
        /// new button is checked after its handlers are attached, so CheckSpectrum runs at once for
        /// any curves already registered under the id.
        /// </summary>
        public ToggleButton CreateSpectrumButton(int button_id, string legend)
        {
            if (m_dicButton.ContainsKey(button_id))
            {
                return m_dicButton[button_id];
            }
            ToggleButton button = new ToggleButton() { MinWidth = 50, Padding = new Thickness(10) };
            button.DataContext = button_id;
            button.Unchecked += UncheckSpectrum;
            button.Checked += CheckSpectrum;
            m_dicButton.Add(button_id, button);
            this.stackpanel_curveSelector.Children.Add(button);
            button.Content = legend;
            button.IsChecked = true;
            return button;
        }
        /// <summary>
        /// Registers curve id under buttonId, then draws it. For example, calls with buttonId 10
        /// and curve ids 100 and 101 create one button, and both curves follow it.
        /// </summary>
        public OxyPlot.Series.LineSeries SetGroupedSpectrum(int buttonId, int id, RallazoImageProcess spectrum, string legend, EAduUnit adu_type, Brush brush)
        {
            if (!m_dicSpectrumId.ContainsKey(buttonId))
            {
                m_dicSpectrumId.Add(buttonId, new List<int>());
            }
            if (!m_dicSpectrumId[buttonId].Contains(id))
            {
                m_dicSpectrumId[buttonId].Add(id);
            }

            bool buttonExists = m_dicButton.ContainsKey(buttonId);
            // Only the call that creates the group's button passes the legend to the plot. Later
            // curves in the group get an empty legend, so the group appears once in the plot
            // legend.
            OxyPlot.Series.LineSeries ret = this.uc_display_curve.SetCurve(id, spectrum, brush, buttonExists ? "" : legend, adu_type, true);

            if (!buttonExists)
            {
                ToggleButton button = new ToggleButton() { MinWidth = 50, Padding = new Thickness(10) };
                button.Unchecked += UncheckSpectrum;
                button.Checked += CheckSpectrum;
                button.DataContext = buttonId;
                m_dicButton.Add(buttonId, button);
                this.stackpanel_curveSelector.Children.Add(button);
                button.Content = legend;
                // Checking the new button raises CheckSpectrum, which shows every curve registered
                // under buttonId, including the one just drawn.
                button.IsChecked = true;
            }
            return ret;
        }
        #endregion Spectrum
        #region Annotation
        public void ClearAnnotations()
        {
            // Removes the annotations from the plot only. The toggle buttons and m_dicLineId keep
            // their entries.
            uc_display_curve.RemoveAnnotationAll(false);
        }

        /// <summary>
        /// With annotation_id left at -1, it only ensures that the id list and the button exist. A
        /// new button is created checked, so CheckLines runs once for the annotations already
        /// listed.
        /// </summary>
        public void ManageAnnotationButton(int button_id, string legend, int annotation_id = -1)
        {
            if (!m_dicLineId.ContainsKey(button_id))
                m_dicLineId.Add(button_id, new List<int>());
            if (annotation_id != -1 && !m_dicLineId[button_id].Contains(annotation_id))
                m_dicLineId[button_id].Add(annotation_id);

            if (!m_dicButton.ContainsKey(button_id))
            {
                ToggleButton button = new ToggleButton() { MinWidth = 50, Padding = new Thickness(10) };
                button.Unchecked += UncheckLines;
                button.Checked += CheckLines;
                button.DataContext = button_id;
                m_dicButton.Add(button_id, button);
                this.stackpanel_curveSelector.Children.Add(button);
                button.Content = legend;
                button.IsChecked = true;
            }
        }

        public OxyPlot.Annotations.LineAnnotation SetAnnotationAxialLine(int button_id, int annotation_id, bool vertical, double position, double thickness, LineStyle line_style, bool isTopmost, string button_legend, string legend, bool centered_legend, Brush brush)
        {
            // The button and id registration happen before drawing. button_legend labels the
            // toggle button and legend labels the line itself.
            ManageAnnotationButton(button_id, button_legend, annotation_id);
            return uc_display_curve.SetAnnotationAxialLine(button_id, annotation_id, vertical, position, thickness, line_style, isTopmost, legend, centered_legend, brush);
        }
        public OxyPlot.Annotations.LineAnnotation SetAnnotationAxialLine(int button_id, int annotation_id, bool vertical, double position, double thickness, LineStyle line_style, string legend, bool centered_legend, Brush brush)
        {
            // This overload uses the same text for the button and the line, and always passes true
            // for isTopmost.
            ManageAnnotationButton(button_id, legend, annotation_id);
            return uc_display_curve.SetAnnotationAxialLine(button_id, annotation_id, vertical, position, thickness, line_style, true, legend, centered_legend, brush);
        }

        public OxyPlot.Annotations.RectangleAnnotation SetAnnotationColumn(int button_id, int annotation_id, double center_x, double width, string button_legend, string legend, double legend_angle, Brush brush)
        {
            // Registers the annotation under the button, then draws a column of the given width
            // centred on center_x, labelled by legend at legend_angle.
            ManageAnnotationButton(button_id, button_legend, annotation_id);
            return uc_display_curve.SetAnnotationColumn(button_id, annotation_id, center_x, width, legend, legend_angle, brush);
        }
        public void SetAnnotation_Raw(int button_id, int annotation_id, double center_y, double height, string legend, Brush brush)
        {
            // The same legend labels both the button and the band centred on center_y with the
            // given height.
            ManageAnnotationButton(button_id, legend, annotation_id);
            uc_display_curve.SetAnnotationRaw(button_id, annotation_id, center_y, height, legend, brush);
        }
        #endregion Annotation

        #region Profiles

        /// <summary>
        /// Set a new profile
        /// </summary>
        public void SetCurve(int id, RallazoImageProcess image, string legend, EAduUnit adu_type = EAduUnit.Unknown)
        {
            // Uses palette index 0, SeaGreen.
            SetCurve(id, image, legend, 0, adu_type);
        }

        public bool GetCurve(int id, out RallazoImageProcess curve)
        {
            // AddProfil uses this with id 0 to find the reference curve that an added profile is
            // scaled against.
            return uc_display_curve.GetCurve(id, out curve);
        }

        /// <summary>
        /// Set a new spectrum or profile for display
        /// </summary>
        public void SetCurve(int id, RallazoImageProcess image, string legend, int brushId, EAduUnit adu_type = EAduUnit.Unknown)
        {
            // Create event args
            RallazoImageProcessEventArgs args = new RallazoImageProcessEventArgs(image, id, legend);

            // The curve is drawn or replaced before its button is handled, so the ShowProfil call
            // at the end applies to the new data.
            uc_display_curve.SetCurve(id, image, GetBrush(brushId), legend, adu_type, true);


            ToggleButton button;
            // Only a newly created button is forced to checked. A reused button keeps its state,
            // so a curve the user hid stays hidden when its id is set again.
            bool firstAdd = true;
            if (!m_dicButton.ContainsKey(id))
            {
                // The event args stored as DataContext carry the id that CheckCurve and
                // UncheckCurve read.
                button = new ToggleButton() { DataContext = args, MinWidth = 50, Padding = new Thickness(10) };
                button.Unchecked += UncheckCurve;
                button.Checked += CheckCurve;
                this.m_dicButton.Add(id, button);
                this.stackpanel_curveSelector.Children.Add(button);
            }
            else
            {
                firstAdd = false;
                button = this.m_dicButton[id];
                // A spectrum or annotation button with this id is taken over by the curve: its
                // handlers read an int DataContext, so they give way to the curve handlers.
                if (!(button.DataContext is RallazoImageProcessEventArgs))
                {
                    button.Unchecked -= UncheckSpectrum;
                    button.Checked -= CheckSpectrum;
                    button.Unchecked -= UncheckLines;
                    button.Checked -= CheckLines;
                    button.Unchecked += UncheckCurve;
                    button.Checked += CheckCurve;
                }
                // Replaced on every call, so the handlers and any reader of DataContext see the
                // latest image and legend.
                button.DataContext = args;
            }

            // Curve buttons show the legend through RallazoUiTools.TxtToLabel, while spectrum and
            // annotation buttons show the raw string.
            button.Content = RallazoUiTools.TxtToLabel(legend);
            if (firstAdd)
                button.IsChecked = true;
            // Makes the plot's visibility for this id match the button, whether the button is new
            // or reused.
            this.uc_display_curve.ShowProfil(id, button.IsChecked.Value);
        }

        /// <summary>
        /// Changing IsChecked raises Checked or Unchecked only when the value differs, and those
        /// handlers update the plot. Unknown ids are ignored.
        /// </summary>
        public void ShowCurve(int id, bool show)
        {
            if (m_dicButton.ContainsKey(id))
                m_dicButton[id].IsChecked = show;
        }

        public void SetCurve(int id, RallazoImageProcess p_image, string legend, int brushId, RallazoObservation p_obs, EventHandler p_hDataUpdated)
        {
            Observation = p_obs;
            // p_obs must not be null, since Observation.Process is dereferenced here.
            SetCurve(id, p_image, legend, brushId, Observation.Process.Params.KeepRawAduLevel ? EAduUnit.RAW : EAduUnit.ADU);
        }

        public void SetCurvesGroup(ProfilGroupDefinition groupDefinition)
        {
            // A GroupId seen before is ignored, so the first definition for an id stays in force.
            if (!m_lstGroupProfil.ContainsKey(groupDefinition.GroupId))
            {
                m_lstGroupProfil.Add(groupDefinition.GroupId, groupDefinition);

                Button btn = new Button() { Content = groupDefinition.Label, MinWidth = 50, Padding = new Thickness(10) };
                btn.DataContext = groupDefinition;
                btn.Click += OnShowProfilGroup;
                this.stackpanel_groupDisplay.Children.Add(btn);
                // With a width of NaN the separator takes its automatic width, and a height of 3
                // makes it visible once a group button exists.
                separator_curve_group.Width = double.NaN;
                separator_curve_group.Height = 3;
            }
        }

        private void OnShowProfilGroup(object sender, RoutedEventArgs e)
        {
            Button btn = e.Source as Button;
            if (btn == null)
                return;

            ProfilGroupDefinition prgDef = btn.DataContext as ProfilGroupDefinition;
            if (prgDef == null)
                return;

            // Checks each toggle button whose id is in the group and unchecks all others, letting
            // each button's own handlers update the plot. For example, with buttons 0, 1 and 2 and
            // group ids {0, 2}, only button 1 ends up unchecked. Group ids without a button are
            // ignored.
            foreach (int profilId in m_dicButton.Keys)
            {
                bool isActivatedId = prgDef.ProfilIds.Contains(profilId);
                ToggleButton button = m_dicButton[profilId];
                if (button.IsChecked.Value != isActivatedId)
                    button.IsChecked = isActivatedId;
            }
            // After the selection changes, the view is refitted on both axes.
            button_zoomFitToScreen_Click(sender, e);
        }

        public void RemoveCurve(int id)
        {
            // Removes the curve from the plot only. Its toggle button stays in m_dicButton, so
            // that id still counts as taken in AddProfil.
            uc_display_curve.RemoveProfil(id);
        }
        #endregion Profiles
        public void RemoveAll()
        {
            // Clears the plot, the curve buttons, the annotations and the three id maps. Group
            // buttons, m_lstGroupProfil and the hosted tools are kept.
            uc_display_curve.RemoveAll();
            foreach (ToggleButton button in m_dicButton.Values)
            {
                this.stackpanel_curveSelector.Children.Clear();
            }
            ClearAnnotations();
            m_dicButton.Clear();
            m_dicSpectrumId.Clear();
            m_dicLineId.Clear();
        }

        #region External tools management
        private bool ContainsTool(string p_toolName)
        {
            // Only tools added with isRequested are in this map.
            if (m_dicToolsExternals.ContainsKey(p_toolName))
                return true;

            return false;
        }

        public bool GetTool(string p_toolName, out IRallazoWorkingToolsSpectrum outTool)
        {
            // Finds a tool by comparing each button's Content text with the name. It returns the
            // first match's DataContext, which AddTools sets to the tool itself.
            foreach (object obj in stackpanel_tools.Children)
            {
                if (obj is ButtonBase)
                {
                    ButtonBase btn = obj as ButtonBase;
                    if (btn != null)
                    {
                        if (btn.Content.ToString() == p_toolName)
                        {
                            outTool = btn.DataContext as IRallazoWorkingToolsSpectrum;
                            return true;
                        }
                    }
                }
            }
            outTool = null;
            return false;
        }

        public void RemoveTools(string toolName)
        {
            IRallazoWorkingToolsSpectrum outTool;
            // Removal by name leaves any separator in place.
            if (GetTool(toolName, out outTool))
                RemoveTools(outTool, false);
        }

        public void RemoveTools(IRallazoWorkingToolsSpectrum p_ucTools, bool p_removeSeparator)
        {
            // Stops at the first button whose Content text equals the tool name. It removes that
            // button, unlinks the tool from the plot, then removes the tool's own control.
            for (int idx = 0; idx < stackpanel_tools.Children.Count; ++idx)
            {
                object obj = stackpanel_tools.Children[idx];
                if (obj is ButtonBase)
                {
                    ButtonBase btn = obj as ButtonBase;
                    if (btn != null)
                    {
                        if (btn.Content.ToString() == p_ucTools.GetToolName())
                        {
                            stackpanel_tools.Children.RemoveAt(idx);
                            p_ucTools.Unlink(uc_display_curve);
                            stackpanel_tools.Children.Remove((UIElement)p_ucTools);

                            if (p_removeSeparator && idx > 0 && (stackpanel_tools.Children[idx - 1] is Separator))
                            {
                                stackpanel_tools.Children.RemoveAt(idx - 1);
                            }
                            break;
                        }
                    } // Btn
                }
            }
            // The name is dropped from the map even if no matching button was found.
            if (m_dicToolsExternals.ContainsKey(p_ucTools.GetToolName()))
                m_dicToolsExternals.Remove(p_ucTools.GetToolName());
        }

        /// <summary>
        /// Add spectrum-based tools (flux sum, variance ...)
        /// </summary>
        private bool AddTools(IRallazoWorkingToolsSpectrum p_ucTools, bool p_addSeparator, bool p_addToContextMenu, bool p_isActivated = false, bool isRequested = false)
        {
            // A registered name returns true with no change. Tools added without isRequested are
            // never registered, so the same tool can be added again.
            if (ContainsTool(p_ucTools.GetToolName()))
                return true;

            if (p_addSeparator)
            {
                Separator separator = new Separator() { Margin = new Thickness(5) };
                stackpanel_tools.Children.Add(separator);
            }

            p_ucTools.Link(new RallazoAreaInt());
            stackpanel_tools.Children.Add((UIElement)p_ucTools);

            ButtonBase btn;
            // A toggle tool activates on Checked and deactivates on Unchecked. A plain button only
            // calls OnActivated on each click.
            if (p_ucTools.UseToggleButton())
            {
                ToggleButton toggle = p_ucTools.GetMenuButton() as ToggleButton;
                btn = toggle;
                toggle.Checked += p_ucTools.OnActivated;
                toggle.Unchecked += p_ucTools.OnDesactivated;
            }
            else
            {
                btn = p_ucTools.GetMenuButton() as Button;
                btn.Click += p_ucTools.OnActivated;
            }
            btn.Height = 35;
            // Each tool is laid out as an optional separator, then its control, then its menu
            // button. DataContext lets GetTool return the tool from the button.
            btn.DataContext = p_ucTools;

            stackpanel_tools.Children.Add(btn);

            // For a toggle, setting IsChecked raises Checked and so calls OnActivated. A plain
            // button's handler is called directly, with this control as sender.
            if (p_isActivated)
            {
                if (p_ucTools.UseToggleButton())
                    (btn as ToggleButton).IsChecked = true;
                else
                    p_ucTools.OnActivated(this, new RoutedEventArgs());
            }

            // ContainsTool returned false above, so this Add cannot hit an existing key.
            if (isRequested)
                m_dicToolsExternals.Add(p_ucTools.GetToolName(), p_ucTools);

            return true;
        }

        #endregion External tools management



        /// <summary>
        /// Update mouse coordinates on the Plot : Wavelenght/MeanADU
        /// </summary>
        private void image_MouseMove(object sender, RallazoOxyPlotModel_spectrum.OxyMouseArgs e)
        {
            // Both coordinates are shown with three decimals, for example 6562.8 becomes
            // "6562.800".
            label_mousePosW.Content = e.CURVE.X.ToString("0.000");
            label_mousePosADU.Content = e.CURVE.Y.ToString("0.000");
        }


        private void ucZoom_OnZoomChanged(object sender, EventArgs e)
        {
        }

        public void button_zoomFitToScreen_Click(object sender, RoutedEventArgs e)
        {
            // The zoom handlers differ only in the three flags passed to FitToScreen. This one
            // sets the first two, Button_ZoomHeight only the second, Button_ZoomHeightMean the
            // second and third, and Button_ZoomWidth only the first. OnShowProfilGroup also calls
            // this one.
            uc_display_curve.FitToScreen(true, true, false);
        }

        private void Button_ZoomHeight_Click(object sender, RoutedEventArgs e)
        {
            uc_display_curve.FitToScreen(false, true, false);
        }

        private void Button_ZoomHeightMean_Click(object sender, RoutedEventArgs e)
        {
            uc_display_curve.FitToScreen(false, true, true);
        }

        public void Button_ZoomWidth_Click(object sender, RoutedEventArgs e)
        {
            uc_display_curve.FitToScreen(true, false, false);
        }
        
        #region outter_profil
        private void button_addProfil_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileInfo filename;
                // The dialog opens in the session folder. Cancelling returns without change, and
                // any exception here or in AddProfil's caller path is logged rather than rethrown.
                if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_ImagesAll, false, RallazoRunningContext.Instance.Session.Folder.FullName, out filename))
                    return;
                AddProfil(filename.FullName);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format("Error while adding a profil to the current display: " + ex.Message));
            }
        }

        public bool AddProfil(string filename)
        {
            try
            {
                // Picks the first HDU that is an image with one axis, or two axes where NAXIS2 is
                // 1, loads it and adds it as a new curve. Failures are logged and return false.
                FileInfo fi = new FileInfo(filename);
                List<FitsHeader> headers;
                if (!FitsReader.LoadHeaders(fi.FullName, out headers))
                {
                    RallazoLogger.LogError("Failed reading headers for file: " + fi.FullName);
                    return false;
                }

                // hdu is incremented before the checks, so it counts from 1. After the break it
                // holds the chosen HDU's number, which is passed to Load.
                int hdu = 0;
                string s = "";
                foreach (var h in headers)
                {
                    hdu++;
                    string extname = "";
                    FitsKey fkey;
                    if (h.GetKey("EXTNAME", out fkey))
                    {
                        // Only the first header defaults to "PRIMARY". Later headers without
                        // EXTNAME get an empty name.
                        extname = fkey.KEYVAL_STR;
                    }
                    else if (hdu == 1)
                        extname = "PRIMARY";
                    // A header without XTENSION, such as a primary HDU, is treated as an image.
                    string xtension = "image";
                    if (h.GetKey("XTENSION", out fkey))
                    {
                        xtension = fkey.KEYVAL_STR;
                    }
                    if (h.IsHduTypeImage())
                    {
                        int noAxis = 0;
                        if (h.GetKey("NAXIS", out fkey))
                            noAxis = fkey.KEYVAL_INT;

                        // For example, NAXIS 2 with NAXIS2 = 1, a single row, is accepted. NAXIS2
                        // = 5 or NAXIS = 3 moves on to the next header.
                        if (noAxis <= 2 && noAxis >= 1)
                        {
                            if (noAxis == 2)
                            {
                                if (!h.GetKey("NAXIS2", out fkey))
                                    continue;
                                if (fkey.KEYVAL_INT != 1)
                                    continue;
                            }
                            // The curve legend, for example "star.fits #1 PRIMARY image", also
                            // marks that a usable HDU was found.
                            s = string.Format("{0} #{1} {2} {3}", fi.Name, hdu, extname, xtension);
                            break;
                        }
                    }
                }

                if (s.Length == 0)
                {
                    RallazoLogger.LogError("Cannot add profil to display : no valid HDU found.");
                    return false;
                }

                RallazoImageProcess img = new RallazoImageProcess();
                // A failed load returns false without logging.
                if (!img.Load(fi.FullName, hdu, true))
                    return false;

                double l0, l;
                RallazoImageProcess spectrum;
                // Scaling happens only when a curve with id 0 is shown. Otherwise the profile is
                // added at its own level.
                if (GetCurve(0, out spectrum))
                {
                    l0 = spectrum.PixelLambdaStart_Angstrom;
                    l = (spectrum.PixelLambdaEnd_Angstrom + l0) / 2;

                    // iLambda is the reference curve's pixel at l. Without calibration, l is
                    // already its middle pixel and is truncated to an index.
                    int iLambda = (int)l;
                    if (spectrum.HasCalibration)
                        iLambda = spectrum.GetPixelIndexForLambda(l);

                    // The reference curve's value at pixel iLambda is the divisor for both ratios
                    // below.
                    double iMaxSpectrum = spectrum.DATA[iLambda];
                    double c = 1;
                    if (!img.HasCalibration || !spectrum.HasCalibration)
                    { // If the calibration of the two files don't match, we divide with the same Y-value as the original curve
                        // For example, if the added image has 2000 at iLambda and the reference
                        // has 1000, c = 2, and Div halves the image so the two meet at that pixel.
                        c = img.DATA[iLambda] / iMaxSpectrum;
                    }
                    // When both are calibrated and l falls strictly inside the added image's
                    // wavelength range, this ratio replaces the one above. The added profile is
                    // then sampled at the same wavelength as the reference curve.
                    if (img.HasCalibration && spectrum.HasCalibration && l > img.PixelLambdaStart_Angstrom && l < img.PixelLambdaEnd_Angstrom)
                    { // If the calibration of the two files is the same we divide the outset profil at the same wavelength as the first curve
                        c = img.DATA[img.GetPixelIndexForLambda(l)] / iMaxSpectrum;
                    }
                    // When both files are calibrated but l lies outside the added image's range,
                    // neither branch runs and c stays 1, so the image is added unscaled.
                    img.Div(c);
                }
                // The new profile's colour index equals the button count before the add, and its
                // id is the first unused one from that count. For example, with 3 buttons it gets
                // brush 3 (Chocolate) and id 3, or 4 when a button already has id 3.
                int newId = m_dicButton.Count;
                while (m_dicButton.ContainsKey(newId))
                    newId++;
                SetCurve(newId, img, s, m_dicButton.Count, EAduUnit.Unknown);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format("Error while adding a profil to the current display: " + ex.Message));
                return false;
            }
            return true;
        }
        #endregion outter_profil
        #region exports

        private void menuitem_copy_to_clipboard_Click(object sender, RoutedEventArgs e)
        {
            // The bitmap takes the plot's current on-screen size, truncated to whole pixels, on a
            // white background.
            int width = (int)uc_display_curve.ActualWidth;
            int height = (int)uc_display_curve.ActualHeight;
            PngExporter pngExporter = new PngExporter() { Width = width, Height = height, Background = OxyColors.White };
            Clipboard.SetImage(pngExporter.ExportToBitmap(uc_display_curve.OxyplotModel.PlotModel));
        }
        private void button_clipboard_Click(object sender, RoutedEventArgs e)
        {
            // The toolbar button and the context menu item share one export path.
            menuitem_copy_to_clipboard_Click(sender, e);
        }
        #endregion exports
    }
}
