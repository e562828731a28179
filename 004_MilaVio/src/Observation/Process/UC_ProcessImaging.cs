/*
 * WPF control that shows the imaging processing chain as five step panels in uc_main: masters,
 * pre-processing, registration, stacking and final output. SetContext hands the whole process to
 * the first four panels and only the final step's parameters to the last. Changes from the
 * registration and final panels come up through OnChildStatusChanged.
 */
using Microsoft.Win32;
using MilaVio.Common;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Step.Final;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Observation.Process.Step.PreProcess;
using MilaVio.Observation.Process.Step.Registration;
using MilaVio.Observation.Process.Step.Stack;
using System;
using System.Windows.Controls;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process
{
	/// <summary>
	/// Logique d'interaction pour UC_ProcessImaging.xaml
	/// </summary>
	public partial class UC_ProcessImaging : UserControl, IUiObsCommons
	{
		private static RallazoImageAcq s_result = new RallazoImageAcq();

		private UcCommons m_commons;
		/// <summary>
		/// The setter keeps this control's own commons object and copies only its Viewer; uc_main
		/// and every panel receive the given object instead.
		/// </summary>
		public UcCommons Commons
		{
			get
			{ return m_commons; }
			set
			{
				m_commons.Viewer = value.Viewer;

				uc_main.Commons = m_ucMaster.Commons = m_ucPreProcess.Commons = m_ucRegistration.Commons = m_ucStack.Commons = m_ucFinal.Commons = value;
			}
		}

		private UserControl_Masters m_ucMaster = new UserControl_Masters();
		private UserControl_PreProcessObs m_ucPreProcess = new UserControl_PreProcessObs();
		private UserControl_Registration m_ucRegistration = new UserControl_Registration();
		/// <summary>
		/// The stack panel is given the registration step, where the Alpy600 control's stack panel
		/// is given extraction.
		/// </summary>
		private UC_Stack m_ucStack = new UC_Stack(ERallazoProcessStep.registration);
		private UC_ProcessFinal_SingleOrder m_ucFinal = new UC_ProcessFinal_SingleOrder();

		public UC_ProcessImaging()
		{
			m_commons = new UcCommons( new AccessEventHandler( OnObservationAccessibilityChanged ) );
			InitializeComponent();

			uc_main.AddStep(m_ucMaster, ERallazoProcessStep.master);
			uc_main.AddStep(m_ucPreProcess, ERallazoProcessStep.preprocess);
			uc_main.AddStep(m_ucRegistration, ERallazoProcessStep.registration);
			uc_main.AddStep(m_ucStack, ERallazoProcessStep.stack);
			uc_main.AddStep(m_ucFinal, ERallazoProcessStep.Final);
			uc_main.SelectStep(m_ucMaster);
			
			LoadStrings();

			// Only the registration and final panels are hooked, so changes in the other panels do
			// not reach OnChildStatusChanged.
			m_ucRegistration.Commons.DataChanged +=new EventHandler(this.OnChildStatusChanged);
			m_ucFinal.Commons.DataChanged += new EventHandler(this.OnChildStatusChanged);

			uc_main.Commons.DataChanged += new EventHandler( this.OnObservationUpdated );
		}

		/// <summary>
		/// Refreshes the step list, then passes the change on to this control's listeners.
		/// </summary>
		private void OnChildStatusChanged(object sender, EventArgs e)
		{
			uc_main.Refresh();
			Commons.NotifyDataChanged();
		}

		private void LoadStrings()
		{
		}

		private ObsProcess_Imaging ProcessImage
        {
			get;
			set;
		}
		/// <summary>
		/// The object must be an ObsProcess_Imaging; otherwise ProcessImage is null and reading
		/// Params for the final panel throws.
		/// </summary>
		public void SetContext( UiContext_Observation context, object processImage )
		{
			Commons.UiContext = context;
			ProcessImage = processImage as ObsProcess_Imaging;

			uc_main.SetContext(context, ProcessImage);

			m_ucMaster.SetContext( context, ProcessImage );
			m_ucPreProcess.SetContext(context, ProcessImage);
			m_ucRegistration.SetContext(context, ProcessImage);
			m_ucStack.SetContext(context, ProcessImage);
			m_ucFinal.SetContext(context, ProcessImage.Params.StepParamsMgr[ERallazoProcessStep.Final]);
		}
		
		/// <summary>
		/// Refreshes the container first, then each panel in chain order.
		/// </summary>
		public void Refresh()
		{
			uc_main.Refresh();

			m_ucMaster.Refresh();
			m_ucPreProcess.Refresh();
			m_ucRegistration.Refresh();
			m_ucStack.Refresh();
			m_ucFinal.Refresh();
		}

		#region EVENT COMMANDS

		private void OnObservationUpdated( object sender, EventArgs e )
		{
		}

		public void OnObservationAccessibilityChanged( object sender, AccessEventArgs args )
		{
			// Returns early until the control has finished initializing.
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
