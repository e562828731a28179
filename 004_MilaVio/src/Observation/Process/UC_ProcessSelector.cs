/*
 * Lets the user pick a process in two stages, a type combo and a subtype combo, and announces the
 * chosen definition through ProcessChanged. SetProcesses groups the given definitions by type and
 * fills the type combo. Selecting a type refills the subtype combo from that group and preselects
 * the default subtype; selecting a subtype shows its description and raises the event. The
 * DefaultProcess setter moves both combos to a given identifier, and m_enable_edition, cleared
 * during SetProcesses and that setter, keeps those programmatic changes from raising
 * ProcessChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using MilaVio.Common.Context;
using MilaVio.Observation.Common;
using MilaVio.Observation;

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Interaction logic for UC_ProcessSelector.xaml
    /// </summary>
    public partial class UC_ProcessSelector : UserControl
    {
        #region Data

        /// <summary>
        /// Event fired upon process changed.
        /// </summary>
        public event EventHandler<ObsProcessDefinition> ProcessChanged;

        /// <summary>
        /// The list of Process, indexed by Process Type.
        /// </summary>
        private Dictionary<ERallazoProcessType, List<ObsProcessDefinition>> Processes = new Dictionary<ERallazoProcessType, List<ObsProcessDefinition>>();
        /// <summary>
        /// Its Subtype is consulted whenever the subtype combo is refilled, to preselect the
        /// matching entry.
        /// </summary>
        private RallazoProcessId m_default_process = RallazoProcessId.Unknown;

        /// <summary>
        /// The flag indicating whether the selection of Process is enabled or not.
        /// </summary>
        private bool m_enable_edition = true;

        #endregion

        #region C-Tors

        public UC_ProcessSelector()
        {
            InitializeComponent();

            LoadStrings();
        }

        private void LoadStrings()
        {
            label_process.Content = MilaVio.Resources.Localization.RallazoStrings.UCSessionContext_process;
        }

        #endregion

        #region Process definition

        public void SetProcesses(ObsProcessDefinition[] processes_definition)
        {
            // While false, the subtype selection handler returns early, so clearing and refilling
            // the combos here raises no ProcessChanged.
            m_enable_edition = false;

            Processes.Clear();

            combo_process_type.Items.Clear();
            combo_process_subtype.Items.Clear();

            foreach (ObsProcessDefinition def in processes_definition)
            {
                // Only the first definition of each type adds a type combo entry, so entries
                // follow first appearance. For example, definitions Alpy600/1, Lisa/1 and
                // Alpy600/2 give two entries, with two definitions listed under Alpy600.
                if (!Processes.ContainsKey(def.ID.Type))
                {
                    Processes.Add(def.ID.Type, new List<ObsProcessDefinition>());

                    combo_process_type.Items.Add(new ComboBoxItem()
                    {
                        Content = MilaVio.Common.Tools.RallazoEnum<ERallazoProcessType>.GetEnumName(def.ID.Type),
                        DataContext = def.ID.Type
                    });
                }

                Processes[def.ID.Type].Add(def);
            }

            // The type combo stays highlighted until the DefaultProcess setter selects a type,
            // which gives it the subtype combo's background.
            combo_process_type.Background = Brushes.LightCoral;

            m_enable_edition = true;
        }

        public RallazoProcessId DefaultProcess
        {
            get { return m_default_process; }

            set
            {
                // Stored before the combos move, so a subtype refill triggered by a type change
                // can already preselect value.Subtype.
                m_default_process = value;

                m_enable_edition = false;

                ComboBoxItem cb_type = combo_process_type.SelectedItem as ComboBoxItem;

                // Searches only when no type is selected or the selected one differs; if no entry
                // matches, the current selection stays.
                if (cb_type == null || ((ERallazoProcessType)cb_type.DataContext) != value.Type)
                {
                    for (int i = 0; i < combo_process_type.Items.Count; i++)
                        if (((ERallazoProcessType)((ComboBoxItem)combo_process_type.Items[i]).DataContext) == value.Type)
                        {
                            combo_process_type.SelectedIndex = i;
                            combo_process_type.Background = combo_process_subtype.Background;
                            break;
                        }
                }

                ComboBoxItem cb_subtype = combo_process_subtype.SelectedItem as ComboBoxItem;

                // The same check for the subtype runs after any type change, so it sees the
                // refilled subtype list.
                if (cb_subtype == null || ((ObsProcessDefinition)cb_subtype.DataContext).ID.Subtype != value.Subtype)
                {
                    for (int i = 0; i < combo_process_subtype.Items.Count; i++)
                        if (((ObsProcessDefinition)((ComboBoxItem)combo_process_subtype.Items[i]).DataContext).ID.Subtype == value.Subtype)
                        {
                            combo_process_subtype.SelectedIndex = i;
                            combo_process_subtype.Background = combo_process_subtype.Background;
                            break;
                        }
                }

                m_enable_edition = true;
            }
        }

        #endregion

        #region IHM event handler

        private void combo_process_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Subtype entries are always cleared first, so with no type selected the subtype combo
            // stays empty.
            combo_process_subtype.Items.Clear();

            ComboBoxItem cbi_type = combo_process_type.SelectedItem as ComboBoxItem;
            if (cbi_type == null)
                return;

            ERallazoProcessType type = (ERallazoProcessType)cbi_type?.DataContext;

            foreach (ObsProcessDefinition def in Processes[type])
            {
                int index = combo_process_subtype.Items.Add(new ComboBoxItem()
                {
                    Content = def.SubtypeName,
                    DataContext = def
                });

                // If several definitions share the default subtype, the last one stays selected.
                if (m_default_process.Subtype == def.ID.Subtype)
                    combo_process_subtype.SelectedIndex = index;
            }

            // A type with a single definition selects it and hides the subtype combo, since there
            // is nothing to choose.
            if (Processes[type].Count == 1)
            {
                combo_process_subtype.SelectedIndex = 0;
                combo_process_subtype.Visibility = Visibility.Collapsed;
            }
            else
                combo_process_subtype.Visibility = Visibility.Visible;
        }

        private void combo_process_subtype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_enable_edition)
                return;

            ComboBoxItem item = combo_process_subtype.SelectedItem as ComboBoxItem;

            ObsProcessDefinition def = item?.DataContext as ObsProcessDefinition;

            // A cleared combo has no selected item and so gives null here, which means refills
            // raise no event without a definition.
            if(def != null)
            {
                label_process_description.Content = def.Description;
                // The sender received by this handler is forwarded unchanged, with the selected
                // definition as event data.
                ProcessChanged?.Invoke(sender, def);
            }
        }

        #endregion
    }
}
