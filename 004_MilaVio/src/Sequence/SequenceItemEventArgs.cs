using System;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Classe gérant les arguments des évènements SequenceItem
    /// </summary>
    public class SequenceItemEventArgs : EventArgs
    {
        /// <summary>
        /// Séquence d'acquisition paramétrée
        /// </summary>
        public SequenceItem SEQUENCE_ITEM { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="p_seqItem">Séquence de référence</param>
        public SequenceItemEventArgs(SequenceItem p_seqItem)
        {
            // Holds the item as given, not a duplicate.
            SEQUENCE_ITEM = p_seqItem;
        }
    }
}
