/*
 * Dialog that lists the basket headers of the given process definitions and returns the chosen one
 * in HEADER. SetSource fills the list and preselects the first entry. OK or a double click stores
 * the selected header and closes with a true result, while Cancel closes with false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Logique d'interaction pour Win_SelectBasket.xaml
    /// </summary>
    public partial class Win_SelectBasket : Window
    {
        #region Properties

        public BasketHeader HEADER { get; set; }

        #endregion Properties

        #region Attributes

        private ObsProcessDefinition[] m_arProcess = new ObsProcessDefinition[0];

        #endregion Attributes

        #region Constructors

        public Win_SelectBasket()
        {
            InitializeComponent();
            this.Title = RallazoStrings.WndSelectBasket_Title;
            this.button_cancel.Content = RallazoStrings.WndSelectBasket_Cancel;
            this.button_ok.Content = RallazoStrings.WndSelectBasket_Ok;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Any previous list is replaced. Headers are added in process order and then in each
        /// process's header order.
        /// </summary>
        public void SetSource(ObsProcessDefinition[] p_arProcess)
        {
            this.m_arProcess = p_arProcess;

            this.listbox.Items.Clear();

            List<BasketId> ar_basketIds = new List<BasketId>();

            foreach (ObsProcessDefinition obsProc in p_arProcess)
            {
                foreach (BasketHeader header in obsProc.BasketHeader_LIST)
                {
                    // Object baskets are always listed, even when repeated. Any other class is
                    // listed once per id across all processes. Example: two processes that each
                    // hold the same non-Object basket id plus one Object basket give one entry for
                    // the shared id and two Object entries.
                    if (header.Id.RallazoType.Value != EnumRallazoImageClass.Object && ar_basketIds.Contains(header.Id))
                    {
                        continue;
                    }
                    ar_basketIds.Add(header.Id);
                    this.listbox.Items.Add(new ListBoxItem { Content = header.Name, DataContext = header });
                }
            }

            if (this.listbox.Items.Count > 0)
            {
                this.listbox.SelectedIndex = 0;
            }
        }

        #endregion Methods

        #region Events

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the dialog still returns true, and HEADER keeps its previous
            // value, which is null unless the caller set it.
            if (!(this.listbox.SelectedItem is ListBoxItem lbi))
            {
                this.DialogResult = true;
                return;
            }
            this.HEADER = lbi.DataContext as BasketHeader;
            this.DialogResult = true;
        }

        private void listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.listbox.SelectedItem != null)
            {
                this.button_ok.IsEnabled = true;
            }
            else
            {
                this.button_ok.IsEnabled = false;
            }
        }

        private void listbox_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // A double click takes the same path as OK and passes no event arguments.
            this.button_ok_Click(sender, null);
        }

        #endregion Events
    }
}
