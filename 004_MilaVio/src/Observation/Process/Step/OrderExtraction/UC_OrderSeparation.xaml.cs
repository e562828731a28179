/*
 * WPF panel for the orders-separation step of an echelle process. It drives three basket
 * navigators (main object, calibration, flat): SetContext wires them to shared 2D and 1D viewers
 * and their sources, Refresh reloads them, and the compute handlers run ProcessStep on a
 * BackgroundWorker. The fields m_runBasketClass and m_runImgIndex carry the clicked basket class
 * and image index from the click into Compute and then into ProcessFinished. On success,
 * ProcessFinished refreshes the matching navigator and shows the extraction result in the viewer.
 * SetContext and Refresh stop early unless the observation's process is an ObsProcess_eShel.
 */
using MilaVio.Common;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step;
using MilaVio.Observation.Process.Step.Extraction;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Step.OrderExtraction
{
	public partial class UC_OrderSeparation : UserControl, MilaVio.Observation.Common.IUiObsCommons
	{
		#region Attributes

		/// <summary>
		/// Shared UI context and viewer, created in the constructor with
		/// OnObservationAccessibilityChanged as its access-change callback.
		/// </summary>
		private MilaVio.Observation.Common.UcCommons m_commons;

		/// <summary>
		/// Basket class of the current run. It is written by button_compute_Click only after
		/// StartProcess succeeds, then read by Compute and ProcessFinished.
		/// </summary>
		private EnumRallazoImageClass m_runBasketClass;

		/// <summary>
		/// Image index of the current run. The compute-all handlers and the flat handler pass -1.
		/// </summary>
		private int m_runImgIndex = -1;



		/// <summary>
		/// Stored once so that the same delegate can be handed to the edit area in
		/// button_params_Click.
		/// </summary>
		private System.EventHandler m_ehParamsUpdated;

		private System.EventHandler m_ehRefreshUI;

		/// <summary>
		/// Navigator whose selected source file button_params_Click opens. SetContext sets it to
		/// the main navigator, and it follows whichever of main or calibration last raised
		/// DataChanged.
		/// </summary>
		private UserControl_NavigateBasketProcess m_lastBasketUC;

		private UserControl_WorkshopImage m_ucWsEditArea = new UserControl_WorkshopImage();
		#endregion // class membres

		#region Properties interface

		/// <summary>
		/// Setting this pushes the new viewer into the commons and into the flat navigator's frame,
		/// and hands the whole value to the main and calibration navigators.
		/// </summary>
		public MilaVio.Observation.Common.UcCommons Commons
		{
			get => m_commons;
			set
			{
				this.m_commons.Viewer = uc_basketFlat.ClientFrame = value.Viewer;
				this.uc_basketMain.Commons = this.uc_basketCali.Commons = value;
			}
		}
		#endregion // Properties interface

		#region Properties data

		/// <summary>
		/// Null when there is no observation or its process is not an ObsProcess_eShel; SetContext
		/// and Refresh return early in that case.
		/// </summary>
		private ObsProcess_eShel ProcessEchelle { get { return this.Commons.UiContext.Observation?.Process as ObsProcess_eShel; } }

		MilaVio.Observation.Process.Results.ProcessResults_Echelle ResultsEchelle { get { return ProcessEchelle?.ResultsEshel; } }

		//dans les 2 propert. ci-dessous, forçage du ParamEchelle en "Get accessor property"
		MilaVio.Observation.Process.Params.ProcessParams_Echelle ParamEchelle { get { return ProcessEchelle?.ParamsEshel; } }

		/// <summary>
		/// Null whenever ProcessEchelle or its echelle results are null, through the
		/// null-propagating chain above.
		/// </summary>
		ProcessStepResults_Orders ResultsOrderDetection { get { return ResultsEchelle != null ? ResultsEchelle.Orders : null; } }
        #endregion // Properties data
        /// <summary>
        /// Shared by all three navigators once SetContext assigns them, so each one displays into
        /// the same 2D and 1D viewers.
        /// </summary>
        private UserControl_WorkshopImage m_viewer2d = new UserControl_WorkshopImage();
        private UserControl_WorkshopProfil m_viewer1d = new UserControl_WorkshopProfil();
        #region Class functions

        /// <summary>
        /// The handlers are built before InitializeComponent, while the navigator settings and
        /// subscriptions come after it, because the named XAML controls exist only once it has run.
        /// </summary>
        public UC_OrderSeparation()
		{
			this.m_commons = new MilaVio.Observation.Common.UcCommons(OnObservationAccessibilityChanged);
			
			m_ehParamsUpdated = new System.EventHandler(ParamsUpdated);
			m_ehRefreshUI = new System.EventHandler(OnRefreshUIRequested);

			this.InitializeComponent();

			// All three navigators show their source tools and hide their target tools.
			this.uc_basketMain.ShowUiTools_Source = this.uc_basketCali.ShowUiTools_Source = this.uc_basketFlat.ShowUiTools_Source = true;
			this.uc_basketMain.ShowUiTools_Target = this.uc_basketCali.ShowUiTools_Target = this.uc_basketFlat.ShowUiTools_Target = false;
			this.LoadStrings();


			this.uc_basketMain.Commons.DataChanged += new EventHandler(this.uc_basketMain_IndexChanged);
			this.uc_basketCali.Commons.DataChanged += new EventHandler(this.uc_basketCali_IndexChanged);
			this.uc_basketFlat.Background = this.listbox_basket.Background;
			this.uc_basketFlat.DisplayImage += new EventHandler<UC_ProcessSource2Result.DisplayImageEventArgs>(OnDisplayImage);
		}
        private void OnDisplayImage(object sender, UC_ProcessSource2Result.DisplayImageEventArgs args)
        {
        }
        private void LoadStrings()
		{
		}

		private void NotifyStatusChanged()
		{
			this.Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.extraction);
			this.Commons.UiContext.Observation.Save();
			this.Commons.NotifyDataChanged(null);
		}

		public override string ToString() { return MilaVio.Resources.Localization.RallazoStrings.UC_Process_HeaderSeparation; }

		#endregion // Function

		#region Events

		/// <summary>
		/// Loading the control triggers a full Refresh, which returns early if no echelle process
		/// is set yet.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.Refresh();
		}
		#endregion // Events

		#region Implements IUiObsCommons
		public void SetContext(MilaVio.Observation.Common.UiContext_Observation context, object paramsAlpy)
		{
			// The context is stored before the checks, so ProcessEchelle reads the new
			// observation.
			this.Commons.UiContext = context;

			if (ProcessEchelle == null)
				return;

			if (this.Commons.UiContext.Observation == null)
				return;

			// All three navigators share this control's two viewers.
			this.uc_basketFlat.Viewer2D = uc_basketCali.Viewer2D = uc_basketMain.Viewer2D = m_viewer2d;
            this.uc_basketFlat.Viewer1D = uc_basketCali.Viewer1D = uc_basketMain.Viewer1D = m_viewer1d;

            // On CMOS the previous step is CMOS, otherwise preprocess. The same rule is used for
            // the calibration basket on the next line.
            this.uc_basketMain.SetContext(this.Commons.UiContext, new UiContextParams_BasketNavigator(this.Commons.UiContext.Observation.Baskets.GetBasket_MainObject(), ERallazoProcessStep.ordersSeparation, true, false, (ProcessEchelle.IsCMOS) ? ERallazoProcessStep.CMOS : ERallazoProcessStep.preprocess, false, false));
			this.uc_basketCali.SetContext(this.Commons.UiContext, new UiContextParams_BasketNavigator(this.Commons.UiContext.Observation.Baskets.GetBasket_CalibObject(), ERallazoProcessStep.ordersSeparation, true, false, (ProcessEchelle.IsCMOS) ? ERallazoProcessStep.CMOS : ERallazoProcessStep.preprocess, false, false));

			// Only the first flat basket is used; GetBaskets_Flat must return at least one, or the
			// indexing throws.
			BasketHeader backetRef = this.Commons.UiContext.Observation.Baskets.GetBaskets_Flat()[0].Header;
			// For the flat navigator, the source is the CMOS file or the master file and the
			// target is the orders-separation file.
			this.uc_basketFlat.SetSource
				(
                    this.Commons.UiContext.Observation,
					backetRef.Name, 
					new FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(backetRef.Id, (ProcessEchelle.IsCMOS) ? ERallazoProcessStep.CMOS : ERallazoProcessStep.master, -1, -1)), 
					false, 
					new FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(backetRef.Id, ERallazoProcessStep.ordersSeparation, -1, -1)), 
					false,
					ERallazoProcessStep.ordersSeparation
				);
			// The main navigator is the default for the params button until a navigator reports a
			// data change.
			this.m_lastBasketUC = this.uc_basketMain;


			this.Refresh();
		}
		#endregion // Implements IUiObsCommons

		#region Implements Common.IUiRefresher
		private void OnRefreshUIRequested(object sender, EventArgs args)
		{
			this.Refresh();
		}
		#endregion

		#region Member functions
		/// <summary>
		/// Ignored until InitializeComponent has run; otherwise the enabled states are changed
		/// through the dispatcher, on the UI thread, whatever thread raised the event.
		/// </summary>
		public void OnObservationAccessibilityChanged(object sender, MilaVio.Common.Tools.AccessEventArgs args)
		{
			if (!this.IsInitialized)
				return;
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,(Action)(() =>
			{
				this.uc_basketMain.SetButtonEnabledStates(args.Accessible);
				this.uc_basketCali.SetButtonEnabledStates(args.Accessible);
				this.uc_basketFlat.IsEnabled = args.Accessible;
			}));
		}

		/// <summary>
		/// Off the UI thread, Refresh queues itself on the dispatcher and returns, so the body
		/// below runs only on the UI thread.
		/// </summary>
		public void Refresh()
		{
            if (ProcessEchelle == null)
                return;
            if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
				{
					Refresh();
				}));
				return;
			}

			RallazoObservation observation = this.Commons.UiContext.Observation;
			this.uc_basketMain.Refresh();
			this.uc_basketCali.Refresh();

			BasketHeader backetRef = this.Commons.UiContext.Observation.Baskets.GetBaskets_Flat()[0].Header;
			// Unlike in SetContext, the target file here is built for the current order in
			// UiContext.Order, so the flat view follows the selected order.
			FileInfo fiSrc = new FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(backetRef.Id, ERallazoProcessStep.ordersSeparation, -1, this.Commons.UiContext.Order.Order));
			this.uc_basketFlat.SetSource
				(
                    this.Commons.UiContext.Observation,
					backetRef.Name, 
					new FileInfo(this.Commons.UiContext.Observation.Process.GetFilename(backetRef.Id, (ProcessEchelle.IsCMOS) ? ERallazoProcessStep.CMOS : ERallazoProcessStep.master, -1, -1)), 
					false, 
					fiSrc, 
					false,
					ERallazoProcessStep.ordersSeparation
				);
		}

		/// <summary>
		/// générée par les boutons compute de main1 et main 2
		/// </summary>
		/// <param name="basket"></param>
		/// <param name="index"></param>
		private void button_compute_Click(EnumRallazoImageClass basket, int index)
		{
			// StartProcess returning false (for example, another process is running) means nothing
			// is queued; the run fields are set only once the run is admitted.
			ObsProcess process = this.Commons.UiContext.Observation.GetComputeProcess();
			if (!process.StartProcess())
				return;
			m_runBasketClass = basket;
			m_runImgIndex = index;
			// Compute runs on a worker thread and ProcessFinished receives its result or
			// exception. The process object travels as the worker argument.
			BackgroundWorker genWorker = new BackgroundWorker();
			genWorker.DoWork += this.Compute;
			genWorker.RunWorkerCompleted += this.ProcessFinished;
			genWorker.RunWorkerAsync(process);
		}

		public void Compute(object sender, DoWorkEventArgs e)
		{
			EnumRallazoImageClass basket=m_runBasketClass;
			int index=m_runImgIndex;

			// A worker thread does not take the UI thread's culture, so the configured language is
			// set here for any text produced during the step.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = MilaVio.Config.RallazoConfig.INSTANCE.Language;
			ObsProcess process = (ObsProcess)e.Argument;
			// For compute-all runs the image index is -1, and it is passed straight into the id.
			BasketImageId basketimg= BasketImageId.GetId(m_runBasketClass, 1, m_runImgIndex);
			ProcessExecContext ctx = ProcessExecContext.GetContext(ERallazoProcessStep.ordersSeparation, basketimg, this.Commons.UiContext.Order).Duplicate();

			ctx.Order.OrderAll = this.Commons.UiContext.Order.OrderAll; //pour gérer bouton Compute all
            
            // EndProcess always runs. An exception from ProcessStep then reaches
            // RunWorkerCompleted through e.Error.
            try
            {
                e.Result = process.ProcessStep(ctx);
            }
            finally
            {
                process.EndProcess();
            }
        }
        /// <summary>
        /// Short-circuit order matters: e.Result is read only when there was no error and no
        /// cancellation, because reading it after an error throws. ProcessStep's result must be a
        /// bool for the cast to succeed. The bool overload then runs on the UI thread.
        /// </summary>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                ProcessFinished(e.Error == null && !e.Cancelled && (bool)e.Result);
            }));
        }

        void ProcessFinished(bool p_result)
        {
            // A failed, cancelled or false run leaves the display unchanged.
            if (!p_result)
                return;

            // Flat uses the first flat basket; any other class than Object or Flat falls back to the calibration basket.
            RallazoBasket basket = ((m_runBasketClass == EnumRallazoImageClass.Object)
                                    ? this.Commons.UiContext.Observation.Baskets.GetBasket_MainObject()
                                    : (m_runBasketClass == EnumRallazoImageClass.Flat)
                                    ? this.Commons.UiContext.Observation.Baskets.GetBaskets_Flat()[0]
                                    : this.Commons.UiContext.Observation.Baskets.GetBasket_CalibObject());

            // The refresh choice differs from the basket choice above: any class other than
            // Calibration and Object refreshes the flat navigator.
            if (m_runBasketClass == EnumRallazoImageClass.Calibration)
                this.uc_basketCali.Refresh();
            else if (m_runBasketClass == EnumRallazoImageClass.Object)
                this.uc_basketMain.Refresh();
            else
                this.uc_basketFlat.Refresh();

            RallazoImageProcess img; 
            // Reads the extraction-step file for the run's image index, which is -1 after a
            // compute-all or flat run.
            FileInfo fi = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.extraction, m_runImgIndex, -1));
            if (RallazoImageLibrary.Instance.GetImage(fi.FullName, out img))
            {
                // The 1D collection is cleared so that it holds only this spectrum.
                RallazoRunningContext.Instance.IMAGE_DP_1D.RemoveAll();

                //trg des FeatureCollection
                int idx= (m_runBasketClass == EnumRallazoImageClass.Object) ? 0 : 1;
                // The unit follows KeepRawAduLevel: raw ADU when it is set, locally normalised ADU
                // otherwise.
                RallazoRunningContext.Instance.IMAGE_DP_1D.AddSpectrum
                    (img, 0, fi.Name,
                    Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? MilaVio.Common.Units.EAduUnit.RawAdu : MilaVio.Common.Units.EAduUnit.LocalNormlAdu,
                    true);
               
                //affiche
                Commons.Viewer.SetContent(
                    RallazoRunningContext.Instance.IMAGE_DP_1D,
                    string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Extraction,Commons.UiContext.Observation.Name, fi.Name));

            }
		}
		#endregion // Functions


		#region UI events Smile Params

		/// <summary>
		/// Opens the selected source image of the last-used navigator in the edit area, with
		/// m_ehParamsUpdated so that edits come back through ParamsUpdated. Refresh runs even when
		/// the image is not found.
		/// </summary>
		private void button_params_Click(object sender, RoutedEventArgs e)
		{
			if (m_lastBasketUC == null)
				return;
			FileInfo fi = m_lastBasketUC.GetSelectedFile_Source();
			RallazoImageAcq img;
			if (RallazoImageLibrary.Instance.GetImage(fi.FullName, out img))
			{
				m_ucWsEditArea.SetCurrentImage(img);
				m_ucWsEditArea.SetContext(this.Commons.UiContext.Observation, true, m_ehParamsUpdated);
				this.Commons.Viewer.SetContent(m_ucWsEditArea, string.Format(MilaVio.Resources.Localization.RallazoStrings.FreeDesk_Extraction, this.Commons.UiContext.Observation.Name, fi.Name));
			}
			this.Refresh();
        }

		#endregion                                                                                     // UI events click Smile Params

		/// <summary>
		/// Called from the edit area after parameters change. It resets the extraction status,
		/// saves, then reloads the panel.
		/// </summary>
		private void ParamsUpdated(object sender, System.EventArgs e)
		{
			this.NotifyStatusChanged();
			this.Commons.UiContext.Observation.Save();
			this.Refresh();
		}

		#region [Big1Thread Basket1] UI events

		/// <summary>
		/// A single-image compute uses the navigator's current INDEX, while the compute-all
		/// handlers below pass -1.
		/// </summary>
		private void uc_basketMain_ComputeClicked(object sender, BasketImageEventArgs args)
		{
			this.button_compute_Click(EnumRallazoImageClass.Object, this.uc_basketMain.INDEX);
		}

		private void uc_basketCali_ComputeClicked(object sender, BasketImageEventArgs args)
		{
			this.button_compute_Click(EnumRallazoImageClass.Calibration, this.uc_basketCali.INDEX);
		}

		private void uc_basketMain_ComputeAllClicked(object sender, BasketImageEventArgs args)
		{
			this.button_compute_Click(EnumRallazoImageClass.Object, -1);
		}

		private void uc_basketCali_ComputeAllClicked(object sender, BasketImageEventArgs args)
		{
			this.button_compute_Click(EnumRallazoImageClass.Calibration, -1);
		}

		private void uc_basketMain_IndexChanged(object sender, EventArgs e)
		{
			this.m_lastBasketUC = uc_basketMain;
		}

		private void uc_basketCali_IndexChanged(object sender, EventArgs e)
		{
			this.m_lastBasketUC = uc_basketCali;
		}

		/// <summary>
		/// Clearing the selection at once keeps the list box from ever holding a selected item; the
		/// second SelectionChanged this raises sets -1 again without further change.
		/// </summary>
		private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.listbox_basket.SelectedIndex = -1;
		}
		/// <summary>
		/// The flat basket is always computed with index -1.
		/// </summary>
		private void uc_basketFlat_ComputeClicked(object sender, EventArgs e)
		{
			this.button_compute_Click(EnumRallazoImageClass.Flat, -1);
		}

		private void uc_basketMain_DisplaySourceFile(object sender, EventArgs e)
		{
			// Showing a source file clears the order overlay and showing a result file draws it.
			// The calibration and flat handlers below follow the same pairing on the shared 2D
			// viewer.
			RemoveOrderArea(this.m_viewer2d.uc_image);
		}
		private void uc_basketMain_DisplayResultFile(object sender, EventArgs e)
		{
			double yMax;
			double yMin;
			ProcessStep_Extraction.GetEchelleBackgroundOrderPosition(this.Commons.UiContext.Order.Order, this.ResultsEchelle.Orders, out yMin, out yMax);
			ShowOrderArea(this.m_viewer2d.uc_image);
		}
		private void RemoveOrderArea(UserControl_DisplayImage display)
		{
		}
		private void ShowOrderArea(UserControl_DisplayImage display)
		{
		}

		#endregion                                                                                     // [Big1Thread Basket1] UI events

		#region [Big1Thread Basket2] UI events

		private void uc_basketCali_DisplaySourceFile(object sender, EventArgs e)
		{
			RemoveOrderArea(this.m_viewer2d.uc_image);
		}
		private void uc_basketCali_DisplayResultFile(object sender, EventArgs e)
		{
			ShowOrderArea(this.m_viewer2d.uc_image);
		}
		#endregion                                                                                     // [Big1Thread Basket2] UI events

		#region [BigThread Flat] UI events

		private void uc_basketFlat_SourceImageDisplayed(object sender, EventArgs e)
		{
			RemoveOrderArea(this.m_viewer2d.uc_image);
		}
		private void uc_basketFlat_TargetImageDisplayed(object sender, EventArgs e)
		{
			ShowOrderArea(this.m_viewer2d.uc_image);
		}
		#endregion                                                                                     // [BigThread Flat] UI events


	}
}
