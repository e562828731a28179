using System;
using System.Collections.Generic;
using System.Diagnostics;

using MilaVio.Common;
using MilaVio.Config;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Provider;
using MilaVio.Common.Resources;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Window_progressInfo;
using MilaVio.Computer;

using MilaVio.Img;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Step.Common;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Step.Common.Step;
using MilaVio.Observation.Process.Step.Extraction;
using MilaVio.Observation.Process.Step.Stack;
using MilaVio.Observation.Process.Step.CalibY;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.Scaling;
using MilaVio.Observation.Process.Step.Crop;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Algorithms.AutomaticCalibration.Process;

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// This object executed the process of an observation, using user parameters and the content of the observation.
    /// It store results for the observation and is able to transfert results to final object saving.
    /// Note that each process object own all results and parameters. No common object exist to share it with other objects.
    /// </summary>
    public class ObsProcess_Uvex : ObsProcess
    {
        #region ACCESSORS

        /// <summary>
        /// Retrieve the execution results object. All results available after a process execution are available there.
        /// </summary>
        public ProcessResults_Uvex ResultsUVEX
        {
            get {
                return Results as ProcessResults_Uvex;
            }
        }

        /// <summary>
        /// Retrieve the process parameters object. This object can be re-used for a next observation process.
        /// </summary>
        public ProcessParams_Uvex ParamsUVEX
        {
            get {
                return Params as ProcessParams_Uvex;
            }
        }

        #endregion

        #region CONSTRUCTION

        public ObsProcess_Uvex(RallazoObservation p_observation)
            : this(p_observation, RallazoProcessId.Uvex_600)
        {
        }

        public ObsProcess_Uvex(RallazoObservation p_observation, RallazoProcessId process_id)
            : base(p_observation, process_id)
        {
            //Initialize the list of steps available to full run for this instrument
            m_lstProcessStep.Add(ERallazoProcessStep.geometry);
            m_lstProcessStep.Add(ERallazoProcessStep.extraction);
            m_lstProcessStep.Add(ERallazoProcessStep.stack);
            m_lstProcessStep.Add(ERallazoProcessStep.calibX);
            m_lstProcessStep.Add(ERallazoProcessStep.calibIR);
            m_lstProcessStep.Add(ERallazoProcessStep.Scale);
            m_lstProcessStep.Add(ERallazoProcessStep.Crop);
            m_lstProcessStep.Add(ERallazoProcessStep.Final);

            //Get the global program parameters 
            Params = RallazoRunningContext.Instance.GetUvexParameters(process_id)?.Duplicate() as ProcessParams_Uvex;
            // Parameters are copied from the global context so that edits made for this
            // observation stay with this process. Built-in defaults with 600 are used when none
            // are registered.
            if (Params == null)
            { //should never happen
                Params = new ProcessParams_Uvex(600);
            }

            Results = new ProcessResults_Uvex();
            // The status manager depends on the sensor type, since CMOS adds its own step.
            Results.InitStatusManager(IsCMOS);
        }

        #endregion

        public override bool IsSubStep(ERallazoProcessStep step)
        {

            // Geometry, the preprocess variants, extraction and stack count as sub-steps here; any
            // other step is left to the base class.
            if (step == ERallazoProcessStep.geometry
                || step == ERallazoProcessStep.preprocess_dark
                || step == ERallazoProcessStep.preprocess_flat
                || step == ERallazoProcessStep.preprocess_offset
                || step == ERallazoProcessStep.preprocess_object
                || step == ERallazoProcessStep.extraction
                || step == ERallazoProcessStep.stack) {
                return true;
            }

            return base.IsSubStep(step);

        }

        /// <summary>
        /// Called from ProcessFactory to allow virtual constructors.
        /// Create a process able to process the given observation, using the most common parameters as possible.
        /// </summary>
        /// <returns></returns>
        public override ObsProcess CreateInstance()
        {
            return new ObsProcess_Uvex(OBSERVATION);
        }

        /// <summary>
        /// Load all images generated by the steps preceding the given step.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="final_step"></param>
        /// <returns>true if all requested images were loaded</returns>
        public override bool LoadProcessedImage(ProcessExecContext context, bool final_step = false)
        {
            //Load to final step only, the previous steps files.
            //At least, CMOS preprocessing step is loaded.
            bool allOk = true;
            bool allLoaded = true;
            // The base loader runs with final_step forced to false, so only earlier step files are
            // loaded, CMOS preprocessing at least.
            if (!base.LoadProcessedImage(context, false))
            {
                allOk = false;
            }

            //Do the same for UVEX process internal images
            ERallazoProcessStep toLastLoaded = ERallazoProcessStep.unknown;
            // Working copy: the switch below widens basket and image selection without changing
            // the caller's context.
            ProcessExecContext contextLast = context.Duplicate();
            bool basketAll = true;
            bool imageAll = true;

            switch (contextLast.Step)
            {
                case ERallazoProcessStep.CMOS: //cmos
                    toLastLoaded = ERallazoProcessStep.preprocess;
                    break;
                case ERallazoProcessStep.geometry: //geom
                    toLastLoaded = IsCMOS ? ERallazoProcessStep.CMOS : ERallazoProcessStep.preprocess;
                    break;
                case ERallazoProcessStep.extraction: //extraction
                    toLastLoaded = ERallazoProcessStep.geometry;
                    // Extraction needs every geometry-corrected image of the basket, not only the
                    // requested one.
                    contextLast.BasketImgId.Image_All = true;
                    break;
                case ERallazoProcessStep.stack: //stack computation
                    toLastLoaded = ERallazoProcessStep.extraction;
                    break;
                case ERallazoProcessStep.calibX: //x calib
                    toLastLoaded = ERallazoProcessStep.stack;
                    // From calibX on, each basket has a single stacked spectrum instead of a set
                    // of per-image files.
                    imageAll = false;
                    // Calibrating an object spectrum in X also needs the calibration basket's
                    // stacked spectrum, so every basket is loaded.
                    if (contextLast.BasketImgId.Basket_Id.RallazoType.Value == EnumRallazoImageClass.Object)
                    {
                        contextLast.BasketImgId.Basket_All = true;
                    }
                    break;
                case ERallazoProcessStep.calibIR: //IR fork
                    toLastLoaded = ERallazoProcessStep.calibX;
                    imageAll = false;
                    // From the IR step on, only the object spectrum is processed, so calibration
                    // baskets are skipped.
                    basketAll = false;
                    break;
                case ERallazoProcessStep.Scale: //scale
                    toLastLoaded = ERallazoProcessStep.calibIR;
                    imageAll = false;
                    basketAll = false;
                    break;
                case ERallazoProcessStep.Crop: //crop
                    toLastLoaded = ERallazoProcessStep.Scale;
                    imageAll = false;
                    basketAll = false;
                    break;
                case ERallazoProcessStep.Final: //final
                    toLastLoaded = ERallazoProcessStep.Crop;
                    imageAll = false;
                    basketAll = false;
                    break;
                default:
                    //Nothing to do, no more step
                    break;
            }

            //Check if something to load
            if (toLastLoaded != ERallazoProcessStep.unknown)
            {
                //
                //Load specific basket images for this step ?
                //
                foreach (RallazoBasket basket in OBSERVATION.Baskets.GetBaskets_PreProcess())
                {
                    if (!contextLast.BasketImgId.Basket_All && contextLast.BasketImgId.Basket_Id.RallazoType.Value != basket.Header.Id.RallazoType.Value)
                    {
                        continue;
                    }

                    if (!basketAll && basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Calibration)
                    {
                        continue;
                    }

                    if (imageAll)
                    {
                        if (!LoadBasketImages(toLastLoaded, basket, contextLast.BasketImgId.Image, ref allLoaded))
                        {
                            allOk = false;
                        }
                    }
                    else
                    { //Objet 
                        switch (basket.Header.Id.RallazoType.Value)
                        {
                            case EnumRallazoImageClass.Object:
                                if (!ResultsUVEX.SpectrumObject.Load(OBSERVATION.Process.GetFilename(basket.Header.Id, toLastLoaded, contextLast.BasketImgId.Image), allLoaded))
                                {
                                    // Once one file is missing, allLoaded stays false and is
                                    // passed to the later Load calls.
                                    allOk = allLoaded = false;
                                }

                                break;
                            case EnumRallazoImageClass.Calibration:
                                // A calibration spectrum is loaded only for steps up to calibX;
                                // later steps produce no calibration-lamp file.
                                if (toLastLoaded <= ERallazoProcessStep.calibX)
                                { //allow calibration result
                                    if (!ResultsUVEX.SpectrumCalibration.Load(OBSERVATION.Process.GetFilename(basket.Header.Id, toLastLoaded), allLoaded))
                                    {
                                        allOk = allLoaded = false;
                                    }
                                }

                                break;
                            default:
                                //Other cases ignored
                                break;
                        }
                    }
                }
            }

            return allOk;
        }

        /// <summary>
        /// Retrieve the list of all expected files (already existing or not) to do a full data process,
        /// produce all results and save all.
        /// </summary>
        /// <param name="include_step_files">true to include step results</param>
        /// <param name="include_final_files">true to include final files</param>
        /// <returns>the list of files that will be created while doing process and process save</returns>
        public override List<Duplicate_FileInfo> GetAllFiles(bool include_step_files, bool include_final_files)
        {
            List<Duplicate_FileInfo> lstFiles = base.GetAllFiles(include_step_files, include_final_files);

            if (include_final_files)
            {
                // The sky file of the main object is listed among the final files.
                string simu = GetFilename(BasketId.Object1, ERallazoProcessStep.sky);
                lstFiles.Add(new Duplicate_FileInfo(simu, false));

                ProcessStepParams_Intensity paramsIR = Params.StepParamsMgr[ERallazoProcessStep.calibIR] as ProcessStepParams_Intensity;
                if (paramsIR != null)
                {
                    if (paramsIR.IMAGENAME != null)
                    {
                        // The intensity response image set in the calibIR parameters lives in the
                        // session folder and is listed so that it goes with the project.
                        simu = RallazoRunningContext.Instance.Session.Folder + "\\" + paramsIR.IMAGENAME;
                        lstFiles.Add(new Duplicate_FileInfo(simu, false));
                    }
                }
            }

            return lstFiles;
        }

        /// <summary>
        /// Retrieve the list of all expected files for a given step (already existing or not) to do a full data process,
        /// produce all results and save all.
        /// </summary>
        /// <param name="step">The step that we want to get inputs/outputs IDs for</param>
        /// <param name="basketImageId">The identifier for focusing on a specific basket/image</param>
        /// <returns></returns>
        public override List<Duplicate_FileInfo> GetStepFiles(ERallazoProcessStep step, BasketImageId basketImageId)
        {
            List<Duplicate_FileInfo> lstFiles = base.GetStepFiles(step, basketImageId);

            foreach (RallazoBasket basket in OBSERVATION.Baskets.GetBaskets_PreProcess())
            {
                // Baskets are matched by reference identity, not by value.
                if (!basketImageId.Basket_All && (object)basketImageId.Basket_Id != (object)basket.Header.Id)
                {
                    continue;
                }

                // Image index -1 on per-image steps (preprocess, CMOS, geometry, extraction) lists
                // one file per image; the stacked steps use one file per basket.
                if (basketImageId.Image == -1 && (
                    step == ERallazoProcessStep.preprocess || step == ERallazoProcessStep.CMOS || step == ERallazoProcessStep.geometry || step == ERallazoProcessStep.extraction))
                {
                    //Complete set of image for this basket
                    for (int i = 0; i < basket.Count; i++)
                    {
                        string f = OBSERVATION.Process.GetFilename(basket.Header.Id, step, i);
                        lstFiles.Add(new Duplicate_FileInfo(f, false));
                    }
                }
                else
                {
                    lstFiles.Add(new Duplicate_FileInfo(OBSERVATION.Process.GetFilename(basket.Header.Id, step), false));
                }
            }

            return lstFiles;
        }


        private void SetImageArray(Dictionary<BasketId, RallazoImageProcess[]> p_dic, BasketId p_id, RallazoImageProcess[] p_arImg)
        {
            // Insert or overwrite; the dictionary indexer alone would do the same.
            if (p_dic.ContainsKey(p_id))
            {
                p_dic[p_id] = p_arImg;
            }
            else
            {
                p_dic.Add(p_id, p_arImg);
            }
        }

        /// <summary>
        /// Performs the process step given in argument.
        /// Load the previous results from directory depending of the step, and save results for the given step.
        /// </summary>
        public override bool ProcessStep(ProcessExecContext contextStep)
        {
            // Observation saving is held off while the step runs and resumes afterwards, so that
            // one Save below writes the whole result. It resumes even when the step fails or
            // throws, since the exception is caught.
            OBSERVATION.EnableObservationSave(false);
            bool allOk = true;

            //Super call
            if (!base.ProcessStep(contextStep))
            {
                allOk = false;
            }
            else
            {
                try
                {
                    //For local steps.
                    switch (contextStep.Step)
                    {
                        case ERallazoProcessStep.CMOS:
                            allOk = ProcessCMOS(contextStep);
                            break;
                        case ERallazoProcessStep.geometry:
                            if (contextStep.BasketImgId.Basket_All)
                            {
                                allOk = ProcessGeometry();
                            }
                            else
                            {
                                allOk = ProcessGeometry((EnumRallazoImageClass)contextStep.BasketImgId.Basket_Id.RallazoType, contextStep.BasketImgId.Image);
                            }

                            break;
                        case ERallazoProcessStep.extraction:
                            if (contextStep.BasketImgId.Basket_All)
                            {
                                allOk = ProcessExtraction();
                            }
                            else
                            {
                                allOk = ProcessExtraction((EnumRallazoImageClass)contextStep.BasketImgId.Basket_Id.RallazoType, contextStep.BasketImgId.Image);
                            }

                            break;
                        case ERallazoProcessStep.stack:
                            if (contextStep.BasketImgId.Basket_All)
                            {
                                allOk = ProcessStack();
                            }
                            else
                            {
                                allOk = ProcessStack((EnumRallazoImageClass)contextStep.BasketImgId.Basket_Id.RallazoType);
                            }

                            break;
                        case ERallazoProcessStep.calibX:
                            allOk = ProcessCalibX(contextStep);
                            break;
                        case ERallazoProcessStep.calibIR:
                            allOk = ProcessIR();
                            break;
                        case ERallazoProcessStep.Scale:
                            allOk = ProcessScale();
                            break;
                        case ERallazoProcessStep.Crop:
                            allOk = ProcessCrop();
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Any exception in a local step is logged with the step name and turns into a
                    // false result instead of leaving the method.
                    Results.TRACER.Error(string.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(contextStep.Step), e.Message), LogLevel.Basic, true);
                    allOk = false;
                }
            }

            OBSERVATION.EnableObservationSave(true);

            //Save the full observation at once
            OBSERVATION.Save();
            RallazoRunningContext.NotifyProcessStatusChanged();

            return allOk;
        }

        /// <summary>
        /// Compute all steps in sequence, stopping at the first failing step.
        /// Note that this command BLOCK THE CALLER THREAD until the end.
        /// </summary>
        /// <returns></returns>
        public override bool ComputeProcess()
        {
            OBSERVATION.EnableObservationSave(false);
            bool allOk = true;
            Stopwatch chrono = new Stopwatch();
            chrono.Start();

            //Invoke the SUPER call
            if (!base.ComputeProcess())
            {
                allOk = false;
            }

            RallazoLogger logger = Results.TRACER;

            ProcessExecContext contextFull = ProcessExecContext.GetContextFullRun();

            // Master frames are computed unconditionally, even if the base pipeline failed. Later
            // steps run only while allOk is still true.
            if (!ProcessMaster())
            {
                logger.Info(ERallazoProcessStep.master, RallazoStrings.SrlobservationProcess_trace_StoppedAtThermal);
                allOk = false;
            }

            chrono.Stop();
            RallazoLogger.LogInfo(string.Format("Process master: {0}ms", chrono.ElapsedMilliseconds), LogLevel.Basic, false);
            chrono.Restart();

            //Start the main computation of the uvex observation.
            if (allOk && !ProcessPreProcess_All())
            {
                logger.Info(ERallazoProcessStep.preprocess, RallazoStrings.SrlobservationProcess_trace_StoppedAtPreProcess);
                allOk = false;
            }

            RallazoRunningContext.NotifyProcessStatusChanged();

            // The CMOS step only exists for CMOS sensors; CCD data goes straight from preprocess
            // to geometry.
            if (IsCMOS)
            {
                if (allOk && !ProcessCMOS(contextFull))
                {
                    logger.Info(ERallazoProcessStep.CMOS, RallazoStrings.SrlobservationProcess_trace_StoppedAtCMOS);
                    allOk = false;
                }
            }

            RallazoRunningContext.NotifyProcessStatusChanged();

            if (allOk && !ProcessGeometry())
            {
                logger.Info(ERallazoProcessStep.geometry, RallazoStrings.SrlobservationProcess_trace_StoppedAtGeometry);
                allOk = false;
            }

            RallazoRunningContext.NotifyProcessStatusChanged();

            if (allOk && !ProcessExtraction())
            {
                logger.Info(ERallazoProcessStep.extraction, RallazoStrings.SrlobservationProcess_trace_StoppedAtExtraction);
                allOk = false;
            }

            RallazoRunningContext.NotifyProcessStatusChanged();

            if (allOk && !ProcessStack())
            {
                logger.Info(ERallazoProcessStep.stack, RallazoStrings.SrlobservationProcess_trace_StoppedAtStack);
                allOk = false;
            }

            RallazoRunningContext.NotifyProcessStatusChanged();

            if (allOk && !ProcessCalibX(contextFull))
            {
                logger.Info(ERallazoProcessStep.calibX, RallazoStrings.SrlobservationProcess_trace_StoppedAtCalibX);
                allOk = false;
            }

            RallazoRunningContext.NotifyProcessStatusChanged();

            if (allOk && !ProcessIR())
            {
                logger.Info(ERallazoProcessStep.calibIR, RallazoStrings.SrlobservationProcess_trace_StoppedAtRI);
                allOk = false;
            }

            RallazoRunningContext.NotifyProcessStatusChanged();

            if (allOk && !ProcessScale())
            {
                logger.Info(ERallazoProcessStep.Scale, RallazoStrings.SrlobservationProcess_trace_StoppedAtScaling);
                allOk = false;
            }

            RallazoRunningContext.NotifyProcessStatusChanged();

            if (allOk && !ProcessCrop())
            {
                logger.Info(ERallazoProcessStep.Crop, RallazoStrings.RallazoObservationProcess_trace_StoppedAtCrop);
                allOk = false;
            }

            // ProcessFinal is logged against the Crop step.
            if (allOk && !ProcessFinal(contextFull))
            {
                logger.Info(ERallazoProcessStep.Crop, RallazoStrings.RallazoObservationProcess_trace_StoppedAtFinal);
                allOk = false;
            }

            chrono.Stop();
            if (allOk)
            {
                // Elapsed time excludes the master stage, since the stopwatch restarts after it.
                logger.Info(ERallazoProcessStep.global, string.Format(RallazoStrings.ProcessCompleted, (chrono.ElapsedMilliseconds / 1000d).ToString("0.00")));
            }

            OBSERVATION.EnableObservationSave(true);

            //Save the full observation at once
            OBSERVATION.Save();

            return allOk;
        }

        /// <summary>
        /// Save the final item (if any) to the project file
        /// </summary>
        /// <returns></returns>
        public override bool SaveFinalFile()
        {
            return SaveFinalFile(ResultsUVEX.SpectrumObject);
        }

        #region INDIVIDUAL PROCESS

        /// <summary>
        /// Process the master of the given basket
        /// --------------
        /// Extended parameters beyond the basket (specific to UVEX):
        /// > flat noise limit:
        /// <para>X coordinate before the acceptable flat frame signal (e.g. X=15 to avoid high level noise, signal better above X=15)</para>
        /// <para>If FlatNoiseXThreshold is strictly greater than 1, then all columns lower than this parameter are set to the median
        /// level of the flat column at this threshold, using the spectrum area [bottom:top].</para>
        /// --------------
        /// The resulting flat image is saved to a master output file.
        /// </summary>
        /// <returns>false if an access fail occured (missing file, corrupted connexion...)</returns>
        public override bool ProcessMaster(RallazoBasket p_basket, bool normalise)
        {
            // Offset and dark masters serve every basket and get no flat-noise treatment; any
            // other basket goes through the flat branch below.
            bool forAllPurposes = (p_basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Offset ||
                                    p_basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Dark);

            bool res = base.ProcessMaster(p_basket, normalise);

            //
            //flat noise limitation
            //
            RallazoLogger logger = Results.TRACER;

            if (!forAllPurposes)
            {
                RallazoImageProcess mImg = Results.Master_Flat;

                ProcessStepParams_Extraction params_;
                // The extraction area is looked up for the master dark's geometry, and the result
                // is applied to the master flat, so both are expected to share binning and size.
                if (!ParamsUVEX.Extraction.GetParametersForImage(Results.Master_Dark, out params_))
                {
                    logger.LogText(ERallazoProcessStep.master, RallazoStrings.InvalidSpectrumAreaParameter, true);
                    return false;
                }

                // Spectrum area and background rows are given for binning 1 and are rescaled to
                // the dark's Y binning: with BinningY=2, an area of rows 200..280 becomes
                // 100..140.
                if (params_.IsBin1Reference && Results.Master_Dark.BinningY != 1)
                {
                    params_.SpectrumArea /= Results.Master_Dark.BinningY;
                    params_.BackgndBottom /= Results.Master_Dark.BinningY;
                    params_.BackgndTop /= Results.Master_Dark.BinningY;
                }

                int l1 = (int)params_.SpectrumArea.Bottom;
                int l2 = (int)params_.SpectrumArea.Top;
                // One slot per spectrum row, both ends included: Bottom=100, Top=139 gives 40
                // entries. Rows past the image height stay at zero and still take part in the
                // sort.
                double[] count = new double[l2 - l1 + 1];
                // The threshold is clamped to Width-1 so that the read at column n stays inside
                // the row. A value of 0 or 1 leaves the flat untouched.
                int n = Math.Min(ParamsUVEX.Master.FlatNoiseXThreshold_pixel, mImg.Width - 1);
                // Median of the flat column at the noise threshold, taken only over the spectrum
                // rows [Bottom:Top]; rows beyond the image height are clipped, so with 40 area
                // rows the median is count[20] after sorting.
                double I = 0;
                if (n > 1)
                {
                    for (int y = l1; y < mImg.Height && y <= l2; y++)
                    {
                        count[y - l1] = mImg.DATA[y * mImg.Width + n];
                    }

                    int m = count.Length / 2;
                    Array.Sort(count);
                    I = count[m];

                    for (int y = 0; y < mImg.Height; y++)
                    {
                        int D = y * mImg.Width;
                        int _n = n;
                        while (_n-- > 0)
                        {
                            mImg.DATA[D++] = I;
                        }
                    }
                }

                string imgFile = "";
                if (Params.SaveStepResults)
                {
                    imgFile = OBSERVATION.Process.GetFilename(p_basket.Header.Id, ERallazoProcessStep.master);
                    if (!mImg.Save(imgFile, true, false))
                    {
                        return false;
                    }
                }

                if (n > 1)
                {
                    logger.Info(ERallazoProcessStep.master, string.Format("Replaced flat ADU by constant: {0}, saved image:{1}", I, imgFile));
                }
            }

            // The base master result is returned; the flat adjustment only forces false when its
            // parameters are invalid or its save fails.
            return res;
        }

        public override bool ProcessPreProcess(RallazoBasket p_basket, int p_imageIndex)
        {
            RallazoLogger logger = Results.TRACER;
            bool bOk = true;

            //--    0.1) Compute flat spectrum center (max, spectrum position) 
            int spectrumPosY = ParamsUVEX.Flat_SpectrumPositionY(Results.Master_Flat);

            if (spectrumPosY <= 0 || spectrumPosY >= Results.Master_Flat.Height)
            {
                logger.Error(ERallazoProcessStep.preprocess, RallazoStrings.InvalidSpectrumAreaParameter, true);
                bOk = false;
            }
            else
            {
                // The normalized flat is built once and reused for later images; an empty DATA
                // array marks that it has not been computed yet.
                if (Results.Master_FlatNormalized.DATA.Length == 0)
                {
                    Results.Master_FlatNormalized = new RallazoImageProcess(Results.Master_Flat);
                    ProcessStep_Master.NormalizeFlat(Results.Master_FlatNormalized, spectrumPosY, logger);

                    // Saved next to the flat preprocess file with a ".normalized" suffix, whether
                    // or not step results are saved.
                    Results.Master_FlatNormalized.Save(GetFilename(BasketId.Flat1, ERallazoProcessStep.preprocess) + ".normalized");
                }

                RallazoImageProcess[] arImg;
                if (!base.ProcessPreProcessSingleImage(p_basket, p_imageIndex, out arImg))
                {
                    bOk = false;
                }
                else
                {
                    // Replaces any array already stored for this basket, so reprocessing one
                    // basket leaves the others as they were.
                    SetImageArray(Results.Images, p_basket.Header.Id, arImg);
                }
            }

            return bOk;
        }

        /// <summary>
        /// Apply geometrical transformation to the raw images to be ready for item extraction phase.
        /// Computation of the smile and tilt correction is done here.
        /// index is the image index in each basket, or -1 to apply to all images of the baskets.
        /// </summary>
        public bool ProcessGeometry(EnumRallazoImageClass basketClass = EnumRallazoImageClass.Unknown, int index = -1)
        {
            Results.TRACER.Info(ERallazoProcessStep.geometry, RallazoStrings.RallazoObservationProcess_Geometry, LogLevel.Expert, true);

            bool allOk = true;
            //Reprocess all preprocessed baskets
            foreach (RallazoBasket basket in OBSERVATION.Baskets.GetBaskets_PreProcess())
            {
                // Unknown as the basket class means all preprocessed baskets.
                if (basketClass != EnumRallazoImageClass.Unknown && basketClass != basket.Header.Id.RallazoType.Value)
                {
                    continue;
                }

                // The dictionary indexer throws when no images were stored for this basket; a null
                // entry is skipped.
                RallazoImageProcess[] arImage = Results.Images[basket.Header.Id];
                if (arImage == null)
                {
                    continue;
                }

                if (!ApplyGeometryToBasket(arImage, basket, index))
                {
                    allOk = false;
                }
            }

            return allOk;
        }

        //Common code for all basket types.
        private bool ApplyGeometryToBasket(RallazoImageProcess[] arImage, RallazoBasket basket, int p_imgIndex)
        {
            RallazoLogger logger = Results.TRACER;
            bool bOk = true;
            for (int ind = 0; ind < arImage.Length; ind++)
            {
                // A non-negative index restricts the work to that single image of each basket.
                if (p_imgIndex >= 0 && p_imgIndex != ind)
                {
                    continue; //single image, and we do not have to apply this method on this ig.
                }

                // Smile correction has to succeed before tilt; the first failure stops the
                // remaining images of this basket without updating their status.
                bool computed = ProcessStep_Geometry.Smile(arImage[ind], ParamsUVEX.Geometry.Smile_y0_px, ParamsUVEX.Geometry.Smile_radius_px, false);
                if (!computed)
                {
                    logger.Error(ERallazoProcessStep.geometry, string.Format(RallazoStrings.RallazoObservationProcess_GeometrySmile_Error, basket.Header.Id.ToString(), ind), true);
                    bOk = false;
                    break;
                }

                if (computed)
                {
                    logger.Info(ERallazoProcessStep.geometry, string.Format(RallazoStrings.RallazoObservationProcess_GeometrySmileSuccess, basket.Header.Id.ToString(), ind), LogLevel.Basic, true);

                    //Body of the method (unique step computation)
                    ProcessStep_Geometry.ApplyTilt(arImage[ind], ParamsUVEX.Geometry.Tilt_dg);

                    string resultParam = "";
                    //Results - save the geom. corrected image
                    if (Params.SaveStepResults)
                    {
                        string savedToFile = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.geometry, ind);

                        if (!arImage[ind].Save(savedToFile))
                        {
                            logger.Error(string.Format(RallazoStrings.RallazoObservationProcess_ApplyGeometryToBasket_TiltedImageSaveError, savedToFile), LogLevel.Basic, true);
                            computed = false;
                        }
                        else
                        {
                            resultParam = string.Format(RallazoStrings.RallazoObservationProcess_GeometryImageName, savedToFile);
                        }
                    }

                    if (computed)
                    {
                        logger.Info(ERallazoProcessStep.geometry, string.Format(RallazoStrings.RallazoObservationProcess_GeometryTiltSuccess, basket.Header.Id.ToString(), ind) + resultParam, LogLevel.Basic, true);
                    }
                }

                // The status is counted from 1: after image index 2 it reports 3 images done.
                UpdateStatus(ERallazoProcessStep.geometry, basket, ind + 1, computed, true);

                if (!computed)
                {
                    bOk = computed;
                }

                if (!computed)
                {
                    break;
                }
            }

            logger.Info(ERallazoProcessStep.geometry, string.Format(RallazoStrings.ProcessStepComputed_Geometry, basket.Header.Id.ToString()));

            return bOk;
        }

        /// <summary>
        /// Extract all items from all UVEX images.
        /// Results are stored in the ObsProcess GLOBAL tables.
        /// </summary>
        /// <param name="basketClass"></param>
        public bool ProcessExtraction(EnumRallazoImageClass basketClass = EnumRallazoImageClass.Unknown, int index = -1)
        {
            bool bOk = true;
            bool bDataChanged = false;

            RallazoLogger logger = Results.TRACER;
            foreach (RallazoBasket basket in OBSERVATION.Baskets.GetBaskets_PreProcess())
            {
                if (basketClass != EnumRallazoImageClass.Unknown && basketClass != basket.Header.Id.RallazoType.Value)
                {
                    continue;
                }

                logger.Info(ERallazoProcessStep.extraction, string.Format(RallazoStrings.RallazoExtractionProcess_Compute, basket.Header.Id.ToString()), LogLevel.Basic, true);
                RallazoImageProcess[] arImg = ResultsUVEX.Images[basket.Header.Id];
                if (arImg == null)
                {
                    continue;
                }

                // Extraction parameters are taken from the first image when all images are
                // processed, or else from the requested one; that index has to exist in the array.
                int p_imageIndex = (index == -1 ? 0 : index);

                ProcessStepParams_Extraction extractionParams;
                if (!ParamsUVEX.Extraction.GetParametersForImage(arImg[p_imageIndex], out extractionParams))
                {
                    logger.LogText(ERallazoProcessStep.master, RallazoStrings.InvalidSpectrumAreaParameter, true);
                    bOk = false;
                }
                else
                {
                    bool computed = ProcessStep_Extraction.ComputeExtractedImage(arImg, index, this, basket.Header, extractionParams, logger, Params.SaveStepResults, Results.STATUS_MGR);

                    if (!computed)
                    {
                        bOk = false;
                    }
                }

                // The observation is saved whenever any basket was visited, even if extraction
                // failed.
                bDataChanged = true;
            }

            if (bDataChanged)
            {
                OBSERVATION.Save();
            }

            if (bOk)
            {
                logger.Info(ERallazoProcessStep.extraction, string.Format(RallazoStrings.ProcessStepComputed_Extraction, basketClass));
            }

            return bOk;
        }

        /// <summary>
        /// Stack the images of each preprocessed basket (or of the restricted basket class) into a single spectrum image.
        /// </summary>
        public bool ProcessStack(EnumRallazoImageClass restrictedBasket = EnumRallazoImageClass.Unknown)
        {
            bool bOk = true;
            RallazoLogger logger = Results.TRACER;

            //Reprocess all preprocessed baskets
            foreach (RallazoBasket basket in OBSERVATION.Baskets.GetBaskets_PreProcess())
            {
                if (restrictedBasket != EnumRallazoImageClass.Unknown && restrictedBasket != basket.Header.Id.RallazoType.Value)
                {
                    continue;
                }

                logger.Info(ERallazoProcessStep.stack, string.Format(RallazoStrings.RallazoProcessStack_Compute, basket.Header.Name), LogLevel.Basic, true);
                RallazoImageProcess resultStack = null;

                bool computed = false;
                switch (basket.Header.Id.RallazoType.Value)
                {
                    case EnumRallazoImageClass.Object:
                        // The object stack comes from the per-basket images, while the calibration
                        // stack uses the shared calibration image list.
                        computed = Step.Stack.ProcessStack.StackImages(ResultsUVEX.Images[basket.Header.Id], logger, out resultStack);
                        ResultsUVEX.SpectrumObject = resultStack;
                        break;
                    case EnumRallazoImageClass.Calibration:
                        computed = Step.Stack.ProcessStack.StackImages(ResultsUVEX.ImagesCalibration, logger, out resultStack);
                        ResultsUVEX.SpectrumCalibration = resultStack;
                        break;
                }

                if (Params.SaveStepResults && resultStack != null)
                {
                    string imgCpt = GetFilename(basket.Header.Id, ERallazoProcessStep.stack);
                    if (!resultStack.Save(imgCpt))
                    {
                        logger.LogText(ERallazoProcessStep.extraction, string.Format(RallazoStrings.Process_ComputeResultSaveError, imgCpt));
                    }
                    else
                    {
                        // With the check option on, the stacked file is reloaded as an acquisition
                        // image and written again with an "int.fit" suffix, for comparison with
                        // another reduction package.
                        if (RallazoConfig.INSTANCE.IsisCheck)
                        {
                            RallazoImageAcq acq = new RallazoImageAcq(); acq.Load(imgCpt);
                            acq.Save(imgCpt + "int.fit");
                        }
                    }
                }

                UpdateStatus(ERallazoProcessStep.stack, basket, computed, true);

                // This success message depends on the earlier baskets only, so it is logged even
                // when this basket's stack failed.
                if (bOk)
                {
                    logger.Info(ERallazoProcessStep.stack, string.Format(RallazoStrings.ProcessStepComputed_Stack, basket.Header.Id));
                }

                if (!computed)
                {
                    bOk = false;
                }
            }

            return bOk;
        }

        /// <summary>
        /// Compute result for x calibration
        /// </summary>
        public bool ProcessCalibX(ProcessExecContext context)
        {
            RallazoLogger logger = Results.TRACER;

            // Every method fills calibParams so that the coefficient check below applies to all of
            // them.
            ProcessStepParams_CalibX_manual calibParams = new ProcessStepParams_CalibX_manual();
            bool computed = false;

            //Fit the spectre
            if (ParamsUVEX.CalibrationX.Method == EWavelengthCalibrationMethod.manual)
            {
                computed = ProcessStepCalibX.GetCalibrationCoefficients_manual(ResultsUVEX.SpectrumCalibration, ParamsUVEX.CalibrationX, logger, out calibParams);
                ResultsUVEX.CalibrationX.Coefficients = calibParams.CalibCoef;
                ResultsUVEX.CalibrationX.RMS = calibParams.RMS;
            }
            else if (ParamsUVEX.CalibrationX.Method == EWavelengthCalibrationMethod.set_line)
            {
                double[] coeffs;
                double eastCut, westCut;
                // Set-line calibration may read the line from either stacked spectrum; a missing
                // one is reloaded from its stack file first. A failed reload is overwritten by the
                // result of the fit call below.
                EnumRallazoImageClass srcSpectrum = (ParamsUVEX.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_SetLine).SourceSpectrum.RallazoType.Value;
                if (srcSpectrum == EnumRallazoImageClass.Object)
                { // Read the parameters for Object image view.
                    if (ResultsUVEX.SpectrumObject.Width == 0) //No data yet
                    {
                        if (!ResultsUVEX.SpectrumObject.Load(OBSERVATION.Process.GetFilename(BasketId.Object1, ERallazoProcessStep.stack)))
                        {
                            computed = false;
                        }
                    }
                }
                else if (srcSpectrum == EnumRallazoImageClass.Calibration)
                {
                    if (ResultsUVEX.SpectrumCalibration.Width == 0) //No data yet
                    {
                        if (!ResultsUVEX.SpectrumCalibration.Load(OBSERVATION.Process.GetFilename(BasketId.Calibration1, ERallazoProcessStep.stack)))
                        {
                            computed = false;
                        }
                    }
                }

                computed = ProcessStepCalibX.GetCalibrationCoefficients_SetLine(ResultsUVEX.SpectrumCalibration, ResultsUVEX.SpectrumObject, ParamsUVEX.CalibrationX, logger, out coeffs, out eastCut, out westCut);
                ResultsUVEX.CalibrationX.Coefficients = coeffs;
                // The set-line method reports no fit residual, and -1 marks the RMS as
                // unavailable.
                ResultsUVEX.CalibrationX.RMS = -1;
            }
            else
            {
                ProcessStepParams_CalibrationX_TwoPass mp = ParamsUVEX.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_TwoPass;
                AutomaticCalibrationProcess_TwoPass twopass = new AutomaticCalibrationProcess_TwoPass(ResultsUVEX.SpectrumCalibration, mp.AutoDetection, mp.ReferenceLines, RallazoLogger.INSTANCE);
                computed = twopass.Process();
                // Only the second pass of the automatic two-pass calibration is kept as the
                // result.
                ResultsUVEX.CalibrationX.CopyFrom(twopass.ResultsPass2);

                calibParams.CalibCoef = ResultsUVEX.CalibrationX.Coefficients;
                calibParams.RMS = ResultsUVEX.CalibrationX.RMS;
            }

            bool bOk = computed;
            if (!calibParams.AreCoefsValid())
            {
                bOk = false;
            }

            if (bOk)
            {
                logger.Info(ERallazoProcessStep.calibX, RallazoStrings.FitCurvePolynomialCoefficients + ": " + calibParams.ToString());
            }

            foreach (RallazoBasket basket in OBSERVATION.Baskets.GetBaskets_PreProcess())
            {

                bool bComputed = computed;
                // The wavelength solution is applied only to the baskets selected by the context;
                // each basket gets the calibration or the object spectrum to match its class.
                if (context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.IsEqual(basket.Header.Id))
                {
                    if (computed)
                    {
                        RallazoImageProcess imgResults = basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Calibration ? ResultsUVEX.SpectrumCalibration : ResultsUVEX.SpectrumObject;
                        bComputed = ProcessStepCalibX.CalibrateX(imgResults, ResultsUVEX.CalibrationX.Coefficients, ParamsUVEX.CalibrationX.UseSpline, logger);
                        if (!bComputed)
                        {
                            bOk = false;
                            logger.LogText(new LogItemProcess(ERallazoProcessStep.calibX, RallazoStrings.RallazoImageProcess_ApplyCalibrationX_Error) { TYPE = ELogType.Error });
                        }
                        else
                        {
                            // The typical resolving power goes into the header only when the
                            // instrument defines a positive value.
                            if (ProcessIdentifier.GetInstrumentTypicalResolvingPower() > 0)
                            {
                                imgResults.m_header.SetKey("BSS_ITRP", ProcessIdentifier.GetInstrumentTypicalResolvingPower());
                            }

                            if (Params.SaveStepResults)
                            {
                                if (!imgResults.Save(OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.calibX)))
                                {
                                    bOk = false;
                                    logger.LogText(new LogItemProcess(ERallazoProcessStep.calibX, RallazoStrings.RallazoImageProcess_ApplyCalibrationX_Error) { TYPE = ELogType.Error });
                                }
                                else
                                {
                                    logger.Info(ERallazoProcessStep.calibX, RallazoStrings.RallazoCalibrationbProcess_CalibrateX_Ok + " (" + basket.Header.Id.ToString() + ")", LogLevel.Basic, true);
                                }
                            }
                        }
                    }

                    UpdateStatus(ERallazoProcessStep.calibX, basket, bComputed, true);
                }
            }

            if (bOk)
            {
                logger.Info(ERallazoProcessStep.calibX, RallazoStrings.RallazoCalibrationbProcess_CalibrateX_Ok);
            }

            return bOk;
        }

        /// <summary>
        /// Apply the intensity correction profile (instrument IR). Save the result.
        /// </summary>
        /// <returns></returns>
        public bool ProcessIR()
        {
            RallazoLogger logger = Results.TRACER;
            bool bOk = true;

            RallazoBasket basket = OBSERVATION.Baskets.GetBasket_MainObject();

            // A neutral response or kept raw ADU levels leave the spectrum as it is, but it is
            // still saved as this step's result.
            if (ParamsUVEX.CalibrationIR.NEUTRAL || Params.KeepRawAduLevel)
            {
                ResultsUVEX.SpectrumObject = ResultsUVEX.SpectrumObject;
            }
            else
            {
                logger.Info(ERallazoProcessStep.calibIR, RallazoStrings.RallazoCalibrationProcess_ApplyIR, LogLevel.Basic, true);

                // Charge l'image de calibration instrumentale de l'intensité
                if (!RallazoImageLibrary.Instance.GetImage(ParamsUVEX.CalibrationIR.IMAGENAME, out ResultsUVEX.CalibrationIR))
                {
                    logger.LogText(ERallazoProcessStep.calibIR, string.Format(RallazoStrings.RallazoObservationProcess_ApplyIR_IRFileLoadError, ParamsUVEX.CalibrationIR.IMAGENAME));
                    bOk = false;
                }
                else
                {
                    ProcessStep_IR.ApplyIR(ResultsUVEX.SpectrumObject, ResultsUVEX.CalibrationIR);
                    logger.Info(ERallazoProcessStep.calibIR, string.Format(RallazoStrings.ProcessStepComputed_IR_Applied, ParamsUVEX.CalibrationIR.IMAGENAME));
                }
            }

            //Save the step result.
            if (bOk && Params.SaveStepResults)
            {
                string file = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.calibIR);
                if (!ResultsUVEX.SpectrumObject.Save(file, true, false))
                {
                    logger.Error(string.Format(RallazoStrings.RallazoObservationProcess_ApplyCalibrationY_Error, file));
                    bOk = false;
                }
            }

            UpdateStatus(ERallazoProcessStep.calibIR, basket, bOk, true);
            return bOk;
        }

        /// <summary>
        /// Scale the object spectrum intensity (unless raw ADU levels are kept). Save the result.
        /// </summary>
        /// <returns></returns>
        public bool ProcessScale()
        {
            RallazoLogger logger = Results.TRACER;

            RallazoBasket basket = OBSERVATION.Baskets.GetBasket_MainObject();
            bool bOk = true;

            // Kept raw ADU levels skip scaling altogether; otherwise the spectrum is divided by
            // the computed coefficient, which should not be zero.
            if (!Params.KeepRawAduLevel)
            {
                if (ParamsUVEX.Scale.ACTIVE)
                {
                    double coefValue;
                    // Use scale parameters.
                    bOk = ProcessStep_Scaling.ComputeCoefficient(ResultsUVEX.SpectrumObject, ParamsUVEX.Scale, logger, out coefValue);
                    if (bOk)
                    {
                        ResultsUVEX.SpectrumObject.Div(coefValue);
                        logger.LogText(ERallazoProcessStep.Scale, string.Format(RallazoStrings.ProcessStepScale_Alpy, coefValue.ToString("0.00"), ParamsUVEX.Scale.ToString()));
                    }
                }
                else
                {
                    logger.LogText(ERallazoProcessStep.Scale, RallazoStrings.ProcessStepScale_NoScale);
                }
            }

            if (bOk && Params.SaveStepResults)
            {
                string file = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.Scale);
                if (!ResultsUVEX.SpectrumObject.Save(file, true, false))
                {
                    logger.Error(string.Format(RallazoStrings.RallazoObservationProcess_ApplyProcessStep_ErrorSavingFile, "Scale", file));
                    bOk = false;
                }
            }

            UpdateStatus(ERallazoProcessStep.Scale, basket, bOk, true);

            return bOk;
        }

        /// <summary>
        /// Crop results to the given height range (keep the user area box). Save this final result.
        /// </summary>
        /// <returns></returns>
        public bool ProcessCrop()
        {
            RallazoLogger logger = Results.TRACER;

            RallazoBasket basket = OBSERVATION.Baskets.GetBasket_MainObject();

            // Cropping edits the object spectrum in place; a save failure also marks the step as
            // failed.
            bool bOk = ProcessStep_Crop.Compute(ResultsUVEX.SpectrumObject, ParamsUVEX.Crop, logger);

            if (bOk)
            {
                if (Params.SaveStepResults)
                {
                    string file = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.Crop);
                    if (!ResultsUVEX.SpectrumObject.Save(file, true, false))
                    {
                        logger.Error(string.Format(RallazoStrings.RallazoObservationProcess_ApplyCrop_Error, file));
                        bOk = false;
                    }
                }

                if (bOk)
                {
                    logger.Info(ERallazoProcessStep.Crop, string.Format(RallazoStrings.ProcessStepCompute_Ok, "Crop"));
                }
            }

            UpdateStatus(ERallazoProcessStep.Crop, basket, bOk, true);

            return bOk;
        }

        #endregion
    }
}
