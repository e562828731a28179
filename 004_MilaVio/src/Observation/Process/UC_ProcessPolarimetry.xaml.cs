/*
 * Hosts the editors for the polarimetry process steps (masters, pre-process, photometry,
 * polarimetry and final) inside the uc_main container. It hands each editor the shared observation
 * context and its slice of the process parameters. Data-change events from uc_main and from the
 * final-step editor are passed on to this control's Commons on the UI thread. SetContext must be
 * given an ObsProcess_Polarimetry before the editors can show anything.
 */
using System.Windows.Controls;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Step.Polarimetry;
using System;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Img;
using MilaVio.Common.Context;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Observation.Process.Step.Photometry;
using MilaVio.Observation.Process.Step.PreProcess;
using MilaVio.Observation.Process.Step.Final;
using MilaVio.Observation.Common;

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Logique d'interaction pour UC_ProcessPolarimetry.xaml
    /// </summary>
    public partial class UC_ProcessPolarimetry : UserControl, IUiObsCommons
    {
        private static RallazoImageAcq s_result = new RallazoImageAcq();

        #region UI Commons
        private UcCommons m_commons;
        /// <summary>
        /// The setter does not replace m_commons. It copies only the Viewer into it and hands the
        /// new value to uc_main and every step editor, so the getter keeps returning the original
        /// object.
        /// </summary>
        public UcCommons Commons
        {
            get { return this.m_commons; }
            set
            {
                m_commons.Viewer = value.Viewer;
                this.uc_main.Commons = this.m_ucMaster.Commons = this.m_ucPreProcess.Commons =
                this.m_ucPhotometry.Commons = this.m_ucPolarimetry.Commons = this.m_ucFinal.Commons = value;
            }
        }
        #endregion

        private ObsProcess_Polarimetry ProcessPolarimetry
        {
            get;
            set;
        }

        private UserControl_Masters m_ucMaster = new UserControl_Masters();
        private UserControl_PreProcessObs m_ucPreProcess = new UserControl_PreProcessObs();
        private UC_PolPhotometry m_ucPhotometry = new UC_PolPhotometry();
        private UserControl_Polarimetry m_ucPolarimetry = new UserControl_Polarimetry();
        private UC_ProcessFinal_SingleOrder m_ucFinal = new UC_ProcessFinal_SingleOrder();

        public UC_ProcessPolarimetry()
        {
            // Created before InitializeComponent so that the accessibility callback is attached to
            // this control's commons from the start.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            this.InitializeComponent();

            // Steps are registered in process order, and the masters editor is selected first.
            this.uc_main.AddStep(m_ucMaster, ERallazoProcessStep.master);
            this.uc_main.AddStep(m_ucPreProcess, ERallazoProcessStep.preprocess);
            this.uc_main.AddStep(m_ucPhotometry, ERallazoProcessStep.photometry);
            this.uc_main.AddStep(m_ucPolarimetry, ERallazoProcessStep.polarimetry);
            this.uc_main.AddStep(m_ucFinal, ERallazoProcessStep.Final);

            this.uc_main.SelectStep(m_ucMaster);

            LoadStrings();
            // Both subscriptions route to OnObservationUpdated, so changes from the main container
            // and from the final step reach this control.
            this.uc_main.Commons.DataChanged += OnObservationUpdated;
            this.m_ucFinal.Commons.DataChanged += OnObservationUpdated;
        }

        private void LoadStrings()
        {
        }

        /// <summary>
        /// processPolarimetry must be an ObsProcess_Polarimetry; otherwise the cast yields null and
        /// the Params accesses below throw.
        /// </summary>
        public void SetContext(UiContext_Observation context, object processPolarimetry)
        {
            this.Commons.UiContext = context;
            this.ProcessPolarimetry = processPolarimetry as ObsProcess_Polarimetry;

            this.uc_main.SetContext(context, this.ProcessPolarimetry);
            // The masters and pre-process editors receive the whole parameter set, while the last
            // three receive step-specific entries from StepParamsMgr.
            this.m_ucMaster.SetContext(context, this.ProcessPolarimetry.Params);
            this.m_ucPreProcess.SetContext(context, this.ProcessPolarimetry.Params);
            this.m_ucPhotometry.SetContext(context, this.ProcessPolarimetry.Params.StepParamsMgr[ERallazoProcessStep.photometry]);
            this.m_ucPolarimetry.SetContext(context, this.ProcessPolarimetry.Params.StepParamsMgr[ERallazoProcessStep.polarimetry]);
            this.m_ucFinal.SetContext(context, this.ProcessPolarimetry.Params.StepParamsMgr[ERallazoProcessStep.Final]);
        }

        public void Refresh()
        {
            this.uc_main.Refresh();
            this.m_ucMaster.Refresh();
            this.m_ucPreProcess.Refresh();
            this.m_ucPhotometry.Refresh();
            this.m_ucPolarimetry.Refresh();
            this.m_ucFinal.Refresh();
        }

        /// <summary>
        /// Permet de faire remonter directement les changements de la sous-vue d'analyse au controle principal.
        /// </summary>
        private void OnObservationUpdated(object sender, EventArgs e)
        {
            // Calls from other threads are re-queued on the dispatcher and return at once, so
            // NotifyDataChanged always runs on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => OnObservationUpdated(sender, e));
                return;
            }
            this.Commons.NotifyDataChanged(null);
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (this.IsInitialized)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                {
                }));
            }
        }
    }
}
