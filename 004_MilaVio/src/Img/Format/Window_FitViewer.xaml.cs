/*
 * A window for browsing FITS files, opened from a file dialog or a drag-drop. Loading a file lists
 * every HDU header in a combo box. Choosing an entry shows its keywords and a view picked by type:
 * an image workshop for 2D images, a profile for single-row images, a table editor for binary
 * tables, or an empty element. The HDU number travels inside the combo entry's text ("#n ...") and
 * is parsed back when the entry is chosen, so the text format and the parse must stay in step.
 * Window size and state are written to config, and closing only hides the window unless
 * CanCloseWindow is set.
 */
using FITS;
using FITS.BinTable;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using MilaVio.Img.WorkingTools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Img.Format;
using MilaVio.Common.Units;

namespace MilaVio.Img.Format
{
    /// <summary>
    /// Interaction logic for Window_FitViewer.xaml
    /// </summary>
    public partial class Window_FitViewer : Window
    {
        /// <summary>
        /// While false, a close request only hides the window, so the same instance can be shown
        /// again. It must be set to true before the window can really close.
        /// </summary>
        public bool CanCloseWindow = false;

        /// <summary>
        /// Stays empty until LoadFile runs. AddSpectrum treats empty as "nothing loaded yet".
        /// </summary>
        string m_filename = "";

        public Window_FitViewer()
        {
            InitializeComponent();
            LoadStrings();

            // Only positive saved sizes are applied, so an unset value of 0 keeps the size from
            // the XAML.
            if (RallazoConfig.INSTANCE.WindowsFitViewer_Width > 0)
            {
                Width = RallazoConfig.INSTANCE.WindowsFitViewer_Width;
            }

            if (RallazoConfig.INSTANCE.WindowsFitViewer_Height > 0)
            {
                Height = RallazoConfig.INSTANCE.WindowsFitViewer_Height;
            }

            this.WindowState = RallazoConfig.INSTANCE.WindowsFitViewer_WinState;
        }

        private void LoadStrings()
        {
            this.Title = RallazoStrings.Wnd_FitViewer_title;
            button_load.Content = RallazoStrings.Wnd_FitViewer_buttonLoad;
            label_filename.Content = RallazoStrings.Wnd_FitViewer_labelFilename;
            groupbox_fit_header.Header = RallazoStrings.Wnd_FitViewer_expanderHeader;

            // The header panel starts visible, so the button's first label offers to hide it.
            button_show_header.Content = RallazoStrings.FitViewer_HideHeader;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!CanCloseWindow)
            {
                // Cancelling the close keeps the window object alive, and hiding it makes the
                // close look normal to the user.
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }

        private void ucViewer_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // When several files are dropped, only the first is loaded and the rest are
                // ignored.
                string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (filenames.Length == 0)
                    return;

