/*
 * Wraps a step control together with an order selector. Changes made in the selector are written
 * to the shared UiContext order state, and then the wrapped step is refreshed. Data changes raised
 * by the step refresh both parts and are raised again to this control's own listeners. SetContext
 * gives the echelle results' Orders map to the selector and passes the context and object on to
 * the step, and Loaded replays the stored pair and refreshes. The wrapped step must be a
 * UserControl; otherwise it is ignored and only the selector is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Observation.Common;
using MilaVio.Common.Tools;

using MilaVio.Observation.Process.Results;

namespace MilaVio.Observation.Process.Common
{
    /// <summary>
    /// Interaction logic for UC_GenericStepOrder.xaml
    /// </summary>
    public partial class UC_GenericStepOrder : UserControl, IUiObsCommons
    {
        /// <summary>
        /// Null when the control is built with the parameterless constructor or given a step that
        /// is not a UserControl; ToString, SetContext, Refresh and the order handler check for
        /// this.
        /// </summary>
        private IUiObsCommons m_ucStep;
        private UcCommons m_commons;

        public UcCommons Commons
        {
            get { return m_commons; }
            // Keeps its own UcCommons instance and copies only the Viewer into it, while the whole
            // value is handed to the wrapped step.
            set
            {
                m_commons.Viewer = value.Viewer;
                m_ucStep.Commons = value;
            }
        }

        private object ContextObject { get; set; }

        ObsProcess_eShel ProcessEshel { get => (Commons.UiContext.Observation?.Process as ObsProcess_eShel); }

        ProcessResults_Echelle ResultsEshel { get => (ProcessEshel?.Results as ProcessResults_Echelle); }

        public UC_GenericStepOrder()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);

            InitializeComponent();
            // Starting range and position only; UC_OrderSelector.Refresh replaces them with the
            // order range from the process parameters.
            this.uc_order.Min = 1;
            this.uc_order.Max = 6;
            this.uc_order.Index = 4;
            this.uc_order.Commons.DataChanged += OnUcOrderDataChanged;
        }

        public UC_GenericStepOrder(IUiObsCommons ucStep) : this()
        {
            if (ucStep is UserControl)
            {
                m_ucStep = ucStep;
                m_ucStep.Commons.DataChanged += OnStepControlDataChanged;

                this.uc_content.Content = m_ucStep as UserControl;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetContext(Commons.UiContext, this.ContextObject);
            Refresh();
        }

        public override string ToString()
        {
            if (this.m_ucStep != null) return this.m_ucStep.ToString();
            return base.ToString();
        }

        public void SetContext(UiContext_Observation context, object obj)
        {
            Commons.UiContext = context;
            this.ContextObject = obj;

            // Without an observation, neither the selector nor the step receives the context.
            if (Commons.UiContext.Observation == null) return;

            var res = Commons.UiContext.Observation.Process.Results;
            uc_order.SetContext(context, this.ResultsEshel.Orders);

            if (this.m_ucStep != null)
            {
                m_ucStep.SetContext(context, obj);
            }
        }

        public void Refresh()
        {
            if (this.m_ucStep != null)
                this.m_ucStep.Refresh();
            this.uc_order.Refresh();
        }

        /// <summary>
        /// Method called automatically when the observation Accessibility changes. 
        /// If Accessibility is true, the GUI can be used.
        /// </summary>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (!this.IsInitialized) return;

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
            }));
        }

        private void OnUcOrderDataChanged(object sender, EventArgs e)
        {
            // Index changes carry the 1-based slider value. The run-all checkbox raises null,
            // which fails this cast, so OrderAll is copied instead.
            IndexChangedEventArgs args = e as IndexChangedEventArgs;
            if (args != null)
            {
                Commons.UiContext.Order.Order = args.Index;
            }
            else
            {
                Commons.UiContext.Order.OrderAll = this.uc_order.OrderAll;
            }

            if (this.m_ucStep != null)
            {
                this.m_ucStep.Refresh();
            }
        }

        private void OnStepControlDataChanged(object sender, EventArgs e)
        {
            Refresh();
            Commons.NotifyDataChanged(e);
        }

    }
}
