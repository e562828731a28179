/*
 * Builds a gnuplot script as a list of command lines and runs it with the gnuplot executable to
 * draw a PNG. The setters only append commands in call order, and gnuplot applies settings to the
 * plots that follow them. So PlotDatFile should come last, just before Execute.
 * CreateSpectrumGraph_eShel uses this to chart one order of a calibrated image with its found
 * reference lines marked.
 */
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace MilaVio.Common.Tools.GnuPlot
{
    internal class RallazoGnuPlot
    {
        List<string> Script = new List<string>();

        public void SetOutputFile(string filename)
        {
            // gnuplot keeps backslashes literally in single-quoted strings, so this path needs no
            // escaping, unlike the one in PlotDatFile.
            this.Script.Add("set output '" + Path.GetFullPath(filename) + "'");
        }

        public void SetTitle(string title)
        {
            Script.Add("set title \"" + title + "\"");
        }

        public void SetSize(int width, int height)
        {
            Script.Add(string.Format("set terminal png size {0},{1}", width, height));
        }

        public void SetAxisLabel_X(string label)
        {
            Script.Add("set xlabel '" + label + "'");
        }

        public void SetAxisLabel_Y(string label)
        {
            Script.Add("set ylabel '" + label + "'");
        }

        public void SetRange_X(double min, double max)
        {
            // Invariant culture keeps the decimal separator a dot whatever the system locale,
            // since gnuplot would not read a comma.
            Script.Add(string.Format(CultureInfo.InvariantCulture, "set xrange [{0}:{1}]", min, max));
        }

        public void SetRange_Y(double min, double max)
        {
            Script.Add(string.Format(CultureInfo.InvariantCulture, "set yrange [{0}:{1}]", min, max));
        }

        public void AddVerticalAnnotationArrow(double x, double height, string label)
        {
            // The label sits at 95% of the height, and the arrow rises from 0 to 83%. With a
            // height of 1000, the text is at 950, above an arrow ending at 830.
            Script.Add(string.Format(CultureInfo.InvariantCulture, "set label '{0}' at {1}, {2} rotate by 90 right", label, x, height*0.95));
            Script.Add(string.Format(CultureInfo.InvariantCulture, "set arrow from {0}, {1} to {2}, {3} linestyle 0", x, 0, x, height * 0.83));
        }

        public void PlotDatFile(string filename)
        {
            // Inside double quotes gnuplot treats the backslash as an escape, so each one is
            // doubled: C:\data\x.dat is written as C:\\data\\x.dat.
            Script.Add("plot \"" + Path.GetFullPath(filename).Replace("\\", "\\\\") + "\" with line");
        }

        public bool Execute(string filename)
        {
            FileInfo info = new FileInfo(filename);

            try
            {
                using (StreamWriter sw = new StreamWriter(info.FullName, false))
                {
                    foreach(string line in this.Script)
                        sw.WriteLine(line);
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("Writing GNUPlot script file '" + filename + "' error: " + ex.Message);
                return false;
            }

            // gnuplot is started from a fixed install path, with the script's folder as the
            // working directory. A true result only means the process started, because the call
            // does not wait for the PNG to be written.
            ProcessStartInfo psi = new ProcessStartInfo("C:\\Program Files\\gnuplot\\bin\\gnuplot.exe", "-c \"" + info.FullName + "\"");
            psi.WorkingDirectory = info.DirectoryName;

            try
            {
                Process.Start(psi);
                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("Executing GNUPlot file '" + filename + "' error: " + ex.Message);
                return false;
            }
        }

        static string GetImageName(RallazoObservation observation, int order)
        {
            RallazoBasket basket = observation.Baskets.GetBasket_CalibObject();
            ERallazoProcessStep step = ERallazoProcessStep.blaze;
            return observation.Process.GetFilename(basket.Header.Id, step, -1, order);
        }

        public static bool CreateSpectrumGraph_eShel(RallazoObservation observation, int order, string filename)
        {
            ObsProcess_eShel process = observation.Process as ObsProcess_eShel;
            if (process == null)
                return false;

            RallazoImageProcess image;
            if (!RallazoImageLibrary.Instance.GetImage(GetImageName(observation, order), out image))
                return false;

            // All output names come from the base name: "obs" gives obs.dat, obs.gnuplot and
            // obs.png.
            string dat_filename = filename + ".dat";
            string gnuplot_filename = filename + ".gnuplot";
            string out_png = filename + ".png";

            image.ExportDAT(dat_filename);

            ProcessStepResults_CalibrationX_SingleOrder calibration = process.ResultsEshel.CalibrationX[order];

            // Sorting a copy leaves the image data in its original order. The value at the 99.7th
            // percentile becomes the Y limit, so the few highest spikes are clipped; for example,
            // 10000 samples give index 9970. DATA needs at least one value.
            double[] image_data = (double[])image.DATA.Clone();
            Array.Sort(image_data);
            double y_max = image_data[(int)(image_data.Length*0.997)];

            // "#.###" rounds to three decimals and drops trailing zeros, so 0.12345 becomes .123
            // and 0 becomes an empty string. The decimal separator follows the current culture.
            string title = string.Format("{0} : order {1} - Calibration - RMS {2} - lambda [{3} - {4}]",
                observation.Name, order,
                calibration.RMS.ToString("#.###"),
                calibration.MinLambda.ToString("#.###"),
                calibration.MaxLambda.ToString("#.###"));

            RallazoGnuPlot gnuplot = new RallazoGnuPlot();
            gnuplot.SetSize(1920, 1080);
            gnuplot.SetOutputFile(out_png);
            gnuplot.SetTitle(title);
            gnuplot.SetAxisLabel_X("lambda");
            gnuplot.SetAxisLabel_Y("ADU");
            gnuplot.SetRange_Y(0, y_max);
            foreach(double lambda in calibration.ReferenceLine_lambda_found)
            {
                gnuplot.AddVerticalAnnotationArrow(lambda, y_max, lambda.ToString("#.####"));
            }
            gnuplot.PlotDatFile(dat_filename);
            return gnuplot.Execute(gnuplot_filename);

        }
    }
}
