/*
 * WPF control that edits the calibIR step's intensity parameters: whether a response curve is
 * applied (NEUTRAL false) and the name of its image. SetSource supplies the parameter object. File
 * drop, the radio buttons, the file dialog and a curve made in the shared response curve builder
 * window each update NEUTRAL and IMAGENAME, refresh the checkbox and label, then raise
 * ParamsChanged so the host can copy and persist the values. GetParams returns a duplicate, while
 * the Parameters property exposes the live object. Double-clicking the filename label only
 * forwards the click through ShowRi.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

using System.IO;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.CalibY
{
  public partial class UC_ParamsCalibIR : UserControl
  {
    public event EventHandler ParamsChanged;
    /// <summary>
    /// Kept in a field so the same delegate can be removed before it is added again, leaving at
    /// most one subscription from this control on the shared builder window.
    /// </summary>
    private EventHandler m_ehRiBuilder_RiCreated;

    public event EventHandler ShowRi;

    private RallazoObservation m_observation = null;

    private int m_order = 0;

    public ProcessStepParams_Intensity Parameters { get; private set; } = null;

    /// <summary>
    /// Starts with a fresh parameter object so handlers have something to change before SetSource
    /// runs.
    /// </summary>
    public UC_ParamsCalibIR()
    {
      Parameters = new ProcessStepParams_Intensity();
      this.InitializeComponent();
      LoadString();
    }

    private void LoadString()
    {
      label_header.Content = RallazoStrings.UC_CalibXParamsHeader;
      checkbox_RI.Content = RallazoStrings.UC_ProcessCalibRI_label_RI;
      label_filename.ToolTip = RallazoStrings.UC_ProcessCalibRI_labelFilenameTooltip;
      button_select.Content = RallazoStrings.UC_ProcessCalibRI_buttonSelect;
      button_openRiBuilder.Content = RallazoStrings.RIBuilder;
    }

    private void NotifyParamsChanged()
    {
      if (ParamsChanged != null)
      {
        ParamsChanged(this, new EventArgs());
      }
    }

    /// <summary>
    /// A null step_params_ir keeps the previous Parameters, though the observation and order are
    /// still replaced.
    /// </summary>
    public void SetSource(RallazoObservation observation, ProcessStepParams_Intensity step_params_ir, int order)
    {
      m_observation = observation;
      m_order = order;
      if (step_params_ir == null)
        return;
      Parameters = step_params_ir;
      // The checkbox shows the inverse of NEUTRAL: checked means a response curve is in use.
      checkbox_RI.IsChecked = Parameters.NEUTRAL ? false : true;
      label_filename.Content = RallazoUiTools.TxtToLabel(Parameters.IMAGENAME);
    }

    public void Refresh()
    {
      checkbox_RI.IsChecked = Parameters.NEUTRAL ? false : true;
      label_filename.Content = RallazoUiTools.TxtToLabel(Parameters.IMAGENAME);
    }

    public void ShowDetails(bool show)
    {
      button_openRiBuilder.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
    }

    public ProcessStepParams_Intensity GetParams()
    {
      return Parameters.Duplicate() as ProcessStepParams_Intensity;
    }

    #region event Ui Parameters

    /// <summary>
    /// Only the first dropped file is used and only its name, without folder, is stored; unlike the
    /// select button, the file is not imported into the session.
    /// </summary>
    private void UserControl_Drop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
        if (files.Length > 0)
        {
          Parameters.NEUTRAL = false;
          Parameters.IMAGENAME = new FileInfo(files[0]).Name;
          Refresh();
          NotifyParamsChanged();
        }
      }
    }

    /// <summary>
    /// Returning early when the state is unchanged keeps repeated checks from raising ParamsChanged
    /// again.
    /// </summary>
    private void radiobutton_noRI_Checked(object sender, RoutedEventArgs e)
    {
      if (Parameters.NEUTRAL == true) return;
      Parameters.NEUTRAL = true;
      Refresh();
      NotifyParamsChanged();
    }

    private void radiobutton_RI_Checked(object sender, RoutedEventArgs e)
    {
      if (Parameters.NEUTRAL == false) return;
      Parameters.NEUTRAL = false;
      Refresh();
      NotifyParamsChanged();
    }

    /// <summary>
    /// The dialog opens in the session folder and the chosen file is imported there first; if the
    /// import fails, a message is shown and the parameters stay untouched.
    /// </summary>
    private void button_select_Click(object sender, RoutedEventArgs e)
    {
      FileInfo file = null;
      if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false
                               , RallazoRunningContext.Instance.Session.Folder.FullName + "\\"
                               , out file)) return;

      FileInfo imported;
      if (!RallazoRunningContext.Instance.Session.ImportFileInSession(file, out imported))
      {
        MessageBox.Show(string.Format(RallazoStrings.ResponseCurveSelectionAlreadyExist, file.Name), RallazoStrings.RallazoLog_Error);
        return;
      }
      file = imported;

      Parameters.NEUTRAL = false;
      // Stores the name of the imported copy, which may differ from the one picked in the dialog.
      Parameters.IMAGENAME = file.Name;

      Refresh();
      NotifyParamsChanged();
    }

    /// <summary>
    /// The builder window is shown and activated before its source is set to this control's
    /// observation; SetSource must have run for m_observation to be set.
    /// </summary>
    private void button_openRiBuilder_Click(object sender, RoutedEventArgs e)
    {
      if (m_ehRiBuilder_RiCreated != null)
        RallazoRunningContext.Instance.WinResponseCurveBuilder.ResponseCurveCreated -= m_ehRiBuilder_RiCreated;

      if (m_ehRiBuilder_RiCreated == null)
        m_ehRiBuilder_RiCreated = new EventHandler(OnRiBuilderCreateRi);

      RallazoRunningContext.Instance.WinResponseCurveBuilder.ResponseCurveCreated += m_ehRiBuilder_RiCreated;
      RallazoRunningContext.Instance.WinResponseCurveBuilder.Show();
      RallazoRunningContext.Instance.WinResponseCurveBuilder.Activate();

      ResponseBuilder.IResponseEditorSourceData resBuilder_source = new ResponseBuilder.ResponseEditorSource_Observation(m_observation);
      RallazoRunningContext.Instance.WinResponseCurveBuilder.SetSource(resBuilder_source);
    }

    private void OnRiBuilderCreateRi(object sender, EventArgs e)
    {
      // The builder passes the new curve's name as sender; a sender that is not a string, or an
      // empty one, is ignored.
      string strRiName = sender as string;
      if (strRiName != null && strRiName.Length > 0)
      {
        Parameters.NEUTRAL = false;
        Parameters.IMAGENAME = strRiName;

        Refresh();
        NotifyParamsChanged();
      }
    }

    private void label_filename_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ShowRi?.Invoke(sender, e);
    }
    #endregion

  }
}
