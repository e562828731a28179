/*
 * Lists one master-basket control for each master basket of the observation and edits the master
 * step's hot-pixel sigma threshold. SetContext rebuilds the list and fills the text box. Typing
 * marks the Set button red when the value differs from the stored one, and Set writes the value,
 * resets the master step status, saves the observation and notifies listeners. A Commons assigned
 * here is forwarded to every listed control.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Observation.Process.Step.Master
{
    public partial class UserControl_Masters : UserControl, IUiObsCommons
    {

        #region Data

        private UcCommons m_commons;
        /// <summary>
        /// Looked up again on every access from the observation's parameters, at index -1 for the
        /// master step; the as cast gives null when those parameters are not of the master type.
        /// </summary>
        private ProcessStepParams_Master MasterParameters { get { return Commons.UiContext.Observation.Process.Params.GetStep( -1, ERallazoProcessStep.master ) as ProcessStepParams_Master; } }

        #endregion Data

        #region Access

        public UcCommons Commons
        {
            get { return m_commons; }
            set
            {
                m_commons.Viewer = value.Viewer;
                // Each listed control receives the new value and copies its viewer from it.
                foreach( var l_item in listbox_DarkSource.Items ) { ((IUiObsCommons)l_item).Commons = value; }
            }
        }
        #endregion Access

        #region Constructor
        public UserControl_Masters()
        {
            m_commons = new UcCommons( OnObservationAccessibilityChanged );
            InitializeComponent();
            // Captured after InitializeComponent, because the button exists only then; Set
            // restores this brush after saving.
            m_default_background = button_set.Background;
            LoadStrings();
        }

        public void OnObservationAccessibilityChanged( object sender, AccessEventArgs args )
        {
            if( !IsInitialized ) { return; }

            Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( delegate ()
            {
                // May do stuff also here but careful: test of IsInitialized is necassary
                button_set.IsEnabled = textbox_hot_pixel.IsEnabled = args.Accessible;
            } ) );
        }

        private void LoadStrings()
        {
            groupbox_parameters.Header = RallazoStrings.Parameters;
            label_hot_pixel.Content = RallazoStrings.Config_labelHotPixelNbSigma;
        }


        public override string ToString()
        {
            return RallazoStrings.UC_Process_HeaderMasters;
        }

        #endregion Constructor

        #region Refresh
        public void SetContext( UiContext_Observation context, object obj )
        {
            Commons.UiContext = context;

            label_hot_pixel.Content = RallazoStrings.Config_labelHotPixelNbSigma;
            // When there are no master parameters, the ?. operator yields null and the text box
            // ends up empty.
            textbox_hot_pixel.Text = MasterParameters?.HotPixelNbSigmaThreshold.ToString();

            // Update the UserControl_Master
            listbox_DarkSource.Items.Clear();
            // The old controls are discarded and a new UserControl_Master is built for each master
            // basket. Commons is assigned before SetContext so the viewer is already in place when
            // the child sets up its navigator.
            foreach( RallazoBasket l_basket in Commons.UiContext.Observation.Baskets.GetBaskets_Master() )
            {
                UserControl_Master l_uc = new UserControl_Master();
                l_uc.Commons = Commons;
                l_uc.SetContext( Commons.UiContext, l_basket );
                listbox_DarkSource.Items.Add( l_uc );
            }
        }

        public void Refresh()
        {
            // List Baskets
            Commons.UiContext.Observation.Baskets.GetBaskets_Master();

            foreach( UserControl_Master l_uc in listbox_DarkSource.Items ) { l_uc.Refresh(); }
        }

        #endregion Refresh

        #region Listbox

        /// <summary>
        /// Called when context change and when one clicks on the listbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listbox_DarkSource_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Setting -1 raises SelectionChanged once more, but with nothing selected that second
            // call changes nothing, so there is no loop.
            listbox_DarkSource.SelectedIndex = -1; // we do not manage selection here
        }

        #endregion Listbox

        #region Params

        private void textbox_hot_pixel_TextChanged( object sender, TextChangedEventArgs e )
        {
            int l_param;
            // Ignores events raised during initialization and any text that is not an integer,
            // such as an empty box.
            if( !IsInitialized ||
                !int.TryParse( textbox_hot_pixel.Text, out l_param ) ) { return; }

            bool l_isDifferent =
                ( MasterParameters.HotPixelNbSigmaThreshold != l_param );

            // Only a differing value lights the button; typing the stored value back does not
            // restore the default background.
            if( l_isDifferent )
            {
                button_set.IsEnabled = true;
                button_set.Background = Brushes.LightCoral;
            }
        }

        private Brush m_default_background = Brushes.Transparent;
        private void button_set_Click( object sender, RoutedEventArgs e )
        {
            int l_param;
            // A non-integer entry leaves the stored threshold unchanged, but the status reset,
            // save and notification still run.
            if( int.TryParse( textbox_hot_pixel.Text, out l_param ) )
            {
                MasterParameters.HotPixelNbSigmaThreshold = l_param;
            }

            // save observation status
            Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset( ERallazoProcessStep.master );
            Commons.UiContext.Observation.Save();
            Commons.NotifyDataChanged( null );
            button_set.Background = m_default_background;
        }

        private void textbox_int_PreviewTextInput( object sender, TextCompositionEventArgs e )
        {
            int l_param;
            // Rejects any typed chunk that does not parse on its own, so digits pass but a lone
            // minus sign or decimal point is blocked.
            e.Handled = !int.TryParse( e.Text, out l_param );
        }
        #endregion Params


    }
}
