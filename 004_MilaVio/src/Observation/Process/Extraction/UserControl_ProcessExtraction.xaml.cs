/*
 * WPF panel for the extraction step of an observation: it binds one observation, shows its
 * main-object and calibration baskets, and edits three extraction areas (the spectrum and the top
 * and bottom background bands). SetSource must run before the Loaded event, since Loaded reads
 * OBSERVATION. Editing an area or the parameters saves the observation and resets the extraction
 * status. A compute request stores the basket class and image index in fields, then runs Compute
 * on a BackgroundWorker. ProcessFinished then goes back to the UI thread, refreshes the basket and
 * shows the extracted image in the shared free desk.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Context;
using MilaVio.Common.Frames.Type;
using MilaVio.Common.Frames.Type.Files;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Processing;
using MilaVio.Resources.Localization;
using System.ComponentModel;

namespace MilaVio.Observation.Process.Extraction
{
	/// <summary>
	/// Logique d'interaction pour UserControl_ProcessExtraction.xaml
	/// </summary>
    public partial class UserControl_ProcessExtraction : UserControl
    {
		// ajout d'un event, pour le changement des status
		public event EventHandler StatusChanged;

		/// <summary>
		/// Display target shared with both basket controls; the ClientFrame setter pushes the same
		/// instance to all three.
		/// </summary>
		UserControl_FreeDesk m_freeDesk = null;

        public UserControl_FreeDesk ClientFrame
        {
            get
            {
                return m_freeDesk;
            }
            set
            {
                uc_basketCali.ClientFrame = uc_basketMain.ClientFrame = m_freeDesk = value;
            }
        }
						

		#region proprietes

		//accès rapide  a l'observation dans le contexte
		private RallazoObservation OBSERVATION
		{
			// Stays null until SetSource, so every member that reads it needs SetSource first.
			get;
			set;
		}

		/// <summary>
		/// Casts the observation's parameters on every read; a parameter object of another type
		/// throws InvalidCastException here.
		/// </summary>
		private ProcessParams_Spectrometry PROCESSDATA
		{
			get
			{
				return (ProcessParams_Spectrometry)this.OBSERVATION.ProcessParams;
			}
		}		

		#endregion	
		
		public int ImageIndex { get; set; }

        /// <summary>
        /// Together with m_runImgIndex, this carries the request from button_compute_Click to the
        /// worker and to ProcessFinished. The ComputeAll handlers store -1 as the index.
        /// </summary>
        private EnumRallazoImageClass m_runBasketClass;
        private int m_runImgIndex = -1;
		/// <summary>
		/// A single edit area is reused for every parameter edit and is only reconfigured by
		/// button_params_Click.
		/// </summary>
		private UserControl_WorkshopImage m_ucWsEditArea = new UserControl_WorkshopImage();

		public UserControl_ProcessExtraction()
		{
			// The handlers are kept in fields so that SetSource can detach the same delegate
			// instance with -=.
			m_ehObsAccessibilityChanged = new AccessEventHandler(this.OnObservationAccessibilityChanged);
			m_ehParamsUpdated = new EventHandler(ParamsUpdated);

            InitializeComponent();

			// Must follow InitializeComponent, because the named labels and the button exist only
			// after it.
			LoadStrings();
		}

        void LoadStrings()
        {
            button_params.Content = RallazoStrings.UCProcess_buttonEditParams;
            label_spectrum.Content = RallazoStrings.Spectrum;
			label_backTop.Content = RallazoStrings.UC_ProcessExtraction_labelBackTop;
			label_backBottom.Content = RallazoStrings.UC_ProcessExtraction_labelBackBottom;
        }

		// appel d'un evenement informant du changement d'état
		private void NotifyStatusChanged()
		{
			// raz du status
			this.OBSERVATION.ProcessResults.STATUS_MGR.Reset(ERallazoProcessStep.extraction);
			// on save les données
			this.OBSERVATION.Save();
			// on les notifie
			if (StatusChanged != null) StatusChanged(this, null);
		}

        /// <summary>
        /// Returns the localized extraction header instead of the type name.
        /// </summary>
        public override string ToString()
        {
            return(RallazoStrings.UC_Process_HeaderExtraction);
        }

        #region Observateur de l'instance d'observation

		private AccessEventHandler m_ehObsAccessibilityChanged;
		private EventHandler m_ehParamsUpdated;

		#endregion

		/// <summary>
		/// Rebinds both baskets on load with the same steps as SetSource; it throws if SetSource
		/// has not set OBSERVATION yet.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			uc_basketMain.SetSource(OBSERVATION, OBSERVATION.Baskets.GetBasket_MainObject(), ERallazoProcessStep.geometry, ERallazoProcessStep.extraction);
			uc_basketCali.SetSource(OBSERVATION, OBSERVATION.Baskets.GetBasket_CalibObject(), ERallazoProcessStep.geometry, ERallazoProcessStep.extraction);
		}

		/// <summary>
		/// Picks which basket's selected file button_params_Click opens. SetSource sets it to the
		/// main basket, and the IndexChanged handlers switch it.
		/// </summary>
		UserControl_NavigateBasketProcess m_lastBasketUC = null;

		public void SetSource(RallazoObservation p_inObs)
		{
			// The accessibility handler is only moved when the observation changes, so calling
			// twice with the same one does not subscribe it twice.
			if( this.OBSERVATION != p_inObs )
			{
				if( this.OBSERVATION != null )
					this.OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_ehObsAccessibilityChanged;

				this.OBSERVATION = p_inObs;
				this.OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_ehObsAccessibilityChanged;
			}
			//ajout eventHandler sur le rafraichissement des images
			this.PROCESSDATA.EventReload += this.OnRefreshUIRequested;

			uc_basketMain.SetSource(OBSERVATION, OBSERVATION.Baskets.GetBasket_MainObject(), ERallazoProcessStep.geometry, ERallazoProcessStep.extraction);
			uc_basketCali.SetSource(OBSERVATION, OBSERVATION.Baskets.GetBasket_CalibObject(), ERallazoProcessStep.geometry, ERallazoProcessStep.extraction);			
					
			// The editors get the extraction areas directly; the AreaChanged handlers later
			// compare these values with the editor values.
			this.ucAreaSpectrum.Area = this.PROCESSDATA.Extraction.SpectrumArea;
            this.ucAreaBackground_bottom.Area = this.PROCESSDATA.Extraction.BackgndBottom;
            this.ucAreaBackground_top.Area = this.PROCESSDATA.Extraction.BackgndTop;

			// Without a background, all six background columns get zero width, which hides the
			// labels, separators and editors.
			if(PROCESSDATA.Extraction.HasBackground)
			{
				column_backgroundTopLabel.Width = column_backgroundTopSeparator.Width = column_backgroundTopEditor.Width = GridLength.Auto;
				column_backgroundBotLabel.Width = column_backgroundBotSeparator.Width = column_backgroundBotEditor.Width = GridLength.Auto;
			}
			else
			{
				column_backgroundTopEditor.Width = new GridLength(0);
				column_backgroundBotEditor.Width = new GridLength(0);

				column_backgroundTopLabel.Width = column_backgroundTopSeparator.Width = new GridLength(0);
				column_backgroundBotLabel.Width = column_backgroundBotSeparator.Width = new GridLength(0);
			}
			
			UpdateHID();

			m_lastBasketUC = uc_basketMain;
        }

		private void OnRefreshUIRequested(object sender, EventArgs e)
		{
			this.UpdateHID();
		}

		/// <summary>
		/// The event may be raised off the UI thread, so the enable states are posted to the
		/// dispatcher. It is skipped until the control is initialized.
		/// </summary>
		public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
		{
            if(this.IsInitialized)
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                {                   
                    this.uc_basketMain.SetButtonEnabledStates(args.Accessible);
					this.uc_basketCali.SetButtonEnabledStates(args.Accessible);
					this.button_params.IsEnabled = args.Accessible;
					this.ucAreaSpectrum.IsEnabled = args.Accessible;
                    this.ucAreaBackground_top.IsEnabled = args.Accessible;
                    this.ucAreaBackground_bottom.IsEnabled = args.Accessible;
                }));
		}

		/// <summary>
		/// The three area handlers save through the running context's active observation, not
		/// through OBSERVATION, then refresh the editors.
		/// </summary>
		private void OnAreaChanged_Spectrum(object sender, EventArgs e)
		{
			RallazoRunningContext.Instance.ActiveObservation.Save();
            UpdateHID();
		}

		private void OnAreaChanged_Top(object sender, EventArgs e)
		{
			RallazoRunningContext.Instance.ActiveObservation.Save();
            UpdateHID();
		}
		private void OnAreaChanged_Bottom(object sender, EventArgs e)
		{
			RallazoRunningContext.Instance.ActiveObservation.Save();
            UpdateHID();
		}

		private void UpdateHID()
		{
			// A call from another thread reposts itself to the dispatcher and returns, so the
			// editor assignments below always run on the UI thread.
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
				{
					this.UpdateHID();
				}));
				return;
			}			
			
			this.ucAreaSpectrum.Area = this.PROCESSDATA.Extraction.SpectrumArea;
            this.ucAreaBackground_top.Area = this.PROCESSDATA.Extraction.BackgndTop;
            this.ucAreaBackground_bottom.Area = this.PROCESSDATA.Extraction.BackgndBottom;
		}

		/// <summary>
		/// If StartProcess fails, nothing is stored and no worker is started.
		/// </summary>
		private void button_compute_Click(EnumRallazoImageClass basket, int index)
		{
			ObsProcess process = OBSERVATION.GetComputeProcess(true);

			// Initialiser l'observation
			if (!process.StartProcess())
			{
				return;
			}
            // These values must be set before RunWorkerAsync, because Compute reads them on the
            // worker thread.
            m_runBasketClass = basket;
            m_runImgIndex = index;

			//on avance dans un autre thread
            BackgroundWorker _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Compute);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            _worker.RunWorkerAsync(process);
		}

        /// <summary>
        /// Runs on the worker thread and sets the thread culture to the configured language so that
        /// localized messages match the UI. e.Result is left true only when both loading and
        /// extraction succeed.
        /// </summary>
        public void Compute(object sender, DoWorkEventArgs e)
        {
            EnumRallazoImageClass run_basket = m_runBasketClass;
            int run_index = m_runImgIndex;

            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
			// The argument is the process from GetComputeProcess; this cast sits outside the try
			// block.
			ObsProcess_Alpy600 process = (ObsProcess_Alpy600)e.Argument;

			try
			{
				// load de l'image de base
                BasketImageId id = BasketImageId.GetId(m_runBasketClass, 0, m_runImgIndex);

                // A failed load logs the step name and skips ProcessExtraction.
                if (!process.LoadProcessedImage(ERallazoProcessStep.extraction, id))
				{
                    RallazoLogger.LogInfo(string.Format(RallazoStrings.LoadImageForProcessFailed, ERallazoProcessStep.extraction), LogLevel.Basic, true);
					e.Result = false;
				}
				else
				{
					//on traite
                    if (!process.ProcessExtraction(true, run_basket, run_index))
					{
                        RallazoLogger.LogInfo(RallazoStrings.UC_ProcessExtraction_ComputeFailed, LogLevel.Basic, true);
						e.Result = false;
					}
					else
					{
						e.Result = true;
					}
				}
			}
			catch (Exception e2)
			{
				// Any exception is logged through the observation's tracer with the step name and
				// message, and the result is marked false.
				process.OBSERVATION.ProcessResults.TRACER.Error(string.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.extraction), e2.Message), LogLevel.Basic, true);
				e.Result = false;
			}

			// Runs after the try on every path that reaches it, pairing with StartProcess in
			// button_compute_Click.
			process.EndProcess();
		}

        /// <summary>
        /// Posts the bool result to the dispatcher so that the update runs on the UI thread.
        /// </summary>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                this.ProcessFinished((bool)e.Result);
            }));
        }

        /// <summary>
        /// A false result leaves the UI unchanged.
        /// </summary>
        private void ProcessFinished(bool p_result)
        {
            if (p_result)
            {
                //mise a jour des entrées
                RallazoBasket basket = m_runBasketClass ==
                    EnumRallazoImageClass.Object ? OBSERVATION.Baskets.GetBasket_MainObject() : OBSERVATION.Baskets.GetBasket_CalibObject();

                // Example: the class Object picks the main basket and uc_basketMain, and
                // Calibration picks the calibration basket and uc_basketCali.
                if (m_runBasketClass == EnumRallazoImageClass.Calibration)
                    this.uc_basketCali.SetSource(OBSERVATION, basket, ERallazoProcessStep.geometry);
                else
                    this.uc_basketMain.SetSource(OBSERVATION, basket, ERallazoProcessStep.geometry);

                //Mise à jour du contexte d'affichage
                FileInfo file = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, basket.Header, ERallazoProcessStep.extraction, m_runImgIndex);
                RallazoImageProcess image;
                // The extracted file is located from the observation name, basket header, step and
                // run index; nothing is shown if the library has no image for it.
                if (RallazoImageLibrary.Instance.GetImage(file.FullName, out image))
                {
                    // Clearing first leaves only the new result in the 1D display.
                    RallazoRunningContext.Instance.IMAGE_DP_1D.RemoveAll();
                    RallazoRunningContext.Instance.IMAGE_DP_1D.AddImage(image, 0, file.Name, true);

                    ClientFrame.SetContent(RallazoRunningContext.Instance.IMAGE_DP_1D,
                        string.Format(RallazoStrings.FreeDesk_Extraction, OBSERVATION.Name, file.Name));
                }

            }
        }

		/// <summary>
		/// Opens the file selected in the last basket in the workshop edit area, passing
		/// m_ehParamsUpdated so that edits there call ParamsUpdated.
		/// </summary>
		private void button_params_Click(object sender, RoutedEventArgs e)
		{
            if (m_lastBasketUC == null)
                return;

            string file = this.m_lastBasketUC.GetSelectedFile_Source();

            RallazoImageAcq image;
            if (RallazoImageLibrary.Instance.GetImage(file, out image))
            {
                this.m_ucWsEditArea.SetCurrentImage(image);
                this.m_ucWsEditArea.SetContext(OBSERVATION, this.m_ehParamsUpdated);

                ClientFrame.SetContent(this.m_ucWsEditArea, string.Format(RallazoStrings.FreeDesk_Extraction, OBSERVATION.Name, file));
            }

			// The editors are refreshed even when no image was found.
			UpdateHID();
		}

		/// <summary>
		/// NotifyStatusChanged has already reset the status and saved, so the observation is saved
		/// twice here.
		/// </summary>
		private void ParamsUpdated(object sender, EventArgs e)
		{
			NotifyStatusChanged();
			OBSERVATION.Save();
			UpdateHID();
		}

		#region Area changed

		/// <summary>
		/// The observation is saved and the status reset only when the editor area differs from the
		/// stored spectrum area. The spectrum uses double bounds, while the two background handlers
		/// use int.
		/// </summary>
		private void ucAreaSpectrum_AreaChanged(object sender, HorizontalAreaChangedEventArgs<double> args)
		{
			if (!(this.PROCESSDATA.Extraction.SpectrumArea.Equals(ucAreaSpectrum.Area)))
			{
				this.OBSERVATION.Save();
				NotifyStatusChanged();
			}
		}

		private void ucAreaBackground_top_AreaChanged(object sender, HorizontalAreaChangedEventArgs<int> args)
		{
			if (!(this.PROCESSDATA.Extraction.BackgndTop.Equals(ucAreaBackground_top.Area)))
			{
				this.OBSERVATION.Save();
				NotifyStatusChanged();
			}
		}

		private void ucAreaBackground_bottom_AreaChanged(object sender, HorizontalAreaChangedEventArgs<int> args)
		{
			if (!(this.PROCESSDATA.Extraction.BackgndBottom.Equals(ucAreaBackground_bottom.Area)))
			{
				this.OBSERVATION.Save();
				NotifyStatusChanged();
			}
		}

		#endregion

        /// <summary>
        /// Computes only the image at the basket control's current INDEX.
        /// </summary>
        private void uc_basketMain_ComputeClicked(object sender, BasketImageEventArgs args)
        {
            this.button_compute_Click(EnumRallazoImageClass.Object, uc_basketMain.INDEX);
        }

        private void uc_basketCali_ComputeClicked(object sender, BasketImageEventArgs args)
        {
            this.button_compute_Click(EnumRallazoImageClass.Calibration, uc_basketCali.INDEX);
        }

        /// <summary>
        /// Passes -1 as the index, the value used for a compute-all request.
        /// </summary>
        private void uc_basketMain_ComputeAllClicked(object sender, BasketImageEventArgs args)
        {
            this.button_compute_Click(EnumRallazoImageClass.Object, -1);
        }

        private void uc_basketCali_ComputeAllClicked(object sender, BasketImageEventArgs args)
        {
            this.button_compute_Click(EnumRallazoImageClass.Calibration, -1);
        }

        private void uc_basketMain_IndexChanged(object sender, BasketImageEventArgs args)
        {
            this.m_lastBasketUC = uc_basketMain;
        }

        private void uc_basketCali_IndexChanged(object sender, BasketImageEventArgs args)
        {
            this.m_lastBasketUC = uc_basketCali;
        }

		/// <summary>
		/// Resetting the index to -1 keeps the list box from holding any selection.
		/// </summary>
		private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			listbox_basket.SelectedIndex = -1;
		}
    }
}
