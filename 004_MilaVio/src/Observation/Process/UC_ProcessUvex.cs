/*
 * Hosts the Uvex processing steps as a sequence of child step controls inside the uc_main step
 * container and keeps them bound to one ObsProcess_Uvex job. The constructor registers the steps
 * in processing order and routes each child's DataChanged to a container refresh plus a
 * notification on this control's own Commons. SetContext must run before Refresh: it inserts or
 * removes the CMOS step to match the job, then gives every child its share of the job's
 * parameters. Updates reported by uc_main are moved to the UI thread before refreshing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Img;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Observation.Process.Step.PreProcess;

using MilaVio.Observation.Process.Step.Cmos;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Observation.Process.Step.Stack;
using MilaVio.Observation.Process.Step.Extraction;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Step.CalibY;
using MilaVio.Observation.Process.Step.Scaling;
using MilaVio.Observation.Process.Step.Crop;
using MilaVio.Observation.Process.Step.Final;

using UsisControl;
using MathNet.Numerics.LinearAlgebra;


namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Interaction logic for UC_ProcessUvex.xaml
    /// </summary>
    public partial class UC_ProcessUvex : UserControl, IUiObsCommons
    {
        #region Common data

        /// <summary>
        /// Created in the constructor with the accessibility callback; the Commons setter copies
        /// only the Viewer into it.
        /// </summary>
        private UcCommons m_commons;

        /// <summary>
        /// Returns the Commons data structure of this UC
        /// </summary>
        public UcCommons Commons
        {
            get { return m_commons; }
            set
            {
                // Only the viewer is copied into m_commons, so m_commons keeps its own callback
                // and event subscribers while the container and every child share the assigned
                // object.
                m_commons.Viewer = value.Viewer;

                // The chained assignment hands the same UcCommons object to all of them, including
                // m_ucCmos even when no CMOS step is shown.
                uc_main.Commons = m_ucMaster.Commons = m_ucPreProcess.Commons = m_ucCmos.Commons =
                    m_ucGeometry.Commons = m_ucExtraction.Commons = m_ucStacker.Commons =
                    m_ucCalibX.Commons = m_ucCalibY.Commons = m_ucScaling.Commons =
                    m_ucCrop.Commons = m_ucFinal.Commons = value;
            }
        }

        #endregion

        #region inner members

        private ObsProcess_Uvex ProcessUvex { get; set; }

        private UserControl_Masters_UVEX m_ucMaster = new UserControl_Masters_UVEX();
        private UserControl_PreProcessObs m_ucPreProcess = new UserControl_PreProcessObs();
        /// <summary>
        /// Not added by the constructor; SetContext replaces it with a fresh instance when a CMOS
        /// job needs the step.
        /// </summary>
        private UC_CmosSensorCorrection m_ucCmos = new UC_CmosSensorCorrection(false);
        private UserControl_ProcessGeometry m_ucGeometry = new UserControl_ProcessGeometry();
        private UserControl_ProcessExtraction m_ucExtraction = new UserControl_ProcessExtraction();
        private UC_Stack m_ucStacker = new UC_Stack(Common.ERallazoProcessStep.extraction);
        private UC_Step_CalibX_UVEX m_ucCalibX = new UC_Step_CalibX_UVEX();
        private UserControl_ProcessCalibrationRI m_ucCalibY = new UserControl_ProcessCalibrationRI();
        private UC_ProcessScaleSpectrum m_ucScaling = new UC_ProcessScaleSpectrum();
        private UC_ProcessCrop m_ucCrop = new UC_ProcessCrop();
        private UC_ProcessFinal_SingleOrder m_ucFinal = new UC_ProcessFinal_SingleOrder();


        #endregion

        #region C-TOR

        /// <summary>
        /// Constructor
        /// </summary>
        public UC_ProcessUvex()
        {
            // Created first, so the Commons getter does not return null once the control is built.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);

            InitializeComponent();

            LoadStrings();

            // Steps are added in processing order, and SetContext later inserts the CMOS step at
            // position 2 of this sequence.
            uc_main.AddStep(m_ucMaster, Common.ERallazoProcessStep.master);
            uc_main.AddStep(m_ucPreProcess, Common.ERallazoProcessStep.preprocess);
            uc_main.AddStep(m_ucGeometry, Common.ERallazoProcessStep.geometry);
            uc_main.AddStep(m_ucExtraction, Common.ERallazoProcessStep.extraction);
            uc_main.AddStep(m_ucStacker, Common.ERallazoProcessStep.stack);
            uc_main.AddStep(m_ucCalibX, Common.ERallazoProcessStep.calibX);
            uc_main.AddStep(m_ucCalibY, Common.ERallazoProcessStep.calibIR);
            uc_main.AddStep(m_ucScaling, Common.ERallazoProcessStep.Scale);
            uc_main.AddStep(m_ucCrop, Common.ERallazoProcessStep.Crop);
            uc_main.AddStep(m_ucFinal, Common.ERallazoProcessStep.Final);

            // The masters step is the one shown first.
            uc_main.SelectStep(m_ucMaster);

            // A change in any subscribed child refreshes the container and forwards a notification
            // through this control's Commons.
            m_ucMaster.Commons.DataChanged += OnChildStatusChanged;
            m_ucPreProcess.Commons.DataChanged += OnChildStatusChanged;
            m_ucGeometry.Commons.DataChanged += OnChildStatusChanged;
            m_ucExtraction.Commons.DataChanged += OnChildStatusChanged;
            m_ucCalibX.Commons.DataChanged += OnChildStatusChanged;
            m_ucCalibY.Commons.DataChanged += OnChildStatusChanged;
            m_ucScaling.Commons.DataChanged += OnChildStatusChanged;
            m_ucCrop.Commons.DataChanged += OnChildStatusChanged;
            m_ucFinal.Commons.DataChanged += OnChildStatusChanged;

            // Changes reported by the container go through OnObservationUpdated, which handles
            // calls arriving off the UI thread.
            uc_main.Commons.DataChanged += OnObservationUpdated;
        }

        private void OnChildStatusChanged(object sender, EventArgs e)
        {
            uc_main.Refresh();
            Commons.NotifyDataChanged();
        }

        private void LoadStrings()
        {

        }

        /// <summary>
        /// Support observation context change
        /// </summary>
        /// <param name="context"></param>
        public void SetContext(UiContext_Observation context, object process)
        {
            Commons.UiContext = context;

            // as yields null for any other process type, and the IsCMOS check that follows then
            // throws NullReferenceException, so callers must pass an ObsProcess_Uvex.
            ProcessUvex = process as ObsProcess_Uvex;

            if (ProcessUvex.IsCMOS)
            {
                // ExistStep keeps repeated SetContext calls from inserting the step twice.
                if (!uc_main.ExistStep(Common.ERallazoProcessStep.CMOS))
                {
                    // Each insertion uses a fresh control bound to the container's Commons and
                    // subscribed to child changes like the other steps.
                    m_ucCmos = new UC_CmosSensorCorrection(false);
                    m_ucCmos.Commons = uc_main.Commons;
                    m_ucCmos.Commons.DataChanged += OnChildStatusChanged;
                    uc_main.InsertStep(m_ucCmos, Common.ERallazoProcessStep.CMOS, 2);
                }
            }
            else
            {
                if (uc_main.ExistStep(Common.ERallazoProcessStep.CMOS))
                {
                    // Switching to a non-CMOS job drops the step; m_ucCmos itself is kept but is
                    // no longer refreshed or given context.
                    uc_main.RemoveStep(Common.ERallazoProcessStep.CMOS);
                }
            }

            // The container gets the whole job. The masters step gets the whole parameter set,
            // preprocessing gets the whole job, CMOS gets its own block, and the remaining steps
            // get their entry from StepParamsMgr.
            uc_main.SetContext(context, process);

            m_ucMaster.SetContext(context, ProcessUvex.Params);
            m_ucPreProcess.SetContext(context, ProcessUvex);

            if (ProcessUvex.IsCMOS)
                m_ucCmos.SetContext(context, ProcessUvex.Params.CMOS);

            m_ucGeometry.SetContext(context, ProcessUvex.Params.StepParamsMgr[Common.ERallazoProcessStep.geometry]);
            m_ucExtraction.SetContext(context, ProcessUvex.Params.StepParamsMgr[Common.ERallazoProcessStep.extraction]);
            m_ucStacker.SetContext(context, ProcessUvex.Params.StepParamsMgr[Common.ERallazoProcessStep.stack]);
            m_ucCalibX.SetContext(context, ProcessUvex.Params.StepParamsMgr[Common.ERallazoProcessStep.calibX]);
            m_ucCalibY.SetContext(context, ProcessUvex.Params.StepParamsMgr[Common.ERallazoProcessStep.calibIR]);
            m_ucScaling.SetContext(context, ProcessUvex.Params.StepParamsMgr[Common.ERallazoProcessStep.Scale]);
            m_ucCrop.SetContext(context, ProcessUvex.Params.StepParamsMgr[Common.ERallazoProcessStep.Crop]);
            m_ucFinal.SetContext(context, ProcessUvex.Params.StepParamsMgr[Common.ERallazoProcessStep.Final]);
        }

        private static RallazoImageAcq s_result = new RallazoImageAcq();

        /// <summary>
        /// Relies on SetContext having set ProcessUvex, otherwise the IsCMOS check throws. The
        /// container refreshes first, then each step in order.
        /// </summary>
        public void Refresh()
        {
            uc_main.Refresh();

            m_ucMaster.Refresh();
            m_ucPreProcess.Refresh();

            if (ProcessUvex.IsCMOS)
                m_ucCmos.Refresh();

            m_ucGeometry.Refresh();
            m_ucExtraction.Refresh();
            m_ucStacker.Refresh();
            m_ucCalibX.Refresh();
            m_ucCalibY.Refresh();
            m_ucScaling.Refresh();
            m_ucCrop.Refresh();
            m_ucFinal.Refresh();
        }

        #endregion

        /// <summary>
        /// Support asynchronous observation update
        /// </summary>
        private void OnObservationUpdated(object sender, EventArgs e)
        {
            // From a background thread the same method is queued on the UI dispatcher, and the
            // queued call takes the else branch because CheckAccess then succeeds.
            if (!Dispatcher.CheckAccess())
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                       new Action(() =>
                       {
                           OnObservationUpdated(sender, e);
                       }));
            else
            {
                // Listeners are notified before the controls refresh.
                Commons.NotifyDataChanged();
                Refresh();
            }
        }

        /// <summary>
        /// Support asynchronous accessibility update
        /// </summary>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (IsInitialized)
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                     new Action(() =>
                     {
                     }));
        }
    }
}
