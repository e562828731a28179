using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using MilaVio.Common.Conversion;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;

using MathNet.Numerics.Statistics;


namespace MilaVio.Observation.Process.Dispersion {
    internal class DispersionAuto {
        /// <summary>
        /// Best reference match for one detected line. Sorting orders these by ascending residu,
        /// and null compares lower than any instance.
        /// </summary>
        public class CResidu : IComparable {
            public double residu;
            public int    indexRef;

            public override string ToString() {
                return "Residu:" + residu.ToString("0.###") + " index:" + indexRef.ToString();
            }

            public int CompareTo(object obj) {
                if (obj == null) {
                    return 1;
                }

                CResidu res = obj as CResidu;
                if (res != null) {
                    return residu.CompareTo(res.residu);
                }
                else
                    throw new ArgumentException("Object is not a CResidu");
            }
        } // class CResidu

        public double[] m_data = new double[0];

        //----------------------------------------------------
        public DispersionAuto(double[] data, ProcessStepParams_DispersionAuto p_params) {
            m_data = data;
        }

        //----------------------------------------------------
        //read a .dat file (one value per line)
        static double[] ReadDatFile(string filename) {
            // One value per line, each parsed by RallazoConvert.StringToDouble. 2000 is only the
            // starting capacity.
            List<double> TF = new List<double>(2000);

            using (StreamReader SR = File.OpenText(filename)) {
                while (!SR.EndOfStream) {
                    TF.Add(RallazoConvert.StringToDouble(SR.ReadLine()));
                }
            }

            return TF.ToArray();

        }

        //----------------------------------------------------
        //compute the whole process with the "Automatic Dispersion Computation" method
        public static int EntireProcess(RallazoImageProcess SpArNe, ProcessStepParams_DispersionAuto p_params, out DispersionAutoResults p_results) {
            // Returns -1 when no line is identified, otherwise the result of Coeff_Polynome, which
            // is 0, or -1 when the final fit fails. Each stage's arrays are stored in p_results as it runs.
            p_results = new DispersionAutoResults();

            double[] ArNeRef = p_params.ReferencesLines.LINES;
            double[] SpectreArNeBrut = SpArNe.DATA;
            int TailleTroncon = p_params.TailleTroncon;
            double TauxFond = p_params.BackgndRate;
            int NbSigmas = p_params.ThresholdSigmaCoef;
            // Scaled by 10 into an int. E.g. 1 gives a matching tolerance of 10 in the unit of the
            // reference wavelengths.
            int dResiduTolere = p_params.ResidualTolerance_nm * 10;
            int NbRaiesIdentMin = p_params.MinimalIdendifiedLine;
            int DegPol = p_params.DispersionPolynomialDegree;


            //results of first function
            //-------------------------
            Correction_Continuum(out p_results.SpectreArNeCorrige, out p_results.Continuum,
                                 SpectreArNeBrut, TailleTroncon, TauxFond);

            //results of second function
            //--------------------------
            Detection_Raies(out p_results.RaiesDetecteesPix, out p_results.Seuil,
                            p_results.SpectreArNeCorrige, ArNeRef, NbSigmas, TauxFond, p_params.MinPixelInLine);



            //results of third function
            //-------------------------
            Array.Sort(ArNeRef);


            // Anchors come from the first and last elements, so the sort must come first.
            // Array.Sort reorders the array read from ReferencesLines.LINES in place.
            Identification_Raies(out p_results.RaiesRefIdentLam, out p_results.RaiesDetIdentLam, out p_results.RaiesDetIdentPix,
                                 out p_results.ResTotMin, p_results.RaiesDetecteesPix, ArNeRef, dResiduTolere, NbRaiesIdentMin);
            // Every error code of Identification_Raies leaves its outputs empty, so this check
            // covers them. An empty spectrum from Correction_Continuum yields no detected lines
            // and also ends here, given a non-empty reference list.
            if (p_results.RaiesRefIdentLam.Length == 0) {
                return -1;
            }


            //results of fourth function
            //-------------------------
            return Coeff_Polynome(out p_results.TCoeff, out p_results.RaiesDetExploiteesPix,
                                  out p_results.RaiesDetExploiteesLam,
                                  out p_results.Deltas, out p_results.RMS, out p_results.NbRaiesExploitees, p_results.RaiesRefIdentLam,
                                  p_results.RaiesDetIdentPix, DegPol);

        }

