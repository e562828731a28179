/*
 * Hosts the step-by-step processing panel for echelle observations. The constructor wraps most
 * step editors in UC_GenericStepOrder and registers them in uc_main in a fixed order, starting
 * with the master step. SetContext then fits that list to the current process by inserting or
 * removing the CMOS step, picks a default spectral order, and gives each listed step its own
 * parameter set. GetStepParams chooses that set: either the image-wide one or the one for the
 * selected order. Data-change notifications from uc_main and from each step go through
 * OnChildStatusChanged, which refreshes the list and re-raises the change on this control's own
 * UcCommons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Step.PreProcess;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Observation.Process.Step.CalibXeShel;
using MilaVio.Observation.Process.Step.CalibY;
using MilaVio.Observation.Process.Step.Crop;
using MilaVio.Observation.Process.Step.Stack;
using MilaVio.Observation.Process.Step.Scaling;
using MilaVio.Observation.Process.Step.OrderExtraction;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Style;

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Logique d'interaction pour UC_ProcessEShel.xaml
    /// </summary>
    public partial class UC_ProcessEShel : UserControl, IUiObsCommons
    {
        private UcCommons m_commons = null;
        /// <summary>
        /// The setter keeps m_commons as the instance the getter returns and only copies the Viewer
        /// into it. The full incoming UcCommons goes to uc_main and to the step control of each
        /// item currently in listbox_process, so a CMOS step inserted later is not reached by this
        /// loop.
        /// </summary>
        public UcCommons Commons
        {
            get
            {
                return m_commons;
            }
            set
            {
                m_commons.Viewer = value.Viewer;
                uc_main.Commons = value;
                foreach (UserControl_ListBoxItem ucItem in uc_main.listbox_process.Items)
                {
                    ((IUiObsCommons)ucItem.ContentUI).Commons = value;
                }
            }
        }
        private ObsProcess_eShel ProcessEshel { get; set; }
        private ProcessParams_Echelle ParamsEshel
        {
            get
            {
                return ProcessEshel.Params as ProcessParams_Echelle;
            }
        }
        #region ALL steps
        private Step.Master.UserControl_Masters m_ucMaster = new Step.Master.UserControl_Masters();
        private UserControl_PreProcessObs m_ucPreProcess = new UserControl_PreProcessObs();
        /// <summary>
        /// Created here but not registered by the constructor; SetContext inserts a fresh instance
        /// into the list only when the process uses a CMOS sensor.
        /// </summary>
        private Step.Cmos.UC_CmosSensorCorrection m_ucCmos = new Step.Cmos.UC_CmosSensorCorrection(true);
        private Step.OrdersDetection.UC_OrdersDetection m_ucDetectOrder = new Step.OrdersDetection.UC_OrdersDetection();
        private UC_GenericStepOrder m_ucOrder_Separation;
        private UC_GenericStepOrder m_ucOrder_Geometry;
        private UC_GenericStepOrder m_ucOrder_Extraction;
        private UC_GenericStepOrder m_ucOrder_Stack;
        private UC_GenericStepOrder m_ucOrder_Blaze;
        private Step.CalibrationDetection.UC_CalibrationDetection m_ucOrder_CalibDetection = new Step.CalibrationDetection.UC_CalibrationDetection();
        private UC_GenericStepOrder m_ucOrder_CalibX;
        private UC_GenericStepOrder m_ucOrder_CalibY;
        private UC_GenericStepOrder m_ucOrder_Scale;
        private UC_GenericStepOrder m_ucOrder_Crop;
        private UC_GenericStepOrder m_ucOrder_Final;
        #endregion

        /// <summary>
        /// UcCommons is created before InitializeComponent so the Commons getter works from the
        /// start. Each AddStep tags its control with an ERallazoProcessStep, and SetContext later
        /// reads that tag back from each item's Data to look up the step's parameters.
        /// </summary>
        public UC_ProcessEShel()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
            LoadStrings();

            m_ucOrder_Separation = new UC_GenericStepOrder(new Step.OrderExtraction.UC_OrderSeparation());
            m_ucOrder_Geometry = new UC_GenericStepOrder(new Step.Geometry.UC_ProcessGeometryEshel());
            m_ucOrder_Extraction = new UC_GenericStepOrder(new Step.UC_Extraction_eShel());
            m_ucOrder_Stack = new UC_GenericStepOrder(new Step.Stack.UC_Stack(ERallazoProcessStep.extraction));
            m_ucOrder_Blaze = new UC_GenericStepOrder(new Step.UC_Blaze());
            m_ucOrder_CalibX = new UC_GenericStepOrder(new Step.CalibXeShel.UC_CalibX_eShel());
            m_ucOrder_CalibY = new UC_GenericStepOrder(new Step.CalibY.UserControl_ProcessCalibrationRI_Echelle());
            m_ucOrder_Scale = new UC_GenericStepOrder(new Step.Scaling.UC_ProcessScaleSpectrum());
            m_ucOrder_Crop = new UC_GenericStepOrder(new Step.Crop.UC_ProcessCrop());
            m_ucOrder_Final = new UC_GenericStepOrder(new Step.Final.UC_FinalStep_Echelle());

            uc_main.AddStep(m_ucMaster, ERallazoProcessStep.master, null);
            uc_main.AddStep(m_ucPreProcess, ERallazoProcessStep.preprocess, null);
            uc_main.AddStep(m_ucDetectOrder, ERallazoProcessStep.ordersDetection, null);
            uc_main.AddStep(m_ucOrder_Separation, ERallazoProcessStep.ordersSeparation, null);
            uc_main.AddStep(m_ucOrder_Geometry, ERallazoProcessStep.geometryEchelle, null);
            uc_main.AddStep(m_ucOrder_Extraction, ERallazoProcessStep.extraction, null);
            uc_main.AddStep(m_ucOrder_Stack, ERallazoProcessStep.stack, null);
            uc_main.AddStep(m_ucOrder_Blaze, ERallazoProcessStep.blaze, null);
            uc_main.AddStep(m_ucOrder_CalibDetection, ERallazoProcessStep.echelleCalibDetection, null);
            uc_main.AddStep(m_ucOrder_CalibX, ERallazoProcessStep.echelleCalibX, null);
            uc_main.AddStep(m_ucOrder_CalibY, ERallazoProcessStep.echelleCalibIR, null);
            uc_main.AddStep(m_ucOrder_Scale, ERallazoProcessStep.Scale, null);
            uc_main.AddStep(m_ucOrder_Crop, ERallazoProcessStep.Crop, null);
            uc_main.AddStep(m_ucOrder_Final, ERallazoProcessStep.echelleFinal, null);
            uc_main.SelectStep(m_ucMaster);

            // Subscribes to uc_main and to every step registered above, so a data change reported
            // by any of them refreshes the list and is passed upward. The CMOS step is subscribed
            // separately when SetContext inserts it, because it is not in the list yet.
            uc_main.Commons.DataChanged += new EventHandler(OnChildStatusChanged);
            foreach (UserControl_ListBoxItem ucItem in uc_main.listbox_process.Items)
            {
                ((IUiObsCommons)ucItem.ContentUI).Commons.DataChanged += new EventHandler(OnChildStatusChanged);
            }

        }

        /// <summary>
        /// Refreshes uc_main first so the step list reflects the change, then raises DataChanged on
        /// this control's own UcCommons so the hosting control is told.
        /// </summary>
        private void OnChildStatusChanged(object sender, EventArgs e)
        {
            uc_main.Refresh();
            Commons.NotifyDataChanged(null);
        }

        private void LoadStrings()
        {

        }

        static MilaVio.Img.RallazoImageAcq s_result = new Img.RallazoImageAcq();

        /// <summary>
        /// process must be an ObsProcess_eShel, since the IsCMOS check reads it straight after the
        /// as cast.
        /// </summary>
        public void SetContext(UiContext_Observation context, Object process)
        {
            Commons.UiContext = context;
            ProcessEshel = process as ObsProcess_eShel;

            // The CMOS step is inserted at position 2 only if it is missing and removed only if it
            // is present, so repeated calls do not add it twice.
            if (ProcessEshel.IsCMOS)
            {
                if (!uc_main.ExistStep(ERallazoProcessStep.CMOS))
                {
                    // A new control is built each time the step is inserted. It is wired by hand
                    // to uc_main's Commons and to OnChildStatusChanged, because the constructor's
                    // subscription loop ran before it existed.
                    m_ucCmos = new Step.Cmos.UC_CmosSensorCorrection(true);
                    m_ucCmos.Commons = uc_main.Commons;
                    m_ucCmos.Commons.DataChanged += new EventHandler(OnChildStatusChanged);
                    uc_main.InsertStep(m_ucCmos, ERallazoProcessStep.CMOS, 2, false);
                }
            }
            else
            {
                if (uc_main.ExistStep(ERallazoProcessStep.CMOS))
                    uc_main.RemoveStep(ERallazoProcessStep.CMOS);
            }

            // 1st selected order
            if (context.Order.Order == -1)
            {
                // With no order selected (-1) and a non-zero order range in the parameters, the
                // lowest order becomes current, but only if the results contain it. For example,
                // Min 32 and Max 58 with results for order 32 selects 32; without results for 32,
                // the order stays -1.
                if (ProcessEshel.ParamsEshel.Orders.Min > 0 || ProcessEshel.ParamsEshel.Orders.Max > 0)
                {
                    if (ProcessEshel.ResultsEshel.Orders.ContainsKey(ProcessEshel.ParamsEshel.Orders.Min))
                    {
                        context.Order.Order = ProcessEshel.ParamsEshel.Orders.Min;
                    }
                }
            }

            Commons.UiContext.Observation.Process.Params.StepParamsMgr.Get(Commons.UiContext.Order.Order, false);

            try
            {
                // uc_main receives the observation's own process object rather than the process
                // argument. Each step then gets whatever GetStepParams finds for its tag, which
                // may be null.
                uc_main.SetContext(context, context.Observation.Process);
                foreach (UserControl_ListBoxItem ucItem in uc_main.listbox_process.Items)
                {
                    ERallazoProcessStep step = (ERallazoProcessStep)ucItem.Data;
                    IUiObsCommons ui = (IUiObsCommons)ucItem.ContentUI;
                    Object stepParams = GetStepParams(step);

                    // An exception from one step is swallowed so the remaining steps still receive
                    // their context; only failures outside this inner block reach the log below.
                    try
                    {
                        ui.SetContext(context, stepParams);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("EShel SetContext failed : " + ex.Message);
                RallazoLogger.LogError("EShel SetContext failed : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Steps that work on the whole image (master, preprocess, ordersDetection, Scale,
        /// echelleFinal) read the set stored under order -1. Every other step, including CMOS and
        /// calibration detection, reads the set for the currently selected order. For example, with
        /// order 34 selected, extraction looks up Get(34, true) while Scale looks up Get(-1, true).
        /// Returns null when the set has no entry for the step, or after logging when the lookup
        /// throws.
        /// </summary>
        private Object GetStepParams(ERallazoProcessStep step)
        {
            try
            {
                // default -> params for image
                int nOrder = -1;

                if ((step != ERallazoProcessStep.master) &&
                    (step != ERallazoProcessStep.preprocess) &&
                    (step != ERallazoProcessStep.ordersDetection) &&
                    (step != ERallazoProcessStep.Scale) &&
                    (step != ERallazoProcessStep.echelleFinal))
                {
                    nOrder = Commons.UiContext.Order.Order;
                }

                ProcessStepParamsDictionary dic = Commons.UiContext.Observation.Process.Params.StepParamsMgr.Get(nOrder, true);
                ProcessStepParams stepParams = null;
                if (dic.ContainsKey(step))
                {
                    stepParams = dic[step];
                }
                return stepParams;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("UC_ProcessEshel::GetStepParams error : " + ex.Message);
                RallazoLogger.LogError("UC_ProcessEshel::GetStepParams error : " + ex.StackTrace);

                return null;
            }
        }

        public void Refresh()
        {
            uc_main.Refresh();
            foreach (UserControl_ListBoxItem ucItem in uc_main.listbox_process.Items)
            {
                ((IUiObsCommons)ucItem.ContentUI).Refresh();
            }
        }

        /// <summary>
        /// Re-raises the change upward, then rebuilds every step's context from the current
        /// UiContext and its observation's process.
        /// </summary>
        private void OnObservationUpdated(object sender, EventArgs e)
        {
            Commons.NotifyDataChanged(null);
            SetContext(Commons.UiContext, Commons.UiContext.Observation.Process);
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
        }

    }
}
