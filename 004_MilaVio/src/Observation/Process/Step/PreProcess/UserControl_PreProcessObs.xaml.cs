/*
 * Lists one UserControl_PreProcess per preprocess basket of the observation. SetContext rebuilds
 * the list and hands each child the context, its basket and this control's Commons. Refresh and
 * the Commons setter both fan out to every child.
 */
using System.Windows;
using System.Windows.Controls;

using MilaVio.Img;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Observation.Common;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using MilaVio.Config;

namespace MilaVio.Observation.Process.Step.PreProcess
{
    public partial class UserControl_PreProcessObs : UserControl, IUiObsCommons
    {
        private static RallazoImageAcq s_result = new RallazoImageAcq();

        #region IUiObsCommons

        private UcCommons m_commons;
        public UcCommons Commons
        {
            get
            {
                return this.m_commons;
            }
            set
            {
                // Only Viewer is kept locally; the full value goes to every item. Each item must
                // implement IUiObsCommons or the cast throws.
                this.m_commons.Viewer = value.Viewer;
                // Forward commons request to children
                foreach (IUiObsCommons child in this.listbox_basket.Items)
                {
                    child.Commons = value;
                }
            }
        }
        #endregion

        public UserControl_PreProcessObs()
        {
            this.m_commons = new UcCommons(OnObservationAccessibilityChanged);
            InitializeComponent();
        }

        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderPreProcess;
        }

        public void SetContext(UiContext_Observation context, object process)
        {
            this.Commons.UiContext = context;
            // Add the list of baskets associated with the subSources
            this.listbox_basket.Items.Clear();
            foreach (RallazoBasket basket in this.Commons.UiContext.Observation.Baskets.GetBaskets_PreProcess())
            {
                // Order matters here. The child's SetContext puts the context on the child's own
                // commons. The Commons assignment afterwards only copies this control's Viewer and
                // forwards this Commons to the child's navigator.
                UserControl_PreProcess baskerProcess = new UserControl_PreProcess();
                baskerProcess.SetContext(context, basket);
                baskerProcess.Commons = this.Commons;
                this.listbox_basket.Items.Add(baskerProcess);
            }
            this.Refresh();
        }

        public void Refresh()
        {
            // Update childs views
            foreach (UserControl_PreProcess child in this.listbox_basket.Items)
            {
                // Each child refresh in turn refreshes that child's basket navigator.
                child.Refresh();
            }
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
        }

        private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection keeps items from staying selected. The reset raises this
            // handler again, which sets -1 once more with no further change.
            listbox_basket.SelectedIndex = -1;
        }
    }
}
