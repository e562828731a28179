/*
 * Dialog that lets the user choose the source spectrum for the response builder, either a file
 * picked from disk or an observation from the running session. Only observations of a spectrum
 * process type are listed, and each is enabled only if its X-calibrated file, or failing that its
 * final file, exists. Choosing a source sets SourceData to a file-based or observation-based
 * (echelle or not) implementation and then sets DialogResult, which closes the dialog. The caller
 * reads SourceData once the dialog returns true.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
    /// <summary>
    /// Interaction logic for Window_ResponseToolSourceSelector.xaml
    /// </summary>
    public partial class Window_ResponseToolSourceSelector : Window
    {
        /// <summary>
        /// Stays null unless one of the select buttons succeeds; it is assigned before DialogResult
        /// is set to true.
        /// </summary>
        public IResponseEditorSourceData SourceData { get; private set; }

        public Window_ResponseToolSourceSelector()
        {

            // Must run first because LoadStrings and Init use the named controls it creates.
            InitializeComponent();

            // translations
            LoadStrings();

            Init();
        }

        private void LoadStrings()
        {
            this.Title = RallazoStrings.WndResponseBuilderSourceSelector_Title;
            this.groupbox_file.Header = RallazoStrings.WndResponseBuilderSourceSelector_FitsFile;
            this.button_load_file.Content = RallazoStrings.WndResponseBuilderSourceSelector_Browse;
            this.button_select_file.Content = RallazoStrings.WndSeqSelector_buttonSelect;
            this.button_select_observation.Content = RallazoStrings.WndSeqSelector_buttonSelect;
        }

        /// <summary>
        /// Rebuilds the list from the session's observations; items are kept in the order the
        /// dictionary yields them.
        /// </summary>
        private void Init()
        {
            listbox_observation.Items.Clear();
            List<RallazoObservation> list = new List<RallazoObservation>(RallazoRunningContext.Instance.Session.OBSERVATIONS.Count);
            foreach (RallazoObservation RallazoObservation in RallazoRunningContext.Instance.Session.OBSERVATIONS.Values)
            {
                if (RallazoProcessType.IsSpectrumType(RallazoObservation.Process.ProcessIdentifier.Type))
                {
                    bool exists = false;
                    if (RallazoObservation.Process.ProcessIdentifier.IsEchelle())
                    {
                        ObsProcess_eShel proc = RallazoObservation.Process as ObsProcess_eShel;
                        // Orders are tried from Min up to, but not including, Max, and the loop
                        // stops at the first order whose file exists.
                        for (int order = proc.ParamsEshel.Orders.Min; order < proc.ParamsEshel.Orders.Max; order++)
                        {
                            if (Window_ResponseToolSourceSelector.GetObservationFile(RallazoObservation, order).Exists)
                            {
                                exists = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        exists = Window_ResponseToolSourceSelector.GetObservationFile(RallazoObservation, -1).Exists;
                    }

                    ListBoxItem item = new ListBoxItem();
                    item.DataContext = RallazoObservation;
                    item.Content = RallazoObservation.Name;
                    // Observations with no usable file stay listed but cannot be chosen.
                    item.IsEnabled = exists;
                    listbox_observation.Items.Add(item);
                }

            }
        }

        /// <summary>
        /// Builds the file name for the main-object basket at the X-calibration step, using the
        /// echelle step for the eShel type. The order -1 is used for non-echelle observations. The
        /// returned FileInfo may point to a file that does not exist; isFinalFile tells whether the
        /// fallback was used.
        /// </summary>
        private static FileInfo GetObservationFile(RallazoObservation obs, int order, out bool isFinalFile)
        {
            isFinalFile = false;
            RallazoBasket basket = obs.Baskets.GetBasket_MainObject();
            ERallazoProcessStep step = ERallazoProcessStep.calibX;
            if (obs.Process.ProcessIdentifier.Type == ERallazoProcessType.eShel)
            {
                step = ERallazoProcessStep.echelleCalibX;
            }
            FileInfo tmp = new FileInfo(obs.Process.GetFilename(basket.Header.Id, step, -1, order));
            if (!tmp.Exists)
            {
                // Falls back to the observation's final file only when the calibrated file is
                // missing and a final file is found.
                FileInfo finalFile = obs.Process.FindFinalFile();
                if (finalFile != null)
                {
                    tmp = finalFile;
                    isFinalFile = true;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Both shorter overloads drop the isFinalFile flag; this one also fixes the order at -1.
        /// </summary>
        private static FileInfo GetObservationFile(RallazoObservation obs)
        {
            bool tmp;
            return GetObservationFile(obs, -1, out tmp);
        }

        private static FileInfo GetObservationFile(RallazoObservation obs, int order)
        {
            bool tmp;
            return GetObservationFile(obs, order, out tmp);
        }

        private void Button_load_file_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fi;
            if (RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_ImagesAll, false, RallazoRunningContext.Instance.Session.Folder.FullName, out fi))
            {
                // The chosen FileInfo is kept in the label's DataContext and read back by the
                // select-file handler.
                this.label_source.DataContext = fi;
                this.label_source.Content = fi.Name;
                this.label_source.ToolTip = fi.FullName;
                this.button_select_file.IsEnabled = true;
            }
        }

        private void Listbox_observation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.button_select_observation.IsEnabled = true;
        }

        private void Button_select_file_Click(object sender, RoutedEventArgs e)
        {
            // Without a browsed file the dialog closes with DialogResult false and SourceData left
            // unset.
            FileInfo fi = label_source.DataContext as FileInfo;
            if (fi == null)
            {
                this.DialogResult = false;
                return;
            }
            this.SourceData = new ResponseEditorSource_File(fi.FullName);
            this.DialogResult = true;
        }

        private void Button_select_observation_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = listbox_observation.SelectedItem as ListBoxItem;
            RallazoObservation observation = item?.DataContext as RallazoObservation;
            // With no selection, the dialog stays open and nothing is set.
            if (observation == null)
            {
                return;
            }
            // Echelle observations need the echelle-specific source; the check uses IsEchelle, as
            // Init does.
            if (observation.Process.ProcessIdentifier.IsEchelle())
            {
                this.SourceData = new ResponseEditorSource_ObservationEchelle(observation);
            }
            else
            {
                this.SourceData = new ResponseEditorSource_Observation(observation);
            }
            this.DialogResult = true;
        }
    }
}
