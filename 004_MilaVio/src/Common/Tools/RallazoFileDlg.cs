/*
 * Wraps the WPF open and save dialogs, and a Windows Forms multi-select dialog, behind static
 * methods. Each returns true when the user confirms and passes the chosen path out as a FileInfo
 * or a string array. The Filter properties supply "description|pattern" strings, some of them
 * localized, that callers hand to these methods as the dialog filter. The public ShowDialog
 * overloads pick a title and a default extension, then route to LoadFile or SaveFile, which seed
 * the dialog's folder and file name from the default name. GetValidFileName stands apart and turns
 * any text into a usable file name.
 */
#region "using"

using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Controls;

using Microsoft.Win32;
using WinForms = System.Windows.Forms;

using MilaVio.Resources.Localization;

#endregion

namespace MilaVio.Common.Tools
{
    public class RallazoFileDlg
    {
		#region "Filters used for FileDialogs"

		public static string Filter_All
        {
            get { return RallazoStrings.FileFilter_All; }
        }

        public static string Filter_ImagesAll
        {
            get { return RallazoStrings.FileFilter_ImagesAll; }
        }

        public static string Filter_ImagesFIT_BMP_PNG
        {
            get { return RallazoStrings.FileFilter_ImagesFIT_BMP_PNG; }
        }

        public static string Filter_BMP
        {
            get { return "bmp (.bmp)|*.bmp"; }
        }

        public static string Filter_JPG
        {
            get { return "jpg (.jpg)|*.jpg"; }
        }

        public static string Filter_PNG
        {
            get { return "png (.png)|*.png"; }
        }

        public static string Filter_GIF
        {
            get { return "gif (.gif)|*.gif"; }
        }

        public static string Filter_PDF
        {
            get { return "pdf (.pdf)|*.pdf"; }
        }

        public static string Filter_SVG
        {
            get { return "svg (.svg)|*.svg"; }
        }

        public static string Filter_FITS
        {
            get { return RallazoStrings.FileFilter_FITS; }
        }

		public static string Filter_DAT
		{
			get { return "dat (.dat)|*.dat"; }
		}

		public static string Filter_FITSDAT
		{
			// This holds two description and pattern pairs in one filter; the first pattern lists
			// both extensions separated by semicolons, so a single entry shows .fit and .fits
			// files together.
			get { return "FITS files (*.fit, *.fits)|*.fits; *.fit;|DAT files (*.dat)|*.dat"; }
		}

		public static string Filter_TXT
        {
            get { return "txt (.txt)|*.txt"; }
        }
        public static string Filter_TXTAll
        {
            // Joining two filters with "|" gives the dialog two selectable entries, with text
            // files first.
            get { return Filter_TXT + "|" + Filter_All; }
        }

        public static string Filter_ODT
        {
            get { return "odt (.odt)|*.odt"; }
        }

        public static string Filter_Observation
        {
            get { return RallazoStrings.FileFilter_Observation; }
        }
        public static string Filter_Site
        {
            get { return RallazoStrings.FileFilter_Site; }
        }

        public static string Filter_Notes
        {
            get { return RallazoStrings.FileFilter_Notes; }
        }

        public static string Filter_CSV
        {
            get { return RallazoStrings.FileFilter_CSV; }
        }

        public static string FilterODS
        {
            get { return RallazoStrings.FileFilter_ODS; }
        }

        public static string Filter_Archives
        {
            get { return RallazoStrings.FileFilter_Archives; }
        }

        public static string Filter_OBS
        {
            // The pattern requires the double extension, so only files ending in ".obs.rallazo" are
            // listed.
            get { return "Observation (.obs.rallazo)|*.obs.rallazo"; }
        }
        #endregion

        #region "methods"

        /// <summary>
        /// p_defaultFileName must not be null, since its Length is read before any null check; the
        /// title is a localized string chosen by p_loadDlg.
        /// </summary>
        public static bool ShowDialog(bool p_loadDlg, String p_filter, bool p_showFileExistWarning, String p_defaultFileName, out FileInfo fileName)
        {
			// take the default file name's extension as the default file extension
			string title;
            if (p_loadDlg)
                title = RallazoStrings.RallazoFileDlg_titleLoading;
            else
                title = RallazoStrings.RallazoFileDlg_titleSaving;

			string defaultExt="";
            // The extension keeps its dot and starts at the last dot, e.g. "night.obs.rallazo"
            // gives ".rallazo"; a name with no dot leaves the default extension empty.
            if (p_defaultFileName.Length > 0 && p_defaultFileName.LastIndexOf(".") > -1)
            {
				defaultExt = p_defaultFileName.Substring(p_defaultFileName.LastIndexOf("."));
            }
			return ShowDialog(title, p_loadDlg, p_filter, p_showFileExistWarning, p_defaultFileName, defaultExt, out fileName);
		}