        public static int Correction_Continuum(out double[] SpectreArNeCorrige, out double[] Continuum,
                                               double[] SpectreArNeBrut, int TailleTroncon,
                                               double TauxFond) {
            int erreur = 0;

            SpectreArNeCorrige = Continuum = new double[0];
            List<double> points;
            double[] TabPoints;
            // Windows overlap by half, so the step count is about twice the number of windows that
            // fit after the first. E.g. 1000 pixels with TailleTroncon 100 gives round(900*2/100)
            // = 18 steps of 50 pixels, and window centres at 50, 100, ..., 950 (19 points). With
            // this window size, 125 pixels or fewer gives 0 steps, and the method returns -1 with
            // both outputs left empty.
            int NbTroncons = (int)Math.Round(((double)SpectreArNeBrut.Length - (double)TailleTroncon) * 2 / (double)TailleTroncon); // nombre de tronçons
            if (NbTroncons <= 0) {
                return -1;
            }
            double pas_tronc = ((double)SpectreArNeBrut.Length - (double)TailleTroncon) / (double)NbTroncons;

            points = new List<double>(NbTroncons + 1);
            double dPos = (double)TailleTroncon / 2;
            while (Math.Round(dPos) <= ((double)SpectreArNeBrut.Length - (double)TailleTroncon / 2)) {
                points.Add(((int)Math.Round(dPos)));
                dPos += pas_tronc;
            }

            TabPoints = points.ToArray();

            double[] VectFond = new double[TabPoints.Length];
            for (int i = 0; i < TabPoints.Length; i++) {
                // TailleTroncon / 2 is integer division. With centre 50 and window 100 this reads
                // pixels 0 to 98 (99 values). With centre 950 it reads 900 to 998, so the last
                // window stays inside a 1000-pixel spectrum.
                int dbPix = (int)Math.Round((TabPoints[i]) - TailleTroncon / 2) + 1 - 1;
                int fiPix = (int)Math.Round((TabPoints[i]) + TailleTroncon / 2) - 1 - 1;
                double[] Sousechnt = new double[(fiPix - dbPix) + 1];

                for (int j = dbPix; j <= fiPix; j++) {
                    Sousechnt[j - dbPix] = SpectreArNeBrut[j];
                }



                Array.Sort(Sousechnt);
                int NbValFiltrees = (int)Math.Round(Sousechnt.Length * TauxFond);
                double[] SousechntFiltre = new double[NbValFiltrees];

                for (int j = 0; j < NbValFiltrees; j++) {
                    SousechntFiltre[j] = Sousechnt[j];
                }

                // The window background is the median of the lowest TauxFond fraction,
                // interpolated between the two middle values. E.g. 99 values with TauxFond 0.5
                // keep 50, rg = 24.5, and the result is the mean of the 25th and 26th lowest. rgi
                // + 1 is read even when rgf is 0, so at least two values must be kept.
                double rg = ((double)NbValFiltrees - 1) / 2;
                int rgi = (int)Math.Floor(rg);
                double rgf = rg - rgi;
                VectFond[i] = SousechntFiltre[rgi] + rgf * (SousechntFiltre[rgi + 1] - SousechntFiltre[rgi]);
            }

            // Akima spline through the window centres, which ascend because dPos only grows. It is
            // evaluated at every pixel, including those before the first centre and after the
            // last.
            var cs = CubicSpline.InterpolateAkimaSorted(TabPoints, VectFond);


            Continuum = new double[SpectreArNeBrut.Length];
            SpectreArNeCorrige = new double[SpectreArNeBrut.Length];
            for (int i = 0; i < SpectreArNeBrut.Length; i++) {
                Continuum[i] = cs.Interpolate(i);
                SpectreArNeCorrige[i] = SpectreArNeBrut[i] - Continuum[i];
            }


            return erreur;
        }

