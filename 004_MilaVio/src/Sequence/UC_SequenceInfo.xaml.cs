/*
 * Shows a sequence's name and one label per item summary in a list box; SetSource stores the
 * sequence and redraws at once.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace MilaVio.Sequence
{
    /// <summary>
    ///   Logique d'interaction pour UC_SequenceInfo.xaml
    /// </summary>
    public partial class UC_SequenceInfo : UserControl
    {
        public UC_SequenceInfo()
        {
            InitializeComponent();
        }

        private RallazoSequence SEQUENCE { get; set; }

        public void SetSource(RallazoSequence p_seq)
        {
            SEQUENCE = p_seq;
            UpdateUI();
        }

        
        public void UpdateUI()
        {
           // The list is emptied before the null check, so a null source clears the items but
           // leaves the previous name in label_name.
           listbox_main.Items.Clear();

           if (SEQUENCE == null) return;

            label_name.Content = SEQUENCE.Name;
            foreach (SequenceItem seqItem in SEQUENCE.dicSequence.Values)
            {

                // Each row shows the item's Summary text, in the order dicSequence enumerates its
                // values.
                var newLabel = new Label { Content = seqItem.Summary() };


                listbox_main.Items.Add(newLabel);
            }
        }
 
    }
}
