/*
 * Lists the lines of one calibration combination in listview_linesDetection: either the detected
 * lines as found (coarse), or the lines used by the stored fit result for that combination (fine).
 */
using MilaVio.Observation.Process.Step.CalibX;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibrationAlgorithmCombination.xaml
    /// </summary>
    public partial class UC_CalibrationAlgorithmCombination : UserControl
    {
        public UC_CalibrationAlgorithmCombination()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Row model: one instance per list row, read by the list view's bindings.
        /// </summary>
        class UICombination
        {
            public double Pixel { get; set; }
            public double Lambda { get; set; }
            public double Theoretical { get; set; }
            public double Distance { get; set; }
        }

        /// <summary>
        /// Appends without clearing, so calling either SetSource twice lists the rows twice.
        /// </summary>
        public void SetSource_Coarse(CalibX_LinesCombination combination_lines)
        {
            foreach (var line in combination_lines.Lines)
            {
                var ui = new UICombination()
                {
                    Pixel = line.DetectedPixel,
                    Lambda = line.DetectedWavelength,
                    Theoretical = line.TheoreticalWavelength,
                    Distance = line.Distance
                };
                listview_linesDetection.Items.Add(ui);
            }
        }

        public void SetSource_Fine(CalibX_LinesCombination combination)
        {
            // With no stored result for this combination, nothing is added.
            if (!CalibX_auto.AllCombinationResult.ContainsKey(combination))
            {
                return;
            }

            CalibX_AutoResults results = CalibX_auto.AllCombinationResult[combination];

            // The wavelength and delta arrays are read with the same index, so they need at least
            // as many entries as RaiesDetExploiteesPix.
            for (int i = 0; i < results.RaiesDetExploiteesPix.Length; i++)
            {
                // Retrieve theoretical value
                double theoretical = 0;
                // Exact double comparison on the one-based fit pixel; on several matches the last
                // one wins, and with none the value stays 0.
                foreach (var line in combination.Lines)
                {
                    // For example, a line detected at pixel 411 matches a fit pixel of 412.
                    if (line.DetectedPixel + 1 == results.RaiesDetExploiteesPix[i])
                    {
                        theoretical = line.TheoreticalWavelength;
                    }
                }

                var ui = new UICombination()
                {
                    Pixel = results.RaiesDetExploiteesPix[i],
                    Lambda = results.RaiesDetExploiteesLam[i],
                    Theoretical = theoretical,
                    Distance = results.Deltas[i]
                };

                listview_linesDetection.Items.Add(ui);
            }
        }
    }
}
