/*
 * Dialog that names a new observation sequence for the session's current process. The constructor
 * captures the session's process id and a placeholder sequence. As the user types, the name is
 * checked against the sequence library, and the create button is enabled only for a name that is
 * non-empty and not already used. Create, by click or Enter, replaces SEQUENCE with an observation
 * sequence carrying that name and process id, then closes the dialog with a true result.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;
using MilaVio.Sequence.Observation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Logique d'interaction pour window_SequenceCreator.xaml
    /// </summary>
    public partial class Window_SequenceCreator : Window
    {
        #region Properties

        /// <summary>
        /// This text box is never shown. It is only read to restore the default background after a
        /// name was rejected.
        /// </summary>
        private TextBox m_defaultTextBox = new TextBox();

        /// <summary>
        /// Holds the last accepted name. Rejected input leaves it unchanged.
        /// </summary>
        private string SEQUENCE_NAME { get; set; }

        private RallazoProcessId PROCESS_ID { get; set; }

        public RallazoSequence SEQUENCE { get; set; }

        #endregion Properties

        #region Constructors

        public Window_SequenceCreator()
        {
            SEQUENCE_NAME = "";
            PROCESS_ID = RallazoRunningContext.Instance.Session.ProcessId;
            // This stays a plain RallazoSequence unless creation is confirmed, so callers should
            // read it only after a true dialog result.
            SEQUENCE = new RallazoSequence();

            InitializeComponent();
            this.Title = RallazoStrings.WndSeqCreator_Title;
            this.label_name.Content = RallazoStrings.WndSeqCreator_LabelName;
            this.label_lblProcess.Content = RallazoStrings.WndSeqCreator_Label_Process;
            this.button_cancel.Content = RallazoStrings.WndSeqCreator_ButtonCancel;
            this.button_createFromProcess.Content = RallazoStrings.WndSeqCreator_ButtonCreate;
        }

        #endregion Constructors

        #region Methods

        private void Window_Initialized(object sender, System.EventArgs e)
        {
            RallazoProcessId processId = RallazoRunningContext.Instance.Session.ProcessId;

            // An unknown process id is logged and the rest of this handler is skipped. In that
            // case the name check does not run here and the name field gets no focus.
            if (!RallazoRunningContext.Instance.ProcessInventory.ContainsKey(processId))
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.UnknownProcessId, processId));
                return;
            }
            this.label_process.Content = RallazoRunningContext.Instance.ProcessInventory[processId].Definition.Name;
            this.label_process.DataContext = processId;

            // Runs the name check once with null arguments, so the starting empty name is marked
            // invalid and the create button is disabled.
            this.textbox_name_TextChanged(null, null);
            this.textbox_name.Focus();
        }

        #endregion Methods

        #region Events

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void textbox_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sequenceName = this.textbox_name.Text;

            if (sequenceName.Length == 0)
            {
                this.textbox_name.Background = Brushes.LightCoral;
                this.button_createFromProcess.IsEnabled = false;
                return;
            }

            foreach (RallazoSequence seq in SequenceLibrary.Instance.SEQUENCES.Values)
            {
                // The comparison is exact and case-sensitive. With a stored sequence Night1,
                // typing Night1 is rejected but night1 is accepted.
                if (seq.Name == sequenceName)
                {
                    this.textbox_name.Background = Brushes.LightCoral;
                    this.button_createFromProcess.IsEnabled = false;
                    return;
                }
            }

            this.textbox_name.Background = this.m_defaultTextBox.Background;
            this.SEQUENCE_NAME = this.textbox_name.Text;
            this.button_createFromProcess.IsEnabled = true;
        }

        private void button_createFromProcess_Click(object sender, RoutedEventArgs e)
        {
            this.SEQUENCE = new RallazoSequence_Observation();
            this.SEQUENCE.Name = this.SEQUENCE_NAME;
            (this.SEQUENCE as RallazoSequence_Observation).PROCESS_TYPE = this.PROCESS_ID;

            this.DialogResult = true;
        }

        private void Textbox_name_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter creates the sequence only when the current name passed the check.
            if (e.Key == Key.Return && this.button_createFromProcess.IsEnabled)
            {
                this.button_createFromProcess_Click(sender, e);
            }
        }

        #endregion Events
    }
}