        public static int Detection_Raies(out double[] RaiesDetecteesPix, out double Seuil,
                                          double[] SpectreArNeCorrige, double[] RefLines, int NbSigmas,
                                          double TauxFond, int minPixelInLine) {
            int erreur = 0;

            double[] VectSpectreArNeAbso = new double[SpectreArNeCorrige.Length];


            // On recherche les positions des raies (en pixel) présentes 
            // dans le spectre corrigé => RaiesDetecteesPix

            // VectSpectreArNeAbso = Abs(SpectreArNeCorrige)
            for (int i = 0; i < SpectreArNeCorrige.Length; i++) {
                VectSpectreArNeAbso[i] = Math.Abs(SpectreArNeCorrige[i]);
            }

            // Tri des valeurs de "VectSpectreArNeAbso"
            Array.Sort(VectSpectreArNeAbso);

            // The lowest TauxFond fraction of the absolute corrected values is taken as noise, and
            // Seuil is NbSigmas times its sample standard deviation. Absolute values let negative
            // dips left by the continuum subtraction count as noise.
            int NbValFiltrees = (int)Math.Round((VectSpectreArNeAbso.Length) * TauxFond);
            double[] SousechntFiltre = new double[NbValFiltrees];

            // SousechntFiltre = premiers elements de VectSpectreArNeAbso
            Array.Copy(VectSpectreArNeAbso, SousechntFiltre, NbValFiltrees);

            // Calcul de la valeur de seuil
            //TF: erreur possible si SousechntFiltre contient quelques elements !!!
            Seuil = NbSigmas * Statistics.StandardDeviation(SousechntFiltre);

            // Tentative de détection des raies
            // TF: on cherche les raies avec propagation (ie on élimine celles < minPixelInLine)

            List<Point> TabTemporaire = new List<Point>();

            // Boucle sur l'ensemble des pixels du spectre corrigé 

            int p = 0;
            bool EnRaie = false;
            Point Temp = new Point();
            // A line is a run of consecutive pixels strictly above Seuil, from X (first pixel) to
            // Y (last). It is kept only when Y - X >= minPixelInLine, i.e. at least minPixelInLine
            // + 1 pixels (3 pixels for a value of 2).
            for (p = 0; p < SpectreArNeCorrige.Length; p++) {
                // Pixel au-dessus du seuil de détection?
                if (SpectreArNeCorrige[p] > Seuil) {
                    // Oui
                    if (!EnRaie) {
                        // Début de détection : on archive le premier pixel de la raie détectée                
                        Temp.X = p;                                  // X => indice du premier pixel

                        EnRaie = true;
                    }
                    else {
                        ; // ne rien faire tant que signal au-dessus du seuil
                    }
                }
                else if (EnRaie) {
                    // Point is a struct, so Add stores a copy. A run that is too short is dropped,
                    // and its X is overwritten when the next run starts.
                    Temp.Y = p - 1;
                    EnRaie = false;
                    // TF:                    
                    // si la largeur est inférieure à la taille minimale alors on ne propage pas
                    if ((Temp.Y - Temp.X) >= minPixelInLine) {
                        // On considère alors que la raie est détectée et on inscrit Temp .x dans le tableau des raies trouvées

                        TabTemporaire.Add(Temp);

                        // On réinitialise Temp :
                        Temp = new Point();
                    }
                }
            }

            // A run still open at the last pixel is closed there under the same width rule.
            if (EnRaie) {
                if (SpectreArNeCorrige.Length - 1 - Temp.X >= minPixelInLine) { // on propage
                    Temp.Y = SpectreArNeCorrige.Length - 1;
                    TabTemporaire.Add(Temp);
                }
            }

            // Positions des raies (en pixels) dans le spectre corrigé de Néon 
            RaiesDetecteesPix = new double[TabTemporaire.Count];

            // Calcul du barycentre de chaque groupe de pixels depassant le seuil ( = position des maxima)

            // Boucle sur toutes les raies détectées
            for (int i = 0; i < TabTemporaire.Count; i++) {
                double Intensite = 0.0;
                double TotalIntensite = 0.0;

                // Intensity-weighted centroid of the run, in 0-based pixels with sub-pixel
                // precision. Every weight is above Seuil, so with a non-negative Seuil the result
                // lies between X and Y. E.g. values 2, 6, 2 at pixels 40..42 give 41.0.
                for (p = (int)TabTemporaire[i].X; p <= TabTemporaire[i].Y; p++) {
                    Intensite += ((double)p) * SpectreArNeCorrige[p];                 // variable d'intensité
                    TotalIntensite += SpectreArNeCorrige[p];                           // intensité cumulée
                }

                RaiesDetecteesPix[i] = Intensite / TotalIntensite;

            }

            return erreur;
        }


