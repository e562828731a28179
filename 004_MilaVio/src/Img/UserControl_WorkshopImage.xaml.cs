/*
 * Displays an acquired image with thresholding, zoom, a linked profile strip and a set of
 * pluggable working tools chosen from the current observation context. Setting an image pushes it
 * to the image view and the profile, sets the threshold range from the image maximum, and then
 * either runs fit plus auto threshold or just redraws. Working tools live in a name-keyed
 * dictionary, get a menu button in the tools panel, and are added or removed by UpdateDefaultTools
 * depending on the process type (polarimetry, Alpy600, Lisa, Uvex, eShel, Whoppshel). The free
 * area selection drives the context menu actions, redraws on change, and is shared with every tool
 * through Link. Parameters and results come from the observation context when one is set,
 * otherwise from the global running context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.IO;
using MilaVio.Common.Units;
using MilaVio.Common.Context;
using MilaVio.Observation;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Results;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Step;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Img.WorkingTools;
using MilaVio.Common.Log;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Resources.Localization;
using System.Resources;
using Microsoft.Win32;
using MathNet.Numerics.Statistics;

namespace MilaVio.Img
{
    /// <summary>
    /// Logique d'interaction pour UserControl_WorkshopImage.xaml
    /// </summary>
    public partial class UserControl_WorkshopImage : UserControl
    {
        /// <summary>
        /// Displayed bitmap
        /// </summary>
        private WriteableBitmap m_bitmapImage;

        /// <summary>
        /// Exposes the image held by uc_image; the setter keeps the image view and the profile on
        /// the same instance.
        /// </summary>
        public RallazoImageAcq CurrentImage
        {
            // Reads through to uc_image, so this control holds no separate copy of the current
            // image.
            get { return this.uc_image.CurrentImage; }
            protected set
            {
                // Both views are assigned before the null check, so setting null clears them but
                // leaves the threshold range and the bitmap as they were.
                this.uc_image.CurrentImage = value;
                this.ucProfil.SourceImage = value;

                if (value == null)
                    return;

                // The threshold control's upper bound follows the brightest pixel of the new
                // image.
                this.uc_threshold.MaxADUPerPixel = value.Max();

                // Before initialization only the views and threshold bound are updated; no drawing
                // happens yet.
                if (this.IsInitialized)
                {
                    // In auto mode (toggled by right-click on the fit button) a new image is
                    // fitted to screen and auto-thresholded, which also redraws; otherwise only
                    // the current threshold is re-applied.
                    if (m_isAutoActive)
                        button_fitAuto_Click(this, null);
                    else
                        UpdateScreen();
                }

            }
        }
        /// <summary>
        /// When null, the Get*Params helpers fall back to the global running context instead of an
        /// observation.
        /// </summary>
        public RallazoObservation ObservationContext { get; set; }

        /// <summary>
        /// Calls made before the control is initialized are ignored, so the button keeps its XAML
        /// visibility.
        /// </summary>
        public void ShowLoadButton(bool isVisible)
        {
            if (this.IsInitialized)
            {
                if (isVisible)
                    this.button_loadFile.Visibility = Visibility.Visible;
                else
                    this.button_loadFile.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Area tool management
        /// </summary>
        public RallazoUCImage_Area m_toolFree = new RallazoUCImage_Area(Brushes.Goldenrod, Brushes.BlueViolet, 0.3, true);

        /// <summary>
        /// Current order for eShel project
        /// </summary>
        private int m_order = -1;

        /// <summary>
        /// Dictionary of external tool
        /// </summary>
        private Dictionary<string, IRallazoWorkingTools> m_dicToolsExternals = new Dictionary<string, IRallazoWorkingTools>();

        /// <summary>
        /// On mouse move tools
        /// </summary>
        private List<IRallazoWorkingTools> OnMouseMoveTools = new List<IRallazoWorkingTools>();

        /// <summary>
        /// Row for profil default size
        /// </summary>
        private double m_RowProfilHeight = 100;

        /// <summary>
        /// Synchronization lock
        /// </summary>
        private object m_lock = new object();

        #region USER EVENTS

        /// <summary>
        /// Creator
        /// </summary>
        public UserControl_WorkshopImage()
        {
            // Must run first: every named element used below, such as uc_image and the labels, is
            // created here.
            this.InitializeComponent();

            // The free area tool is registered under FREE_AREA so SetFreeArea and GetTool on
            // uc_image can find it later.
            this.uc_image.RegisterImageTool(m_toolFree, RallazoUCImage_ToolNames.FREE_AREA);
            // Any change of the selection rectangle triggers UpdateScreen, so threshold and
            // profile follow the selection.
            m_toolFree.OnValuesChanged += uc_image_OnSelectionAreaChanged;


            //Init tool
            MenuItem menu_fit = new MenuItem { Header = "Fit" };
            // Each context menu entry on the free area calls back into a handler of this control;
            // the third argument is null because these entries have no deactivation action.
            this.m_toolFree.AddContextMenuItem(menu_fit, this.menu_fit, null);

            MenuItem menu_thresholdAuto = new MenuItem { Header = RallazoStrings.UCImgWS_display_threshold };
            this.m_toolFree.AddContextMenuItem(menu_thresholdAuto, this.menu_thresholdAuto, null);

            MenuItem menu_Stats = new MenuItem { Header = RallazoStrings.UCWTStats_title };
            this.m_toolFree.AddContextMenuItem(menu_Stats, this.menu_stats_Click, null);
           

            MenuItem menu_fwhm = new MenuItem { Header = RallazoStrings.UCWTFwhm_title };
            this.m_toolFree.AddContextMenuItem(menu_fwhm, this.menu_fwhm_Click, null);

            MenuItem menu_removeSelection = new MenuItem { Header = RallazoStrings.UCImgWS_Unselect, ToolTip = RallazoStrings.UCImgWS_UnselectTooltip };
            this.m_toolFree.AddContextMenuItem(menu_removeSelection, this.menu_removeSelection, null);

            //Select default mode
            this.uc_image.SetDefaultTool(RallazoUCImage_ToolNames.FREE_AREA, ESRLIMAGETOOLS.Area);
            // The free area becomes both the default and the active tool, so selections work as
            // soon as the control shows.
            this.uc_image.SelectTool(RallazoUCImage_ToolNames.FREE_AREA);
            this.uc_image.Tool = (RallazoImageTools)ESRLIMAGETOOLS.Area;


          
            // Labels and tooltips are filled from localized resources once, at construction.
            Loadstrings();

        }

        /// <summary>
        /// Update free area to 
        /// </summary>
        /// <param name="area"></param>
        public void SetFreeArea(RallazoAreaInt area)
        {
            // Leaves the selection untouched when no FREE_AREA tool is registered on uc_image.
            RallazoUCImage_Area area_tool;
            if (!uc_image.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out area_tool))
                return;

            //Select the roi area on screen
            area_tool.SetSelectedArea(area.Left, area.Bottom, area.Width, area.Height, false);

        }

        /// <summary>
        /// Sets the localized text of the controls that are not bound to resources in XAML.
        /// </summary>
        private void Loadstrings()
        {
            expander_tools_Name.Content = RallazoStrings.UCImgWS_tools_name;
            togglebutton_profilPreview.Content = RallazoStrings.UCImgWS_tools_WorkingArea_ShowProfil;
            button_fitAuto.Content = RallazoStrings.UCImgWS_FitAuto;

            expander_display.Header = RallazoStrings.UCImgWS_display_name;
            label_threshold.Content = RallazoStrings.UCImgWS_display_threshold;
            label_zoom.Content = RallazoStrings.UCImgWS_display_zoom;
            label_pixel.Content = RallazoStrings.UCImgWS_display_pixel;

            button_loadFile.Content = RallazoStrings.PageAcquisition_button_loadFile;
            button_saveFile.Content = RallazoStrings.PageAcquisition_button_saveFile;

           
            button_fitAuto.ToolTip= RallazoStrings.fitAutoTooltip;
        }

        /// <summary>
        /// Runs the zoom handler once on load so uc_image takes the zoom selector's starting value
        /// and the zoom label is filled.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ucZoom_OnZoomChanged(this, e);
        }
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // The profile shares the image's transform group, so panning and zooming the image
            // move the profile in step.
            ucProfil.SourceTransformGroup = uc_image.ImageTransformGroup;


        }


        /// <summary>
        /// Set an image for display and working tools
        /// </summary>
        /// <param name="p_image"></param>
        public void SetCurrentImage(RallazoImageAcq p_image)
        {
            // Goes through the CurrentImage setter, so the same redraw or auto-fit rules apply.
            this.CurrentImage = p_image;
        }

        /// <summary>
        /// Update all tools according to current context (display, alpy, ...)
        /// </summary>
        /// <param name="p_obs"></param>
        public void SetContext(RallazoObservation p_obs, bool showTool = true, EventHandler p_hDataUpdated = null)
        {
            // The context is stored before the tools are rebuilt, because UpdateDefaultTools reads
            // it for every process type test.
            this.ObservationContext = p_obs;

            UpdateDefaultTools(showTool, p_hDataUpdated);
        }

        /// <summary>
        /// Remembers the caller's DataUpdated handler on the polarimetry tool so a later call can
        /// unsubscribe exactly that handler.
        /// </summary>
        private EventHandler m_ehPolarimetry;
        /// <summary>
        /// Creates the polarimetry tool on first use, otherwise reuses the registered one, swapping
        /// the caller's handler and reactivating it.
        /// </summary>
        private UserControlWT_Polarimetry AddPolarimetryTools(EventHandler p_hDataUpdated)
        {
            UserControlWT_Polarimetry wt;
            if (!ContainsTool(UserControlWT_Polarimetry.ToolName))
            {
                wt = new UserControlWT_Polarimetry();
                if (p_hDataUpdated is not null)
                {
                    wt.DataUpdated += p_hDataUpdated;
                    this.m_ehPolarimetry = p_hDataUpdated;
                }
                // UpdateTools is subscribed only when the tool is created, so reuse does not stack
                // a second histogram refresh.
                wt.DataUpdated += this.UpdateTools;

                // With four arguments the public AddTools overload is the better match, so
                // isRequested is true and the tool is entered in the dictionary; the last true
                // activates it at once.
                AddTools(wt, false, false, true);
            }
            else
            {

                IRallazoWorkingTools _wt;
                GetTool(UserControlWT_Polarimetry.ToolName, out _wt);

                wt = _wt as UserControlWT_Polarimetry;

                // The previously stored caller handler is removed first, so repeated SetContext
                // calls leave at most one caller handler attached.
                if(this.m_ehPolarimetry != null)
                {
                    wt.DataUpdated -= this.m_ehPolarimetry;
                    this.m_ehPolarimetry = null;
                }

                if (p_hDataUpdated is not null)
                {
                    wt.DataUpdated += p_hDataUpdated;
                    this.m_ehPolarimetry = p_hDataUpdated;
                }

                // A reused tool is activated again directly, since its menu button is already in
                // the panel and checked state may not change.
                _wt.OnActivated(null, null);
            }

            return wt;
        }


        /// <summary>
        /// Remembers the caller's DataUpdated handler on the extraction tool for replacement on the
        /// next call.
        /// </summary>
        private EventHandler m_ehSpectrometry;
        /// <summary>
        /// Same create-or-reuse scheme as the polarimetry tool, but a reused extraction tool is not
        /// reactivated.
        /// </summary>
        private UserControlWT_ExtractionAreas AddExtractionTools(EventHandler p_hDataUpdated)
        {
            UserControlWT_ExtractionAreas wt;
            if (!ContainsTool(UserControlWT_ExtractionAreas.ToolName))
            {
                wt = new UserControlWT_ExtractionAreas();
                if (p_hDataUpdated is not null)
                {
                    wt.DataUpdated += p_hDataUpdated;
                    this.m_ehSpectrometry = p_hDataUpdated;
                }
                wt.DataUpdated += this.UpdateTools;
                AddTools(wt, false, false, true);
            }
            else
            {
                IRallazoWorkingTools _wt;
                GetTool(UserControlWT_ExtractionAreas.ToolName, out _wt);

                wt = _wt as UserControlWT_ExtractionAreas;

                if (this.m_ehSpectrometry is not null)
                {
                    wt.DataUpdated -= this.m_ehSpectrometry;
                    this.m_ehSpectrometry = null;
                }

                if (p_hDataUpdated is not null)
                {
                    wt.DataUpdated += p_hDataUpdated;
                    this.m_ehSpectrometry = p_hDataUpdated;
                }
            }

            return wt;
        }

        /// <summary>
        /// Copies the order selected in the eShel tool into m_order and redraws, so the profile
        /// moves to that order's area.
        /// </summary>
        private void OnEshelToolDataUpdated(object sender, EventArgs e)
        {
            IRallazoWorkingTools _wt;
            if (!GetTool(UCWT_eShel.ToolName, out _wt))
                return;

            // The pattern check guards against a tool registered under the eShel name that is of
            // another type.
            UCWT_eShel wt = _wt as UCWT_eShel;
            if (wt is null)
                return;

            m_order = wt.Order;
            UpdateScreen();
        }

        /// <summary>
        /// Remembers the caller's DataUpdated handler on the eShel tool for replacement on the next
        /// call.
        /// </summary>
        private EventHandler m_ehEshel;
        /// <summary>
        /// Creates or reuses the eShel tool; on creation it also subscribes the order tracker and
        /// the histogram refresh, in that order.
        /// </summary>
        private UCWT_eShel AddEshelTools(EventHandler p_hDataUpdated)
        {
            UCWT_eShel wt;
            if (!ContainsTool(UCWT_eShel.ToolName))
            {
                wt = new UCWT_eShel();
                if (p_hDataUpdated is not null)
                {
                    wt.DataUpdated += p_hDataUpdated;
                    this.m_ehEshel = p_hDataUpdated;
                }
                // Subscribed before UpdateTools, so m_order is already current when the histogram
                // is refreshed.
                wt.DataUpdated += this.OnEshelToolDataUpdated;
                wt.DataUpdated += this.UpdateTools;
                AddTools(wt, false, false, true);
            }
            else
            {
                IRallazoWorkingTools _wt;
                GetTool(UCWT_eShel.ToolName, out _wt);

                wt = _wt as UCWT_eShel;

                if (this.m_ehEshel is not null)
                {
                    wt.DataUpdated -= this.m_ehEshel;
                    this.m_ehEshel = null;
                }

                if (p_hDataUpdated is not null)
                {
                    wt.DataUpdated += p_hDataUpdated;
                    this.m_ehEshel = p_hDataUpdated;
                }

                _wt.OnActivated(null, null);
            }

            return wt;
        }

        /// <summary>
        /// Does nothing for an unknown name; a separator before the button is left in place.
        /// </summary>
        public void RemoveTools(string toolName)
        {
            IRallazoWorkingTools tool;
            if (GetTool(toolName, out tool))
                RemoveTools(tool, false);
        }

        /// <summary>
        /// Initiate default tools
        /// </summary>
        public void UpdateDefaultTools(bool showTool, EventHandler p_hDataUpdated)
        {

            //Update context histogram
            IRallazoWorkingTools _wt;
            // Histogram tools are only refreshed here, never added; they must have been added
            // beforehand through AddTools.
            if (GetTool(UserControlWT_Histogram.ToolName, out _wt))
            {
                UserControlWT_Histogram wt = _wt as UserControlWT_Histogram;
                if (wt != null)
                    wt.SetDataContext(this.ObservationContext);
            }

            if (GetTool(UCWT_CmosHistogram.ToolName, out _wt))
            {
                UCWT_CmosHistogram wt = _wt as UCWT_CmosHistogram;
                if (wt != null)
                    wt.SetDataContext(this.ObservationContext);
            }



            //Update polarimetry tools
            if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Polarimetry, this.ObservationContext))
            {
                // The tool is made present first, then given the polarimetry parameters; without
                // parameters it keeps its previous data context.
                UserControlWT_Polarimetry wt = AddPolarimetryTools(p_hDataUpdated);
                ProcessParams_Polarimetry params_polarimetry = GetPolarimetryParams();
                if(params_polarimetry != null)
                    wt.SetDataContext(params_polarimetry);
            }
            else
                RemoveTools(UserControlWT_Polarimetry.ToolName);



            //Update spectrometry tools
            if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Alpy600, this.ObservationContext) || RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Lisa, this.ObservationContext))
            {
                // Alpy600 and Lisa share the Alpy parameter type, so both feed the extraction tool
                // from GetAlpyParams.
                UserControlWT_ExtractionAreas wt = AddExtractionTools(p_hDataUpdated);
                // The subscription is removed before it is added, so a reused tool keeps the
                // selection handler only once.
                wt.DataUpdated -= this.uc_image_OnSelectionAreaChanged;
                wt.DataUpdated += this.uc_image_OnSelectionAreaChanged;

                // Only the extraction step of the parameters is handed to the tool.
                ProcessParams_Alpy params_alpy = GetAlpyParams();
                if(params_alpy != null)
                    wt.SetDataContext(params_alpy.Extraction);
            }

            else if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Uvex, this.ObservationContext))
            {
                // Uvex uses the same extraction tool with its own parameter source.
                UserControlWT_ExtractionAreas wt = AddExtractionTools(p_hDataUpdated);
                wt.DataUpdated -= this.uc_image_OnSelectionAreaChanged;
                wt.DataUpdated += this.uc_image_OnSelectionAreaChanged;

                ProcessParams_Uvex params_uvex = GetUvexParameters();
                if (params_uvex != null)
                    wt.SetDataContext(params_uvex.Extraction);
            }
            else
                RemoveTools(UserControlWT_ExtractionAreas.ToolName);



            //Update eShel Tools
            if (RallazoRunningContext.Instance.IsContextType_eShel(this.ObservationContext) & showTool)
            {
                // The single & evaluates both operands; the eShel tool is kept only when the
                // context is eShel and showTool is true, otherwise it is removed.
                UCWT_eShel wt = AddEshelTools(p_hDataUpdated);

                //get eshel parameters
                ProcessParams_Echelle param_eshel;
                // Whoppshel has its own parameter getter; any other eShel-type context uses
                // GetEshelParams, which returns null unless the type is eShel.
                if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Whoppshel, this.ObservationContext))
                    param_eshel = GetWhoppshelParams();
                else
                    param_eshel = GetEshelParams();

                // Results may be null; they are passed to the tool together with the parameters.
                ProcessResults_Echelle result_eShel = GetEshelResults();
                if (param_eshel != null)
                {
                    wt.SetSource(param_eshel, result_eShel);
                    // m_order is taken from the tool after SetSource so the profile and auto
                    // threshold use the order the tool now shows.
                    this.m_order = wt.Order;
                }

            }
            else
                RemoveTools(UCWT_eShel.ToolName);
        }
        /// <summary>
        /// Update all tools
        /// </summary>
        private void UpdateTools(Object sender, EventArgs e)
        {
            //Update context histogram
            IRallazoWorkingTools _wt;
            // Forwards the sender and arguments of a tool's DataUpdated to the histogram tool, if
            // one is registered.
            if (GetTool(UserControlWT_Histogram.ToolName, out _wt))
            {
                UserControlWT_Histogram wt = _wt as UserControlWT_Histogram;
                if (wt != null)
                    wt.DataContextUpdated(sender, e);
            }

        }
        #endregion


        #region WT_Lobby

        /// <summary>
        /// Tool presence is decided only by name in m_dicToolsExternals; two instances with the
        /// same name cannot coexist.
        /// </summary>
        private bool ContainsTool(string p_toolName)
        {
            if (this.m_dicToolsExternals.ContainsKey(p_toolName))
                return true;
            return false;
        }
        /// <summary>
        /// Returns false with a null tool when the name is not registered, so callers test the
        /// result before using the out value.
        /// </summary>
        public bool GetTool(string name, out IRallazoWorkingTools out_working_tool)
        {
            if (ContainsTool(name) == false)
            {
                out_working_tool = null;
                return false;
            }
            out_working_tool = this.m_dicToolsExternals[name];
            return true;
        }


        /// <summary>
        /// Adds a working tool to the panel: separator, link to the selection and image, menu
        /// button, optional activation, dictionary entry, optional context menu item.
        /// </summary>
        private bool AddTools(IRallazoWorkingTools p_ucTools, bool p_addSeparator, bool p_addToContextMenu, bool p_isActivated = false, bool isRequested = false)
        {

            // A tool whose name is already registered is skipped and still reported as added, so
            // nothing is duplicated.
            if (ContainsTool(p_ucTools.GetToolName()))
                return true;

            //---- The menu --------------------------------
            if (p_addSeparator)
            {
                this.stackpanel_tools.Children.Add(new Separator { Margin = new Thickness(5) });
            }

            //Share the transform group
            p_ucTools.Link(this.m_toolFree.GetReversedSelectionArea(), this.uc_image);
            //----

            //---- The menu button  --------------------------------
            ButtonBase newMenu;
            // Toggle buttons activate on Checked and deactivate on Unchecked; plain buttons only
            // activate on Click.
            if (p_ucTools.UseToggleButton())
            {
                ToggleButton newToggle = p_ucTools.GetMenuButton() as ToggleButton;
                newMenu = newToggle;
                newToggle.Checked += p_ucTools.OnActivated;
                newToggle.Unchecked += p_ucTools.OnDesactivated;

            }
            else
            {
                Button newButton = p_ucTools.GetMenuButton() as Button;
                newMenu = newButton;
                newButton.Click += p_ucTools.OnActivated;
            }

            // Buttons get a fixed height and the tool as DataContext, so XAML templates can bind
            // to the tool.
            newMenu.Height = 35;
            newMenu.DataContext = p_ucTools;
            this.stackpanel_tools.Children.Add(newMenu);
            //---

            //---- Infos to follow --------------------------------
            if (p_isActivated)
                if (p_ucTools.UseToggleButton())
                    ((ToggleButton)newMenu).IsChecked = true;
                else
                    p_ucTools.OnActivated(this, new RoutedEventArgs());


            //---- Re-check value --------------------------------
            if (isRequested)
            {
                // Only with isRequested is the tool entered in the dictionary; Dictionary.Add
                // would throw on a duplicate, which the early name check prevents.
                this.m_dicToolsExternals.Add(p_ucTools.GetToolName(), p_ucTools);
                // Only tools asking for mouse moves are put in OnMouseMoveTools, the list
                // uc_image_MouseMove walks.
                if (p_ucTools.RequestMouseMoveEvent)
                    OnMouseMoveTools.Add(p_ucTools);
            }
            //---

            //---- Context menu --------------------------------
            if (p_addToContextMenu)
            {
                // The context menu item uses the same activate and deactivate callbacks as the
                // panel button.
                this.m_toolFree.AddContextMenuItem(p_ucTools.GetMenuItem(), p_ucTools.OnActivated, p_ucTools.OnDesactivated);
            }
            //-----

            return true;
        }
        /// <summary>
        /// Public entry point; always registers the tool by name so it can be found and removed
        /// later.
        /// </summary>
        public bool AddTools(IRallazoWorkingTools p_ucTools, bool p_addSeparator, bool p_addToContextMenu, bool p_isActivated = false)
        {
            return AddTools(p_ucTools, p_addSeparator, p_addToContextMenu, p_isActivated, true);
        }
        /// <summary>
        /// Removes the tool's button, its separator if asked, its dictionary and mouse-move
        /// entries, and its context menu item.
        /// </summary>
        public void RemoveTools(IRallazoWorkingTools p_ucTools, bool p_removeSeparator)
        {
            //---- The menu --------------------------------
            //find the button
            for (int i = 0; i < this.stackpanel_tools.Children.Count; i++)
            {
                // The button is found by comparing its Content text with the tool name, so a
                // button whose content differs from the name stays in the panel.
                if (this.stackpanel_tools.Children[i] is ButtonBase && (this.stackpanel_tools.Children[i] as ButtonBase).Content.ToString() == p_ucTools.GetToolName())
                {
                    // Unlink runs only when the button is found, right after removing it.
                    this.stackpanel_tools.Children.RemoveAt(i);
                    p_ucTools.Unlink(this.uc_image);

                    if (p_removeSeparator)
                    {
                        // After RemoveAt(i), index i - 1 is still the element just above the
                        // removed button, so only a directly preceding separator goes.
                        if (i > 0 && this.stackpanel_tools.Children[i - 1] is Separator)
                        {
                            this.stackpanel_tools.Children.RemoveAt(i - 1);
                        }
                    }

                    break;
                }
            }
            //Suppression Dictionnaire
            if (this.m_dicToolsExternals.ContainsKey(p_ucTools.GetToolName()))
            {
                // Removal from OnMouseMoveTools follows the same RequestMouseMoveEvent test as in
                // AddTools, keeping both collections in step.
                this.m_dicToolsExternals.Remove(p_ucTools.GetToolName());
                if(p_ucTools.RequestMouseMoveEvent)
                    OnMouseMoveTools.Remove(p_ucTools);
            }
            this.m_toolFree.RemoveContextMenuCheckbox(p_ucTools.GetMenuItem());
        }
        private void togglebutton_profilPreview_Checked(object sender, RoutedEventArgs e)
        {
            this.ucProfil.Visibility = Visibility.Visible;
            this.gridsplitter_profil.Visibility = Visibility.Visible;
            // Restores the last height the user dragged the splitter to, 100 until a drag happens.
            this.Row_Profil.Height = new GridLength(this.m_RowProfilHeight);
            this.ucProfil.UpdateProfilDisplay();
        }

        private void togglebutton_profilPreview_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ucProfil.Visibility = Visibility.Hidden;
            this.gridsplitter_profil.Visibility = Visibility.Hidden;
            // A zero height row frees the space for the image while the profile is hidden.
            this.Row_Profil.Height = new GridLength(0);
        }
        #endregion

        #region APPLY
        /// <summary>
        /// Apply current threshold on displayed image
        /// </summary>
        private void ApplyThreshold()
        {
            // Without an image or before initialization nothing is drawn, so the label keeps its
            // previous text.
            if (!this.IsInitialized || this.CurrentImage == null)
                return;

            RallazoThreshold t = this.uc_threshold.Threshold;

            // Shows the bounds with one decimal, for example Low 12.34 and High 4096 give "12.3
            // <-> 4096.0".
            this.label_threshold.Content = RallazoStrings.UCImgWS_display_threshold + ": " + t.Low.ToString("0.0") + " <-> " + t.High.ToString("0.0");

            // The thresholded copy is rendered into a bitmap; the current bitmap goes in and the
            // field is replaced by the one that comes out, null on the first call.
            this.CurrentImage.ApplyThreshold(this.uc_threshold.Threshold).ComputeBitmap(m_bitmapImage, out m_bitmapImage);

            this.uc_image.Image = m_bitmapImage;

        }

        /// <summary>
        /// Reset the display of the image
        /// </summary>
        private void button_resetDisplay_Click(object sender, RoutedEventArgs e)
        {
            this.uc_image.ResetDisplay();
        }
        #endregion

        /// <summary>
        /// Redraws the thresholded image, then points the profile at the spectrum area or the
        /// current eShel order before refreshing it.
        /// </summary>
        public void UpdateScreen()
        {
            //Apply threshold
            this.ApplyThreshold();

            //Update profil display according to new area
            if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Alpy600, this.ObservationContext) || RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Lisa, this.ObservationContext) || RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Uvex, this.ObservationContext))
            {
                //Get Extraction step params
                ProcessStepParams_Extraction params_extraction = null;
                if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Alpy600, this.ObservationContext) || RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Lisa, this.ObservationContext))
                {
                    ProcessParams_Alpy params_alpy = GetAlpyParams();
                    params_extraction = params_alpy?.Extraction;
                }
                else
                {
                    ProcessParams_Uvex params_uvex = GetUvexParameters();
                    params_extraction = params_uvex?.Extraction;
                }
                                
                // Without extraction parameters the method returns early, so the profile is not
                // refreshed.
                if (params_extraction == null)
                    return;

                //Get spectrum area
                ProcessStepParams_Extraction extraction;
                params_extraction.GetParametersForImage(this.CurrentImage, out extraction);
                // The profile area spans the full width and the spectrum rows, truncated to int:
                // width 1000, Bottom 400.7 and Top 420.2 give Left 0, Right 999, Bottom 400, Top
                // 420.
                RallazoAreaInt area = new RallazoAreaInt { Bottom = (int)extraction.SpectrumArea.Bottom, Top = (int)extraction.SpectrumArea.Top, Left = 0, Right = this.CurrentImage.Width - 1 };

                //Set to profil
                RallazoArea spectrumArea = new RallazoArea(area);
                this.ucProfil.WorkingArea = spectrumArea;
            }
            
            else if (RallazoRunningContext.Instance.IsContextType_eShel(this.ObservationContext))
            {
                ProcessResults_Echelle results_eShel = GetEshelResults();
                RallazoArea area = new RallazoArea();
                // If there are no eShel results or no area for m_order, the method returns and the
                // profile keeps its old working area.
                if (results_eShel == null || !results_eShel.Orders.GetOrderArea(this.m_order, out area))
                    return;

                this.ucProfil.WorkingArea = area;
            }
            this.ucProfil.UpdateProfilDisplay();
        }


        /// <summary>
        /// Parameter getters return null when the context is not of their process type, otherwise
        /// the observation's parameters when set, else the global ones.
        /// </summary>
        private ProcessParams_Polarimetry GetPolarimetryParams()
        {
            if (!RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Polarimetry, this.ObservationContext))
                return null;

            if (this.ObservationContext is not null)
                return this.ObservationContext.Process.Params as ProcessParams_Polarimetry;
            else
                return RallazoRunningContext.Instance.PARAMS_POLARIMETRY;
        }


        private ProcessParams_Alpy GetAlpyParams()
        {
            if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Alpy600, this.ObservationContext))
            {
                if (this.ObservationContext is not null)
                    return this.ObservationContext.Process.Params as ProcessParams_Alpy;
                else
                    return RallazoRunningContext.Instance.PARAMS_ALPY;
            }
            else if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Lisa, this.ObservationContext))
            {
                // Lisa parameters are returned as ProcessParams_Alpy, which lets Lisa share the
                // Alpy code paths.
                if (this.ObservationContext is not null)
                    return this.ObservationContext.Process.Params as ProcessParams_Lisa;
                else
                    return RallazoRunningContext.Instance.PARAMS_LISA;
            }
            return null;
        }
        private ProcessParams_Uvex GetUvexParameters()
        {
            if (!RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Uvex, this.ObservationContext))
                return null;

            if (this.ObservationContext is not null)
                return this.ObservationContext.Process.Params as ProcessParams_Uvex;
            else
                return RallazoRunningContext.Instance.GetUvexParameters(null);
        }

        private ProcessParams_Echelle GetEshelParams()
        {
            if (!RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.eShel, this.ObservationContext))
                return null;

            if (this.ObservationContext is not null)
                return this.ObservationContext.Process.Params as ProcessParams_Echelle;
            else
                return RallazoRunningContext.Instance.PARAMS_ESHEL;
        }
        private ProcessParams_Whoppshel GetWhoppshelParams()
        {
            if (!RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Whoppshel, this.ObservationContext))
                return null;

            if (this.ObservationContext is not null)
                return this.ObservationContext.Process.Params as ProcessParams_Whoppshel;
            else
                return RallazoRunningContext.Instance.PARAMS_WHOPPSHEL;
        }

        private ProcessResults_Echelle GetEshelResults()
        {
            if (!RallazoRunningContext.Instance.IsContextType_eShel(this.ObservationContext))
                return null;


            if (this.ObservationContext is not null)
                return this.ObservationContext.Process.Results as ProcessResults_Echelle;
            else
                return RallazoRunningContext.Instance.ProcessInventory[RallazoProcessId.GetId(ERallazoProcessType.eShel, 1)].Results as ProcessResults_Echelle;

        }

        #region EVENT HANDLER
        /// <summary>
        /// STEP 1: Compute histogram then Threshold AUTO
        /// </summary>
        private void uc_threshold_OnThresholdAuto(object sender, EventArgs e)
        {
            // Computes a threshold from a region chosen by process type, then stores and applies
            // it.
            if (this.CurrentImage == null)
                return;

            //1) Compute min_max
            RallazoThreshold newThreshold = new RallazoThreshold();
            if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Polarimetry, this.ObservationContext))
            {
                ProcessParams_Polarimetry params_polarimetry = GetPolarimetryParams();
                if (params_polarimetry == null)
                    return;

                RallazoAreaInt spotArea = params_polarimetry.GetSpotARect();
                // The bounding rectangle of spot A's rectangle with itself is the area the
                // threshold is computed over.
                RallazoAreaInt polarimetryArea = params_polarimetry.GetSpotARect().GetBoundingRect(spotArea);

                newThreshold.Compute(this.CurrentImage, polarimetryArea, 0.005);
            }
            else if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Alpy600, this.ObservationContext) || RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Lisa, this.ObservationContext))
            {
                // Spectrometry
                ProcessParams_Alpy params_alpy = GetAlpyParams();
                if (params_alpy == null)
                    return;

                ProcessStepParams_Extraction extraction;
                params_alpy.Extraction.GetParametersForImage(this.CurrentImage, out extraction);
                // The threshold uses the same full-width spectrum rows as the profile in
                // UpdateScreen.
                RallazoAreaInt area = new RallazoAreaInt { Bottom = (int)extraction.SpectrumArea.Bottom, Top = (int)extraction.SpectrumArea.Top, Left = 0, Right = this.CurrentImage.Width - 1 };
                newThreshold.Compute(this.CurrentImage, area, 0.005);

            }
            else if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Uvex, this.ObservationContext))
            {
                // Spectrometry
                ProcessParams_Uvex params_alpy = GetUvexParameters();
                if (params_alpy == null)
                    return;

                ProcessStepParams_Extraction extraction;
                params_alpy.Extraction.GetParametersForImage(this.CurrentImage, out extraction);
                RallazoAreaInt area = new RallazoAreaInt { Bottom = (int)extraction.SpectrumArea.Bottom, Top = (int)extraction.SpectrumArea.Top, Left = 0, Right = this.CurrentImage.Width - 1 };
                newThreshold.Compute(this.CurrentImage, area, 0.005);

            }
            else if (RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.eShel, this.ObservationContext)
                || RallazoRunningContext.Instance.IsContextType(ERallazoProcessType.Whoppshel, this.ObservationContext)
                )
            {
                //eShel
                ProcessResults_Echelle results_eShel = GetEshelResults();
                RallazoArea area = new RallazoArea();
                // Without results or an area for m_order, the threshold falls back to the free
                // selection and uses 0.05 instead of 0.005.
                if (results_eShel == null || !results_eShel.Orders.GetOrderArea(this.m_order, out area))
                {
                    newThreshold.Compute(this.CurrentImage,
                        this.m_toolFree.GetReversedSelectionArea(), 0.05);
                }
                else if (this.CurrentImage.Height >= (area.Height * 6))  //Only valid with order
                {
                    RallazoImageAcq bandPassImage = new RallazoImageAcq();                    
                    bandPassImage.Init(area.Width, area.Height);
                    // Builds an image as wide and tall as the order area by following the order's
                    // polynomial column by column.
                    for (int i = 0; i < area.Width; i++)
                    {
                        int x = i + area.Left;
                        // For column x the polynomial gives the first row y, and rows y to y +
                        // Height - 1 are copied; Left 100 and Height 10 with y 512 copy (100,512)
                        // to (100,521) into column 0.
                        int y = (int)CalibX_auto.polynome(x, results_eShel.Orders[m_order].Polynomial);
                        for (int j = 0; j < area.Height; j++)
                        {
                            // The band image is stored row by row: pixel (i, j) sits at index i +
                            // j * Width.
                            bandPassImage.DATA[i + (j * area.Width)] = this.CurrentImage.GetAt_Safe(x, j + y);
                        }
                    }
                    // The band image is already restricted to the order, so no area is passed.
                    newThreshold.Compute(bandPassImage, null, 0.05);

                }
                else                                                                //Full image
                {
                    RallazoAreaInt newArea = new RallazoAreaInt();
                    // Uses a region derived from the image size: a 3000 by 2000 image gives
                    // Init(1500, 1000, 2000, 400).
                    newArea.Init(this.CurrentImage.Width / 2, this.CurrentImage.Height / 2, (int)(this.CurrentImage.Width * 2.0 / 3.0), (int)(this.CurrentImage.Height * 1.0 / 5.0));
                    newThreshold.Compute(this.CurrentImage, newArea, 0.005);
                }
            }

            else
            {
                // Any other context takes the threshold from the free selection.
                newThreshold.Compute(this.CurrentImage, this.m_toolFree.GetReversedSelectionArea(), 0.005);
            }
            //2) Apply threshold
            this.uc_threshold.Threshold = newThreshold;
            this.ApplyThreshold();
        }


        /// <summary>
        /// STEP 2: Manual apply threshold
        /// </summary>
        private void uc_threshold_OnThresholdChanged(object sender, UserControl_Threshold.ThresholdEventArgs e)
        {
            // Re-renders the image with the threshold now held by the threshold control.
            RallazoThreshold t = this.uc_threshold.Threshold;
            this.ApplyThreshold();
        }
        #endregion

        /// <summary>
        /// Shows coordinates, pixel value and, for color images, RGB under the pointer; positions
        /// outside the image leave the labels unchanged.
        /// </summary>
        private void UpdateMousePosPixelValue(Point pt)
        {
            if (CurrentImage == null)
                return;
            
            if(pt.X >= 0 && pt.X < CurrentImage.Width && pt.Y >= 0 && pt.Y < CurrentImage.Height)
            {
                // The labels round up while the lookup truncates, so at X 12.3 the label shows 13
                // and the value comes from column 12.
                this.label_mousePosX.Content = Math.Ceiling(pt.X).ToString();
                this.label_mousePosY.Content = Math.Ceiling(pt.Y).ToString();
                var val = CurrentImage.GetAtUnsafe((int)pt.X, (int)pt.Y);
                this.label_mousePixelValue.Content = val;

                // The RGB label is shown only when the image has a color layer; each channel
                // prints empty when its lookup fails.
                if(CurrentImage.COLOR_LAYER.HasColorLayer)
                {
                    string colorTxt = "";
                    int value;
                    if (CurrentImage.COLOR_LAYER.GetRedAt((int)pt.X, (int)pt.Y, CurrentImage.Width, out value))
                        colorTxt = "R: " + value.ToString();
                    else
                        colorTxt = "R: ";
                    if (CurrentImage.COLOR_LAYER.GetGreenAt((int)pt.X, (int)pt.Y, CurrentImage.Width, out value))
                        colorTxt +=  " G: " + value.ToString();
                    else
                        colorTxt +=  " G: ";
                    if (CurrentImage.COLOR_LAYER.GetBlueAt((int)pt.X, (int)pt.Y, CurrentImage.Width, out value))
                        colorTxt += " B: " + value.ToString();
                    else
                        colorTxt += " B: ";

                    this.label_mouseRGBValue.Content = colorTxt;
                    this.label_mouseRGBValue.Visibility = Visibility.Visible;
                }
                else
                {
                    this.label_mouseRGBValue.Visibility = Visibility.Collapsed;
                }
                    

            }
                
        }
        /// <summary>
        /// Update mouse value and pos
        /// </summary>
        private void uc_image_MouseMove(object sender, MouseEventArgs e)
        {



            //Update images positions
            Point imagePosition = this.uc_image.GetReversedMousePosition();

            UpdateMousePosPixelValue(imagePosition);

            //Update Working tools
            foreach (IRallazoWorkingTools tool in OnMouseMoveTools)
                tool.OnMouseMove(imagePosition, e);
        }

        private void ucProfil_MouseMove(object sender, MouseEventArgs e)
        {
            // The position is taken relative to the image element so the profile strip reports the
            // same column as the image.
            Point pixelProfile = e.MouseDevice.GetPosition(this.uc_image.m_toolImage.GetUIElement());
            // The Y axis is flipped against the image height: height 1000 and Y 250 give row 750.
            pixelProfile.Y = (this.CurrentImage.Height) - pixelProfile.Y;
            UpdateMousePosPixelValue(pixelProfile);

            // Forwarding the move to the image lets drags over the profile act as drags on the
            // image.
            this.uc_image.canvas_image_MouseMove(sender, e);
        }

        private void ucProfil_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double clicks, button presses, releases and wheel turns on the profile are all
            // forwarded to the image control.
            this.uc_image.scrollviewer_image_PreviewMouseDoubleClick(sender, e);
        }

        private void ucProfil_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.uc_image.scrollviewer_image_PreviewMouseLeftButtonDown(sender, e);
        }

        private void ucProfil_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.uc_image.canvas_image_MouseLeftButtonUp(sender, e);
        }


        /// <summary>
        /// Link with display zoom
        /// </summary>
        private void uc_image_OnZoomChanged(object sender, EventArgs e)
        {
            // Keeps the zoom selector in step with a zoom changed on the image, then re-aligns the
            // profile.
            this.ucZoom.SetZoom(this.uc_image.Zoom);

            uc_image_OnMoved(this, null);
        }
        private void uc_image_OnSelectionAreaChanged(object sender, EventArgs e)
        {
            // Raised by the free area tool and by extraction tools, so both redraw the image and
            // profile.
            this.UpdateScreen();
        }
        private void ucProfil_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.uc_image.canvas_image_MouseWheel(sender, e);
        }


        private void ucZoom_OnZoomChanged(object sender, EventArgs e)
        {
            // The null test covers a call before uc_image exists; the equality test avoids setting
            // a zoom already on the image.
            if (this.uc_image != null)
            {
                double ucZoomValue = this.ucZoom.GetZoom();
                if (this.uc_image.Zoom != ucZoomValue)
                    this.uc_image.SetZoom(ucZoomValue);
                String txt = ": " + ucZoomValue.ToString("0.0");
                this.label_zoom.Content = RallazoStrings.UCImgWS_display_zoom + txt;

            }
        }
        private void ucZoom_OnFitToScreen(object sender, EventArgs e)
        {
            // Both fit actions re-align the profile after the image has been moved.
            this.uc_image.FitToScreen();
            uc_image_OnMoved(this, e);
        }
        private void ucZoom_OnFitWidth(object sender, EventArgs e)
        {
            uc_image.FitToWidth();
            uc_image_OnMoved(this, e);
        }

        private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Stores the dragged height so the next time the profile is shown it reopens at that
            // size.
            this.m_RowProfilHeight = Row_Profil.ActualHeight;
        }

        private void uc_image_OnMoved(object sender, EventArgs e)
        {
            // Moves the profile display to match the image after zoom, pan or fit.
            this.ucProfil.MoveDisplay();
        }
        #region SAVING NEW FITHEADER
        private void button_loadFile_Click(object sender, RoutedEventArgs e)
        {
            FileInfo file;
            // The dialog starts in the session folder; with no folder the start path is only a
            // backslash.
            if (RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_ImagesAll, false, RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\", out file))
            {
                RallazoImageAcq image = new RallazoImageAcq();
                // The current image is replaced only when loading succeeds, which then runs the
                // setter's redraw or auto-fit.
                if(image.Load(file.FullName, true))
                    this.CurrentImage = image;
            }
        }

        private void button_saveFile_Click(object sender, RoutedEventArgs e)
        {
            Window_SaveImage window = new Window_SaveImage();
            // Nothing is saved unless the dialog returns true.
            if (window.ShowDialog().Value)
            {
                RallazoImageAcq image_reference;

                //Transform image
                if (window.ApplyThreshold)
                    image_reference = this.uc_image.CurrentImage.ApplyThreshold(this.uc_threshold.Threshold);
                else
                    image_reference = this.uc_image.CurrentImage;

                //Save image
                string filename = window.File.FullName;
                // The format name is appended when the extension differs, case-insensitive:
                // "star.FIT" with format fit stays, "star.png" becomes "star.png.fit".
                if (window.File.Extension.Trim('.').ToLower() != window.EncodingFormat.Name().ToLower())
                {
                    filename += '.' + window.EncodingFormat.Name();
                }
                SaveToFile(image_reference, filename, new RallazoEncodingFormat((EnumFileEncodingFormat)window.EncodingFormat), window.AllowOverwrite);

            }
        }

        /// <summary>
        /// Save an image on disk.
        /// </summary>
        public bool SaveToFile(RallazoImageAcq image, string filename, RallazoEncodingFormat encoding_format, bool allow_overwrite = false)
        {
            FileInfo file = new FileInfo(filename);

            RallazoLogger.LogInfo(string.Format(RallazoStrings.PageAcquisition_SaveToFile_LogInfo, file.FullName), LogLevel.Basic, false);

            // Verify overwrite mode
            if (!allow_overwrite && file.Exists) {
                RallazoLogger.LogError(string.Format(RallazoStrings.PageAcquisition_SaveToFile_OverwriteError, file.FullName), LogLevel.Basic, false);
                return false;
            }

            try {
                // FIT files go through the image's own Save; other formats are rendered to a
                // bitmap and written with a WPF encoder.
                if (encoding_format == EnumFileEncodingFormat.FIT) {
                    return image.Save(file, false, false);

                } else {
                    var encoder = encoding_format.GetBitmapEncoder();
                    // When the format has no encoder nothing is written and the method still
                    // returns true.
                    if (encoder is not null) {
                        // Compute Bitmap
                        WriteableBitmap wb = null;
                        // Passing a null bitmap asks ComputeBitmap for a new one, independent of
                        // the displayed bitmap.
                        image.ComputeBitmap(wb, out wb);

                        // Add image frame
                        encoder.Frames.Add(BitmapFrame.Create(wb));

                        // Save to file
                        using (var stream = System.IO.File.Open(filename, System.IO.FileMode.Create)) {
                            encoder.Save(stream);
                        }
                    }
                }

            } catch (Exception ex) {
                // Any exception is shown to the user and reported as failure.
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Public access to the fit actions for code outside this control.
        /// </summary>
        public void Fit(bool only_width)
        {
            if (only_width)
                this.ucZoom_OnFitWidth(this, null);
            else
                this.ucZoom_OnFitToScreen(this, null);
        }
        /// <summary>
        /// Public access to the auto threshold; passes null arguments, which the handler does not
        /// read.
        /// </summary>
        public void ThresholdAuto()
        {
            this.uc_threshold_OnThresholdAuto(this, null);
        }
        #region MENU
        private void button_fitAuto_Click(object sender, RoutedEventArgs e)
        {
            // Fit runs before the threshold so both use the newly shown image.
            this.ucZoom_OnFitToScreen(sender, e);
            this.uc_threshold_OnThresholdAuto(sender, e);
        }
        private void menu_stats_Uncheck(object sender, RoutedEventArgs e)
        {
            IRallazoWorkingTools _wt;
            // Looks the stats tool up by its localized tool name and deactivates it if registered.
            if (GetTool(RallazoStrings.UCWTStats_toolName, out _wt))
            {
                _wt.OnDesactivated(this, null);
            }
        }
        private void menu_fit(object sender, RoutedEventArgs e)
        {
            // Zooms to the selection in screen coordinates, then re-aligns the profile.
            this.uc_image.FitToArea(m_toolFree.GetSelectionArea());
            uc_image_OnMoved(this, e);
        }
        private void menu_thresholdAuto(object sender, RoutedEventArgs e)
        {
            RallazoThreshold newThreshold = new RallazoThreshold();
            // Unlike the auto threshold button, this always uses the free selection, whatever the
            // process type.
            newThreshold.Compute(this.CurrentImage, this.m_toolFree.GetReversedSelectionArea(), 0.005);
            this.uc_threshold.Threshold = newThreshold;
            this.ApplyThreshold();
        }
        private void menu_stats_Click(object sender, RoutedEventArgs e)
        {
            Window win = new Window();
            UserControl_ImageStatistics ucStats = new UserControl_ImageStatistics();

            win.Content = ucStats;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.SizeToContent = SizeToContent.WidthAndHeight;
            win.ResizeMode = ResizeMode.NoResize;
            win.Title = "Stats";
            // The window is owned by the one hosting this control; Left and Top take the mouse
            // position relative to this control.
            win.Owner = Window.GetWindow(this);
            //set position
            Point pt = Mouse.GetPosition(this);
            win.Left = pt.X;
            win.Top = pt.Y;
            win.Show();

            // Statistics are computed after the window is shown, over the selection in image
            // coordinates.
            ucStats.ComputeFromImage(this.CurrentImage, this.m_toolFree.GetReversedSelectionArea());
        }
        private void menu_removeSelection(object sender, RoutedEventArgs e)
        {
            // Clears the free selection through its own tool.
            this.m_toolFree.Deselect();
        }
        private void menu_fwhm_Click(object sender, RoutedEventArgs e)
        {
            Window win = new Window();
            UserControl_ImageFWHM ucFWHM = new UserControl_ImageFWHM();

            win.Content = ucFWHM;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.SizeToContent = SizeToContent.WidthAndHeight;
            win.ResizeMode = ResizeMode.NoResize;
            win.Title = "Full width half median";
            win.Owner = Window.GetWindow(this);
            //set position
            Point pt = Mouse.GetPosition(this);
            win.Left = pt.X;
            win.Top = pt.Y;
            win.Show();

            // The measurement runs over the selection in image coordinates and is passed to the
            // window after it is shown.
            RallazoFWHM fwhm = new RallazoFWHM();
            fwhm.Compute(this.CurrentImage, this.m_toolFree.GetReversedSelectionArea());
            ucFWHM.SetFWHMValues(fwhm);
        }

        private void menu_cropArea_Click(object sender, RoutedEventArgs e)
        {
            CameraParams camParams = RallazoRunningContext.Instance.PARAMS_CAMERA;
            RallazoDevice_Camera camera = RallazoDeviceContext.Instance.Camera;

            // The selection in image coordinates is scaled to sensor pixels by the binning
            // factors.
            RallazoAreaInt area = this.m_toolFree.GetReversedSelectionArea();

            //Apply binning correction
            area.Left *= camParams.Binning_Col;
            area.Right *= camParams.Binning_Col;

            area.Top *= camParams.Binning_Row;
            area.Bottom *= camParams.Binning_Row;

            //Update crop parameters
            camera.Crop.StartX = area.Left;
            camera.Crop.StartY = area.Top;
            camera.Crop.Width = area.Width;
            camera.Crop.Height = area.Height;

            // The camera is told that its crop changed once all four values are set.
            camera.NotifyCropingChanged();
        }
        /// <summary>
        /// When true, each new image is fitted to screen and auto-thresholded by the CurrentImage
        /// setter.
        /// </summary>
        private bool m_isAutoActive;
        private void button_fitAuto_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Right-click toggles auto mode; the button turns dark gray with white text while it
            // is on and takes the load button's colors when off.
            this.m_isAutoActive = !this.m_isAutoActive;

            button_fitAuto.Background = !this.m_isAutoActive ? button_loadFile.Background : Brushes.DarkGray;
            button_fitAuto.Foreground = !this.m_isAutoActive ? button_loadFile.Foreground : Brushes.White;
        }

        private void Uc_image_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A right double click runs the auto threshold and is marked handled so it goes no
            // further.
            if (e.ChangedButton == MouseButton.Right)
            {
                uc_threshold_OnThresholdAuto(sender, e);
                e.Handled = true;
            }
        }

        private void Uc_image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the profile row so it never exceeds the row above minus the splitter and one
            // pixel.
            this.Row_Profil.MaxHeight = row_1.ActualHeight - this.gridsplitter_profil.ActualHeight - 1;
        }
        #endregion


    }
}
