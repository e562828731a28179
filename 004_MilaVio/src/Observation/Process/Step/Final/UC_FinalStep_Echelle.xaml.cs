/*
 * Drives the final processing step of an observation. Refresh derives the crop-step and final-step
 * file names for the main object basket, passes them to uc_basketMain, and for eShel processes
 * also shows the merge option and merged file name. The compute button calls StartProcess and then
 * runs ProcessStep on a BackgroundWorker, with EndProcess in a finally block. Completion is
 * marshalled to the UI thread, where an image is picked and drawn in a shared profile viewer with
 * Balmer lines. SetContext must supply Commons.UiContext before Refresh or compute can use it.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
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
using MilaVio.Observation.Process.Step;
using MilaVio.Observation.Process.Step.CalibY.ResponseBuilder;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum;
using MilaVio.Spectrum.Lines;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MilaVio.Observation.Process.Step.Final
{
	/// <summary>
	/// Logique d'interaction pour UC_FinalStep_Echelle.xaml.
	/// </summary>
	public partial class UC_FinalStep_Echelle : UserControl, IUiObsCommons
	{
		#region Properties
		/// <summary>
		/// Created in the constructor with the accessibility callback; the Commons setter copies
		/// only the Viewer into it and keeps this instance.
		/// </summary>
		private UcCommons m_commons;
		public UcCommons Commons
		{
			get 			            { return m_commons; }
			set
			{
				m_commons.Viewer		= value.Viewer;
				uc_basketMain.ClientFrame = value.Viewer;
			}
		}

		/// <summary>
		/// One viewer reused for every compute result, so each finished run replaces the curve
		/// under the source_result id.
		/// </summary>
		private UserControl_WorkshopProfil ucProfil						= new UserControl_WorkshopProfil();
		#endregion

		#region ctor
		public UC_FinalStep_Echelle()
		{
			// Built before InitializeComponent so that Commons already exists when XAML-triggered
			// handlers run.
			m_commons 					= new UcCommons(new AccessEventHandler(OnObservationAccessibilityChanged));
			InitializeComponent();
			uc_basketMain.Background	= listbox_basket.Background;
			uc_basketMain.TargetImageDisplayed     += OnDisplayTarget;

			LoadStrings();
		} // ctor

		private void LoadStrings()
		{
			checkbox_merging.Content			= MilaVio.Resources.Localization.RallazoStrings.ProcessStep_MergeSpectra;
			label_merge_file.Content			= RallazoStrings.ChartSpectrumParams_Export_Filename;
			menu_view_merged_spectrum.Header	= RallazoStrings.Menu_viewHeader;
			menu_add_merged_spectrum.Header		= RallazoStrings.Menu_AddCurveToViewer;
		} // LoadStrings()

		private void NotifyStatusChanged()
		{
			// Same save-and-notify sequence as checkbox_merging_Click, except that the status
			// reset starts at Crop instead of echelleFinal.
			Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset	(ERallazoProcessStep.Crop);
			Commons.UiContext.Observation.Save								();
			Commons.NotifyDataChanged										(null);
		} // NotifyStatusChanged()
		#endregion

		#region 
		private void OnDisplayTarget(object sender, EventArgs args)
		{
		} // OnDisplayTarget()

		public override string ToString()
		{
			return RallazoStrings.UC_Process_HeaderFinal;
		} // ToString()
		#endregion


		public void SetContext(UiContext_Observation context, object paramsCrop)
		{
			Commons.UiContext						= context;

			Refresh									();
		} // SetContext()

		public void Refresh()
		{
			RallazoBasket basket						= Commons.UiContext.Observation?.Baskets.GetBasket_MainObject();
			if (basket is null) return;
			// Returns early when there is no observation or main basket, or before the XAML is
			// ready; UserControl_Loaded calls Refresh again later.
			if (!IsInitialized) return;

			RallazoObservation observation				= Commons.UiContext.Observation;

			ObsProcess_eShel process				= observation.Process as ObsProcess_eShel;
			ProcessResults_Echelle results			= process?.Results as ProcessResults_Echelle;

			FileInfo fiPreviousStep;
			FileInfo fiRootName;
			// Echelle names carry the currently selected order, for example order 34, while other
			// processes pass -1 for the order.
			if (observation.Process.ProcessIdentifier.IsEchelle())
			{
				fiPreviousStep						= new FileInfo(observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.Crop			, -1, Commons.UiContext.Order.Order));
				fiRootName							= new FileInfo(observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.echelleFinal	, -1, Commons.UiContext.Order.Order));
			}
			else
			{
				fiPreviousStep						= new FileInfo(observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.Crop			, -1, -1));
				fiRootName							= new FileInfo(observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.echelleFinal	, -1, -1));
			}

			uc_basketMain.SetSource(Commons.UiContext.Observation,
									basket.Header.Name, fiPreviousStep, /*PreviousStepOk*/true, 
														fiRootName	  ,	/*RootNameAccess*/true,
								    ERallazoProcessStep.echelleFinal);
			// Only echelle processes have the merge option.
			if (process is null) return;

			ProcessStepParams_Final_Echelle parameters
													= process.ParamsEshel.Final;

			checkbox_merging.IsChecked				= parameters.Merge;
			label_merge_file.IsEnabled				= label_merging_filename.IsEnabled
													= parameters.Merge;

			// Uses the order-independent (-1) final name; the label is updated only when that file
			// exists, otherwise it keeps its previous text.
			FileInfo merged							= new FileInfo(observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.echelleFinal, -1, -1));
			if (merged.Exists)
			{
				label_merging_filename.Content		= merged.Name.TxtToLabel();
			}
		} // Refresh()
		#region Update interface
		public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
		{
			// BeginInvoke runs the enable change on the UI thread, whatever thread raised the
			// accessibility event.
			if (IsInitialized)
				Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					new Action (() =>
					{
						uc_basketMain.IsEnabled		= args.Accessible;
					})
				);
		} // OnObservationAccessibilityChanged()
		#endregion
		#region Compute stuff
		private void uc_basketMain_ComputeClicked(object sender, EventArgs e)
		{
			if (Commons.UiContext.Observation == null) return;
			ObsProcess process						= Commons.UiContext.Observation.GetComputeProcess();
			// If StartProcess refuses, no worker is created; once it succeeds, the finally block
			// in Compute pairs it with EndProcess.
			if (!process.StartProcess()) return;

			BackgroundWorker backgroundWorker		= new BackgroundWorker();
			backgroundWorker.DoWork					+= Compute;
			backgroundWorker.RunWorkerCompleted		+= ProcessFinished;
			backgroundWorker.RunWorkerAsync			(process);
		}

		public void Compute(object sender, DoWorkEventArgs e)
		{
			// Worker threads do not inherit the UI culture, so the configured language is set here
			// for any text formatted during processing.
			Thread.CurrentThread.CurrentCulture		= Thread.CurrentThread.CurrentUICulture
													= RallazoConfig.INSTANCE.Language;
			ObsProcess process						= (ObsProcess)e.Argument;
			ProcessExecContext context;
			if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
			{
				ProcessResults_Echelle results		= Commons.UiContext.Observation.Process.Results as ProcessResults_Echelle;

				// Echelle runs get a context bound to the object image id with OrderAll set; the
				// nominal branch below builds the context from the step alone.
				BasketImageId basketImageId			= BasketImageId.GetId(EnumRallazoImageClass.Object, 1,-1);

				context								= ProcessExecContext.GetContext(ERallazoProcessStep.echelleFinal, basketImageId);

				context.Order.OrderAll				= true;
			}
			else // nominal final
			{
				context								= ProcessExecContext.GetContext(ERallazoProcessStep.echelleFinal);
			}
			// EndProcess always runs; if ProcessStep throws, the worker reports the exception
			// instead of a result.
			try
			{
				e.Result							= process.ProcessStep(context);
			}
			finally
			{
				process.EndProcess();
			}
		} // Compute()

		/// <summary>
		/// Completion is handed back to the dispatcher before touching controls; e.Result is
		/// only read when Compute ran to the end.
		/// </summary>
		public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal,
								   new Action(() =>
								   {
									   if (e.Error != null)
										   RallazoLogger.LogError($"UC_FinalStep_Echelle::ProcessFinished : {e.Error.Message}", LogLevel.Basic, false);
									   // e.Result is cast to bool, so ProcessStep is expected to
									   // return a bool; after an error the result is treated as
									   // false.
									   ProcessFinished(e.Error == null && (bool)e.Result);
								   })
			);
		} // ProcessFinished()

		private void ProcessFinished(bool p_result)
		{
			// A failed or errored run displays nothing.
			if (!p_result) return;

			string title							= string.Format(RallazoStrings.FreeDesk_Final, Commons.UiContext.Observation.Name);

			RallazoImageProcess image					= null;
			switch (Commons.UiContext.Observation.Process.ProcessIdentifier.Type)
				{
				case ERallazoProcessType.Alpy600:
					{
						ProcessResults_Alpy600 results	= (Commons.UiContext.Observation.Process.Results as ProcessResults_Alpy600);
						image							= results.SpectrumObject;
						break;
					}
				case ERallazoProcessType.eShel:
				case ERallazoProcessType.Whoppshel:
				{
					ProcessParams_Echelle processParams = Commons.UiContext.Observation.Process.Params as ProcessParams_Echelle;
					image							= new RallazoImageProcess();
					// The merged spectrum is used when Merge is set, a final file name is found
					// and it loads. Otherwise the current order's Object1 spectrum is used, and if
					// that order is absent the empty new image is what gets drawn.
					if ((processParams.Final.Merge) 
						&& Commons.UiContext.Observation.Process.GetFinalFilename(-1, out FileInfo merged)
						&& (image.Load(merged.FullName, true)))
						break;

					ProcessResults_Echelle results	= Commons.UiContext.Observation.Process.Results as ProcessResults_Echelle;
					if (results.DicBasketOrderSpectrum[BasketId.Object1].ContainsKey(Commons.UiContext.Order.Order))
					{
						image						= results.DicBasketOrderSpectrum[BasketId.Object1][Commons.UiContext.Order.Order];
						break;
					}
					break;
				}
				default:
					{
						RallazoLogger.LogError($"UC_FinalStep_Echelle::ProcessFinished : wrong process type", LogLevel.Basic, false);
						break;
					}
			}

			// KeepRawAduLevel selects Raw units; otherwise ScaleInvert.
			ucProfil.SetCurve((int)ESpectrumId.source_result,
							  image,
							  title,
							  0,
							  Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Raw : EAduUnit.ScaleInvert);
			Commons.Viewer.SetContent		(ucProfil, title);

			LinesBalmer.DisplayBalmerLines(ucProfil);
		} // ProcessFinished()
		#endregion

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			Refresh							();
		} // UserControl_Loaded()


		private void label_merging_file_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A fresh viewer on each double-click, so earlier overlays do not pile up.
			uc_basketMain.Viewer1D			= new UserControl_WorkshopProfil();
			string filename					= (label_merging_filename.Content as string).LabelToTxt();
			// A bare file name is resolved against the current session folder; the file is
			// displayed only if it exists.
			if (!filename.Contains("\\"))	filename	= RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + filename;
			if (File.Exists(filename))		uc_basketMain.DisplayFile(new FileInfo(filename), true, RallazoSpectrumDefines.RallazoProfilTypeKey.Splice);

			LinesBalmer.DisplayBalmerLines(uc_basketMain.Viewer1D);

			ProcessResults_Echelle results	= Commons.UiContext.Observation.Process.Results as ProcessResults_Echelle;

			// Guard needed because the indexer below would throw when Object1 has no order
			// spectra.
			if (results.DicBasketOrderSpectrum.ContainsKey(BasketId.Object1))
				foreach (int order in results.DicBasketOrderSpectrum[BasketId.Object1].Keys)
				{
					// Only even orders are overlaid; orders 31 to 35 give columns for 32 and 34.
					if (order % 2 == 0)
						Window_ResponseTool_eShel.DisplayOrderColumn(order, results.DicBasketOrderSpectrum[BasketId.Object1][order],
																	 true,
																	 uc_basketMain.Viewer1D);
				} // foreach
		} // label_merging_file_MouseDoubleClick()

		private void checkbox_merging_Click(object sender, RoutedEventArgs e)
		{
			// An indeterminate checkbox counts as unchecked.
			bool merge						= checkbox_merging.IsChecked ?? false;
			label_merge_file.IsEnabled		= label_merging_filename.IsEnabled
											= merge;

			ProcessStepParams_Final_Echelle parameters
											= ((ObsProcess_eShel)Commons.UiContext.Observation.Process).ParamsEshel.Final;
			// Acting only on a real change keeps a click that leaves the state as it was from
			// invalidating the final step and saving again.
			if (parameters.Merge			!= merge)
			{
				parameters.Merge			= merge;
				Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.echelleFinal);
				Commons.UiContext.Observation.Save();
				Commons.NotifyDataChanged (null);
			}

		} // checkbox_merging_Click()

		private void menu_view_merged_spectrum_Click(object sender, RoutedEventArgs e)
		{
			string filename					= (label_merging_filename.Content as string).LabelToTxt();
			// Same path resolution as the double-click handler, but the viewer is handed the path
			// without checking that the file exists.
			if (!filename.Contains("\\"))	filename	= RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + filename;
			RallazoRunningContext.Instance.WinFitViewer.Show(filename);
		} // menu_view_merged_spectrum_Click()

		private void menu_add_merged_spectrum_Click(object sender, RoutedEventArgs e)
		{
			string filename					= (label_merging_filename.Content as string).LabelToTxt();
			if (!filename.Contains("\\"))	filename	= RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + filename;
			RallazoRunningContext.Instance.WinFitViewer.AddSpectrum(filename);
		} // menu_add_merged_spectrum_Click()
	}
}
