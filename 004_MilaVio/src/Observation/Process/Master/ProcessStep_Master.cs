/*
 * Builds master calibration frames from a basket of images and provides helpers to normalise flats
 * and find hot pixels. Compute_Median and ComputeMaster_Flat load every image in a basket, combine
 * them into one frame, and can save the result under the basket's master file name. The
 * NormalizeFlat overloads differ only in how they measure a background level. All of them then
 * pass that level to the overload taking a double, which divides the flat by it. DetectHotPixel
 * fills an index list, and WriteHotPixelFile writes the list stored on the observation's process
 * results as text lines.
 */
namespace MilaVio.Observation.Process.Master
{
  using System;
  using System.IO;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

  using MilaVio.Config;
  using MilaVio.Common.Units;
  using MilaVio.Common.Log;

  using MilaVio.Observation.Basket;
  using MilaVio.Observation.Process.Common;
  using MilaVio.Common.Tools;
  using MilaVio.Common.Tools.Isis;

  using MilaVio.Img;

  public class ProcessStep_Master
  {
    /// <summary>
    /// Compute the median between all images provided in p_inBasket
    /// </summary>
    public static bool Compute_Median(RallazoObservation p_obs, RallazoBasket p_inBasket, RallazoLogger p_tracer, bool p_saveFile, out RallazoImageAcq p_outMedian)
    {
      // The median keeps, per pixel, a value that is not pulled by one outlier frame. The result
      // is saved with index -1, which names the basket's master file rather than one of its
      // images.
      p_tracer.LogText(ERallazoProcessStep.unknown, string.Format(Resources.Localization.RallazoStrings.MasterProcess_ComputeMedian, p_inBasket.Header.Name));
      p_outMedian = new RallazoImageAcq();
      RallazoImageAcq[] images = p_inBasket.LoadImages_Acq(p_tracer);

      // With no images there is nothing to combine, so p_outMedian is left as a fresh,
      // uninitialised image and false is returned.
      if (images.Length == 0) { return false; }
      p_outMedian.Median(images);

      if (p_saveFile && !p_outMedian.Save(RallazoProcessStep.GetFileInfo(p_obs.Name, p_inBasket.Header, ERallazoProcessStep.master, -1), true)) { return false; }
      return true;
    }

    //! compute master flat.
    //! If p_useMedian, compute the simple median between all provided image (substract dark)
    //! otherwise use method flatmaster(...) from the freeware Isis 
    public static bool ComputeMaster_Flat(RallazoObservation p_obs, RallazoBasket p_inBasket, RallazoImageProcess p_dark, bool p_useMedian, bool p_saveFile, RallazoLogger p_tracer, out RallazoImageProcess p_outMedian)
    {
      p_tracer.Info(string.Format(Resources.Localization.RallazoStrings.MasterProcess_ComputeMasterFlat, p_inBasket.Header.Name));

      p_outMedian = new RallazoImageProcess();
      RallazoImageProcess[] images = p_inBasket.LoadImages_Process(p_tracer);

      if (images.Length == 0)
      {
        p_tracer.LogText(ERallazoProcessStep.master, Resources.Localization.RallazoStrings.MasterProcess_ComputeMasterFlat_errorNoImage, true);
        return false;
      }
      // A dark of a different size cannot be subtracted pixel by pixel. It is replaced by an
      // all-zero dark sized like the first flat, so the dark subtraction leaves the flat
      // unchanged.
      if (p_dark.DATA.Length != images[0].DATA.Length)
      {
        p_tracer.LogText(ERallazoProcessStep.master, Resources.Localization.RallazoStrings.MasterProcess_FlatBadDark, true);
        p_dark = new RallazoImageProcess();
        p_dark.Init(images[0].Width, images[0].Height);
        Array.Clear(p_dark.DATA, 0, p_dark.DATA.Length);
      }
      if (!p_useMedian)
      {
        if (!p_outMedian.FlatMaster_ISIS(images, p_dark)) { return false; }
      }
      else
      {
        // The offset is removed before normalising so that only the signal above the offset is
        // scaled. It is then added back so the median is taken at the original level.
        RallazoImageProcess offset = new RallazoImageProcess(p_obs.ProcessResults.DarkManager.OFFSET);

        foreach (RallazoImageProcess i in images)
        {
          i.Substract(offset);
        }

        Normalize(images, p_tracer);

        foreach (RallazoImageProcess i in images)
        {
          i.Add(offset);
        }

        p_outMedian.Median(images);

        // The dark is subtracted from the combined median, not from each flat, so it is applied
        // once.
        p_outMedian.Substract(p_dark);
      }
      if (p_saveFile && !p_outMedian.Save(RallazoProcessStep.GetFileInfo(p_obs.Name, p_inBasket.Header, ERallazoProcessStep.master, -1), true)) { return false; }
      return true;
    }

