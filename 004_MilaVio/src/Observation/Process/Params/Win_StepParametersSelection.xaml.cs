/*
 * Shows a dialog listing one checkable row per process step of a parameter source and remembers
 * which steps were ticked. SetSource builds the rows from the entry stored under key -1 and
 * restores each checkbox from the static Selected map. OK rebuilds that map from the rows before
 * closing with a true result. Cancel closes with false and leaves the map untouched. Because the
 * map is static, choices carry over from one opening of the dialog to the next and can be read by
 * the caller after it closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Logique d'interaction pour Win_StepParametersSelection.xaml
    /// </summary>
    public partial class Win_StepParametersSelection : Window
    {
        /// <summary>
        /// The map is static and shared by all instances, so the last confirmed selection is kept
        /// across dialogs. Steps absent from it show their checkbox in its default state.
        /// </summary>
        public static Dictionary<ERallazoProcessStep, bool> Selected = new Dictionary<ERallazoProcessStep, bool>();
        public ProcessStepParamsOrderDictionary Parameters = new ProcessStepParamsOrderDictionary();

        public Win_StepParametersSelection()
        {
            InitializeComponent();
            LoadStrings();
        }

        private void LoadStrings()
        {
            Title = RallazoStrings.WinStepParamSelection_title;
            label_source.Content = RallazoStrings.WinStepParamSelection_source_name;
        }

        /// <summary>
        /// Remplit les controles avec les données indiquées
        /// </summary>
        /// <param name="source_name"></param>
        /// <param name="parameters"></param>
        public void SetSource(string source_name, ProcessStepParamsOrderDictionary parameters)
        {
            this.Parameters = parameters;
            this.label_source_name.Content = source_name;
            this.listbox_parameters.Items.Clear();
            // Only the entry under key -1 is listed. An indexer lookup on that key is expected to
            // find it, and steps marked unknown are skipped so they never get a row.
            var default_params = parameters[-1];
            foreach(var step in default_params.Keys)
            {
                if (step == ERallazoProcessStep.unknown) continue;
                var step_param = default_params[step];
                var uc = new UC_StepParameterSelection();
                uc.SetSource(step, step_param);
                if (Selected.ContainsKey(step)) uc.checkbox_step.IsChecked = Selected[step];
                listbox_parameters.Items.Add(uc);
            }
        }
        
        /// <summary>
        /// Ok => retourne les paramètres séelctionnés
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_ok_Click(object sender, RoutedEventArgs e)
        {
            // The map is replaced, not updated, so steps that were remembered from an earlier
            // source but not shown now are dropped after OK.
            Selected = new Dictionary<ERallazoProcessStep, bool>();
            foreach (UC_StepParameterSelection uc in listbox_parameters.Items)
            {
                if (uc.Step == ERallazoProcessStep.unknown) continue;
                Selected.Add(uc.Step, uc.checkbox_step.IsChecked.Value);
            }
            this.DialogResult = true;
        }

        /// <summary>
        /// Cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog, and Selected keeps whatever was confirmed
            // before.
            this.DialogResult = false;
        }
    }
    
}
