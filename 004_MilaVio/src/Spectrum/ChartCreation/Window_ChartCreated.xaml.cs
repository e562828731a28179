/*
 * Shows where an exported chart was written, in up to three formats (PNG, PDF and SVG), and lets
 * the user open each file or the folder holding them. SetData records the given paths, sizes a row
 * for each file provided and collapses the rows of the missing ones, so their open buttons stay
 * out of view. Opening is handed to the shell helper for files and to Explorer for the folder.
 */
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace MilaVio.Spectrum.ChartCreation
{
    /// <summary>
    /// Logique d'interaction pour Window_ChartCreated.xaml
    /// </summary>
    public partial class Window_ChartCreated : Window
    {
        //===============================================
        //= Internal variables

        private DirectoryInfo Directory { get; set; }

        private FileInfo FileInfo_PNG { get; set; }

        private FileInfo FileInfo_PDF { get; set; }
        
        private FileInfo FileInfo_SVG { get; set; }

        //===============================================
        //= Class

        public Window_ChartCreated()
        {
            InitializeComponent();
            LoadStrings();
        }

        private void LoadStrings()
        {
            this.Title = RallazoStrings.WinSpectrumChartCreated_Title;
            label_folder_label.Content = RallazoStrings.WinSpectrumChartCreated_folder;

            label_png_label.Content = "PNG " + RallazoStrings.WinSpectrumChartCreated_chart;
            label_pdf_label.Content = "PDF " + RallazoStrings.WinSpectrumChartCreated_chart;
            label_svg_label.Content = "SVG " + RallazoStrings.WinSpectrumChartCreated_chart;

            button_openfolder.Content = RallazoStrings.Tools_UCLogViewer_button_openLog;
            button_open_png.Content = RallazoStrings.Tools_UCLogViewer_button_openLog;
            button_open_pdf.Content = RallazoStrings.Tools_UCLogViewer_button_openLog;
            button_open_svg.Content = RallazoStrings.Tools_UCLogViewer_button_openLog;
        }

        /// <summary>
        /// A null or empty path leaves that format's earlier value in place, so calling SetData
        /// again without a format keeps the file from the previous call.
        /// </summary>
        public void SetData(string file_png, string file_pdf, string file_svg)
        {
            if (file_png != null && file_png.Length > 0)
            {
                this.FileInfo_PNG = new FileInfo(file_png);
            }

            if (file_pdf != null && file_pdf.Length > 0)
            {
                this.FileInfo_PDF = new FileInfo(file_pdf);
            }

            if (file_svg != null && file_svg.Length > 0)
            {
                this.FileInfo_SVG = new FileInfo(file_svg);
            }

            if (this.FileInfo_PNG != null)
            {
                label_file_png.Content = this.FileInfo_PNG.Name;

                // The folder shown is that of the last file given, in PNG, PDF, SVG order. With
                // PNG and SVG given, the SVG folder wins, which matters only when the files sit in
                // different folders.
                this.Directory = this.FileInfo_PNG.Directory;

                row_png.Height = GridLength.Auto;
            }
            else
            {
                // A zero-height row hides the label and open button of a format that was not
                // provided.
                row_png.Height = new GridLength(0);
            }

            if (this.FileInfo_PDF != null)
            {
                label_file_pdf.Content = this.FileInfo_PDF.Name;

                this.Directory = this.FileInfo_PDF.Directory;

                row_pdf.Height = GridLength.Auto;
            }
            else
            {
                row_pdf.Height = new GridLength(0);
            }

            if (this.FileInfo_SVG != null)
            {
                label_file_svg.Content = this.FileInfo_SVG.Name;

                this.Directory = this.FileInfo_SVG.Directory;

                row_svg.Height = GridLength.Auto;
            }
            else
            {
                row_svg.Height = new GridLength(0);
            }

            // With no file at all, the folder label keeps its content from the XAML.
            if (this.Directory != null)
            {
                label_folder.Content = this.Directory.FullName;
            }
        }

        private void button_openfolder_Click(object sender, RoutedEventArgs e)
        {
            if (this.Directory == null)
            {
                return;
            }

            // The path is quoted so that Explorer receives a folder name containing spaces as one
            // argument.
            Process.Start("explorer", "\"" + Directory.FullName + "\"");
        }

        private void button_open_png_Click(object sender, RoutedEventArgs e)
        {
            OpenFile(FileInfo_PNG.FullName);
        }

        private void button_open_pdf_Click(object sender, RoutedEventArgs e)
        {
            OpenFile(FileInfo_PDF.FullName);
        }

        private void button_open_svg_Click(object sender, RoutedEventArgs e)
        {
            OpenFile(FileInfo_SVG.FullName);
        }

        /// <summary>
        /// All three file buttons go through here, leaving the choice of application to the shell
        /// helper.
        /// </summary>
        private void OpenFile(string file)
        {
            RallazoUiTools.ShellOpenFile(file);
        }
    }
}