    //! normalize flat
    public static void Normalize(RallazoImageProcess[] p_arImg, RallazoLogger tracer)
    {
      double avg = 0;
      foreach (RallazoImageProcess i in p_arImg)
      {
        avg += i.Average();
      }
      avg /= p_arImg.Length;

      int n = 1;

      foreach (RallazoImageProcess i in p_arImg)
      {
        double ave = i.Average();
        double scale = avg / ave;

        tracer.Info(string.Format(Resources.Localization.RallazoStrings.MasterProcess_Scale, n++, avg.ToString("0.00"), ave.ToString("0.00"), scale.ToString("0.00")));

        // The loop runs j from Length-1 down to 0, multiplying every pixel in place, so the
        // caller's images are modified.
        int j = i.DATA.Length;

        while (j-- != 0)
        {
          i.DATA[j] *= scale;
        }
      }
    }

    /// <summary>
    /// Measures the background in a window spanning a fifth of the width on each side of the
    /// centre, on the spectrum row. For a 1000-pixel-wide flat, xc is 500 and columns 300 to 700
    /// are passed to GetBackground.
    /// </summary>
    public static void NormalizeFlat(RallazoImageProcess p_flat, int p_flatSpectrumPosY, RallazoLogger tracer)
    {
      double background = 0;
      double[] data = p_flat.DATA;
      int xc = p_flat.Width / 2;      
      int xd = xc - (p_flat.Width / 5);
      int xf = xc + (p_flat.Width / 5);
      RallazoIsisProcessing.GetBackground(p_flat, xd, xf, p_flatSpectrumPosY, out background);  
      // limit to background windows
      NormalizeFlat(p_flat, background, tracer);
    }

    public static void NormalizeFlat(RallazoImageProcess p_flat, PointD p_pt1, PointD p_pt2, RallazoLogger tracer)
    {
      double background = 0;
      double[] data = p_flat.DATA;

      // Samples pixels along the segment from p_pt1 toward p_pt2. It steps one pixel along the
      // axis with the larger extent and interpolates the other axis, truncating to int. From
      // (10,20) to (14,22), m is 0.5 and the samples are (10,20), (11,20), (12,21), (13,21). The
      // end point itself is not sampled, because the count is the truncated extent.
      double difX = Math.Abs(p_pt1.X - p_pt2.X);
      double difY = Math.Abs(p_pt1.Y - p_pt2.Y);
      double[] points;
      int p = 0;
      if (difX >= difY)
      {
        points = new double[(int)difX]; 
        double m = (p_pt2.Y - p_pt1.Y) / difX;
        int ir = (p_pt2.X < p_pt1.X ? -1 : 1);
        for (int i = (int)p_pt1.X; p < points.Length; i+=ir )
        {
          int ii = (int)(p_pt1.Y + m * p);
          points[p++] = p_flat.GetAt(i, ii);
        }
      }
      else
      {
        points = new double[(int)difY]; 
        double m = (p_pt2.X - p_pt1.X) / difY;
        int ir = (p_pt2.Y < p_pt1.Y ? -1 : 1);
        for (int i = (int)p_pt1.Y; p < points.Length; i+=ir )
        {
          int ii = (int)(p_pt1.X + m * p);
          points[p++] = p_flat.GetAt(ii, i);
        }
      }
      // The median of the sampled values is used as the level, so a few bright or dark pixels
      // along the line do not shift it.
      background = RallazoIsisProcessing.hmedian(points);    
      NormalizeFlat(p_flat, background, tracer);
    }


