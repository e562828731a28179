/*
 * Scores one triplet hypothesis for wavelength calibration. Create fits a degree-2 polynomial from
 * three detected pixels to three master wavelengths and converts every detected pixel with it.
 * Identify then pairs each reference wavelength, in order, with the nearest converted line and
 * sums the distances in residu_total. LineAssociationData holds one such pairing and keeps the
 * closest candidate offered to it. BestOf lets a holder keep whichever combination has the smaller
 * total, and DeepClone copies a combination so that later changes do not reach the copy.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;

using MilaVio.Resources.Localization;
using MilaVio.Common.Log;
using MilaVio.Spectrum.Lines;

namespace MilaVio.Algorithms.AutomaticCalibration.Process.Identification
{
    public class LinesCombinationData
    {
        #region Fields

        /// <summary>
        /// Sum of the absolute wavelength distances of all identified lines; it starts at MaxValue,
        /// so any scored combination beats a fresh holder in BestOf.
        /// </summary>
        public double residu_total = Double.MaxValue;

        public int I;   // Indexes of sequential lines in the pixel based array
        public int J;
        public int K;
        /// <summary>
        /// One entry per reference wavelength, in the order of the reference array.
        /// </summary>
        public LineAssociationData[] Lines = new LineAssociationData[0];


        /// <summary>
        /// Computed coeffs for spectral conversion
        /// </summary>
        public double[] Coefs_polynome = new double[0];

        /// <summary>
        /// I, J, K detected pixels
        /// </summary>
        public double[] TripletPix = new double[3];

        /// <summary>
        /// I, J, K reference wavelength
        /// </summary>
        public double[] TripletMaitreLambda = new double[3];


        #endregion
        #region Methods


        // Deep copy
        public LinesCombinationData DeepClone()
        {
            // Arrays are cloned and each association is cloned in turn, so the copy shares no
            // array with this object.
            LinesCombinationData result = new LinesCombinationData()
            {
                I = this.I,
                J = this.J,
                K = this.K,
                residu_total = this.residu_total,
                Coefs_polynome = (Double[])this.Coefs_polynome.Clone(),
                TripletPix = (Double[])this.TripletPix.Clone(),
                TripletMaitreLambda = (Double[])this.TripletMaitreLambda.Clone()
            };

            result.Lines = new LineAssociationData[this.Lines.Length];

            for (int i = 0; i < Lines.Length; i++)
            {
                result.Lines[i] = this.Lines[i].DeepClone();
            }

            return result;
        }


        /// <summary>
        /// Expects i, j and k to be valid indexes into raies_detectees_pix; every association
        /// starts unmatched with Distance at MaxValue.
        /// </summary>
        public void Init(double[] raies_reference_lambda, int i, int j, int k, double[] raies_detectees_pix)
        {
            InitListRaie(raies_reference_lambda);

            Lines = new LineAssociationData[raies_reference_lambda.Length];
            for (int ir = 0; ir < raies_reference_lambda.Length; ir++)
            {
                Lines[ir] = new LineAssociationData();
                Lines[ir].TheoreticalWavelength = raies_reference_lambda[ir];
            }

            SetIJK(i, j, k);
            SetTriplet(raies_detectees_pix[i], raies_detectees_pix[j], raies_detectees_pix[k]);
        }

        private void InitListRaie(double[] arRaie)
        {
        }

        public bool Identify(double[] raies_detectee_lambda, double[] raies_detectee_pix, double max_residu, bool force_all_line_check)
        {
            bool ok = true;

            residu_total = 0;
            for (int ir = 0; ir < Lines.Length; ir++)
            {
                                                                                                // start identification at the first searched line or the detected line following the last identified line
                for (int id = ir == 0 ? 0 : (Lines[ir - 1].IndexInDetectedLines + 1); id < raies_detectee_lambda.Length; id++)
                {
                    Lines[ir].BestOf(raies_detectee_lambda[id], raies_detectee_pix[id], id);
                }

                // A distance over max_residu stops at once unless force_all_line_check asks for
                // every line to be scored; the call then still fails, but residu_total covers all
                // lines. A reference left with no candidate keeps Distance at MaxValue and fails
                // here for any finite max_residu.
                if (Lines[ir].Distance > max_residu)
                    if (force_all_line_check)
                        ok = false;
                    else
                        return false;

                residu_total += Lines[ir].Distance;
            }
            return ok;
        }

        public void SetIJK(int i, int j, int k)
        {
            I = i; J = j; K = k;
        }

        public void SetTriplet(double t1, double t2, double t3)
        {
            TripletPix[0] = t1;
            TripletPix[1] = t2;
            TripletPix[2] = t3;
        }


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(Coefs_polynome.Length);
            foreach (double coef in Coefs_polynome)
                sb.Append(coef.ToString("0.000") + "; ");

            // The value printed as RMS is residu_total, the plain sum of distances.
            return string.Format($"i:{I} j:{J} k:{K} RMS:{residu_total}, coef={sb.ToString()} ");
        }


        /// <param name="raies_reference_lambda">Searched lines</param>
        /// <param name="i">line index in searched line array</param>
        /// <param name="j">line index in searched line array</param>
        /// <param name="k">line index in searched line array</param>
        /// <param name="raies_detectees_pix">Detected line pixels array</param>
        /// <param name="RaiesMaitresLambda">Master lines used for the regression</param>
        /// <param name="max_residu">max acceptable error betzeen to fitted positions</param>
        public static bool Create(double[] raies_reference_lambda,
                           int i, int j, int k,
                           double[] raies_detectees_pix,
                           double[] RaiesMaitresLambda,
                           double max_residu,
                           bool force_identification,
                           out LinesCombinationData combination)

        {
            combination = new LinesCombinationData();
            // The caller's master array is stored by reference, not copied.
            combination.TripletMaitreLambda = RaiesMaitresLambda;

            combination.Init(raies_reference_lambda, i, j, k, raies_detectees_pix);
            // Maps pixel to wavelength through the three triplet points; the same coefficients
            // then convert every detected pixel.
            combination.Coefs_polynome = AutomaticCalibrationProcess.polyfit(combination.TripletPix, RaiesMaitresLambda, 2);

            double[] raies_detectees_lambda = AutomaticCalibrationProcess.polynome(raies_detectees_pix, combination.Coefs_polynome);

            // identification des raies détectées qui correspondent aux raies de référence [Line line].
            if (!combination.Identify(raies_detectees_lambda, raies_detectees_pix, max_residu, force_identification))
            {
                // On failure the out combination is still set, so a caller can keep the failed
                // scoring.
                return false;
            }

            return true;
        }

        /// <summary>
        /// When combination's total is strictly smaller, this holder takes its lines, score,
        /// indexes, coefficients and triplet pixels. The arrays are shared, not copied, and
        /// TripletMaitreLambda is left as it is.
        /// </summary>
        public bool BestOf(LinesCombinationData combination)
        {
            if (combination.residu_total < residu_total)
            {
                Lines = combination.Lines;
                residu_total = combination.residu_total;

                I = combination.I;
                J = combination.J;
                K = combination.K;

                Coefs_polynome = combination.Coefs_polynome;
                TripletPix = combination.TripletPix;
                return true;
            }
            return false;
        }

        public bool IsTrunkatedTriplet(int t1, int t2, int t3, int precision = 1)
        {
            // Each triplet pixel must lie strictly within precision of its integer: with precision
            // 1, 120.4 matches 120 and 121.0 does not.
            if (Math.Abs(TripletPix[0] - t1) < precision && Math.Abs(TripletPix[1] - t2) < precision && Math.Abs(TripletPix[2] - t3) < precision)
                return true;

            return false;
        }


        public bool IsIndex(int i, int j, int k)
        {
            if (I == i && J == j && K == k)
                return true;

            return false;
        }

        #endregion
    }


    public class LineAssociationData
    {
        #region Fields

        /// <summary>
        /// TheoreticalWavelength is one reference wavelength; the other fields describe its closest
        /// detected line so far, and Distance and deviation stay at MaxValue until BestOf accepts a
        /// candidate.
        /// </summary>
        public double TheoreticalWavelength;
        public double DetectedPixel;
        public int IndexInDetectedLines;

        public double Distance = Double.MaxValue;

        private double deviation = Double.MaxValue;

        /// <summary>
        /// BestOf keeps the signed deviation of the match, so this lies on the matched side of
        /// TheoreticalWavelength. It is huge while the line is still unmatched.
        /// </summary>
        public double DetectedWavelength { get => TheoreticalWavelength + deviation; }
        #endregion

        #region Methods

        public LineAssociationData DeepClone()
        {
            LineAssociationData result = new LineAssociationData()
            {
                TheoreticalWavelength = this.TheoreticalWavelength,
                DetectedPixel = this.DetectedPixel,
                IndexInDetectedLines = this.IndexInDetectedLines,
                Distance = this.Distance,
                deviation = this.deviation
            };


            return result;
        }

        public override string ToString()
        {
            return TheoreticalWavelength.ToString("0.##") + " " + DetectedPixel.ToString("0.##");
        }

        public bool BestOf(double raie_associee_lambda, double raie_associee_pix, int raie_associee_index)
        {
                // calcul du résidu
            double distance_tmp = Math.Abs(raie_associee_lambda - TheoreticalWavelength);

            // Ties keep the earlier candidate, since only a strictly smaller distance replaces it.
            if (Distance <= distance_tmp)
                return false;       // nothing to do

            Distance = distance_tmp;
            deviation = raie_associee_lambda - TheoreticalWavelength;
            IndexInDetectedLines = raie_associee_index;
            DetectedPixel = raie_associee_pix;

            return true;
        }

        #endregion
    }
}
