/*
 * Shows the stacking step as a list of basket navigators, one per pre-processing basket, preceded
 * for echelle processes by a single flat-image entry. Every compute request reaches
 * button_ComputeClicked. That handler copies the image id into the process parameters, calls
 * StartProcess, then runs Compute on a BackgroundWorker. Compute builds the execution context and
 * ends the process even when the step throws. ProcessFinished then posts the outcome back through
 * the Dispatcher. Accessibility changes from the shared UcCommons enable or disable the navigators
 * and the flat entry together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

using MilaVio.Resources.Localization;

using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;

using MilaVio.Config;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;

using MilaVio.Observation.Process.Results;

namespace MilaVio.Observation.Process.Step.Stack
{
    /// <summary>
    /// Logique d'interaction pour UC_Stack.xaml
    /// </summary>
    public partial class UC_Stack : UserControl, IUiObsCommons
    {
        #region Common

        /// <summary>
        /// Created in the constructor with the accessibility callback; the Commons setter copies
        /// only the Viewer into this instance instead of replacing it.
        /// </summary>
        private UcCommons m_commons;
        public UcCommons Commons
        {
            get { return m_commons; }
            set { m_commons.Viewer = value.Viewer; }
        }

        #endregion

        /// <summary>
        /// Set by SetContext with an as-cast, so it is null when another parameter type is passed.
        /// </summary>
        private ProcessParams ParamsProcess
        {
            get;
            set;
        }

        /// <summary>
        /// Step whose output the stack reads; it is used for the input file names and for the
        /// navigator parameters.
        /// </summary>
        private ERallazoProcessStep m_stepSource;

        /// <summary>
        /// Created once and reused on every SetContext, but only put in the list for echelle
        /// processes.
        /// </summary>
        private UC_ProcessSource2Result m_uc_basketFlat = new UC_ProcessSource2Result();

        public UC_Stack(ERallazoProcessStep stepSource)
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);

            m_stepSource = stepSource;

            InitializeComponent();

            // Flat compute requests are turned into a normal compute for the flat basket.
            m_uc_basketFlat.ComputeClicked += button_ComputeFlatClicked;
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderStack;
        }
        
        /// <summary>
        /// Clears and rebuilds the list on every call, so earlier navigators are dropped.
        /// </summary>
        public void SetContext(UiContext_Observation context, object paramsProcess)
        {
            this.Commons.UiContext = context;
            this.ParamsProcess = paramsProcess as ProcessParams;

            this.listbox_basket.Items.Clear();

            // The flat entry uses the first flat basket. It reads its input from the source step's
            // file and writes to the stack step's file, with -1 for both index arguments.
            if (context.Observation.Process.ProcessIdentifier.IsEchelle())
            {
                // display the flat image to compute
                BasketHeader header = Commons.UiContext.Observation.Baskets.GetBaskets_Flat()[0].Header;
                this.listbox_basket.Items.Add(m_uc_basketFlat);
                m_uc_basketFlat.ClientFrame = Commons.Viewer;
                m_uc_basketFlat.SetSource(context.Observation, header.Name, new FileInfo(Commons.UiContext.Observation.Process.GetFilename(header.Id, m_stepSource, -1, -1)), true, new FileInfo(Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.stack, -1, -1)), true, m_stepSource);
            }

            List<Basket.RallazoBasket> preprocBaskets = context.Observation.Baskets.GetBaskets_PreProcess();

            foreach (RallazoBasket preprocBasket in preprocBaskets)
            {
                // Compute All is hidden, but both buttons are wired to the same handler, and every
                // navigator shares this control's Commons object.
                UserControl_NavigateBasketProcess ucBasket = new UserControl_NavigateBasketProcess();
                ucBasket.SetComputeAllVisibility(false);
                ucBasket.ComputeClicked += button_ComputeClicked;
                ucBasket.ComputeAllClicked += button_ComputeClicked;
                ucBasket.Commons = this.Commons;
                ucBasket.Commons.DataChanged += UcBasket_IndexChanged;
                this.listbox_basket.Items.Add(ucBasket);

                RallazoProcessId pid = context.Observation.Process.ProcessIdentifier;

                // Echelle navigators use the seven-argument overload with every flag true. The
                // others pass IsSpectro for their two flags.
                if (pid.IsEchelle())
                {
                    ucBasket.SetContext(context, new UiContextParams_BasketNavigator(preprocBasket, ERallazoProcessStep.stack, true, true, m_stepSource, true, true));
                }
                else
                {
                    ucBasket.SetContext(context, new UiContextParams_BasketNavigator(preprocBasket, ERallazoProcessStep.stack, pid.IsSpectro(), m_stepSource, pid.IsSpectro()));
                }   
            }
        }
        
        /// <summary>
        /// Navigators refresh first; without an observation the method stops there. For echelle
        /// processes the flat entry's file names are rebuilt using the current order instead of -1.
        /// </summary>
        public void Refresh()
        {
            foreach (Object basketItem in this.listbox_basket.Items)
            {
                UserControl_NavigateBasketProcess ucBasket = basketItem as UserControl_NavigateBasketProcess;
                if (ucBasket != null)
                    ucBasket.Refresh();
            }

            if (Commons.UiContext.Observation == null)
                return;

            if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
            {
                ObsProcess_eShel po_eShel = Commons.UiContext.Observation.Process as ObsProcess_eShel;

                if (po_eShel != null)
                {
                    var r = po_eShel.Results;
                }

                BasketHeader header = Commons.UiContext.Observation.Baskets.GetBaskets_Flat()[0].Header;
                FileInfo fileInput = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(header.Id, m_stepSource, -1, Commons.UiContext.Order.Order));
                FileInfo fileOutput = new FileInfo(Commons.UiContext.Observation.Process.GetFilename(header.Id, ERallazoProcessStep.stack, -1, Commons.UiContext.Order.Order));
                // ERallazoProcessStep.geometryEchelle is passed as the source step here.
                m_uc_basketFlat.SetSource(Commons.UiContext.Observation, header.Name, fileInput, true, fileOutput, true, ERallazoProcessStep.geometryEchelle);
            }
        }
        
        /// <summary>
        /// Triggered on enable/disable controls event: compute button
        /// Synchronizes UI controls accessibilty on processing finished event
        /// </summary>
        /// <param name="sender"> Object source of the event.</param>
        /// <param name="args"> Accessibility state of the observation.</param>
        public void OnObservationAccessibilityChanged(Object sender, AccessEventArgs args)
        {
            // Events arriving before initialization are ignored; the list is then touched only
            // through the Dispatcher.
            if (!this.IsInitialized)
                return;

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    foreach (Object basketItem in this.listbox_basket.Items)
                    {
                        UserControl_NavigateBasketProcess ucBasket = basketItem as UserControl_NavigateBasketProcess;
                        if (ucBasket != null)
                            ucBasket.SetButtonEnabledStates(args.Accessible);
                    }
                    m_uc_basketFlat.IsEnabled = args.Accessible;
                }));
        }
        
        #region Compute   
        /// <summary>
        /// Runs on the worker thread, whose culture is first set to the configured language for
        /// messages and number formats. The argument is the ObsProcess handed to RunWorkerAsync.
        /// </summary>
        public void Compute(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

            // Threaded process
            ObsProcess po = e.Argument as ObsProcess;

            ProcessExecContext ctxt;
            // Echelle stacking marks the parameter id as all images and copies the current order,
            // including OrderAll, into the context.
            if (Commons.UiContext.Observation.Process.ProcessIdentifier.IsEchelle())
            {
                ProcessParams prmstk = po.Params;

                ObsProcess_eShel po_eShel = Commons.UiContext.Observation.Process as ObsProcess_eShel;

                ProcessResults_Echelle results = po_eShel.ResultsEshel;

                BasketImageId id = prmstk.BASKET_IMAGE_ID;
                id.Image_All = true;

                ctxt = ProcessExecContext.GetContext(ERallazoProcessStep.stack, id, Commons.UiContext.Order);
                ctxt.Order.OrderAll = Commons.UiContext.Order.OrderAll;
            }
            else
            {
                // Other processes stack the whole basket, using -1 as the image index.
                ctxt = ProcessExecContext.GetContext(ERallazoProcessStep.stack, Basket.BasketImageId.GetId(po.Params.BASKET_IMAGE_ID.Basket_Id, -1));
            }
            
            try
            {
                // The step's return value becomes e.Result, which ProcessFinished casts to bool.
                e.Result = po.ProcessStep(ctxt);
            }
            finally
            {
                // Called whether ProcessStep returns or throws.
                po.EndProcess();
            }
        }

        /// <summary>
        /// Callback notification on asynchronous threaded process end.
        /// </summary>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // Called on main Thread (UI-Accessible)
            
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(()=>
                {
                    // e.Result is read only when Compute did not throw; an error reports false.
                    ProcessFinished(e.Error == null && (bool)e.Result);
                }));
        }

        void ProcessFinished(Boolean p_result) 
        {
        }

        void UcBasket_IndexChanged(Object sender, EventArgs e)
        {
        }

        #endregion

        private void button_ComputeClicked(Object sender, BasketImageEventArgs e)
        {
            // When StartProcess returns false, no worker is started. EndProcess is therefore only
            // reached after a successful start.
            ObsProcess po = Commons.UiContext.Observation.GetComputeProcess();
            ProcessParams prmstk = po.Params;

            prmstk.BASKET_IMAGE_ID = e.ID.Duplicate();

            if (!po.StartProcess())
                return;

            // Launch process in a separate thread
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(Compute);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
            worker.RunWorkerAsync(po);
        }
        
        private void button_ComputeFlatClicked(Object sender, EventArgs e)
        {
            // The flat entry always computes flat basket number 1.
            button_ComputeClicked(sender, new BasketImageEventArgs(BasketId.GetId(EnumRallazoImageClass.Flat, 1)));
        }

        private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection is cleared at once, so list entries never stay selected.
            this.listbox_basket.SelectedIndex = -1;
        }

        /// <summary>
        /// Each load refreshes the navigators and the flat entry.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
    }
}
