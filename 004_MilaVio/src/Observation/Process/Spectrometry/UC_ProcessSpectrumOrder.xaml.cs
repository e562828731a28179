/*
 * Lets the user pick an order value between 1 and 6 and shows the chosen index in a label. It
 * follows one observation at a time: SetSource moves the accessibility-change subscription from
 * the previous observation to the new one. Accessibility changes are posted to the control's
 * dispatcher once the control is initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process.Spectrometry
{
    /// <summary>
    /// Logique d'interaction pour UC_ProcessSpectrumOrder.xaml
    /// </summary>
    public partial class UC_ProcessSpectrumOrder : UserControl
    {
        private RallazoObservation OBSERVATION { get; set; }
        private AccessEventHandler m_observationAccessibilityChangedEventHandler;
        public event EventHandler StatusChanged;

        // A LIER POUR PASSAGE FreeDesk <-> Composants internes
        public UserControl_FreeDesk ClientFrame { get; set; }


        public UC_ProcessSpectrumOrder()
        {
            // Built once and kept in a field so that SetSource can add and remove the same handler
            // each time the observation changes.
            m_observationAccessibilityChangedEventHandler = new AccessEventHandler(this.OnObservationAccessibilityChanged);

            InitializeComponent();
            // Min and Max are set before Index, giving a range of 1 to 6 with 4 selected at start.
            uc_order.Min = 1;
            uc_order.Max = 6;
            uc_order.Index = 4;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        // SURFACE D'INTERFACE

        // FreeDesk
        #region free desk
        public override string ToString()
        { return new RallazoProcessStep(ERallazoProcessStep.orderDetection).Name(); }

        public void SetSource(RallazoObservation p_obs)
        {
            // Passing the current observation again does nothing, so the handler is not attached
            // twice and does not fire twice for one change.
            if (p_obs != OBSERVATION)
            {
                // On the first call there is no previous observation to detach from.
                if( OBSERVATION != null )
                { OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_observationAccessibilityChangedEventHandler; }

                OBSERVATION = p_obs;
                OBSERVATION.ACCESSIBILITY.AccessibilityChanged += this.m_observationAccessibilityChangedEventHandler;
            }
        }
        #endregion
        // -----

        // Changement de dispo
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // Nothing is queued before initialization completes. BeginInvoke queues the work on
            // the UI dispatcher without blocking the thread that raised the event.
            if (this.IsInitialized)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                {

                }));
            }
        }




        // INTERACTIONS UTILISATEUR

        // SET ORDER
        private void uc_order_IndexChanged(object sender, IndexChangedEventArgs args)
        { label_order.Content = args.INDEX; }

    }
}
