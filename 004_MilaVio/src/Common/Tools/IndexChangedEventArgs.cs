using System;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Carries the new index of an IndexChanged event.
    /// </summary>
    public class IndexChangedEventArgs : EventArgs
    {
        public int Index { get; set; }

        public IndexChangedEventArgs(int index)
        {
            Index = index;
        }
    }
}
