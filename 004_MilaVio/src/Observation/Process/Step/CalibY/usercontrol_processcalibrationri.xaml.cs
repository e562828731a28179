/*
 * WPF panel for an observation's calibIR step. Refresh reads the step parameters for the current
 * order, passes them to the embedded parameter control, and points the basket control at the
 * calibX input (echelleCalibX for echelle processes) and the calibIR output files. When parameters
 * change they are copied into the step, the step status is reset, the observation is saved, and an
 * existing response image is loaded; loading in turn starts Calibrate_IR. Calibrate_IR runs the
 * step on a BackgroundWorker between StartProcess and EndProcess. The result comes back on the
 * dispatcher and is plotted as curve 1 in the shared profile control, with the response image as
 * curve 2.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using System.IO;
using System.ComponentModel;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Img;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;
using System.Threading;
using MilaVio.Common.Units;

namespace MilaVio.Observation.Process.Step.CalibY
{
  public partial class UserControl_ProcessCalibrationRI : UserControl, IUiObsCommons
  {
    #region member

    private UcCommons m_commons;

    /// <summary>
    /// The setter does not replace m_commons; it copies only the Viewer into it and also hands that
    /// Viewer to uc_basketMain as its ClientFrame.
    /// </summary>
    public UcCommons Commons { get { return m_commons; } set { m_commons.Viewer = value.Viewer;  uc_basketMain.ClientFrame = value.Viewer; } }

    private RallazoImageProcess m_imgObject = new RallazoImageProcess();
    /// <summary>
    /// Holds the response image last loaded by LoadImage or fetched from the library by
    /// uc_parameters_ShowRi.
    /// </summary>
    private RallazoImageProcess m_imgRI = new RallazoImageProcess();
    /// <summary>
    /// One profile control is reused for every plot and handed to the Viewer; this panel puts the
    /// calibrated spectrum in curve 1 and the response image in curve 2.
    /// </summary>
    private UserControl_WorkshopProfil ucProfil;

    private ProcessStepParams_Intensity ParamsIR { get; set; }
    private EventHandler m_ehRiBuilderCreateRi;

    #endregion

    #region initialization

    public UserControl_ProcessCalibrationRI()
    {
      m_commons = new UcCommons(OnObservationAccessibilityChanged);
      ucProfil = new UserControl_WorkshopProfil();
      this.InitializeComponent();
      uc_basketMain.Background = listbox_basket.Background;
      uc_basketMain.DisplayImage += OnDisplayImage;

      uc_parameters.ParamsChanged += Uc_parameters_ParamsChanged;
      uc_parameters.ShowRi += uc_parameters_ShowRi; // label_filename.MouseDoubleClick
      // The embedded control's own header is hidden, and the group box Header set in LoadStrings
      // labels the section.
      uc_parameters.label_header.Visibility = Visibility.Collapsed;
      LoadStrings();
    }

    private void NotifyStatusChanged()
    {
      // Resets the calibIR status before notifying, so listeners see the step as no longer
      // computed.
      Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.calibIR);
      Commons.NotifyDataChanged(null);
    }

    private void OnDisplayImage(object sender, UC_ProcessSource2Result.DisplayImageEventArgs args)
    {
      RallazoImageProcess image;
      // Looks the image up in the library by full path; the unit follows KeepRawAduLevel, as in
      // every plot on this panel.
      if (RallazoImageLibrary.Instance.GetImage(args.FILE.FullName, out image))
      {
        ucProfil.SetCurve(args.ID, image, args.FILE.Name, (args.ID == 0) ? 0 : 2, Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Raw : EAduUnit.A_10Bits);
      }
    }
    #endregion

    #region string

    private void LoadStrings()
    {
      groupbox_parameters.Header = RallazoStrings.Parameters;
    }

    public override string ToString() { return RallazoStrings.UC_Process_HeaderRI; }

    #endregion

    #region refresh

    public void SetContext(UiContext_Observation context, object notUsed)
    {
      Commons.UiContext = context;

      // Detaches this panel's builder handler on a context change; any exception from this is
      // ignored so the switch still goes on.
      try { RallazoRunningContext.Instance.WinResponseCurveBuilder.ResponseCurveCreated -= m_ehRiBuilderCreateRi; } catch { }

      if (Commons.UiContext.Observation == null) return;

      Refresh();
    }

    /// <summary>
    /// update ui content from trame
    /// </summary>
    public void Refresh()
    {
      RallazoObservation observation = Commons.UiContext.Observation;
      if (observation == null) return;

      ParamsIR = observation.Process.Params.GetStep(Commons.UiContext.Order.Order, ERallazoProcessStep.calibIR, true) as ProcessStepParams_Intensity;
      uc_parameters.SetSource(observation, ParamsIR, Commons.UiContext.Order.Order);

      BasketHeader basket = Commons.UiContext.Observation.Baskets.GetBasket_MainObject().Header;
      // The parameter control is always updated, but the basket view is only set once a
      // main-object basket header exists and the control is initialized.
      if (basket == null || !this.IsInitialized)
        return;

      FileInfo file_object;
      FileInfo file_ir;
      // Echelle processes name files per order from the echelleCalibX step; others pass -1 and use
      // calibX.
      if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
      {
        ProcessResults_Echelle processResult = ((ObsProcess_eShel)Commons.UiContext.Observation.Process).ResultsEshel;
        file_object = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(basket.Id, ERallazoProcessStep.echelleCalibX, -1, Commons.UiContext.Order.Order));
        file_ir = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(basket.Id, ERallazoProcessStep.calibIR, -1, Commons.UiContext.Order.Order));
      }
      else
      {
        file_object = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(basket.Id, ERallazoProcessStep.calibX, -1, -1));
        file_ir = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(basket.Id, ERallazoProcessStep.calibIR, -1, -1));
      }
      uc_basketMain.SetSource(Commons.UiContext.Observation, basket.Name, file_object, true, file_ir, true, ERallazoProcessStep.calibIR);
    }

    /// <summary>
    /// Can be raised away from the UI thread, so the enable flags are set through the dispatcher;
    /// nothing happens before initialization.
    /// </summary>
    public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
    {
      if (IsInitialized)
      {
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
        {
          uc_basketMain.IsEnabled = args.Accessible;
          uc_parameters.IsEnabled = args.Accessible;
        }));
      }
    }

    public void LoadImage(FileInfo p_fi)
    {
      FileInfo imported;
      // The file is first imported into the session, and a failed import or a failed load stops
      // here without any change.
      if (!RallazoRunningContext.Instance.Session.ImportFileInSession(p_fi, out imported)) return;
      p_fi = imported;

      if (m_imgRI.Load(p_fi.FullName, true))
      {
        NotifyStatusChanged();
        int ID = 2;
        ucProfil.SetCurve(ID, m_imgRI, p_fi.Name, 4, Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Raw : EAduUnit.A_10Bits);
        // A successful load resets the status, plots the image as curve 2 and starts a new
        // calibration right away.
        Calibrate_IR();
      }
    }

    private void button_select_Click(object sender, RoutedEventArgs e)
    {
      FileInfo file;
      if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false, RallazoRunningContext.Instance.Session.Folder.FullName + "\\", out file)) return;
      LoadImage(file);
    }

    #endregion

    #region actions

    public void Calibrate_IR()
    {
      if (Commons.UiContext.Observation == null) return;

      ObsProcess obsProcess = Commons.UiContext.Observation.GetComputeProcess();
      // If StartProcess refuses, no worker is created; otherwise the process object is passed to
      // Compute, whose finally block calls EndProcess.
      if (!obsProcess.StartProcess()) return;

      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork += Compute;
      worker.RunWorkerCompleted += ProcessFinished;
      worker.RunWorkerAsync(obsProcess);
    }

    public void Compute(Object sender, DoWorkEventArgs e)
    {
      // The worker thread takes the configured language for culture and UI culture, so text and
      // formats made during the step match the UI.
      Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

      ObsProcess obsProcess = (ObsProcess)e.Argument;

      ProcessExecContext procParams;
      if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
      {
        // Echelle processing runs on object image basket 1 for the current order; other processes
        // use the step's default context.
        BasketImageId idFile = BasketImageId.GetId(EnumRallazoImageClass.Object, 1, -1);
        procParams = ProcessExecContext.GetContext(ERallazoProcessStep.calibIR, idFile, Commons.UiContext.Order);
      }
      else
      {
        procParams = ProcessExecContext.GetContext(ERallazoProcessStep.calibIR);
      }

      try
      {
        e.Result = obsProcess.ProcessStep(procParams);
      }
      finally
      {
        // EndProcess is always reached; an exception is reported through e.Error instead.
        obsProcess.EndProcess();
      }
    }

    public void ProcessFinished(Object sender, RunWorkerCompletedEventArgs e)
    {
      Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
      {
        // Reading e.Result when e.Error is set would throw, so errors and cancellations are
        // dropped here before the cast.
        if (e.Error != null || e.Cancelled) return;
        ProcessFinished((Boolean)e.Result);
      }));
    }

    private void ProcessFinished(bool p_result)
    {
      if (!p_result) return;

      string strDescription = string.Format(RallazoStrings.FreeDesk_IR, Commons.UiContext.Observation.Name);
      RallazoImageProcess imgIr;
      // Alpy600 and Lisa both use ProcessResults_Alpy600 and Uvex its own type; any other type is
      // read as echelle results, indexed by object basket 1 and the current order.
      if (Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Alpy600 ||
          Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Lisa)
      {
        imgIr = (Commons.UiContext.Observation.Process.Results as ProcessResults_Alpy600).SpectrumObject;
      }
      else if (Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Uvex)
      {
        imgIr = (Commons.UiContext.Observation.Process.Results as ProcessResults_Uvex).SpectrumObject;
      }
      else
      {
        imgIr = (Commons.UiContext.Observation.Process.Results as ProcessResults_Echelle)
                     .DicBasketOrderSpectrum[BasketImageId.GetId(EnumRallazoImageClass.Object, 1, -1).Basket_Id][Commons.UiContext.Order.Order];
      }
      ucProfil.SetCurve(1, imgIr, strDescription, 7, Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Raw : EAduUnit.A_10Bits);
      Commons.Viewer.SetContent(ucProfil, strDescription);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void radiobutton_noRI_Checked(object sender, RoutedEventArgs e)
    {
      // These radio handlers save the observation at once and show or hide curve 2, rather than
      // raising an event as the parameter control does.
      if (ParamsIR.NEUTRAL == true) return;
      ParamsIR.NEUTRAL = true;
      Commons.UiContext.Observation.Save();
      ucProfil.ShowCurve(2, false);
      NotifyStatusChanged();
    }

    private void button_openRiBuilder_Click(object sender, RoutedEventArgs e)
    {
      // Same single-subscription pattern as the parameter control, but here the builder is only
      // shown, with no source set.
      if (m_ehRiBuilderCreateRi != null)
        RallazoRunningContext.Instance.WinResponseCurveBuilder.ResponseCurveCreated -= m_ehRiBuilderCreateRi;

      if (m_ehRiBuilderCreateRi == null)
        m_ehRiBuilderCreateRi = new EventHandler(OnRiBuilderCreateRi);

      RallazoRunningContext.Instance.WinResponseCurveBuilder.ResponseCurveCreated += m_ehRiBuilderCreateRi;
      RallazoRunningContext.Instance.WinResponseCurveBuilder.Show();
    }

    private void OnRiBuilderCreateRi(object sender, EventArgs e)
    {
      string strRiName = sender.ToString();
      if (strRiName.Length > 0)
      {
        // The name from the builder is resolved in the session folder; LoadImage then imports it,
        // plots it and recalibrates.
        FileInfo p_fi = new FileInfo(RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + strRiName);
        LoadImage(p_fi);
      }
    }

    private void radiobutton_RI_Checked(object sender, RoutedEventArgs e)
    {
      if (ParamsIR.NEUTRAL == false) return;
      ParamsIR.NEUTRAL = false;
      Commons.UiContext.Observation.Save();
      ucProfil.ShowCurve(2, true);
      NotifyStatusChanged();
    }

    private void uc_basketMain_ComputeClicked(object sender, EventArgs e)
    {
      Calibrate_IR();
    }

    private void uc_parameters_ShowRi(object sender, EventArgs e)
    {
      int intImagePushIndex = 2;
      // Nothing is shown when no image name is set; the lookup uses only the file name, and a hit
      // also replaces m_imgRI.
      if (ParamsIR.IMAGENAME.Length == 0) return;

      FileInfo fiImg = new FileInfo(ParamsIR.IMAGENAME);
      if (RallazoImageLibrary.Instance.GetImage(fiImg.Name, out m_imgRI))
      {
        ucProfil.SetCurve(intImagePushIndex, m_imgRI, "IR: " + fiImg.Name, 5, Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Raw : EAduUnit.A_10Bits);
        string strDescription = string.Format(RallazoStrings.FreeDesk_IR, Commons.UiContext.Observation.Name);
        Commons.Viewer.SetContent(ucProfil, strDescription);
      }
    }

    private void Uc_parameters_ParamsChanged(object sender, EventArgs e)
    {
      // The order matters: copy, reset the status and save first, so the calibration started by
      // LoadImage runs on the new parameters.
      ParamsIR.Copy(uc_parameters.Parameters);
      Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.calibIR);
      Commons.UiContext.Observation.Save();

      if (ParamsIR.NEUTRAL == false)
      {
        FileInfo fiImg = new FileInfo(RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + ParamsIR.IMAGENAME);
        // If the named file is missing, nothing is loaded or recomputed, but curve 2's visibility
        // still follows NEUTRAL.
        if (fiImg.Exists)
          LoadImage(fiImg);
      }

      ucProfil.ShowCurve(2, !ParamsIR.NEUTRAL);
      Commons.NotifyDataChanged(null);
    }
    #endregion
  }
}
