/*
 * Builds master calibration images from a basket of frames: a plain median of acquisition frames,
 * or a master flat made either by FlatMaster_ISIS or by a median of frames that can first be
 * scaled to a common mean level, followed by dark subtraction. The NormalizeFlat overloads each
 * derive one level for a flat and end in the double overload, which divides every pixel by that
 * level. The level comes from a centred window near a spectrum row, the median of pixels sampled
 * along a line, the mean of two areas, or a cumulative-sum threshold. Hot pixels are pixels at or
 * above mean plus n standard deviations. They are written as 1-based "P x y" lines to a
 * timestamped cosme.lst file under the session folder, and ReadHotPixelFile reads the newest such
 * file back into row-major indexes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Linq;
using System.IO;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.Master
{
    public class ProcessStep_Master
    {
        public static bool Compute_Median(RallazoObservation p_obs, RallazoBasket p_inBasket, RallazoLogger p_tracer, bool p_saveFile, out RallazoImageAcq p_outMedian)
        {
            p_tracer.Info(ERallazoProcessStep.unknown, String.Format(RallazoStrings.MasterProcess_ComputeMedian, p_inBasket.Header.Name), LogLevel.Basic);

            // The out parameter gets an empty image before the early return, so on failure callers
            // receive an empty image rather than an unassigned one.
            p_outMedian = new RallazoImageAcq();
            var arImgInput = p_inBasket.LoadImages_Acq(p_tracer);
            if (arImgInput.Length == 0)
                return false;

            p_outMedian = RallazoImageAcq.Median(arImgInput);

            // The filename stays empty when p_saveFile is false, which makes the log suffix built
            // below empty too.
            string filename = "";
            if (p_saveFile)
            {
                filename = p_obs.Process.GetFilename(p_inBasket.Header.Id, ERallazoProcessStep.master, -1, -1);

                if (!p_outMedian.Save(filename, true))
                    return false;
            }

            // Produces a suffix such as  "name.fits" with a leading space and quotes, or nothing
            // when no file was saved.
            string filename_ = filename.Length > 0 ? " \"" + new FileInfo(filename).Name + "\"" : "";
            p_tracer.Info(ERallazoProcessStep.master, String.Format(RallazoStrings.ProcessStepComputed_Master, p_inBasket.Header.Id, arImgInput.Length, filename_), LogLevel.Basic, false);
            return true;
        }

        public static bool ComputeMaster_Flat(RallazoObservation p_obs, RallazoBasket p_inBasket, RallazoImageProcess p_dark, bool p_useMedian, bool p_normalise, bool p_saveFile, RallazoLogger p_tracer, out RallazoImageProcess p_outMedian)
        {
            p_tracer.Info(ERallazoProcessStep.master, String.Format(RallazoStrings.MasterProcess_ComputeMasterFlat, p_inBasket.Header.Name), LogLevel.Expert);

            p_outMedian = new RallazoImageProcess();
            var arImgInput = p_inBasket.LoadImages_Process(p_tracer);
            if (arImgInput.Length == 0)
            {
                p_tracer.Error(ERallazoProcessStep.master, RallazoStrings.MasterProcess_ComputeMasterFlat_errorNoImage, true);
                return false;
            }

            // The dark must have the same pixel count as the first frame; otherwise an error is
            // logged and processing continues with an all-zero dark of the first frame's size, so
            // the dark step adds nothing. Only the local p_dark is replaced, not the caller's
            // image.
            if (p_dark.DATA.Length != arImgInput[0].DATA.Length)
            {
                p_tracer.Error(ERallazoProcessStep.master, RallazoStrings.MasterProcess_FlatBadDark, true);
                p_dark = new RallazoImageProcess();
                p_dark.Init(arImgInput[0].Width, arImgInput[0].Height);
                Array.Clear(p_dark.DATA, 0, p_dark.DATA.Length);
            }

            if (!p_useMedian)
            {
                if (!RallazoImageProcess.FlatMaster_ISIS(arImgInput, p_dark, out p_outMedian))
                    return false;
            }
            else
            {
                if (p_normalise)
                {
                    // The offset is taken out of each frame before scaling so the factors act only
                    // on the signal above the offset, then added back so the median is computed at
                    // the original level.
                    var l_offset = new RallazoImageProcess(p_obs.Process.Results.DarkManager.OFFSET);

                    foreach (var l_img in arImgInput)
                        l_img.Substract(l_offset);

                    Normalize(arImgInput, p_tracer);
                    foreach (var l_img in arImgInput)
                        l_img.Add(l_offset);
                }

                // In the median path the dark is removed once from the combined image rather than
                // from each frame.
                p_outMedian = RallazoImageProcess.Median(arImgInput);
                p_outMedian.Substract(p_dark);
            }

            string filename = "";
            if (p_saveFile)
            {
                filename = p_obs.Process.GetFilename(p_inBasket.Header.Id, ERallazoProcessStep.master, -1, -1);

                if (!p_outMedian.Save(filename, true))
                    return false;
            }

            string filename_ = filename.Length > 0 ? " \"" + new FileInfo(filename).Name + "\"" : "";
            p_tracer.Info(ERallazoProcessStep.master, String.Format(RallazoStrings.ProcessStepComputed_Master, p_inBasket.Header.Id, arImgInput.Length, filename_), LogLevel.Basic, false);
            return true;
        }

        public static void Normalize(RallazoImageProcess[] p_arImg, RallazoLogger tracer)
        {
            // The global level is the mean of the per-image averages, e.g. averages 100 and 200
            // give 150. An empty array divides 0 by 0 (NaN), but the scaling loop then has nothing
            // to do.
            double l_globAvg = 0;

            foreach (var l_img in p_arImg)
                l_globAvg += l_img.Average();
            l_globAvg /= p_arImg.Length;

            // 1-based image counter, used only in the log line.
            int i = 1;
            foreach (var l_img in p_arImg)
            {
                double l_avg = l_img.Average();
                // Each image is scaled to the global level: with averages 100 and 200 and a global
                // level of 150, the factors are 1.5 and 0.75.
                double l_factor = l_globAvg / l_avg;

                tracer.Info(ERallazoProcessStep.master, string.Format(RallazoStrings.MasterProcess_Scale, i++, l_globAvg.ToString("0.00"), l_avg.ToString("0.00"), l_factor.ToString("0.00")), LogLevel.Expert);

                for (int upx = l_img.DATA.Length; upx-- != 0;)
                    l_img.DATA[upx] *= l_factor;
            }
        }

        /// <summary>
        /// Normalize p_flat with current background.
        /// </summary>
        /// <param name="p_flat">Flat Master</param>
        /// <param name="p_flatSpectrumPosY">Vertical position of the flat spectrum</param>
        public static void NormalizeFlat(RallazoImageProcess p_flat, int p_flatSpectrumPosY, RallazoLogger tracer)
        {
            double l_tmpVal = 0;

            // The window spans width/5 on either side of the horizontal centre, e.g. width 1000
            // gives x from 300 to 700.
            int l_width = p_flat.Width / 2;

            int l_x1 = l_width - p_flat.Width / 5;
            int l_x2 = l_width + p_flat.Width / 5;

            // GetBackground returns the level through its out argument, and that level becomes the
            // divisor for the whole flat.
            RallazoIsisProcessing.GetBackground(p_flat, l_x1, l_x2, p_flatSpectrumPosY, out l_tmpVal);

            NormalizeFlat(p_flat, l_tmpVal, tracer);
        }

        /// <summary>
        /// Normalize p_flat with current background between the 2 points
        /// </summary>
        /// <param name="p_flat">Flat Master</param>
        public static void NormalizeFlat(RallazoImageProcess p_flat, PointD p_pt1, PointD p_pt2, RallazoLogger tracer)
        {
            double l_bgVal = 0;

            // calculates the approximated line equation y = ax + b between pt1 and pt2
            double w_diffX = Math.Abs(p_pt1.X - p_pt2.X);
            double w_diffY = Math.Abs(p_pt1.Y - p_pt2.Y);
            // Pixels are sampled along the longer axis, one per unit step, and the other
            // coordinate follows the slope and is truncated to int. The count is the truncated
            // length, so the end point itself is not sampled.
            double[] lineData;

            int index = 0;
            if (w_diffX >= w_diffY)
            {
                lineData = new double[(int)w_diffX];

                var a = (p_pt2.Y - p_pt1.Y) / w_diffX; // dy/dx
                // The step sets the direction along the major axis, and the signed slope makes the
                // minor coordinate follow it. Example: pt1 (10,20) and pt2 (20,25) give 10 samples
                // with x from 10 to 19 and y = (int)(20 + 0.5*index), i.e. 20, 20, 21, 21 … 24.
                int step = p_pt2.X < p_pt1.X ? -1 : 1;

                for (int x = (int)p_pt1.X; index < lineData.Length; x += step)
                {
                    int y = (int)(p_pt1.Y + a * index);

                    lineData[index++] = p_flat.GetAtUnsafe(x, y);
                }
            }
            else
            {
                lineData = new double[(int)w_diffY];

                var a = (p_pt2.X - p_pt1.X) / w_diffY; // dx/dy
                int step = p_pt2.Y < p_pt1.Y ? -1 : 1;

                for (int y = (int)p_pt1.Y; index < lineData.Length; y += step)
                {
                    int x = (int)(p_pt1.X + a * index);

                    lineData[index++] = p_flat.GetAtUnsafe(x, y);
                }
            }

            // The median of the sampled values is used as the level, so a few bright or dark
            // pixels on the line do not shift it.
            l_bgVal = RallazoIsisProcessing.hmedian(lineData);
            NormalizeFlat(p_flat, l_bgVal, tracer);
        }


        /// <summary>
        /// Normalize p_flat with current background between the 2 recs
        /// </summary>
        /// <param name="p_flat">Flat Master</param>
        public static void NormalizeFlat(RallazoImageProcess p_flat, RallazoAreaInt p_rec1, RallazoAreaInt p_rec2, RallazoLogger tracer)
        {
            var l_stat = new RallazoImageStats<double>(p_flat, p_rec1);
            l_stat.Compute();

            var l_stat2 = new RallazoImageStats<double>(p_flat, p_rec2);
            l_stat2.Compute();

            // The two area means are averaged and truncated to an integer, e.g. 1000.6 and 1001.9
            // give 1001.25, which becomes 1001.
            var l_avg = (int)((l_stat.Average + l_stat2.Average) / 2);
            tracer.Info(ERallazoProcessStep.master, String.Format(RallazoStrings.MasterProcess_FlatNormalization, l_avg, l_stat.Average, l_stat2.Average), LogLevel.Expert);
            NormalizeFlat(p_flat, (double)l_avg, tracer);
        }

        /// <summary>
        /// Normalize p_flat with the percentile threshold.
        /// The percentile_threshold must be between 0 and 100
        /// p_flat will be normalized so that the percentile_threshold percent of the data will have a value lower than or equal to the normalized flat
        /// </summary>
        /// <param name="p_flat"></param>
        /// <param name="percentileThreshold"></param>
        public static void NormalizeFlat_Histo(RallazoImageProcess p_flat, double percentileThreshold, RallazoLogger tracer)
        {
            // An empty flat is left as it is.
            if (p_flat.DATA.Length == 0)
                return;

            // Get Data from flat
            double[] dataCopy = new RallazoImageProcess(p_flat).DATA;

            // Sort data in ascending order
            Array.Sort(dataCopy);

            // Get flat spectrum cumulated budget and position
            double flatBudget = 0;
            for (int i = 0; i < dataCopy.Length; ++i)
                flatBudget += dataCopy[i];

            // Iterate on cumulated data in descending order, to get the threshold value
            var limitBudget = flatBudget;
            var limitIndex = dataCopy.Length;
            // The threshold is a share of the summed pixel values, not of the pixel count. The
            // loop removes the largest values until the remaining sum is at or below it. Example:
            // sorted [1,2,3,4] with sum 10 at 50 gives a target of 5; removing 4 leaves 6 and
            // removing 3 leaves 3, so limitIndex is 2 and the level is 3.
            double thresholdCumul = flatBudget * percentileThreshold / 100;

            while (limitBudget > thresholdCumul && limitIndex > 0)
                limitBudget -= dataCopy[--limitIndex];

            // If the loop never runs (e.g. 100 percent, where 10 > 10 is false), limitIndex equals
            // Length, and Math.Min falls back to the largest value.
            double thresholdValue = dataCopy[Math.Min(limitIndex, dataCopy.Length - 1)];

            NormalizeFlat(p_flat, thresholdValue, tracer);
        }

        public static void NormalizeFlat(RallazoImageProcess p_flat, double dFlatLevel, RallazoLogger tracer)
        {
            // A level of 1 would change nothing, and a level of 0 is skipped below, so in both
            // cases the flat stays as it is.
            if (dFlatLevel == 1)
                return;

            double[] l_data = p_flat.DATA;
            int upx = l_data.Length;

            if (dFlatLevel != 0)
                while (upx-- != 0)
                    l_data[upx] /= dFlatLevel;
        }

        public static bool DetectHotPixel(RallazoImageAcq p_img, int p_nbSigma, out Dictionary<int, int> p_outIndexes, RallazoLogger tracer)
        {
            p_outIndexes = new Dictionary<int, int>();

            var l_processImg = new RallazoImageProcess(p_img);
            // Mean and standard deviation are taken over a RallazoImageProcess built from the
            // acquisition image, but the comparison below reads the acquisition pixels directly.
            var l_statResult = l_processImg.DATA.MeanStandardDeviation();

            var l_avg = l_statResult.Item1;
            var l_sigma = l_statResult.Item2;

            // Example: mean 100, sigma 10 and p_nbSigma 5 give a threshold of 150, and every pixel
            // at or above 150 is flagged.
            var l_threshold = l_avg + l_sigma * p_nbSigma;

            // Key and value are both the row-major pixel index. Each index is visited once, so Add
            // never meets a duplicate key. The method returns true in every case.
            for (int upx = 0; upx < p_img.DATA.Length; upx++)
                if (p_img.DATA[upx] >= l_threshold)
                    p_outIndexes.Add(upx, upx);

            tracer.Info(ERallazoProcessStep.master,
                        String.Format(RallazoStrings.HotPixelDetection, p_nbSigma, l_threshold.ToString("#.##"), p_outIndexes.Count),
                        LogLevel.Basic, false);

            return true;
        }

        public static String GetHotPixelsFilename(RallazoObservation observation)
        {
            DateTime date;
            // Set date
            if (!observation.GetImagesDate(out date))
                date = DateTime.Now;

            // Produces Folder\Name\Name_<UTC yyyyMMddHHmmss>_cosme.lst. The 14-digit stamp is the
            // second-to-last '_' field, which ReadHotPixelFile uses to pick the newest file. If
            // the images carry no date, the current time is used.
            return string.Format(@"{0}\{1}\{1}_{2}_{3}", RallazoRunningContext.Instance.Session.Folder, observation.Name, date.ToUniversalTime().ToString("yyyyMMddHHmmss"), "cosme.lst");
        }

        public static bool WriteHotPixelFile(RallazoObservation observation, int image_width)
        {
            String l_path = GetHotPixelsFilename(observation);
            // The file is written from the indexes stored in the observation results, not from a
            // DetectHotPixel call made here.
            Dictionary<int, int> l_listHotPixels = observation.Process.Results.HotPixelsIndexes;

            try
            {
                FileInfo path = new FileInfo(l_path);

                if (!path.Directory.Exists)
                    path.Directory.Create();

                // FileMode.Create replaces any earlier list with the same name.
                using (FileStream fs = new FileStream(l_path, FileMode.Create, FileAccess.Write, FileShare.Read))
                {

                    foreach (int l_indexPixel in l_listHotPixels.Values)
                    {
                        // A row-major index becomes a 1-based position: with width 100, index 250
                        // gives y 2 and x 50, written as "P 51 3".
                        int pixel_y = l_indexPixel / image_width;
                        int pixel_x = l_indexPixel - pixel_y * image_width;

                        string l_content = string.Format("P {0} {1}\n", pixel_x + 1, pixel_y + 1);

                        Byte[] l_values = Encoding.UTF8.GetBytes(l_content);
                        fs.Write(l_values, 0, l_values.Length);
                    }

                    fs.Close();
                }

            }
            catch (Exception excpt)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.HotPixelsCosmeticFileWriteFailure, l_path, excpt.Message), LogLevel.Basic, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the newest cosme list in the session folder and its observation subfolders, where
        /// WriteHotPixelFile saves it, converting 1-based x,y back to
        /// row-major 0-based indexes using map_width.
        /// </summary>
        public static bool ReadHotPixelFile(int map_width, out List<int> pixel_list)
        {
            pixel_list = new List<int>(100);
            String l_path = "";
            bool l_success = true;
            try
            {
                // Find cosme file to read: *_cosme.lst
                var l_dirInfo = RallazoRunningContext.Instance.Session.Folder;
                var l_fileToSearch = "*_cosme.lst";
                FileInfo l_fileFinded = null;
                // The search starts at 0, so only files with a positive stamp can be chosen. When
                // two files have the same stamp, the first one found is kept.
                double l_dateMaxFinded = 0;
                foreach (var l_file in l_dirInfo.GetFiles(l_fileToSearch, SearchOption.AllDirectories))
                {
                    var l_finded = true;
                    var l_tab = l_file.Name.Split('_');
                    double l_val = 0;
                    // The newest file is picked by the numeric second-to-last field after splitting
                    // on '_' (the observation name may hold '_'), so names without a parsable date
                    // field are skipped.
                    if (l_tab.Length < 3
                        || !double.TryParse(l_tab[l_tab.Length - 2], out l_val))
                        l_finded = false;

                    if (l_finded && l_dateMaxFinded < l_val)
                    {
                        l_dateMaxFinded = l_val;
                        l_fileFinded = l_file;
                    }
                }
                // When no file matches, the method returns false without logging, and the list
                // stays empty.
                if (l_fileFinded == null)
                    return false;

                l_path = l_fileFinded.FullName;

                using (FileStream fs = new FileStream(l_path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    byte[] l_content = new byte[fs.Length];
                    fs.Read(l_content, 0, l_content.Length);

                    var l_strContent = Encoding.UTF8.GetString(l_content, 0, l_content.Length);
                    // Text is split on '\n' only. The empty piece after a final newline is skipped
                    // by the length check below.
                    string[] l_lines = l_strContent.Split('\n');

                    foreach (string l_eachLine in l_lines)
                    {
                        if (l_eachLine.Length == 0)
                            continue;

                        string[] l_values = l_eachLine.Split(' ');
                        // A line with fewer than three space-separated fields marks the read as
                        // failed, but the remaining lines are still processed.
                        if (l_values.Length < 3)
                        {
                            l_success = false;
                            continue;
                        }

                        string l_pixel_x = l_values[1];
                        string l_pixel_y = l_values[2];

                        int l_posX;
                        if (!int.TryParse(l_pixel_x, out l_posX))
                            l_success = false;

                        int l_posY;
                        if (!int.TryParse(l_pixel_y, out l_posY))
                            l_success = false;

                        // This reverses WriteHotPixelFile: with map_width 100, "P 51 3" gives
                        // (3-1)*100 + (51-1) = 250.
                        int l_indexPixel = (l_posY - 1) * map_width + (l_posX - 1);
                        pixel_list.Add(l_indexPixel);
                    }

                    fs.Close();
                }

            }
            catch (Exception excpt)
            {
                // Indexes added before the exception stay in pixel_list even though false is
                // returned.
                RallazoLogger.LogError(String.Format(RallazoStrings.HotPixelsCosmeticFileWriteFailure, l_path, excpt.Message), LogLevel.Basic, false);
                l_success = false;
            }

            return l_success;
        }
    }
}
