using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Ralritras.MotionControl.Tools.Common
{
    /// <summary>
    /// Adds files to a zip archive. Each call opens, updates and closes the archive, so it is
    /// complete after every call. Files that do not exist are left out.
    /// </summary>
    public class ZipWriter
    {
        private readonly string _zipPath;

        /// <summary>
        /// With overwrite set, an existing archive at zipPath is replaced.
        /// </summary>
        public ZipWriter(string zipPath, bool overwrite)
        {
            _zipPath = zipPath;
            if (overwrite && File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
        }

        public void AddFiles(IEnumerable<string> files)
        {
            using (var archive = ZipFile.Open(_zipPath, ZipArchiveMode.Update))
            {
                foreach (var file in files)
                {
                    if (File.Exists(file))
                    {
                        archive.CreateEntryFromFile(file, Path.GetFileName(file));
                    }
                }
            }
        }

        public void AddFolderContents(string folder, string searchPattern)
        {
            if (Directory.Exists(folder))
            {
                AddFiles(Directory.GetFiles(folder, searchPattern));
            }
        }
    }
}
