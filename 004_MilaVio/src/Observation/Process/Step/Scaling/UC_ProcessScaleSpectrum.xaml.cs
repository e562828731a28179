/*
 * The WPF page for the Scale step of an observation. SetContext supplies the context and the
 * shared scaling parameters, and Refresh then shows the calibrated input file and the scaled
 * output file of the main object basket, per order for echelle processes, and loads the parameter
 * editor. Parameter edits are copied into the shared object, reset the Scale status and save the
 * observation. Compute runs the step on a BackgroundWorker between StartProcess and EndProcess. On
 * success, the resulting spectrum is shown in the viewer on the UI thread.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MilaVio.Observation.Process.Step.Scaling
{
	public partial class UC_ProcessScaleSpectrum : System.Windows.Controls.UserControl, IUiObsCommons
	{
		/// <summary>
		/// m_commons is created before InitializeComponent because the Commons getter and setter
		/// use it directly.
		/// </summary>
		public UC_ProcessScaleSpectrum()
		{
			m_commons = new UcCommons(OnObservationAccessibilityChanged);

			ucProfil = new UserControl_WorkshopProfil();

			InitializeComponent();

			uc_params.ParamsChanged += OnParamsNormChanged;

			uc_basketMain.Background = listbox_basket.Background;

			LoadStrings();

			uc_params.Left = false;
		}

		private void LoadStrings()
		{
			this.groupbox_parameters.Header = MilaVio.Resources.Localization.RallazoStrings.Parameters;
		}

		public override string ToString()
		{
			return MilaVio.Resources.Localization.RallazoStrings.UC_Process_HeaderScale;
		}

		private UcCommons m_commons;
		public MilaVio.Observation.Common.UcCommons Commons
		{
			get
			{
				return m_commons;
			}
			set
			{
				// Only the viewer is taken from the given object. The existing UcCommons, with its
				// accessibility callback and context, is kept.
				m_commons.Viewer = value.Viewer;
				uc_basketMain.ClientFrame = value.Viewer;
			}
		}

		private ProcessStepParams_Scaling ParamsScaling { get; set; }

		public void SetContext(UiContext_Observation context, Object paramsScaling)
		{
			this.Commons.UiContext = context;
			// A value of another type becomes null, and Refresh then returns without showing
			// anything.
			ParamsScaling = paramsScaling as ProcessStepParams_Scaling;
			Refresh();
		}

		public void Refresh()
		{
			RallazoObservation observation = this.Commons.UiContext.Observation;
			if (ParamsScaling == null)
				return;

			// Calls made before the control is initialized do nothing; UserControl_Loaded calls
			// Refresh again later.
			if (!IsInitialized)
				return;

			MilaVio.Observation.Basket.RallazoBasket basket = observation.Baskets.GetBasket_MainObject();
			if (basket == null)
				return;

			FileInfo fiInput;
			FileInfo fiComputed;
			// Echelle processes keep separate files per order, so the current order is added to
			// both file names. The input comes from echelleCalibIR for echelle and from calibIR
			// otherwise.
			if (observation.Process.ProcessIdentifier.IsEchelle())
			{
				fiInput = new FileInfo(observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.echelleCalibIR, -1, Commons.UiContext.Order.Order));
				fiComputed = new FileInfo(observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.Scale, -1, Commons.UiContext.Order.Order));
			}
			else
			{
				fiInput = new FileInfo(observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.calibIR, -1));
				fiComputed = new FileInfo(observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.Scale, -1));
			}
			this.uc_basketMain.SetSource(observation, basket.Header.Name, fiInput, true, fiComputed, true, ERallazoProcessStep.Scale);

			// uc_params duplicates these parameters, so editing it leaves ParamsScaling unchanged
			// until OnParamsNormChanged copies the values back.
			uc_params.SetSource(ParamsScaling);
		}

		public void OnObservationAccessibilityChanged(object sender, MilaVio.Common.Tools.AccessEventArgs args)
		{
			if (IsInitialized)
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
				{
					uc_basketMain.IsEnabled = args.Accessible;
				}));
		}







		private void uc_basketMain_ComputeClicked(object sender, EventArgs e)
		{
			if (Commons.UiContext.Observation == null)
				return;

			ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();
			// If the process cannot be started, no worker is created and EndProcess is never
			// needed.
			if (!process.StartProcess())
				return;

			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += Compute;
			bw.RunWorkerCompleted += ProcessFinished;
			bw.RunWorkerAsync(process);
		}

		public void Compute(object sender, DoWorkEventArgs e)
		{
			// The worker thread takes the configured culture, so localized messages and number
			// formats match the UI.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
			ObsProcess process = (ObsProcess)e.Argument;
			ProcessExecContext procContext;
			if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
			{
				// Echelle runs target object basket 1 at the current order, and OrderAll is copied
				// into the new context.
				var basketId = BasketImageId.GetId(EnumRallazoImageClass.Object, 1, -1);
				procContext = ProcessExecContext.GetContext(ERallazoProcessStep.Scale, basketId, Commons.UiContext.Order);
				procContext.Order.OrderAll = Commons.UiContext.Order.OrderAll;
			}
			else
				procContext = ProcessExecContext.GetContext(ERallazoProcessStep.Scale);

			try
			{
				e.Result = process.ProcessStep(procContext);
			}
			finally
			{
				// EndProcess is always reached. If ProcessStep throws, e.Result is never set.
				process.EndProcess();
			}
		}

		public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
			{
				// e.Error is checked first because reading e.Result after the worker threw raises
				// an exception. The && stops before the cast in that case.
				ProcessFinished(e.Error == null && (bool)e.Result);
			}));
		}

		private void ProcessFinished(bool p_result)
		{
			// A failed or cancelled run leaves the viewer unchanged.
			if (!p_result)
				return;

			string stepTitle = String.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Scale, this.Commons.UiContext.Observation.Name);

			MilaVio.Img.RallazoImageProcess profile=null;
			// Where the result spectrum is stored depends on the process type: per basket and
			// order for echelle, and SpectrumObject for Uvex or Alpy600 results.
			if( Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
			{
				var basketId = BasketImageId.GetId(EnumRallazoImageClass.Object, 1, -1);
				var results = Commons.UiContext.Observation.Process.Results as ProcessResults_Echelle;
				if (results != null)
					profile = results.DicBasketOrderSpectrum[basketId.Basket_Id][Commons.UiContext.Order.Order];
			}
			else
			{
				if (Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Uvex)
				{
					var results = Commons.UiContext.Observation.Process.Results as ProcessResults_Uvex;
					if( results != null)
						profile = results.SpectrumObject;
				}
				else
				{
					ProcessResults_Alpy600 results = Commons.UiContext.Observation.Process.Results as ProcessResults_Alpy600;
					if( results != null)
						profile = results.SpectrumObject;
				}
			}

			if(profile != null)
			{
				// The curve is labelled in ADU when raw levels are kept, and in relative units
				// otherwise.
				ucProfil.SetCurve(5, profile, stepTitle, 0, Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Adu : EAduUnit.Relative);
				Commons.Viewer.SetContent(ucProfil, stepTitle);
			}
		}





		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			Refresh();
		}

		private void OnParamsNormChanged(object sender, EventArgs e)
		{
			// The shared parameter object is updated in place, so other holders of it see the new
			// bounds. The Scale status is then reset so earlier results count as outdated, and the
			// observation is saved.
			ParamsScaling.CopyFrom(uc_params.PARAMS_BOUNDARIES);

			Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.Scale);
			Commons.UiContext.Observation.Save();
			Commons.NotifyDataChanged(null);
		}








		private MilaVio.Img.RallazoImageProcess m_imgObject = new RallazoImageProcess();
		
		private RallazoImageProcess m_imgRI = new RallazoImageProcess();
		private RallazoImageProcess m_imgRes = new RallazoImageProcess();
		private MilaVio.Img.UserControl_WorkshopProfil ucProfil;
	}
}
