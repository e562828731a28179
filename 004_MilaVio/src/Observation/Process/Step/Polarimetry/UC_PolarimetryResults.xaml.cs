/*
 * A read-only display of polarimetry results. It shows a list with one row per basket, comparing
 * raw and normalized photometry means and spreads, followed by the I, Q and U values, the rate and
 * theta. SetContext stores the context and the results, then calls Refresh. Refresh rebuilds the
 * list from the results dictionary, pairs each basket with its normalized counterpart, and looks
 * up the basket's name in the observation. The nested PhotometryBasketResult class is the row
 * type; its text properties show each spread together with its percentage of the matching mean.
 */
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process.Step.Polarimetry
    {
    /// <summary>
    /// Interaction logic for UC_PolarimetryResults.xaml
    /// </summary>
    public partial class UC_PolarimetryResults : UserControl, IUiObsCommons
        {
        #region attributes
        /// <summary>
        /// Created in the constructor. The Commons setter only copies the viewer into it and never
        /// replaces the object.
        /// </summary>
        private UcCommons m_commons;
        public UcCommons Commons
            {
            get { return m_commons; }
            set { this.m_commons.Viewer = value.Viewer; }
            }

        /// <summary>
        /// Null when SetContext receives anything other than a ProcessResults_Polarimetry.
        /// </summary>
        ProcessResults_Polarimetry ResultsPolarimetry { get; set; }
        #endregion

        #region Constructors
        public UC_PolarimetryResults ()
            {
            this.m_commons = new UcCommons (new AccessEventHandler (OnObservationAccessibilityChanged));
            InitializeComponent ();
            this.label_photometry.Content = RallazoStrings.UC_PolRes_Photometry;
            this.label_stockes.Content = RallazoStrings.UC_PolRes_Stockes;
            this.label_polarization.Content = RallazoStrings.UC_PolRes_Polarization;
            this.gv_colBasket.Header = RallazoStrings.UC_PolRes_Basket;
            this.gv_colMean1.Header = RallazoStrings.UC_PolRes_Mean_A;
            this.gv_colStdDev1.Header = RallazoStrings.UC_PolRes_RMS_A;
            this.gvc_mean1Norm.Header = RallazoStrings.UC_PolRes_Mean_A_Norm;
            this.gvc_StdDev1N.Header = RallazoStrings.UC_PolRes_RMS_A_Norm;
            this.gv_colMean2.Header = RallazoStrings.UC_PolRes_Mean_B;
            this.gv_colStdDev2.Header = RallazoStrings.UC_PolRes_RMS_B;
            this.gvc_mean2Norm.Header = RallazoStrings.UC_PolRes_Mean_B_Norm;
            this.gvc_StdDev2N.Header = RallazoStrings.UC_PolRes_RMS_B_Norm;
            this.lbl_lblRate.Content = RallazoStrings.UC_PolRes_Rate;
            this.lbl_lblTheta.Content = RallazoStrings.UC_PolRes_Theta;

            }
        #endregion

        #region inner class
        /// <summary>
        /// The row object bound to the list. Refresh copies values into it, and afterwards they are
        /// only read.
        /// </summary>
        public class PhotometryBasketResult
            {
            #region attributes & properties
            public string NAME { get; set; }
            public double STANDARD_DEVIATION1 { get; set; }
            public double STANDARD_DEVIATION1_NORM { get; set; }
            public double STANDARD_DEVIATION2 { get; set; }
            public double STANDARD_DEVIATION2_NORM { get; set; }
            public double MEAN1 { get; set; }
            public double MEAN1_NORM { get; set; }
            public double MEAN2 { get; set; }
            public double MEAN2_NORM { get; set; }

            public string STANDARD_DEVIATION1_TXT
                {
                // Shows the spread with two decimals, followed by its size as a percentage of the
                // mean. For example, a spread of 5 and a mean of 200 give "5.00 (2.50%)" under a
                // culture that uses a point as decimal separator. A zero mean shows "(0%)" instead
                // of dividing by zero.
                get { return STANDARD_DEVIATION1.ToString ("N2") + " (" + (this.MEAN1 != 0 ? (this.STANDARD_DEVIATION1 * 100 / this.MEAN1).ToString ("N2") : "0") + "%)"; }
                }
            public string STANDARD_DEVIATION2_TXT
                {
                get { return STANDARD_DEVIATION2.ToString ("N2") + " (" + (this.MEAN2 != 0 ? (this.STANDARD_DEVIATION2 * 100 / this.MEAN2).ToString ("N2") : "0") + "%)"; }
                }
            public string STANDARD_DEVIATION1_TXTNORM
                {
                // Same formatting, applied to the normalized spread and normalized mean.
                get { return STANDARD_DEVIATION1_NORM.ToString ("N2") + " (" + (this.MEAN1_NORM != 0 ? (this.STANDARD_DEVIATION1_NORM * 100 / this.MEAN1_NORM).ToString ("N2") : "0") + "%)"; }
                }
            public string STANDARD_DEVIATION2_TXTNORM
                {
                get { return STANDARD_DEVIATION2_NORM.ToString ("N2") + " (" + (this.MEAN2_NORM != 0 ? (this.STANDARD_DEVIATION2_NORM * 100 / this.MEAN2_NORM).ToString ("N2") : "0") + "%)"; }
                }
            #endregion

            #region constructors
            public PhotometryBasketResult () 
                {
                this.NAME = "";
                this.STANDARD_DEVIATION1 = 0;
                this.STANDARD_DEVIATION2 = 0;
                this.MEAN1 = 0;
                this.MEAN2 = 0;
                this.MEAN1_NORM = 0;
                this.MEAN2_NORM = 0;
                }
            #endregion
            } // end inner class
        #endregion

        #region external interactions
        public void SetContext (UiContext_Observation context, object resultsPolarimetry)
            {
            this.Commons.UiContext = context;
            this.ResultsPolarimetry = resultsPolarimetry as ProcessResults_Polarimetry;

            Refresh ();
            }

        public void Refresh ()
            {
            // Returns early before the XAML has loaded, so the named controls exist whenever they
            // are used.
            if (!this.IsInitialized)
                return;
            // The rows are rebuilt from scratch on every call, so repeated refreshes never add
            // duplicates.
            this.listview_basketResult.Items.Clear ();                
            // Normalized results are computed again on every refresh. They are indexed with the
            // ids taken from the raw dictionary, so every raw id must also be a key here.
            Dictionary<BasketId, PolarimetryBasketResults> pResultsNormalized = this.ResultsPolarimetry.NormalizedPhotometryResults ();
            foreach (BasketId id in this.ResultsPolarimetry.DIC_PHOTOMETRY_RESULTS.Keys)
                {
                PhotomBasketResults basketResults = this.ResultsPolarimetry.DIC_PHOTOMETRY_RESULTS[id].BASKET_RESULTS;
                PhotomBasketResults basketResults_Norm = pResultsNormalized[id].BASKET_RESULTS;
                PhotometryBasketResult res = new PhotometryBasketResult ();
                res.MEAN1 = basketResults.MEAN1;
                res.MEAN1_NORM = basketResults_Norm.MEAN1;
                res.MEAN2 = basketResults.MEAN2;
                res.MEAN2_NORM = basketResults_Norm.MEAN2;
                res.STANDARD_DEVIATION1 = basketResults.STANDARD_DEVIATION1;
                res.STANDARD_DEVIATION2 = basketResults.STANDARD_DEVIATION2;
                res.STANDARD_DEVIATION1_NORM = basketResults_Norm.STANDARD_DEVIATION1;
                res.STANDARD_DEVIATION2_NORM = basketResults_Norm.STANDARD_DEVIATION2;
                RallazoBasket basket;
                // A basket the observation cannot find is left out of the list entirely, even
                // though its results exist.
                if (this.Commons.UiContext.Observation.Baskets.GetImageBasket (id, out basket))
                    {
                    res.NAME = basket.Header.Name;
                    this.listview_basketResult.Items.Add (res);
                    }
                }

            // The I, Q and U values, the rate and theta are all shown with two decimals.
            this.lbl_I.Content = this.ResultsPolarimetry.POLARIMETRY_RESULTS.STOCKES.I.ToString ("N2");
            this.lbl_Q.Content = this.ResultsPolarimetry.POLARIMETRY_RESULTS.STOCKES.Q.ToString ("N2");
            this.lbl_U.Content = this.ResultsPolarimetry.POLARIMETRY_RESULTS.STOCKES.U.ToString ("N2");

            this.lbl_rate.Content = this.ResultsPolarimetry.POLARIMETRY_RESULTS.Rate.ToString ("N2");
            this.lbl_theta.Content = this.ResultsPolarimetry.POLARIMETRY_RESULTS.Theta.ToString ("N2");
            }
        #endregion

        #region event processing
        /// <summary>
        /// Empty handler, passed to UcCommons in the constructor.
        /// </summary>
        public void OnObservationAccessibilityChanged (object sender, AccessEventArgs args)
            {
            }
        #endregion
        }
    }
