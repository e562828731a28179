/*
 * A WPF control for an observation acquisition source that finds its source through DataContext.
 * It fills its labels from localized strings, offers the sequence's DefaultParams as the selected
 * item, and passes assignments to SynchronizeLink. It re-raises selection changes under its own
 * name. Its buttons bring up or open the session window of the main window, or show the shared
 * sequence editor for the current sequence.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Log;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Device.Rotator;
using MilaVio.Observation.Process;


namespace MilaVio.Sequence.Observation
{
    ///<summary>
    ///A user control allowing to define a RALLAZO Sequence for observation
    ///</summary>
    public partial class UserControl_AcqSource_SequenceObs : UserControl, Acquisition.IAcqSource_UserControl
    {
        private AcqSource_SequenceObs SOURCE
        {
            get
            {
                // Gives null whenever DataContext is not an AcqSource_SequenceObs.
                return DataContext as AcqSource_SequenceObs;
            }
        }
        private RallazoSequence SEQUENCE
        {
            get
            {
                // Gives null when there is no source, so callers must handle a null sequence.
                if (SOURCE == null)
                    return null;
                return SOURCE.SEQUENCE;
            }
        }

        public event EventHandler OnSourceModified;
        public event SequenceItemEventHandler SelectedSequenceItemChanged;

        public UserControl_AcqSource_SequenceObs()
        {
            InitializeComponent();
            // This must run after InitializeComponent, because the named labels exist only once it
            // has run.
            LoadStrings();
        }

        private void LoadStrings()
        {
            label_seqName.Content = MilaVio.Resources.Localization.RallazoStrings.UC_AcqSrc_SeqObs_Sequence;
            label_obs.Content = MilaVio.Resources.Localization.RallazoStrings.UC_AcqSrc_SeqObs_Observation;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SOURCE == null)
                return;
        }

        #region IAcqSource_UserControl
        public SequenceItem SelectedItem
        {
            get
            {
                // The getter returns DefaultParams and not the last value set. The setter passes
                // the value to SynchronizeLink and does not store it.
                return SEQUENCE.DefaultParams;
            }
            set
            {
                SEQUENCE.SynchronizeLink(value);
            }
        }
        #endregion IAcqSource_UserControl


        public void NotifySequenceItemSelectionChanged(object sender, SequenceItemEventArgs e)
        {
            // The event is re-raised with this control as the sender, and nothing happens when
            // there are no subscribers.
            if (SelectedSequenceItemChanged != null)
                SelectedSequenceItemChanged(this, e);
        }

        private void button_session_Click(object sender, RoutedEventArgs e)
        {
            WindowMain mainWnd = null;
            // Scans every open window of the application and keeps the last WindowMain it finds.
            foreach(Window w in Application.Current.Windows)
            {
                if(w is WindowMain)
                    mainWnd = (WindowMain)w;
            }

            if(mainWnd != null)
            {
                // A visible session window is brought to the front. Otherwise the main window's
                // new-session handler is called to open it.
                if (mainWnd.m_winSession.IsVisible)
                {
                    mainWnd.m_winSession.Activate();
                }
                else
                    mainWnd.Button_NewSession_Click(this, new RoutedEventArgs());
            }
        }

        private void button_edit_Click(object sender, RoutedEventArgs e)
        {
            // The editor is the single instance held by the running context. Its owner is set to
            // the window hosting this control and its source to the current sequence, and then it
            // is shown without being modal.
            Window_SequenceEditor win = Common.Context.RallazoRunningContext.Instance.WinSeqEditor;
            win.Owner = Window.GetWindow(this);
            win.SetSource(SEQUENCE);
            win.Show();
        }

        private void combobox_sequence_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        
    }
}
