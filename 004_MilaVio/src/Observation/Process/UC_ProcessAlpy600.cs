/*
 * WPF control that lays out the Alpy600 processing chain as step panels inside uc_main, from
 * masters through final output, adding or removing a CMOS correction panel for each process.
 * SetContext must run before Refresh: it stores the process, adjusts the CMOS step, then hands
 * each panel its part of the parameters. Changes reported by most step panels come up through
 * OnChildStatusChanged. Changes from uc_main come back through OnObservationUpdated, which
 * refreshes every panel on the UI thread.
 */
using Microsoft.Win32;
using MilaVio.Common;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Step.CalibY;
using MilaVio.Observation.Process.Step.Cmos;
using MilaVio.Observation.Process.Step.Crop;
using MilaVio.Observation.Process.Step.Extraction;
using MilaVio.Observation.Process.Step.Final;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Observation.Process.Step.PreProcess;
using MilaVio.Observation.Process.Step.Scaling;
using MilaVio.Observation.Process.Step.Stack;
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Observation.Process.Step.PreProcess;
using MilaVio.Observation.Process.Step;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.Registration;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process
{
	/// <summary>
	/// Logique d'interaction pour UC_ProcessAlpy600.xaml
	/// </summary>
	public partial class UC_ProcessAlpy600 : UserControl, IUiObsCommons
	{
		private static RallazoImageAcq s_result = new RallazoImageAcq();

		private UcCommons m_commons;
		/// <summary>
		/// The setter keeps this control's own commons object and copies only its Viewer; uc_main
		/// and the listed panels all receive the given object instead. The CMOS panel is not in
		/// this list, and SetContext gives it uc_main's commons.
		/// </summary>
		public UcCommons Commons
		{
			get
			{ return m_commons; }
			set
			{
				m_commons.Viewer = value.Viewer;

                uc_main.Commons = m_ucMaster.Commons = m_ucPreProcess.Commons = m_ucGeometry.Commons = m_ucExtraction.Commons = m_ucStacker.Commons = m_ucCalibX.Commons = m_ucCalibY.Commons = m_ucScaling.Commons = m_ucCrop.Commons = m_ucFinal.Commons = value;
			}
		}

		private UserControl_Masters m_ucMaster = new UserControl_Masters();
		private UserControl_PreProcessObs m_ucPreProcess = new UserControl_PreProcessObs();
		private UC_CmosSensorCorrection m_ucCmos = new UC_CmosSensorCorrection(false);
		private UserControl_ProcessGeometry m_ucGeometry = new UserControl_ProcessGeometry();
		private UserControl_ProcessExtraction m_ucExtraction = new UserControl_ProcessExtraction();
		private UC_Stack m_ucStacker = new UC_Stack(ERallazoProcessStep.extraction);
		private UC_Step_CalibX m_ucCalibX = new UC_Step_CalibX();
		private UserControl_ProcessCalibrationRI m_ucCalibY = new UserControl_ProcessCalibrationRI();
		private UC_ProcessScaleSpectrum m_ucScaling = new UC_ProcessScaleSpectrum();
		private UC_ProcessCrop m_ucCrop = new UC_ProcessCrop();
		private UC_ProcessFinal_SingleOrder m_ucFinal = new UC_ProcessFinal_SingleOrder();

		/// <summary>
		/// The commons object is built with this control's accessibility handler before
		/// InitializeComponent creates uc_main.
		/// </summary>
		public UC_ProcessAlpy600()
		{
			m_commons = new UcCommons( new AccessEventHandler( OnObservationAccessibilityChanged ));
			InitializeComponent();
			LoadStrings();

			// The AddStep order sets the panel order, and SetContext inserts the CMOS step at
			// position 2 of this list.
			uc_main.AddStep(m_ucMaster, ERallazoProcessStep.master);
			uc_main.AddStep(m_ucPreProcess, ERallazoProcessStep.preprocess);
			uc_main.AddStep(m_ucGeometry, ERallazoProcessStep.geometry);
			uc_main.AddStep(m_ucExtraction, ERallazoProcessStep.extraction);
			uc_main.AddStep(m_ucStacker, ERallazoProcessStep.stack);
            uc_main.AddStep(m_ucCalibX, ERallazoProcessStep.calibX);
            uc_main.AddStep(m_ucCalibY, ERallazoProcessStep.calibIR);
            uc_main.AddStep(m_ucScaling, ERallazoProcessStep.Scale);
            uc_main.AddStep(m_ucCrop, ERallazoProcessStep.Crop);
            uc_main.AddStep(m_ucFinal, ERallazoProcessStep.Final);
            uc_main.SelectStep(m_ucMaster);

            // Seven panels report data changes upward. The masters, pre-processing and stacking
            // panels are not hooked here.
            m_ucGeometry.Commons.DataChanged += new EventHandler(this.OnChildStatusChanged);
            m_ucExtraction.Commons.DataChanged += new EventHandler(this.OnChildStatusChanged);
            m_ucCalibX.Commons.DataChanged += new EventHandler(this.OnChildStatusChanged);
            m_ucCalibY.Commons.DataChanged += new EventHandler(this.OnChildStatusChanged);
            m_ucScaling.Commons.DataChanged += new EventHandler(this.OnChildStatusChanged);
            m_ucCrop.Commons.DataChanged += new EventHandler(this.OnChildStatusChanged);
            m_ucFinal.Commons.DataChanged += new EventHandler(this.OnChildStatusChanged);
            uc_main.Commons.DataChanged += new EventHandler(this.OnObservationUpdated);
        }

        /// <summary>
        /// Refreshes the step list so it reflects the change, then passes the change on to this
        /// control's listeners.
        /// </summary>
        private void OnChildStatusChanged(object sender, EventArgs e)
        {
            uc_main.Refresh();
            Commons.NotifyDataChanged();
        }

		private void LoadStrings()
		{
		}

		private ObsProcess_Alpy600 ProcessAlpy { get; set; }
		/// <summary>
		/// The object must be an ObsProcess_Alpy600; otherwise the cast gives null and reading
		/// IsCMOS throws.
		/// </summary>
		public void SetContext( UiContext_Observation context, object processAlpy )
		{
			Commons.UiContext = context;
			ProcessAlpy = processAlpy as ObsProcess_Alpy600;

			if (ProcessAlpy.IsCMOS)
			{
				if (!uc_main.ExistStep(ERallazoProcessStep.CMOS))
				{
					// Each time the step is inserted, a new panel is made. It shares uc_main's
					// commons and is hooked to OnChildStatusChanged like the other panels.
					m_ucCmos = new UC_CmosSensorCorrection(false);
					m_ucCmos.Commons = uc_main.Commons;
					m_ucCmos.Commons.DataChanged += new EventHandler(this.OnChildStatusChanged);
					uc_main.InsertStep(m_ucCmos, ERallazoProcessStep.CMOS, 2, false );
				}
			}
			else
			{
				if (uc_main.ExistStep(ERallazoProcessStep.CMOS))
				{
					uc_main.RemoveStep(ERallazoProcessStep.CMOS);
				}
			}

			// The container receives the context before the panels do.
			uc_main.SetContext(context, processAlpy);

			// The masters panel gets the whole parameter set and the pre-processing panel the
			// whole process. Each remaining panel gets only its own step's entry from
			// StepParamsMgr.
			m_ucMaster.SetContext(context, ProcessAlpy.Params);
			m_ucPreProcess.SetContext(context, ProcessAlpy);
			if (ProcessAlpy.IsCMOS)
			{
				m_ucCmos.SetContext(context, ProcessAlpy.Params.CMOS);
			}

			m_ucGeometry.SetContext(context, ProcessAlpy.Params.StepParamsMgr[ERallazoProcessStep.geometry]);
			m_ucExtraction.SetContext(context, ProcessAlpy.Params.StepParamsMgr[ERallazoProcessStep.extraction]);
			m_ucStacker.SetContext(context, ProcessAlpy.Params.StepParamsMgr[ERallazoProcessStep.stack]);
			m_ucCalibX.SetContext(context, ProcessAlpy.Params.StepParamsMgr[ERallazoProcessStep.calibX]);
			m_ucCalibY.SetContext(context, ProcessAlpy.Params.StepParamsMgr[ERallazoProcessStep.calibIR]);
            m_ucScaling.SetContext(context, ProcessAlpy.Params.StepParamsMgr[ERallazoProcessStep.Scale]);
            m_ucCrop.SetContext(context, ProcessAlpy.Params.StepParamsMgr[ERallazoProcessStep.Crop]);
            m_ucFinal.SetContext(context, ProcessAlpy.Params.StepParamsMgr[ERallazoProcessStep.Final]);
		}

		/// <summary>
		/// Needs SetContext first, since ProcessAlpy is read here. The container refreshes before
		/// the panels, and the CMOS panel refreshes only while the process uses CMOS.
		/// </summary>
		public void Refresh()
		{
			uc_main.Refresh();

			m_ucMaster.Refresh();
			m_ucPreProcess.Refresh();
			if (ProcessAlpy.IsCMOS)
			{
				m_ucCmos.Refresh();
			}

			m_ucGeometry.Refresh();
			m_ucExtraction.Refresh();
			m_ucStacker.Refresh();
			m_ucCalibX.Refresh();
			m_ucCalibY.Refresh();
			m_ucScaling.Refresh();
			m_ucCrop.Refresh();
			m_ucFinal.Refresh();
		}

		#region EVENT COMMANDS

		private void OnObservationUpdated( object sender, EventArgs e )
		{
			// Events can arrive off the UI thread, so the handler re-posts itself to the
			// dispatcher and returns. Notification and refresh therefore run on the UI thread.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => { OnObservationUpdated(sender, e); }));
				return;
			}

			Commons.NotifyDataChanged();

			Refresh();
		}

		public void OnObservationAccessibilityChanged( object sender, AccessEventArgs args )
		{
			// Ignores calls that arrive before the control has finished initializing.
			if (!IsInitialized)
				return;

			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{

			}));
			return;
		}
		#endregion
	}
}
