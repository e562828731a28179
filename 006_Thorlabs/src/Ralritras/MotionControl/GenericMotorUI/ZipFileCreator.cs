/*
 * Gathers the settings XML files, the application's config file, the per-user config file and the
 * matching log files into one zip archive. The static CreateZipFile builds the file list and hands
 * it to ZipWriter. The instance overload is reached through the lazily created singleton. It only
 * fixes the output to a constant file name in the system temp folder.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Ralritras.MotionControl.Tools.Common;

namespace Ralritras.MotionControl.GenericMotorUI
{
    public class ZipFileCreator
    {
        #region Singleton
        private static ZipFileCreator _instance;
        private static object _instanceLock = new object();
        #endregion
        #region Properties

        /// <summary>
        /// Gets the ZipFileCreator instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ZipFileCreator Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ZipFileCreator();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion

        private readonly string _tempPath;

        private ZipFileCreator()
        {
            // The temp folder is resolved once here, so every call to the instance overload writes
            // to the same path and replaces the previous archive.
            _tempPath = Path.GetTempPath();
        }

        public static string CreateZipFile(string outputPath, string settingsPath, string appName)
        {
            var files = new List<string>();
            files.Add(Path.Combine(settingsPath, "RalritrasDeviceConfiguration.xml"));
            files.Add(Path.Combine(settingsPath, "RalritrasDefaultSettings.xml"));
            files.Add(Path.Combine(settingsPath, "RalritrasCustomSettings.xml"));
            files.Add(Path.Combine(settingsPath, "RalritrasSettingsOverrides.xml"));
            files.Add(Path.Combine(settingsPath, "RalritrasDefaultSimulations.xml"));
            // The application config sits in a subfolder named after the application, e.g. appName
            // "App" gives settingsPath\App\App.config.
            files.Add(Path.Combine(settingsPath, appName, appName + ".config"));

            // PerUserRoamingAndLocal resolves the local per-user config file of the running
            // executable; its path is added only when one is reported.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            if (config != null && !string.IsNullOrEmpty(config.FilePath))
            {
                files.Add(config.FilePath);
            }

            var zipWriter = new ZipWriter(outputPath, true);
            zipWriter.AddFiles(files);
            // Only files in the logs subfolder whose names match the wildcard pattern are added,
            // after the fixed list.
            zipWriter.AddFolderContents(Path.Combine(settingsPath, "logs"), "Ralritras.MotionControl*.log");

            // The returned path is the one passed in, so callers of either overload learn where
            // the archive went.
            return outputPath;
        }

        /// <summary>
        /// Creates the zip file in the temporary folder.
        /// </summary>
        /// <param name="settingsPath">The folder holding the settings and logs.</param>
        /// <param name="appName">The application name.</param>
        /// <returns>The path of the created zip file.</returns>
        public string CreateZipFile(string settingsPath, string appName)
        {
            return CreateZipFile(Path.Combine(_tempPath, "RalriTra_MotionControl_Logs.zip"), settingsPath, appName);
        }
    }
}
