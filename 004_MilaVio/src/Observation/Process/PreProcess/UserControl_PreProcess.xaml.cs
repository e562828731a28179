/*
 * Hosts the pre-process view of an observation and its basket. It keeps the basket control's
 * buttons in step with the observation's accessibility. When compute is clicked, it runs the
 * pre-process step on a BackgroundWorker and returns to the UI thread to show the output image.
 * SetSource must be called before the compute, explorer and navigation handlers are used, because
 * they dereference OBSERVATION.
 */
namespace MilaVio.Observation.Process.PreProcess
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;

  using MilaVio.Common.Tools;
  using MilaVio.Observation.Process.Common;
  using MilaVio.Observation.Basket;
  using MilaVio.Img;

  /// <summary>
  /// Logique d'interaction pour UserControl_PreProcess.xaml
  /// </summary>
  public partial class UserControl_PreProcess : UserControl
  {
    private RallazoObservation OBSERVATION { get; set; }

    /// <summary>
    /// ClientFrame is stored on the embedded basket control. This control only forwards it, and
    /// uses it when the compute result is shown.
    /// </summary>
    public UserControl_FreeDesk ClientFrame 
    {
      get {return uc_basket.ClientFrame; }
      set {uc_basket.ClientFrame = value; }
    } 

    public UserControl_PreProcess()
    {
      // The handler delegate is created once and kept in a field, so that the same instance can
      // later be removed from the event.
      m_observationAccessibilityChangedEventHandler = OnObservationAccessibilityChanged;
      InitializeComponent();
    }

    public void SetSource(RallazoObservation p_inObservation, RallazoBasket p_inBasket)
    {
      // When the observation changes, the handler is detached from the previous observation before
      // it is attached to the new one. Otherwise older observations would keep toggling this
      // control's buttons.
      if (OBSERVATION != p_inObservation)
      {
        if (OBSERVATION != null)
        {
          OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler;
        }
        OBSERVATION = p_inObservation;
        OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_observationAccessibilityChangedEventHandler;
      }

      m_basket = p_inBasket;

      uc_basket.SetSource(OBSERVATION, p_inBasket, ERallazoProcessStep.preprocess);
    }


    #region Observation Accessibility
    private AccessEventHandler m_observationAccessibilityChangedEventHandler;
    public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
    {
      // Events arriving before initialisation are ignored. Later ones are queued with BeginInvoke,
      // so the buttons are only touched on the control's own thread.
      if (IsInitialized)
      {
        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new Action
            (
                delegate()
                {
                  uc_basket.SetButtonEnabledStates(args.Accessible);
                }
            ));
      }
    }
    #endregion Observation Accessibility

    #region Basket
    /// <summary>
    /// Starts as an empty basket, so Count can be read before SetSource supplies the real one.
    /// </summary>
    private RallazoBasket m_basket = new RallazoBasket();
    #endregion Basket

    #region Basket Navigation

    private void OnIndexChanged(object sender, BasketImageEventArgs e)
    {
      // notify change to observation
      RallazoProcessStep.GetFileInfo(OBSERVATION.Name, m_basket.Header, ERallazoProcessStep.preprocess, uc_basket.INDEX);
      // An index at or past Count does not refer to an entry in the basket.
      bool accessible = uc_basket.INDEX < m_basket.Count;
      if (accessible)
      {
        string dFileName = MilaVio.Common.Context.RallazoRunningContext.Instance.ActiveSession.Folder + @"\" + m_basket[uc_basket.INDEX];
      }
    }

    #endregion Basket Navigation

    #region Explorer
    private void button_explore_Click(object sender, RoutedEventArgs e)
    {
      System.IO.FileInfo outputFile = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, m_basket.Header, ERallazoProcessStep.preprocess, uc_basket.INDEX);
      // The /select switch makes Explorer open the folder with the current image's output file
      // highlighted.
      var argument = @"/select," + outputFile.FullName;
      System.Diagnostics.Process.Start("Explorer", argument);
    }
    #endregion Explorer

    private void uc_basket_ComputeClicked(object sender, BasketImageEventArgs e)
    {
      ObsProcess l_obsProcess = OBSERVATION.GetComputeProcess(true);
      // The image ID is duplicated so that the worker keeps its own copy, even if the event's ID
      // object is reused afterwards.
      l_obsProcess.ProcessParam.BASKET_IMAGE_ID = e.ID.Duplicate();

      // If the observation refuses to start a process, no worker is created and nothing else
      // happens.
      if (!l_obsProcess.StartProcess())
      {
        return;
      }
      // background process

      System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
      worker.DoWork += Compute;
      worker.RunWorkerCompleted += ProcessFinished;
      worker.RunWorkerAsync(l_obsProcess); 
    }
    public void Compute(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      // The worker thread takes the configured language, so the localised messages it logs match
      // the UI language.
      System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = Config.RallazoConfig.INSTANCE.Language;
      ObsProcess p_obsProcess = (ObsProcess)e.Argument;
      try
      {
        // ensure image input is loaded
        if (!p_obsProcess.LoadProcessedImage(ERallazoProcessStep.preprocess, p_obsProcess.ProcessParam.BASKET_IMAGE_ID)) 
        {
          MilaVio.Common.Log.RallazoLogger.LogInfo(
              System.String.Format(MilaVio.Resources.Localization.RallazoStrings.LoadImageForProcessFailed, ERallazoProcessStep.preprocess),
              MilaVio.Common.Log.LogLevel.Basic,
              true);
          // Every branch, including the catch, stores a bool in e.Result, because ProcessFinished
          // casts it without checking.
          e.Result = false;
        }
        else if (m_basket.Count <= 0)
        {
          e.Result = false;
        }
        else if (!p_obsProcess.ProcessPreProcess(m_basket, p_obsProcess.ProcessParam.BASKET_IMAGE_ID.IMAGE_NUMBER, true))
        {
          e.Result = false;
        }
        else
        {
          e.Result = true;
        }
      }
      catch (System.Exception ex)
      {
        p_obsProcess.OBSERVATION.ProcessResults.TRACER.Error(
                                      string.Format(
                                        MilaVio.Resources.Localization.RallazoStrings.ProcessFailure,
                                        RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.preprocess), ex.Message)
                                        , MilaVio.Common.Log.LogLevel.Basic, true);
        
        e.Result = false;
      }
      // EndProcess runs after the try/catch, pairing with the StartProcess in
      // uc_basket_ComputeClicked on both success and failure.
      p_obsProcess.EndProcess();
    }
    public void ProcessFinished(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      // Completion is re-queued on the control's dispatcher before any UI element is touched.
      this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
          new Action
          (
              delegate()
              {
                ProcessFinished((bool)e.Result);
              }
          ));
    }
    private void ProcessFinished(bool p_result)
    {
      if (p_result)
      {
        // The output file is named from the current basket index. If the image library has no
        // image under that name, the view is left as it was.
        System.IO.FileInfo outputFile = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, m_basket.Header, ERallazoProcessStep.preprocess, uc_basket.INDEX);

        RallazoImageAcq outputImage;
        if (!RallazoImageLibrary.Instance.GetImage(outputFile.Name, out outputImage))
        {
          return;
        }

        uc_basket.SetSource(OBSERVATION, m_basket, ERallazoProcessStep.preprocess);

        // The image is shown in the 2D workspace only when a client frame has been attached.
        if (ClientFrame != null)
        {
          ClientFrame.SetContent(MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_PreProcess, OBSERVATION.Name, outputFile.Name));
          MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(outputImage);
          MilaVio.Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(OBSERVATION, null);
        }
      }
      else
      {
        MilaVio.Common.Log.RallazoLogger.LogError(MilaVio.Resources.Localization.RallazoStrings.UC_PreProcessComputeError, MilaVio.Common.Log.LogLevel.Basic, true);
      }

    }


    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // When the current index points past the end of the basket, the basket control is given the
      // source again.
      if (uc_basket.INDEX >= m_basket.Count)
      {
        uc_basket.SetSource(OBSERVATION, m_basket, ERallazoProcessStep.preprocess);
      }
    }

  }
}
