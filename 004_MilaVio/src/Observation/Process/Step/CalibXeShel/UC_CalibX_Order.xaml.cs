/*
 * Shows the wavelength calibration of one echelle order and lets the user rerun it. SetContext
 * must come first: it stores the context and order, picks the reference line file, hands the
 * order's parameters and results to the advanced panel, and loads the calibration basket's
 * blaze-step spectrum and geometry-step image from the image library before drawing. Display plots
 * the profile, the coefficients and RMS, and, when the advanced expander is open, the corrected
 * spectrum with threshold, wavelength-range and line markers. Running sends the echelleCalibX step
 * for this order to a BackgroundWorker, and completion is marshalled back to the dispatcher to
 * redraw. Validate raises DataChanged and cancel raises OnCancel.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;

using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Resources.Localization;

using OxyPlot;
using System.IO;

namespace MilaVio.Observation.Process.Step.CalibXeShel
{
	/// <summary>
	/// Logique d'interaction pour UC_CalibX_Order.xaml
	/// </summary>
	public partial class UC_CalibX_Order : UserControl, IUiObsCommons
	{
		#region private

		private UcCommons	m_commons;
		/// <summary>
		/// The setter copies only Viewer into the existing m_commons, so the instance built in the
		/// constructor, with its accessibility callback, is never replaced.
		/// </summary>
		public UcCommons Commons { get { return m_commons; } set { m_commons.Viewer = value.Viewer; } }

		private ObsProcess_eShel ProcessEshel
		{
			get
			{
				// Yields null when any link of the context chain is missing or the process is not
				// an eShel one.
				if (Commons?.UiContext?.Observation?.Process is ObsProcess_eShel)
				{
					return (ObsProcess_eShel)Commons.UiContext.Observation.Process;
				}
				return null;
			}
		}

		/// <summary>
		/// Reads the order from the current context rather than m_order, so UiContext must already
		/// be set.
		/// </summary>
		private StepParams_CalibrationParameters ParamsCalibX_OrderTarget
		{
			get
			{
				return ParamsCalibX_eShel(Commons.UiContext.Order.Order);
			}
		}

		/// <summary>
		/// Walks StepParamsMgr[order] then its echelleCalibX entry and returns the Automatic
		/// parameters; a missing order, a missing step, or an entry of another type all give null.
		/// </summary>
		private StepParams_CalibrationParameters ParamsCalibX_eShel(int order)
		{
			if (ProcessEshel == null) { return null; }
			if (!ProcessEshel.Params.StepParamsMgr.ContainsKey(order)) { return null; } //not possible since SetContext is designed for available passes
			ProcessStepParamsDictionary	dico = ProcessEshel.Params.StepParamsMgr[order];
			if (!dico.ContainsKey(ERallazoProcessStep.echelleCalibX)) { return null; }
			var paramsCalibX = dico[ERallazoProcessStep.echelleCalibX] as ProcessStepParams_CalibX_Echelle;
			StepParams_CalibrationParameters ret = paramsCalibX?.Automatic;
			if (ret == null) { return null; }
			return ret;
		}


		/// <summary>
		/// Holds what Display draws; SetContext replaces Spectrum and Image with library lookups,
		/// either of which may be null.
		/// </summary>
		private ComputeData m_data = new ComputeData();
		private int m_order = -1;
		/// <summary>
		/// Starting index for the annotations Display adds; each one added takes the next number.
		/// </summary>
		private readonly int ui_button_index = 10; //for display annotation service
		/// <summary>
		/// Captured once so validation can restore the colour after a parameter change turned it
		/// LightCoral.
		/// </summary>
		private System.Windows.Media.Brush m_brush_default_background_button;
		private string _calibration_reference_filename = "";

		private class ComputeData
		{
			public CalibX_AutoResults Results = new CalibX_AutoResults();
			public RallazoImageProcess Spectrum = new RallazoImageProcess();
			public RallazoImageAcq Image = new RallazoImageAcq();
		}

		#endregion private

		#region public

		public event EventHandler	OnCancel;

		#endregion

		#region constructors

		public UC_CalibX_Order()
		{
			m_commons = new UcCommons(OnObservationAccessibilityChanged);

			InitializeComponent();

			LoadStrings();

			// Must follow InitializeComponent, since the named controls only exist after it.
			m_brush_default_background_button = button_validate.Background;
			ucImage.expander_display.IsExpanded = false;

			// The advanced panel's run button goes through the same handler as this control's, and
			// its parameter edits mark validation as pending.
			ucAdvance.OnRun += Button_run_Click;
			ucAdvance.Commons.DataChanged += OnAdvancedParametersChanged;
			ucAdvance.OnDisplayRefreshRequested += OnRefreshRequested;
		}

		private void LoadStrings()
		{
			label_order_label.Content = RallazoStrings.UC_ToolCalibX_labelOrder;
			button_reference.Content = RallazoStrings.UC_Calibration_ShowReference;
			button_validate.Content = RallazoStrings.Validate;
			button_cancel.Content = RallazoStrings.Win_Wavelength_buttonCancel;
			label_advance.Content = RallazoStrings.UC_Calibration_Advance;
			button_run.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
		}

		#endregion constructors

		#region getter/setter/accessors

		/// <summary>
		/// The second argument is not used.
		/// </summary>
		public void SetContext(UiContext_Observation context, object null_object)
		{
			Commons.UiContext = context;

			m_order = context.Order.Order;
			// The ArNe reference file is the default; echelle processes switch to the ThAr file,
			// and the reference button stays usable only if that file exists.
			_calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ArNe;
			if (context.Observation.Process.ProcessIdentifier.IsEchelle())
			{
				_calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ThAr;
			}
			button_reference.IsEnabled = File.Exists(_calibration_reference_filename);

			// This runs before the parameter check below, so the advanced panel receives the
			// context even when the order has no calibration parameters.
			UcAdvance_SetContext();

			if (ParamsCalibX_OrderTarget == null) { return; }
			label_order.Content = context.Order.Order;
			// The spectrum comes from the blaze step and the image from the geometryEchelle step,
			// both for this order.
			m_data.Spectrum = GetImage(m_order, ERallazoProcessStep.blaze);
			m_data.Image = GetImage(m_order, ERallazoProcessStep.geometryEchelle)?.GetImageAcq();
			if (ParamsCalibX_OrderTarget == null) { return; }
			Display();
		}

		private void UcAdvance_SetContext()
		{
			CalibX_UI_Parameters parms = new CalibX_UI_Parameters();
			parms.ParamsCalibX = ParamsCalibX_OrderTarget;
			// When the order has no result yet, the panel gets an empty single-order result
			// instead.
			parms.ResultsCalibX = ProcessEshel.ResultsEshel.CalibrationX.ContainsKey(m_order) ?
				ProcessEshel.ResultsEshel.CalibrationX[m_order] :
				new ProcessStepResults_CalibrationX_SingleOrder();

			parms.CalibrationLines = ProcessEshel.ParamsEshel.CalibrationDetection.ReferencesLines;

			ucAdvance.SetContext(Commons.UiContext, parms);
		}

		private string GetImageName(int order, ERallazoProcessStep step = ERallazoProcessStep.blaze)
		{
			// An empty name is returned when there is no observation or no calibration-object
			// basket, and the library lookup in GetImage then decides the outcome.
			if (Commons.UiContext?.Observation == null) { return ""; }

			string filename = "";
			RallazoBasket basket = Commons.UiContext.Observation.Baskets.GetBasket_CalibObject();
			int nb_acq = -1;
			// Steps before stack are asked for with acquisition index 0; stack and later
			// steps use -1.
			if (step < ERallazoProcessStep.stack) { nb_acq = 0; }
			if (basket != null)
			{
				filename = Commons.UiContext.Observation.Process.GetFilename(basket.Header.Id, step, nb_acq, order);
			}
			return filename;
		}

		private RallazoImageProcess GetImage(int order_physical, ERallazoProcessStep step = ERallazoProcessStep.blaze)
		{
			RallazoImageProcess image = null;
			// A failed lookup returns null, which Display treats as nothing to show.
			if (!RallazoImageLibrary.Instance.GetImage(GetImageName(order_physical, step), out image))
			{
				return null;
			}
			return image;
		}

		public void Refresh()
		{
			if (!this.IsInitialized || Commons.UiContext.Observation == null)
			{
				return;
			}
			Display();
		}

		#endregion getter/setter/accessors

		#region private methods

		private void Display()
		{
			try
			{
				if (!this.IsInitialized)
				{
					return;
				}

				// Curves are removed first so that repeated calls redraw rather than pile up.
				ucProfil.RemoveAll();

				// Without a spectrum both run buttons are disabled and the control is not
				// re-enabled, so a panel disabled by a run stays disabled.
				if (m_data.Spectrum == null)
				{
					button_run.IsEnabled = ucAdvance.button_run.IsEnabled = false;
					return;
				}
				IsEnabled = true;

				// Curve 1 is labelled with the file name of the order's blaze-step image.
				ucProfil.SetCurve(1, m_data.Spectrum, (new FileInfo(GetImageName(m_order))).Name,
					ProcessEshel.Params.KeepRawAduLevel ? EAduUnit.RAW : EAduUnit.RELATIVE
				); //keep Native ADU Level is mandatory to be used with wavelength coefficients
				ucImage.SetCurrentImage(m_data.Image);

				// With no result for the order, the coefficient view is cleared with a NaN RMS and
				// no annotations are drawn.
				if (ProcessEshel?.ResultsEshel?.CalibrationX == null || !ProcessEshel.ResultsEshel.CalibrationX.ContainsKey(m_order))
				{
					uc_coefficients.SetSource(new double[] { }, double.NaN);
				}
				else
				{
					ProcessStepResults_CalibrationX_SingleOrder sampleResult = ProcessEshel.ResultsEshel.CalibrationX[m_order];
					uc_coefficients.SetSource(sampleResult.PixelToLambdaCoefficients, sampleResult.RMS);

					int annotation_index = ui_button_index;
					double vmax = 0;
					foreach (double d in m_data.Spectrum.DATA)
					{
						if (vmax < d) { vmax = d; }
					}

					//display annotations
					UcAdvance_SetContext();
					ucProfil.ClearAnnotations();
					if (expander_advance.IsExpanded)
					{
						// A copy of the spectrum whose DATA is replaced by the result's calibrated
						// spectrum, plotted as curve 0.
						RallazoImageProcess img = new RallazoImageProcess(m_data.Spectrum);
						img.DATA = sampleResult.Calibration.Spectrum;
						ucProfil.SetCurve(0, img, "continuum-corrected",
							ProcessEshel.Params.KeepRawAduLevel ?
							EAduUnit.RAW : //keep Native ADU Level is mandatory to be used with wavelength coefficients
							EAduUnit.RELATIVE
							);
						if (img.DATA.Length > 0)
						{ //no need to show the curve, since its values are the same than the previous card ;-)
							ucProfil.ShowCurve(1, false);
						}

						// The threshold line is drawn only for a positive threshold.
						if (sampleResult.Calibration.LinesDetectionThreshold > 0)
						{
							ucProfil.SetAnnotationAxialLine(3, annotation_index++, false,
								sampleResult.Calibration.LinesDetectionThreshold,
								-1,
								LineStyle.Solid,
								true, RallazoStrings.UcCalibXeShelTool_Threshold, RallazoStrings.UcCalibXeShelTool_Threshold,
								false, Brushes.BlueViolet
							);
						}

						if (sampleResult.MinLambda > 0 && sampleResult.PixelToLambdaCoefficients.Length > 0)
						{
							// Wavelengths become pixel positions through the coefficients,
							// searched between pixel 0 and the last pixel with a final argument of
							// a tenth of the length; for 2000 pixels that is 0, 1999 and 200.
							double minLambda_inPixel = CalibX_auto.find_pixel(sampleResult.MinLambda, sampleResult.PixelToLambdaCoefficients, 0, m_data.Spectrum.DATA.Length - 1, m_data.Spectrum.DATA.Length / 10);
							double maxLambda_inPixel = CalibX_auto.find_pixel(sampleResult.MaxLambda, sampleResult.PixelToLambdaCoefficients, 0, m_data.Spectrum.DATA.Length - 1, m_data.Spectrum.DATA.Length / 10);
							// Both range markers are placed one pixel below the computed position,
							// like the identified reference lines; detected lines are drawn
							// without that shift.
							ucProfil.SetAnnotationAxialLine(4, annotation_index++, true, minLambda_inPixel - 1, 2, LineStyle.Solid,
								true, RallazoStrings.UCWT_eShel_Lambda, "Min lambda", true, Brushes.BlueViolet
							);
							ucProfil.SetAnnotationAxialLine(4, annotation_index++, true, maxLambda_inPixel - 1, 2, LineStyle.Solid,
								true, RallazoStrings.UCWT_eShel_Lambda, "Max lambda", true, Brushes.BlueViolet
							);
						}

						int curve_line_identified = 5;
						// IsChecked is nullable, so only an explicit true selects the detected
						// lines.
						if (ucAdvance.radiobutton_detectedLines.IsChecked != null && ucAdvance.radiobutton_detectedLines.IsChecked.Value)
						{
							for (int param_index = 0; param_index < sampleResult.LinesFound.Length; ++param_index)
							{
								ucProfil.SetAnnotationAxialLine(curve_line_identified,
									annotation_index++, true, sampleResult.LinesFound[param_index], -1, LineStyle.Dash,
									true, RallazoStrings.UC_CalibX_eShel_Advance_LinesFound, sampleResult.LinesFound[param_index].ToString("0.###"), false,
									Brushes.LightSkyBlue
								);
							}
						}
						else
						{ //default, use LinesPixelFound : called from UI/eShel_Wizard
							// ReferenceLine_lambda_found is indexed in step, so it must be at
							// least as long as the identified pixel array.
							for (int param_index = 0; param_index < sampleResult.ReferenceLine_Identified_Pixel.Length; ++param_index)
							{
								ucProfil.SetAnnotationAxialLine(curve_line_identified,
									annotation_index++, true,
									sampleResult.ReferenceLine_Identified_Pixel[param_index] - 1, -1, LineStyle.Dash,
									true, RallazoStrings.WndRIB_Lines, sampleResult.ReferenceLine_lambda_found[param_index].ToString("0.###"), false,
									Brushes.LightSkyBlue
								);
							}
						}
					}
				}
				// The plot is refreshed once, after all curves and annotations are set.
				ucProfil.uc_display_curve.OxyplotModel.RefreshDisplay();
			}
			catch { }
		}

		#endregion private methods

		#region Process call

		private void Button_run_Click(object sender, RoutedEventArgs e)
		{
			// The whole control stays disabled until the post-run Display reaches a non-null
			// spectrum.
			IsEnabled = false;
			Process(BasketId.Object1);
		}

		private void Process(BasketId basket_identifier)
		{
			if (Commons.UiContext.Observation == null) { return; }
			ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();
			// If the process cannot start, nothing runs and the panel is enabled again.
			if (!process.StartProcess()) { IsEnabled = true; return; }

			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += Compute;
			worker.RunWorkerCompleted += ProcessFinished;
			worker.RunWorkerAsync(process);
		}

		public void Compute(object sender, DoWorkEventArgs e)
		{
			// The worker thread takes the configured language so text and number formatting match
			// the UI.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

			ObsProcess process = (ObsProcess)e.Argument;
			// The order is duplicated before OrderAll is cleared, so the UI context is untouched
			// and the step runs only for this order on the Calibration1 basket.
			OrderTarget order_params = Commons.UiContext.Order.Duplicate();
			order_params.OrderAll = false;
			ProcessExecContext context = ProcessExecContext.GetContext(ERallazoProcessStep.echelleCalibX,
				BasketImageId.GetId(BasketId.Calibration1, -1),
				order_params
			);
			try
			{
				e.Result = process.ProcessStep(context);
			}
			finally
			{
				// EndProcess follows StepProcess whether ProcessStep returns or throws.
				process.EndProcess();
			}
		}

		public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs on the worker's completion and moves back to the UI thread; e.Result is only
			// cast when there was no error.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)delegate ()
			{
				ProcessFinished(e.Error == null && (bool)e.Result);
			});
		}

		/// <summary>
		/// The success flag is not used; the display is refreshed either way.
		/// </summary>
		private void ProcessFinished(bool p_result)
		{
			Refresh();
		}

		#endregion Process call

		#region UI event Handler

		/// <summary>
		/// An advanced parameter has changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAdvancedParametersChanged(object sender, EventArgs e)
		{
			button_validate.Background = System.Windows.Media.Brushes.LightCoral;
			this.Refresh();
		}

		/// <summary>
		/// Our UI needs to refresh its display
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRefreshRequested(object sender, EventArgs e)
		{
			this.Refresh();
		}

		#endregion UI event Handler

		#region Methods for UIInterface graphic templates implementation

		private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			Display();
		}

		public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
		{
			if (!this.IsInitialized) { return; }
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)delegate ()
			{
			});
		}

		private void Button_reference_Click(object sender, RoutedEventArgs e)
		{
			RallazoUiTools.ShellOpenFile(_calibration_reference_filename);
		}

		private void Expander_advance_Expanded(object sender, RoutedEventArgs e)
		{
			Refresh();
		}

		private void Button_validate_Click(object sender, RoutedEventArgs e)
		{
			button_validate.Background = m_brush_default_background_button;
			// The wizard window listens to this notification and closes with a true result.
			Commons.NotifyDataChanged(null);
		}

		private void Button_cancel_Click(object sender, RoutedEventArgs e)
		{
			OnCancel?.Invoke(this, e);
		}
		#endregion
	}
}
