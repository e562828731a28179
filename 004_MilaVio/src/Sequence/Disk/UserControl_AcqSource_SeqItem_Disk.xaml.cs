/*
 * Code-behind for the editor of one disk sequence item. Its DataContext is expected to be an
 * AcqSource_ItemDisk. When the DataContext changes or SelectedItem is set, the item's root name
 * and start index are pushed into the embedded ucAcqToDisk control. When that control reports a
 * change, its values are copied back into the item, the source is saved, and OnSourceModified is
 * raised so the hosting view can react.
 */
namespace MilaVio.Sequence.Disk
{
    using System.Windows.Controls;
    using System.Windows;
    using System;

    using MilaVio.Acquisition;
    using MilaVio.Acquisition.Context;


    /// <summary>
    /// Interaction logic for UserControl_AcqSource_SeqItem_Disk.xaml
    /// </summary>
    public partial class UserControl_AcqSource_SeqItem_Disk : UserControl, IAcqSource_UserControl
    {

        //
        // Events
        //
        public event EventHandler OnSourceModified;
        public event SequenceItemEventHandler SelectedSequenceItemChanged;

        // Convert DataContext
        AcqSource_ItemDisk ACQ_SOURCE_DISK { get { return this.DataContext as AcqSource_ItemDisk; } }

        public UserControl_AcqSource_SeqItem_Disk()
        {
            InitializeComponent();
        }
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Hooks the child control's change notification so edits flow back into the item.
            ucAcqToDisk.OnInfoChanged += OnDiskItemChanged;
        }

        private void NotifyOnSourceModified()
        {
            if (OnSourceModified != null)
            {
                OnSourceModified(this, new EventArgs());
            }
        }

        /// <summary>
        /// Relays a selection change from elsewhere, replacing the sender with this control.
        /// </summary>
        public void NotifySequenceItemSelectionChanged(object sender, SequenceItemEventArgs e)
        {
            if (SelectedSequenceItemChanged != null)
            {
                SelectedSequenceItemChanged(this, e);
            }
        }

        #region Interface graphique
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Does nothing when the new DataContext is not an AcqSource_ItemDisk, for example when it is
            // cleared to null.
            if (ACQ_SOURCE_DISK != null) InitUI( ACQ_SOURCE_DISK.ITEM_DISK);
        }
        

        private void InitUI(SequenceItem_Disk diskItem)
        {
            if (diskItem == null)
            {
                return;
            }

            ucAcqToDisk.RootFilename = diskItem.RootName;
            ucAcqToDisk.StartingIndex = diskItem.StartIndex;
        }
        #endregion



        public SequenceItem SelectedItem
        {
            get
            {
                return ACQ_SOURCE_DISK.ITEM_DISK;
            }
            set
            {
                ACQ_SOURCE_DISK.SEQUENCE_ITEM = value;
                //Mise à jour de l'interface utilisateur
                InitUI(ACQ_SOURCE_DISK.ITEM_DISK);
            }
        }

        /// <summary>
        /// The order matters: the fields are copied into the item before Save so the saved file
        /// holds the new values, and listeners are notified last. The folder is assigned through
        /// Folder, which the item only uses when UseSessionFolder is false.
        /// </summary>
        private void OnDiskItemChanged(object sender, EventArgs e)
        {
            if (ACQ_SOURCE_DISK.ITEM_DISK != null)
            {
                ACQ_SOURCE_DISK.ITEM_DISK.RootName = ucAcqToDisk.RootFilename;
                ACQ_SOURCE_DISK.ITEM_DISK.Folder = ucAcqToDisk.Folder.FullName;
                ACQ_SOURCE_DISK.ITEM_DISK.StartIndex = ucAcqToDisk.StartingIndex;
            }
            //On sauvegarde
            ACQ_SOURCE_DISK.Save();

            SequenceItemEventArgs evtArgs = new SequenceItemEventArgs(this.SelectedItem); ;

            //Bubble Events
            this.NotifyOnSourceModified();
        }
    }
}
