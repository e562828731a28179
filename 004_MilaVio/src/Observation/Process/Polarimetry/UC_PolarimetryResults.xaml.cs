/*
 * Shows the results of polarimetry processing for one observation. Each basket gets a list row
 * with its raw and normalized photometry means and standard deviations, and labels show the Stokes
 * parameters I, Q and U along with rate and theta. SetSource stores the observation and calls
 * UpdateUI, which rebuilds everything from the observation's ProcessResults on each call. The
 * nested PhotometryBasketResult is the row type the list view displays; its text properties pair
 * each standard deviation with its share of the mean.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Basket;

namespace MilaVio.Observation.Process.Polarimetry
{
    /// <summary>
    /// Interaction logic for UC_PolarimetryResults.xaml
    /// </summary>
    public partial class UC_PolarimetryResults : UserControl
    {
        #region VAR
        /// <summary>
        /// Holds an empty observation from the constructor until SetSource replaces it.
        /// </summary>
        private RallazoObservation OBSERVATION { get; set; }

        #region CLASS
        /// <summary>
        /// Plain row object that copies numbers out of the processing results and keeps no link
        /// back to them.
        /// </summary>
        public class PhotometryBasketResult
        {
            public string NAME { get; set; }
            public double STANDARD_DEVIATION1 { get; set; }
            public double STANDARD_DEVIATION1_NORM { get; set; }
            public double STANDARD_DEVIATION2 { get; set; }
            public double STANDARD_DEVIATION2_NORM { get; set; }
            public double MEAN1 { get; set; }
            public double MEAN1_NORM { get; set; }
            public double MEAN2 { get; set; }
            public double MEAN2_NORM { get; set; }


            /// <summary>
            /// Standard deviation followed by its percentage of the mean, both to two decimals in
            /// the current culture: deviation 2.5 with mean 50 gives "2.50 (5.00%)". A zero mean
            /// shows "0" as the percentage instead of dividing by zero.
            /// </summary>
            public string STANDARD_DEVIATION1_TXT
            {
                get
                {
                    return string.Format("{0} ({1}%)", STANDARD_DEVIATION1.ToString("N2"), (MEAN1 != 0 ? (STANDARD_DEVIATION1 * 100 / MEAN1).ToString("N2") : "0"));
                }
            }
            public string STANDARD_DEVIATION2_TXT
            {
                get
                {
                    return string.Format("{0} ({1}%)", STANDARD_DEVIATION2.ToString("N2"), (MEAN2 != 0 ? (STANDARD_DEVIATION2 * 100 / MEAN2).ToString("N2") : "0"));
                }
            }

            /// <summary>
            /// Same layout as the raw text but built from the normalized pair, so normalized and
            /// raw spreads can be compared column by column.
            /// </summary>
            public string STANDARD_DEVIATION1_TXTNORM
            {
                get
                {
                    return string.Format("{0} ({1}%)", STANDARD_DEVIATION1_NORM.ToString("N2"), (MEAN1_NORM != 0 ? (STANDARD_DEVIATION1_NORM * 100 / MEAN1_NORM).ToString("N2") : "0"));
                }
            }
            public string STANDARD_DEVIATION2_TXTNORM
            {
                get
                {
                    return string.Format("{0} ({1}%)", STANDARD_DEVIATION2_NORM.ToString("N2"), (MEAN2_NORM != 0 ? (STANDARD_DEVIATION2_NORM * 100 / MEAN2_NORM).ToString("N2") : "0"));
                }
            }


            /// <summary>
            /// Zero defaults keep the text properties valid on an unfilled row: with mean 0 they
            /// show "0.00 (0%)".
            /// </summary>
            public PhotometryBasketResult()
            {
                NAME = "";
                STANDARD_DEVIATION1 = 0.0;
                STANDARD_DEVIATION2 = 0.0;
                MEAN1 = 0.0;
                MEAN2 = 0.0;
                MEAN1_NORM = 0.0;
                MEAN2_NORM = 0.0;
            }
        }
        #endregion CLASS
        #endregion VAR

        // ------------- 
        // Initialisation  
        // ------------- 
        #region INIT


        public UC_PolarimetryResults()
        {
            OBSERVATION = new RallazoObservation();
            // Headers and labels are set after InitializeComponent because the named controls do
            // not exist before it runs.
            InitializeComponent();

            // Translations
            label_photometry.Content = RallazoStrings.UC_PolRes_Photometry;
            label_stockes.Content = RallazoStrings.UC_PolRes_Stockes;
            label_polarization.Content = RallazoStrings.UC_PolRes_Polarization;

            gv_colBasket.Header = RallazoStrings.UC_PolRes_Basket;
            gv_colMean1.Header = RallazoStrings.UC_PolRes_Mean_A;
            gv_colStdDev1.Header = RallazoStrings.UC_PolRes_RMS_A;
            gvc_mean1Norm.Header = RallazoStrings.UC_PolRes_Mean_A_Norm;
            gvc_StdDev1N.Header = RallazoStrings.UC_PolRes_RMS_A_Norm;
            gv_colMean2.Header = RallazoStrings.UC_PolRes_Mean_B;
            gv_colStdDev2.Header = RallazoStrings.UC_PolRes_RMS_B;
            gvc_mean2Norm.Header = RallazoStrings.UC_PolRes_Mean_B_Norm;
            gvc_StdDev2N.Header = RallazoStrings.UC_PolRes_RMS_B_Norm;
            lbl_lblRate.Content = RallazoStrings.UC_PolRes_Rate;
            lbl_lblTheta.Content = RallazoStrings.UC_PolRes_Theta;
        }

        #endregion INIT


        // ------------- 
        // Actions  
        // ------------- 
        #region ACTIONS
        public void SetSource(RallazoObservation obs)
        {
            OBSERVATION = obs;
            UpdateUI();
        }


        public void UpdateUI()
        {
            // Before XAML initialization the named controls are not ready, so a SetSource at that
            // point only stores the observation.
            if (!this.IsInitialized)
                return;

            // Rows are rebuilt from scratch on each call, so repeated updates do not duplicate
            // baskets.
            listview_basketResult.Items.Clear();

            // Expects polarimetry results on the observation; the as-cast yields null for any
            // other kind of results.
            ProcessResults_Polarimetry results = OBSERVATION.ProcessResults as ProcessResults_Polarimetry;

            // The normalized dictionary is read by indexer with each basket id, so it must hold
            // every id in DIC_PHOTOMETRY_RESULTS or the lookup throws KeyNotFoundException.
            Dictionary<BasketId, PolarimetryBasketResults> dic_photometryNorm = results.NormalizedPhotometryResults();

            foreach (BasketId bId in results.DIC_PHOTOMETRY_RESULTS.Keys)
            {
                PhotomBasketResults pb_results = results.DIC_PHOTOMETRY_RESULTS[bId].BASKET_RESULTS;
                PhotomBasketResults pb_resultsNorm = dic_photometryNorm[bId].BASKET_RESULTS;
                PhotometryBasketResult pbr = new PhotometryBasketResult();
                pbr.MEAN1 = pb_results.MEAN1;
                pbr.MEAN1_NORM = pb_resultsNorm.MEAN1;
                pbr.MEAN2 = pb_results.MEAN2;
                pbr.MEAN2_NORM = pb_resultsNorm.MEAN2;
                pbr.STANDARD_DEVIATION1 = pb_results.STANDARD_DEVIATION1;
                pbr.STANDARD_DEVIATION2 = pb_results.STANDARD_DEVIATION2;
                pbr.STANDARD_DEVIATION1_NORM = pb_resultsNorm.STANDARD_DEVIATION1;
                pbr.STANDARD_DEVIATION2_NORM = pb_resultsNorm.STANDARD_DEVIATION2;
                RallazoBasket basket;
                // A basket id not found among the observation's baskets gets no row, since its
                // name cannot be resolved.
                if (OBSERVATION.Baskets.GetImageBasket(bId, out basket))
                {
                    pbr.NAME = basket.Header.Name;
                    listview_basketResult.Items.Add(pbr);
                }
            }



            // Stokes values, rate and theta are shown once for the whole observation to two
            // decimals, for example 0.12345 as "0.12".
            lbl_I.Content = results.POLARIMETRY_RESULTS.STOCKES.I.ToString("N2");
            lbl_Q.Content = results.POLARIMETRY_RESULTS.STOCKES.Q.ToString("N2");
            lbl_U.Content = results.POLARIMETRY_RESULTS.STOCKES.U.ToString("N2");
            lbl_rate.Content = results.POLARIMETRY_RESULTS.Rate.ToString("N2");
            lbl_theta.Content = results.POLARIMETRY_RESULTS.Theta.ToString("N2");
        }

        #endregion ACTIONS
    }
}
