/*
 * Fits a straight line y = dA*x + dB to the first iNbVal points by ordinary least squares, using
 * the means of x, y, x*y and x^2.
 */
namespace MilaVio.Common.Tools.Isis
{
    class MathLib2
    {




        private const double MachineEpsilon = 5.0E-16;
        private const double MaxRealNumber = 1.0E300;
        private const double MinRealNumber = 1.0E-300;




        public static void RegLin(double[] dTabX, double[] dTabY, int iNbVal, ref double dA, ref double dB)
        {

            double dSum = 0;
            double dSumX = 0;
            double dSumY = 0;
            double dSumX2 = 0;

            double dMoyenneX;
            double dMoyenneY;
            double dMoyenneXY;
            double dMoyenneX2;



            dA = 0.0;
            dB = 0.0;


            for (int i = 0; i < iNbVal; i++)
            {

                dSumX = dSumX + dTabX[i];
                dSumY = dSumY + dTabY[i];
                dSum = dSum + (dTabX[i] * dTabY[i]);
                dSumX2 = dSumX2 + (dTabX[i] * dTabX[i]);

            }


            dMoyenneX = dSumX / iNbVal;
            dMoyenneY = dSumY / iNbVal;
            dMoyenneXY = (1.0 / iNbVal) * dSum;
            dMoyenneX2 = (1.0 / iNbVal) * dSumX2;

            // dA and dB stay 0 when the mean of x^2 is 0, as when every x is 0. Example: (0,1),
            // (1,3), (2,5) give dA = 2 and dB = 1.
            if (dMoyenneX2 != 0)
            {
                dA = (dMoyenneXY - (dMoyenneX * dMoyenneY)) / (dMoyenneX2 - (dMoyenneX * dMoyenneX));
                dB = dMoyenneY - (dA * dMoyenneX);
            }

        }

    }
}
