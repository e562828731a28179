/*
 * A WPF control for the geometry step of an observation's processing. It finds the object and
 * calibration baskets among the pre-process baskets and hands them to a tilt editor, a smile
 * editor and two basket navigators. Edited tilt and smile values are written back into the step
 * parameters, after which the observation is saved and the step status is reset. Compute requests
 * from the navigators run the step on a BackgroundWorker for one image or a whole basket, and the
 * finished result is shown in the viewer on the UI thread. SetContext must run before any edit or
 * compute request, because those handlers dereference the context it sets.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Img.WorkingTools;

namespace MilaVio.Observation.Process.Step.Geometry
{
    /// <summary>
    /// Logique d'interaction pour UserControl_ProcessGeometry.xaml
    /// </summary>
    public partial class UserControl_ProcessGeometry : UserControl, IUiObsCommons
    {
        private UcCommons m_commons;
        public UcCommons Commons
        {
            get { return m_commons; }
            // The setter copies only the viewer into the existing commons object and passes the
            // whole new value to the four child controls. The getter therefore keeps returning the
            // object built in the constructor, with its accessibility callback still attached.
            set
            {
                m_commons.Viewer = value.Viewer;
                uc_tilt.Commons = uc_smile.Commons = uc_basketMain.Commons = uc_basketCali.Commons = value;
            }
        }
        private ProcessStepParams_Geometry ParamsGeometry { get; set; }

        private RallazoBasket m_basketObject;
        private RallazoBasket m_basketCalib;

        private EnumRallazoImageClass m_runBasketClass;
        private int m_runImgIndex = -1;

        private UC_GeometryAutomatic ucGeometryAuto = new UC_GeometryAutomatic();

        public UserControl_ProcessGeometry()
        {
            // The commons object is built with this control's accessibility handler. The
            // subscriptions below reach into the child controls, so they must come after
            // InitializeComponent.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            this.uc_basketMain.Commons.DataChanged += new EventHandler(uc_basketMain_IndexChanged);
            this.uc_basketCali.Commons.DataChanged += new EventHandler(uc_basketCali_IndexChanged);

            this.uc_tilt.Commons.DataChanged += new EventHandler(OnTiltValueChanged);
            this.uc_smile.Commons.DataChanged += new EventHandler(OnSmileValueChanged);
            this.groupbox_parameters.Header = RallazoStrings.Parameters;
        }

        private void NotifyDataChanged()
        {
            // Resetting the geometry status marks earlier geometry results as stale before the
            // observation is saved and listeners are told of the change.
            this.Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.geometry);
            this.Commons.UiContext.Observation.Save();
            this.Commons.NotifyDataChanged(null);
        }
        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderGeometry;
        }
        public void SetContext(UiContext_Observation context, object geometry)
        {
            this.Commons.UiContext = context;
            this.ParamsGeometry = geometry as ProcessStepParams_Geometry;

            // Empty baskets serve as defaults, so the children always receive a basket even when
            // no pre-process basket has the matching class. If several baskets share a class, the
            // last one in the loop wins.
            m_basketObject = new RallazoBasket();
            m_basketCalib = new RallazoBasket();
            foreach (RallazoBasket basket in this.Commons.UiContext.Observation.Baskets.GetBaskets_PreProcess())
            {
                switch (basket.Header.Id.RallazoType.Value)
                {
                    case EnumRallazoImageClass.Object:
                        m_basketObject = basket;
                        break;
                    case EnumRallazoImageClass.Calibration:
                        m_basketCalib = basket;
                        break;
                }
            }
            uc_tilt.SetContext(context, new ContextGeometrySubStep(this.ParamsGeometry, m_basketObject));
            uc_smile.SetContext(context, new ContextGeometrySubStep(this.ParamsGeometry, m_basketCalib));
            // Both navigators get the same previous step: CMOS when the process is CMOS, otherwise
            // preprocess.
            ERallazoProcessStep previousStep = this.Commons.UiContext.Observation.Process.IsCMOS ? ERallazoProcessStep.CMOS : ERallazoProcessStep.preprocess;
            uc_basketMain.SetContext(context, new UiContextParams_BasketNavigator(m_basketObject, ERallazoProcessStep.geometry, false, previousStep, false));
            uc_basketCali.SetContext(context, new UiContextParams_BasketNavigator(m_basketCalib, ERallazoProcessStep.geometry, false, previousStep, false));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // The callback can fire before the XAML children exist, so it is ignored until then.
            // BeginInvoke then moves the button updates onto the control's dispatcher.
            if (this.IsInitialized == false)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(
            () =>
            {
                uc_basketMain.SetButtonEnabledStates(args.Accessible);
                uc_basketCali.SetButtonEnabledStates(args.Accessible);
            }));
        }
        public void Refresh()
        {
            if (this.IsInitialized == false)
            {
                return;
            }
            uc_tilt.Refresh();
            uc_smile.Refresh();
            uc_basketMain.Refresh();
            uc_basketCali.Refresh();
        }

        private void OnSmileValueChanged(object sender, EventArgs e)
        {
            SmileValuesChangedEventArgs args = e as SmileValuesChangedEventArgs;
            if (args == null)
            {
                RallazoLogger.LogError("Wrong argument ! (UserControl_ProcessGeometry::OnSmileValueChanged", LogLevel.Basic);
                return;
            }
            if (ParamsGeometry == null)
            {
                return;
            }

            // Both values are compared first, so one save, notify and refresh follows even when
            // both changed. When nothing differs, nothing is written.
            bool update = false;
            if (ParamsGeometry.Smile_y0_px != args.Y0)
            {
                ParamsGeometry.Smile_y0_px = args.Y0;
                update = true;
            }
            if (ParamsGeometry.Smile_radius_px != args.RADIUS)
            {
                ParamsGeometry.Smile_radius_px = args.RADIUS;
                update = true;
            }
            if (update)
            {
                this.Commons.UiContext.Observation.Save();
                NotifyDataChanged();
                Refresh();
            }
        }
        private void OnTiltValueChanged(object sender, EventArgs e)
        {
            TiltValueChangedEventArgs args = e as TiltValueChangedEventArgs;
            if (ParamsGeometry == null)
            {
                return;
            }
            if (args == null)
            {
                RallazoLogger.LogError("Wrong argument ! (UserControl_ProcessGeometry::OnTiltValueChanged", LogLevel.Basic);
                return;
            }
            // The update runs only on a real change. For example, receiving the same angle twice
            // saves only once.
            if (ParamsGeometry.Tilt_dg != args.ANGLE)
            {
                ParamsGeometry.Tilt_dg = args.ANGLE;
                this.Commons.UiContext.Observation.Save();
                NotifyDataChanged();
                Refresh();
            }
        }
        private void Compute(EnumRallazoImageClass basket, int index)
        {
            ObsProcess obs = this.Commons.UiContext.Observation.GetComputeProcess();
            // When StartProcess returns false, no worker starts and the run fields keep their
            // previous values.
            if (obs.StartProcess() == false)
            {
                return;
            }
            // The run fields are set before the worker starts. Both the worker and the completion
            // handler read them to know which basket class and index were processed.
            m_runBasketClass = basket;
            // An index of -1 comes from the compute-all buttons and asks the step to process the
            // whole basket.
            m_runImgIndex = index;
            BackgroundWorker w = new BackgroundWorker();
            w.DoWork += new DoWorkEventHandler(Compute);
            w.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            w.RunWorkerAsync(obs);
        }
        private void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread takes the configured language as both culture and UI culture, so
            // localized text and number formats match the UI thread.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = MilaVio.Config.RallazoConfig.INSTANCE.Language;
            ObsProcess obs = (ObsProcess)e.Argument;
            try
            {
                // The finally block pairs EndProcess with the earlier StartProcess even when
                // ProcessStep throws. Any exception then appears as e.Error in ProcessFinished.
                e.Result = obs.ProcessStep(ProcessExecContext.GetContext(ERallazoProcessStep.geometry, m_runBasketClass, m_runImgIndex));
            }
            finally
            {
                obs.EndProcess();
            }
        }
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                RallazoLogger.LogError(e.Error.Message, LogLevel.Basic);
            }
            // The result is true only with no error, no cancellation and a boxed boolean true. For
            // example, a null or non-bool result counts as failure.
            bool result = e.Error == null && !e.Cancelled && e.Result is bool && (bool)e.Result;
            // The UI work is queued on this control's dispatcher so the refresh and the viewer
            // change run on the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(
            () =>
            {
                this.ProcessFinished(result);
            }));
        }
        private void ProcessFinished(bool p_result)
        {
            if (p_result)
            {
                // The header comes from the observation's main or calibration basket accessors,
                // chosen by the class stored for this run.
                BasketHeader bkt = m_runBasketClass == EnumRallazoImageClass.Object ? this.Commons.UiContext.Observation.Baskets.GetBasket_MainObject().Header : this.Commons.UiContext.Observation.Baskets.GetBasket_CalibObject().Header;
                if (m_runBasketClass == EnumRallazoImageClass.Calibration)
                {
                    uc_basketCali.Refresh();
                }
                else
                {
                    uc_basketMain.Refresh();
                }
                // The output path is built from the basket id, the geometry step and the run's
                // image index. If the image library has no image under that path, the viewer is
                // left unchanged.
                FileInfo fileToSelect = new FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(bkt.Id, ERallazoProcessStep.geometry, m_runImgIndex, -1));
                RallazoImageAcq im;
                if (RallazoImageLibrary.Instance.GetImage(fileToSelect.FullName, out im))
                {
                    RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(im);
                    // The image is set on the shared 2D workspace first, so SetContext and
                    // SetContent see the new image.
                    RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(this.Commons.UiContext.Observation, true, null);
                    Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D, string.Format(RallazoStrings.FreeDesk_Geometry, this.Commons.UiContext.Observation.Name, fileToSelect.Name));
                }
            }
        }

        private void button_automatic_Click_1(object sender, RoutedEventArgs e)
        {
            // The viewer's content is replaced by the reused automatic-geometry control, bound to
            // the current observation.
            ucGeometryAuto.SetSource(this.Commons.UiContext.Observation);
            this.Commons.Viewer.Content = ucGeometryAuto;
        }

        private void uc_basketMain_IndexChanged(object sender, EventArgs e)
        {
            // When the object navigator changes, it becomes the current basket and the tilt editor
            // gets a fresh context, so it follows the navigator.
            this.Commons.UiContext.CurrentBasketId = m_basketObject.Header.Id;
            this.uc_tilt.SetContext(this.Commons.UiContext, new ContextGeometrySubStep(ParamsGeometry, m_basketObject));
        }
        private void uc_basketCali_IndexChanged(object sender, EventArgs e)
        {
            // The calibration navigator likewise becomes the current basket and rebuilds the smile
            // editor's context.
            this.Commons.UiContext.CurrentBasketId = m_basketCalib.Header.Id;
            this.uc_smile.SetContext(this.Commons.UiContext, new ContextGeometrySubStep(ParamsGeometry, m_basketCalib));
        }

        private void uc_basketMain_ComputeClicked(object sender, BasketImageEventArgs args)
        {
            // The navigator's current INDEX selects the single image to process.
            Compute(EnumRallazoImageClass.Object, uc_basketMain.INDEX);
        }
        private void uc_basketMain_ComputeAllClicked(object sender, BasketImageEventArgs args)
        {
            Compute(EnumRallazoImageClass.Object, -1);
        }
        private void uc_basketCali_ComputeClicked(object sender, BasketImageEventArgs args)
        {
            Compute(EnumRallazoImageClass.Calibration, uc_basketCali.INDEX);
        }
        private void uc_basketCali_ComputeAllClicked(object sender, BasketImageEventArgs args)
        {
            Compute(EnumRallazoImageClass.Calibration, -1);
        }

        private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is cleared at once, so the list box never keeps a selected item.
            this.listbox_basket.SelectedIndex = -1;
        }
    }
}
