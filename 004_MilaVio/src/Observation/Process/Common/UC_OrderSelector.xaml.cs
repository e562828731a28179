/*
 * Lets the user pick an echelle order with a slider and a linked index control, plus a run-all
 * checkbox. The slider works in 1-based order numbers and uc_order in 0-based indexes, so Min, Max
 * and Index write to both with an offset of one, and the two change handlers convert back. Refresh
 * takes the allowed range from ProcessParams_Echelle and positions the slider from the Orders map
 * and UiContext. Each user change is reported through Commons.NotifyDataChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Common
{
    /// <summary>
    /// Interaction logic for UC_OrderSelector.xaml
    /// </summary>
    public partial class UC_OrderSelector : UserControl, IUiObsCommons
    {
        private UcCommons m_commons;
        public UcCommons Commons
        {
            get { return m_commons; }
            set
            {
                m_commons.Viewer = value.Viewer;
            }
        }

        /// <summary>
        /// Set by SetContext from the object passed in; an object of any other type becomes null.
        /// </summary>
        private ProcessStepResults_Orders Orders { get; set; }

        public int Min
        {
            get { return (Int32)slider_order.Minimum; }
            set
            {
                slider_order.Minimum = value;
                label_min.Content = value.ToString();
                // Example: Min = 1 sets the slider minimum to 1 and uc_order.MINIMUM to 0.
                uc_order.MINIMUM = value - 1;
            }
        }

        public int Max
        {
            get { return (Int32)slider_order.Maximum; }
            set
            {
                slider_order.Maximum = value;
                label_max.Content = value.ToString();
                uc_order.MAXIMUM = value - 1;
            }
        }

        public int Index
        {
            get { return (Int32)slider_order.Value; }
            set
            {
                slider_order.Value = value;
                uc_order.SetIndex(value - 1);
            }
        }

        public bool OrderAll { get => checkbox_runAll.IsChecked.Value; }

        public bool ShowAllOrderRun
        {
            set { checkbox_runAll.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public UC_OrderSelector()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);

            this.Orders = new ProcessStepResults_Orders();

            InitializeComponent();

            this.slider_order.Interval = 1;
            this.Min = 1;
            // Placeholder range until Refresh reads the process parameters.
            this.Max = 2;

            this.slider_order.LargeChange = 1;
            this.slider_order.SmallChange = 1;

            this.slider_order.TickFrequency = 1;
            this.slider_order.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight;

            this.uc_order.INDEX = 0;

            this.checkbox_runAll.Content = RallazoStrings.OrderSelector_ProcessAllOrder;
            label_ordre.Content = RallazoStrings.UC_ToolCalibX_labelOrder;
            label_current.Content = RallazoStrings.Current;
        }

        public void SetContext(UiContext_Observation context, object orders)
        {
            this.Orders = orders as ProcessStepResults_Orders;
            Commons.UiContext = context;
            Refresh();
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

        public void Refresh()
        {
            ProcessParams_Echelle obsParam = Commons.UiContext.Observation?.Process.Params as ProcessParams_Echelle;
            // Only echelle process parameters define an order range; for any other process the
            // error is logged and nothing changes.
            if (obsParam == null)
            {
                RallazoLogger.LogError("Order U.I. control require an eShel process");
                return;
            }

            Min = obsParam.Orders.Min;
            Max = obsParam.Orders.Max;

            // UiContext.Order.Order is matched against the map keys, and the slider is set to that
            // entry's Order value. When no key matches, Index keeps its previous value.
            foreach (int key in Orders.Keys)
            {
                if (Commons.UiContext.Order.Order == key) Index = Orders[key].Order;
            }

            // Example: with a range of 1 to 6 and Index 8, Index falls back to 1.
            if (Index < Min
             || Index > Max)
                Index = Min;

            this.checkbox_runAll.IsChecked = Commons.UiContext.Order.OrderAll;
        }

        private void uc_order_IndexChanged(object sender, IndexChangedEventArgs args)
        {
            // Turns the 0-based index into a 1-based order in place, so listeners receive the same
            // number the slider shows.
            args.Index += 1;
            // When the slider already shows this order, nothing is written or raised, so a change
            // that uc_order echoes back from the slider is not reported twice.
            if (this.slider_order.Value != args.Index)
            {
                this.slider_order.Value = args.Index;
                Commons.NotifyDataChanged(args);
            }
        }

        private void slider_order_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int value = (int)e.NewValue;
            if (value != this.uc_order.INDEX - 1)
            {
                // Moves uc_order to the matching 0-based index and reports the 1-based order to
                // listeners.
                uc_order.INDEX = value - 1;
                Commons.NotifyDataChanged(new IndexChangedEventArgs(value));
            }
        }

        private void checkbox_runAll_Click(object sender, RoutedEventArgs e)
        {
            // Null arguments make UC_GenericStepOrder read OrderAll instead of an index.
            Commons.NotifyDataChanged(null);
        }
    }
}
