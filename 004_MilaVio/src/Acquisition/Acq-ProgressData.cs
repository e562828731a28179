using System;

namespace MilaVio.Acquisition
{

    /// <summary>
    /// Donn√©es d'avancement de l'acquisition
    /// </summary>
    public class AcqProgressData
    {
        /// <summary>
        /// Compteur d'image courante
        /// </summary>
        public int CURRENT;
        /// <summary>
        /// Nombre total d'image (dans la s√©rie ou dans l'observation)
        /// </summary>
        public int COUNT;
        /// <summary>
        /// Instant de d√©but de l'acquistion
        /// </summary>
        public DateTime START_TIME;
        /// <summary>
        /// Dur√©e de l'acquisition
        /// </summary>
        public TimeSpan DURATION;

        /// <summary>
        /// Constructeur
        /// </summary>
        public AcqProgressData()
        {
            // A new instance starts at image 0 of 1, with the start time taken when it is
            // constructed.
            CURRENT = 0;
            COUNT = 1;
            START_TIME = DateTime.Now;
            DURATION = new TimeSpan();
        }

        /// <summary>
        /// Constructeur de copie
        /// </summary>
        /// <param name="data"></param>
        public AcqProgressData(AcqProgressData data)
        {
            // Copies the four values. The source must not be null.
            CURRENT = data.CURRENT;
            COUNT = data.COUNT;
            START_TIME = data.START_TIME;
            DURATION = data.DURATION;
        }

        /// <summary>
        /// Affection de valeurs
        /// </summary>
        /// <param name="current"></param>
        /// <param name="count"></param>
        /// <param name="startTime"></param>
        /// <param name="duration"></param>
        public AcqProgressData Set(int current, int count, DateTime startTime, TimeSpan duration)
        {
            // No range check is made between current and count. Returning this allows calls to be
            // chained.
            CURRENT = current;
            COUNT = count;
            START_TIME = startTime;
            DURATION = duration;

            return this;
        }
    }

    /// <summary>
    /// Donn√©es d'avancement de l'acquisition contenant l'√©tat du processus d'acquisition
    /// </summary>
    public class AcqProgressStatus
    {

        /// <summary>
        /// Donn√©es d'avancement de l'acquisition d'image
        /// </summary>
        public AcqProgressData IMAGE = new AcqProgressData();

        /// <summary>
        /// Donn√©es d'avancement de l'acquisition de la s√©rie
        /// </summary>
        public AcqProgressData SERIE = new AcqProgressData();

        /// <summary>
        /// Donn√©es d'avancement de l'acquisition de la montage
        /// </summary>
        public AcqProgressData TOTAL = new AcqProgressData();
        
        /// <summary>
        /// Mode Preview
        /// </summary>
        public PreviewMode IsPreview = new PreviewMode();

        /// <summary>
        /// Indicateur du processus de t√©l√©chargement en cours
        /// </summary>
        public bool IsDownloadingImage = false;

        /// <summary>
        /// Indique si le processus d'acquisition est en cours
        /// </summary>
        public bool IsWorking = false;

        /// <summary>
        /// Indique si le processus d'acquisition est termin√©
        /// </summary>
        public bool IsFinished = false;
        
        /// <summary>
        /// Copie de l'état d'avancement
        /// </summary>
        /// <returns></returns>
        public AcqProgressStatus Duplicate()
        {
            // IsPreview, IMAGE, SERIE and TOTAL are duplicated, so the copy and the source do not
            // share those objects.
            return new AcqProgressStatus()
            {
                IMAGE = new AcqProgressData(IMAGE),
                SERIE = new AcqProgressData(SERIE),
                TOTAL = new AcqProgressData(TOTAL),
                IsPreview = IsPreview.Duplicate(),
                IsDownloadingImage = IsDownloadingImage,
                IsWorking = IsWorking,
                IsFinished = IsFinished
            };
        }

        /// <summary>
        /// Incr√©mente le Start_time d'un offset pour tenir compte des s√©ries avec plusieurs poses de m√™me dur√©e 
        /// </summary>
        /// <param name="p_tsOffset">dur√©e √† ajouter au Start_Time</param>
        public void Increase(TimeSpan p_tsOffset)
        {

            // Only the series and total start times move. The image start time is left as it is.
            SERIE.START_TIME = SERIE.START_TIME.Add(p_tsOffset);
            TOTAL.START_TIME = TOTAL.START_TIME.Add(p_tsOffset);
        }

    }//[del]AcqProgressStatus


    public class AcqProgressStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Starts with a fresh status, so PROGRESS_STATUS is not null when the default constructor
        /// is used.
        /// </summary>
        public AcqProgressStatus PROGRESS_STATUS = new AcqProgressStatus();

        public AcqProgressStatusEventArgs()
            : base()
        {
        }

        public AcqProgressStatusEventArgs(AcqProgressStatus a)
            : base()
        {
            // Stores the given status as is, without copying it.
            PROGRESS_STATUS = a;
        }

    }//[del]AcqProgressStatusEventArgs
}
