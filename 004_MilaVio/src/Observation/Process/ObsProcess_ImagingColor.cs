/*
 * Adds a colorization step to the imaging pipeline. It runs after the base imaging steps and
 * before the final step. For the colorization step, the stacked image of every pre-process basket
 * is loaded. The red, green and blue stacks are then mixed, sample by sample, through a 3×3
 * coefficient table into a three-layer color image. That image can be saved as an intermediate
 * file and is what SaveFinalFile writes. ComputeProcess chains base processing,
 * ComputeColorization and ProcessFinal, and each stage runs only if the previous one succeeded.
 */
using static MilaVio.Common.Tools.Window_progressInfo;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Params;
using MilaVio.Common.Log;
using System;
using System.Collections.Generic;
using MilaVio.Img;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process
{
    public class ObsProcess_ImagingColor : ObsProcess_Imaging
    {
        /// <summary>
        /// Is null if Results has been replaced by something other than
        /// ProcessResults_ImagingColor; the constructor sets a matching instance.
        /// </summary>
        public ProcessResults_ImagingColor DATA_IMGCOL => Results as ProcessResults_ImagingColor;
        public ProcessParams_Color PROCESSPARAM_COLOR => Params as ProcessParams_Color;
        /// <summary>
        /// The null-conditional only guards the Params cast; the result is also null when the
        /// colorization entry is not a ProcessStepParams_Colorization.
        /// </summary>
        public ProcessStepParams_Colorization PARAM_COLOR => PROCESSPARAM_COLOR?.StepParamsMgr[ERallazoProcessStep.colorization] as ProcessStepParams_Colorization;

        public ObsProcess_ImagingColor(RallazoObservation p_observation) : base(p_observation, RallazoProcessId.ImageColor)
        {
            // Final is removed and appended again so that colorization sits directly before it and
            // Final stays the last step.
            m_lstProcessStep.Remove(ERallazoProcessStep.Final);

            m_lstProcessStep.Add(ERallazoProcessStep.colorization);
            m_lstProcessStep.Add(ERallazoProcessStep.Final);

            // These replace whatever Params and Results the base constructor set up.
            Params = new ProcessParams_Color();
            Results = new ProcessResults_ImagingColor();
        }
        public override bool IsSubStep(ERallazoProcessStep step)
        {
            // Colorization is reported as a sub-step; every other step is decided by the base
            // class.
            if (step == ERallazoProcessStep.colorization) return true;
            return base.IsSubStep(step);
        }

        /// <summary>
        /// Retourne une instance de la classe (appel à travers la classe ObsProcess). Les deux instances n'ont aucun lien entre elles
        /// </summary>
        /// <returns>Nouvelle instance</returns>
        public override ObsProcess CreateInstance()
        {
            // The new instance shares only the observation reference; no results or parameters are
            // carried over.
            return new ObsProcess_ImagingColor(OBSERVATION);
        }
        /// <summary>
        /// Retourne la liste des fichiers nécessaires à la completion du traitement de production
        /// </summary>
        /// <param name="include_step_files">si true, inclus la liste des fichiers intermédiaires de process</param>
        /// <param name="include_final_files">si true, inclus la liste des fichiers finaux</param>
        /// <returns>Liste des noms de fichiers avec leur statut d'existence</returns>
        public override List<Duplicate_FileInfo> GetAllFiles(bool include_step_files, bool include_final_files)
        {
            var lst = base.GetAllFiles(include_step_files, include_final_files);

            if (include_step_files)
            {
                // The colorization intermediate file is named after the main object basket's id
                // and is listed only when step files are requested, with false as the second
                // argument.
                lst.Add(new Duplicate_FileInfo(OBSERVATION.Process.GetFilename(OBSERVATION.Baskets.GetBasket_MainObject().Header.Id, ERallazoProcessStep.colorization), false));
            }

            return lst;
        }

        /// <summary>
        /// Load an image (.bin) : stacked image for imaging process, extracted 1d spectrum for spectro... 
        /// </summary>
        /// <param name="context">context (original or nightly-auto) guides the way input file is named</param>
        /// <param name="final_step">final_step = ? rely for all steps</param>
        public override bool LoadProcessedImage(ProcessExecContext context, bool final_step = false)
        {
            /* For colorization, all baskets must have a stack image */
            bool bOk = true;

            // The colorization step needs the stacks of all pre-process baskets rather than a
            // single processed image, so it bypasses the base loader.
            if (context.Step == ERallazoProcessStep.colorization)
            {
                bool traceError = true;

                List<RallazoBasket> baskets = OBSERVATION.Baskets.GetBaskets_PreProcess();
                // With fewer than 4 baskets it returns false before loading anything.
                if (baskets.Count < 4)
                {
                    Results.TRACER.LogText(ERallazoProcessStep.global, "Cannot load stacked image:  require at least 4 baskets", true);
                    return false;
                }

                // The loop does not stop at the first failure, so every basket is attempted and
                // logged; the result is false if any load fails.
                foreach (RallazoBasket basket in baskets)
                {
                    if (!LoadStackedImage(ref traceError, basket)) bOk = false;
                }
            }
            else
            {
                bOk = base.LoadProcessedImage(context, final_step);
            }

            return bOk;
        }
        private bool LoadStackedImage(ref bool traceError, RallazoBasket p_basket)
        {
            bool bOk = true;

            string path = OBSERVATION.Process.GetFilename(p_basket.Header.Id, ERallazoProcessStep.stack);
            // A fresh entry replaces any earlier one for this basket before loading, so a failed
            // load still leaves an entry whose image is not loaded.
            DATA_IMAGING.Stack[p_basket.Header.Id] = new ProcessResults_Imaging.ProcessResults_Stack();
            if (!DATA_IMAGING.Stack[p_basket.Header.Id].Img.Load(path, traceError))
            {
                Results.TRACER.LogText(ERallazoProcessStep.global, $"Error loading basket num {p_basket.Header.Id.Num} stacked image", true);
                bOk = false;
            }

            return bOk;
        }

        public override bool ProcessStep(ProcessExecContext contextStep)
        {
            // The base step runs first, and its failure ends the call before any colorization
            // work.
            if (!base.ProcessStep(contextStep)) return false;

            bool bOk = true;

            try
            {
                // For any step other than colorization, bOk stays true and the base result
                // decides.
                if (contextStep.Step == ERallazoProcessStep.colorization)
                    bOk = ComputeColorization();

                // log process step error
                if (!bOk)
                    RallazoLogger.LogInfo(string.Format(RallazoStrings.ProcessStepCompute_Ko, RallazoEnum<ERallazoProcessStep>.GetEnumName(contextStep.Step), contextStep.BasketImgId), LogLevel.Basic, true);
            }
            catch (Exception exc)
            {
                // An exception from the step is traced with its message and turned into a false
                // return instead of propagating.
                Results.TRACER.Error(String.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(contextStep.Step), exc.Message), LogLevel.Basic, true);
                bOk = false;
            }

            return bOk;
        }

        public override bool ComputeProcess()
        {
            bool bOk = true;

            DateTime timeBegin = DateTime.Now;
            RallazoLogger tracer = Results.TRACER;

            // This full-run context is used only for the final processing call.
            ProcessExecContext context = ProcessExecContext.GetContextFullRun();
            if (!base.ComputeProcess())
                bOk = false;

            // Colorization runs only when base processing succeeded, and the final step only when
            // colorization succeeded.
            if (bOk && !ComputeColorization())
            {
                tracer.Info("Colorization failed");
                bOk = false;
            }
            if (bOk && !ProcessFinal(context))
            {
                tracer.Info(ERallazoProcessStep.Crop, RallazoStrings.RallazoObservationProcess_trace_StoppedAtFinal, LogLevel.Basic);
                bOk = false;
            }

            // Elapsed milliseconds are divided by 1000 and shown with two decimals, e.g. 1234 ms
            // becomes "1.23".
            if (bOk) tracer.Info(ERallazoProcessStep.global, $"{String.Format(RallazoStrings.ProcessCompleted, ((DateTime.Now - timeBegin).TotalMilliseconds / 1000.0).ToString("0.00"))}", LogLevel.Basic);

            return bOk;
        }
        public override bool SaveFinalFile()
        {
            // Requires a prior successful ComputeColorization, since imgColorized is only assigned
            // there.
            return SaveFinalFile(DATA_IMGCOL.imgColorized);
        }


        /*
    *	Apply Colorization: result is in DATA_IMGCOL.imgColorized
    */
        public bool ComputeColorization()
        {
            bool bOk = true;

            DateTime timeBegin = DateTime.Now;
            RallazoLogger tracer = Results.TRACER;

            tracer.LogText(ERallazoProcessStep.colorization, $"Colorisation...");

            var lstBaskets = OBSERVATION.Baskets.GetBaskets_PreProcess();
            // Uses the same minimum of 4 baskets as LoadProcessedImage.
            if (lstBaskets.Count < 4)
            {
                tracer.LogText(ERallazoProcessStep.colorization, "Cannot compute colorization : not enough basket available", true);
                bOk = false;
            }
            else
            {
                // The first basket is used only to name the saved colorization file.
                RallazoBasket main_object = lstBaskets[0];

                // Each stack must hold at least as many samples as Stack_lum, because the mixing
                // loop indexes every stack up to that length. All stacks are checked so that each
                // short one gets logged.
                foreach (BasketId id in DATA_IMGCOL.Stack.Keys)
                {
                    if (DATA_IMGCOL.Stack[id].Img.DATA.Length < (DATA_IMGCOL.Stack_lum.Img).DATA.Length)
                    {
                        tracer.LogText(ERallazoProcessStep.colorization, $"{id} basket stacked image length too short (not processed ?)", true);
                        bOk = false;
                    }
                }

                if (bOk)
                {
                    // The output image is built from the Stack_lum image, and its color layer is
                    // allocated to the same sample count.
                    DATA_IMGCOL.imgColorized = new RallazoImageProcess(DATA_IMGCOL.Stack_lum.Img);
                    DATA_IMGCOL.imgColorized.COLOR_LAYER.Alloc(DATA_IMGCOL.Stack_lum.Img.DATA.Length);

                    // Each output channel is a weighted sum of the three input stacks, where
                    // PARAM_COLOR.X.Y_coef is the share of input X in output Y. For example, with
                    // red=100, green=50, blue=20 and RED.RED_coef=1, GREEN.RED_coef=0.5,
                    // BLUE.RED_coef=0, the red output is 125. An identity table copies the stacks
                    // unchanged.
                    for (int i = 0; i < DATA_IMGCOL.Stack_lum.Img.DATA.Length; i++)
                    {
                        DATA_IMGCOL.imgColorized.COLOR_LAYER.LAYER_RED[i] =
                            DATA_IMGCOL.Stack_red.Img.DATA[i] * PARAM_COLOR.RED.RED_coef
                            + DATA_IMGCOL.Stack_gre.Img.DATA[i] * PARAM_COLOR.GREEN.RED_coef
                            + DATA_IMGCOL.Stack_blu.Img.DATA[i] * PARAM_COLOR.BLUE.RED_coef;

                        DATA_IMGCOL.imgColorized.COLOR_LAYER.LAYER_GREEN[i] =
                             DATA_IMGCOL.Stack_red.Img.DATA[i] * PARAM_COLOR.RED.GREEN_coef
                            + DATA_IMGCOL.Stack_gre.Img.DATA[i] * PARAM_COLOR.GREEN.GREEN_coef
                            + DATA_IMGCOL.Stack_blu.Img.DATA[i] * PARAM_COLOR.BLUE.GREEN_coef;

                        DATA_IMGCOL.imgColorized.COLOR_LAYER.LAYER_BLUE[i] =
                             DATA_IMGCOL.Stack_red.Img.DATA[i] * PARAM_COLOR.RED.BLUE_coef
                            + DATA_IMGCOL.Stack_gre.Img.DATA[i] * PARAM_COLOR.GREEN.BLUE_coef
                            + DATA_IMGCOL.Stack_blu.Img.DATA[i] * PARAM_COLOR.BLUE.BLUE_coef;
                    }

                    // The file is saved only when step results are kept; a failed save returns
                    // false, but the colorized image stays in memory.
                    if (Params.SaveStepResults)
                    {
                        string path = OBSERVATION.Process.GetFilename(main_object.Header.Id, ERallazoProcessStep.colorization);
                        if (!DATA_IMGCOL.imgColorized.Save(path, true, false))
                        {
                            RallazoLogger.LogError($"Error saving colorized file '{path}'", LogLevel.Basic, true);
                            bOk = false;
                        }
                    }
                }
            }

            // The timing is logged whether or not colorization succeeded.
            RallazoLogger.LogInfo($"Colorization ellapsed time : {(DateTime.Now - timeBegin).TotalSeconds} sec, thread pool size : {m_nbWorker}", LogLevel.Basic, false);


            // Status is recorded under BasketId.Object1 with the step outcome.
            UpdateStatus(ERallazoProcessStep.colorization, BasketId.Object1, 0, bOk);

            return bOk;
        }
    }




}
