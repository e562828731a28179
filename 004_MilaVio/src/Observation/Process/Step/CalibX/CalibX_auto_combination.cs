/*
 * Keeps the best-scoring three-line combination seen during a search. BestOf accepts a candidate
 * only when its total residual beats the stored minimum. It then records the candidate's indices,
 * coefficients, wavelengths and pixel triplet, and pushes the earlier minima down into ResTotMin2
 * and ResTotMin3. IsTrunkatedTriplet and IsIndex let callers test whether a candidate matches the
 * stored one.
 */
using System;
using MathNet.Numerics.LinearAlgebra.Double;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Inner data class to hold a n-lines-combination results
    /// </summary>
    internal class CalibX_auto_combination
    {
        /// <summary>
        /// Starting at double.MaxValue lets the first finite residual passed to BestOf win.
        /// </summary>
        public double ResTotMin = double.MaxValue;
        public double ResTotMin2 = double.MaxValue;
        public double ResTotMin3 = double.MaxValue;
        public double[] RaiesOptimLambda = new double[0];
        public double[] Coefs_polynome = new double[0];
        /// <summary>
        /// SetTriplet writes into this array in place, while BestOf replaces it with a clone of the
        /// caller's array.
        /// </summary>
        public double[] TripletPix = new double[3];

        public int I;
        public int J;
        public int K;
        public double RMS;

        public void SetIJK(int i, int j, int k)
        {
            I = i;
            J = j;
            K = k;
        }

        public void SetTriplet(double t1, double t2, double t3)
        {
            TripletPix[0] = t1;
            TripletPix[1] = t2;
            TripletPix[2] = t3;
        }

        public override string ToString()
        {
            System.Text.StringBuilder _strCoef = new System.Text.StringBuilder(Coefs_polynome.Length);
            foreach (double _coef in Coefs_polynome) _strCoef.Append(_coef.ToString("0.000") + "; ");
            return string.Format("i:{0} j:{1} k:{2} RMS:{3}, coef={4} ", I, J, K, RMS, _strCoef.ToString());
        }

        /// <summary>
        /// Only a strictly smaller total is taken, so a tie keeps the earlier candidate. Example:
        /// stored minima 5, 7, 9 and a new total of 3 become 3, 5, 7, and 9 is dropped. A total
        /// that is not a new minimum leaves all three unchanged. RaiesDetecLambda and tcoeff are
        /// kept by reference while triplet_pix is cloned, so callers must not reuse the first two
        /// arrays.
        /// </summary>
        public bool BestOf(double[] RaiesDetecLambda, double[] residu, double ResiduTotal,
            int[] indexLines, double[] correspDetLines_pix, int p_i, int p_j, int p_k,
            double[] tcoeff, double[] triplet_pix)
        {
            if (ResiduTotal < ResTotMin)
            {
                RaiesOptimLambda = RaiesDetecLambda;
                ResTotMin3 = ResTotMin2;
                ResTotMin2 = ResTotMin;
                ResTotMin = ResiduTotal;
                I = p_i;
                J = p_j;
                K = p_k;
                Coefs_polynome = tcoeff;
                TripletPix = triplet_pix.Clone() as double[];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Math.Truncate cuts toward zero, so a stored 12.7 matches 12 and -0.5 matches 0.
        /// </summary>
        public bool IsTrunkatedTriplet(int t1, int t2, int t3)
        {
            if (System.Math.Truncate(TripletPix[0]) == t1 &&
                System.Math.Truncate(TripletPix[1]) == t2 &&
                System.Math.Truncate(TripletPix[2]) == t3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters: a stored (3, 2, 1) does not match (1, 2, 3).
        /// </summary>
        public bool IsIndex(int i, int j, int k)
        {
            if (I == i && J == j && K == k)
            {
                return true;
            }
            return false;
        }
    }
}
