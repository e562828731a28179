/*
 * Lists line associations for one wavelength combination in a single list view. SetSource_Coarse
 * shows the combination's own candidate pairs. SetSource_Fine shows the lines the fit for that
 * combination actually used, looked up in the results passed to the constructor. Neither method
 * clears the list, so each call appends rows to those already shown.
 */
using System.Windows;
using System.Windows.Controls;

using MilaVio.Algorithms.AutomaticCalibration.Process.Identification;
using MilaVio.Algorithms.AutomaticCalibration.Results;

namespace MilaVio.Algorithms.AutomaticCalibration.UI
{
    /// <summary>
    /// Logique d'interaction pour UC_LinesAssociationCombination.xaml
    /// </summary>
    public partial class UC_LinesAssociationCombination : UserControl
    {
        /// <summary>
        /// Replaced by the constructor argument. It is needed only by SetSource_Fine to reach
        /// AllCombinationResult.
        /// </summary>
        private AutoCalibrationResults m_calibration_results = new AutoCalibrationResults();
        
        public UC_LinesAssociationCombination(AutoCalibrationResults calibration_results)
        {
            m_calibration_results = calibration_results;
            InitializeComponent();
        }

        /// <summary>
        /// Row model holding raw doubles, one per list column.
        /// </summary>
        private class UICombination
        {
            public double Pixel { get; set; }
            public double Lambda { get; set; }
            public double Theoretical { get; set; }
            public double Distance { get; set; }
        }



        public void SetSource_Coarse(LinesCombinationData combination_lines)
        {
            // Adds one row per association, in the order of combination_lines.Lines.
            foreach (LineAssociationData association in combination_lines.Lines)
            {
                UICombination combination = new UICombination()
                {
                    Pixel = association.DetectedPixel,
                    Lambda = association.DetectedWavelength,
                    Theoretical = association.TheoreticalWavelength,
                    Distance = association.Distance,
                    
                };

                listview_linesDetection.Items.Add(combination);
            }
        }

        public void SetSource_Fine(LinesCombinationData combination)
        {
            // The dictionary indexer throws when the combination has no fit entry. The details
            // control checks ContainsKey before calling this method.
            AutoCalibrationResults combination_result = m_calibration_results.AllCombinationResult[combination];

            // Rows follow the fit's arrays. RaiesDetExploiteesPix, RaiesDetExploiteesLam and
            // Deltas are read at the same index i.
            for (int i = 0; i < combination_result.RaiesDetExploiteesPix.Length; i++)
            {
                double theo = 0;
                foreach (LineAssociationData association in combination.Lines)
                {
                    // The fit pixels are one-based, hence DetectedPixel + 1. The match uses exact
                    // double equality. With no match, theo stays 0. With several matches, the last
                    // one wins.
                    if(association.DetectedPixel + 1 == combination_result.RaiesDetExploiteesPix[i])
                    {
                        theo = association.TheoreticalWavelength;
                    }
                }

                // Pixel is the fit's one-based pixel, not DetectedPixel. A detected pixel of 411
                // therefore appears as 412.
                UICombination comb = new UICombination()
                {
                    Pixel = combination_result.RaiesDetExploiteesPix[i],
                    Lambda = combination_result.RaiesDetExploiteesLam[i],
                    Theoretical = theo,
                    Distance = combination_result.Deltas[i]
                };

                listview_linesDetection.Items.Add(comb);
            }
        }

    }
}
