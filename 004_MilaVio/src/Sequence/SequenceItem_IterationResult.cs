using System;
using System.Collections.Generic;

using MilaVio.Device;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Result of one iteration of a sequence item. It is keyed by the full device identifier, so
    /// two devices of the same type keep separate entries.
    /// </summary>
    public class SequenceItem_IterationResult
    {
        // SequenceItem source
        public SequenceItem SOURCE_SEQITEM { get; set; }

        // Démarrage de la séquence
        public DateTime TIME_START_SEQUENCE { get; set; }

        // Démarrage de l'itération
        public DateTime TIME_START_ITERATION { get; set; }

        // Terminaison de la séquence
        public DateTime TIME_END { get; set; }

        // Numéro d'itération
        public int ITERATION { get; set; }

        // Liste des résultats par périphérique
        public Dictionary<DeviceIdentifier, DeviceRunResult> DEVICES_RESULT { get; set; }

        public SequenceItem_IterationResult()
        {
            TIME_START_SEQUENCE = new DateTime();
            TIME_START_ITERATION = new DateTime();
            TIME_END = new DateTime();
            // Iterations are numbered from 1 unless set otherwise.
            ITERATION = 1;
            DEVICES_RESULT = new Dictionary<DeviceIdentifier, DeviceRunResult>();
        }
    }
}
