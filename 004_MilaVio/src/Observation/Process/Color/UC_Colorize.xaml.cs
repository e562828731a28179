/*
 * A WPF control lets the user edit a three-by-three matrix of colour coefficients for an
 * observation, view its stacked layer files and run a colorization step in the background.
 * SetSource binds the control to an observation, hooks its accessibility event and labels the four
 * stacked layer files and the result file. UpdateUI copies the coefficients into nine text boxes,
 * and each box writes its value back when it loses focus. The compute button starts the
 * observation's compute process and hands it to a BackgroundWorker, whose completion returns to
 * the dispatcher to show the result and save the observation. Clicking a label loads that file
 * into the shared 2D image workspace shown in ClientFrame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Color {
	/// <summary>
	/// Logique d'interaction pour UC_Colorize.xaml
	/// </summary>
	public partial class UC_Colorize : UserControl {

		/// <summary>
		/// DisplayImage puts the image workspace into this frame, so it must be set before any
		/// image is shown.
		/// </summary>
		public UserControl_FreeDesk ClientFrame { get; set; }

		/// <summary>
		/// The same handler instance is added to each new observation's accessibility event and
		/// removed from the old one in SetSource.
		/// </summary>
		private AccessEventHandler m_observationAccessibilityChangedEventHandler;

		/// <summary>
		/// Starts as an empty observation built in the constructor and is replaced by SetSource.
		/// </summary>
		private RallazoObservation OBSERVATION { get; set; }

		/// <summary>
		/// Null when the observation's process parameters are not colour parameters, which
		/// COLOR_PARAMS relies on.
		/// </summary>
		private ProcessParams_Color PROCESSCOLOR_PARAMS {
			get { return OBSERVATION.ProcessParams as ProcessParams_Color; }
		}

		/// <summary>
		/// Null when PROCESSCOLOR_PARAMS is null or the colorization entry is of another type;
		/// UpdateUI checks this, while the click and text-box handlers use it directly.
		/// </summary>
		private ProcessStepParams_Colorization COLOR_PARAMS {
			get {
				return PROCESSCOLOR_PARAMS == null ? null : PROCESSCOLOR_PARAMS.PROCESS_STEP_PARAMS[ERallazoProcessStep.colorization] as ProcessStepParams_Colorization;
			}
		}

		#region INIT

		/// <summary>
		/// The handler is built before any observation is attached so that SetSource can subscribe
		/// it.
		/// </summary>
		public UC_Colorize() {
			this.m_observationAccessibilityChangedEventHandler = new AccessEventHandler(this.OnObservationAccessibilityChanged);
			this.OBSERVATION = new RallazoObservation();
			InitializeComponent();
		}

		public override String ToString() {
			return RallazoStrings.UC_Process_HeaderColorize;
		}

		private void UserControl_Initialized(object sender, EventArgs e) {
			UpdateUI();
		}

		#endregion

		#region UPDATE

		/// <summary>
		/// Each coefficient is shown with two decimals, so 1.234 becomes "1.23". Box names read row
		/// then column: textbox_grered holds GREEN.RED_coef.
		/// </summary>
		private void UpdateUI() {
			if (COLOR_PARAMS == null)
				return;
			textbox_redred.Text = COLOR_PARAMS.RED.RED_coef.ToString("0.00");
			textbox_grered.Text = COLOR_PARAMS.GREEN.RED_coef.ToString("0.00");
			textbox_blured.Text = COLOR_PARAMS.BLUE.RED_coef.ToString("0.00");
			textbox_redgre.Text = COLOR_PARAMS.RED.GREEN_coef.ToString("0.00");
			textbox_gregre.Text = COLOR_PARAMS.GREEN.GREEN_coef.ToString("0.00");
			textbox_blugre.Text = COLOR_PARAMS.BLUE.GREEN_coef.ToString("0.00");
			textbox_redblu.Text = COLOR_PARAMS.RED.BLUE_coef.ToString("0.00");
			textbox_greblu.Text = COLOR_PARAMS.GREEN.BLUE_coef.ToString("0.00");
			textbox_blublu.Text = COLOR_PARAMS.BLUE.BLUE_coef.ToString("0.00");
		}

		/*
		 * INPUTS :
		 * [z] RallazoObservation to process
		 */
		public void SetSource(RallazoObservation p_inObs) {
			// Passing the observation already bound does nothing, so the labels and boxes refresh
			// only when the observation changes.
			if (OBSERVATION != p_inObs) {
				if (OBSERVATION != null)
					OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler;
				OBSERVATION = p_inObs;
				// p_inObs is dereferenced here, so it must not be null.
				OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_observationAccessibilityChangedEventHandler;
				// At least four pre-process baskets are needed: index 0 for luminance and 1 to 3
				// for the red, green and blue stacked files. The result file name is also derived
				// from basket 0's header. With fewer baskets the indexing throws.
				List<RallazoBasket> baskets = OBSERVATION.Baskets.GetBasket_PreProcess();
				var f1 = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, baskets[0].Header, ERallazoProcessStep.stacked);
				var f2 = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, baskets[1].Header, ERallazoProcessStep.stacked);
				var f3 = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, baskets[2].Header, ERallazoProcessStep.stacked);
				var f4 = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, baskets[3].Header, ERallazoProcessStep.stacked);
				var fColor = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, baskets[0].Header, ERallazoProcessStep.colorization);
				label_lum.Content = f1.Exists ? f1.Name : "-";
				label_red.Content = f2.Exists ? f2.Name : "-";
				label_green.Content = f3.Exists ? f3.Name : "-";
				label_blue.Content = f4.Exists ? f4.Name : "-";
				label_resultFile.Content = fColor.Exists ? fColor.Name : "-";
				// Before initialization UserControl_Initialized calls UpdateUI itself, so it is
				// only needed here once the control is ready.
				if (this.IsInitialized)
					UpdateUI();
			}
		}

		public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args) {
			if (this.IsInitialized) {
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new Action(delegate() {
					}));
			}
		}

		#endregion

		#region UPDATE UI

		private void uc_source_DisplayClicked(object sender, RallazoHandler.FileEventArgs e) {
		}



		/*
		 * START COLORIZATION PROCESS
		 * [<] clicking on colorize button will lauch colorize process
		 */
		private void button_compute_Click(object sender, RoutedEventArgs e) {
			// The button passes a new BasketImageEventArgs whose ID is copied into the process
			// parameters by compute_Click.
			compute_Click(sender, new BasketImageEventArgs());
		}

		private void compute_Click(object sender, BasketImageEventArgs e) {
			// The cast throws if the observation's compute process is not an
			// ObsProcess_ImagingColor.
			ObsProcess_ImagingColor processColorize = (ObsProcess_ImagingColor)this.OBSERVATION.GetComputeProcess(true);
			processColorize.ProcessParam.BASKET_IMAGE_ID = e.ID.Duplicate();
			// When StartProcess refuses, no worker is created and EndProcess is not reached.
			if (!processColorize.StartProcess())
				return;
			BackgroundWorker bkg_process = new BackgroundWorker();
			bkg_process.DoWork += new DoWorkEventHandler(Compute);
			bkg_process.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
			// The process object reaches Compute as e.Argument, and ProcessFinished runs once
			// Compute returns.
			bkg_process.RunWorkerAsync(processColorize);
		}

		public void Compute(object sender, DoWorkEventArgs e) {
			// Both cultures of the worker thread are set to the configured language so strings
			// formatted on this thread follow it.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
			ObsProcess_ImagingColor processColorize = (ObsProcess_ImagingColor)e.Argument;
			try {
				// A missing stacked source, a failed computation or a caught exception all give
				// false, so e.Result is always a bool, which ProcessFinished unboxes.
				if (!processColorize.LoadProcessedImage(ERallazoProcessStep.stacked, processColorize.ProcessParam.BASKET_IMAGE_ID)) {
					RallazoLogger.LogInfo(RallazoStrings.UC_Registration_Process_SourceImageMissing);
					e.Result = false;
				}
				else if (!processColorize.ComputeColorization(true)) {
					RallazoLogger.LogInfo(RallazoStrings.UC_ProcessRegistration_ComputeFailed);
					e.Result = false;
				}
				else
					e.Result = true;
			}
			catch (Exception ex) {
				processColorize.OBSERVATION.ProcessResults.TRACER.Error(
					string.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.colorization), ex.Message));
				e.Result = false;
			}
			// EndProcess runs after every outcome, including a caught exception, pairing with the
			// StartProcess call in compute_Click.
			processColorize.EndProcess();
		}

		/*
		 * UPDATE IMAGE WORKSPACE PROCESS RESULTS
		 * [<] Process is terminated, register results into ws
		 */
		public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e) {
			// The bool result is unboxed and handled on the control's dispatcher thread.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action(delegate() {
					ProcessFinished((bool)e.Result);
				}));
		}

		/// <summary>
		/// On success the result file name and the colorized image are shown, and any failure while
		/// showing them is swallowed. The observation is saved either way.
		/// </summary>
		private void ProcessFinished(bool p_result) {
			if (p_result) {
				try {
					List<RallazoBasket> baskets = OBSERVATION.Baskets.GetBasket_PreProcess();
					var f = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, baskets[0].Header, ERallazoProcessStep.colorization);
					label_resultFile.Content = f.Name;

					DisplayImage(((ProcessResults_ImagingColor)OBSERVATION.ProcessResults).imgColorized.GetImageAcq(), string.Format(RallazoStrings.FreeDesk_Colorization, OBSERVATION.Name, "process result"));
				}
				catch (Exception) {
				}
			}
			OBSERVATION.Save();
		}

		/// <summary>
		/// One 2D workspace from the running context is shared: the image is set, the workspace is
		/// bound to this observation, then it is placed in ClientFrame under the title.
		/// </summary>
		private void DisplayImage(RallazoImageAcq img, string title) {
			RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(img);
			RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(OBSERVATION, null);
			ClientFrame.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D, title);
		}

		private void label_red_Click(object sender, RoutedEventArgs e) {
			// The coefficients are truncated to int, so a red row of 1.0, 0.5, 0.0 tints the layer
			// with 1, 0, 0.
			ShowFile(1, ERallazoProcessStep.stacked, "red layer", (int)COLOR_PARAMS.RED.RED_coef, (int)COLOR_PARAMS.RED.GREEN_coef, (int)COLOR_PARAMS.RED.BLUE_coef);
		}

		private void label_green_Click(object sender, RoutedEventArgs e) {
			ShowFile(2, ERallazoProcessStep.stacked, "green layer", (int)COLOR_PARAMS.GREEN.RED_coef, (int)COLOR_PARAMS.GREEN.GREEN_coef, (int)COLOR_PARAMS.GREEN.BLUE_coef);
		}

		private void label_blue_Click(object sender, MouseButtonEventArgs e) {
			ShowFile(3, ERallazoProcessStep.stacked, "blue layer", (int)COLOR_PARAMS.BLUE.RED_coef, (int)COLOR_PARAMS.BLUE.GREEN_coef, (int)COLOR_PARAMS.BLUE.BLUE_coef);
		}

		private void label_resultFile_Click(object sender, RoutedEventArgs e) {
			ShowFile(0, ERallazoProcessStep.colorization, "result", 0, 0, 0);
		}

		/// <summary>
		/// basketNum selects the pre-process basket. Nothing is shown if that basket does not exist
		/// or the file fails to load.
		/// </summary>
		private void ShowFile(int basketNum, ERallazoProcessStep step, string title, int red, int green, int blue) {
			List<RallazoBasket> baskets = OBSERVATION.Baskets.GetBasket_PreProcess();
			if (baskets.Count <= basketNum)
				return;
			var info = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, baskets[basketNum].Header, step);
			RallazoImageAcq img = new RallazoImageAcq();
			if (img.Load(info.FullName, true)) {
				// The coefficients are truncated to int, so 0.8 gives 0 and 1.9 gives 1. The
				// colour layer is filled only when at least one is above zero; the result file
				// always passes 0, 0, 0.
				if (red > 0 || green > 0 || blue > 0) {
					// The colour layer gets one entry per pixel, and every pixel receives the same
					// red, green and blue values.
					img.COLOR_LAYER.Alloc(img.DATA.Length);
					for (int i = 0; i < img.DATA.Length; i++) {
						img.COLOR_LAYER.LAYER_BLUE[i] = blue;
						img.COLOR_LAYER.LAYER_GREEN[i] = green;
						img.COLOR_LAYER.LAYER_RED[i] = red;
					}
				}
				DisplayImage(img, String.Format("Observation {0} {1} (file {2})", OBSERVATION.Name, title, info.Name));
			}
		}

		private void label_lum_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			// Luminance comes from the in-memory stack result for BasketId.Object1 rather than
			// from the labelled file. The cast throws if the results are not colour results.
			var img = ((ProcessResults_ImagingColor)OBSERVATION.ProcessResults).Stack[BasketId.Object1].Img.GetImageAcq();

			DisplayImage(img, "Luminance");
		}

		#endregion

		#region RGB TEXTBOXES

		/// <summary>
		/// Through ref the parsed value is written straight into the parameter field. Unparsable
		/// text is replaced with the current value, unformatted. The observation is saved only when
		/// the value changes, so typing "1.50" over 1.5 saves nothing.
		/// </summary>
		private void TextboxRGB(TextBox target, ref double coef) {
			double newCoef;
			bool ok = RallazoConvert.TryParse(target.Text, out newCoef);
			if (!ok) {
				target.Text = coef.ToString();
				return;
			}
			if (coef != newCoef) {
				coef = newCoef;
				OBSERVATION.Save();
			}
		}

		private void textbox_redred_LostFocus(object sender, RoutedEventArgs e) {
			// Passing by ref works because the coefficients are fields. Each handler pairs a box
			// with the field that UpdateUI fills it from.
			TextboxRGB(textbox_redred, ref COLOR_PARAMS.RED.RED_coef);
		}
		private void textbox_grered_LostFocus(object sender, RoutedEventArgs e) {
			TextboxRGB(textbox_grered, ref COLOR_PARAMS.GREEN.RED_coef);
		}
		private void textbox_blured_LostFocus(object sender, RoutedEventArgs e) {
			TextboxRGB(textbox_blured, ref COLOR_PARAMS.BLUE.RED_coef);
		}

		private void textbox_redgre_LostFocus(object sender, RoutedEventArgs e) {
			TextboxRGB(textbox_redgre, ref COLOR_PARAMS.RED.GREEN_coef);
		}
		private void textbox_gregre_LostFocus(object sender, RoutedEventArgs e) {
			TextboxRGB(textbox_gregre, ref COLOR_PARAMS.GREEN.GREEN_coef);
		}
		private void textbox_blugre_LostFocus(object sender, RoutedEventArgs e) {
			TextboxRGB(textbox_blugre, ref COLOR_PARAMS.BLUE.GREEN_coef);
		}


		private void textbox_redblu_LostFocus(object sender, RoutedEventArgs e) {
			TextboxRGB(textbox_redblu, ref COLOR_PARAMS.RED.BLUE_coef);
		}
		private void textbox_greblu_LostFocus(object sender, RoutedEventArgs e) {
			TextboxRGB(textbox_greblu, ref COLOR_PARAMS.GREEN.BLUE_coef);
		}
		private void textbox_blublu_LostFocus(object sender, RoutedEventArgs e) {
			TextboxRGB(textbox_blublu, ref COLOR_PARAMS.BLUE.BLUE_coef);
		}



		#endregion


	}
}
