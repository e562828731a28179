using System;
using System.Collections.Generic;

using MilaVio.Device;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Result of one sequence item run. Results are keyed by device type, so only one entry per
    /// type is kept.
    /// </summary>
    public class SequenceItem_result
    {
        // SequenceItem source
        public SequenceItem SOURCE_SEQITEM { get; set; }

        // Démarrage de la séquence
        public DateTime TIME_START { get; set; }

        // Terminaison de la séquence
        public DateTime TIME_END { get; set; }

        // Liste des résultats par périphérique
        public Dictionary<ERallazoDeviceType, DeviceRunResult> DEVICES_RESULT { get; set; }

        public SequenceItem_result()
        {
            // Both times stay at DateTime.MinValue until the run sets them.
            TIME_START = new DateTime();
            TIME_END = new DateTime();
            DEVICES_RESULT = new Dictionary<ERallazoDeviceType, DeviceRunResult>();
        }
    }
}
