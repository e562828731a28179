/*
 * Edits an observation process definition: global default step parameters, per-order parameters
 * for echelle definitions, and the list of its basket headers. The parameter dictionaries are
 * keyed by order number, with -1 holding the global defaults, and the order selector picks which
 * key the order panel shows. Changes in either parameter panel raise ParamsChanged. A global
 * change also re-runs Refresh, which can reset the order range from the orders-detection step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Tools;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Observation.Basket
{
    /// <summary>
    /// Logique d'interaction pour UC_ProcessDefinition.xaml
    /// </summary>
    public partial class UC_ProcessDefinition : UserControl
    {
        public ObsProcessDefinition ProcessDefinition { get; set; }



        public event EventHandler ParamsChanged;


        /// <summary>
        /// Holds -1 until the order selector first reports an index; -1 is the key of the global
        /// defaults.
        /// </summary>
        int OrderId { get; set; }
        /// <summary>
        /// Created once and then added to or removed from the grid, so the same column object is
        /// never added twice.
        /// </summary>
        GridViewColumn m_gvcPolarimetryAngle = new GridViewColumn();

        /// <summary>
        /// Constructor
        /// </summary>
        public UC_ProcessDefinition()
        {
            this.ProcessDefinition = new ObsProcessDefinition();
            OrderId = -1;
            m_gvcPolarimetryAngle.DisplayMemberBinding = new System.Windows.Data.Binding("ANGLE");
            m_gvcPolarimetryAngle.Header = "Angle";
            InitializeComponent();
            ucParams_global.ParamsChanged += this.OnParamsGlobalChanged;
            ucParams_order.ParamsChanged += this.OnParamsOrderChanged;
            // This is the starting range until Refresh replaces it from the orders-detection
            // parameters. IndexChanged is subscribed only afterwards, so these assignments do not
            // reach OnSelectedOrderChanged.
            uc_orderSelector.Min = 31;
            uc_orderSelector.Max = 55;
            uc_orderSelector.Index = 4;
            uc_orderSelector.IndexChanged += this.OnSelectedOrderChanged;
            LoadStrings();
        }

        private void LoadStrings()
        {
            this.groupbox_default_parameters.Header = MilaVio.Resources.Localization.RallazoStrings.DefaultParameters;
            this.groupbox_image_baskets.Header = MilaVio.Resources.Localization.RallazoStrings.ImageBaskets;
            this.label_order.Content = MilaVio.Resources.Localization.RallazoStrings.OrderParameters;
        }

        private void NotifyParamsChanged()
        {
            ParamsChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// A global change can alter the orders-detection Min and Max, so Refresh re-applies the
        /// order range and the selector bounds.
        /// </summary>
        private void OnParamsGlobalChanged(object sender, EventArgs e)
        {
            this.NotifyParamsChanged();
            this.Refresh();
        }

        private void OnParamsOrderChanged(object sender, EventArgs e)
        {
            this.NotifyParamsChanged();
        }

        /// <summary>
        /// With null arguments the order falls back to -1, which is the global entry. If an order
        /// has no entry, the order panel gets null.
        /// </summary>
        private void OnSelectedOrderChanged(object sender, IndexChangedEventArgs e)
        {
            if (e != null)
                this.OrderId = e.Index;
            else
                this.OrderId = -1;
            // Update default params for order
            ProcessStepParamsDictionary def = null;
            if (this.ProcessDefinition.ProcessStepDefaultParams.ContainsKey(this.OrderId))
            {
                def = this.ProcessDefinition.ProcessStepDefaultParams[this.OrderId];
            }
            this.ucParams_order.SetContext(def, this.ProcessDefinition.ID);
        }

        /// <summary>
        /// Refresh runs first so that SetRange can reshape the order entries before the current
        /// OrderId is looked up. A null definition leaves both parameter panels unchanged.
        /// </summary>
        public void SetContext(ObsProcessDefinition process_definition)
        {
            this.ProcessDefinition = process_definition;
            this.Refresh();
            if (this.ProcessDefinition != null)
            {
                // Show the current order's parameters from the new definition.
                ProcessStepParamsDictionary def = null;
                if (this.ProcessDefinition.ProcessStepDefaultParams.ContainsKey(this.OrderId))
                {
                    def = this.ProcessDefinition.ProcessStepDefaultParams[this.OrderId];
                }
                this.ucParams_order.SetContext(def, this.ProcessDefinition.ID);
            }
        }

        private void Refresh()
        {
            if (this.ProcessDefinition != null)
            {

                {
                    // The dictionary is expected to hold key -1, which is the global defaults.
                    this.ucParams_global.SetContext(this.ProcessDefinition.ProcessStepDefaultParams[-1], this.ProcessDefinition.ID);
                    Visibility vis_global = Visibility.Visible;
                    Visibility vis_byOrder = Visibility.Visible;

                    // Only echelle definitions show the order label, the order selector and the
                    // order parameters.
                    if (!this.ProcessDefinition.ID.IsEchelle())
                    {
                        vis_byOrder = Visibility.Collapsed;
                    }
                    this.ucParams_global.Visibility = vis_global;
                    this.label_order.Visibility = this.ucParams_order.Visibility = this.uc_orderSelector.Visibility
                        = vis_byOrder;
                    if (vis_byOrder == Visibility.Visible)
                    {
                        if (this.ProcessDefinition.ProcessStepDefaultParams[-1].ContainsKey(ERallazoProcessStep.ordersDetection))
                        {
                            ProcessStepParams_Orders params_order = this.ProcessDefinition.ProcessStepDefaultParams[-1][ERallazoProcessStep.ordersDetection] as ProcessStepParams_Orders;
                            // The dictionary and the selector both take the detected order range,
                            // and the current index is clamped into it. For example, with range
                            // 40–60, index 35 becomes 40 and index 70 becomes 60.
                            this.ProcessDefinition.ProcessStepDefaultParams.SetRange(
                                params_order.Min,
                                params_order.Max);
                            this.uc_orderSelector.Min = params_order.Min;
                            this.uc_orderSelector.Max = params_order.Max;
                            if (this.uc_orderSelector.Index < params_order.Min)
                            {
                                this.uc_orderSelector.Index = params_order.Min;
                            }
                            else if (this.uc_orderSelector.Index > params_order.Max)
                            {
                                this.uc_orderSelector.Index = params_order.Max;
                            }
                        }
                    }
                }

                this.listview_basket.Items.Clear();
                if (this.ProcessDefinition == null)
                    return;
                // Manage GridViewColumn display for angle (polarimetry)
                (this.listview_basket.View as GridView).Columns.Remove(m_gvcPolarimetryAngle);
                bool bContainsAngle = false;
                foreach (BasketHeader basket in this.ProcessDefinition.BasketHeader_LIST)
                {
                    // This is an exact type match, so only objects whose class is
                    // BasketHeaderPolarimetry itself turn on the angle column.
                    if (basket.GetType().Equals(typeof(BasketHeaderPolarimetry)))
                    {
                        bContainsAngle = true;
                    }
                }

                if (bContainsAngle)
                {
                    (this.listview_basket.View as GridView).Columns.Add(m_gvcPolarimetryAngle);
                }
                else
                {
                    (this.listview_basket.View as GridView).Columns.Remove(m_gvcPolarimetryAngle);
                }


                foreach (BasketHeader basket in this.ProcessDefinition.BasketHeader_LIST)
                {
                    this.listview_basket.Items.Add(basket);
                }

            }
        }
    }
}