    public static void NormalizeFlat(RallazoImageProcess p_flat, RallazoAreaInt p_rec1, RallazoAreaInt p_rec2, RallazoLogger tracer)
    {
      double background = 0;
      double[] data = p_flat.DATA;

      RallazoImageStats<double> rect1Stats = new RallazoImageStats<double>(p_flat, p_rec1);
      rect1Stats.Compute();
      RallazoImageStats<double> rect2Stats = new RallazoImageStats<double>(p_flat, p_rec2);
      rect2Stats.Compute();

      // The level is the mean of the two rectangle averages, truncated to a whole number. For
      // example, averages of 1000.4 and 1001.0 give 1000.7, which becomes 1000.
      background = (int)((rect1Stats.Average + rect2Stats.Average) / 2);

      tracer.Info(string.Format(Resources.Localization.RallazoStrings.MasterProcess_FlatNormalization, background, rect1Stats.Average, rect2Stats.Average));

      NormalizeFlat(p_flat, background, tracer);
    }

    /// <summary>
    /// Divides every pixel in place by dFlatLevel. A level of 1 would change nothing, and a level
    /// of 0 would divide by zero, so both leave the flat untouched.
    /// </summary>
    public static void NormalizeFlat(RallazoImageProcess p_flat, double dFlatLevel, RallazoLogger tracer)
    {
      if (dFlatLevel == 1) { return; }
      double[] data = p_flat.DATA;
      int length = data.Length;

      if (dFlatLevel != 0)
      {
        while (length-- != 0)
        {
          data[length] /= dFlatLevel;
        }
      }
    }

    /// <summary>
    /// Flags every pixel at or above the mean plus p_nbSigma standard deviations, computed over the
    /// whole image. For a mean of 500, a deviation of 20 and p_nbSigma 3, the threshold is 560. The
    /// result is always true.
    /// </summary>
    public static bool DetectHotPixel(RallazoImageAcq p_img, int p_nbSigma, out List<int> p_outIndexes, RallazoLogger tracer)
    {
      p_outIndexes = new List<int>();
      RallazoImageProcess proc = new RallazoImageProcess(p_img);
      var stats = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(proc.DATA);

      double avg = stats.Item1;
      double stdDev = stats.Item2;
      double threshold = avg + p_nbSigma * stdDev;
      for (int i = 0; i < p_img.DATA.Length; i++)
      {
        if (p_img.DATA[i] >= threshold)
        {
          p_outIndexes.Add(i);
        }
      }

      tracer.Info(string.Format(Resources.Localization.RallazoStrings.HotPixelDetection, p_nbSigma, threshold, p_outIndexes.Count));
      return true;
    }

    /// <summary>
    /// This method write a file to describe the location of the hot pixels.
    /// It can be loaded by MaximDL software as a mask to correct the cosmic hit
    /// </summary>
    /// <param name="obs">Observation object</param>
    /// <param name="mapWidth">with of the image (number of pixels in axis X)</param>
    /// <returns></returns>
    public static bool WriteHotPixelFile(RallazoObservation obs, int mapWidth)
    {
      string fileName = "";
      try
      {
        List<int> indexes = obs.ProcessResults.HotPixelsIndexes;
        DateTime d;
        if (!obs.GetImagesDate(out d)) { d = DateTime.Now; }
        // The file goes into the active session folder. Its name is built from the observation
        // name and the image date, or the current time when no image date is available.
        fileName = String.Format("{0}\\{1}_{2}_{3}",
          MilaVio.Common.Context.RallazoRunningContext.Instance.ActiveSession.Folder, obs.Name, d.ToString("yyyyMMddHHmmss"), "cosme.lst");
        using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
        {
          foreach (int idx in obs.ProcessResults.HotPixelsIndexes)
          {
            // coord in map
            int col = (int)(idx / mapWidth);
            int row = (int)(idx - (col * mapWidth));
            // to Maxim coordinates
            string data = String.Format("P {0} {1}\n", row + 1, col + 1);
            byte[] toWrite = Encoding.UTF8.GetBytes(data);
            fs.Write(toWrite, 0, toWrite.Length);
          }
          fs.Close();
        }
        return true;
      }
      catch (Exception ex)
      {
        // Any failure, such as opening or writing the file, is logged with the file name and
        // reported as false instead of being thrown.
        RallazoLogger.LogError(String.Format(Resources.Localization.RallazoStrings.HotPixelsCosmeticFileWriteFailure, fileName, ex.Message), LogLevel.Basic, false);

      }
      return false;
    }
  }
}