		public static bool ShowDialog(String p_strTitle, bool p_loadDlg, String p_filter, bool p_showFileExistWarning, String p_defaultFileName, String p_defaultExt, out FileInfo fileName)
		{
			// Loading ignores p_showFileExistWarning, which only feeds the save dialog's overwrite
			// prompt.
			if (p_loadDlg)
            {
				return LoadFile(p_strTitle, p_defaultExt, p_filter, p_defaultFileName, out fileName);
			}
			return SaveFile(p_strTitle, p_defaultExt, p_filter, p_showFileExistWarning, p_defaultFileName, out fileName);
		}

		private static bool SaveFile(String p_strTitle, String p_defaultExt, String p_filter, bool p_showFileExistWarning, String p_defaultFileName, out FileInfo fileName)
        {
            // A null or empty default becomes "c:\\", which then passes the checks below and seeds
            // the dialog like any other path.
            if (p_defaultFileName == null || p_defaultFileName.Length == 0)
            {
                p_defaultFileName = "c:\\";
            }
            // fileName is set before the dialog opens, so on cancel the method returns false while
            // fileName still holds the default path rather than null.
            fileName = new FileInfo(p_defaultFileName);
            // Create SaveFileDialog 
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension and default file extension 
            dlg.DefaultExt = p_defaultExt;
            dlg.Filter = p_filter;
            dlg.OverwritePrompt = p_showFileExistWarning;

            if (p_defaultFileName != null && p_defaultFileName != "")
            {
                FileInfo fi = new FileInfo(p_defaultFileName);
                // Only a name containing a backslash sets the starting folder; a bare name like
                // "report.txt" is just prefilled in the name box.
                if (p_defaultFileName.Contains("\\"))
                    dlg.InitialDirectory = fi.DirectoryName;
                dlg.FileName = fi.Name;
            }
            dlg.Title = p_strTitle;

            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, and only an explicit true counts as
            // confirmation, so both false and null give false.
            if (result == true)
            {
                fileName = new FileInfo(dlg.FileName);
                return true;
            }
            return false;
        }

        private static bool LoadFile(String p_strTitle, String p_defaultExt, String p_filter, String p_defaultFileName, out FileInfo fileName)
        { 
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.DefaultExt = p_defaultExt;
            dlg.Filter = p_filter;
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Title = p_strTitle;
            // A default ending in two backslash characters loses the last one before it is used.
            if (p_defaultFileName != null && p_defaultFileName.EndsWith("\\\\"))
                p_defaultFileName = p_defaultFileName.Substring(0, p_defaultFileName.Length - 1);

            if (p_defaultFileName != null && p_defaultFileName.Length > 0)
            {
                // A default with no dot is treated as a folder and only sets the starting
                // directory; one with a dot is taken as a file path.
                if (!p_defaultFileName.Contains("."))
                    dlg.InitialDirectory = p_defaultFileName;
                else
                {
                    FileInfo fi = new FileInfo(p_defaultFileName);
                    if (p_defaultFileName.Contains("\\"))
                        dlg.InitialDirectory = fi.DirectoryName;

                    // The file name is prefilled only when that file exists, matching
                    // CheckFileExists, which requires an existing file on confirm.
                    if (fi.Exists)
                        dlg.FileName = fi.Name;
                }
            }

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                fileName = new FileInfo(dlg.FileName);
                return true;
            }
			// Unlike SaveFile, a cancelled open leaves fileName null.
			fileName = null;
			return false;
        }
        #endregion

        public static string GetValidFileName(string filename)
        {
            string replacement = "_";
            // Both invalid file-name and invalid path characters are replaced, so on Windows
            // "a:b?c" becomes "a_b_c".
            string invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            // Regex.Escape lets all these characters sit inside one character class, so each one
            // is replaced on its own by a single "_".
            Regex match_invalid = new Regex(string.Format("[{0}]", Regex.Escape(invalidChars)));
            return match_invalid.Replace(filename, replacement);
        }

        public static bool SelectMultipleFile(DirectoryInfo p_diFolder, out String[] p_outFilenames)
        {
            // This uses the Windows Forms dialog, whose FileNames gives every selected path; the
            // filter is always the localized all-images filter.
            var dialog = new WinForms.OpenFileDialog(); ;
            dialog.Filter = Filter_ImagesAll;
            dialog.Multiselect = true;
            if (p_diFolder != null)
                dialog.InitialDirectory = p_diFolder.FullName;
            if (dialog.ShowDialog() == WinForms.DialogResult.OK)
            {
                p_outFilenames = dialog.FileNames;
                return true;
            }
            // On cancel the output is an empty array rather than null, so callers can loop over it
            // without a check.
            p_outFilenames = new String[0];
            return false;
        }
    }
}
