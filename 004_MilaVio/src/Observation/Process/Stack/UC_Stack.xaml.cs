/*
 * Panel that lists one basket navigator for each pre-process basket of an observation and runs the
 * stacking step for a basket image chosen in one of them. SetSource binds the observation, moves
 * the accessibility subscription from any previous observation to the new one, and rebuilds the
 * list. A compute click takes a process from the observation, gives it the clicked basket image ID
 * and, if StartProcess succeeds, runs Compute on a BackgroundWorker. Compute picks the
 * spectroscopy or imaging stacking path by the process type, stores a bool in the result, and
 * calls EndProcess. Accessibility changes and completion are handed to the UI dispatcher.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace MilaVio.Observation.Process.Stack
{
    /// <summary>
    /// Logique d'interaction pour UC_Stack.xaml
    /// </summary>
    public partial class UC_Stack : System.Windows.Controls.UserControl
    {
        UserControl_FreeDesk m_frame;
        public UserControl_FreeDesk ClientFrame
        {
            get { return m_frame; }
            set { m_frame = value; }
        }

        /// <summary>
        /// This stays null until SetSource is first called, and ProcessParam returns null until
        /// then.
        /// </summary>
        private RallazoObservation OBSERVATION { get; set; }
        private ProcessParams ProcessParam
        {
            get
            {
                if (OBSERVATION == null)
                    return null;

                return OBSERVATION.ProcessParams;
            }
        }

        /// <summary>
        /// The handler is built once in the constructor and kept in this field so the same instance
        /// is added and removed in SetSource.
        /// </summary>
        private AccessEventHandler m_obsAccessEvtHandler;

        public UC_Stack()
        {
            m_obsAccessEvtHandler = new AccessEventHandler(this.OnObservationAccessibilityChanged);
            InitializeComponent();
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderStack;
        }

        public void SetSource(RallazoObservation p_inObs, ERallazoProcessStep p_srcStep)
        {
            // The subscription is only moved when the observation changes. Calling again with the
            // same observation just rebuilds the list without subscribing twice.
            if (OBSERVATION != p_inObs)
            {
                if (OBSERVATION != null)
                    OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_obsAccessEvtHandler;
                OBSERVATION = p_inObs;
                OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_obsAccessEvtHandler;
            }

            this.listbox_basket.Items.Clear();

            foreach (RallazoBasket basket in p_inObs.Baskets.GetBasket_PreProcess())
            {
                UserControl_NavigateBasketProcess ucBasket = new UserControl_NavigateBasketProcess();
                // The compute-all button is hidden, and both click events are routed to the same
                // handler, so either one stacks only the ID carried by the event.
                ucBasket.SetComputeAllVisibility(false);
                ucBasket.ComputeClicked += new BasketImageEventHandler(button_ComputeClicked);
                ucBasket.ComputeAllClicked += new BasketImageEventHandler(button_ComputeClicked);
                ucBasket.IndexChanged += new BasketImageEventHandler(UcBasket_IndexChanged);

                ucBasket.SetSource(OBSERVATION, basket, p_srcStep, MilaVio.Observation.Process.Common.ERallazoProcessStep.stacked);
                // The frame is copied at this moment, so setting ClientFrame later does not reach
                // navigators that already exist.
                ucBasket.ClientFrame = this.ClientFrame;
                this.listbox_basket.Items.Add(ucBasket);
            }
        }

        public void OnObservationAccessibilityChanged(Object sender, AccessEventArgs args)
        {
            if (!this.IsInitialized)
                return;

            // The update is queued on this control's dispatcher so the navigators are touched on
            // the UI thread, whichever thread raises the event.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    foreach (UserControl_NavigateBasketProcess ucBasket in this.listbox_basket.Items)
                    {
                        ucBasket.SetButtonEnabledStates(args.Accessible);
                    }

                }));
        }

        public void Compute(object sender, DoWorkEventArgs e)
        {
            // The worker thread takes the configured language for both culture and UI culture, so
            // strings formatted or looked up here match the interface.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

            // The same argument is cast three ways. processObs is used for loading, the error
            // tracer and EndProcess, while the two specific types choose the stacking path. An
            // argument of neither type ends with a false result.
            ObsProcess processObs = e.Argument as ObsProcess;
            ObsProcess_Alpy600 processObsSpectro = e.Argument as ObsProcess_Alpy600;
            ObsProcess_Imaging processObsImaging = e.Argument as ObsProcess_Imaging;

            try
            {
                // If the source image for the stacked step cannot be loaded, the failure is logged
                // and no stacking is attempted.
                if (!processObs.LoadProcessedImage(ERallazoProcessStep.stacked, processObs.ProcessParam.BASKET_IMAGE_ID))
                {
                    RallazoLogger.LogInfo(RallazoStrings.UC_Registration_Process_SourceImageMissing, LogLevel.Basic, true);
                    e.Result = false;
                }
                else if (processObsSpectro != null)
                {
                    if (!processObsSpectro.ProcessStack(true, processObsSpectro.ProcessParam.BASKET_IMAGE_ID.BASKET_ID.RallazoType.Value))
                    {
                        RallazoLogger.LogInfo(RallazoStrings.UC_ProcessStack_Failed, LogLevel.Basic, true);
                        e.Result = false;
                    }
                    else
                        e.Result = true;
                }
                else if (processObsImaging != null)
                {
                    if (!processObsImaging.StackImage(processObsImaging.ProcessParam.BASKET_IMAGE_ID, true))
                    {
                        RallazoLogger.LogInfo(RallazoStrings.UC_ProcessStack_Failed, LogLevel.Basic, true);
                        e.Result = false;
                    }
                    else
                        e.Result = true;
                }
                else
                    e.Result = false;
            }
            catch (Exception ex)
            {
                processObs.OBSERVATION.ProcessResults.TRACER.Error(string.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.stacked), ex.Message), LogLevel.Basic, true);
                e.Result = false;
            }

            // This runs after both success and a caught exception, pairing with the StartProcess
            // call in button_ComputeClicked.
            processObs.EndProcess();
        }

        public void ProcessFinished(Object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    // Compute sets e.Result to a bool on every path it completes, which this cast
                    // relies on.
                    ProcessFinished((bool)e.Result);
                }));
        }

        private void ProcessFinished(bool p_result)
        {

        }

        private void UcBasket_IndexChanged(object sender, BasketImageEventArgs e)
        {
        }

        private void button_ComputeClicked(object sender, BasketImageEventArgs e)
        {
            ObsProcess process = OBSERVATION.GetComputeProcess(true);

            // The process receives a duplicate of the clicked ID rather than the event's own
            // instance.
            process.ProcessParam.BASKET_IMAGE_ID = e.ID.Duplicate();

            // When StartProcess refuses, no worker is created and EndProcess is never reached.
            if (!process.StartProcess())
                return;

            // A new worker is created for each click, so nothing here prevents two stacking runs
            // from overlapping apart from StartProcess.
            BackgroundWorker prtWorker = new BackgroundWorker();

            prtWorker.DoWork += Compute;
            prtWorker.RunWorkerCompleted += ProcessFinished;

            prtWorker.RunWorkerAsync(process);
        }

        private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting the index keeps items from staying selected. The resulting second
            // SelectionChanged just sets -1 again.
            this.listbox_basket.SelectedIndex = -1;
        }
    }
}
