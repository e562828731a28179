/*
 * Represents one row of the step selection list: a checkbox named after a process step and a label
 * summarising that step's parameters. SetSource must be called to fill it, and it also records the
 * step so the owning window can match the checkbox state back to it.
 */
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Logique d'interaction pour UC_StepParameterSelection.xaml
    /// </summary>
    public partial class UC_StepParameterSelection : UserControl
    {
        public ERallazoProcessStep Step { get; set; }

        public UC_StepParameterSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Remplit les controles avec les données indiquées
        /// </summary>
        /// <param name="step"></param>
        /// <param name="parameters"></param>
        public void SetSource(ERallazoProcessStep step, ProcessStepParams parameters, int first_column_width = 25)
        {
            Step = step;
            // The first column width defaults to 25 and is applied on each call, and the overview
            // text is the parameters' ToString output passed through TxtToLabel.
            first_column.Width = new GridLength(first_column_width);
            checkbox_step.Content = RallazoProcessStepId.Name(step);
            label_overview.Content = RallazoUiTools.TxtToLabel(parameters.ToString());
        }
    }
}
