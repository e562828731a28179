/*
 * Lets the user step through the images of one basket for a single processing step, showing the
 * source file and the result file for the current index and letting them be computed or displayed.
 * SetContext stores the observation context and navigator parameters, then Refresh resolves both
 * file paths from the basket, the step enums and the optional order, and paints the two labels,
 * colouring expected but absent files light coral. Each resolved FileInfo is kept as its label's
 * DataContext, which the click and menu handlers read back to open the file in the embedded 2D or
 * 1D viewer or in the FIT viewer window. Index changes are clamped, written back to the UI context
 * and followed by a Refresh and a data-changed notification, while the compute buttons only raise
 * events carrying the basket id.
 */
using MilaVio.Common.Log;
using MilaVio.Observation.Common;
using MilaVio.Common.Tools;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Observation.Basket;
using System.IO;
using MilaVio.Common.Context;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Common
{
	/// <summary>
	/// Interaction logic for UserControl_NavigateBasketProcess.xaml
	/// </summary>
	public partial class UserControl_NavigateBasketProcess : UserControl, IUiObsCommons
	{
		/// <summary>
		/// Created once in the constructor with the accessibility callback; the Commons setter
		/// never replaces this instance, it only updates its Viewer.
		/// </summary>
		private UcCommons m_commons;
		public event BasketImageEventHandler ComputeClicked;
		public event BasketImageEventHandler ComputeAllClicked;
		public event EventHandler DisplaySourceFile;
		public event EventHandler DisplayResultFile;

		public UcCommons Commons
		{
			get
			{
				return m_commons;
			}
			set
			{
                // Only the Viewer of the assigned object is copied into the existing m_commons;
                // every other member of the assigned value is ignored.
                m_commons.Viewer = value.Viewer;
			}
		}

		/// <summary>
		/// Starts as an empty basket with unknown steps so the control has an object before any
		/// context arrives; SetContext replaces it and sets it to null when given an object of
		/// another type.
		/// </summary>
		private UiContextParams_BasketNavigator ContextParamsNavigator { get; set; }

		public int INDEX
		{
			get
			{
				// The index is not stored in the control: each access reads it from the UI context
				// by basket id, so it follows SetBasketImageIndex calls made anywhere else.
				return Commons.UiContext.GetBasketImageIndex(ContextParamsNavigator.Basket.Header.Id);
			}
		}

        /// <summary>
        /// Defaults come from the shared running context, so every instance targets the same 2D and
        /// 1D workshop viewers unless reassigned.
        /// </summary>
        public UserControl_WorkshopImage Viewer2D { get; set; } = RallazoRunningContext.Instance.IMAGE_WS_2D;
        public UserControl_WorkshopProfil Viewer1D { get; set; } = RallazoRunningContext.Instance.IMAGE_DP_1D;

        /// <summary>
        /// Shows the tools of the 2D/1D viewer when displaying source file results
        /// </summary>
        public bool ShowUiTools_Source { get; set; } = true;
        /// <summary>
        /// Shows the tools of the 2D/1D viewer when displaying target file results
        /// </summary>
        public bool ShowUiTools_Target { get; set; } = true;
        
		public UserControl_NavigateBasketProcess()
		{
			m_commons = new UcCommons(OnObservationAccessibilityChanged);
			ContextParamsNavigator = new UiContextParams_BasketNavigator(new Basket.RallazoBasket(), ERallazoProcessStep.unknown, false, ERallazoProcessStep.unknown, false);
			InitializeComponent();
			// LoadString has to follow InitializeComponent because it writes to the buttons,
			// labels and menus that the XAML creates.
			LoadString();
        }

        /// <summary>
        /// Initializes the UI strings
        /// </summary>
        private void LoadString()
		{
			//msg computing all images
			button_computeSerie.Content = RallazoStrings.UC_NavigateBasketProcess_buttonComputeAll;
			//msg compute
			button_compute.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
			//msg header
			label_header.Content = RallazoStrings.UC_NavigateBasketProcess_labelHeader;
			//msg result
			label_labelResult.Content = RallazoStrings.UC_NavigateBasketProcess_labelResult;

            menu_viewSource.Header = RallazoStrings.Menu_viewHeader;
            menu_addSourceToViewer.Header = RallazoStrings.Menu_AddCurveToViewer;

            menu_viewResult.Header = RallazoStrings.Menu_viewHeader;
            menu_addResultToViewer.Header = RallazoStrings.Menu_AddCurveToViewer;
		}

		//dual::from interface IUiObsCommons
		public void SetContext(UiContext_Observation context, object paramsNavigator)
		{
			try
			{
				// The context is stored before the parameters are checked, so even when Refresh is
				// skipped later reads of Commons.UiContext see the new context.
				Commons.UiContext = context;
				ContextParamsNavigator = paramsNavigator as UiContextParams_BasketNavigator;
				if (ContextParamsNavigator == null)
					return;
				if (ContextParamsNavigator.Basket == null)
					return;
				Refresh();
			}
			catch (Exception e)
			{
				// Exceptions from Refresh are logged and swallowed, so the labels may be left
				// partly updated.
				RallazoLogger.LogError("UserControl_NavigateBasketProcess::SetSource: " + e.Message);
			}
		}

		/// <summary>
		/// Refreshes the user control
		/// </summary>
		public void Refresh()
		{
			label_header.Content = ContextParamsNavigator.Basket.Header.Name;
			// The maximum is Count - 1, so an empty basket gives -1 to the index control.
			uc_index.MAXIMUM = ContextParamsNavigator.Basket.Count - 1;
			uc_index.INDEX = INDEX;

			ERallazoStatus result_status = ERallazoStatus.Unknown;
			RallazoObservation obs = Commons.UiContext.Observation;

            // With no observation both labels are cleared and marked missing, and the menu
            // visibility keeps its previous state.
            if (obs == null)
            {
                SetSourceName(null, true);
                SetResultName(null, true);
                return;
            }
            else
                result_status = Commons.UiContext.Observation.Process.GetStatus(ContextParamsNavigator.StepResult);

            // The add-to-viewer entries only appear when the matching file is flagged as a
            // spectrum.
            menu_addSourceToViewer.Visibility = ContextParamsNavigator.IsSourceSpectrum ? Visibility.Visible : Visibility.Collapsed;
            menu_addResultToViewer.Visibility = ContextParamsNavigator.IsResultSpectrum ? Visibility.Visible : Visibility.Collapsed;


            // -1 stands for no order and is what GetFilename receives when the source step has no
            // order.
            int order = -1;

            if (ContextParamsNavigator.HasOrder_Source)
            {
                order = Commons.UiContext.Order.Order;
            }
            FileInfo source;
			// The source is only resolved for an in-range index; otherwise the label is cleared
			// without the missing colour.
			if (INDEX < ContextParamsNavigator.Basket.Count && INDEX >= 0)
			{
                // For none and global the source is the raw basket entry joined to the session
                // folder with a backslash; any other step asks the process for the file of that
                // step, image and order.
                if (ContextParamsNavigator.StepSource == ERallazoProcessStep.none || ContextParamsNavigator.StepSource == ERallazoProcessStep.global)
				{
					source = new FileInfo(string.Format(@"{0}\{1}", RallazoRunningContext.Instance.Session.Folder, ContextParamsNavigator.Basket[INDEX]));
				}
				else
				{
                    source = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(ContextParamsNavigator.Basket.Header.Id, ContextParamsNavigator.StepSource, INDEX, order));
				}
				if (source.Exists)
				{
					SetSourceName(source, false);
				}
				else
				{
					// A source that does not exist is flagged missing only when the result step
					// has a known status; with Unknown status the label is just left empty.
					SetSourceName(null, result_status != ERallazoStatus.Unknown ? true : false);
				}
			}
			else
			{
				SetSourceName(null, false);
			}


			// order is set again for the result so a source order cannot carry over into a result
			// step that has none.
			if (ContextParamsNavigator.HasOrder_Result)
			{
				order = Commons.UiContext.Order.Order;
			}
			else
			{
				order = -1;
			}
            // master and stack yield one file for the whole basket, so -1 is passed instead of the
            // current image index.
            FileInfo result = ((ContextParamsNavigator.StepResult == ERallazoProcessStep.master || ContextParamsNavigator.StepResult == ERallazoProcessStep.stack))
                ? new FileInfo(Commons.UiContext.Observation.Process.GetFilename(ContextParamsNavigator.Basket.Header.Id, ContextParamsNavigator.StepResult, -1, order))
                : new FileInfo(Commons.UiContext.Observation.Process.GetFilename(ContextParamsNavigator.Basket.Header.Id, ContextParamsNavigator.StepResult, INDEX, order));

            if (result.Exists)
			{
				SetResultName(result, false);
			}
			else
			{
				// The result counts as missing only for a non-negative index and a known status;
				// for example INDEX 2 with status Unknown gives an empty label with the normal
				// background.
				bool missing = (INDEX < 0) ? false : true;
				if (missing == true && result_status == ERallazoStatus.Unknown)
					missing = false;
				SetResultName(null, missing);
			}
		}
        
		private void SetSourceName(FileInfo file_info, bool missing)
		{
			// Before XAML initialisation has completed, the call does nothing.
			if (this.IsInitialized)
			{
				// The DataContext holds the FileInfo or null, and it is the value that the click
				// and menu handlers later read back.
				label_Source.DataContext = file_info;

                string name = file_info != null ? file_info.Name : "";
				label_Source.Content = RallazoUiTools.TxtToLabel(name);
				
                label_Source.ToolTip = string.Format(RallazoStrings.DblClicToDisplay, name);
				// A label that is not missing copies the header background, which undoes an
				// earlier coral state.
				if (missing)
					label_Source.Background = Brushes.LightCoral;
				else
					label_Source.Background = label_header.Background;
			}
		}
        
		private void SetResultName(FileInfo file_info, bool missing)
		{
			if (this.IsInitialized)
			{
				label_Result.DataContext = file_info;

				string name = file_info != null ? file_info.Name : "";
				label_Result.Content = RallazoUiTools.TxtToLabel(name);
				label_Result.ToolTip = string.Format(RallazoStrings.DblClicToDisplay, file_info);
				if (missing)
					label_Result.Background = Brushes.LightCoral;
				else
					label_Result.Background = label_header.Background;
			}
		}

		/// <summary>
		/// Event triggered when the user changes the image index
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void OnIndexChanged(object sender, IndexChangedEventArgs args)
		{
			try
			{
				// The index is clamped into 0..Count-1 and the clamped value is written back into
				// args; for example with 5 images, -1 becomes 0 and 7 becomes 4.
				if (ContextParamsNavigator.Basket == null)
					return;

				//Bounds the index
				if (args.Index < 0)
					args.Index = 0;
				else if (args.Index >= ContextParamsNavigator.Basket.Count)
					args.Index = ContextParamsNavigator.Basket.Count - 1;

				//Reflect index in the observation
				Commons.UiContext.SetBasketImageIndex(ContextParamsNavigator.Basket.Header.Id, args.Index);

				//Refresh the user control
				Refresh();
				// Refresh runs first so the labels already show the new image when listeners are
				// notified.
				Commons.NotifyDataChanged(null);
			}
			catch (Exception e)
			{
				RallazoLogger.LogError("UI Navigation error: " + e.Message, LogLevel.Basic, false);
			}
		}

		/// <summary>
		/// Event trigerred when the accessibility of the observation changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
		{
		}

		/// <summary>
		/// Compute clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void button_computeSerie_Click(object sender, RoutedEventArgs e)
		{
			// Only the basket id is sent, with no image index, whereas button_compute also passes
			// INDEX.
			if (ComputeAllClicked != null)
				ComputeAllClicked(this, new BasketImageEventArgs(ContextParamsNavigator.Basket.Header.Id));
		}

		/// <summary>
		/// Compute step on the current basket image
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void button_compute_Click(object sender, RoutedEventArgs e)
		{
			if (ComputeClicked != null)
				ComputeClicked(this, new BasketImageEventArgs(ContextParamsNavigator.Basket.Header.Id, INDEX));
		}

		/// <summary>
		/// Displays the file appropriately according to its form
		/// </summary>
		/// <param name="file_info"></param>
		/// <returns></returns>
        private bool ShowFile(FileInfo file_info, bool showUiTools)
		{
			try
			{
				// Returns true only when the file exists, loads as an image and a viewer is set,
				// and the click handlers raise their Display events only on true.
				if (file_info == null || !file_info.Exists) return false;
                //Open the file as an RallazoImageAcq if it is a .fits/.fit file
                RallazoImageAcq imageSource;
                if (!RallazoImageLibrary.Instance.GetImage(file_info.FullName, out imageSource))
					return false;

				RallazoObservation obs = Commons.UiContext.Observation;
                //Add it to the viewer
                if (Commons.Viewer != null)
				{
					// A height above 1 is shown as a 2D frame, while a single-row image is treated
					// as a spectrum and loaded again as RallazoImageProcess for the profile
					// viewer.
					if (imageSource.Height > 1)
                    {
                        // GetClientTitle returns a format string that is filled with the
                        // observation name and the file name.
                        Commons.Viewer.SetContent(Viewer2D, String.Format(GetClientTitle(), obs.Name, file_info.Name));
						Viewer2D.SetCurrentImage(imageSource);
                        Viewer2D.SetContext(obs, showUiTools);
					}
					else
					{
						RallazoImageProcess image;
						RallazoImageLibrary.Instance.GetImage(file_info.FullName, out image);
						Commons.Viewer.SetContent(Viewer1D, String.Format(GetClientTitle(), obs.Name, file_info.Name));
						// Existing curves are removed so the 1D viewer holds only this spectrum,
						// and the ADU unit follows the observation's KeepRawAduLevel setting.
						Viewer1D.RemoveAll();
						Viewer1D.AddSpectrum(image, 0, file_info.Name, obs.Process.Params.KeepRawAduLevel ? EAduUnit.RawADU : EAduUnit.NormalizedADU, true);
					}
					return true;
				}
			}
			catch (Exception e)
			{
				RallazoLogger.LogInfo("Displaying file failure : " + e.Message, LogLevel.Basic, true);
			}
			return false;
		}
        
		private string GetClientTitle()
		{
			// The title depends on the result step even when a source file is displayed; any step
			// not listed falls back to the bare name pattern.
			switch (ContextParamsNavigator.StepResult)
			{
				case ERallazoProcessStep.master: return RallazoStrings.FreeDesk_Master;
				case ERallazoProcessStep.preprocess: return RallazoStrings.FreeDesk_PreProcess;
				case ERallazoProcessStep.CMOS: return RallazoStrings.FreeDesk_CMOS;
				case ERallazoProcessStep.ordersSeparation: return RallazoStrings.FreeDesk_Separation;
				case ERallazoProcessStep.extraction: return RallazoStrings.FreeDesk_Extraction;
				case ERallazoProcessStep.geometry: return RallazoStrings.FreeDesk_Geometry;
				case ERallazoProcessStep.geometryEchelle: return RallazoStrings.FreeDesk_Geometry;
				case ERallazoProcessStep.calibX: return RallazoStrings.FreeDesk_CalibrationX;
				case ERallazoProcessStep.echelleCalibX: return RallazoStrings.FreeDesk_CalibrationX;
				case ERallazoProcessStep.calibIR: return RallazoStrings.FreeDesk_IR;
				case ERallazoProcessStep.registration: return RallazoStrings.FreeDesk_Registration;
				case ERallazoProcessStep.Scale: return RallazoStrings.FreeDesk_Scale;
				case ERallazoProcessStep.Crop: return RallazoStrings.FreeDesk_Crop;
				case ERallazoProcessStep.blaze: return RallazoStrings.FreeDesk_Blaze;
				case ERallazoProcessStep.stack: return RallazoStrings.FreeDesk_Stack;
				default: return "{0} {1}";
			}
		}

		private void label_Source_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			FileInfo info = GetSelectedFile_Source();
			// DisplaySourceFile is raised with the FileInfo as sender, and only after the file was
			// actually shown.
			if (ShowFile(info, ShowUiTools_Source) && DisplaySourceFile != null)
				DisplaySourceFile(info, EventArgs.Empty);
		}

		private void label_Result_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The result file comes straight from the label's DataContext; a null or non-FileInfo
			// value makes ShowFile return false.
			if (ShowFile(label_Result.DataContext as FileInfo, ShowUiTools_Target) && DisplayResultFile != null)
				DisplayResultFile(label_Result.DataContext, EventArgs.Empty);
		}

        /// <summary>
        /// Gets the fileinfo of the source
        /// </summary>
        /// <returns></returns>
		public FileInfo GetSelectedFile_Source()
		{
			return label_Source.DataContext as FileInfo;
		}
        
		public void SetComputeAllVisibility(bool visible)
		{
			button_computeSerie.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		public void SetButtonEnabledStates(bool enabled)
		{
			// Both compute buttons always share one enabled state.
			button_computeSerie.IsEnabled = button_compute.IsEnabled = enabled;
		}

		private void menu_viewSource_Click(object sender, RoutedEventArgs e)
		{
			FileInfo info = GetSelectedFile_Source();
			if (info == null) return;

			// The menus open the separate FIT viewer window rather than the embedded viewers, and
			// they do nothing when no file was resolved.
			RallazoRunningContext.Instance.WinFitViewer.Show(info.FullName);
		}

		private void menu_addToViewer_Click(object sender, RoutedEventArgs e)
		{
			FileInfo info = GetSelectedFile_Source();
			if (info == null) return;

			RallazoRunningContext.Instance.WinFitViewer.AddSpectrum(info.FullName);
		}

		private void menu_viewResult_Click(object sender, RoutedEventArgs e)
		{
			FileInfo info = label_Result.DataContext as FileInfo;
			if (info == null) return;

			RallazoRunningContext.Instance.WinFitViewer.Show(info.FullName);
		}

		private void menu_addResultToViewer_Click(object sender, RoutedEventArgs e)
		{
			FileInfo info = label_Result.DataContext as FileInfo;
			if (info == null) return;

			RallazoRunningContext.Instance.WinFitViewer.AddSpectrum(info.FullName);
		}

		private void ContextMenuSource_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
		}

		private void ContextMenuResult_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
		}
	}
}
