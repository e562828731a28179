/*
 * Keeps a log as a numbered set of files on disk: index 1 is the file being written and higher
 * indices hold older content. WriteLine opens the writer lazily, writes the header line into an
 * empty file, and before each write checks the size of file 1. Once that size reaches the limit,
 * Rotate closes the writer, shifts the existing files up one index, drops whatever sat at the top
 * index and reopens a fresh file 1. One lock object serialises WriteLine and Clear, and StopWrite
 * has to run before files are renamed or deleted so that no open handle remains on file 1.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using MilaVio.Common.Tools;
using System.Windows;

namespace MilaVio.Common.Log
{
    /// <summary>
    /// Circular files management
    /// circularFiles (1 is the newest)
    /// </summary>
    class CircularFiles
    {

        #region Members

        /// <summary>
        /// Full path without its extension; GetFilename inserts the index between this and
        /// m_fileExt.
        /// </summary>
        private string m_filename = "";
        private string m_fileExt = "";

        /// <summary>
        /// Rotation threshold in bytes; zero disables the size check in WriteLine.
        /// </summary>
        private uint m_limitSize_bytes;
        /// <summary>
        /// Highest index kept; Rotate never moves a file above this index.
        /// </summary>
        private ushort m_limitCount = 1;
       
        /// <summary>
        /// Writer on file 1, or null while closed; WriteLine reopens it on demand.
        /// </summary>
        private StreamWriter m_streamWriter;
        /// <summary>
        /// Zero-padding format for the index: "D2" turns 1 into "01" when up to 99 files are kept.
        /// </summary>
        private string m_indexFormatter = "D1";

        /// <summary>
        /// Written as the first line whenever StartWrite opens a stream that is at position 0.
        /// </summary>
        private string m_header_line = "";

        /// <summary>
        /// Serialises WriteLine and Clear; Rotate and StartWrite run under it because they are
        /// reached through those methods.
        /// </summary>
        private object m_lock = new object();
        #endregion

        #region Constructors

        /// <summary>
        /// The size is converted to bytes, so 2 MB gives 2097152. The index width grows by one
        /// digit per factor of ten of limitCount: 12 becomes 1 after one pass and gives "D2", 100
        /// gives "D3", and any value up to 9 keeps "D1".
        /// </summary>
        public CircularFiles(string filename, uint limitSize_Mb, ushort limitCount)
        {
            try
            {
                // split file and extension
                System.IO.FileInfo fi = new System.IO.FileInfo(filename);
                m_fileExt = fi.Extension;
                // With no extension, ".txt" is used while the base name below keeps the whole
                // path, because fi.Extension has length 0.
                if (m_fileExt.Length == 0)
                {
                    m_fileExt = ".txt";
                }
                // For example, "C:\logs\app.log" gives the base "C:\logs\app" and the extension
                // ".log", so file 1 is "C:\logs\app.1.log".
                m_filename = fi.FullName.Substring(0, fi.FullName.Length - fi.Extension.Length);
                
                m_limitCount = limitCount;
                m_limitSize_bytes = limitSize_Mb * 1024 * 1024;

                // adjust formatter and count based on limitCount value
                int formatter = 1;
                while(limitCount > 9)
                {
                    // we need one more char
                    formatter++;
                    limitCount /= 10;
                }
                m_indexFormatter = "D" + formatter;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Header

        public void SetHeaderLine(string line)
        {
            m_header_line = line;
        }

        #endregion

        #region Files & streams management

        /// <summary>
        /// Get filename depending on m_filename and m_fileExt members
        /// and on index.
        /// </summary>
        /// <param name="index">File index. The smaller is the file index, the newer is the file content.</param>
        /// <returns>File name</returns>
        public string GetFilename(int index)
        {
            // For example, base "C:\logs\app", extension ".log", format "D2" and index 3 give
            // "C:\logs\app.03.log".
            return string.Format("{0}.{1}{2}", m_filename, index.ToString(m_indexFormatter), m_fileExt);
        }

        /// <summary>
        /// Returns false and leaves m_streamWriter null when no stream could be obtained; otherwise
        /// wraps the stream in a UTF-8 writer.
        /// </summary>
        private bool StartWrite()
        {
            System.IO.FileStream outStream;
            if (GetWriteStream(out outStream))
            {
                m_streamWriter = new System.IO.StreamWriter(outStream, Encoding.UTF8);
                // WriteLine calls Flush after every line itself.
                m_streamWriter.AutoFlush = false; // manual AutoFlush for better performance
                // WriteLine re-enters m_lock here, which Monitor allows, and finds the writer
                // already set, so the header goes straight into the file. An empty header still
                // writes a blank line.
                if (m_streamWriter.BaseStream.Position == 0)
                {
                    // Add header
                    WriteLine(m_header_line);
                }
                return true;
            }
            return false;
        }
        public void StopWrite()
        {
            if (m_streamWriter == null)
            {
                return;
            }
            // Releases the handle on file 1; resetting the field to null makes the next WriteLine
            // reopen the file.
            m_streamWriter.Close();
            m_streamWriter.Dispose();
            m_streamWriter = null;
        }

        private bool GetWriteStream(out System.IO.FileStream outStream)
        {
            try
            {
                if (RallazoFile.OpenStream_Write(GetFilename(1), out outStream))
                {
                    return true;
                }
            }
            catch(Exception excp)
            {
                // The error is reported through the logger instead of being thrown, and the caller
                // only sees false.
                RallazoLogger.LogError("Circular file error:" + excp.Message, LogLevel.Basic, false);
                outStream = null;
            }
            return false;
        }

        /// <summary>
        /// Walks from the highest index down so each rename targets a slot that has already been
        /// vacated. With limitCount 3, file 2 replaces file 3, then file 1 becomes file 2, and a
        /// new file 1 is opened. With limitCount 1 the loop does not run and file 1 is simply
        /// deleted.
        /// </summary>
        private void Rotate()
        {
            try
            {
                // The writer must be closed before file 1 can be moved.
                StopWrite();

                string currFilename;
                // rotate from the end
                for (int i = m_limitCount-1; i > 0; i--)
                {
                    currFilename = GetFilename(i);
                    if (!System.IO.File.Exists(currFilename))
                    {
                        // not found, continue to the next index
                        continue;
                    }
                    // found, rotate
                    string nextFilename = GetFilename(i + 1);
                    // File.Move throws when the destination exists, so that file is deleted first.
                    if (System.IO.File.Exists(nextFilename))
                    {
                        // if exists, first delete it
                        System.IO.File.Delete(nextFilename);
                    }
                    // rename file
                    System.IO.File.Move(currFilename, nextFilename);
                }

                // delete file 1 if exists
                currFilename = GetFilename(1);
                if (System.IO.File.Exists(currFilename))
                {
                    System.IO.File.Delete(currFilename);
                }

                // Opens an empty file 1, which receives the header.
                StartWrite();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The size check runs before the write, so a file can end slightly past the limit. With a
        /// limit of 1048576 bytes, a file at 1048570 bytes still accepts one more line, and the
        /// next call rotates.
        /// </summary>
        public void WriteLine(string line)
        {
            lock (m_lock)
            {
                if (m_streamWriter == null)
                {
                    if (!StartWrite())
                    {
                        return;
                    }
                }
                if (m_limitSize_bytes > 0)
                {
                    // Rotate if file size is over limit
                    if (m_streamWriter.BaseStream.Length >= m_limitSize_bytes)
                    {
                        Rotate();
                    }
                }
                // Rotate leaves the writer null when StartWrite fails; the line is then dropped.
                if (m_streamWriter == null)
                {
                    return;
                }
                m_streamWriter.WriteLine(line);
                m_streamWriter.Flush();
            }
        }

        /// <summary>
        /// Deletes each index from limitCount down to 1 under the same lock as WriteLine, then
        /// starts a fresh file 1 with its header.
        /// </summary>
        public void Clear()
        {
            lock (m_lock)
            {
                try
                {
                    StopWrite();

                    string currFileN;
                    // delete all files from the end
                    for (int i = m_limitCount; i > 0; i--)
                    {
                        currFileN = GetFilename(i);
                        if (System.IO.File.Exists(currFileN))
                        {
                            System.IO.File.Delete(currFileN);
                        }
                    }
                    StartWrite();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
