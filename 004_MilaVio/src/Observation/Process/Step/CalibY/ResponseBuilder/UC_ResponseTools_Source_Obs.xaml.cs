/*
 * Fills an observation combo box with every spectrum-type observation in the current session. Only
 * observations whose calibrated file exists on disk are enabled. RefreshObs rebuilds the list only
 * when it differs from what is shown, and it keeps the previous selection. The file-load button
 * opens an image dialog in the session folder, and the selection and click handlers return at
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
    /// <summary>
    /// Logique d'interaction pour UC_ResponseTools_Source_Obs.xaml
    /// </summary>
    public partial class UC_ResponseTools_Source_Obs : UserControl
    {
        public UC_ResponseTools_Source_Obs()
        {
            InitializeComponent();
        }

        void LoadStrings() { }

        void RefreshObs()
        {
            // Candidates keep the enumeration order of the session's observations, which the
            // index-based comparison below depends on.
            var list = new List<RallazoObservation>(RallazoRunningContext.Instance.Session.OBSERVATIONS.Count);
            foreach (var obs in RallazoRunningContext.Instance.Session.OBSERVATIONS.Values)
            {
                if (RallazoProcessType.IsSpectrumType(obs.Process.ProcessIdentifier.Type))
                    list.Add(obs);
            }

            bool reinit = false;
            // A different count forces a rebuild without further checks.
            if (list.Count != combobox_observation.Items.Count)
                reinit = true;
            else
            {
                for (int i=0;i<list.Count;i++)
                {
                    // Items are compared by reference against the observation stored in each
                    // item's DataContext.
                    if (list[i] != (combobox_observation.Items[i] as ComboBoxItem).DataContext)
                    {
                        reinit = true;
                        break;
                    }

                    //availability
                    var found = false;
                    var obs = list[i];
                    // An echelle observation counts as available if any order from Min up to but
                    // not including Max has an echelleCalibIR file for Object1. Others need the
                    // single calibIR file.
                    if(obs.Process.ProcessIdentifier.IsEchelle())
                    {
                        var p = obs.Process as ObsProcess_eShel;
                        for (int o = p.ParamsEshel.Orders.Min; o < p.ParamsEshel.Orders.Max; o++)
                        {
                            var n = obs.Process.GetFilename(BasketId.Object1, ERallazoProcessStep.echelleCalibIR, o);
                            if (File.Exists(n))
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        found = File.Exists(obs.Process.GetFilename(BasketId.Object1, ERallazoProcessStep.calibIR));
                    }
                    // A change in availability also forces a rebuild, so the enabled state gets
                    // refreshed.
                    if ((combobox_observation.Items[i] as ComboBoxItem).IsEnabled != found)
                    {
                        reinit = true;
                        break;
                    }
                }
            }
            if (!reinit)
                return;

            //reinit observation combobox
            var cbItem = combobox_observation.SelectedItem as ComboBoxItem;
            // The current selection is remembered by its observation so it can be restored after
            // the items are recreated.
            RallazoObservation obsSelect = null;
            if (cbItem != null)
                obsSelect = cbItem.DataContext as RallazoObservation;

            combobox_observation.Items.Clear();
            foreach (var obs in list)
            {
                // Repeats the availability test above for each item being added.
                var found = false;
                if (obs.Process.ProcessIdentifier.IsEchelle())
                {
                    var p = obs.Process as ObsProcess_eShel;
                    for (int o = p.ParamsEshel.Orders.Min; o < p.ParamsEshel.Orders.Max; o++)
                    {
                        var n = obs.Process.GetFilename(BasketId.Object1, ERallazoProcessStep.echelleCalibIR, o);
                        if (File.Exists(n))
                        {
                            found = true;
                            break;
                        }
                    }
                }
                else
                {
                    found = File.Exists(obs.Process.GetFilename(BasketId.Object1, ERallazoProcessStep.calibIR));
                }

                // An item whose file is missing is still listed but disabled, so it stays visible
                // without being selectable.
                var index = combobox_observation.Items.Add(new ComboBoxItem
                {
                    Content = obs.Name,
                    DataContext = obs,
                    IsEnabled = found
                });
                // Reselects the item for the same observation. If that observation is gone,
                // nothing is selected, because the items were cleared.
                if (obs == obsSelect)
                    combobox_observation.SelectedIndex = index;
            }
        }

        private void button_loadSource_Click(object sender, RoutedEventArgs e)
        {
            RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_ImagesAll, false, RallazoRunningContext.Instance.Session.Folder.FullName, out FileInfo fileInfo);
        }

        private void combobox_observation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            return;
        }

        private void Combobox_order_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            return;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            return;
        }
    }
}
