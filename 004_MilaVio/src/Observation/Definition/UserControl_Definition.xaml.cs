/*
 * Provides two WPF user controls for editing an observation's definition. UserControl_Object edits
 * the observed object: it fills its controls from an observation object, writes each edit back to
 * that object, turns the target name and magnitude fields orange when they need attention, and
 * raises StatusChanged, DataChanged and ResetProcess for its parent. UserControl_Definition shows
 * the process name, hands the object and the session context to its child controls, colours both
 * section headers from their statuses, and on a context change resets the process results and
 * saves the observation. Both controls must be initialized before SetSource fills them, and
 * UserControl_Object refills itself whenever its visibility changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using MilaVio.Common.Units;
using MilaVio.Observation;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Common;
using MilaVio.Config;

namespace MilaVio.Observation.Definition
{
    /// <summary>
    /// Interaction logic for UserControl_Object.xaml
    /// </summary>
    public partial class UserControl_Object : UserControl
    {
        /// <summary>
        /// Raised each time the name highlight is re-evaluated or the type is switched, even when
        /// the typed text matches the stored name.
        /// </summary>
        public event EventHandler StatusChanged;
        /// <summary>
        /// Raised only when the user switches the object type between point-like and extended.
        /// </summary>
        public event EventHandler DataChanged;
        /// <summary>
        /// Raised only when the user types a name different from the object's current one.
        /// </summary>
        public event EventHandler ResetProcess;

        public RallazoObservationObject ObsObject { get; set; }
        /// <summary>
        /// Collapses the comment and target rows to zero height; ignored until the control is
        /// initialized.
        /// </summary>
        public bool ShowDetail
        {
            set
            {
                if (!IsInitialized)
                    return;
                rowComment.Height = row_target.Height = value ? GridLength.Auto : new GridLength(0);
            }
        }
        public bool ShowType
        {
            set
            {
                if (!IsInitialized)
                    return;

                row_type.Height = value ? GridLength.Auto : new GridLength(0);
            }
        }
        /// <summary>
        /// Set by user edits to the name or type and cleared by SetSource and by the save in
        /// UserControl_LostFocus.
        /// </summary>
        private bool HasChanged = false;
        /// <summary>
        /// Replaced in the constructor by the name box's own background so the orange highlights
        /// can be undone.
        /// </summary>
        private Brush BackgroundDefaultBrush = Brushes.Transparent;

        public UserControl_Object()
        {
            // The object is created before InitializeComponent so UpdateTextBoxTargetName at the
            // end of the constructor has a name to test.
            ObsObject = new RallazoObservationObject();

            InitializeComponent();
            LoadStrings();

            BackgroundDefaultBrush = textbox_targetName.Background;
            radiobutton_pointLike.Content = RallazoStrings.RallazoObjectType_PointLike;
            radiobutton_difuse.Content = RallazoStrings.RallazoObjectType_Diffuse;

            if (ObsObject != null)
                uc_EqCoords.DataContext = ObsObject.Coordinates;
            UpdateTextBoxTargetName();
        }

        void LoadStrings()
        {
            label_target.Content = RallazoStrings.UCObject_target;
            label_type.Content = RallazoStrings.UCObject_type;
            label_coordinates.Content = RallazoStrings.UCObject_coordinates;
            label_magnitude.Content = RallazoStrings.UCObject_magnitude;
            label_comment.Content = RallazoStrings.UCObject_comment;
        }

        public void SetPreviewMode()
        {
            IsEnabled = false;
        }

        void NotifyStatusChanged()
        {
            if (StatusChanged != null)
                StatusChanged(this, new EventArgs());
        }
        /// <summary>
        /// The object is stored at once, but the controls are filled later through the dispatcher,
        /// and not at all before initialization; UserControl_IsVisibleChanged calls this again to
        /// fill them.
        /// </summary>
        public void SetSource(RallazoObservationObject p_inSource)
        {
            ObsObject = p_inSource;
            HasChanged = false;
            
            if (!IsInitialized)
                return;

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                if (ObsObject.ObjectType == ERallazoObjectType.PointLike)
                    radiobutton_pointLike.IsChecked = true;
                else
                    radiobutton_difuse.IsChecked = true;

                uc_EqCoords.DataContext = ObsObject.Coordinates;

                // Setting the name box fires its TextChanged handler, which finds the name
                // unchanged and so only refreshes the highlight without raising ResetProcess.
                textbox_targetName.Text = ObsObject.Name;
                // Setting the magnitude box runs textbox_magnitude_TextChanged, which parses the
                // text back into Magnitude.
                textbox_magnitude.Text = ObsObject.Magnitude.ToString();
                textbox_targetComment.Text = ObsObject.Description;
            }));
        }

        /// <summary>
        /// A real name change marks the name as defined, flags the control for saving and raises
        /// ResetProcess; the highlight refresh and StatusChanged run even when the text already
        /// matches.
        /// </summary>
        private void textbox_targetName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ObsObject.Name != textbox_targetName.Text)
            {
                ObsObject.Name = textbox_targetName.Text;
                ObsObject.IsNameDefined = true;
                HasChanged = true;
                ResetProcess?.Invoke(this, new EventArgs());
            }
            UpdateTextBoxTargetName();
        }


        /// <summary>
        /// Orange means the name is empty or has not yet been confirmed through IsNameDefined.
        /// </summary>
        void UpdateTextBoxTargetName()
        {
            if (ObsObject.Name.Length > 0 && ObsObject.IsNameDefined)
                textbox_targetName.Background = BackgroundDefaultBrush;
            else
                textbox_targetName.Background = Brushes.Orange;

            NotifyStatusChanged();
        }

        private void radiobutton_pointLike_Click(object sender, RoutedEventArgs e)
        {
            // Only a switch between the two types counts: clicking the button that already matches
            // ObjectType changes nothing and raises no event.
            if (radiobutton_pointLike.IsChecked.HasValue || radiobutton_difuse.IsChecked.HasValue)
            {
                if (radiobutton_pointLike.IsChecked.Value && ObsObject.ObjectType == ERallazoObjectType.Extended)
                {
                    HasChanged = true;
                    ObsObject.ObjectType = ERallazoObjectType.PointLike;
                    if (DataChanged != null)
                        DataChanged(this, new EventArgs());

                    radiobutton_difuse.Background = radiobutton_pointLike.Background = BackgroundDefaultBrush;
                    NotifyStatusChanged();
                }
                else if (radiobutton_difuse.IsChecked.Value && ObsObject.ObjectType == ERallazoObjectType.PointLike)
                {
                    HasChanged = true;
                    ObsObject.ObjectType = ERallazoObjectType.Extended;
                    if (DataChanged != null)
                        DataChanged(this, new EventArgs());

                    radiobutton_difuse.Background = radiobutton_pointLike.Background = BackgroundDefaultBrush;
                    NotifyStatusChanged();
                }
            }
            else
            {
                radiobutton_difuse.Background = radiobutton_pointLike.Background = Brushes.Orange;
                NotifyStatusChanged();
            }
        }

        /// <summary>
        /// Empty text sets Magnitude to 0 and highlights the box; text that does not parse, such as
        /// "abc", is highlighted while Magnitude keeps its previous value. Magnitude edits do not
        /// set HasChanged.
        /// </summary>
        private void textbox_magnitude_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textbox_magnitude.Text.Length == 0)
            {
                ObsObject.Magnitude = 0.0;
                textbox_magnitude.Background = Brushes.Orange;
                return;
            }

            if (RallazoConvert.TryParse(textbox_magnitude.Text, out double dResult))
            {
                ObsObject.Magnitude = dResult;
                textbox_magnitude.Background = BackgroundDefaultBrush;
            }
            else if(textbox_magnitude.Text.Length > 0)
            {
                textbox_magnitude.Background = Brushes.Orange;
            }

        }


        /// <summary>
        /// Copies every keystroke into Description without setting HasChanged.
        /// </summary>
        private void textbox_targetComment_TextChanged(object sender, TextChangedEventArgs args)
        {
            ObsObject.Description = textbox_targetComment.Text;
        }

        /// <summary>
        /// LostFocus is a bubbling routed event, so this runs when focus leaves any child control;
        /// a pending change triggers one save and then the flag is cleared.
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (HasChanged)
            {
                UpdateFile();
                HasChanged = false;
            }
        }
        /// <summary>
        /// Saves the observation the running context holds as active, if there is one, rather than
        /// ObsObject itself.
        /// </summary>
        private void UpdateFile()
        {
            if (RallazoRunningContext.Instance.ActiveObservation != null)
                RallazoRunningContext.Instance.ActiveObservation.Save();
        }
        /// <summary>
        /// Puts the caret at the end of the name and highlights it while it still equals the
        /// default new-observation name; does nothing before initialization.
        /// </summary>
        public void InviteUserToCheckName()
        {   
            if(!IsInitialized)
                return;
            
            textbox_targetName.ToolTip = RallazoStrings.UCObject_checkName;
            textbox_targetName.Focus();
            textbox_targetName.CaretIndex = textbox_targetName.Text.Length;
            if (textbox_targetName.Text == RallazoObservationObject.NewObservationName)
                textbox_targetName.Background = Brushes.Orange;
        }

        /// <summary>
        /// Clicking the name box counts as accepting the current name: it becomes defined and will
        /// be saved on focus loss. A triple click selects the whole text.
        /// </summary>
        private void textbox_targetName_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!ObsObject.IsNameDefined)
            {
                ObsObject.IsNameDefined = true;
                HasChanged = true;
                UpdateTextBoxTargetName();
            }

            if (e.ClickCount == 3)
                textbox_targetName.SelectAll();
        }

        private void textbox_targetComment_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 3)
                textbox_targetComment.SelectAll();
        }

        /// <summary>
        /// Runs on both showing and hiding, refilling the controls from the current object.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetSource(ObsObject);
        }
    }

    /// <summary>
    /// Interaction logic for UserControl_Definition.xaml
    /// </summary>
    public partial class UserControl_Definition : UserControl
    {
        public event EventHandler StatusChanged;
        public event EventHandler DefinitionChanged;
        public event EventHandler ResetProcess;

        public RallazoObservation OBSERVATION { get; set; }
        /// <summary>
        /// Snapshot of the context taken in SetSource and after each results reset;
        /// uc_session_OnDataChanged compares the live context against it to detect real changes.
        /// </summary>
        private RallazoContext m_oldContext = new RallazoContext();

        public UserControl_Definition()
        {
            OBSERVATION = new RallazoObservation();

            InitializeComponent();
            LoadStrings();
        }

        void LoadStrings()
        {
            ucObjectHeader.HeaderText = RallazoStrings.UCDefinition_Object;
            ucContextHeader.HeaderText = RallazoStrings.UCDefinition_Context;
        }

        public void SetPreviewMode()
        {
        }

        void NotifyStatusChanged()
        {
            if (StatusChanged != null)
                StatusChanged(this, new EventArgs());
        }

        /// <summary>
        /// The observation is stored even when the control is not initialized or the source is
        /// null, but nothing is filled in that case.
        /// </summary>
        public void SetSource(RallazoObservation p_inSource)
        {
            OBSERVATION = p_inSource;

            if (!IsInitialized || OBSERVATION == null)
                return;

            m_oldContext = OBSERVATION.Context.Duplicate();

            // Uses the identifier's text when the process is not in the inventory; otherwise uses
            // the definition name plus any subtype, so name "A" with subtype "B" shows as "A B".
            string processName = OBSERVATION.Process.ProcessIdentifier.ToString();
            if (RallazoRunningContext.Instance.ProcessInventory.ContainsKey(OBSERVATION.Process.ProcessIdentifier))
            {
                ObsProcessDefinition definition = RallazoRunningContext.Instance.ProcessInventory[OBSERVATION.Process.ProcessIdentifier].Definition;
                processName = definition.Name;
                if (definition.SubtypeName.Length > 0)
                    processName = processName + " " + definition.SubtypeName;
            }
            label_process_value.Content = processName;

            ucObject.SetSource(OBSERVATION.ObsObject);
            // The type row is hidden for Echelle processes and shown for all others.
            ucObject.ShowType = !OBSERVATION.Process.ProcessIdentifier.IsEchelle();

            ucContext.SetSessionContext(OBSERVATION.Context);
            UpdateIhmColor();
        }

        public void InviteUserToCheckName()
        {
        }

        /// <summary>
        /// Child status changes are ignored until the control is loaded; after that they recolour
        /// the headers and are passed on.
        /// </summary>
        private void OnChildStatusChanged(object sender, EventArgs args)
        {
            if (!IsLoaded)
                return;

            UpdateIhmColor();
            NotifyStatusChanged();
        }

        private void uc_session_OnDataChanged(object sender, EventArgs e)
        {
            // The snapshot is refreshed after a reset, so only a further context change resets the
            // results again. The observation is saved every time.
            if (!m_oldContext.IsEqual(OBSERVATION.Context))
            {
                OBSERVATION.Process.Results.STATUS_MGR.Reset();
                m_oldContext = OBSERVATION.Context.Duplicate();
            }

            UpdateIhmColor();
            OBSERVATION.Save();
            NotifyStatusChanged();
        }

        /// <summary>
        /// Needs an initialized control and an observation, otherwise does nothing; each header
        /// takes the brush for its own Status.
        /// </summary>
        private void UpdateIhmColor()
        {
            if (!IsInitialized || OBSERVATION == null)
                return;

            ucObjectHeader.HeaderBackground = RallazoStatus.GetBrush(OBSERVATION.ObsObject.Status, false);
            ucContextHeader.HeaderBackground = RallazoStatus.GetBrush(OBSERVATION.Context.Status, false);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateIhmColor();
        }

        /// <summary>
        /// Re-raised with the original sender and arguments, so listeners see the object control as
        /// the sender; ucObject_ResetProcess below forwards the same way.
        /// </summary>
        private void ucObject_DataChanged(object sender, EventArgs e)
        {
            DefinitionChanged?.Invoke(sender, e);
        }

        private void ucObject_ResetProcess(object sender, EventArgs e)
        {
            ResetProcess?.Invoke(sender, e);
        }
    }
}
