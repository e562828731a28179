/*
 * Defines wavelength ranges that can be stored in and read from a semicolon-separated file and
 * then cut out of a spectrum. SpectralRange holds one range as two wavelengths, optional edge
 * intensities (NaN when not given) and an optional name, and converts itself to and from one CSV
 * line. SpectralRanges holds a list of them, applies them to a RallazoImageProcess through
 * RemoveSegment, and saves or loads the list, with a virtual hook for header lines. Telluric is a
 * SpectralRanges whose constructor loads a fixed file in the user context folder or, failing that,
 * writes eight built-in ranges to it.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.IO;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder.LinesRemoval
{
    /// <summary>
    /// Adds a default file location, a default range set and a header to the generic list handling
    /// of SpectralRanges.
    /// </summary>
    public class Telluric : SpectralRanges
    {
        /// <summary>
        /// As with the Balmer file, a null UserContextFolder leaves the path as just
        /// "\TelluricRanges.csv".
        /// </summary>
        public static readonly string DEFAULT_FILENAME = RallazoConfig.INSTANCE.UserContextFolder?.ToString() + "\\" + "TelluricRanges.csv";

        /// <summary>
        /// Constructor
        /// </summary>
        public Telluric()
        {
            try
            {
                // A missing file or any unparsable line causes the defaults to be logged, restored
                // and written back, overwriting the existing file.
                if (!File.Exists(DEFAULT_FILENAME) || !Load())
                {
                    RallazoLogger.LogError(RallazoStrings.TelluricRangeCreation);
                    Reset();
                    Save(DEFAULT_FILENAME);
                }
            }
            catch
            {
                RallazoLogger.LogError(RallazoStrings.TelluricInitialisationError);
                // If an exception escapes, the defaults are used in memory only and nothing is
                // saved.
                Reset();
            }
        }

        public bool Load()
        {
            return base.Load(DEFAULT_FILENAME);
        }

        /// <summary>
        /// Eight default ranges in ascending wavelength, with no intensities and no names, so each
        /// one is saved as a two-field line.
        /// </summary>
        public void Reset()
        {
            RANGES.Clear();
            RANGES.Add(new SpectralRange(5880, 5990));
            RANGES.Add(new SpectralRange(6275, 6335));
            RANGES.Add(new SpectralRange(6454, 6574));
            RANGES.Add(new SpectralRange(6863, 6944));
            RANGES.Add(new SpectralRange(7146, 7396));
            RANGES.Add(new SpectralRange(7590, 7740));
            RANGES.Add(new SpectralRange(7859, 8045));
            RANGES.Add(new SpectralRange(8108, 8384));
        }

        /// <summary>
        /// Every header line starts with '#', which Load treats as a comment, so the header
        /// survives a save and load round trip.
        /// </summary>
        public override void WriteCsvHeader(StreamWriter sw)
        {
            sw.WriteLine("# This file defines areas range for ");
            sw.WriteLine("# The format is CSV");
            sw.WriteLine("# Column definition : \"first wavelength\";\"last wavelength\";\"first intensity\";\"last intensity\"");
            sw.WriteLine("# the two first Columns (wavelength - Angstrom) are mandatories.");
            sw.WriteLine("# the two last Columns (intensity) are optionals.");
            sw.WriteLine("# ex.1: 4500;4700;25;50");
            sw.WriteLine("# ex.2: 4500;4700");
        }
    }

    /// <summary>
    /// A wavelength range X1 to X2 with optional intensities Y1 and Y2 at its ends, which are
    /// passed unchanged to RemoveSegment by SpectralRanges.Apply.
    /// </summary>
    public class SpectralRange
    {
        public double X1 = 0;
        public double X2 = 0;
        /// <summary>
        /// NaN means the intensity is not given; IsY1Valid and IsY2Valid test for this, and the CSV
        /// form leaves such a field empty.
        /// </summary>
        public double Y1 = double.NaN;
        public double Y2 = double.NaN;
        public string Name = "";

        public SpectralRange()
        {
        }

        public SpectralRange(double x1, double x2)
        {
            this.X1 = x1;
            this.X2 = x2;
        }

        public bool IsY1Valid()
        {
            return !double.IsNaN(Y1);
        }

        public bool IsY2Valid()
        {
            return !double.IsNaN(Y2);
        }

        public override string ToString()
        {
            return ToCvsString();
        }

        /// <summary>
        /// Writes two fields when neither intensity is set, otherwise four with an empty field for
        /// a missing one, then appends the name if there is one. Example: X1 4500, X2 4700, Y1 25,
        /// Y2 NaN, Name "A" gives "4500;4700;25;;A".
        /// </summary>
        public string ToCvsString()
        {
            string y1 = IsY1Valid() ? Y1.ToString() : "";
            string y2 = IsY2Valid() ? Y2.ToString() : "";

            string rt;
            if (!IsY1Valid() && !IsY2Valid())
            {
                rt = string.Format("{0};{1}", X1, X2);
            }
            else
            {
                rt = string.Format("{0};{1};{2};{3}", X1, X2, y1, y2);
            }

            if (Name.Length > 0)
            {
                rt += ";" + Name;
            }

            return rt;
        }

        /// <summary>
        /// The number of fields decides their meaning: 2 gives the wavelengths, 3 adds a name, 4
        /// adds the intensities and 5 adds a name after them. With 6 or more fields the intensities
        /// are read but the name is not. An empty string returns true and leaves the defaults.
        /// </summary>
        public bool FromString(string line)
        {
            bool rt = false;
            try
            {
                if (line.Length == 0)
                {
                    return true;
                }

                string[] splt = line.Split(';');
                if (splt.Length >= 2)
                {
                    bool bx1 = RallazoConvert.TryParse(splt[0], out X1);
                    bool bx2 = RallazoConvert.TryParse(splt[1], out X2);
                    rt = bx1 & bx2;
                }
                if (splt.Length == 3) // case there is only an name, no y part
                {
                    Name = splt[2];
                }
                if (splt.Length >= 4) // case there are y part
                {
                    // An empty intensity field is valid and means "not given", matching how
                    // ToCvsString writes a missing value.
                    if (splt[2].Length == 0)
                    {
                        Y1 = double.NaN;
                    }
                    else
                    {
                        if (!RallazoConvert.TryParse(splt[2], out Y1))
                        {
                            rt = false;
                        }
                    }

                    if (splt[3].Length == 0)
                    {
                        Y2 = double.NaN;
                    }
                    else
                    {
                        if (!RallazoConvert.TryParse(splt[3], out Y2))
                        {
                            rt = false;
                        }
                    }
                }
                if (splt.Length == 5) // case there is y part and a name
                {
                    Name = splt[4];
                }
                return rt;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.TelluricRangeReadError, line, ex.Message), LogLevel.Basic, false);
                return false;
            }
        }
    }

    /// <summary>
    /// A list of ranges with file persistence; subclasses supply header lines through
    /// WriteCsvHeader.
    /// </summary>
    public class SpectralRanges
    {
        public List<SpectralRange> RANGES = new List<SpectralRange>(10);
        /// <summary>
        /// Guards the retry in Load so that the temporary copy is attempted only once per call
        /// chain.
        /// </summary>
        private bool _second_try = false;

        public SpectralRanges()
        {
        }

        /// <summary>
        /// Builds a new RallazoImageProcess from the input and calls RemoveSegment on that object,
        /// not on the argument, once per range in list order.
        /// </summary>
        public RallazoImageProcess Apply(RallazoImageProcess spectrum)
        {
            RallazoImageProcess result = new RallazoImageProcess(spectrum);
            foreach (SpectralRange dtl in RANGES)
            {
                result.RemoveSegment(dtl.X1, dtl.X2, dtl.Y1, dtl.Y2);
            }
            return result;
        }

        /// <summary>
        /// The base version writes nothing, so a plain SpectralRanges file contains data lines
        /// only.
        /// </summary>
        virtual public void WriteCsvHeader(StreamWriter sw)
        {
        }

        public bool Save(string filename)
        {
            // At the Expert log level, a message box blocks the save until the user dismisses it.
            if (RallazoLogger.INSTANCE.Level == LogLevel.Expert)
            {
                System.Windows.MessageBox.Show(string.Format(RallazoStrings.SpectralRanges_Save, filename));
            }

            try
            {
                using (FileStream stream = new FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    StreamWriter sw = new StreamWriter(stream);
                    WriteCsvHeader(sw);
                    foreach (SpectralRange dtl in RANGES)
                    {
                        sw.WriteLine(dtl.ToString());
                    }
                    sw.Close();
                    stream.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.TelluricRangesFileWriteError, filename, e.Message), LogLevel.Basic, true);
                return false;
            }
        }

        /// <summary>
        /// Same rules as the Balmer loader: comment lines are skipped, bad lines make the result
        /// false without stopping the read, and RANGES keeps the lines that parsed.
        /// </summary>
        public bool Load(string filename)
        {
            try
            {
                bool rt = true;
                RANGES.Clear();
                using (FileStream stream = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                {
                    StreamReader sr = new StreamReader(stream);
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (line.Length != 0 && !line.StartsWith("#") && !line.StartsWith("\""))
                        {
                            SpectralRange tmp = new SpectralRange();
                            if (tmp.FromString(line))
                            {
                                RANGES.Add(tmp);
                            }
                            else
                            {
                                rt = false;
                            }
                        }
                    }
                    sr.Close();
                    stream.Close();
                }
                return rt;
            }
            catch (Exception e)
            {
                // For this one HResult, reads a temporary copy named "<name>.tmp" through this
                // same method and then deletes it; a second failure inside that call takes the
                // logging path below.
                if (!_second_try && e.HResult == -2147024864)
                {
                    _second_try = true;
                    File.Copy(filename, filename + ".tmp");
                    bool rt = Load(filename + ".tmp");
                    File.Delete(filename + ".tmp");
                    _second_try = false;
                    return rt;
                }
                RallazoLogger.LogError(string.Format(RallazoStrings.TelluricRangesFileReadError, filename, e.Message), LogLevel.Basic, true);
                return false;
            }
        }
    }
}
