/*
 * Hosts the crop step of an observation's processing in a WPF control. Refresh takes the main
 * object basket and the current order, loads that order's crop parameters and gives the basket
 * view the pre-crop (Scale output) and cropped spectrum files. Editing parameters writes them
 * back, resets the Crop status and saves. Compute runs the step on a BackgroundWorker. The outcome
 * is marshalled back to the UI thread, which loads the computed spectrum into a profile view and
 * hands it to the shared viewer. Displaying the target overlays Balmer line markers.
 */
using OxyPlot;
using MilaVio.Common.Log;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step;
using MilaVio.Observation.Process.Step.Crop;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Step.Crop
{
    /// <summary>
    /// Logique d'interaction pour UC_ProcessCrop.xaml
    /// </summary>
    public partial class UC_ProcessCrop : UserControl, IUiObsCommons
    {
        /// <summary>
        /// Created in the constructor with the accessibility callback and never replaced; the
        /// Commons setter only copies values into it.
        /// </summary>
        private UcCommons m_commons;

        public UcCommons Commons
        {
            get
            {
                return m_commons;
            }
            // Only value.Viewer is used. It goes into the existing m_commons and also becomes the
            // basket view's ClientFrame; every other member of value is ignored.
            set
            {
                m_commons.Viewer = value.Viewer;
                uc_basketMain.ClientFrame = value.Viewer;
            }
        }


        private ProcessStepParams_Crop ParamsCrop { get; set; }

        private RallazoImageProcess m_imgObject = new RallazoImageProcess();
        private RallazoImageProcess m_imgNorm = new RallazoImageProcess();
        private RallazoImageProcess m_imgRes = new RallazoImageProcess();

        private UserControl_WorkshopProfil ucProfil;

        public UC_ProcessCrop() : base()
        {
            // Set before InitializeComponent, so Commons is not null once the XAML children and
            // their handlers exist.
            m_commons = new UcCommons(OnObservationAccessibilityChanged);
            ucProfil = new UserControl_WorkshopProfil();
            InitializeComponent();

            // Subscriptions follow InitializeComponent because uc_paramsCrop and uc_basketMain are
            // created by it.
            this.uc_paramsCrop.ParamsChanged += OnParamsCropChanged;
            this.uc_basketMain.Background = this.listbox_basket.Background;
            this.uc_basketMain.TargetImageDisplayed += OnDisplayTarget;

            LoadStrings();

            uc_paramsCrop.Left = false;
        }

        private void LoadStrings()
        {
            groupbox_parameters.Header = RallazoStrings.Parameters;
        }

        /// <summary>
        /// Resets the Crop entry of the status manager, saves the observation and raises a
        /// data-changed notification; OnParamsCropChanged performs the same three steps inline.
        /// </summary>
        private void NotifyStatusChanged()
        {
            this.Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.Crop);
            this.Commons.UiContext.Observation.Save();
            this.Commons.NotifyDataChanged(null);
        }

        private void OnDisplayTarget(object sender, EventArgs args)
        {
            // serie groups all Balmer markers, and serieValue gives each marker its own index from
            // 10. After the increment, serieValue - 10 numbers the logged lines from 1.
            int serie = 10;
            int serieValue = 10;

            // Draws a dashed blue-violet axial line at the wavelength of each line returned for
            // argument 15, labelled with its name and wavelength. The curve display is then fitted
            // to the screen.
            foreach (SpectralLine balmerLine in LinesBalmer.BalmerSpectralLines_air(15))
            {
                this.uc_basketMain.Viewer1D.SetAnnotationAxialLine(
                    serie,
                    serieValue,
                    true,
                    balmerLine.Wavelength,
                    1.0,
                    LineStyle.Dash,
                    true,
                    RallazoStrings.WndRIB_BalmerLines,
                    balmerLine.NameWithWavelength(),
                    false, 
                    System.Windows.Media.Brushes.BlueViolet);
                serieValue++;
                MilaVio.Common.Log.RallazoLogger.LogInfo(string.Format("Balmer line {0}: {1}", serieValue - 10, balmerLine.NameWithWavelength()));
            }
            this.uc_basketMain.Viewer1D.uc_display_curve.FitToScreen(true, true, false);
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderCrop;
        }

        public void SetContext(
            UiContext_Observation context
            , object paramsCrop
            )
        {
            this.Commons.UiContext = context;
            Refresh();
        }

        /// <summary>
        /// Does nothing until the observation has a main object basket and the control is
        /// initialized; UserControl_Loaded calls this again, so an early exit during SetContext is
        /// caught up there.
        /// </summary>
        public void Refresh()
        {
            RallazoBasket targetBasket = this.Commons.UiContext.Observation?.Baskets.GetBasket_MainObject();
            if (targetBasket == null)
            {
                return;
            }
            if (!this.IsInitialized)
            {
                return;
            }

            RallazoObservation observation = this.Commons.UiContext.Observation;

            // The parameters are requested for the current order and kept so OnParamsCropChanged
            // can write edits into them; a non-crop object becomes null through as, which that
            // handler checks.
            this.ParamsCrop = observation.Process.Params.GetStep(this.Commons.UiContext.Order.Order, ERallazoProcessStep.Crop) as ProcessStepParams_Crop;
            FileInfo fileSpectrumOrderedWithoutCrop;
            FileInfo fileSpectrumOrderedWithCrop;

            // Echelle filenames also take -1 and the current order, while other processes name
            // files by basket and step only. The Scale output is the spectrum before cropping, and
            // the Crop output is the cropped one.
            if (observation.Process.ProcessIdentifier.IsEchelle())
            {
                fileSpectrumOrderedWithoutCrop   = new FileInfo(observation.Process.GetFilename(targetBasket.Header.Id, ERallazoProcessStep.Scale, -1, this.Commons.UiContext.Order.Order));
                fileSpectrumOrderedWithCrop = new FileInfo(observation.Process.GetFilename(targetBasket.Header.Id, ERallazoProcessStep.Crop, -1, this.Commons.UiContext.Order.Order));
            }
            else
            {
                fileSpectrumOrderedWithoutCrop = new FileInfo(observation.Process.GetFilename(targetBasket.Header.Id, ERallazoProcessStep.Scale));
                fileSpectrumOrderedWithCrop = new FileInfo(observation.Process.GetFilename(targetBasket.Header.Id, ERallazoProcessStep.Crop));
            }

            this.uc_basketMain.SetSource(
                this.Commons.UiContext.Observation,
                targetBasket.Header.Name,
                fileSpectrumOrderedWithoutCrop
                ,true
                , fileSpectrumOrderedWithCrop
                ,true
                ,ERallazoProcessStep.Crop);

            this.uc_paramsCrop.SetSource(this.ParamsCrop);
        }

        public void OnObservationAccessibilityChanged(object sender, MilaVio.Common.Tools.AccessEventArgs args)
        {
            if (this.IsInitialized)
            {
                // Queued through the Dispatcher so the control is touched on the UI thread,
                // whatever thread raised the event.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    this.uc_basketMain.IsEnabled = args.Accessible;
                }));
            }
        }


        #region Process Computation

        /// <summary>
        /// Nothing runs without an observation or when StartProcess refuses. Otherwise the step
        /// runs in Compute on a worker thread, which always calls the matching EndProcess, and
        /// ProcessFinished receives the outcome.
        /// </summary>
        private void uc_basketMain_ComputeClicked(object sender, EventArgs e)
        {
            if (this.Commons.UiContext.Observation == null)
            {
                return;
            }
            var processToCompute = this.Commons.UiContext.Observation.GetComputeProcess();
            if (!processToCompute.StartProcess())
            {
                return;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Compute;
            worker.RunWorkerCompleted += ProcessFinished;
            worker.RunWorkerAsync(processToCompute);
        }

        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker is a thread-pool thread, not the UI thread, so both cultures are set to
            // the configured language there.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            var process = (ObsProcess)e.Argument;


            ProcessExecContext context;
            if (this.Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
            {
                // Echelle runs build the context from an object basket id (arguments 1 and -1) and
                // the current order; OrderAll is copied from the UI order into the context's
                // order.
                var basketId = BasketImageId.GetId(EnumRallazoImageClass.Object, 1, -1);
                context = ProcessExecContext.GetContext(ERallazoProcessStep.Crop, basketId, this.Commons.UiContext.Order);
                context.Order.OrderAll = this.Commons.UiContext.Order.OrderAll;
            }
            else
            {
                context = ProcessExecContext.GetContext(ERallazoProcessStep.Crop);
            }
            try
            {
                e.Result = process.ProcessStep(context);
            }
            finally
            {
                // EndProcess pairs with the StartProcess call made before the worker was launched,
                // even when ProcessStep throws.
                process.EndProcess();
            }
        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                // e.Error is tested first because reading e.Result after the worker threw raises
                // an exception; an error and a false result both end in the silent return below.
                ProcessFinished(e.Error == null && (bool)e.Result);
            }));
        }

        private void ProcessFinished(bool p_result)
        {
            if (!p_result)
            {
                return;
            }

            string title = string.Format(RallazoStrings.FreeDesk_Crop, this.Commons.UiContext.Observation.Name);
            RallazoImageProcess spectrumObject = null;
            // Each process type keeps its result spectrum in a different results class. For
            // echelle types the spectrum is looked up in the Object1 basket by the current order
            // and stays null when that order is absent.
            switch (this.Commons.UiContext.Observation.Process.ProcessIdentifier.Type)
            {
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                    spectrumObject = (this.Commons.UiContext.Observation.Process.Results as ProcessResults_Alpy600).SpectrumObject;
                    break;

                case ERallazoProcessType.eShel:
                case ERallazoProcessType.Whoppshel:
                    var processResults = this.Commons.UiContext.Observation.Process.Results as ProcessResults_Echelle;
                    if (processResults.DicBasketOrderSpectrum[BasketId.Object1].ContainsKey(this.Commons.UiContext.Order.Order))
                    {
                        spectrumObject = processResults.DicBasketOrderSpectrum[BasketId.Object1][this.Commons.UiContext.Order.Order];
                    }
                    break;

                case ERallazoProcessType.Uvex:
                    spectrumObject = (this.Commons.UiContext.Observation.Process.Results as ProcessResults_Uvex).SpectrumObject;
                    break;

                // Unknown types are logged, and spectrumObject stays null for the SetCurve call
                // below.
                default:
                    MilaVio.Common.Log.RallazoLogger.LogError("UC_ProcessCrop::ProcessFinished : wrong process type");
                    break;
            }
            // The curve is shown in raw ADU when KeepRawAduLevel is set, otherwise in normalized
            // ADU.
            this.ucProfil.SetCurve(4, spectrumObject, title, 0, this.Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? EAduUnit.Adu : EAduUnit.NormalizedAdu);
            this.Commons.Viewer.SetContent(ucProfil, title);
        }


        #endregion Process Computation

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void OnParamsCropChanged(object sender, EventArgs e)
        {
            if (this.ParamsCrop == null)
            {
                return;
            }
            // The edited boundaries are copied into the stored parameter object before the status
            // reset and save, so the saved observation holds the new values.
            this.ParamsCrop.CopyFrom(uc_paramsCrop.PARAMS_BOUNDARIES);
            UiContext_Observation uiObs = this.Commons.UiContext;
            uiObs.Observation.Process.Results.STATUS_MGR.Reset(ERallazoProcessStep.Crop);
            uiObs.Observation.Save();
            this.Commons.NotifyDataChanged(null);
        }
    }
}
