using MilaVio.Common.Log;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Units;
using MilaVio.Resources.Localization;
using System;

namespace MilaVio.Img
{
    /// <summary>
    /// An object to handle the Full Width at Half Maximum.
    /// </summary>
    public class RallazoFWHM
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public RallazoFWHM()
        {
            X    = 0.0;
            Y    = 0.0;
            PosX = 0.0;
            PosY = 0.0;
        }

        /// <summary>
        /// Width in X.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Width in Y.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Position in X.
        /// </summary>
        public double PosX { get; set; }

        /// <summary>
        /// Position in Y.
        /// </summary>
        public double PosY { get; set; }

        public override string ToString()
        {
            // Values use the current culture's number format, so the decimal separator may be a
            // comma.
            return "X:" + X.ToString() + "; Y:" + Y.ToString() + "; PosX:" + PosX.ToString() + "; PosY:" + PosY.ToString();
        }

        /// <summary>
        /// Compute the Full Width at Half Maximum.
        /// </summary>
        /// <param name="p_inImage">The image to process.</param>
        /// <param name="p_inWorkingArea">The area to process.</param>
        /// <returns>True if process is successful, false if not.</returns>
        public bool Compute(RallazoImageAcq p_inImage, RallazoAreaInt p_inWorkingArea)
        {
            try
            {
                double l_FwhmX, l_FwhmY, l_PosX, l_PosY;
                // The Isis image covers only the working area, so the measure runs over its full
                // extent starting at 0,0 and returns positions relative to that area.
                IsisStats.l_fwhm(p_inImage.CreateIsisImage(p_inWorkingArea), 0, 0, p_inWorkingArea.Width, p_inWorkingArea.Height, out l_FwhmX, out l_FwhmY, out l_PosX, out l_PosY);
                X    = l_FwhmX;
                Y    = l_FwhmY;
                // Shift back to whole-image coordinates; for example a centre at 12.5 in an area
                // whose Left is 100 becomes 112.5.
                PosX = l_PosX + p_inWorkingArea.Left;
                // Y is offset by Bottom, not Top, so the area's Bottom edge is taken as its Y
                // origin.
                PosY = l_PosY + p_inWorkingArea.Bottom;

                return true;
            }
            catch(Exception l_e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoFWHM_Compute_error, l_e.Message), LogLevel.Basic, false);
                return false;
            }
        }
    }
}
