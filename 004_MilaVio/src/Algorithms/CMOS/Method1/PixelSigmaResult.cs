/*
 * Holds one pixel's position, ADU and neighbourhood statistics; IsKernelMaxAdu is a field so that
 * GetKernel can write it through an out argument.
 */
using System;
namespace MilaVio.Algorithms.CMOS.Method1
{
    public class PixelSigmaResult
    {
        public int X;
        public int Y;
        public int Index;
        public bool IsKernelMaxAdu;
        public int ADU { get; set; }
        public double Mean { get; set; }
        public double Median { get; set; }
        public double Sigma { get; set; }

        public int SigmaLevel { get; set; }
        /// <summary>
        /// One-based coordinates for display.
        /// </summary>
        public int UI_X { get { return (X + 1); } }
        public int UI_Y { get { return (Y + 1); } }
    }
}