        //on identifie les relations lambda=f°(pixel)
        public static int Identification_Raies(out double[] RaiesRefIdentLam, out double[] RaiesDetIdentLam, out double[] RaiesDetIdentPix,
                                               out double ResTotMin, double[] RaiesDetecteesPix, double[] RaiesRefLambda, double ResiduTolere, int NbRaiesIdentMin) {
            int erreur = 0;
            RaiesRefIdentLam = new double[0];
            RaiesDetIdentLam = new double[0];
            RaiesDetIdentPix = new double[0];

            // The anchors are the first reference line, the one closest to the midpoint, and the
            // last. This assumes ascending order, which EntireProcess sets before the call.
            // Enumerable.First throws on an empty list.
            double[] ChoixLambda = new double[3];
            ChoixLambda[0] = Enumerable.First(RaiesRefLambda);
            ChoixLambda[2] = Enumerable.Last(RaiesRefLambda);
            double dMilieuRaiesRef = (ChoixLambda[0] + ChoixLambda[2]) / 2;

            // Recherche de la valeur centrale de RaiesRefLambda
            double[] Compare = new double[RaiesRefLambda.Length];

            int position_milieu = 0;
            // The comparison is strict, so on equal distances the lowest index stays.
            for (int i = 0; i < RaiesRefLambda.Length; i++) {
                Compare[i] = Math.Abs(RaiesRefLambda[i] - dMilieuRaiesRef);
                if (Compare[position_milieu] > Compare[i]) {
                    position_milieu = i;
                }
            }

            ChoixLambda[1] = RaiesRefLambda[position_milieu];


            int NbRef = RaiesRefLambda.Length;

            // Error codes: 1 = fewer reference lines than NbRaiesIdentMin, 2 = fewer detected
            // lines than reference lines, 3 = fewer matched lines than NbRaiesIdentMin. Any
            // non-zero code leaves the three output arrays empty.
            if (NbRef < NbRaiesIdentMin) {
                erreur = 1;
            }

            if (RaiesDetecteesPix.Length < NbRef) {
                erreur = 2;
            }





            /* Pour chaque couple de raies détectées)
               (avec la 1° raie à partir de l'indice debut et la 2° à partir de l'indice fin)
               - On calcule un polynôme de 2° degré passant par les 3 raies
               - Pour chaque raie de références, on calcule le delta lambda entre la raie et le polynôme
               - S'il y a un delta lambda < dResiduTolere (ex: 0.9 nm), c'est que la raie 
                    de ref correspond à la raie détectée donc on l'ajoute aux raies validées.
               - S'il y en a < NbRaiesIdentMin (choix laissant 10 raies de reference validees), 
                      c'est certain que la solution n'est pas bonne
               - On fait ensuite le delta total correspondant à cette solution en ajoutant tous les deltas
                     des raies validées
               - On recherche le minimum de cette somme des deltas de toutes les solutions afin de trouver
                     la meilleure solution. Le polynome correspondant est conservé
            */

            ResTotMin = double.MaxValue;
            int iNbCorrespondingLines = 0;
            DispersionAuto_combinaison bestSol = new DispersionAuto_combinaison();

            if (erreur == 0) // On peut tester les combinaisons de raies
            {
                double[] sousecharr = new double[3];

                // Every triple of detected lines, taken in pixel order, is mapped by a quadratic
                // onto the three anchor wavelengths. That is n(n-1)(n-2)/6 fits: 30 detected lines
                // give 4060. Each fit then predicts a wavelength for every detected line.
                for (int debut = 0; debut < RaiesDetecteesPix.Length - 2; debut++) {
                    for (int fin = debut + 1; fin < RaiesDetecteesPix.Length - 1; fin++) {
                        for (int fin2 = fin + 1; fin2 < RaiesDetecteesPix.Length; fin2++) {
                            sousecharr[0] = RaiesDetecteesPix[debut];
                            sousecharr[1] = RaiesDetecteesPix[fin];
                            sousecharr[2] = RaiesDetecteesPix[fin2];

                            // On failure polyfit returns an empty array, and polynome then yields
                            // 0 for every line.
                            double[] dbouePol1 = polyfit(sousecharr, ChoixLambda, 2);
                            double[] dbouePol2 = polynome(RaiesDetecteesPix, dbouePol1);



                            //TF:sert à trouver les raies detectees correspondant le plus aux ref
                            CResidu[] MesResidus = new CResidu[dbouePol2.Length];
                            // For each detected line, find the nearest reference under this trial
                            // quadratic and its absolute distance. On equal distances the lower
                            // reference index is kept.
                            for (int sig = 0; sig < dbouePol2.Length; sig++) {
                                MesResidus[sig] = new CResidu();
                                MesResidus[sig].residu = double.MaxValue;
                                MesResidus[sig].indexRef = -1;

                                // Pour chaque solution, on met a jour les tableaux de valeurs par e 
                                for (int sig1 = 0; sig1 < RaiesRefLambda.Length; sig1++) {
                                    double[] Residus = new double[RaiesRefLambda.Length];
                                    Residus[sig1] = Math.Abs(RaiesRefLambda[sig1] - dbouePol2[sig]);
                                    if (MesResidus[sig].residu > Residus[sig1]) {
                                        MesResidus[sig].residu = Residus[sig1];
                                        MesResidus[sig].indexRef = sig1;
                                    }
                                }
                            }

                            // Sort par ordre croissant de residu et on prend les premiers (NbRef) 
                            //   MesResidus[].Ref -> indexs raie Ref
                            //   MesResidus[].residu -> residu (lambdaThéo - lambdaDetecte_rectifiee)
                            CResidu[] TriResidus = new CResidu[RaiesRefLambda.Length];

                            // Ascending residual order comes from CResidu.CompareTo. Only the
                            // NbRef smallest are read below, which stays in range because error 2
                            // guarantees at least NbRef detected lines.
                            Array.Sort(MesResidus);

                            //TF 
                            // TriResidus == MesResidus (reordonné)

                            // calcul du residu minimum:
                            double residu_sum = 0;
                            int IndexIndependant = 0;

                            // On prend les NbRef premieres lignes et on compte celles ne faisant pas doublons
                            // (on ne laisse que ceux qui correspondent le mieux)
                            List<int> Ind = new List<int>(RaiesRefLambda.Length);
                            for (int sig = 0; sig < RaiesRefLambda.Length; sig++) {
                                residu_sum += MesResidus[sig].residu;

                                // on conserve les sols de la plus petite à la plus grande
                                TriResidus[sig] = MesResidus[sig];
                                if (!Ind.Contains(TriResidus[sig].indexRef)) {
                                    Ind.Add(TriResidus[sig].indexRef);
                                }
                            }

                            // Counts the distinct references among those best NbRef matches. E.g.
                            // NbRef 3 with best matches on references 2, 2 and 5 gives 2. The
                            // count is compared first, and only a triple reaching the best count
                            // so far hands residu_sum to BestOf.
                            IndexIndependant = Ind.Count;

                            if (IndexIndependant >= iNbCorrespondingLines) {
                                // Resetting ResTotMin drops the sum stored for the lower count, so
                                // it cannot stand as the minimum once more distinct references
                                // match.
                                if (IndexIndependant > iNbCorrespondingLines) {
                                    // si on a plus de lignes pour ce polynome d'ordre 2, on annule 
                                    // le "ResTotMin" detecté precedemment (donc valeur min du tableau residus)
                                    bestSol.ResTotMin = double.MaxValue;
                                    iNbCorrespondingLines = IndexIndependant;
                                }

                                bestSol.BestOf(dbouePol2, residu_sum, debut, fin, fin2, dbouePol1);
                            }
                        }
                    }
                }
            }

            ResTotMin = bestSol.ResTotMin;

            double[] SpectreLambda = new double[RaiesDetecteesPix.Length];
            double[] SpectreLambdaCI = new double[RaiesDetecteesPix.Length];
            double[] SpectrePix = new double[RaiesDetecteesPix.Length];
            if (erreur == 0) {
                SpectreLambda.Initialize();
                SpectreLambdaCI.Initialize();
                SpectrePix.Initialize();

                // Final matching with the retained quadratic: each detected line takes its nearest
                // reference if closer than ResiduTolere. Two detected lines may take the same
                // reference here.
                for (int debut = 0; debut < RaiesDetecteesPix.Length; debut++)
                {

                    double[] Residus1 = new double[RaiesRefLambda.Length];
                    int position_mini1 = 0;

                    for (int fin = 0; fin < RaiesRefLambda.Length; fin++) {
                        Residus1[fin] = Math.Abs(RaiesRefLambda[fin] - bestSol.RaiesOptimLambda[debut]);
                        if (Residus1[fin] < Residus1[position_mini1]) {
                            position_mini1 = fin;
                        }
                    }

                    // SpectreLambdaCI keeps the quadratic's own prediction, returned as
                    // RaiesDetIdentLam beside the matched reference wavelength.
                    if (Residus1[position_mini1] < ResiduTolere) {
                        SpectreLambda[debut] = RaiesRefLambda[position_mini1];
                        SpectrePix[debut] = RaiesDetecteesPix[debut];
                        SpectreLambdaCI[debut] = polynome(RaiesDetecteesPix[debut], bestSol.Poly2_Optimal);
                    }
                }

                List<int> Num_Raies = new List<int>(SpectreLambda.Length);
                for (int debut = 0; debut < SpectreLambda.Length; debut++) {
                    // Unmatched entries keep the 0 they were created with, so 0 means "no match".
                    // This relies on reference wavelengths being non-zero.
                    if (SpectreLambda[debut] != 0) {
                        Num_Raies.Add(debut);
                    }
                }

                // The three outputs are index-aligned: reference wavelength, predicted wavelength
                // and 0-based pixel of the same line.
                if (Num_Raies.Count >= NbRaiesIdentMin) {
                    // On supprime les 0 du tableau avant de l'envoyer a la sortie.
                    RaiesRefIdentLam = new double[Num_Raies.Count];
                    RaiesDetIdentLam = new double[Num_Raies.Count];
                    RaiesDetIdentPix = new double[Num_Raies.Count];

                    for (int fin = 0; fin < Num_Raies.Count; fin++) {
                        RaiesRefIdentLam[fin] = SpectreLambda[Num_Raies[fin]];
                        RaiesDetIdentLam[fin] = SpectreLambdaCI[Num_Raies[fin]];
                        RaiesDetIdentPix[fin] = SpectrePix[Num_Raies[fin]];
                    }
                }
                else {
                    erreur = 3;
                }
            }

            return erreur;
        }

