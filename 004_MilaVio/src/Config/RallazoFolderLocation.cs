/*
 * Stores and retrieves folder paths in an INI file under the "FolderLocation" section, one key per
 * EFolderType member. Get and Set turn the enum value into its member name and pass it to the
 * shared RallazoIniFile. Any exception is shown to the user in a message box instead of being
 * rethrown, so callers never see a failure from either method.
 */
using System;
using System.Windows;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Config
{
    public class RallazoFolderLocation
    {
        /// <summary>
        /// Section name used for every key; a member named X is stored as key X in
        /// [FolderLocation].
        /// </summary>
        public static readonly string Section = "FolderLocation";

        /// <summary>
        /// Shared INI reader and writer supplied by the constructor; every Get and Set goes through
        /// it.
        /// </summary>
        public RallazoIniFile m_ini;

        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public RallazoFolderLocation(RallazoIniFile p_iniFile)
        {
            m_ini = p_iniFile;
        }

        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public string Get(EFolderType p_folderType)
        {
            try
            {
                string name = Enum.GetName(typeof(EFolderType), p_folderType);
                // The empty string is passed as the third argument of the read.
                return m_ini.IniReadValue(Section, name, "");
            }
            catch (Exception ex)
            {
                // After the message box, the caller gets an empty string, the same value it would
                // see for an empty entry.
                MessageBox.Show(string.Format(RallazoStrings.RallazoFolderLocation_Get_error, p_folderType.ToString(), ex.Message), RallazoStrings.RallazoFolderLocation_Get_errorTitle);
                return "";
            }
        }

        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public void Set(EFolderType p_folderType, string p_location)
        {
            try
            {
                string name = Enum.GetName(typeof(EFolderType), p_folderType);
                // Errors are reported only through the message box, and Set returns normally
                // either way.
                m_ini.IniWriteValue(Section, name, p_location);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(RallazoStrings.RallazoFolderLocation_Set_error, p_folderType.ToString(), ex.Message), RallazoStrings.RallazoFolderLocation_Get_errorTitle);
            }
        }
    }
}
