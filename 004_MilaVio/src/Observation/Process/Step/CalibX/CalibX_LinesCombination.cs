/*
 * Represents one candidate wavelength calibration built from a triplet of detected line positions,
 * and scores it against a list of reference wavelengths. Create fills a new combination through
 * Init and fits an order-2 polynomial from the three triplet pixels to the three master
 * wavelengths. It then maps every detected pixel through that polynomial and calls Identify, which
 * pairs each reference line with its nearest computed wavelength via AssociatedLine.BestOf and
 * sums the distances into residu_total. The combination-level BestOf lets a caller keep the lowest
 * total across many candidates, and DeepClone gives an independent snapshot of one. IsIndex and
 * IsTrunkatedTriplet let a caller recognise a given triplet by its indices or by rounded pixel
 * positions.
 */
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using System;
using System.IO.Compression;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MilaVio.Observation.Process.Step.CalibX
{
    public class CalibX_LinesCombination
    {
        /// <summary>
        /// Sum of the absolute per-line distances computed by Identify; it starts at
        /// double.MaxValue so a fresh instance loses to any scored combination in BestOf.
        /// </summary>
        public double residu_total = double.MaxValue;
        public int I = 0; // Indices temporaire du triplet de raies maîtres triées par proximité
        public int J = 0;
        public int K = 0;
        /// <summary>
        /// One entry per reference wavelength, in the order of the array passed to Init; Identify
        /// fills each entry with its matched detected line.
        /// </summary>
        public AssociatedLine[] Lines = new AssociatedLine[0];
        /// <summary>
        /// Polynomial coefficients from CalibX_auto.polyfit mapping pixel to wavelength; empty
        /// until Create computes them.
        /// </summary>
        public double[] Coefs_polynome = new double[] { };
        /// <summary>
        /// Pixel positions of the detected lines at indices I, J and K, overwritten in place by
        /// SetTriplet.
        /// </summary>
        public double[] TripletPix = new double[] { 0.0, 0.0, 0.0 };
        /// <summary>
        /// Wavelengths the triplet is fitted to; Create stores the caller's array reference itself,
        /// and the combination-level BestOf leaves this field as it was.
        /// </summary>
        public double[] TripletMaitreLambda = new double[] { 0.0, 0.0, 0.0 };
        /// <summary>
        /// Pairing of one reference wavelength with the detected line whose computed wavelength
        /// lies closest to it.
        /// </summary>
        public class AssociatedLine
        {
            public double TheoreticalWavelength;
            public double DetectedPixel;
            public int IndexInDetectedLines;
            /// <summary>
            /// Absolute gap between the reference and matched wavelengths; double.MaxValue means no
            /// candidate has been accepted yet.
            /// </summary>
            public double Distance = double.MaxValue;
            private double deviation = double.MaxValue;
            /// <summary>
            /// BestOf keeps the signed deviation of the match, so this is the measured wavelength.
            /// </summary>
            public double DetectedWavelength => TheoreticalWavelength + deviation;
            /// <summary>
            /// Field-by-field copy that includes the private deviation, so a cloned line reports
            /// the same DetectedWavelength.
            /// </summary>
            public AssociatedLine DeepClone() => new AssociatedLine()
            {
                TheoreticalWavelength = TheoreticalWavelength,
                DetectedPixel = DetectedPixel,
                IndexInDetectedLines = IndexInDetectedLines,
                Distance = this.Distance,
                deviation = this.deviation,
            };
            public override string ToString() => TheoreticalWavelength.ToString("0.##") + " " + DetectedPixel.ToString("0.##");
            /// <summary>
            /// Offers one detected line as a candidate and keeps it only if it is strictly closer
            /// than the current match, so on a tie the earlier candidate stays; returns true when
            /// the match was replaced.
            /// </summary>
            public bool BestOf(
                double raie_associee_lambda,
                double raie_associee_pix,
                int raie_associee_index)
            {
                var dist = Math.Abs(raie_associee_lambda - TheoreticalWavelength);
                if (this.Distance <= dist)
                {
                    return false; // l'existant est meilleur
                }
                // Example: reference 500.0 and candidate 499.2 give Distance 0.8 and deviation
                // -0.8, so DetectedWavelength is 500.0 - 0.8 = 499.2.
                this.Distance = dist;
                this.deviation = raie_associee_lambda - TheoreticalWavelength;
                this.IndexInDetectedLines = raie_associee_index;
                this.DetectedPixel = raie_associee_pix;
                return true;
            }
        }
        /// <summary>
        /// Copies the scalars, clones the three arrays and clones every AssociatedLine, so later
        /// Identify or SetTriplet calls on either object leave the other untouched.
        /// </summary>
        public CalibX_LinesCombination DeepClone()
        {
            var ret = new CalibX_LinesCombination()
            {
                I = this.I,
                J = this.J,
                K = this.K,
                residu_total = this.residu_total,
                Coefs_polynome = this.Coefs_polynome.Clone() as double[],
                TripletPix = TripletPix.Clone() as double[],
                TripletMaitreLambda = TripletMaitreLambda.Clone() as double[],
            };
            ret.Lines = new AssociatedLine[this.Lines.Length];
            for (int idxline = 0; idxline < this.Lines.Length; idxline++)
                ret.Lines[idxline] = Lines[idxline].DeepClone();
            return ret;
        }
        /// <summary>
        /// Prepares a combination for scoring; i, j and k are stored and also used to index
        /// raies_detectees_pix, so each must be a valid index of that array.
        /// </summary>
        public void Init(
            double[] raies_reference_lambda,
            int i, int j, int k,
            double[] raies_detectees_pix)
        {
            InitListRaie(raies_reference_lambda);
            SetIJK(i, j, k); // Indices des raies de référence
            SetTriplet(raies_detectees_pix[i], raies_detectees_pix[j], raies_detectees_pix[k]);
        }
        void InitListRaie(double[] arRaie)
        {
            // Replaces any previous matches with fresh lines whose Distance is double.MaxValue.
            this.Lines = new AssociatedLine[arRaie.Length];
            for (int iRaie = 0; iRaie < arRaie.Length; iRaie++)
            {
                this.Lines[iRaie] = new AssociatedLine();
                Lines[iRaie].TheoreticalWavelength = arRaie[iRaie];
            }
        }
        // force_all_line_check = true pour étudier toutes les raies
        public bool Identify(double[] raies_detectee_lambda,
                             double[] raies_detectee_pix,
                             double max_residu,
                             bool force_all_line_check)
        {
            bool result = true;
            // Reset so the sum below covers only this pass; result stays true unless a line fails
            // while force_all_line_check keeps the loop running.
            this.residu_total = 0;
            // Recherche des raies associées
            for (int iRaieMaitre = 0; iRaieMaitre < Lines.Length; iRaieMaitre++)
            {
                int start_pos = iRaieMaitre == 0 ? 0 : Lines[iRaieMaitre - 1].IndexInDetectedLines + 1;
                for (var iRaieDetecte = start_pos; iRaieDetecte < raies_detectee_lambda.Length; iRaieDetecte++)
                {
                    Lines[iRaieMaitre].BestOf(
                        raies_detectee_lambda[iRaieDetecte],
                        raies_detectee_pix[iRaieDetecte],
                        iRaieDetecte);
                }
                // A line farther than max_residu fails the combination: by default the method
                // returns at once, leaving residu_total partial; with force_all_line_check the
                // loop goes on so every line is matched and summed.
                if (this.Lines[iRaieMaitre].Distance > max_residu)
                {
                    if (force_all_line_check)
                        result = false;
                    else
                        return false; // fail
                }
                // Failing lines are still added when the loop continues, so their large distances
                // weigh heavily in the total.
                this.residu_total += this.Lines[iRaieMaitre].Distance;
            }
            return result;
        }
        public void SetIJK(int i, int j, int k)
        {
            this.I = i;
            this.J = j;
            this.K = k;
        }
        /// <summary>
        /// Writes into the existing TripletPix array, so any other holder of that array reference
        /// sees the new values.
        /// </summary>
        public void SetTriplet(double t1, double t2, double t3)
        {
            this.TripletPix[0] = t1;
            this.TripletPix[1] = t2;
            this.TripletPix[2] = t3;
        }
        /// <summary>
        /// The RMS label shows residu_total; each coefficient is written with three decimals
        /// followed by a semicolon.
        /// </summary>
        public override string ToString()
        {
            var coefstr = new System.Text.StringBuilder(Coefs_polynome.Length);
            foreach (var cf in Coefs_polynome)
                coefstr.Append((cf).ToString("0.000") + "; ");

            return string.Format(
                "i:{0} j:{1} k:{2} RMS:{3}, coef={4} ", this.I, this.J, this.K, this.residu_total, coefstr.ToString());
        }
        /// <summary>
        /// Création d'une combinaison automatique
        /// </summary>
        /// <param name="i,j,k">Numéro de raie de référence</param>
        public static bool Create(
            double[] raies_reference_lambda,
            int i, int j, int k,
            double[] raies_detectees_pix,
            double[] RaiesMaitresLambda,
            double max_residu,
            bool force_identification,
            out CalibX_LinesCombination combination)
        {
            // The out value is assigned before any check, so the caller receives the scored
            // combination even when the method returns false.
            combination = new CalibX_LinesCombination();
            combination.TripletMaitreLambda = RaiesMaitresLambda;
            combination.Init(
                raies_reference_lambda, i, j, k, raies_detectees_pix);
            // Calculate polynome
            // Polynome direct (le polynome inverse qui permet de passer
            // des pix aux lambda converge difficilement).
            combination.Coefs_polynome = CalibX_auto.polyfit(
                combination.TripletPix,
                RaiesMaitresLambda,
                2); // order 2
            // deduction des longueurs d'onde calculées pour cette combinaison
            var raies_detectee_lamda = CalibX_auto.polynome(
                raies_detectees_pix,
                combination.Coefs_polynome);
            // max_residu and force_identification pass straight to Identify, whose outcome becomes
            // this method's result.
            if (!combination.Identify(raies_detectee_lamda,
                raies_detectees_pix,
                max_residu,
                force_identification
                ))
                return false; // On passe en essai suivant

            return true;
        }
        /// <summary>
        /// Adopts the other combination's matches, score, indices, coefficients and triplet pixels
        /// only when its residu_total is strictly lower, so ties keep this one. The arrays are
        /// taken by reference, not cloned.
        /// </summary>
        public bool BestOf(CalibX_LinesCombination combination)
        {
            if (combination.residu_total < this.residu_total)
            {
                this.Lines = combination.Lines;
                this.residu_total = combination.residu_total;
                this.I = combination.I;
                this.J = combination.J;
                this.K = combination.K;
                this.Coefs_polynome = combination.Coefs_polynome;
                this.TripletPix = combination.TripletPix;
                return true;
            }
            return false;
        }
        /// <summary>
        /// True when each stored triplet pixel lies strictly within precision of the matching
        /// integer; e.g. TripletPix 120.4, 250.9, 401.0 against 120, 251, 401 with precision 1
        /// gives gaps 0.4, 0.1 and 0 and returns true.
        /// </summary>
        public bool IsTrunkatedTriplet(int t1, int t2, int t3, int precision = 1)
        {
            if (Math.Abs(this.TripletPix[0] - t1) < precision &&
                Math.Abs(this.TripletPix[1] - t2) < precision &&
                Math.Abs(this.TripletPix[2] - t3) < precision)
                return true;
            return false;
        }
        /// <summary>
        /// Requires all three stored indices to match in order, so 1, 2, 3 does not match 3, 2, 1.
        /// </summary>
        public bool IsIndex(int i, int j, int k)
        {
            if (i == this.I && j == this.J && k == this.K)
                return true;
            return false;
        }
    }
}
