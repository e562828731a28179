/*
 * Shows one pre-process panel for each pre-process basket of an observation in a list box and
 * keeps each panel's client frame in step with its own. SetSource rebuilds the panels when the
 * observation changes and otherwise re-sources the existing panels in place. ClientFrame pushes
 * its value to every panel already listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using MilaVio.Common.Devices;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;
using MilaVio.Img;

namespace MilaVio.Observation.Process.PreProcess
{
    /// <summary>
    /// Interaction logic for UserControl_PreProcessObs.xaml
    /// </summary>
    public partial class UserControl_PreProcessObs : UserControl
    {
        private Common.Tools.UserControl_FreeDesk m_frame;
        private static RallazoImageAcq s_result = new RallazoImageAcq();


        /**********************************************************************/
		// PROPERTIES
        private RallazoObservation OBSERVATION { get; set; }
        public Common.Tools.UserControl_FreeDesk ClientFrame
        {
            get { return m_frame; }
            set
            {
                m_frame = value;
                // Panels created later get the frame in SetSource, so both paths keep them in
                // step.
                foreach (UserControl_PreProcess lItem in listbox_basket.Items)
                    lItem.ClientFrame = value;
            }
        }

		public UserControl_PreProcessObs()
		{
			InitializeComponent();
		}

		public override String ToString()
		{
			return RallazoStrings.UC_Process_HeaderPreProcess;
		}
		
		public void SetSource(RallazoObservation p_inObs)
		{
			// Reference comparison: passing the same observation keeps the existing panels and
			// only refreshes their baskets.
			if (OBSERVATION != p_inObs)
			{
				OBSERVATION = p_inObs;
				listbox_basket.Items.Clear();

				foreach (RallazoBasket b in p_inObs.Baskets.GetBasket_PreProcess())
				{
					UserControl_PreProcess ctrl = new UserControl_PreProcess();
					ctrl.SetSource(p_inObs, b);
					ctrl.ClientFrame = ClientFrame;
					listbox_basket.Items.Add(ctrl);
				}
			}
			else
			{
				// Update content
				List<RallazoBasket> lBasketPreProcess = p_inObs.Baskets.GetBasket_PreProcess();
				// Pairs baskets with panels by index, so this path relies on the basket list
				// having the same length and order as when the panels were built.
				for (int i = 0; i < lBasketPreProcess.Count; i++)
				{
					RallazoBasket lBasket = lBasketPreProcess[i];
					(listbox_basket.Items[i] as UserControl_PreProcess).SetSource(p_inObs, lBasket);
				}
			}
		}

        /// <summary>
        /// Resetting the index raises this handler again with nothing selected, so the list never
        /// keeps a selection.
        /// </summary>
        private void listbox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignore selection from user
            listbox_basket.SelectedIndex = -1;
        }
    }
}