                LoadFile(filenames[0]);
            }
        }

        private void button_load_Click(object sender, RoutedEventArgs e)
        {
            FileInfo f;
            // The dialog opens in the current session folder. A false result, such as a cancelled
            // dialog, leaves the current file in place.
            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_ImagesAll, false, RallazoRunningContext.Instance.Session.Folder.FullName, out f))
                return;
            LoadFile(f.FullName);
        }

        public bool LoadFile(string filename)
        {
            try
            {
                FileInfo fi = new FileInfo(filename);
                textbox_filename.Text = fi.FullName;
                textbox_filename.Focus();
                // With the caret at the end, the file name stays in view when the path is longer
                // than the box.
                textbox_filename.CaretIndex = textbox_filename.Text.Length;

                List<FitsHeader> headers;
                // A failed header read is only logged here, and the method goes on with whatever
                // headers holds.
                if (!FitsReader.LoadHeaders(filename, out headers))
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.WndFitViewer_LoadHeaderError, filename));
                }

                // The old HDU entries are cleared before the new list is built, so entries from
                // two files never mix.
                combobox_hdu.Items.Clear();
                m_filename = filename;

                // The 1-based HDU number goes into each description and is raised once per header.
                int i = 1;
                foreach (var row in headers)
                {
                    string order = "";
                    FitsKey key;


                    // The ORDER keyword's value is used when present. Otherwise only the first HDU
                    // gets the label PRIMARY, and the others get an empty label.
                    if (row.GetKey("ORDER", out key))
                    {
                        order = key.GetValueString();
                    }
                    else
                    {
                        if (i == 1)
                        {
                            order = "PRIMARY";
                        }
                    }


                    // "Image" is the default when XTENSION is absent, which is the case for a
                    // primary HDU.
                    string xtension = "Image";
                    if (row.GetKey("XTENSION", out key))
                    {
                        xtension = key.KEYVAL_STR;
                    }

                    string naxis_desc = "";
                    int naxis = 0;
                    if (row.GetKey("NAXIS", out key))
                    {
                        naxis = key.KEYVAL_INT;
                    }
                    // For example, NAXIS=2, NAXIS1=1024 and NAXIS2=768 give "1024 x 768". An axis
                    // whose key is missing is skipped.
                    for (int iNAXIS = 1; iNAXIS <= naxis; iNAXIS++)
                    {
                        string naxisIDX = "NAXIS" + iNAXIS.ToString();
                        if (row.GetKey(naxisIDX, out key))
                        {
                            naxis_desc += key.KEYVAL_INT.ToString();
                            if (iNAXIS < naxis)
                            {
                                naxis_desc += " x ";
                            }
                        }
                    }
                    // This gives, for example, "#1 PRIMARY Image 1024 x 768". The number between
                    // '#' and the first space is parsed again in combobox_hdu_SelectionChanged.
                    string hduDesc = $"#{i++} {order} {xtension} {naxis_desc}";

                    // The header is kept as the item's DataContext so the selection handler can
                    // read it back.
                    combobox_hdu.Items.Add(new ComboBoxItem() { 
                        DataContext = row, 
                        Content = hduDesc
                    });
                }

                // If i is above 1, at least one HDU was listed. Selecting it fires the selection
                // handler, which builds the view.
                if (i > 1)
                {
                    // Active la première selection
                    combobox_hdu.SelectedIndex = 0;
                }

                // True means no exception was thrown.
                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged together with the file name, and false is returned.
                RallazoLogger.LogError(string.Format(RallazoStrings.WndFitViewer_LoadFile_Error, filename, e.Message), LogLevel.Basic, true);
            }
            return false;
        }

        /// <summary>
        /// The window is shown only when the name is not null, the file exists and LoadFile
        /// succeeds. Otherwise it returns false and nothing is shown.
        /// </summary>
        public bool Show(string filename)
        {
            if (filename == null)
                return false;
            if (!File.Exists(filename))
                return false;

            if (!LoadFile(filename))
                return false;

            Show();

            return true;
        }

        public bool AddSpectrum(string filename)
        {
            // With nothing loaded yet, the file opens as a new view instead of being added to a
            // profile.
            if(m_filename.Length == 0)
            {
                return Show(filename);
            }

            var ucProfil = contentcontrol_imgView.Content as UserControl_WorkshopProfil;
            // This returns false when the current view is an image, a table or empty, because only
            // a profile view can take extra curves.
            if (ucProfil == null)
                return false;

            return  ucProfil.AddProfil(filename);
        }

        public void AddSpectrum(RallazoImageProcess spectrum, int brush_id, string legend)
        {
            var ucProfil = contentcontrol_imgView.Content as UserControl_WorkshopProfil;
            // Does nothing unless a profile view is showing.
            if (ucProfil == null)
                return;

            ucProfil.AddSpectrum(spectrum, brush_id, legend, EAduUnit.Unknown, true);
        }

        private void Window_LocationChanged_1(object sender, EventArgs e)
        {
            // The position is saved on every move, cut to whole pixels.
            RallazoConfig.INSTANCE.WindowsFitViewer_Left = (int)this.Left;
            RallazoConfig.INSTANCE.WindowsFitViewer_Top = (int)this.Top;
        }

        private void Window_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            RallazoConfig.INSTANCE.WindowsFitViewer_Width = (int)this.Width;
            RallazoConfig.INSTANCE.WindowsFitViewer_Height = (int)this.Height;
            // The state is saved with the size, so a maximised window reopens maximised.
            RallazoConfig.INSTANCE.WindowsFitViewer_WinState = this.WindowState;
        }

        private void combobox_hdu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only the file name is used, as the label of a profile curve.
                FileInfo fi = new FileInfo(m_filename);
                ComboBoxItem cbi = combobox_hdu.SelectedItem as ComboBoxItem;
                // A null selection, for example after the item list is cleared, leaves the current
                // view in place.
                if (cbi == null)
                    return;

                string name = (string)cbi.Content;
                // For "#3 PRIMARY Image", the first space is at index 2, so Substring(1, 1) gives
                // "3".
                int iHdu = int.Parse(name.Substring(1, name.IndexOf(' ') - 1));

                FitsHeader fitHeader = cbi.DataContext as FitsHeader;
                // The header panel is updated before the view is built, whatever the HDU type.
                this.ucHeader.FIT_HEADER = fitHeader;

                UIElement ucMainImg;

                if (fitHeader.IsHduTypeImage())
                {
                    RallazoImageProcess img = new RallazoImageProcess();
                    if (img.Load(m_filename, iHdu, true))
                    {
                        // A height above 1 gets the image workshop, a height of exactly 1 gets a
                        // 1D profile, and anything else gets an empty element.
                        if (img.Height > 1)
                        {
                            UserControl_WorkshopImage ucImg = new UserControl_WorkshopImage() { AllowDrop = true };
                            ucMainImg = ucImg;

                            UserControlWT_Stats wtStats = new UserControlWT_Stats();
                            UserControlWT_FWHM wtFwhm = new UserControlWT_FWHM();
                            UserControlWT_Operation wtCalc = new UserControlWT_Operation(ucImg);
                            UserControlWT_Histogram wtHisto = new UserControlWT_Histogram();
                            UCWT_CmosHistogram wtCmosHisto = new UCWT_CmosHistogram();

                            ucImg.AddTools(wtStats, false, false, false);
                            ucImg.AddTools(wtFwhm, false, false, false);
                            ucImg.AddTools(wtCalc, false, false, false);
                            ucImg.AddTools(wtHisto, false, false, false);
                            ucImg.AddTools(wtCmosHisto, false, false, false);

                            RallazoImageAcq imgAcq = img.GetImageAcq();
                            ucImg.SetCurrentImage(imgAcq);

                            // These two tools are removed after the image is set, so they are
                            // absent from this viewer.
                            ucImg.RemoveTools(UserControlWT_Polarimetry.ToolName);
                            ucImg.RemoveTools(UserControlWT_ExtractionAreas.ToolName);
                        }
                        else if (img.Height == 1)
                        {
                            var ucProfil = new UserControl_WorkshopProfil() { AllowDrop = true };
                            ucMainImg = ucProfil;

                            // The single row becomes curve 0, labelled with the file name, in
                            // unknown ADU units.
                            ucProfil.SetCurve(0, img, fi.Name, EAduUnit.Unknown);
                        }
                        else
                        {
                            // A plain UIElement serves as an empty view, so the Drop hook and the
                            // assignment below work the same on every path.
                            ucMainImg = new UIElement();
                        }
                    }
                    else
                    {
                        ucMainImg = new UIElement();
                    }
                }
                else if (fitHeader.IsExtensionBinTable())
                {
                    FitsHeader fitHeaderBin;
                    FitsDataBinTable binTable;

                    // Only a successful table load shows the editor. The editor gets the header
                    // from the combo entry, and the header read here is not used.
                    if (FitsDataBinTable.Load(m_filename, iHdu, out fitHeaderBin, out binTable))
                    {
                        UserControl_FitsDataBinTableEditor ucBinTable = new UserControl_FitsDataBinTableEditor();
                        ucBinTable.SetFitHDU(fitHeader, binTable);
                        ucMainImg = ucBinTable;
                    }
                    else
                    {
                        ucMainImg = new UIElement();
                    }
                }
                else
                {
                    ucMainImg = new UIElement();
                }

                // Each new view gets the drop handler, so a file dropped on the view loads in its
                // place. Only views with AllowDrop set raise Drop.
                ucMainImg.Drop += new DragEventHandler(this.ucViewer_Drop);
                this.contentcontrol_imgView.Content = ucMainImg;
            }
            catch (Exception ex)
            {
                // If building the view fails, the error is logged and the previous view stays in
                // place.
                RallazoLogger.LogError(string.Format(RallazoStrings.WndFitViewer_LoadFile_Error, m_filename, ex.Message), LogLevel.Basic, true);
            }

        }

        private void Button_show_header_Click(object sender, RoutedEventArgs e)
        {
            // Collapsed, unlike Hidden, gives the header panel's layout space back to the view.
            if (groupbox_fit_header.Visibility == Visibility.Visible)
            {
                button_show_header.Content = RallazoStrings.FitViewer_ShowHeader;
                groupbox_fit_header.Visibility = Visibility.Collapsed;
            }
            else
            {
                button_show_header.Content = RallazoStrings.FitViewer_HideHeader;
                groupbox_fit_header.Visibility = Visibility.Visible;
            }
        }
    }
}
