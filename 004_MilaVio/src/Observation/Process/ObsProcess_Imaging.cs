/*
 * Runs the imaging pipeline for an observation. After the base class's master and pre-process
 * stages, object images are registered against the first image of the first pre-process basket,
 * then summed into one stack per basket. Registration hands each image to a BackgroundWorker taken
 * from a shared queue. A static lock guards that queue and the list of running workers, and
 * ProcessFinished refills the queue as each job ends. Images are kept in the imaging results,
 * keyed by basket id, and are replaced in place by their registered versions, which stacking then
 * reads. LoadProcessedImage rebuilds those arrays from saved step files.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Observation.Process.Step.Registration;
using MilaVio.Resources.Localization;

#endregion

#pragma warning disable 168
#pragma warning disable 219 

namespace MilaVio.Observation.Process
{


    public class ObsProcess_Imaging : ObsProcess
    {
        #region Vars protected

        /// <summary>
        /// Static, so every instance locks on the same object when it takes a worker from the
        /// queue, returns one, or scans its running-worker list. A string literal is interned, so
        /// any other lock on the same literal text shares this lock.
        /// </summary>
        protected static readonly string s_lock = "reglock";

        #endregion

        /// <summary>
        /// Everything one registration job needs. It is passed as the RunWorkerAsync argument and
        /// read back in ApplyReg from DoWorkEventArgs.Argument. The job reports its outcome through
        /// e.Result, not through the result field here.
        /// </summary>
        public class ApplyRegParams   // cf. BackgroundWorker"s DoWork delegate
        {
            public RallazoLogger                           tracer;
            public bool                                result;
            public ProcessStep_Registration            processReg;
            public MilaVio.Observation.Basket.BasketId           toProcessBasketId;
            public MilaVio.Observation.Basket.BasketId           referenceBasketId;
            /// <summary>
            /// Index, within the reference basket, of the image that all others are aligned to.
            /// ComputeRegistration always sets it to 0.
            /// </summary>
            public int                                 referenceImageIndex;
            public int                                 imageToProcessIndex;
            public bool                                saveFile;
            /// <summary>
            /// Destination of the registered image, built from the registration-step filename for
            /// this basket and image. It is filled in even when saveFile is false, but it is only
            /// used when saveFile is set.
            /// </summary>
            public System.IO.FileInfo                             fi;
        }

        /// <summary>
        /// Captures the current process and, when it can be found, the OS thread that runs the
        /// constructor. It formats CPU time, wall time since construction and peak memory as
        /// semicolon-separated log text.
        /// </summary>
        public class CProcessStats
        {
            private DateTime m_dtStart = DateTime.Now;
            public System.Diagnostics.Process m_Process = System.Diagnostics.Process.GetCurrentProcess();
            /// <summary>
            /// Stays null when no process thread matches the native id, so callers must check it
            /// before calling threadProcTime.
            /// </summary>
            public ProcessThread m_procThread;

            private long m_peakPagedMem;
            private long m_peakVirtualMem;
            private long m_peakWorkingSet;

            /// <summary>
            /// Wall time is measured from construction, because m_dtStart is initialised with the
            /// object.
            /// </summary>
            public CProcessStats()
            {
                int t     = Thread.CurrentThread.ManagedThreadId;
                int t_nat = AppDomain.GetCurrentThreadId();

                // Matches on the native id from AppDomain.GetCurrentThreadId, because
                // ProcessThread.Id is an OS thread id and differs from the managed id.
                foreach (ProcessThread thread in m_Process.Threads)
                {
                    if (thread.Id == t_nat)
                        m_procThread = thread;
                }
            }

            /// <summary>
            /// Snapshots the process's peak counters. Until this is called, the three fields are 0
            /// and ToString reports zeros.
            /// </summary>
            public void Peak()
            {
                m_peakPagedMem = m_Process.PeakPagedMemorySize64;
                m_peakVirtualMem = m_Process.PeakVirtualMemorySize64;
                m_peakWorkingSet = m_Process.PeakWorkingSet64;
            }

            public TimeSpan ElapsedTime()
            {
                return DateTime.Now - m_dtStart;
            }

            /// <summary>
            /// Uses the values captured by the last Peak call, plus the current total processor
            /// time in milliseconds.
            /// </summary>
            public override string ToString()
            {
                return "Physical memory usage : " + m_peakWorkingSet +
                       "Paged memory usage " + m_peakPagedMem +
                       "Virtual memory usage : " + m_peakVirtualMem +
                       "Processor time : " + m_Process.TotalProcessorTime.TotalMilliseconds;
            }

            /// <summary>
            /// Puts txt first, followed by "; " when txt is non-empty, then a row of ;-separated
            /// fields. For ";PROCESS ;; FINISHED" the output starts ";PROCESS ;; FINISHED; process
            /// ID ;" and then the id. Because txt becomes part of the format string, braces in it
            /// would be read as format items.
            /// </summary>
            public string ProcessProcTime(string txt)
            {
                return String.Format(txt + (txt.Length > 0 ? "; " : "") + "process ID ;{0}; Total processor time = ;{1};s; Real elapsed time = ;{2};s"               /***/
                                     /***/                  , m_Process.Id, m_Process.TotalProcessorTime.TotalSeconds, ElapsedTime().TotalSeconds);
            }

            /// <summary>
            /// Same layout as ProcessProcTime, but for the captured thread. It dereferences
            /// m_procThread, so it throws when that is null, which is why ApplyReg tests it first.
            /// </summary>
            public string threadProcTime(string txt)
            {
                return String.Format(txt + (txt.Length > 0 ? "; " : "") + "thread  ID ;{0}; Total Processor time = ;{1};s; Real elapsed time = ;{2};s"               /***/
                                     /***/                  , m_procThread.Id, m_procThread.TotalProcessorTime.TotalSeconds, ElapsedTime().TotalSeconds);
            }

        }


        #region Protected constructors

        /// <summary>
        /// Appends registration, stack and Final, in that order, to m_lstProcessStep. It also
        /// installs imaging-specific params and results, the types that DATA_IMAGING and PARAMS_IMG
        /// cast to.
        /// </summary>
        protected ObsProcess_Imaging(RallazoObservation p_observation, RallazoProcessId process_id) : base(p_observation, process_id)
        {
            m_lstProcessStep.Add(ERallazoProcessStep.registration);
            m_lstProcessStep.Add(ERallazoProcessStep.stack);
            m_lstProcessStep.Add(ERallazoProcessStep.Final);
            Params = new ProcessParams_Imaging();
            Results = new ProcessResults_Imaging();
        }

        #endregion

        #region Override

        /// <summary>
        /// Public form of the constructor, with the process id fixed to Image.
        /// </summary>
        public ObsProcess_Imaging(RallazoObservation p_observation) : this(p_observation, RallazoProcessId.Image)
        {
        }

        /// <summary>
        /// Registration and stack count as sub-steps; every other step is decided by the base
        /// class.
        /// </summary>
        public override bool IsSubStep(ERallazoProcessStep step)
        {
            if (step == ERallazoProcessStep.registration
                || step == ERallazoProcessStep.stack)
                return
                    true;

            return base.IsSubStep(step);
        }

        /// <summary>
        /// Returns a new process for the same observation, with the fresh params and results the
        /// constructor creates.
        /// </summary>
        public override ObsProcess CreateInstance()
        {
            return new ObsProcess_Imaging(OBSERVATION);
        }

        /// <summary>
        /// Tries to load previously pre-processed images 
        /// </summary>
        /// <returns>true if images could be loaded successfuly, false otherwise</returns>
        public override bool LoadProcessedImage(ProcessExecContext context, bool final_step = false)
        {
            // loadall is the return value. finish starts true, turns false after the first failed
            // load, and its current value is passed to every later Load call.
            var loadall = true;
            var finish = true;

            // A base failure is remembered but does not stop the step-specific loading below.
            if (!base.LoadProcessedImage(context))
                loadall = false;

            // Registration reads pre-process outputs. Only the images selected by the context are
            // loaded, plus image 0, which registration uses as the reference. Entries that are not
            // selected stay null in the array.
            if (context.Step == ERallazoProcessStep.registration)
            {
                foreach (var b in OBSERVATION.Baskets.GetBaskets_PreProcess())
                {
                    if (Params.BASKET_IMAGE_ID.Basket_All ||
                        Params.BASKET_IMAGE_ID.Basket_Id.IsEqual(b.Header.Id))
                    {
                        var images = new RallazoImageProcess[b.Count];
                        for (var i = 0; i < b.Count; i++)                       // erases previous baskets images
                        {
                            if (context.BasketImgId.Image_All || i == 0 ||
                                context.BasketImgId.Image == i)
                            {
                                images[i] = new RallazoImageProcess();
                                var file =
                                    OBSERVATION.Process.GetFilename(
                                                                    b.Header.Id,
                                                                    ERallazoProcessStep.preprocess, i, -1);
                                if (!images[i].Load(file, finish))
                                {
                                    loadall = false;
                                    finish = false;
                                }
                            }
                        }
                        // Arrays for other basket classes are still built and loaded, then
                        // discarded here.
                        if (b.Header.Id.RallazoType.Value == EnumRallazoImageClass.Object)                // keeps only object images
                            Results.Images[b.Header.Id] = images;
                    }
                }
            }

            // Stacking reads registration outputs and loads every image of each selected basket,
            // whatever image the context selects.
            if (context.Step == ERallazoProcessStep.stack)
            {
                foreach (var b in OBSERVATION.Baskets.GetBaskets_PreProcess())
                {
                    if (Params.BASKET_IMAGE_ID.Basket_All ||
                        Params.BASKET_IMAGE_ID.Basket_Id.IsEqual(b.Header.Id))
                    {
                        var images = new RallazoImageProcess[b.Count];
                        for (var i = 0; i < b.Count; i++)                       // erases previous baskets images
                        {
                            var file =
                                OBSERVATION.Process.GetFilename(
                                                                b.Header.Id,
                                                                ERallazoProcessStep.registration, i,
                                                                -1);
                            images[i] = new RallazoImageProcess();
                            if (!images[i].Load(file, finish))
                            {
                                loadall = false;
                                finish = false;
                            }
                        }

                        if (b.Header.Id.RallazoType.Value == EnumRallazoImageClass.Object)                     // keeps only object images
                            Results.Images[b.Header.Id] = images;
                    }
                }
            }

            return loadall;
        }

        /// <summary>
        /// When step files are requested, adds the single stack file of the main object basket,
        /// with image and sub-index -1, to the base list.
        /// </summary>
        public override List<Window_progressInfo.Duplicate_FileInfo> GetAllFiles(bool include_step_files,
                                                                                 bool include_final_files)
        {
            var lst = base.GetAllFiles(include_step_files, include_final_files);
            if (include_step_files)
                lst.Add(new Window_progressInfo.Duplicate_FileInfo(OBSERVATION.Process.GetFilename(OBSERVATION.Baskets.GetBasket_MainObject().Header.Id
                                                                                                    /***/ , ERallazoProcessStep.stack, -1, -1), false));

            return lst;
        }

        /// <summary>
        /// For each selected pre-process basket, when all images are requested (Image == -1) at
        /// pre-process or registration, lists one file per image index. Any other case, including a
        /// specific image or the stack step, lists one basket-level file with index -1. A 3-image
        /// basket at registration with Image == -1 gives indices 0, 1 and 2.
        /// </summary>
        public override List<Window_progressInfo.Duplicate_FileInfo> GetStepFiles(ERallazoProcessStep step,
                                                                                  BasketImageId basketImageId)
        {
            var lst = base.GetStepFiles(step, basketImageId);

            foreach (var b in OBSERVATION.Baskets.GetBaskets_PreProcess())
            {
                if (basketImageId.Basket_All || basketImageId.Basket_Id == b.Header.Id)
                {
                    if (basketImageId.Image == -1 &&
                        (step == ERallazoProcessStep.preprocess || step == ERallazoProcessStep.registration))
                    {
                        for (var j = 0; j < b.Count; j++)
                            lst.Add(new Window_progressInfo.Duplicate_FileInfo(OBSERVATION.Process.GetFilename(b.Header.Id, step, j, -1), false));
                    }
                    else
                        lst.Add(new Window_progressInfo.Duplicate_FileInfo(OBSERVATION.Process.GetFilename(b.Header.Id, step, -1, -1), false));
                }
            }

            return lst;
        }


        /// <summary>
        /// Base handling runs first, and a false there returns at once. Only registration and stack
        /// are dispatched here; any other step leaves result true. An exception from either step is
        /// logged with its message and turned into false.
        /// </summary>
        public override bool ProcessStep(ProcessExecContext contextStep)
        {
            if (!base.ProcessStep(contextStep))
                return false;
            var result = true;


            try
            {
                switch (contextStep.Step)
                {
                    case ERallazoProcessStep.registration:
                        result = ComputeRegistration();
                        break;

                    case ERallazoProcessStep.stack:
                        result = StackImage(contextStep.BasketImgId);
                        break;

                }

                if (result == false)
                    RallazoLogger.LogInfo(string.Format(RallazoStrings.ProcessStepCompute_Ko,
                                                      RallazoEnum<ERallazoProcessStep>.GetEnumName(contextStep.Step),
                                                      contextStep.BasketImgId),
                                        LogLevel.Basic, true);

            }
            catch (Exception ex)
            {
                Results.TRACER.Error(string.Format(RallazoStrings.ProcessFailure,
                                                                                    RallazoEnum<ERallazoProcessStep>.GetEnumName(contextStep.Step),
                                                                                    ex.Message),
                                                                        LogLevel.Basic, true);

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Runs the full pipeline in a fixed order: master, pre-process, registration, stack,
        /// final. Master and pre-process both run even if an earlier part failed. Each later stage
        /// runs only while every earlier one has succeeded, so the first failure there ends the
        /// chain with its own log line.
        /// </summary>
        public override bool ComputeProcess()
        {
            var result = true;
            var dt = DateTime.Now;
            var trace = Results.TRACER;

            if (!base.ComputeProcess())
                result = false;

            var context = ProcessExecContext.GetContextFullRun();
            if (ProcessMaster() == false)
            {
                trace.Info(RallazoStrings.SrlobservationProcess_trace_StoppedAtThermal);
                result = false;
            }

            if (ProcessPreProcess_All() == false)
            {
                trace.Info(RallazoStrings.SrlobservationProcess_trace_StoppedAtPreProcess);
                result = false;
            }



            if (result)
            {
                if (ComputeRegistration() == false)
                {
                    trace.Info(RallazoStrings.SrlobservationProcess_trace_StoppedAtRegistration);
                    result = false;
                }
            }


            if (result)
            {
                if (StackImage(new BasketImageId()) == false)
                {
                    trace.Info(RallazoStrings.SrlobservationProcess_trace_StoppedAtExtraction);
                    result = false;
                }
            }


            if (result)
            {
                if (ProcessFinal(context) == false)
                {

                    trace.Info(ERallazoProcessStep.Crop, RallazoStrings.RallazoObservationProcess_trace_StoppedAtFinal,
                                 LogLevel.Basic, false, false);
                    result = false;
                }
            }




            // Elapsed time is shown in seconds with two decimals; for example, 12340 ms prints as
            // "12.34".
            if (result)
                trace.Info(ERallazoProcessStep.@global,
                           string.Format(RallazoStrings.ProcessCompleted, ((DateTime.Now - dt).TotalMilliseconds / 1000D).ToString("0.00")),
                           LogLevel.Basic, false, false);

            return result;
        }

        /// <summary>
        /// The final file is the stack of the Object1 basket, so StackImage must already have
        /// filled that entry.
        /// </summary>
        public override bool SaveFinalFile()
        {

            return SaveFinalFile(DATA_IMAGING.Stack[BasketId.Object1].Img);
        }

        /// <summary>
        /// The normalized flat is built once, the first time its pixel buffer is found empty, and
        /// reused for later images. The row argument is half the master flat height, truncated: a
        /// 1023-row flat gives 511.
        /// </summary>
        public override bool ProcessPreProcess(RallazoBasket p_basket, int p_imageIndex)
        {
            var result = true;
            var trace = Results.TRACER;

            if ((Results.Master_FlatNormalized.DATA).Length == 0)
            {
                Results.Master_FlatNormalized = new RallazoImageProcess(Results.Master_Flat);
                ProcessStep_Master.NormalizeFlat(Results.Master_FlatNormalized, (int)((Results.Master_Flat.Height)/2D), trace);
            }

            RallazoImageProcess[] imgA;
            // On success, the pre-processed array replaces that basket's entry in the imaging
            // results. On failure, the entry is left as it was.
            if (base.ProcessPreProcessSingleImage(p_basket, p_imageIndex, out imgA) == false)
                result = false;
            else
                DATA_IMAGING.Images[p_basket.Header.Id] = imgA;

            return result;
        }

        /// <summary>
        /// Registers every selected image against image 0 of the first pre-process basket, then
        /// crops if asked. Baskets are handled one after another, while a basket's images run in
        /// parallel on pooled workers. Each basket's jobs must all finish before the next basket
        /// starts. Per-image outcomes go to the status manager. The method returns false only when
        /// saving the reference image fails.
        /// </summary>
        public virtual bool ComputeRegistration()
        {
            var dt = DateTime.Now;
            var trace = Results.TRACER;
            trace.LogText(ERallazoProcessStep.registration, RallazoStrings.RallazoOBservationProcess_Registration);

            var result = true;


            // Workers started for the current basket. The wait loop empties this list as they stop
            // being busy.
            var locks = new List<BackgroundWorker>(m_nbWorker);

            var baskets = OBSERVATION.Baskets.GetBaskets_PreProcess();

            CProcessStats proc = new CProcessStats();

            // The first pre-process basket supplies the reference, so the list must hold at least
            // one basket.
            BasketId refBasketId = baskets[0].Header.Id;


            // The shared offset starts from the full frame of the first stored image, taking its
            // last column and row index (1599 and 1199 for a 1600x1200 image). Every Apply call
            // receives this object, and the crop pass reads it afterwards.
            DATA_IMAGING.RegistrationOffset.Init((DATA_IMAGING.Images.Values.First()[0]).Width - 1,
                                         (DATA_IMAGING.Images.Values.First()[0]).Height - 1);

            foreach (var b in baskets)
            {
                var preg = new ProcessStep_Registration();       // instanciated here to avoid reinitialization

                if (!Params.BASKET_IMAGE_ID.Basket_All && Params.BASKET_IMAGE_ID.Basket_Id != b.Header.Id)
                    continue;

                var imgs = DATA_IMAGING.Images[b.Header.Id];

                for (var i = 0; i < imgs.Length; i++)
                {
                    // Image 0 of the reference basket is the reference itself. It is only marked
                    // done (unless the crop pass will do that) and saved when step results are
                    // kept. This test comes before the image filter, so the reference is handled
                    // even when another image is selected.
                    if (i == 0 && b.Header.Id == refBasketId) // Nothing to apply
                    {
                        if (!PARAMS_IMG.Registration.Crop)
                            UpdateStatus(ERallazoProcessStep.registration, b, i, true, false);
                        if (Params.SaveStepResults)
                        {
                            var file = OBSERVATION.Process.GetFilename(b.Header.Id, ERallazoProcessStep.registration, i, -1);
                            if (!imgs[i].Save(file, true, false))
                            {
                                RallazoLogger.LogError(
                                                   string.Format(
                                                                 RallazoStrings.RallazoObservationProcess_ApplyRegistrationToBasket_SaveError,
                                                                 file), LogLevel.Basic, true);
                                return false;
                            }
                        }
                        continue;
                    }

                    if (!Params.BASKET_IMAGE_ID.Image_All && Params.BASKET_IMAGE_ID.Image != i)
                        continue;

                    var param = new ApplyRegParams { tracer = trace
                                                   , result = result
                                                   , processReg = preg
                                                   , toProcessBasketId = b.Header.Id
                                                   , referenceBasketId = refBasketId
                                                   , referenceImageIndex = 0
                                                   , imageToProcessIndex = i
                                                   , saveFile = Params.SaveStepResults
                                                   , fi = new FileInfo(OBSERVATION.Process.GetFilename(b.Header.Id, ERallazoProcessStep.registration, i, -1))
                                                   };

                    // Each pass sleeps 250 ms but adds 1000 to timegone. So timegone % 10000 is 0
                    // on every tenth pass, about every 2.5 s, and a progress line with process CPU
                    // time is logged then.
                    var timegone = 0;

                    while (m_queueAvailableWorker.Count == 0)  // waits until a worker is available
                    {
                        Thread.Sleep(250);

                        proc.Peak();
                        timegone += 1000;
                        if (timegone % 10000 < 500)
                        {
                            RallazoLogger.LogError(proc.ProcessProcTime(";PROCESS ;;" + " INPROGRESS"), LogLevel.Basic, false);
                        }

                    }

                    // Dequeue, bookkeeping and event wiring all happen under s_lock, so
                    // ProcessFinished cannot enqueue and the wait loop cannot scan the list at the
                    // same moment.
                    lock (s_lock)
                    {
                        var curWorker = m_queueAvailableWorker.Dequeue();
                        locks.Add(curWorker);
                        // ProcessFinished queues a new BackgroundWorker instead of reusing this
                        // one. That is why attaching handlers here does not stack a second
                        // ApplyReg onto a reused worker.
                        curWorker.DoWork += ApplyReg;
                        curWorker.RunWorkerCompleted += ProcessFinished;
                        curWorker.RunWorkerAsync(param);


                    }




                }

                // Waits until every worker of this basket reports not busy, checking every 500 ms
                // under s_lock. After a removal, i steps back so the next entry is not skipped.
                while (locks.Count > 0)
                {
                    Thread.CurrentThread.Join(500);                    // pour laisser le temps de completer le job juste aprs

                    lock (s_lock)
                    {
                        for (var i = 0; i < locks.Count; i++)
                            if (!locks[i].IsBusy)
                            {
                                locks.RemoveAt(i);
                                i--;
                            }
                    }
                }
            }



            // Applies crop if required
            if (PARAMS_IMG.Registration.Crop)
            {
                trace.LogText(ERallazoProcessStep.registration, string.Format("Applying crop to every registered image (values : {0})", DATA_IMAGING.RegistrationOffset));

                // Runs only after all baskets have been registered, so every selected image, the
                // reference included, is cropped with the offset's final value. The status updates
                // skipped during registration are made here, using the crop result.
                foreach (var b in baskets)
                {
                    if (!Params.BASKET_IMAGE_ID.Basket_All && Params.BASKET_IMAGE_ID.Basket_Id != b.Header.Id)
                        continue;

                    var preg = new ProcessStep_Registration();       // instanciated here to avoid reinitialization
                    var imgs = DATA_IMAGING.Images[b.Header.Id];

                    for (var i = 0; i < imgs.Length; i++)
                    {
                        if (!Params.BASKET_IMAGE_ID.Image_All && Params.BASKET_IMAGE_ID.Image != i)
                            continue;

                        trace.LogText(ERallazoProcessStep.registration, string.Format("Croping image {0} {1}", b.Header.Id.ToString(), (i + 1)));

                        var ret = imgs[i].Crop(DATA_IMAGING.RegistrationOffset);

                        UpdateStatus(ERallazoProcessStep.registration, b, i, ret, false);

                        if (Params.SaveStepResults)
                        {
                            var file = OBSERVATION.Process.GetFilename(b.Header.Id, ERallazoProcessStep.registration, i, -1);
                            imgs[i].Save(file, true, false);
                        }
                    }
                }
            }

            // Reports process CPU time and wall time since the start of this method, when proc was
            // created.
            RallazoLogger.LogError(proc.ProcessProcTime(";PROCESS ;;" + " FINISHED"), LogLevel.Basic, false);
            RallazoLogger.LogInfo("Registration ellapsed time : " + (DateTime.Now - dt).TotalSeconds.ToString() + " sec, thread pool size : " + m_nbWorker.ToString(), LogLevel.Basic, false);



            return true;
        }

        /// <summary>
        /// Worker body. It registers the selected image against the reference, using the shared
        /// offset and the registration params. On success it replaces the array entry and
        /// optionally saves the result. The outcome is written to e.Result and to the status
        /// manager.
        /// </summary>
        protected void ApplyReg(object sender, DoWorkEventArgs e)
        {
            CProcessStats proc = new CProcessStats();

            var param = (ApplyRegParams)e.Argument;
            var trace = param.tracer;
            e.Result = true;
            var preg = param.processReg;
            var iBasket = param.imageToProcessIndex;

            // The thread timing line is written only when the constructor found this worker's OS
            // thread.
            if (proc.m_procThread != null)
                RallazoLogger.LogWarning(proc.threadProcTime(";Image ;" + (iBasket + 1) + "; START"), LogLevel.Basic, false);


            // An unknown basket id fails the job, and the final status update still records it as
            // NotComputed.
            if (!Results.Images.ContainsKey(param.toProcessBasketId))
            {
                trace.LogText(ERallazoProcessStep.registration, "Cannot applyRegistration to an unknown basket : " + param.toProcessBasketId.ToString());
                RallazoLogger.LogError("Cannot applyRegistration to an unknown basket : " + param.toProcessBasketId.ToString(), LogLevel.Basic, false);
                e.Result = false;
            }
            else
            {
                RallazoImageProcess regImg;

                var imgs = Results.Images[param.toProcessBasketId];
                // The reference entry is never dispatched as a job, so it keeps its
                // pre-registration image while other jobs read it.
                var refImg = Results.Images[param.referenceBasketId][param.referenceImageIndex];

                regImg = new RallazoImageProcess(imgs[iBasket]);

                trace.LogText(ERallazoProcessStep.registration, string.Format("Registering basket {0} image {1}", param.referenceBasketId.ToString(), (iBasket + 1)));

                if (!preg.Apply(refImg, imgs[iBasket], out regImg, DATA_IMAGING.RegistrationOffset, PARAMS_IMG.Registration, trace))
                {
                    trace.LogText(ERallazoProcessStep.registration, string.Format(RallazoStrings.RallazoObservationProcess_Registration_Error, (iBasket + 1)), true);
                    e.Result = false;
                }
                else
                {
                    // The registered image replaces the input in the shared array; StackImage
                    // later sums these arrays.
                    imgs[iBasket] = regImg;

                    if (param.saveFile)
                    {
                        if (!imgs[iBasket].Save(param.fi, true, false))
                        {
                            RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObservationProcess_ApplyRegistrationToBasket_SaveError, param.fi.FullName), LogLevel.Basic, true);
                            e.Result = false;
                        }
                    }
                }

                // With crop enabled, the per-image status is left for the crop pass in
                // ComputeRegistration.
                if (!PARAMS_IMG.Registration.Crop)
                    UpdateStatus(ERallazoProcessStep.registration, param.toProcessBasketId, iBasket, (bool)e.Result, false);
                if (proc.m_procThread != null)
                    RallazoLogger.LogWarning(proc.threadProcTime(";Image ;" + (iBasket + 1) + "; END"), LogLevel.Basic, false);
            }

            // This status-manager entry is written on every path: the registration params' own
            // status on success, NotComputed on any failure.
            Results.STATUS_MGR.Update(ERallazoProcessStep.registration, param.toProcessBasketId, iBasket, (bool)e.Result ? PARAMS_IMG.Registration.GetStatus() : ERallazoStatus.NotComputed,
                                      DateTime.Now, false);

        }


        /// <summary>
        /// Called as each job completes. It puts a fresh worker into the available queue under
        /// s_lock, which releases the wait loop in ComputeRegistration; the finished worker is not
        /// queued again.
        /// </summary>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (s_lock)
            {
                m_queueAvailableWorker.Enqueue(new BackgroundWorker());
            }
        }

        /// <summary>
        /// For each selected basket, the stack starts as a copy of image 0 with a count of 1, and
        /// the other images are added one by one. A failed add is logged and skipped, so Count is
        /// the number of images actually summed. Five images with one failed add end with Count 4
        /// and the basket marked failed. A save failure also marks it failed. Empty baskets are
        /// skipped with no status update. Status is recorded under index 0 for the whole basket.
        /// </summary>
        public virtual bool StackImage(BasketImageId bid)
        {
            var trace = Results.TRACER;

            trace.LogText(ERallazoProcessStep.stack, RallazoStrings.RallazoOBservationProcess_Stack);

            var result = true;

            foreach (var b in OBSERVATION.Baskets.GetBaskets_PreProcess())
            {
                if (bid.Basket_All || bid.Basket_Id.IsEqual(b.Header.Id))
                {
                    var imgs = DATA_IMAGING.Images[b.Header.Id];
                    if (imgs.Length == 0)
                        continue;

                    var res = true;
                    DATA_IMAGING.Stack[b.Header.Id].Img = new RallazoImageProcess(imgs[0]);
                    DATA_IMAGING.Stack[b.Header.Id].Count = 1;
                    for (var i = 1; i < imgs.Length; i++)
                    {
                        if (!DATA_IMAGING.Stack[b.Header.Id].Img.Add(imgs[i]))
                        {
                            trace.LogText(ERallazoProcessStep.stack, string.Format(RallazoStrings.RallazoObservationProcess_Stack_Error, b.Header.Name, (i + 1)), true);
                            res = false;
                        }
                        else
                        {
                            ++DATA_IMAGING.Stack[b.Header.Id].Count;
                            trace.LogText(ERallazoProcessStep.stack, string.Format(RallazoStrings.RallazoObservationProcess_StackSuccess, b.Header.Name, (i + 1)));
                        }
                    }

                    if (Params.SaveStepResults)
                    {
                        var file = OBSERVATION.Process.GetFilename(b.Header.Id, ERallazoProcessStep.stack, -1, -1);
                        if (!DATA_IMAGING.Stack[b.Header.Id].Img.Save(file, true, false))
                        {
                            RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObservationProcess_Stack_SaveError, file), LogLevel.Basic, true);
                            res = false;
                        }
                    }

                    if (!res)
                        result = false;
                    UpdateStatus(ERallazoProcessStep.stack, b, 0, res, false);
                }
            }

            return result;
        }

        #endregion

        #region Properties
        #region Protected

        /// <summary>
        /// An as cast of Results. The constructor installs ProcessResults_Imaging, so this is null
        /// only if Results is later replaced by another type.
        /// </summary>
        protected ProcessResults_Imaging DATA_IMAGING
        {
            get { return Results as ProcessResults_Imaging; }
        }

        /// <summary>
        /// An as cast of Params, set to ProcessParams_Imaging by the constructor.
        /// </summary>
        protected ProcessParams_Imaging PARAMS_IMG
        {
            get { return Params as ProcessParams_Imaging; }
        }

        #endregion
        #endregion
    }

}
