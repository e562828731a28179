/*
 * Measures angles in a spectrum image inside a rectangular sub-area. Tilt and smile pass the
 * area's corners to RallazoIsisProcessing and return its results unchanged. Slant is computed
 * here: it finds the brightest column on the area's bottom row and on its top row, refines each to
 * a sub-pixel barycenter, and turns the horizontal shift between the two over their row distance
 * into an angle in degrees. Area coordinates are 1-based, and pixels are read row-major from DATA.
 */
using FITS;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Units;

namespace MilaVio.Img.Process
{
  static class RallazoImage_ProcessAlgo
  {

    /// <summary>
    /// Calculate tilt angle.
    /// </summary>
    /// <param name="p_img"></param>
    /// <param name="p_inSubArea"></param>
    /// <param name="p_outAngle"></param>
    static public void ComputeTilt(RallazoImageAcq p_img, RallazoAreaInt p_inSubArea, out double p_outAngle)
    {
      p_outAngle = 0;
      // The corners go out as (Left, Bottom) and (Right, Top), and l_ori writes the angle straight
      // into the out parameter.
      int x0 = p_inSubArea.Left;
      int y0 = p_inSubArea.Bottom;
      int x1 = p_inSubArea.Right;
      int y1 = p_inSubArea.Top;
      RallazoIsisProcessing.l_ori(p_img, x0, y0, x1, y1, out p_outAngle);
    }


    /// <summary>
    /// Uses the same corner order as ComputeTilt, and compute_smile fills all three out parameters
    /// directly.
    /// </summary>
    static public void ComputeSmile(RallazoImageAcq p_img, RallazoAreaInt p_inSubArea, out double p_outX0, out double p_outY0, out double p_outRadius)
    {
      int x0 = p_inSubArea.Left;
      int y0 = p_inSubArea.Bottom;
      int x1 = p_inSubArea.Right;
      int y1 = p_inSubArea.Top;

      RallazoIsisProcessing.compute_smile(p_img, x0, y0, x1, y1, out p_outX0, out p_outY0, out p_outRadius);
    }

    /// <summary>
    /// Calculate slant angle.
    /// </summary>
    static public void ComputeSlant(RallazoImageAcq p_img, RallazoAreaInt p_inSubArea, out double p_outAngle)
    {

      // Corners are 1-based: row y reads DATA row y-1, and column x reads index x-1.
      int x0 = p_inSubArea.Left;
      int y0 = p_inSubArea.Bottom;
      int x1 = p_inSubArea.Right;
      int y1 = p_inSubArea.Top;

      int i, j;
      int val;
      int xsl = 0;
      int I_MAX;
      int I_TMP_DATA_MIN;
      int I_TMP_DATA_MAX_BOTTOM = -1000;
      int I_TMP_DATA_MAX_TOP = -1000;
      double cxsl, sum, tmp;
      double xslBottom, xslTop;
      // J is the row length used in the index row*J + column, and K is the number of rows.
      int J = p_img.Width, K = p_img.Height;

      // Sorting each pair lets the caller give corners in any order, so x0 <= x1 and y0 <= y1 from
      // here on.
      if (x1 < x0)
      {
        int swap = x1;
        x1 = x0;
        x0 = swap;
      }

      if (y1 < y0)
      {
        int swap = y1;
        y1 = y0;
        y0 = swap;
      }

      if (x0 < 1)
        x0 = 2;

      // A right edge beyond the width is pulled back so the scan stays inside one row.
      if (x1 > J)
        x1 = J - 1;

      //search column of maximum on the bottom line
      I_MAX = -1032768;
      i = y0 - 1;
      // Scans columns x0-1 to x1-1 of the bottom row, and the strict > keeps the leftmost of equal
      // maxima.
      for (j = x0 - 1; j < x1; j++)
      {
        val = p_img.DATA[i * J + j];
        if (val > I_MAX)
        {
          xsl = j;
          I_MAX = val;
        }
      }

      //calculate the barycenter around the maximum
      cxsl = 0;
      sum = 0;
      i = y0 - 1;
      // The shifted row is used only for the barycenter, while the maximum above came from the
      // unshifted row.
      if (i == 0)
        i++; //first line ignored
      if (i == K - 1)
        i--; //last line ignored

      I_TMP_DATA_MIN = 1032767;
      // The window holds 15 columns, xsl-7 to xsl+7, clipped to the image, and its minimum becomes
      // the baseline subtracted below.
      for (j = -7; j < 8; j++)
      {
        if ((xsl + j >= 0) && (xsl + j < J))
        {
          val = p_img.DATA[i * J + j + xsl];
          if (val < I_TMP_DATA_MIN)
            I_TMP_DATA_MIN = val;
          if (val > I_TMP_DATA_MAX_BOTTOM)
            I_TMP_DATA_MAX_BOTTOM = val;
        }
      }

      // Each column's weight is the sum of it and its two neighbours, each minus the baseline.
      // Example: weights symmetric around xsl = 100 give a barycenter of exactly 100.0.
      for (j = -7; j < 8; j++)
      {
        if ((xsl + j >= 0) && (xsl + j < J))
        {
          int TMP1 = p_img.DATA[i * J + j + xsl] - I_TMP_DATA_MIN;
          int TMP0 = p_img.DATA[i * J + j - 1 + xsl] - I_TMP_DATA_MIN;
          int TMP2 = p_img.DATA[i * J + j + 1 + xsl] - I_TMP_DATA_MIN;

          tmp = (double)TMP0 + (double)TMP1 + TMP2;
          cxsl += (xsl + j) * tmp;
          sum += tmp;
        }
      }

      // The +1 converts back to 1-based columns, for example barycenter 100.0 becomes 101.0.
      xslBottom = cxsl / sum + 1;

      //search column of maximum on the top line
      I_MAX = -1032768;
      // Repeats the same maximum search and barycenter on the top row y1.
      i = y1 - 1;
      for (j = x0 - 1; j < x1; j++)
      {
        val = p_img.DATA[i * J + j];
        if (val > I_MAX)
        {
          xsl = j;
          I_MAX = val;
        }
      }

      //calculate the barycenter around the maximum
      cxsl = 0;
      sum = 0;
      i = y1 - 1;
      if (i == 0)
        i++; //first line ignored
      if (i == K - 1)
        i--; //last line ignored

      I_TMP_DATA_MIN = 1032767;
      for (j = -7; j < 8; j++)
      {
        if ((xsl + j >= 0) && (xsl + j < J))
        {
          val = p_img.DATA[i * J + j + xsl];
          if (val < I_TMP_DATA_MIN)
            I_TMP_DATA_MIN = val;
          if (val > I_TMP_DATA_MAX_TOP)
            I_TMP_DATA_MAX_TOP = val;
        }
      }

      for (j = -7; j < 8; j++)
      {
        if ((xsl + j >= 0) && (xsl + j < J))
        {
          int TMP1 = p_img.DATA[i * J + j + xsl] - I_TMP_DATA_MIN;
          int TMP0 = p_img.DATA[i * J + j - 1 + xsl] - I_TMP_DATA_MIN;
          int TMP2 = p_img.DATA[i * J + j + 1 + xsl] - I_TMP_DATA_MIN;

          tmp = (double)TMP0 + (double)TMP1 + TMP2;
          cxsl += (xsl + j) * tmp;
          sum += tmp;
        }
      }

      xslTop = cxsl / sum + 1;

      /*CALCULATE THE ORIENTATION*/
      p_outAngle = System.Math.Atan((xslBottom - xslTop) / (y1 - y0)) * 180.0 / 3.141592654;
    }
  }
}