        //on calcule les coefficients du polynome qui lie lambda=f°(pixel) 
        private static int Coeff_Polynome(out double[] TCoeff, out double[] RaiesDetExploiteesPix, out double[] RaiesDetExploiteesLam,
                                          out double[] Deltas, out double RMS, out int NbRaiesExploitees, double[] RaiesRefIdentLam, double[] RaiesDetIdentPix, int DegPol) {
            int erreur = 0;

            double[] pDetecteesPix = RaiesDetIdentPix.Clone() as double[];                 //pixels des raies validées sur le spectre observé
            double[] VecLambdaRef = RaiesRefIdentLam.Clone() as double[];                  //lambdas des raies correspondantes sur le spectre étalon

            // The fit uses 1-based pixel numbers, so TCoeff expects pixel + 1. A line centred at
            // 0-based pixel 99.4 is fitted at x = 100.4, and callers evaluating the curve must add
            // 1 too.
            for (int i = 0; i < pDetecteesPix.Length; i++) {
                pDetecteesPix[i] = (pDetecteesPix[i] + 1);
            }

            TCoeff = polyfit(pDetecteesPix, VecLambdaRef, DegPol);                          //TF:renvoit les aij pour f°(pixel) = Lambdai


            double[] VecLambda = polynome(pDetecteesPix, TCoeff);                            //TF: calcul des predictions :Lambdic = f°(pixel) avec les aij calculé

            Deltas = new double[VecLambdaRef.Length];

            for (int i = 0; i < VecLambdaRef.Length; i++) {
                Deltas[i] = VecLambdaRef[i] - VecLambda[i];                             //TF: les residus
            }

            // Outlier rejection: lines whose residual exceeds one sample standard deviation are
            // dropped. E.g. residuals 0.1, -0.2, 0.05, 1.5 give sigma ≈ 0.77, so only the last
            // goes.
            double dSigma = Statistics.StandardDeviation(Deltas);

            List<int> RaieExploitee = new List<int>(VecLambdaRef.Length);
            for (int i = 0; i < Deltas.Length; i++) {
                if (Math.Abs(Deltas[i]) <= dSigma) {
                    RaieExploitee.Add(i);
                }
            }


            RaiesDetExploiteesPix = new double[RaieExploitee.Count];
            double[] pLambdaRaiesExploitees = new double[RaieExploitee.Count];
            for (int i = 0; i < RaieExploitee.Count; i++) {
                RaiesDetExploiteesPix[i] = pDetecteesPix[RaieExploitee[i]];
                pLambdaRaiesExploitees[i] = VecLambdaRef[RaieExploitee[i]];
            }

            pDetecteesPix = RaiesDetExploiteesPix;
            VecLambdaRef = pLambdaRaiesExploitees;


            // Refit on the kept lines only. Deltas, RaiesDetExploiteesLam and
            // RaiesDetExploiteesPix are index-aligned with one another, not with the inputs, and
            // the pixels stay 1-based.
            TCoeff = polyfit(pDetecteesPix, VecLambdaRef, DegPol);                          //on refait le calcul avec les valeurs exploitées seulement
            if (TCoeff.Length == 0) {
                erreur = -1;
            }
            RaiesDetExploiteesLam = polynome(RaiesDetExploiteesPix, TCoeff);

            Deltas = new double[pLambdaRaiesExploitees.Length];



            for (int i = 0; i < pLambdaRaiesExploitees.Length; i++) {
                Deltas[i] = pLambdaRaiesExploitees[i] - RaiesDetExploiteesLam[i];
            }

            // RMS is the sample standard deviation of the second-pass residuals, i.e. their spread
            // about their own mean.
            RMS = Statistics.StandardDeviation(Deltas);
            NbRaiesExploitees = RaiesDetExploiteesLam.Length;

            return erreur;
        }

