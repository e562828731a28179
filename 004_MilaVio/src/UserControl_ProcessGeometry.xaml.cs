/*
 * A WPF control that runs the geometry step of an observation's processing. SetSource picks the
 * pre-processed object and calibration baskets, giving the object basket to the main basket view
 * and the tilt editor and the calibration basket to the calibration view and the smile editor.
 * Edits to tilt or smile are written into the observation's geometry parameters, saved and
 * reported through StatusChanged. Compute requests from either basket view run the geometry
 * process on a BackgroundWorker. The basket class and image index are stored in fields that the
 * worker and the completion handler both read, and the result is handled back on the UI thread,
 * where the produced image is shown in the client frame.
 */
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Img.WorkingTools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Geometry;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio
{

  namespace Observation.Process.Geometry
  {
    /// <summary>
    /// Logique d'interaction pour UserControl_ProcessGeometry.xaml
    /// </summary>
    public partial class UserControl_ProcessGeometry : UserControl
    {
      /// <summary>
      /// Created once with the control and reused: each click of the automatic button re-sources
      /// this same instance before showing it.
      /// </summary>
      private UC_GeometryAutomatic ucGeometryAuto = new UC_GeometryAutomatic();

      #region members
      UserControl_FreeDesk m_frame;
      /// <summary>
      /// Setting the frame pushes the same frame into all four child controls, so it must be set
      /// after InitializeComponent has created them, or the chained assignment throws on a null
      /// child.
      /// </summary>
      public UserControl_FreeDesk ClientFrame
      {

        get { return m_frame; }
        set
        {
          // The chained assignment is evaluated right to left, giving each child and m_frame the
          // incoming value.
          m_frame = uc_basketMain.ClientFrame = uc_basketCali.ClientFrame = uc_smile.ClientFrame = uc_tilt.ClientFrame = value;
        }
      }
      /// <summary>
      /// Raised with null event args after the geometry status has been reset and the observation
      /// saved.
      /// </summary>
      public event EventHandler StatusChanged;
      /// <summary>
      /// Holds an empty observation from the constructor until SetSource supplies the real one.
      /// </summary>
      private RallazoObservation OBSERVATION { get; set; }
      /// <summary>
      /// Null when there is no observation or it has no process parameters. Otherwise the
      /// parameters are cast to ProcessParams_Spectrometry, so any other parameter type throws
      /// here.
      /// </summary>
      private ProcessStepParams_Geometry GEOMETRY_DATA => (OBSERVATION?.ProcessParams == null) ? null : ((ProcessParams_Spectrometry)OBSERVATION.ProcessParams).Geometry;
      /// <summary>
      /// Both baskets stay null until the first SetSource, which replaces them together.
      /// UserControl_Loaded relies on this pairing when it checks only the object basket.
      /// </summary>
      private RallazoBasket m_basketObject = null;
      private RallazoBasket m_basketCalib = null;
      /// <summary>
      /// The class and image index of the current computation are written by Compute before the
      /// worker starts. The ComputeAll handlers pass -1 as the index.
      /// </summary>
      private EnumRallazoImageClass m_runBasketClass = EnumRallazoImageClass.Object;
      private int m_runImgIndex = -1;
      /// <summary>
      /// Kept in a field so the same delegate can be detached from the previous observation when
      /// SetSource switches observations.
      /// </summary>
      private AccessEventHandler m_observationAccessibilityChangedEventHandler;
      #endregion

      #region constructor
      //###############################################################################################################################
      //###############################################################################################################################
      public UserControl_ProcessGeometry()
      {
        m_observationAccessibilityChangedEventHandler = new AccessEventHandler(OnObservationAccessibilityChanged);
        OBSERVATION = new RallazoObservation();

        InitializeComponent();
      }
      #endregion

      #region notification
      //###############################################################################################################################
      //###############################################################################################################################
      private void NotifyStatusChanged()
      {
        // The geometry status is reset before saving, so the saved observation no longer carries
        // the earlier geometry status when listeners are told.
        OBSERVATION.ProcessResults.STATUS_MGR.Reset(ERallazoProcessStep.geometry);
        OBSERVATION.Save();
        if (StatusChanged != null)
          StatusChanged(this, null);
      }
      #endregion
      #region data managment

      //###############################################################################################################################
      //###############################################################################################################################
      public override string ToString()
      { return RallazoStrings.UC_Process_HeaderGeometry; }
      //###############################################################################################################################
      //###############################################################################################################################
      public void SetSource(RallazoObservation p_inObs)
      {
       
        // Subscriptions and baskets are rebuilt only when a different observation arrives. The
        // four child controls below are re-sourced on every call, even with the same observation.
        if (OBSERVATION != p_inObs)
        {
          if (OBSERVATION != null)
            OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler;
          
          OBSERVATION = p_inObs;
          OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_observationAccessibilityChangedEventHandler;

          // Fresh empty baskets stand in when the pre-process list has no basket of a class. If it
          // has several of one class, the last one listed wins.
          m_basketObject = new RallazoBasket();
          m_basketCalib = new RallazoBasket();
          foreach (RallazoBasket basket in p_inObs.Baskets.GetBasket_PreProcess())
            switch (basket.Header.Id.RallazoType)
            {
              case EnumRallazoImageClass.Object: m_basketObject = basket; break;
              case EnumRallazoImageClass.Calibration: m_basketCalib = basket; break;
            }
        }

        // The object basket feeds the tilt editor and main view; the calibration basket feeds the
        // smile editor and calibration view.
        uc_tilt.SetSource(p_inObs, m_basketObject);
        uc_basketMain.SetSource(OBSERVATION, m_basketObject, ERallazoProcessStep.preprocess, ERallazoProcessStep.geometry);
        uc_smile.SetSource(p_inObs, m_basketCalib);
        uc_basketCali.SetSource(OBSERVATION, m_basketCalib, ERallazoProcessStep.preprocess, ERallazoProcessStep.geometry);

        UpdateHID();
      }
      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
        // Re-sources both basket views once the control is loaded, in case SetSource ran before
        // the visual tree was ready; nothing happens if no source has been set yet.
        if (m_basketObject != null)
        {
          uc_basketMain.SetSource(OBSERVATION, m_basketObject, ERallazoProcessStep.preprocess, ERallazoProcessStep.geometry);
          uc_basketCali.SetSource(OBSERVATION, m_basketCalib, ERallazoProcessStep.preprocess, ERallazoProcessStep.geometry);
        }
      }
      public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
      {
        // Events arriving before InitializeComponent has finished are dropped, since the basket
        // views may not exist yet.
        if (!this.IsInitialized)
          return;

        // The button update is posted to the control's dispatcher, so the views are changed on the
        // UI thread whichever thread raised the event.
        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
        new Action(() =>
        {
          uc_basketMain.SetButtonEnabledStates(args.Accessible);
          uc_basketCali.SetButtonEnabledStates(args.Accessible);
        }));
      }
      #endregion

      #region display
      //###############################################################################################################################
      //###############################################################################################################################
      private void UpdateHID()
      {
        if (!this.IsInitialized)
          return;
      }
      #endregion

      #region Events notification
      //###############################################################################################################################
      //###############################################################################################################################
      private void OnSmileValueChanged(object sender, SmileValuesChangedEventArgs e)
      {
        // Saving happens only if at least one value really differs. For example, with y0 unchanged
        // and the radius going from 12 to 15, only the radius is written and a single change
        // notification follows.
        bool isChanged = false;
        if (GEOMETRY_DATA.Smile_y0_px != e.Y0)
        {
          GEOMETRY_DATA.Smile_y0_px = e.Y0;
          isChanged = true;
        }
        if (GEOMETRY_DATA.Smile_radius_px != e.RADIUS)
        {
          GEOMETRY_DATA.Smile_radius_px = e.RADIUS;
          isChanged = true;
        }
        if (isChanged)
        {
          OBSERVATION.Save();
          NotifyStatusChanged();
          UpdateHID();
        }
      }
      //###############################################################################################################################
      //###############################################################################################################################
      private void OnTiltValueChanged(object sender, TiltValueChangedEventArgs e)
      {
        // An identical angle is ignored, so no save or status reset happens on a repeated value.
        if (GEOMETRY_DATA.Tilt_dg != e.ANGLE)
        {
          GEOMETRY_DATA.Tilt_dg = e.ANGLE;
          OBSERVATION.Save();
          NotifyStatusChanged();
          UpdateHID();
        }
      }
      #endregion

      #region Process
      //###############################################################################################################################
      //###############################################################################################################################
      private void Compute(EnumRallazoImageClass basket, int index)
      {
        // If StartProcess refuses, the method returns before touching the run fields, so an
        // ongoing run keeps its class and index.
        ObsProcess process = OBSERVATION.GetComputeProcess(true);
        // When the process refuses to start, nothing runs and the fields keep the values of the
        // run in progress.
        if (!process.StartProcess())
          return;
        // These are set before RunWorkerAsync so the worker and ProcessFinished read the values
        // for this run.
        m_runBasketClass = basket;
        m_runImgIndex = index;
        BackgroundWorker bw = new BackgroundWorker();
        // The method group resolves to the DoWorkEventArgs overload of Compute by its delegate
        // signature.
        bw.DoWork += Compute;
        bw.RunWorkerCompleted += ProcessFinished;
        bw.RunWorkerAsync(process);
      }
      //###############################################################################################################################
      //###############################################################################################################################
      private void Compute(object sender, DoWorkEventArgs e)
      {
        // The worker thread gets the configured language as its culture so the localized log and
        // error strings it formats match the UI.
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = Config.RallazoConfig.INSTANCE.Language;
        // The argument is the process passed to RunWorkerAsync, cast to the concrete process type
        // whose geometry methods are called below.
        ObsProcess_Alpy600 process = (ObsProcess_Alpy600)e.Argument;
        try
        {
          // Identifies the image of the run's basket class and index, with 0 as the middle
          // argument, whose processed input is loaded for the geometry step.
          BasketImageId id = BasketImageId.GetId(m_runBasketClass, 0, m_runImgIndex);
          // Geometry is computed only if the image loads. Each failure path logs its own message
          // and yields false, so ProcessFinished receives a boolean on every path that reaches the
          // end.
          if (process.LoadProcessedImage(ERallazoProcessStep.geometry, id))
          {
            if (process.ProcessGeometry(true, m_runBasketClass, m_runImgIndex))
              e.Result = true;
            else
            {
              MilaVio.Common.Log.RallazoLogger.LogInfo(RallazoStrings.UC_ProcessGeometry_ComputeFailed, MilaVio.Common.Log.LogLevel.Basic, true);
              e.Result = false;
            }
          }
          else
          {
            MilaVio.Common.Log.RallazoLogger.LogInfo(string.Format(RallazoStrings.LoadImageForProcessFailed, ERallazoProcessStep.geometry), MilaVio.Common.Log.LogLevel.Basic, true);
            e.Result = false;
          }
        }
        catch (Exception ex)
        {
          // An exception is recorded in the observation's process tracer with the step name and
          // message, instead of being passed to RunWorkerCompleted.
          process.OBSERVATION.ProcessResults.TRACER.Error(string.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.geometry), ex.Message), MilaVio.Common.Log.LogLevel.Basic, true);
          e.Result = false;
        }
        // Placed after the try/catch so the process started in Compute is ended after both success
        // and a caught failure.
        process.EndProcess();
      }
      //###############################################################################################################################
      //###############################################################################################################################
      public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
      {
          // RunWorkerCompleted hands the worker's boolean result to the private overload, posted
          // through the dispatcher so UI updates run on the UI thread.
          this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new Action(() => { ProcessFinished((bool)e.Result); }));
      }
      private void ProcessFinished(bool p_result)
      {
        if (p_result)
        {
          // The header is taken from the observation's main or calibration basket, matching the
          // class of the run that just finished.
          BasketHeader header = (m_runBasketClass == EnumRallazoImageClass.Object) ? OBSERVATION.Baskets.GetBasket_MainObject().Header : OBSERVATION.Baskets.GetBasket_CalibObject().Header;
          // Only the view of the basket that was computed is refreshed, using the overload that
          // takes just the geometry step.
          if (m_runBasketClass == EnumRallazoImageClass.Calibration)
            uc_basketCali.SetSource(OBSERVATION, m_basketCalib, ERallazoProcessStep.geometry);
          else
            uc_basketMain.SetSource(OBSERVATION, m_basketObject, ERallazoProcessStep.geometry);
          // Locates the geometry output file for the run's header and index; the image is looked
          // up in the library by that file's name.
          System.IO.FileInfo info = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, header, ERallazoProcessStep.geometry, m_runImgIndex);
          RallazoImageAcq sImage;
          // If the library has the image, it becomes the current image of the shared 2D workspace,
          // which is then shown in the client frame under a title built from the observation and
          // file names.
          if (RallazoImageLibrary.Instance.GetImage(info.Name, out sImage))
          {
            Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(sImage);
            Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(OBSERVATION, null);
            ClientFrame.SetContent(Common.Context.RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format(RallazoStrings.FreeDesk_Geometry, OBSERVATION.Name, info.Name));
          }
        }
      }
      #endregion


      #region event handler
      //###############################################################################################################################
      //###############################################################################################################################
      private void button_automatic_Click_1(object sender, RoutedEventArgs e)
      {
        // The automatic-geometry panel is pointed at the current observation before it replaces
        // the client frame's content.
        ucGeometryAuto.SetSource(OBSERVATION);
        ClientFrame.Content = ucGeometryAuto;
      }
      //###############################################################################################################################
      //###############################################################################################################################
      private void uc_basketMain_IndexChanged(object sender, BasketImageEventArgs args)
      {
        // Negative indexes are ignored. An index past the end is clamped in the event args: with 5
        // images, index 7 becomes 4 before the tilt editor is told.
        if (args.ID.IMAGE_NUMBER < 0)
          return;
        if (args.ID.IMAGE_NUMBER >= m_basketObject.Count)
          args.ID.IMAGE_NUMBER = m_basketObject.Count - 1;
        uc_tilt.SetImageIndex(args.ID.IMAGE_NUMBER);
      }
      //###############################################################################################################################
      //###############################################################################################################################
      private void uc_basketCali_IndexChanged(object sender, BasketImageEventArgs args)
      {
        // Same clamping as the main basket, against the calibration basket, driving the smile
        // editor.
        if (args.ID.IMAGE_NUMBER < 0)
          return;
        if (args.ID.IMAGE_NUMBER >= m_basketCalib.Count)
          args.ID.IMAGE_NUMBER = m_basketCalib.Count - 1;
        uc_smile.SetImageIndex(args.ID.IMAGE_NUMBER);
      }

      //###############################################################################################################################
      //###############################################################################################################################
      private void uc_basketMain_ComputeClicked(object sender, BasketImageEventArgs args)
      {
        // Computes only the image currently selected in the main basket view.
        Compute(EnumRallazoImageClass.Object, uc_basketMain.INDEX);
      }
      //###############################################################################################################################
      //###############################################################################################################################
      private void uc_basketMain_ComputeAllClicked(object sender, BasketImageEventArgs args)
      {
        Compute(EnumRallazoImageClass.Object, -1);
      }
      //###############################################################################################################################
      //###############################################################################################################################
      private void uc_basketCali_ComputeClicked(object sender, BasketImageEventArgs args)
      {
        Compute(EnumRallazoImageClass.Calibration, uc_basketCali.INDEX);
      }
      //###############################################################################################################################
      //###############################################################################################################################
      private void uc_basketCali_ComputeAllClicked(object sender, BasketImageEventArgs args)
      {
        Compute(EnumRallazoImageClass.Calibration, -1);
      }
      //###############################################################################################################################
      //###############################################################################################################################
      private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
        // Clears the selection at once, so the list never keeps a selected item. The resulting
        // second selection event sets -1 again, which changes nothing.
        listbox_basket.SelectedIndex = -1;
      }
      #endregion


    }
  }
}
