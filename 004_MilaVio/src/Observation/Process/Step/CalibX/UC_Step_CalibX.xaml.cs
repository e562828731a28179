/*
 * A WPF control for the wavelength (X) calibration step of an observation. It shows the stacked
 * and calibrated images of the object and calibration baskets. It lets the user pick automatic or
 * manual polynomial calibration and opens either a modal automatic editor or a manual tool in the
 * shared viewer. SetContext stores the UI context and calls Refresh, which reloads the step
 * parameters for the current order and syncs the radio buttons, coefficient display and RMS label.
 * The compute buttons run the step on a BackgroundWorker between StartProcess and EndProcess, and
 * the finished spectrum is shown as a profile annotated with reference lines.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using OxyPlot;
using MilaVio.Observation.Basket;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Img.WorkingTools;
using MilaVio.Observation;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;

using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Status;
using MilaVio.Observation.Process.Step.CalibX.Manual;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;

namespace MilaVio.Observation.Process.Step.CalibX
{
	/// <summary>
	/// Logique d'interaction pour UC_Step_CalibX.xaml
	/// </summary>
	public partial class UC_Step_CalibX : System.Windows.Controls.UserControl, IUiObsCommons
	{
		/// <summary>
		/// Built in the constructor with OnObservationAccessibilityChanged as its access callback,
		/// and read through Commons everywhere else.
		/// </summary>
		private UcCommons m_commons;
	    /// <summary>
	    /// Written by Process just before the worker starts, then read by Compute on the worker
	    /// thread and by ProcessFinished to choose which image control to refresh.
	    /// </summary>
	    private BasketId m_process_basket_identifier;

	    public UcCommons Commons
	    {
	        get { return m_commons; }
	        // Only the Viewer is copied from the given value into the existing m_commons, and it
	        // also becomes the client frame of both image controls; the other members of value are
	        // not taken.
	        set
	        {
	            m_commons.Viewer = value.Viewer;
	            uc_calibration.ClientFrame = uc_object.ClientFrame = value.Viewer;
	        }
	    }

	    #region Parameters
	    
		/// <summary>
		/// Null until Refresh has found step parameters of this type, so the click and change
		/// handlers that use it rely on Refresh having run first.
		/// </summary>
		private ProcessStepParams_CalibrationX_SingleOrder ParamsCalibX { get; set; }

		#region Workshop

		/// <summary>
		/// Reused across computations: RemoveAll clears it before each new spectrum is added.
		/// </summary>
		private UserControl_WorkshopProfil m_ucProfil = new UserControl_WorkshopProfil();
		/// <summary>
		/// Placed in the viewer when manual calibration is chosen; its coefficient edits come back
		/// through OnCoefChanged.
		/// </summary>
		private UC_CalibXManualTool m_ucManualCalibX = new UC_CalibXManualTool();
		private UserControl_WorkshopImage m_ucImage = new UserControl_WorkshopImage();
        private UCWT_CalibX_Display m_ucwt_calibx_display = new UCWT_CalibX_Display();

		#endregion

		#endregion

		#region Process properties

		/// <summary>
		/// Echelle processes use echelleCalibX, other processes use calibX, and unknown is returned
		/// when no observation is loaded; the value selects both the parameters and the status
		/// entry to reset.
		/// </summary>
		private ERallazoProcessStep ProcessStepType
		{
			get
			{
				if (Commons.UiContext.Observation == null) return ERallazoProcessStep.unknown;
				return Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle() ? ERallazoProcessStep.echelleCalibX : ERallazoProcessStep.calibX;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Constructeur
		/// </summary>
		public UC_Step_CalibX()
		{
			// Commons must exist before any handler can use it, so it is created ahead of
			// InitializeComponent.
			m_commons = new UcCommons(OnObservationAccessibilityChanged);
			InitializeComponent();

            m_ucImage.AddTools(m_ucwt_calibx_display, true, false, true);
		    // Edits made in the manual tool are routed to OnCoefChanged, which stores them as
		    // manual parameters.
		    m_ucManualCalibX.CoefficientsChanged += OnCoefChanged;

            uc_object.Background = listbox_basket.Background;
		    uc_calibration.Background = listbox_basket.Background;

		    LoadStrings();
		}

		#endregion

		#region exceptions

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		    // A control that is loaded while hidden skips the reload; IsVisibleChanged refreshes
		    // it when it is shown.
		    if (!IsVisible) return;
		    SetContext(Commons.UiContext, ParamsCalibX);
		}

		#endregion

		#region notify

		/// <summary>
		/// permet de notifier une modification à l'UI 
		/// </summary>
		private void NotifyStatusChanged()
		{
			// Order matters: the step status is reset first, then the observation is saved, and
			// only then are listeners notified, so they see the persisted state.
			Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ProcessStepType);
			Commons.UiContext.Observation.Save();
			Commons.NotifyDataChanged(null);		
		}

		#endregion

		#region language

		/// <summary>
		/// Charge les textes localisés
		/// </summary>
		private void LoadStrings()
		{
			button_calibrate.Content = RallazoStrings.UC_ProcessWavelength_buttonCalibrate;
			label_params_header.Content = RallazoStrings.Polynomial;
			radiobutton_automatic.Content = RallazoStrings.Automatic;
			radiobutton_manual.Content = RallazoStrings.Manual;
			groupbox_parameters.Header = RallazoStrings.Parameters;
		}

		public override string ToString()
		{
			return RallazoStrings.UC_Process_HeaderWavelength;
		}

		#endregion

		#region IUIBasket

		/// <summary>
		/// Modifie l'observation mise à jour et recharge l'interface utilisateur
		/// </summary>
		/// <param name="context"></param>
		/// <param name="not_used"></param>
		public void SetContext(UiContext_Observation context, object not_used)
		{
		    Commons.UiContext = context;

			// The manual tool gets the observation and order before Refresh, which calls the
			// tool's own Refresh.
			m_ucManualCalibX.SetObservation(Commons.UiContext.Observation, Commons.UiContext.Order.Order);
			Refresh();
		}

		public void Refresh()
		{
			var obs = Commons.UiContext.Observation;
			if (obs == null) return;

			// If the step found is not a single-order X calibration, ParamsCalibX becomes null and
			// the rest of the UI is left as it was.
			ParamsCalibX = obs.Process.Params.GetStep(Commons.UiContext.Order.Order, ProcessStepType, true) as ProcessStepParams_CalibrationX_SingleOrder;
			if (ParamsCalibX == null) return;
			var objBasket = Commons.UiContext.Observation.Baskets.GetBasket_MainObject().Header;
			var calibBasket = Commons.UiContext.Observation.Baskets.GetBasket_CalibObject().Header;

			m_ucManualCalibX.Refresh();
			// Each image control gets its basket's stack image as the source and its calibX image
			// as the result, so the user sees the input and output side by side.
			uc_object.SetSource(obs, objBasket.Name, GetImageName(true, false), true, GetImageName(false, false), true, ProcessStepType);
			var obj_calibX = GetImageName(true, true);
			uc_calibration.SetSource(obs, calibBasket.Name, obj_calibX 
				, true, GetImageName(false, true) , true, ProcessStepType);

			// The RMS is clamped to at least 1e-3 before display; for example, 0.0002 or 0 is
			// shown as "0.001".
			double RMS = (obs.Process.Results as ProcessResults_Alpy600).CalibrationX.RMS;
		    if (RMS < 1e-3) RMS = 1e-3;
			label_RMS.Content = RMS != 0 ? RMS.ToString("0.###") : "-";

			// In automatic mode calibrating is always possible and the coefficient editor is
			// hidden.
			if (ParamsCalibX.Method == EWavelengthCalibrationMethod.automatic)
			{
				radiobutton_automatic.IsChecked = true;
				uc_coefs.Visibility = Visibility.Collapsed;
				button_calibrate.IsEnabled = true;
			}
			else
			{
				// In manual mode the button is enabled only if the calibration basket's stack
				// image exists on disk, since the manual tool works on that image.
				button_calibrate.IsEnabled = File.Exists(obj_calibX.FullName) ;
				radiobutton_manual.IsChecked = true;
				uc_coefs.Visibility = Visibility.Visible;
				var manual = ParamsCalibX.MethodParams as ProcessStepParams_CalibX_manual;
				if(manual!=null)
				    uc_coefs.SetSource(manual.CalibCoef , manual.RMS);
			}
                
		}

		public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
		{
			if (IsInitialized == false) return;
			// The callback may arrive off the UI thread, so the enabling of the controls is
			// marshalled through the dispatcher.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
				() =>
				{
					uc_object.IsEnabled = args.Accessible;
                    uc_calibration.IsEnabled = args.Accessible;
					button_calibrate.IsEnabled = args.Accessible;
					uc_coefs.IsEnabled = args.Accessible;
				}));
		}

		#endregion

		/// <summary>
		/// p_source chooses the stack step (the input) or the calibX step (the output), and
		/// is_calibration chooses the calibration or main object basket. Echelle processes pass the
		/// current order number and other processes pass -1; for example, (false, true) on a
		/// non-echelle process gives the file of the calibration basket, calibX step, -1, -1.
		/// </summary>
		private FileInfo GetImageName(bool p_source, bool is_calibration)
		{
			RallazoBasket imageBasket;
			if (is_calibration) imageBasket = Commons.UiContext.Observation.Baskets.GetBasket_CalibObject();
			else imageBasket = Commons.UiContext.Observation.Baskets.GetBasket_MainObject();

			ERallazoProcessStep eProcessStep = p_source ? ERallazoProcessStep.stack : ERallazoProcessStep.calibX;

			FileInfo fileInfo = null;
			if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
			{
				var process = (ObsProcess_eShel)Commons.UiContext.Observation.Process;
				var process_results = process.ResultsEshel;

				fileInfo = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(imageBasket.Header.Id, eProcessStep, -1, Commons.UiContext.Order.Order));
			}
			else
			{
				fileInfo = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(imageBasket.Header.Id, eProcessStep, -1, -1));
			}

			return fileInfo;
		}

		/// <summary>
		/// Runs on both show and hide, and re-reads the coefficient text and both image controls.
		/// </summary>
		private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			uc_coefs.UpdateCoefficients_Text();
			uc_object.Refresh();
			uc_calibration.Refresh();
		}

		/// <summary>
		/// Returns null when the observation has no main object basket; otherwise the image is
		/// fetched from the shared image library by full path.
		/// </summary>
		private RallazoImageProcess GetImage(bool p_source, bool p_Calib)
		{

			if (Commons.UiContext.Observation.Baskets.GetBasket_MainObject() == null) return null;

			var fileInfo = GetImageName(p_source, p_Calib);

			RallazoImageProcess image;
			RallazoImageLibrary.Instance.GetImage(fileInfo.FullName, out image);
			return image;
		}

		/// <summary>
		/// Any change from the manual tool switches the method to manual and stores the new
		/// coefficients and RMS. The editor display is updated, and then the observation is saved
		/// and NotifyStatusChanged resets the step status, saves again and notifies.
		/// </summary>
		private void OnCoefChanged(object sender, EventArgs e)
		{
			CalibXCoefChangedEventArgs a = e as CalibXCoefChangedEventArgs;
            ParamsCalibX.Method = EWavelengthCalibrationMethod.manual;
		    ParamsCalibX.MethodParams = new ProcessStepParams_CalibX_manual(a.Coefs, a.RMS);
		    uc_coefs.SetSource(a.Coefs, a.RMS);
            Commons.UiContext.Observation.Save();
            NotifyStatusChanged();
		}

		private void OnParamsAutoChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// An edit in the coefficient editor also switches to manual and reloads the manual tool
		/// with the observation. Unlike OnCoefChanged, it notifies without resetting status or
		/// saving.
		/// </summary>
		private void uc_coefs_CoefficientChanged(object sender, CalibXCoefChangedEventArgs e)
		{
			ParamsCalibX.Method = EWavelengthCalibrationMethod.manual;
			ParamsCalibX.MethodParams = new ProcessStepParams_CalibX_manual(e.Coefs, e.RMS);
			m_ucManualCalibX.SetObservation(Commons.UiContext.Observation, Commons.UiContext.Order.Order);

		    Commons.NotifyDataChanged(null);
		}

		#region button clicked

		/// <summary>
		/// Does nothing when there is no calibration basket.
		/// </summary>
		private void button_calibrate_Click(object sender, RoutedEventArgs e)
		{
			RallazoObservation obs = Commons.UiContext.Observation;
		    if (obs.Baskets.GetBasket_CalibObject() == null) return;

            if (radiobutton_automatic.IsChecked != null && radiobutton_automatic.IsChecked.Value)
			{
				Window_AutomaticCalibrationEditor wnd = new Window_AutomaticCalibrationEditor();
                // A copy of the process is taken before the editor opens, so a cancelled dialog
                // can restore it.
                ObsProcess process_saved = obs.Process.Duplicate(true, true);
			    ProcessStepParams_CalibrationX_SingleOrder_Auto calibXauto =
			        ParamsCalibX.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;
			    // Fields are left null when the method parameters are not automatic ones or the
			    // results are not of the Alpy600 kind.
			    CalibX_UI_Parameters parms = new CalibX_UI_Parameters()
			    {
			        ParamsCalibX = calibXauto == null ? null : calibXauto.AutoDetection,
			        ResultsCalibX = (obs.Process.Results as ProcessResults_Alpy600) == null
			            ? null
			            : (obs.Process.Results as ProcessResults_Alpy600).CalibrationX,
			        CalibrationLines = calibXauto == null ? null : calibXauto.ReferenceLines
			    };
				wnd.SetContext(EWavelengthCalibrationMethod.automatic, Commons.UiContext, parms);
				
				var result = wnd.ShowDialog();
				if (result.HasValue && result.Value == true)
				{					
                    // On OK, the echelle branch copies the step parameters for the current order
                    // and the reference lines from the editor's observation into this one.
                    if (process_saved.ProcessIdentifier.IsEchelle())
                    {                        
                        ProcessParams_Echelle eshel_params_from = wnd.Commons.UiContext.Observation.Process.Params as ProcessParams_Echelle;
                        ProcessParams_Echelle eshel_params_to = obs.Process.Params as ProcessParams_Echelle;

                        eshel_params_to.StepParamsMgr[Commons.UiContext.Order.Order].Set(ERallazoProcessStep.echelleCalibX,
                            eshel_params_from.GetStep(Commons.UiContext.Order.Order, ERallazoProcessStep.echelleCalibX, false));
                                                
                        eshel_params_to.CalibrationDetection.ReferencesLines = eshel_params_from.CalibrationDetection.ReferencesLines;

                        //Reset order status on result page
                        obs.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.echelleCalibX);
                    }
					else
					{
					    // For other processes, the calibX step parameters and the calibration
					    // results are copied from the editor's process.
					    ObsProcess_Alpy600 process_upd = wnd.Commons.UiContext.Observation.Process as ObsProcess_Alpy600;
					    ObsProcess_Alpy600 process_to_save = obs.Process as ObsProcess_Alpy600;

					    process_to_save.ParamsAlpy.StepParamsMgr.Set(ERallazoProcessStep.calibX , process_upd.ParamsAlpy.CalibrationX);
					    process_to_save.ResultsAlpy.CalibrationX = process_upd.ResultsAlpy.CalibrationX;
                        //Reset order status on result page
                        obs.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.calibX);
					}

					// Both branches end by saving and notifying after the status reset.
					obs.Save();
			        Commons.NotifyDataChanged(null);
				}
				else
				{
					// On cancel or close, the snapshot replaces the observation's process and
					// Refresh rebuilds the UI from it.
					obs.Process = process_saved;
					Refresh();
				}
				
			}
            else if (radiobutton_manual.IsChecked != null && radiobutton_manual.IsChecked.Value)
			{
                // The viewer title is built from the observation name and the calibration basket's
                // stack file name.
                Commons.Viewer.SetContent(m_ucManualCalibX, RallazoUiTools.TxtToLabel(string.Format(RallazoStrings.FreeDesk_CalibrationX, obs.Name, GetImageName(true, true).Name)));
			}

	    }

		#endregion

		#region compute

		/// <summary>
		/// Returns without starting a worker when there is no observation or StartProcess refuses.
		/// EndProcess is called by Compute on the worker thread.
		/// </summary>
		private void Process(BasketId basket_identifier)
		{
            if(Commons.UiContext.Observation == null) return;

			ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();
			if (process.StartProcess() == false) return;

		    m_process_basket_identifier = basket_identifier;

			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += new DoWorkEventHandler(Compute);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
			bw.RunWorkerAsync(process);
		}

		public void Compute(object sender, DoWorkEventArgs e)
		{
			// The worker thread takes the configured language, so text and number formatting
			// produced there match the UI.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

			ObsProcess process = (ObsProcess)e.Argument;
			ProcessExecContext context;
		    // Echelle contexts also carry the current order; both use -1 for the image index
		    // within the basket.
		    if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
		    {
		        context = ProcessExecContext.GetContext(ERallazoProcessStep.calibX,
		            BasketImageId.GetId(m_process_basket_identifier, -1), Commons.UiContext.Order);
		    }
		    else
		    {
                context = ProcessExecContext.GetContext(ERallazoProcessStep.calibX,
                    BasketImageId.GetId(m_process_basket_identifier, -1));
		    }

			// EndProcess runs in finally so the process is released even if the step throws; the
			// exception then reaches ProcessFinished as e.Error.
			try
			{
				e.Result = process.ProcessStep(context);
			}
			finally
			{
				process.EndProcess();
			}
		}

		public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			// Success needs no error, no cancellation and a true result; short-circuiting means
			// e.Result is unboxed only when the first two checks pass.
			bool result = e.Error == null && !e.Cancelled && (bool)e.Result;
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ProcessFinished(result)));
		}

		private void ProcessFinished(bool p_result)
		{
		    RallazoObservation obs = Commons.UiContext.Observation;

		    // The spectrum is shown in raw ADU when the parameters keep raw levels, and normalized
		    // otherwise.
		    EAduUnit eAduUnit = obs.Process.Params.KeepRawAduLevel ? EAduUnit.rawValue : EAduUnit.normalized;

			// Image classes other than Object and Calibration are not handled here.
			switch (m_process_basket_identifier.RallazoType.Value)
			{
			    case EnumRallazoImageClass.Object:
			        uc_object.Refresh();

			        m_ucProfil.RemoveAll();
			        if (p_result)
			        {
			            FileInfo file_info = GetImageName(false, false);
			            m_ucProfil.AddSpectrum(GetImage(false, false), 0, file_info.Name, eAduUnit, true);
			            Commons.Viewer.SetContent(m_ucProfil, RallazoUiTools.TxtToLabel(string.Format(RallazoStrings.FreeDesk_CalibrationX, obs.Name, file_info.Name)));
			            // The profile is annotated after SetContent, because the annotation
			            // handlers act only when the viewer currently holds a profile.
			            Uc_object_TargetImageDisplayed(this, null);
			        }
			        break;

			    case EnumRallazoImageClass.Calibration:
			        uc_calibration.Refresh();

			        m_ucProfil.RemoveAll();
			        if (p_result)
			        {

			            FileInfo file_info = GetImageName(false, true);
						m_ucProfil.AddSpectrum(GetImage(false, true), 0, file_info.Name, eAduUnit, true);
			            Commons.Viewer.SetContent(m_ucProfil, RallazoUiTools.TxtToLabel(string.Format(RallazoStrings.FreeDesk_CalibrationX, obs.Name, file_info.Name)));
			            Uc_calibration_TargetImageDisplayed(this, null);
			        }
			        break;
			}

		}

		#endregion

		private void checkbox_spline_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// changed stays false when the chosen method is already active, so nothing is saved.
		/// </summary>
		private void radiobutton_automatic_Click(object sender, RoutedEventArgs e)
		{
			bool changed = true;
			if (radiobutton_automatic.IsChecked.Value)
			{
				if (ParamsCalibX.Method == EWavelengthCalibrationMethod.automatic) changed = false;
				else
				{
                    uc_coefs.Visibility = Visibility.Collapsed;

					// Switching to automatic replaces the parameters with the Alpy600 or LISA
					// defaults; other process types keep their object and only change the method.
					if(Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Alpy600)
                        ParamsCalibX = ProcessStepParams_CalibrationX_SingleOrder.Default();
                    else if (Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Lisa)
                        ParamsCalibX = ProcessStepParams_CalibrationX_SingleOrder.DefaultLISA();

                    ParamsCalibX.Method = EWavelengthCalibrationMethod.automatic;
				}
			}
			else
			{
				if (ParamsCalibX.Method == EWavelengthCalibrationMethod.manual) changed = false;
				else
				{
					uc_coefs.Visibility = Visibility.Visible;
					ParamsCalibX.Method = EWavelengthCalibrationMethod.manual;
				    if (Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Alpy600 || Commons.UiContext.Observation.Process.ProcessIdentifier.Type == ERallazoProcessType.Lisa)
				    {
				        // For Alpy600 and Lisa, manual mode starts with no coefficients and a NaN
				        // RMS.
				        ParamsCalibX.MethodParams = new ProcessStepParams_CalibX_manual(new double[]{}, double.NaN);
				    }

				}
			}

			if (changed)
			{
				// The parameters are stored under the calibX step and saved before Refresh, which
				// re-reads ParamsCalibX from the observation parameters.
				Commons.UiContext.Observation.Process.Params.StepParamsMgr.Set(ERallazoProcessStep.calibX, ParamsCalibX);
				Commons.UiContext.Observation.Save();
				if (ParamsCalibX.Method == EWavelengthCalibrationMethod.manual) m_ucManualCalibX.SetObservation(Commons.UiContext.Observation, Commons.UiContext.Order.Order);
				Refresh();
			    Commons.NotifyDataChanged(null);
			}
			
		}

		private void listbox_basket_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Clearing the selection keeps the basket list from ever showing a selected item.
			listbox_basket.SelectedIndex = -1;
		}

		private void Uc_calibration_ComputeClicked(object sender, EventArgs e)
		{
			Process(BasketId.Calibration1); 
		}

		private void Uc_object_ComputeClicked(object sender, EventArgs e)
		{
            Process(BasketId.Object1);
		}


        /// <summary>
        /// Marks calibration reference wavelengths as dashed axial lines on the profile currently
        /// in the viewer.
        /// </summary>
        private void Uc_calibration_TargetImageDisplayed(object sender, EventArgs e)
        {
            UserControl_WorkshopProfil profile = Commons.Viewer.GetContent() as UserControl_WorkshopProfil;
            if (profile == null) return;


            var axialX = 10;
            // Annotation ids start at 10 and increase by one per line, so each line has its own
            // id.
            var id = 10;

            var obs = Commons.UiContext.Observation;
            var stepParams = obs.Process.Params.StepParamsMgr[ERallazoProcessStep.calibX] as ProcessStepParams_CalibrationX_SingleOrder;

            // Automatic parameters supply their own reference lines; manual mode falls back to the
            // built-in ALPY_H line list. Labels show two decimals, for example 6562.85 for
            // 6562.852.
            ProcessStepParams_CalibrationX_SingleOrder_Auto auto = (stepParams.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto);
            if (auto!=null)
            {

                foreach (var line in auto.ReferenceLines.GetWavelengths())
                {
                    profile.SetAnnotationAxialLine(axialX, id++, true, line, 1.0, LineStyle.Dash, true, RallazoStrings.UcCalibXeShelTool_ReferenceLines, line.ToString("#.##"), false, System.Windows.Media.Brushes.BlueViolet);
                }
            }
            else if (ParamsCalibX.MethodParams is ProcessStepParams_CalibX_manual)
            {
                foreach (var line in AutoCalibrationParams.INSTANCE[AutoCalibrationParams.ALPY_H].GetWavelengths())
                {
                    profile.SetAnnotationAxialLine(axialX, id++, true, line, 1.0, LineStyle.Dash, true, RallazoStrings.UcCalibXeShelTool_ReferenceLines, line.ToString("#.##"), false, System.Windows.Media.Brushes.BlueViolet);
                }
            }

            profile.uc_display_curve.FitToScreen(true, true,false);


        }

        /// <summary>
        /// Marks the lines returned by LinesBalmer.BalmerLines_air(16) on the object profile, using
        /// the same id scheme as the calibration annotations.
        /// </summary>
        private void Uc_object_TargetImageDisplayed(object sender, EventArgs e)
        {
            UserControl_WorkshopProfil profile = Commons.Viewer.GetContent() as UserControl_WorkshopProfil;
            if (profile == null) return;

            var id = 10;
            foreach (var line in LinesBalmer.BalmerLines_air(16))
            {
                profile.SetAnnotationAxialLine(10, id++, true, line, 1.0, LineStyle.Dash, true, RallazoStrings.WndRIB_BalmerLines, line.ToString("#.##"), false, System.Windows.Media.Brushes.BlueViolet);
            }

            profile.uc_display_curve.FitToScreen(true, true,true);
        }

        /// <summary>
        /// Source images get no annotations and are only fitted to the screen.
        /// </summary>
        private void Uc_object_SourceImageDisplayed(object sender, EventArgs e)
        {
            UserControl_WorkshopProfil profile = Commons.Viewer.GetContent() as UserControl_WorkshopProfil;
            if (profile == null) return;

            profile.uc_display_curve.FitToScreen(true, true,true);
        }

        private void Uc_calibration_SourceImageDisplayed(object sender, EventArgs e)
        {
            UserControl_WorkshopProfil profile = Commons.Viewer.GetContent() as UserControl_WorkshopProfil;
            if (profile == null) return;

            profile.uc_display_curve.FitToScreen(true, true,false);
        }
    }
}
