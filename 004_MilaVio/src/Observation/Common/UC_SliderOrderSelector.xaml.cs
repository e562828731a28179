/*
 * Keeps a slider and the uc_order control showing the same integer index within Min..Max. A change
 * in either one is clamped, copied to the other, and then reported through IndexChanged. The
 * equality check at the start of each handler stops the copy made by the other handler from
 * echoing back.
 */
using MilaVio.Common.Tools;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MilaVio.Observation.Common
{
    public partial class UC_SliderOrderSelector : UserControl
    {
        public event IndexChangedEventHandler IndexChanged;
        /// <summary>
        /// Min and Max update the slider, its range label and uc_order together, so the two inputs
        /// share one range.
        /// </summary>
        public int Min
        {
            get { return (int)slider_order.Minimum; }
            set
            {
                slider_order.Minimum = value;
                label_min.Content = value.ToString();
                uc_order.MINIMUM = value;
            }
        }
        public int Max
        {
            get { return (int)slider_order.Maximum; }
            set
            {
                slider_order.Maximum = value;
                label_max.Content = value.ToString();
                uc_order.MAXIMUM = value;
            }
        }
        public int Index
        {
            get { return (int)slider_order.Value; }
            set { slider_order.Value = value; }
        }

        public UC_SliderOrderSelector()
        {
            InitializeComponent();

            // Whole-number steps keep the slider on integer orders. The starting range is 1 to 2,
            // with uc_order at 1.
            slider_order.Interval = 1;
            Min = 1;
            Max = 2;
            slider_order.LargeChange = 1;
            slider_order.SmallChange = 1;
            slider_order.TickFrequency = 1;
            slider_order.TickPlacement = TickPlacement.BottomRight;

            uc_order.INDEX = 1;
        }

        private void uc_order_IndexChanged(object sender, IndexChangedEventArgs args)
        {
            if (slider_order.Value != args.Index)
            {
                // An out-of-range value is pushed back to the bound and the handler stops there.
                // Syncing the slider then depends on that assignment raising IndexChanged again.
                if (args.Index < Min)
                {
                    uc_order.INDEX = Min;
                    return;
                }

                if (args.Index > Max)
                {
                    uc_order.INDEX = Max;
                    return;
                }

                slider_order.Value = args.Index;
                if (IndexChanged != null)
                {
                    IndexChanged(this, args);
                }
            }
        }

        private void slider_order_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast drops any fractional part of the slider value.
            int index = (int)e.NewValue;
            // uc_order already holds this index, for example because it triggered this change, so
            // nothing is copied or raised.
            if (index == uc_order.INDEX)
            {
                return;
            }

            if (index < Min)
            {
                slider_order.Value = Min;
                return;
            }

            if (index > Max)
            {
                slider_order.Value = Max;
                return;
            }

            uc_order.INDEX = index;
            if (IndexChanged != null)
            {
                IndexChanged(this, new IndexChangedEventArgs(index));
            }
        }
    }
}
