/*
 * Shows an observation's polarimetry results through the child uc_results control and exports them
 * as a CSV file. SetContext stores the UI context and the results object, and passes both to
 * uc_results. Refresh and becoming visible both refresh uc_results. Both export buttons use
 * ExportCSV, which builds the CSV data, asks for a destination and saves it; the second button
 * then opens the saved file in the configured external editor.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.Polarimetry;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Output
{
    /// <summary>
    /// Logique d'interaction pour UC_ResultPolarimetry.xaml
    /// </summary>
    public partial class UC_ResultPolarimetry : UserControl, IUiObsCommons
    {
        #region Fields
        private UcCommons m_commons;
        public UcCommons Commons
        {
            get { return m_commons; }
            // Only the Viewer is copied into the existing m_commons, so its UiContext and callback
            // stay in place.
            set { m_commons.Viewer = value.Viewer; }
        }

        private ProcessResults_Polarimetry ResultsPolarimetry { get; set; }
        #endregion

        #region Construction
        public UC_ResultPolarimetry()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();

            LoadStrings();
        }

        private void LoadStrings()
        {
            button_Export.Content = RallazoStrings.Uc_ResultPolarimetry_Export;
            button_ExportOpenDoc.Content = RallazoStrings.Uc_ResultPolarimetry_ExportAndOpen;
        }
        #endregion

        #region Set Context & Refresh
        public void SetContext(UiContext_Observation UiContext, object resultsPolarimetry)
        {
            Commons.UiContext = UiContext;
            // Null when the object passed in is not a ProcessResults_Polarimetry; it is still
            // handed to uc_results.
            ResultsPolarimetry = resultsPolarimetry as ProcessResults_Polarimetry;

            uc_results.SetContext(UiContext, ResultsPolarimetry);
        }


        public void Refresh()
        {
            uc_results.Refresh();
        }
        #endregion

        #region IObsCommons
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
        }
        #endregion

        #region Local events
        private bool ExportCSV(out FileInfo p_fi, bool show)
        {
            // Default name: the session folder plus a filename-safe form of the observation name
            // plus ".csv", e.g. "Vega" in folder F gives "F\Vega.csv"; a null folder leaves the
            // path starting with "\".
            p_fi = new System.IO.FileInfo(RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + RallazoFileDlg.GetValidFileName(Commons.UiContext.Observation.Name) + ".csv");

            PolarimetryCSV csvData = new PolarimetryCSV();
            // False is returned when the CSV data cannot be built, the dialog is cancelled or the
            // file cannot be saved.
            if (!csvData.Init(Commons.UiContext.Observation))
            {
                return false;
            }

            // The dialog replaces p_fi with the chosen file, and that path is the one saved and
            // returned.
            if (RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_CSV, true, p_fi.FullName, out p_fi))
            {
                return csvData.SaveToFile(p_fi.FullName, show);
            }

            return false;
        }

        private void button_Export_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fi;
            // The result is ignored; a failed or cancelled export simply does nothing further.
            ExportCSV(out fi, true);
        }

        private void button_ExportOpenDoc_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fi;

            if (ExportCSV(out fi, false))
            {
                // The editor is started only on a file that was saved.
                System.Diagnostics.Process.Start(RallazoConfig.INSTANCE.LogExternalEditor, fi.FullName);
            }
        }

        /// <summary>
        /// uc_results is refreshed each time the control becomes visible, so it shows current
        /// results whenever it reappears.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                uc_results.Refresh();
            }
        }
        #endregion
    }
}
