/*
 * Displays the echelle result of an observation: a list with one small chart per spectral order, a
 * chart of the merged spectrum, and buttons to zoom, view and export the orders. SetContext stores
 * the UI context in the shared UcCommons and calls Refresh. Refresh rebuilds the list from the
 * Object1 entry of the process results, loading the final echelle image from file first when that
 * entry is missing. Each order widget raises events that change the list selection or open a
 * larger view. The export and graph handlers read that selection together with the "All" radio
 * button. A single order is written as one FITS or DAT file, and several orders are packed into
 * one archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum;
using MilaVio.Spectrum.ChartCreation;

namespace MilaVio.Observation.Output
{
    /// <summary>
    /// Logique d'interaction pour UC_Output_eShel.xaml
    /// </summary>
    public partial class UC_Output_eShel : UserControl, IUiObsCommons
    {
        /// <summary>
        /// A single chart control shared by ShowGraph and button_create_graph_Click; every use sets
        /// its context again, so it always holds the last order passed to it.
        /// </summary>
        private MilaVio.Spectrum.ChartCreation.UC_ExportSpectrum ucGraph = new MilaVio.Spectrum.ChartCreation.UC_ExportSpectrum();


        #region Variables
        private UcCommons m_commons;
        public UcCommons Commons {
            get { return m_commons; }
            // Only the Viewer is copied from the assigned object into the existing m_commons, so
            // its UiContext and accessibility callback are kept.
            set { m_commons.Viewer = value.Viewer; }
        }

        /// <summary> 
        /// Observation process used to build this element 
        /// </summary>
        private ObsProcess_eShel Process { get { return Commons.UiContext.Observation?.Process as ObsProcess_eShel; } }

        /// <summary>
        /// Null when there is no observation, when the process is not an ObsProcess_eShel, or when
        /// its results are not ProcessResults_Echelle; Refresh checks this before any other access.
        /// </summary>
        private ProcessResults_Echelle Results { get { return Process?.Results as ProcessResults_Echelle; } }
        #endregion

        #region Constructor
        public UC_Output_eShel()
        {
            // m_commons receives OnObservationAccessibilityChanged as its callback.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();

            // Runs after InitializeComponent because the named buttons exist only once the XAML
            // has been loaded.
            LoadStrings();
        }

        private void LoadStrings()
        {
            button_export_fits.Content = RallazoStrings.UC_Output_eShel_Export_FITS;
            button_export_dat.Content = RallazoStrings.UC_Output_eShel_Export_DAT;

            button_horizontal_zoom_less.Content = RallazoStrings.UC_Output_eShel_Zoom_H_Less;
            button_horizontal_zoom_plus.Content = RallazoStrings.UC_Output_eShel_Zoom_H_Plus;
            button_vertical_zoom_less.Content = RallazoStrings.UC_Output_eShel_Zoom_V_Less;
            button_vertical_zoom_plus.Content = RallazoStrings.UC_Output_eShel_Zoom_V_Plus;

            button_show_graph.Content = RallazoStrings.UC_Output_eShel_ShowGraph;
            button_create_graph.Content = RallazoStrings.UC_Output_eShel_CreateGraph;
        }
        #endregion


        #region Set Context & Refresh
        public void SetContext(UiContext_Observation UiContext, object data)
        {
            // The Commons getter returns m_commons, so this stores the context on the shared
            // instance that Process and Results read from.
            Commons.UiContext = UiContext;
            Refresh();
        }


        public void Refresh()
        {
            // The list is cleared first, so it stays empty on every early return below.
            listview_orders.Items.Clear();

            if (Results == null)
            {
                label_title.Content = "";
                return;
            }

            if (!Results.DicBasketOrderSpectrum.ContainsKey(BasketId.Object1)) // If echelle is on standard star, there is no result in RallazoResult, only in file
            {
                // Loads the final echelle Object image into the process, which is expected to add
                // the Object1 entry; if the entry is still absent, the title is cleared and the
                // list stays empty.
                ProcessExecContext context = ProcessExecContext.GetContext(ERallazoProcessStep.echelleFinal, EnumRallazoImageClass.Object, -1);
                Process.LoadProcessedImage(context, true);

                if (!Results.DicBasketOrderSpectrum.ContainsKey(BasketId.Object1))// Find on file
                {
                    label_title.Content = "";
                    return;
                }
            }

            // The title shows the first and last key in dictionary order as the range, e.g. keys
            // 30..55 give 30 and 55 in the formatted title.
            List<int> orders = Results.DicBasketOrderSpectrum[BasketId.Object1].Keys.ToList();
            label_title.Content = string.Format(RallazoStrings.Output_Echelle_Title, Commons.UiContext.Observation.Name, orders[0], orders.Last());

            // The list shows orders from the last key down to the first, e.g. keys [30, 31, 32]
            // produce items 32, 31, 30.
            orders.Reverse();

            foreach (int order in orders)
            {
                if (Results.DicBasketOrderSpectrum[BasketId.Object1].ContainsKey(order))
                {
                    // Each order gets its own overview widget, wired to the handlers below and
                    // filled with that order's spectrum.
                    UC_Result_Order_Overview uc = new UC_Result_Order_Overview();
                    uc.Click += UcResultOrderOverview_Clicked;
                    uc.Select += UcResultOrderOverview_Selected;
                    uc.RangeSelection += UcResultOrderOverview_RangeSelection;
                    uc.MouseLeftButtonDoubleClick += UcResultOrderOverview_MouseLeftButtonDoubleClicked;
                    uc.MouseRightButtonDoubleClick += UcResultOrderOverview_MouseRightButtonDoubleClicked;

                    uc.SetSource(order, Results.DicBasketOrderSpectrum[BasketId.Object1][order]);
                    uc.OxyplotModel.SetHorizontalAxisLegend(null, null);
                    uc.OxyplotModel.SetVerticalAxisLegend(null, null);

                    // The handlers below cast every list item to ListBoxItem and its Content to
                    // UC_Result_Order_Overview, so items must be added only in this form.
                    ListBoxItem item = new ListBoxItem() { Content = uc };
                    listview_orders.Items.Add(item);
                }
            }

            // Merged spectrum
            string spectrum_filename = Process.GetFilename(BasketId.Object1, ERallazoProcessStep.echelleFinal);

            // The merged chart is updated only when the final file exists and loads; otherwise
            // uc_merged_graph keeps whatever it showed before.
            if (new FileInfo(spectrum_filename).Exists)
            {
                RallazoImageProcess image = new RallazoImageProcess();

                if (image.Load(spectrum_filename))
                {
                    uc_merged_graph.SetContext(Commons.UiContext.Observation, image, -1);
                }
            }
        }
        #endregion


        #region Results Orderoverview events
        /// <summary>
        /// Works as a single-selection toggle: the clicked order is flipped and every other item is
        /// deselected, e.g. with 32 selected, clicking 32 leaves nothing selected and clicking 31
        /// leaves only 31 selected.
        /// </summary>
        private void UcResultOrderOverview_Clicked(object sender, EventArgs e)
        {
            UC_Result_Order_Overview s = sender as UC_Result_Order_Overview;
            if (s == null) return;

            for (int i = 0; i < listview_orders.Items.Count; i++)
            {
                ListBoxItem lbi = listview_orders.Items[i] as ListBoxItem;

                if ((lbi.Content as UC_Result_Order_Overview).Order == s.Order)
                {
                    lbi.IsSelected = !lbi.IsSelected;
                }
                else
                {
                    lbi.IsSelected = false;
                }
            }
        }


        private void UcResultOrderOverview_RangeSelection(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Flips only the matching item and leaves the others untouched, so repeated use builds or
        /// shrinks a multi-selection.
        /// </summary>
        private void UcResultOrderOverview_Selected(object sender, EventArgs e)
        {
            UC_Result_Order_Overview s = sender as UC_Result_Order_Overview;
            if (s == null) return;

            for (int i = 0; i < listview_orders.Items.Count; i++)
            {
                ListBoxItem lbi = listview_orders.Items[i] as ListBoxItem;

                if ((lbi.Content as UC_Result_Order_Overview).Order == s.Order)
                {
                    lbi.IsSelected = !lbi.IsSelected;
                }
            }
        }


        /// <summary>
        /// Opens the order in the shared ucGraph inside the viewer.
        /// </summary>
        private void UcResultOrderOverview_MouseLeftButtonDoubleClicked(object sender, EventArgs e)
        {
            UC_Result_Order_Overview s = sender as UC_Result_Order_Overview;

            // Show selected Order at more larger size
            ShowGraph(s);
        }


        /// <summary>
        /// Clears the 1D display before adding this order, so it shows only this spectrum, labelled
        /// with the observation name and order number, then fits both axes to the screen.
        /// </summary>
        private void UcResultOrderOverview_MouseRightButtonDoubleClicked(object sender, EventArgs e)
        {
            UC_Result_Order_Overview s = sender as UC_Result_Order_Overview;
            RallazoImageProcess spectrum = s.Spectrum;

            // Show row spectrum in free desk
            RallazoRunningContext.Instance.IMAGE_DP_1D.RemoveAll();
            Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_DP_1D, string.Format(RallazoStrings.FreeDesk_Result, Commons.UiContext.Observation.Name));
            RallazoRunningContext.Instance.IMAGE_DP_1D.AddSpectrum(spectrum, 0, string.Format("{0} Order {1}", Commons.UiContext.Observation.Name, s.Order), EAduUnit.Unknown, true);
            RallazoRunningContext.Instance.IMAGE_DP_1D.uc_display_curve.FitToScreen(true, true);
        }
        #endregion

        #region IObsCommons
        /// <summary>
        /// Only queues an empty action on the dispatcher once the control is initialized; no
        /// control state is changed here.
        /// </summary>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (IsInitialized)
            {
                Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { }));
            }
        }
        #endregion



        /// <summary>
        /// With "All" checked every listed order is exported; otherwise only the selected ones are.
        /// </summary>
        private void Button_export_fits_Click(object sender, RoutedEventArgs e)
        {
            if (radiobutton_All.IsChecked.Value)
            {
                Export_fits(true);
            }
            else
            {
                Export_fits(false);
            }
        }


        /// <summary>
        /// Ask for a destination, call export of orders 
        /// </summary>
        /// <param name="all_order"></param>
        private void Export_fits(bool all_order)
        {
            RallazoObservation observation = Commons.UiContext.Observation;

            // get selected order
            List<int> selectedOrders = new List<int>();

            foreach (ListBoxItem lbi in listview_orders.Items)
            {
                if (all_order || lbi.IsSelected)
                {
                    selectedOrders.Add((lbi.Content as UC_Result_Order_Overview).Order);
                }
            }

            // With one order, its echelleFinal file is copied to the name returned by
            // GetBessFilename, with the BSS_ORD header key set to the returned order value; no
            // dialog is shown and a missing source file is only logged.
            if (selectedOrders.Count == 1) // exactly one, export to FITS file
            {
                int order = selectedOrders[0];

                string fileOrder = observation.Process.GetFilename(BasketId.Object1, ERallazoProcessStep.echelleFinal, order:order);

                if (!File.Exists(fileOrder))
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.FileNotExist, fileOrder));
                    return;
                }

                string bessName, bessOrder;
                Process.GetBessFilename(order, out bessName, out bessOrder);

                RallazoImageProcess loader = new RallazoImageProcess();
                loader.Load(fileOrder, true);

                loader.m_header.SetKey("BSS_ORD", bessOrder);
                loader.Save(bessName, true, false);
            }
            else // exports all order
            {
                // If no one selected
                if (selectedOrders.Count == 0)
                {
                    // When nothing is selected, this falls back to every key in the results rather
                    // than to the listed items.
                    selectedOrders = Results.DicBasketOrderSpectrum[BasketId.Object1].Keys.ToList();
                    if (selectedOrders.Count == 0)
                    {
                        RallazoLogger.LogError("No file from the observation process");
                        return;
                    }
                }

                // Find destination
                FileInfo fi;
                try
                {
                    FileInfo fi_ref = Process.FindFinalFile();

                    // Proposed archive name: the final file's folder plus its name with spaces
                    // turned into hyphens and the extension removed, e.g. "C:\obs\my star.fits"
                    // becomes "C:\obs\my-star".
                    string seed = fi_ref.DirectoryName + "\\" + fi_ref.Name.Replace(' ', '-');
                    seed = seed.Substring(0, seed.LastIndexOf('.'));

                    // False means the dialog was cancelled, and nothing is exported.
                    if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_Archives, true, seed, out fi))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while finding the final file or building the name, such as a
                    // name without a '.', which makes Substring throw, is logged and stops the
                    // export.
                    RallazoLogger.LogError("Error while selecting final file: " + ex.Message);
                    return;
                }

                // final export
                Process.ZipOrders(selectedOrders, fi.FullName, RallazoLogger.INSTANCE, true);
            }
        }

        private void Button_export_dat_Click(object sender, RoutedEventArgs e)
        {
            if (radiobutton_All.IsChecked.Value)
            {
                Export_dat(true);
            }
            else
            {
                Export_dat(false);
            }

        }

        /// <summary>
        /// Unlike Export_fits, the DAT data is written from the spectrum held by each overview
        /// widget and not from the order files on disk.
        /// </summary>
        private void Export_dat(bool all_order)
        {
            RallazoObservation observation = Commons.UiContext.Observation;


            // get selected order
            List<Tuple<int, UC_Result_Order_Overview>> selectedOrders = new List<Tuple<int, UC_Result_Order_Overview>>(listview_orders.Items.Count);

            foreach (ListBoxItem lbi in listview_orders.Items)
            {
                if (all_order || lbi.IsSelected)
                {
                    UC_Result_Order_Overview uc = lbi.Content as UC_Result_Order_Overview;
                    selectedOrders.Add(new Tuple<int, UC_Result_Order_Overview>(uc.Order, uc));
                }
            }

            if (selectedOrders.Count == 1) // exactly one
            {
                // Find destination
                string fileOrder = Process.GetFinalFilename(selectedOrders[0].Item1);
                // The dialog is proposed the order's final filename without its extension, e.g.
                // "...\star_32.fits" gives "...\star_32".
                fileOrder = fileOrder.Substring(0, fileOrder.LastIndexOf('.'));

                FileInfo fi;
                if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_DAT, true, fileOrder, out fi))
                {
                    return;
                }


                selectedOrders[0].Item2.Spectrum.WriteDatFile(fi);
            }
            else
            {
                // If no one selected
                if (selectedOrders.Count == 0)
                {
                    // The fallback for an empty selection uses every listed item, which, unlike
                    // Export_fits, comes from the list and not from the results dictionary.
                    foreach (ListBoxItem lbi in listview_orders.Items)
                    {
                        UC_Result_Order_Overview uc = lbi.Content as UC_Result_Order_Overview;
                        selectedOrders.Add(new Tuple<int, UC_Result_Order_Overview>(uc.Order, uc));
                    }

                    if (selectedOrders.Count == 0)
                    {
                        RallazoLogger.LogError("No file from the observation process.");
                        return;
                    }
                }

                // Find destination
                FileInfo fi;
                try
                {
                    FileInfo fiFinal = Process.FindFinalFile();

                    string chemin = fiFinal.DirectoryName + "\\" + fiFinal.Name.Replace(' ', '-');
                    chemin = chemin.Substring(0, chemin.LastIndexOf('.'));

                    if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_Archives, true, chemin, out fi))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError("Error while selecting final file: " + ex.Message);
                    return;
                }


                // final export
                List<Window_progressInfo.ToArchiveItem> files = new List<Window_progressInfo.ToArchiveItem>(selectedOrders.Count);

                // Collects the DAT files created here so they can be deleted once the archive is
                // built.
                List<FileInfo> filesTmp = new List<FileInfo>(selectedOrders.Count);
                foreach (Tuple<int, UC_Result_Order_Overview> order in selectedOrders)
                {
                    // Each DAT file is written beside the order's echelleFinal file with its
                    // extension replaced by ".dat", e.g. "...\obj_32.fits" gives "...\obj_32.dat".
                    string filename = observation.Process.GetFilename(BasketId.Object1, ERallazoProcessStep.echelleFinal, order: order.Item1);

                    FileInfo tmp = new FileInfo(filename.Substring(0, filename.LastIndexOf('.')) + ".dat");

                    // Only files that did not exist before writing are recorded for deletion, so a
                    // DAT file already on disk stays there afterwards.
                    if(!tmp.Exists )
                    {
                        filesTmp.Add(tmp);
                    }

                    // Write file
                    if (order.Item2.Spectrum.WriteDatFile(tmp))
                    {

                        // Only files that were written go into the archive, each stored under its
                        // bare file name.
                        files.Add(new Window_progressInfo.ToArchiveItem(tmp, tmp.Name));
                    }
                }

                // The archive is built before the cleanup loop, because that loop deletes the
                // files it packs.
                Window_progressInfo.ArchivateWindow(fi, files);

                // Remove tmp files
                foreach(FileInfo f in filesTmp)
                {
                    f.Delete();
                }
            }
        }




        /// <summary>
        /// Each click divides every thumbnail's rendered width by 1.1, e.g. 500 becomes about
        /// 454.5; the plus button multiplies by 1.1, so one click of each restores the size.
        /// </summary>
        private void Button_horizontal_zoom_less_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem item in listview_orders.Items)
            {
                var node = (UC_Result_Order_Overview)item.Content;
                node.Width = node.ActualWidth / 1.1;
            }

            // Asks for the control to be drawn again after the sizes change.
            this.InvalidateVisual();
        }

        private void Button_horizontal_zoom_plus_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem item in listview_orders.Items)
            {
                var node = (UC_Result_Order_Overview)item.Content;
                node.Width = node.ActualWidth * 1.1;
            }

            this.InvalidateVisual();
        }

        /// <summary>
        /// Same scaling as the horizontal buttons, applied to the rendered height.
        /// </summary>
        private void Button_vertical_zoom_less_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem item in listview_orders.Items)
            {
                var node = (UC_Result_Order_Overview)item.Content;
                node.Height = node.ActualHeight / 1.1;
            }

            this.InvalidateVisual();
        }

        private void Button_vertical_zoom_plus_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem item in listview_orders.Items)
            {
                var node = (UC_Result_Order_Overview)item.Content;
                node.Height = node.ActualHeight * 1.1;
            }

            this.InvalidateVisual();
        }


        /// <summary>
        /// Shows the first selected item in list order; if nothing is selected, the first item is
        /// shown, which is the last order key because of the reversal in Refresh.
        /// </summary>
        private void button_show_graph_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem item in listview_orders.Items)
            {
                if (item.IsSelected)
                {
                    UC_Result_Order_Overview uc = (UC_Result_Order_Overview)item.Content;
                    ShowGraph(uc);
                    return;
                }
            }

            if (listview_orders.Items.Count > 0)
            {
                UC_Result_Order_Overview uc = (UC_Result_Order_Overview)(listview_orders.Items[0] as ListBoxItem).Content;
                ShowGraph(uc);
            }
        }

        /// <summary>
        /// Puts the shared ucGraph in the viewer, titled with the observation name, and then points
        /// it at the order's spectrum.
        /// </summary>
        private void ShowGraph(UC_Result_Order_Overview uc)
        {
            Commons.Viewer.SetContent(ucGraph, string.Format(RallazoStrings.FreeDesk_Result, Commons.UiContext.Observation.Name));
            ucGraph.SetContext(Commons.UiContext.Observation, uc.Spectrum, uc.Order);
        }


        /// <summary>
        /// Reuses ucGraph for each target order, setting its context before every Export call so
        /// each export uses that order's spectrum; the viewer is not changed.
        /// </summary>
        private void button_create_graph_Click(object sender, RoutedEventArgs e)
        {
            bool all = radiobutton_All.IsChecked.Value;

            foreach (ListBoxItem item in listview_orders.Items)
            {
                if (all ||item.IsSelected)
                {
                    UC_Result_Order_Overview uc = (UC_Result_Order_Overview)item.Content;
                    ucGraph.SetContext(Commons.UiContext.Observation, uc.Spectrum, uc.Order);
                    ucGraph.Export(true);
                }
            }
        }


        /// <summary>
        /// The destination is chosen before the merged echelleFinal file is checked, so a missing
        /// or unloadable file ends the click with nothing written and nothing logged.
        /// </summary>
        private void button_export_full_fits_Click(object sender, RoutedEventArgs e)
        {
            FileInfo finalFile;
            string f = Process.GetFinalFilename();
            f = f.Substring(0, f.LastIndexOf('.'));

            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_FITS, true, f, out finalFile))
                return;


            string fileFinal = Process.GetFilename(BasketId.Object1, ERallazoProcessStep.echelleFinal);

            if (!new FileInfo(fileFinal).Exists)
                return;

            RallazoImageProcess loader = new RallazoImageProcess();

            if (!loader.Load(fileFinal))
                return;

            loader.Save(finalFile, true, false);
        }

        /// <summary>
        /// Same flow as the full FITS export, but the loaded merged spectrum is written as a DAT
        /// file.
        /// </summary>
        private void button_export_full_dat_Click(object sender, RoutedEventArgs e)
        {
            FileInfo finalFile;
            string f = Process.GetFinalFilename();
            f = f.Substring(0, f.LastIndexOf('.'));

            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_DAT, true, f, out finalFile))
                return;


            string fileFinal = Process.GetFilename(BasketId.Object1, ERallazoProcessStep.echelleFinal);

            if (!new FileInfo(fileFinal).Exists)
                return;

            RallazoImageProcess loader = new RallazoImageProcess();

            if (!loader.Load(fileFinal))
                return;

            loader.WriteDatFile(finalFile);
        }


        private void button_create_board_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
