/*
 * Loads, edits and saves a list of spectral lines, each a centre wavelength, a full width and an
 * optional name, and turns them into wavelength windows around each line. The constructor reads
 * the list from a semicolon-separated file in the user context folder, falling back to seven
 * built-in lines when the file is missing or unreadable. Apply and GetSpectralRanges both put a
 * window of half the scaled width on each side of every line's centre. Load and Save share the
 * text format produced by LineDefinition.ToString and parsed by LineDefinition.FromString.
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
    public class Balmer
    {
        /// <summary>
        /// Built once when the type is initialised; if UserContextFolder is null, the
        /// null-conditional gives null and the path becomes just "\Balmer.csv".
        /// </summary>
        public static readonly string DEFAULT_FILENAME = RallazoConfig.INSTANCE.UserContextFolder?.ToString() + "\\" + "Balmer.csv";
        /// <summary>
        /// Public and mutable; Load and Reset clear it before refilling, so its contents always
        /// come from a single source.
        /// </summary>
        public List<LineDefinition> LINES = new List<LineDefinition>(10);
        /// <summary>
        /// Set only while Load retries on a temporary copy, so that a second failure of the same
        /// kind logs an error instead of copying again.
        /// </summary>
        private bool _second_try = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public Balmer()
        {
            try
            {
                // The || short-circuits, so Load runs only when the file exists; a missing file or
                // a partly bad one is replaced on disk by the defaults.
                if (!File.Exists(DEFAULT_FILENAME) || !Load())
                {
                    Reset();
                    Save(DEFAULT_FILENAME);
                }
            }
            catch
            {
                // Falls back to the defaults in memory without trying to write them.
                Reset();
            }
        }

        public bool Load()
        {
            return Load(DEFAULT_FILENAME);
        }

        /// <summary>
        /// Create balmer ranges directly usable in a spectrum
        /// </summary>
        /// <param name="width_multiplier"></param>
        /// <returns></returns>
        public SpectralRanges GetSpectralRanges(double width_multiplier = 1)
        {
            SpectralRanges list = new SpectralRanges();
            foreach (LineDefinition line in LINES)
            {
                // Half of the scaled width goes on each side of the centre, e.g. H beta 4861.34
                // with width 90 and multiplier 1 gives 4816.34 to 4906.34.
                double range = (line.WIDTH * width_multiplier) / 2;
                double min = line.LINE - range;
                double max = line.LINE + range;
                SpectralRange sr = new SpectralRange(min, max);
                sr.Name = line.NAME;
                list.RANGES.Add(sr);
            }
            return list;
        }

        /// <summary>
        /// Seven default lines in ascending wavelength; the list is cleared first so repeated calls
        /// do not add duplicates.
        /// </summary>
        public void Reset()
        {
            LINES.Clear();
            LINES.Add(new LineDefinition(3835.39, 40, "H 9"));
            LINES.Add(new LineDefinition(3889.05, 50, "H 8"));
            LINES.Add(new LineDefinition(3970.08, 55, "H epsilon"));
            LINES.Add(new LineDefinition(4101.75, 80, "H delta"));
            LINES.Add(new LineDefinition(4340.48, 80, "H gamma"));
            LINES.Add(new LineDefinition(4861.34, 90, "H beta"));
            LINES.Add(new LineDefinition(6562.81, 90, "H alpha"));
        }

        /// <summary>
        /// Builds a new RallazoImageProcess from the spectrum and removes one window per line from
        /// it, e.g. H alpha 6562.81, width 90, coefficient 2 gives 6472.81 to 6652.81. The edge
        /// values are read from the input spectrum at each window end.
        /// </summary>
        public RallazoImageProcess Apply(RallazoImageProcess spectrum, double width_coefficient)
        {
            RallazoImageProcess result = new RallazoImageProcess(spectrum);
            foreach (LineDefinition line in LINES)
            {
                double x1_wavelength = line.LINE - line.WIDTH * width_coefficient / 2;
                double x1 = spectrum.GetValueForWaveLength(x1_wavelength, 0);
                // A window end that lies outside the spectrum's wavelength coverage gets NaN
                // instead of a looked-up value, the same marker SpectralRange uses for an
                // intensity that is not given.
                if (spectrum.PixelLambdaStart_Angstrom > x1_wavelength)
                {
                    x1 = double.NaN;
                }
                double x2_wavelength = line.LINE + line.WIDTH * width_coefficient / 2;
                double x2 = spectrum.GetValueForWaveLength(x2_wavelength, 0);
                if (spectrum.PixelLambdaEnd_Angstrom < x2_wavelength)
                {
                    x2 = double.NaN;
                }

                result.RemoveSegment(x1_wavelength, x2_wavelength, x1, x2);
            }

            return result;
        }

        /// <summary>
        /// The first two lines start with '#', so Load skips them when reading the file back.
        /// </summary>
        public bool Save(string filename)
        {
            try
            {
                using (FileStream stream = new FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    // The numbers are written with the current culture's default formatting; Load
                    // parses them with RallazoConvert.
                    StreamWriter sw = new StreamWriter(stream);
                    sw.WriteLine("# BALMER lines definition");
                    sw.WriteLine("# Line wavelength (Angstrom); Line width (Angstrom);Line name (optional)");
                    foreach (LineDefinition dtl in LINES)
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
                RallazoLogger.LogError(string.Format(RallazoStrings.BalmerLinesFileWriteError, filename, e.Message), LogLevel.Basic, true);
                return false;
            }
        }

        /// <summary>
        /// Returns false if the file cannot be read or if any data line fails to parse, but lines
        /// that do parse are still added, so LINES can be partly filled on a false result.
        /// </summary>
        public bool Load(string filename)
        {
            try
            {
                bool rt = true;
                LINES.Clear();
                // FileShare.None opens the file exclusively; the catch below handles one specific
                // error code by reading a copy instead.
                using (FileStream stream = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                {
                    StreamReader sr = new StreamReader(stream);
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        // Empty lines and lines starting with '#' or a double quote are treated as
                        // comments or headers and ignored.
                        if (line.Length != 0 && !line.StartsWith("#") && !line.StartsWith("\""))
                        {
                            LineDefinition tmp = new LineDefinition();
                            if (tmp.FromString(line))
                            {
                                LINES.Add(tmp);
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
                // For this one HResult, the file is copied to "<name>.tmp", the copy is parsed
                // through the same method and then deleted, and the flag is reset so later calls
                // can retry again.
                if (!_second_try && e.HResult == -2147024864)
                {
                    _second_try = true;
                    File.Copy(filename, filename + ".tmp");
                    bool rt = Load(filename + ".tmp");
                    File.Delete(filename + ".tmp");
                    _second_try = false;
                    return rt;
                }
                RallazoLogger.LogError(string.Format(RallazoStrings.BalmerLinesFileReadError, filename, e.Message), LogLevel.Basic, true);
                return false;
            }
        }

        /// <summary>
        /// One line as centre wavelength LINE and full width WIDTH, both in the file's units
        /// (Angstrom per the header), plus an optional display name.
        /// </summary>
        public class LineDefinition
        {
            public double LINE = 0;
            public double WIDTH = 0;
            public string NAME = "";

            public LineDefinition() { }

            public LineDefinition(double line, double width)
            {
                this.LINE = line;
                this.WIDTH = width;
            }

            public LineDefinition(double line, double width, string name)
            {
                this.LINE = line;
                this.WIDTH = width;
                this.NAME = name;
            }

            public override string ToString()
            {
                // Always writes three fields even when NAME is empty, so FromString reads the name
                // back as an empty string.
                return string.Format("{0};{1};{2}", this.LINE, this.WIDTH, this.NAME);
            }

            /// <summary>
            /// Needs at least two fields, wavelength and width, both parsed by RallazoConvert; a
            /// third field becomes NAME and further fields are ignored, so a name containing ';' is
            /// cut at the first ';'. Example: "4861.34;90;H beta" sets 4861.34, 90 and "H beta". An
            /// empty string returns true and leaves the defaults.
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
                    // With fewer than two fields rt stays false, although a one-field line leaves
                    // the object unchanged.
                    if (splt.Length >= 2)
                    {
                        bool bx1 = RallazoConvert.TryParse(splt[0], out LINE);
                        bool bx2 = RallazoConvert.TryParse(splt[1], out WIDTH);
                        rt = bx1 & bx2;
                    }
                    if (splt.Length > 2)
                    {
                        NAME = splt[2];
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
    };
}
