/*
 * Edits the instrumental-response parameters of one échelle order: whether a response image is
 * applied (NEUTRAL false) and which image name is used. The host calls SetSource to bind the
 * observation, the parameter object and the order. Every edit path (drop, file dialog,
 * builder-window callback, check handlers) sets NEUTRAL and IMAGENAME, calls Refresh to bring the
 * checkbox and label in line, then raises ParamsChanged. SetSource keeps the caller's parameter
 * object by reference, so edits land in it directly, while GetParams hands out a duplicate.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MilaVio.Observation;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Common;
using MilaVio.Observation.Basket;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Params;
using MilaVio.Common.Units;
using MilaVio.Common.Context;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Process.Step.CalibY;


namespace MilaVio.Observation.Process.Step.CalibY
{
    /// <summary>
    /// Logique d'interaction pour uc_ParamsCalibIR_echelle.xaml
    /// </summary>
    public partial class UC_ParamsCalibIR_Echelle : UserControl
    {
        public event EventHandler ParamsChanged;
        public event EventHandler ShowRi;

        /// <summary>
        /// Kept in a field so the same delegate instance can be removed before it is added again;
        /// repeated clicks then leave one subscription on the shared builder window instead of
        /// stacking handlers.
        /// </summary>
        private EventHandler m_ehRiBuilder_RiCreated;

        private RallazoObservation m_observation;
        public MilaVio.Observation.Process.Params.ProcessStepParams_Intensity_Echelle Parameters { get; private set; }

        private int m_order;

        public UC_ParamsCalibIR_Echelle()
        {
            // A default parameter object exists before InitializeComponent, so handlers raised
            // during XAML loading and Refresh have something to read until SetSource replaces it.
            this.Parameters = new MilaVio.Observation.Process.Params.ProcessStepParams_Intensity_Echelle();
            InitializeComponent();
            LoadString();
        }

        private void LoadString()
        {
            this.label_header.Content = RallazoStrings.UC_CalibXParamsHeader;

            checkbox_RI.Content = RallazoStrings.UC_ProcessCalibRI_label_RI;
            label_filename.ToolTip = RallazoStrings.UC_ProcessCalibRI_labelFilenameTooltip;
            button_select.Content = RallazoStrings.UC_ProcessCalibRI_buttonSelect;
            button_openRiBuilder.Content = RallazoStrings.RIBuilder;
        }

        private void NotifyParamsChanged()
        {
            if (ParamsChanged != null) ParamsChanged(this, new EventArgs());
        }

        public void SetSource(RallazoObservation observation, ProcessStepParams_Intensity_Echelle intensity_parameters, int order)
        {
            this.m_observation = observation;
            this.m_order = order;
            // Reference assignment, not a copy: later edits in this control change the object the
            // caller passed in.
            this.Parameters = intensity_parameters;
            Refresh();
        }

        public void Refresh()
        {
            // The checkbox shows the inverse of NEUTRAL: checked means a response image is
            // applied.
            this.checkbox_RI.IsChecked = !Parameters.NEUTRAL;
            this.label_filename.Content = RallazoUiTools.TxtToLabel(Parameters.IMAGENAME);
        }

        public MilaVio.Observation.Process.Params.ProcessStepParams_Intensity GetParams()
        {
            // Duplicate gives a separate object, so callers can hold it without seeing later
            // edits; the "as" cast yields null if the duplicate is not a
            // ProcessStepParams_Intensity.
            return this.Parameters.Duplicate() as ProcessStepParams_Intensity;
        }

        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                // Only the first dropped file is taken, and only its name is stored, without its
                // folder.
                if (files.Length > 0)
                {
                    Parameters.NEUTRAL = false;
                    Parameters.IMAGENAME = new FileInfo(files[0]).Name;
                    Refresh();
                    NotifyParamsChanged();
                }
            }
        }

        private void button_select_Click(object sender, RoutedEventArgs e)
        {
            FileInfo file;
            // The dialog opens in the session folder; nothing changes if it is cancelled.
            if (RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false, RallazoRunningContext.Instance.Session.Folder.FullName + "\\", out file))
            {
                FileInfo fiFits;
                // The chosen file is imported into the session first; when the import reports
                // false, an error naming the file is shown and the parameters stay as they were.
                if (!RallazoRunningContext.Instance.Session.ImportFileInSession(file, out fiFits))
                {
                    MessageBox.Show(
                        String.Format(RallazoStrings.ResponseCurveSelectionAlreadyExist, file.Name),
                        RallazoStrings.RallazoLog_Error);
                    return;
                }

                // From here on the imported copy is used, so the stored name is that of the file
                // inside the session.
                file = fiFits;
                Parameters.NEUTRAL = false;
                Parameters.IMAGENAME = file.Name;
                Refresh();
                NotifyParamsChanged();
            }
        }

        private void button_openRiBuilder_Click(object sender, RoutedEventArgs e)
        {
            // Removing the previous subscription before adding it again keeps one handler
            // attached, however many times the builder is opened.
            if (m_ehRiBuilder_RiCreated != null)
                RallazoRunningContext.Instance.WinResponseCurveBuilder_Echelle.ResponseCurveCreated -= m_ehRiBuilder_RiCreated;

            if (m_ehRiBuilder_RiCreated == null) m_ehRiBuilder_RiCreated = OnRiBuilderCreateRi;
            RallazoRunningContext.Instance.WinResponseCurveBuilder_Echelle.ResponseCurveCreated += m_ehRiBuilder_RiCreated;
            RallazoRunningContext.Instance.WinResponseCurveBuilder_Echelle.Show();
            RallazoRunningContext.Instance.WinResponseCurveBuilder_Echelle.Activate();

            // The builder window receives this control's observation as its data source each time
            // it is opened.
            ResponseBuilder.IResponseEditorSourceData rie_source_data = new ResponseBuilder.ResponseEditorSource_ObservationEchelle(m_observation);
            RallazoRunningContext.Instance.WinResponseCurveBuilder_Echelle.SetSource(rie_source_data);
        }
        private void OnRiBuilderCreateRi(object sender, EventArgs e)
        {
            // The builder passes the created file name as the sender; a non-string, null or empty
            // sender is ignored.
            string file = sender as string;
            if (file != null && file.Length > 0)
            {
                Parameters.NEUTRAL = false;
                Parameters.IMAGENAME = file;
                Refresh();
                NotifyParamsChanged();
            }
        }

        private void label_filename_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ShowRi != null) ShowRi(sender, e);
        }

        private void radiobutton_RI_Checked(object sender, RoutedEventArgs e)
        {
            // When NEUTRAL already matches the requested state, nothing follows, so a Checked
            // event raised while Refresh syncs the controls does not trigger a second Refresh or
            // ParamsChanged.
            if (!Parameters.NEUTRAL)
                return;

            Parameters.NEUTRAL = false;
            Refresh();
            NotifyParamsChanged();
        }

        private void radiobutton_noRI_Checked(object sender, RoutedEventArgs e)
        {
            if (Parameters.NEUTRAL)
                return;

            Parameters.NEUTRAL = true;
            Refresh();
            NotifyParamsChanged();
        }

        private void menu_view_fitsviewer_Click(object sender, RoutedEventArgs e)
        {
            string file = Parameters.IMAGENAME;

            // CheckFileName may rewrite the name through ref; the viewer opens only when it
            // returns true, using the rewritten name.
            if (RallazoImageLibrary.Instance.CheckFileName(ref file))
                RallazoRunningContext.Instance.WinFitViewer.Show(file);
        }

        private void ContextMenuResult_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The viewer menu entry is enabled only while File.Exists finds the stored IMAGENAME
            // as given.
            if (File.Exists(this.Parameters.IMAGENAME))
                this.menu_view_fitsviewer.IsEnabled = true;
            else this.menu_view_fitsviewer.IsEnabled = false;
        }

        public void ShowDetails(bool show)
        {
            // Shows or hides the button that opens the response-curve builder.
            button_openRiBuilder.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
    }


}
