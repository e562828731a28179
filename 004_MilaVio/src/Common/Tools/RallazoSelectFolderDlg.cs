/*
 * Asks the user to pick a folder with the Windows Forms folder browser and returns true only when
 * a folder is confirmed. The overload without a folder falls back to the user's Personal folder.
 */
#region "using"

using System;
using System.IO;
using System.Windows.Forms;

using MilaVio.Resources.Localization;

using MilaVio.Common.Log;

#endregion

namespace MilaVio.Common.Tools
{
    public class RallazoSelectFolderDlg
    {
        #region "methods"
        #region "static"

        public static bool Show(out DirectoryInfo p_outDI)
        {
            return Show(out p_outDI, "");
        }

        public static bool Show(out DirectoryInfo p_outDI, string p_inDefaultFolder)
        {
            // p_inDefaultFolder must not be null, because this check runs outside the try. p_outDI
            // is set first, so on cancel or error it holds the default folder while false is
            // returned.
            if (p_inDefaultFolder.Length > 0)
            {
                p_outDI = new DirectoryInfo(p_inDefaultFolder);
            }
            else
            {
                p_outDI = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }

            try
            {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog())
                {
                    dlg.Description = RallazoStrings.RallazoSelectFolderDlg_selectFolder;
                    if (p_inDefaultFolder.Length > 0)
                    {
                        dlg.SelectedPath = p_inDefaultFolder;
                    }
                    DialogResult res = dlg.ShowDialog();
                    // Both OK and Yes count as confirmation.
                    if (res == DialogResult.OK || res == DialogResult.Yes)
                    {
                        p_outDI = new DirectoryInfo(dlg.SelectedPath);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, and the method then returns false.
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoSelectFolderDlg_Show_error, ex.Message), LogLevel.Basic);
            }
            return false;
        }
        #endregion
        #endregion
    }
}
