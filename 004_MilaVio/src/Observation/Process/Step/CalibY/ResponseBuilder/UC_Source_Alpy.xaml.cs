/*
 * Small panel showing which observation a long-slit response source comes from. SetSource writes
 * the observation's name into its label through RallazoUiTools.TxtToLabel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using MilaVio.Common;
using MilaVio.Common.Tools;
using System.Collections.Concurrent;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Status;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
    /// <summary>
    /// Logique d'interaction pour UC_Source_Alpy.xaml
    /// </summary>

    public partial class UC_Source_Alpy : UserControl
    {
        public UC_Source_Alpy()
        {
            InitializeComponent();
        }

        public void SetSource(RallazoObservation observation)
        {
            // Only the name is read; the panel does not keep the observation.
            label_observation.Content = RallazoUiTools.TxtToLabel(observation.Name);
        }
    }
}
