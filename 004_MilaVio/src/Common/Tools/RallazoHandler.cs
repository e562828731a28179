/*
 * Declares an EventArgs subclass carrying one file name, plus a matching delegate type for
 * handlers of file events.
 */
using System;

namespace MilaVio.Common.Tools
{
    public class RallazoHandler
    {
        public class FileEventArgs : EventArgs
        {
            public string FILENAME { get; set; }

            public FileEventArgs(string p_filename)
                : base()
            {
                FILENAME = p_filename;
            }
        }
        public delegate void FileEventHandler(object sender, FileEventArgs args);
    }
}
