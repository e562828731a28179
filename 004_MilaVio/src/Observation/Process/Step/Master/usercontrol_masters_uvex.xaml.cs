/*
 * Panel for the master step of a ProcessParams_Uvex observation. It edits HotPixelNbSigmaThreshold
 * and FlatNoiseXThreshold_pixel and lists one UserControl_Master per master basket. SetContext
 * must come first: it sets Commons.UiContext, which ProcessParameters reads, fills both boxes and
 * rebuilds the list. A text change to a parsable, different value highlights and enables Set. Set
 * stores each parsable value, resets the master step status, saves the observation and notifies
 * listeners. Changes in observation access arrive through the callback given to UcCommons and
 * toggle the inputs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.Master
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Masters_UVEX.xaml
    /// </summary>
    public partial class UserControl_Masters_UVEX : UserControl, IUiObsCommons
    {
        /// <summary>
        /// Created once in the constructor with the access callback. The Commons setter copies only
        /// Viewer into it and never replaces it.
        /// </summary>
        private UcCommons m_commons;

        #region Accessors

        public UcCommons Commons
        {
            get { return m_commons; }
            set
            {
                m_commons.Viewer = value.Viewer;

                // Each list child receives the object passed to the setter, whereas SetContext
                // gives children this panel's own m_commons.
                foreach (var l_element in listbox_DarkSource.Items)
                    (l_element as IUiObsCommons).Commons = value;
            }
        }

        private ProcessParams_Uvex ProcessParameters
        {
            // The as-cast yields null when the observation's Params is not a ProcessParams_Uvex.
            get { return Commons.UiContext.Observation.Process.Params as ProcessParams_Uvex; }
        }

        #endregion Accessors

        private Brush m_default_background = Brushes.Transparent;

        public UserControl_Masters_UVEX()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);

            InitializeComponent();

            // The Set button's starting background is kept so the LightCoral highlight can be
            // cleared after a click.
            m_default_background = button_set.Background;

            LoadStrings();
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            // Calls that arrive before initialization are ignored. Later ones are queued on the
            // control's Dispatcher so the controls are changed on its thread.
            if (!IsInitialized)
                return;

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    textbox_hot_pixel.IsEnabled =
                    textbox_flat_noise_threshold.IsEnabled =
                    button_set.IsEnabled = args.Accessible;
                }));
        }

        private void LoadStrings()
        {
            groupbox_parameters.Header = RallazoStrings.Parameters;
            label_hot_pixel.Content = RallazoStrings.Config_labelHotPixelNbSigma;
            label_flat_noise_threshold.Content = RallazoStrings.FlatConstantThreshold;
            label_flat_noise_threshold.ToolTip = RallazoStrings.FlatConstantThresholdToolTip;
        }

        public override String ToString()
        {
            return RallazoStrings.UC_Process_HeaderMasters;
        }

        public void SetContext(UiContext_Observation context, object obj)
        {
            Commons.UiContext = context;

            textbox_hot_pixel.Text = ProcessParameters.Master.HotPixelNbSigmaThreshold.ToString();
            textbox_flat_noise_threshold.Text = ProcessParameters.Master.FlatNoiseXThreshold_pixel.ToString();

            // The list is rebuilt from scratch: each master basket gets a new UserControl_Master
            // that shares this panel's Commons and receives the context and its basket.
            listbox_DarkSource.Items.Clear();
            foreach (var item in Commons.UiContext.Observation.Baskets.GetBaskets_Master())
            {
                var element = new UserControl_Master();
                element.Commons = Commons;
                element.SetContext(Commons.UiContext, item);

                listbox_DarkSource.Items.Add(element);
            }

        }

        public void Refresh()
        {
            // The result is not used here; the children are then refreshed one by one.
            Commons.UiContext.Observation.Baskets.GetBaskets_Master();

            foreach (var l_element in listbox_DarkSource.Items)
                (l_element as UserControl_Master).Refresh();
        }

        #region Events

        private void listbox_DarkSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting the index to -1 clears every selection as soon as it happens, so list
            // entries never stay selected.
            listbox_DarkSource.SelectedIndex = -1;
        }

        private void textbox_hot_pixel_TextChanged(object sender, TextChangedEventArgs e)
        {
            int val;
            // Unparsable text and calls made during initialization are ignored. Set is only
            // enabled here, never disabled, even when the stored value is typed back.
            if (!IsInitialized || !int.TryParse(textbox_hot_pixel.Text, out val))
                return;

            if (ProcessParameters.Master.HotPixelNbSigmaThreshold != val)
            {
                button_set.IsEnabled = true;
                button_set.Background = Brushes.LightCoral;
            }
        }

        private void textbox_flat_noise_threshold_TextChanged(object sender, TextChangedEventArgs e)
        {
            int val;
            if (!IsInitialized || !int.TryParse(textbox_flat_noise_threshold.Text, out val))
                return;

            if (ProcessParameters.Master.FlatNoiseXThreshold_pixel != val)
            {
                button_set.IsEnabled = true;
                button_set.Background = Brushes.LightCoral;
            }
        }

        #endregion Events

        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            int val;
            // Each box is stored only if it parses, so a box with invalid text keeps its previous
            // parameter value.
            if (int.TryParse(textbox_hot_pixel.Text, out val))
                ProcessParameters.Master.HotPixelNbSigmaThreshold = val;

            if (int.TryParse(textbox_flat_noise_threshold.Text, out val))
                ProcessParameters.Master.FlatNoiseXThreshold_pixel = val;

            // The master step status is reset before saving, so the saved observation includes the
            // new parameters and the reset status.
            Commons.UiContext.Observation.Process.Results.STATUS_MGR.Reset(Process.Common.ERallazoProcessStep.master);
            Commons.UiContext.Observation.Save();
            Commons.NotifyDataChanged(null);

            // Only the highlight is cleared; the button stays enabled.
            button_set.Background = m_default_background;

        }

        private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int w_val;
            // Same filter as the other numeric boxes: each typed chunk must parse as an int.
            e.Handled = !int.TryParse(e.Text, out w_val);
        }

    }
}
