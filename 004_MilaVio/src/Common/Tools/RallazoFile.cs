using System;
using System.IO;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// File helpers: opening streams, comparing files and folders.
    /// </summary>
    public static class RallazoFile
    {
        /// <summary>
        /// True when the file can be opened (created when missing) for reading and writing.
        /// </summary>
        public static bool CreateStream(string p_filename)
        {
            try
            {
                using (FileStream stream = new FileStream(p_filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the file for writing at its end (created when missing); false when it cannot be
        /// opened.
        /// </summary>
        public static bool OpenStream_Write(string p_filename, out FileStream p_stream)
        {
            try
            {
                p_stream = new FileStream(p_filename, FileMode.Append, FileAccess.Write, FileShare.Read);
                return true;
            }
            catch (Exception)
            {
                p_stream = null;
                return false;
            }
        }

        /// <summary>
        /// True when both files exist and hold the same bytes.
        /// </summary>
        public static bool IsIdentical(string p_filename1, string p_filename2)
        {
            FileInfo file1 = new FileInfo(p_filename1);
            FileInfo file2 = new FileInfo(p_filename2);
            if (!file1.Exists || !file2.Exists || file1.Length != file2.Length)
                return false;

            using (FileStream stream1 = file1.OpenRead())
            using (FileStream stream2 = file2.OpenRead())
            {
                byte[] buffer1 = new byte[65536];
                byte[] buffer2 = new byte[65536];
                int read1;
                while ((read1 = stream1.Read(buffer1, 0, buffer1.Length)) > 0)
                {
                    int read2 = 0;
                    while (read2 < read1)
                    {
                        int n = stream2.Read(buffer2, read2, read1 - read2);
                        if (n == 0)
                            return false;
                        read2 += n;
                    }
                    if (!buffer1.AsSpan(0, read1).SequenceEqual(buffer2.AsSpan(0, read1)))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when both name the same folder, whatever the case or a trailing separator.
        /// </summary>
        public static bool IsFolderIdentical(DirectoryInfo p_folder1, DirectoryInfo p_folder2)
        {
            if (p_folder1 == null || p_folder2 == null)
                return false;
            return string.Equals(Path.TrimEndingDirectorySeparator(p_folder1.FullName),
                                 Path.TrimEndingDirectorySeparator(p_folder2.FullName),
                                 StringComparison.OrdinalIgnoreCase);
        }
    }
}