        ////////////////////////////////////////////////////////
        /// A LA FIN ON NE CONSERVE QUE LES VALEURS VALIDEEES
        ////////////////////////////////////////////////////////



        public static double[] polyfit(double[] x, double[] y, int n) {
            // Least squares on the Vandermonde matrix (columns x^0 .. x^n) by thin QR.
            // Coefficients come in ascending power, the order polynome uses: for n = 2, y = c[0] +
            // c[1]x + c[2]x². A unique solution needs at least n + 1 points.
            try {
                DenseVector y1 = new DenseVector(y);

                DenseMatrix full_p_range = DenseMatrix.Create(x.Length, n + 1, 1);

                for (int ii = 0; ii < x.Length; ii++) {
                    for (int jj = 0; jj <n + 1; jj++) {
                        full_p_range.At(ii, jj, Math.Pow(x[ii], jj));
                    }
                }

                return full_p_range.QR(QRMethod.Thin).Solve(y1).ToArray();
            }
            catch (Exception e) {
                // Any exception is logged and gives an empty array, which polynome evaluates to 0
                // everywhere.
                RallazoLogger.LogError("polyFit failure : " + e.Message);
                return new double[0];
            }
        }

        public static double[] polynome(double[] vecteur, double[] coefs) {

            double[] minilot = new double[vecteur.Length];

            //TF: vecteur = vecteur des données "x', coefs=coefficients du polynômes

            for (int i = 0; i < minilot.Length; i++) {
                minilot[i] = polynome(vecteur[i], coefs);
            }

            return minilot;
        }

        public static double[] polynome(int[] vecteur, double[] coefs) {

            double[] minilot = new double[vecteur.Length];


            for (int i = 0; i < minilot.Length; i++) {
                minilot[i] = polynome(vecteur[i], coefs);
            }

            return minilot;
        }


        //renvoit la valeur d'un polynôme 
        private static double polynome(double x, double[] coefs) {
            double result = 0;

            for (int i = 0; i < coefs.Length; i++) {
                result += coefs[i] * Math.Pow(x, i);
            }

            return result;
        }

        private static double polynome(int x, double[] coefs) {
            return polynome((double)x, coefs);
        }

    } //  class DispersionAuto

} // namespace MilaVio.Observation.Process.Dispersion
