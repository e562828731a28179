/*
 * Hosts the processing panel for colour imaging observations as a fixed sequence of six steps:
 * masters, preprocessing, registration, stacking, colorization and the final step, all registered
 * in uc_main by the constructor. No step is added or removed at run time, and steps are reached
 * through their fields rather than through the list items. SetContext, Refresh and the Commons
 * setter each name uc_main and all six steps one by one, so adding a step means adding it to each
 * of them.
 */
using System;
using System.Windows.Controls;
using System.Windows;

using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Observation.Process.Step.CalibrationDetection;
using MilaVio.Observation.Process.Step.PreProcess;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Observation.Process.Step.CalibY;
using MilaVio.Observation.Process.Step.Crop;
using MilaVio.Observation.Process.Step.Stack;
using MilaVio.Observation.Process.Step.Scaling;
using MilaVio.Observation.Process.Step.OrderExtraction;
using MilaVio.Observation.Process.Step.OrdersDetection;
using MilaVio.Observation.Process.Step.Registration;
using MilaVio.Observation.Process.Step.Color;
using MilaVio.Observation.Process.Step.Final;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Logique d'interaction pour UC_ProcessImagingColor.xaml
    /// </summary>
    public partial class UC_ProcessImagingColor : UserControl, IUiObsCommons
    {
        // Attributes
        private UcCommons m_commons = null;

        /// <summary>
        /// Only the Viewer is copied into this control's own UcCommons. The incoming instance
        /// itself is assigned, in one chained assignment, to uc_main and to every step field.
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
                uc_main.Commons = m_ucRegistration.Commons = m_ucColorize.Commons = m_ucMaster.Commons = m_ucPreProcess.Commons = m_ucStack.Commons = m_ucFinal.Commons = value;
            }
        }

        private ObsProcess_ImagingColor ProcessImageColor { get; set; }

        #region ALL steps
        private UserControl_Masters m_ucMaster = new UserControl_Masters();
        private UserControl_PreProcessObs m_ucPreProcess = new UserControl_PreProcessObs();
        private UserControl_Registration m_ucRegistration = new UserControl_Registration();
        /// <summary>
        /// Built with ERallazoProcessStep.registration, the step registered just before it in this
        /// panel, whereas the echelle panel builds its stack step with extraction.
        /// </summary>
        private UC_Stack m_ucStack = new UC_Stack(ERallazoProcessStep.registration);
        private UC_Colorize m_ucColorize = new UC_Colorize();
        private UC_ProcessFinal_SingleOrder m_ucFinal = new UC_ProcessFinal_SingleOrder();
        #endregion

        static MilaVio.Img.RallazoImageAcq s_result = new Img.RallazoImageAcq();

        /// <summary>
        /// Each AddStep tags its control with an ERallazoProcessStep, and the master step is
        /// selected first.
        /// </summary>
        public UC_ProcessImagingColor()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();

            uc_main.AddStep(m_ucMaster, ERallazoProcessStep.master, null);
            uc_main.AddStep(m_ucPreProcess, ERallazoProcessStep.preprocess, null);
            uc_main.AddStep(m_ucRegistration, ERallazoProcessStep.registration, null);
            uc_main.AddStep(m_ucStack, ERallazoProcessStep.stack, null);
            uc_main.AddStep(m_ucColorize, ERallazoProcessStep.colorization, null);
            uc_main.AddStep(m_ucFinal, ERallazoProcessStep.Final, null);
            uc_main.SelectStep(m_ucMaster);

            LoadStrings();
            m_ucFinal.Commons.DataChanged += new EventHandler(OnObservationUpdated);
            uc_main.Commons.DataChanged += new EventHandler(OnObservationUpdated);
        }

        private void LoadStrings()
        {
        }

        /// <summary>
        /// processImage must be an ObsProcess_ImagingColor, because the final step's parameters are
        /// read from its StepParamsMgr indexer under ERallazoProcessStep.Final. The other steps
        /// receive the whole process object instead of a parameter set.
        /// </summary>
        public void SetContext(UiContext_Observation context, Object processImage)
        {
            Commons.UiContext = context;
            ProcessImageColor = processImage as ObsProcess_ImagingColor;

            uc_main.SetContext(context, ProcessImageColor);
            m_ucMaster.SetContext(context, ProcessImageColor);
            m_ucPreProcess.SetContext(context, ProcessImageColor);
            m_ucRegistration.SetContext(context, ProcessImageColor);
            m_ucStack.SetContext(context, ProcessImageColor);
            m_ucColorize.SetContext(context, ProcessImageColor);
            m_ucFinal.SetContext(context, ProcessImageColor.Params.StepParamsMgr[ERallazoProcessStep.Final]);

        }

        /// <summary>
        /// Refreshes uc_main, then each step in the order they were registered.
        /// </summary>
        public void Refresh()
        {
            uc_main.Refresh();
            m_ucMaster.Refresh();
            m_ucPreProcess.Refresh();
            m_ucRegistration.Refresh();
            m_ucStack.Refresh();
            m_ucColorize.Refresh();
            m_ucFinal.Refresh();
        }

        private void OnObservationUpdated(object sender, EventArgs e)
        {
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
        }

    }
}
