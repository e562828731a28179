/*
 * Edits and runs the extraction step of an observation's processing. It shows the spectrum and
 * background areas from ProcessStepParams_Extraction, plus two basket navigators, one for the main
 * object and one for calibration. SetContext must come first: it wires both navigators, reads the
 * Y binning of the first main-basket image and refreshes. Area edits, the 2D-spectrum checkbox and
 * the area editor's callback save the observation and reset the extraction status. Compute
 * requests go through button_compute_Click, which runs Compute on a BackgroundWorker and returns
 * to the UI thread in ProcessFinished to display the resulting 1D spectrum.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.Extraction
{
	public partial class UserControl_ProcessExtraction: UserControl, IUiObsCommons
	{
		private UcCommons m_commons;
		// Context
		public UcCommons Commons {get { return m_commons; } set { m_commons.Viewer = value.Viewer; uc_basketMain.Commons = uc_basketCali.Commons = value; } }

		private ProcessStepParams_Extraction ExtractionParameters { get; set; }

		// Computing job
		private EnumRallazoImageClass m_runBasketClass;
		private int m_runImgIndex = -1;

		/// <summary>
		/// Handed to the area editor, so its changes come back through ParamsUpdated.
		/// </summary>
		private System.EventHandler m_ehParamsUpdated;
		private System.EventHandler m_ehRefreshUI;

		/// <summary>
		/// One editor instance, reused each time the area button is clicked.
		/// </summary>
		private Img.UserControl_WorkshopImage m_ucWsEditArea = new Img.UserControl_WorkshopImage();
		/// <summary>
		/// The navigator whose data last changed; button_params_Click takes its selected source
		/// file.
		/// </summary>
		private Common.UserControl_NavigateBasketProcess m_lastBasketUC;
		/// <summary>
		/// Y binning of the first main-basket image, or 1 when it cannot be read; BinningFound lets
		/// Refresh retry the read later.
		/// </summary>
		private int Binning = 1;
		private bool BinningFound = false;

		// Class methods
		public UserControl_ProcessExtraction()
		{
			m_commons = new UcCommons(new MilaVio.Common.Tools.AccessEventHandler(OnObservationAccessibilityChanged));
			m_ehParamsUpdated = new EventHandler(ParamsUpdated);
			m_ehRefreshUI = new System.EventHandler(OnRefreshUIRequested);
			this.InitializeComponent();
			LoadStrings();

			// Subscribed after InitializeComponent, since the navigators exist only from then on.
			uc_basketMain.Commons.DataChanged += new EventHandler(uc_basketMain_IndexChanged);
			uc_basketCali.Commons.DataChanged += new EventHandler(uc_basketCali_IndexChanged);
		}

		private void LoadStrings()
		{
			this.groupbox_parameters.Header = RallazoStrings.Parameters;
			button_params.Content = RallazoStrings.UC_ProcessExtraction_EditAreas;

			label_spectrum.Content = RallazoStrings.Spectrum;
			label_backTop.Content = RallazoStrings.UC_ProcessExtraction_labelBackTop;
			label_backBottom.Content = RallazoStrings.UC_ProcessExtraction_labelBackBottom;
			checkbox_save_2d_spectrum.Content = RallazoStrings.UC_ProcessExtraction_Save2dSpectrum;
			checkbox_save_2d_spectrum.ToolTip = RallazoStrings.UC_ProcessExtraction_Save2dSpectrum_tooltip;
			label_areas_header.Content = RallazoStrings.Areas;
		}

		//Set Status for Step details to NA and save obs.
		private void NotifyStatusChanged()
		{
			// Resets the extraction status, saves, then notifies listeners with a null argument.
			Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.extraction);
			Commons.UiContext.Observation.Save();
			Commons.NotifyDataChanged(null);
		}

		public override string ToString()
		{
			return RallazoStrings.UC_Process_HeaderExtraction;
		}

		// Event Handler Functions
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.Refresh();
		}

		public void SetContext(UiContext_Observation context, object extraction_parameters)
		{
			Commons.UiContext = context;
			ExtractionParameters = extraction_parameters as ProcessStepParams_Extraction;
			// UiContext is already set at this point; with parameters of another type
			// ExtractionParameters stays null and Refresh returns at once.
			if(ExtractionParameters == null || Commons.UiContext.Observation == null)
				return;

			uc_basketMain.SetContext(Commons.UiContext, new UiContextParams_BasketNavigator(Commons.UiContext.Observation.Baskets.GetBasket_MainObject(), ERallazoProcessStep.extraction, true, ERallazoProcessStep.geometry, false));
			uc_basketCali.SetContext(Commons.UiContext, new UiContextParams_BasketNavigator(Commons.UiContext.Observation.Baskets.GetBasket_CalibObject(), ERallazoProcessStep.extraction, true, ERallazoProcessStep.geometry, false));

			m_lastBasketUC = uc_basketMain;
			// Cleared so the binning is read again for the new observation.
			BinningFound = false;
			UpdateBinning();
			Refresh();
		}

		private void UpdateBinning()
		{
			// Reset first, so an empty basket or an unreadable image leaves a scale of 1 and
			// BinningFound false.
			Binning = 1;
			MilaVio.Observation.Basket.RallazoBasket basket = Commons.UiContext.Observation.Baskets.GetBasket_MainObject();
			if(basket == null || basket.Count == 0)
				return;

			MilaVio.Img.RallazoImageAcq image;
			if(!MilaVio.Common.Tools.RallazoImageLibrary.Instance.GetImage(basket[0], out image))
				return;

			BinningFound = true;
			Binning = image.BinningY;
		}

		private void OnRefreshUIRequested(object sender, System.EventArgs e)
		{
			this.Refresh();
		}

		public void OnObservationAccessibilityChanged(object sender, MilaVio.Common.Tools.AccessEventArgs args)
		{
			// The update is queued on the UI thread through the dispatcher and is skipped entirely
			// before the control is initialized.
			if(this.IsInitialized)
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
			delegate
			{
				uc_basketMain.SetButtonEnabledStates(args.Accessible);
				uc_basketCali.SetButtonEnabledStates(args.Accessible);
				checkbox_save_2d_spectrum.IsEnabled = button_params.IsEnabled = args.Accessible;
			}));
		}

		private void OnAreaChanged_Spectrum(object sender, System.EventArgs e)
		{
			// These handlers save the running context's active observation, not the one held in
			// Commons.
			RallazoRunningContext.Instance.ActiveObservation.Save();
			Refresh();
		}

		private void OnAreaChanged_Top(object sender, System.EventArgs e)
		{
			RallazoRunningContext.Instance.ActiveObservation.Save();
			Refresh();
		}

		private void OnAreaChanged_Bottom(object sender, System.EventArgs e)
		{
			RallazoRunningContext.Instance.ActiveObservation.Save();
			Refresh();
		}

		public void Refresh()
		{
			if(ExtractionParameters == null || Commons.UiContext.Observation == null)
				return;

			// A call made off the UI thread re-queues itself on the dispatcher and returns.
			if(!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
			delegate
			{
				this.Refresh();
			}));
				return;
			}

			RallazoObservation observation = Commons.UiContext.Observation;

			uc_basketMain.Refresh();
			uc_basketCali.Refresh();

			// Brings the checkbox into line with the stored flag only when the two differ.
			if(ExtractionParameters.Record2dSpectrum != checkbox_save_2d_spectrum.IsChecked.Value)
				checkbox_save_2d_spectrum.IsChecked = ExtractionParameters.Record2dSpectrum;

			// Without background, the three top and three bottom background columns collapse to
			// width 0.
			if(ExtractionParameters.HasBackground)
			{
				column_backgroundTopLabel.Width = column_backgroundTopSeparator.Width = column_backgroundTopEditor.Width = GridLength.Auto;
				column_backgroundBotLabel.Width = column_backgroundBotSeparator.Width = column_backgroundBotEditor.Width = GridLength.Auto;
			}
			else
			{
				column_backgroundTopLabel.Width = column_backgroundTopSeparator.Width = column_backgroundTopEditor.Width = new GridLength(0);
				column_backgroundBotLabel.Width = column_backgroundBotSeparator.Width = column_backgroundBotEditor.Width = new GridLength(0);
			}

			if(!BinningFound)
				UpdateBinning();

			// Stored areas are divided by scale for display. With IsBin1Reference set and Binning
			// 2, each stored area is shown divided by 2; otherwise it is shown unchanged.
			int scale = 1;
			if(ExtractionParameters.IsBin1Reference)
				scale = Binning;

			ucAreaSpectrum.Area = ExtractionParameters.SpectrumArea / scale;
			ucAreaBackground_top.Area = ExtractionParameters.BackgndTop / scale;
			ucAreaBackground_bottom.Area = ExtractionParameters.BackgndBottom / scale;

			Basket.BasketId idObj = null;
			// Takes the first basket key of class Object.
			foreach(Basket.BasketId id in observation.Baskets.Keys)
			{
				if(id.RallazoType.Value == EnumRallazoImageClass.Object)
				{
					idObj = id;
					break;
				}
			}

			// The area editor can be opened only when the geometry output file exists for the
			// image selected in the main navigator.
			bool hasObjGeometryStep = false;
			if(idObj != null)
				hasObjGeometryStep = System.IO.File.Exists(observation.Process.GetFilename(idObj, ERallazoProcessStep.geometry, uc_basketMain.INDEX, -1));
			button_params.IsEnabled = hasObjGeometryStep;
		}

		private void button_compute_Click(EnumRallazoImageClass basket, int index)
		{
			ObsProcess proc = Commons.UiContext.Observation.GetComputeProcess();
			// When StartProcess refuses the run, nothing is started and the run fields keep their
			// previous values.
			if(!proc.StartProcess())
				return;
			// The basket class and index are read again by Compute and ProcessFinished, so they
			// are set only once this run is admitted, before the worker starts.
			m_runBasketClass = basket;
			m_runImgIndex = index;

			// A new worker per run; proc reaches Compute as e.Argument.
			System.ComponentModel.BackgroundWorker threadWorker = new System.ComponentModel.BackgroundWorker();
			threadWorker.DoWork += new DoWorkEventHandler(Compute);
			threadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
			threadWorker.RunWorkerAsync(proc);
		}

		public void Compute(object sender, DoWorkEventArgs e)
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = MilaVio.Config.RallazoConfig.INSTANCE.Language; // Required for local number format

			ObsProcess process = (ObsProcess)e.Argument;
			// Image id built from the fields set in button_compute_Click; the index is -1 for a
			// compute-all request.
			BasketImageId imgId = BasketImageId.GetId(m_runBasketClass, 0, m_runImgIndex);
			try
			{
				e.Result = process.ProcessStep(ProcessExecContext.GetContext(ERallazoProcessStep.extraction, imgId));
			}
			finally
			{
				// EndProcess is the counterpart of StartProcess in button_compute_Click; it runs
				// even when ProcessStep throws.
				process.EndProcess();
			}
		}

		public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			// RunWorkerCompleted may not fire on the UI thread, so the result is handed to the
			// dispatcher.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
			delegate
			{
				// e.Result is only read when Compute finished normally; a failed run counts as
				// an unsuccessful result.
				ProcessFinished(e.Error == null && (bool)e.Result);
			}));
		}

		private void ProcessFinished(bool p_result)
		{
			// Acts only on success: it refreshes the navigator of the run's class, loads the
			// extraction output file for the run's index and replaces the 1D display with that
			// spectrum.
			RallazoObservation observation = Commons.UiContext.Observation;
			ObsProcess process = observation.Process;

			if(p_result)
			{
				// Any class other than Object uses the calibration basket.
				Basket.RallazoBasket basket = m_runBasketClass == EnumRallazoImageClass.Object ? observation.Baskets.GetBasket_MainObject() : observation.Baskets.GetBasket_CalibObject();

				if(m_runBasketClass == EnumRallazoImageClass.Calibration)
					uc_basketCali.Refresh();
				else
					uc_basketMain.Refresh();

				RallazoImageProcess img;
				FileInfo fi = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.extraction, m_runImgIndex, -1));
				if(RallazoImageLibrary.Instance.GetImage(fi.FullName, out img))
				{
					RallazoRunningContext.Instance.IMAGE_DP_1D.RemoveAll();
					// The spectrum is shown in raw ADU when KeepRawAduLevel is set, otherwise
					// normalized.
					RallazoRunningContext.Instance.IMAGE_DP_1D.AddSpectrum(img, 0, fi.Name, process.Params.KeepRawAduLevel ? EAduUnit.RAW : EAduUnit.NORMALIZED, true);
					Commons.Viewer.SetContent(RallazoRunningContext.Instance.IMAGE_DP_1D, String.Format(RallazoStrings.FreeDesk_Extraction, Commons.UiContext.Observation.Name, fi.Name));
				}
			}
		}

		private void button_params_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Opens the area editor on the source image selected in the last-changed navigator;
			// when that image cannot be loaded, only the refresh runs.
			if(m_lastBasketUC == null)
				return;

			FileInfo binnedFile = m_lastBasketUC.GetSelectedFile_Source();
			RallazoImageAcq img;
			if(MilaVio.Common.Tools.RallazoImageLibrary.Instance.GetImage(binnedFile.FullName, out img))
			{
				m_ucWsEditArea.SetCurrentImage(img);
				m_ucWsEditArea.SetContext(Commons.UiContext.Observation, true, m_ehParamsUpdated);
				Commons.Viewer.SetContent(m_ucWsEditArea, String.Format(RallazoStrings.FreeDesk_Extraction, Commons.UiContext.Observation.Name, binnedFile.Name));
			}

			this.Refresh();
		}

		private void ParamsUpdated(object sender, System.EventArgs e)
		{
			// NotifyStatusChanged already saves; the observation is then saved again before the
			// refresh.
			NotifyStatusChanged();
			Commons.UiContext.Observation.Save();
			Refresh();
		}

		private void ucAreaSpectrum_AreaChanged(object sender, HorizontalAreaChangedEventArgs<double> args)
		{
			// The editor area is multiplied back by the display scale before comparing with the
			// stored value, so a change only counts when it differs in the stored units.
			if(!ExtractionParameters.SpectrumArea.Equals(ucAreaSpectrum.Area * (ExtractionParameters.IsBin1Reference ? Binning : 1)))
			{
				Commons.UiContext.Observation.Save();
				NotifyStatusChanged();
			}
		}

		private void ucAreaBackground_top_AreaChanged(object sender, HorizontalAreaChangedEventArgs<double> args)
		{
			// Same stored-unit comparison as for the spectrum area, here for the top background.
			if(!ExtractionParameters.BackgndTop.Equals(ucAreaBackground_top.Area * (ExtractionParameters.IsBin1Reference ? Binning : 1)))
			{
				Commons.UiContext.Observation.Save();
				NotifyStatusChanged();
			}
		}

		private void ucAreaBackground_bottom_AreaChanged(object sender, HorizontalAreaChangedEventArgs<double> args)
		{
			// Same comparison for the bottom background.
			if(!ExtractionParameters.BackgndBottom.Equals(ucAreaBackground_bottom.Area * (ExtractionParameters.IsBin1Reference ? Binning : 1)))
			{
				Commons.UiContext.Observation.Save();
				NotifyStatusChanged();
			}
		}

		private void uc_basketMain_ComputeClicked(object sender, MilaVio.Observation.Basket.BasketImageEventArgs args)
		{
			// Single-image compute uses the navigator's current INDEX.
			button_compute_Click(EnumRallazoImageClass.Object, uc_basketMain.INDEX);
		}

		private void uc_basketCali_ComputeClicked(object sender, MilaVio.Observation.Basket.BasketImageEventArgs args)
		{
			button_compute_Click(EnumRallazoImageClass.Calibration, uc_basketCali.INDEX);
		}


		private void uc_basketMain_ComputeAllClicked(object sender, MilaVio.Observation.Basket.BasketImageEventArgs args)
		{
			// Compute-all passes -1 instead of an image index.
			button_compute_Click(EnumRallazoImageClass.Object, -1);
		}

		private void uc_basketCali_ComputeAllClicked(object sender, MilaVio.Observation.Basket.BasketImageEventArgs args)
		{
			button_compute_Click(EnumRallazoImageClass.Calibration, -1);
		}

		private void uc_basketMain_IndexChanged(object sender, System.EventArgs e)
		{
			// Records this navigator as the source for the area editor.
			m_lastBasketUC = uc_basketMain;
		}

		private void uc_basketCali_IndexChanged(object sender, System.EventArgs e)
		{
			m_lastBasketUC = uc_basketCali;
		}

		private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Clears any selection, so the list never keeps a selected item.
			listbox_basket.SelectedIndex = -1;
		}

		private void checkbox_save_2d_spectrum_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			bool saveEnabled = checkbox_save_2d_spectrum.IsChecked.Value;
			// Parameters are written, saved and the status reset only on an actual change of the
			// flag.
			if(ExtractionParameters.Record2dSpectrum != saveEnabled)
			{
				ExtractionParameters.Record2dSpectrum = saveEnabled;
				ParamsUpdated(sender, e);
			}
		}
	}
}
