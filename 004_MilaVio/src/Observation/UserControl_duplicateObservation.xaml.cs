using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Context;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;
using MilaVio.Observation;
using MilaVio.Config;

namespace MilaVio.Observation
{
    /// <summary>
    /// Logique d'interaction pour UserControl_duplicateObservation.xaml
    /// </summary>
    public partial class UserControl_duplicateObservation : UserControl
    {
        public RallazoObservation Observation
        {
            get { return (RallazoObservation)this.DataContext; }
            set
            {
                // Assigning only on change avoids raising DataContextChanged, and so a list
                // rebuild, for the same observation.
                if (this.DataContext != value)
                {
                    this.DataContext = value;
                }
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="UserControl_duplicateObservation"/> class.
        /// </summary>
        public UserControl_duplicateObservation()
        {
            InitializeComponent();
            this.LoadStrings();
        }


        /// <summary>
        /// Loads the strings.
        /// </summary>
        private void LoadStrings()
        {
            this.groupbox_duplicate.Header = RallazoStrings.UCDuplicateObs_groupDuplicate; // "Duplication"
            this.checkbox_object.Content = RallazoStrings.UCDuplicateObs_object; // "Object";
            this.checkbox_processParams.Content = RallazoStrings.UCDuplicateObs_ProcessParams; // "Process parameters";
            this.label_images.Content = RallazoStrings.UCDuplicateObs_images; // "Basket to keep";
        }


        /// <summary>
        /// Handles the Initialized event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void UserControl_Initialized(object sender, System.EventArgs e)
        {
            // Checkboxes start from the last choices stored in the configuration.
            this.checkbox_processParams.IsChecked = RallazoConfig.INSTANCE.SessionDuplicateProcessParams;
            this.checkbox_object.IsChecked = RallazoConfig.INSTANCE.SessionDuplicateObject;
            UpdateUI();
        }


        /// <summary>
        /// Handles the DataContextChanged event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateUI();
        }


        /// <summary>
        /// Updates the UI.
        /// </summary>
        public void UpdateUI()
        {
            // Before initialization the named controls may not exist, so the list is left
            // untouched.
            if(!IsInitialized)
            {
                return;
            }

            this.listbox_BasketSet.Items.Clear();
            if (this.Observation == null)
            {
                return;
            }

            foreach (RallazoBasket basket in this.Observation.Baskets.Values)
            {
                // Each checkbox carries its basket in DataContext; GetNewObservation reads it back
                // from there.
                CheckBox newBox = new CheckBox()
                {
                    DataContext = basket,
                    Content = basket.Header.Name,
                    IsChecked = basket.Header.Duplicated
                };
                this.listbox_BasketSet.Items.Add(newBox);
            }
        }


        /// <summary>
        /// Gets the new observation.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public RallazoObservation GetNewObservation(string name)
        {
            bool duplicateObject = this.checkbox_object.IsChecked.Value;
            bool dupplicateProcessParams = this.checkbox_processParams.IsChecked.Value;
            // The choices are saved to the configuration even when no observation is set and null
            // is returned.
            RallazoConfig.INSTANCE.SessionDuplicateObject = this.checkbox_object.IsChecked.Value;
            RallazoConfig.INSTANCE.SessionDuplicateProcessParams = dupplicateProcessParams;

            if (Observation == null)
            {
                return null;
            }

            // Clone the object.
            RallazoObservation newObs = this.Observation.Duplicate(name, duplicateObject, dupplicateProcessParams, false);

            // Manage the baskets.
            newObs.Baskets.Clear();
            foreach (CheckBox checkbox in this.listbox_BasketSet.Items)
            {
                // The basket is duplicated before Clear so the source observation's basket is not
                // emptied.
                RallazoBasket obsBasket = (checkbox.DataContext as RallazoBasket).Duplicate();
                if (!checkbox.IsChecked.Value)
                {
                    obsBasket.Clear();
                }

                newObs.Baskets.Add(obsBasket.Header.Id, obsBasket);
            }

            // Reset stored calculations.
            newObs.ResetProcess();
            return newObs;
        }
    }
}
