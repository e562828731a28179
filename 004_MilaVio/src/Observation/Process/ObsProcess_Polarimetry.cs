/*
 * Runs a polarimetry observation through master frames, pre-processing, two-spot photometry on
 * every image and a Stokes-parameter computation over the two object baskets. It reads from the
 * shared Results and Params objects and writes back into them: the per-basket image arrays,
 * DIC_PHOTOMETRY_RESULTS and POLARIMETRY_RESULTS. Photometry needs each basket's pre-processed
 * images, which LoadProcessedImage reloads from the pre-process files when they are absent or
 * empty. Polarimetry needs photometry results for object baskets 1 and 2. ComputeProcess chains
 * the steps in that order, and once one step fails none of the later steps run.
 */
using System;
using System.Collections.Generic;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using static MilaVio.Common.Tools.Window_progressInfo;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Observation.Process.Step.Photometry;
using MilaVio.Observation.Process.Step.Polarimetry;
using MilaVio.Resources.Localization;
using MilaVio.Common.Units;

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Adds photometry and polarimetry steps on top of the base process and selects a
    /// median-combined flat.
    /// </summary>
    public class ObsProcess_Polarimetry : ObsProcess
    {
        /// <summary>
        /// The `as` cast yields null if Results is not a ProcessResults_Polarimetry; the
        /// constructor installs one, so the cast holds unless Results is replaced.
        /// </summary>
        public ProcessResults_Polarimetry ResultsPolarimetry
        {
            get { return this.Results as ProcessResults_Polarimetry; }
        }

        /// <summary>
        /// Same cast rule as ResultsPolarimetry; the constructor sets Params from the running
        /// context's polarimetry parameters.
        /// </summary>
        public ProcessParams_Polarimetry ParamsPolarimetry
        {
            get { return this.Params as ProcessParams_Polarimetry; }
        }

        /// <summary>
        /// A null process_id falls back to RallazoProcessId.Polarimetry, so callers may omit it.
        /// </summary>
        public ObsProcess_Polarimetry(RallazoObservation p_observation, RallazoProcessId process_id = null)
            : base(p_observation,
                    process_id ?? RallazoProcessId.Polarimetry)
        {
            // Use MEDIAN algorithm for FLAT (to avoid "ghost").
            this.m_bFlat_UseMedian = true;
            // Appended after whatever steps the base constructor registered, so photometry
            // precedes polarimetry in the step list.
            this.m_lstProcessStep.Add(ERallazoProcessStep.photometry);
            this.m_lstProcessStep.Add(ERallazoProcessStep.polarimetry);
            // Params is the result of Duplicate() on the context's PARAMS_POLARIMETRY object
            // rather than that object itself.
            this.Params = RallazoRunningContext.Instance.PARAMS_POLARIMETRY.Duplicate();
            this.Results = new ProcessResults_Polarimetry(this.ProcessIdentifier);
        }

        /// <summary>
        /// Only photometry and polarimetry are answered here; every other step is decided by the
        /// base class.
        /// </summary>
        public override bool IsSubStep(ERallazoProcessStep step)
        {
            switch(step)
            {
                case ERallazoProcessStep.photometry:
                case ERallazoProcessStep.polarimetry:
                    return true;
            }
            return base.IsSubStep(step);
        }

        public override ObsProcess CreateInstance()
        {
            // The new instance is built with the default process id, whatever id this instance was
            // given.
            return new ObsProcess_Polarimetry(this.OBSERVATION);
        }

        public override List<Duplicate_FileInfo> GetAllFiles(bool include_step_files, bool include_final_files)
        {
            return base.GetAllFiles(include_step_files, include_final_files);
        }

        /// <summary>
        /// Extends the base file list with each pre-processed basket that matches basketImageId
        /// (all baskets, or the one with that Id). For example, a basket of 3 images at step
        /// photometry with Image == -1 yields three indexed files, 0 to 2, instead of one
        /// basket-level file.
        /// </summary>
        public override List<Duplicate_FileInfo> GetStepFiles(ERallazoProcessStep step, BasketImageId basketImageId)
        {
            List<Duplicate_FileInfo> R = base.GetStepFiles(step, basketImageId);
            // Ajout des résultats IN/OUT
            List<RallazoBasket> lstBasket = this.OBSERVATION.Baskets.GetBaskets_PreProcess();
            foreach (RallazoBasket basket in lstBasket)
            {
                if (basketImageId.Basket_All || (basketImageId.Basket_Id == basket.Header.Id))
                {
                    if (basketImageId.Image == -1)
                    {
                        // Full process step != PREPROCESS/PHOTOMETRY images were recorded independantly
                        if ((step == ERallazoProcessStep.preprocess) || (step == ERallazoProcessStep.photometry))
                        {
                            // Tous les fichiers d'images.
                            for (int i = 0; i < basket.Count; i++)
                            {
                                R.Add(new Duplicate_FileInfo(this.OBSERVATION.Process.GetFilename(basket.Header.Id, step, i), false));
                            }
                            // Skips the basket-level file below, because the per-image files
                            // already cover this basket.
                            continue;
                        }
                    }
                    // Reached for every other step, and for preprocess or photometry when a single
                    // image is requested; the file name carries no image index.
                    R.Add(new Duplicate_FileInfo(this.OBSERVATION.Process.GetFilename(basket.Header.Id, step), false));
                }
            }
            return R;
        }

        /// <summary>
        /// The base load always runs with final_step false, whatever value is passed in. Its
        /// failure is recorded but does not stop the photometry-specific loading below.
        /// </summary>
        public override bool LoadProcessedImage(ProcessExecContext context, bool final_step = false)
        {
            bool global_success = true;
            // Passed to each Load call; once a load fails it stays false for the rest of this
            // call, including later baskets.
            bool read_last_success = true;
            // Load 'similar processed images'
            if (!base.LoadProcessedImage(context, false))
            {
                global_success = false;
            }
            // Donnée spécifique au process POLAR
            if (context.Step == ERallazoProcessStep.photometry)
            {
                String strFilePath;
                List<RallazoBasket> lstBasket = this.OBSERVATION.Baskets.GetBaskets_PreProcess();
                foreach (RallazoBasket basket in lstBasket)
                {
                    // Ajout d'un objet de resultats photometrie si inextant (si les resultats ont été chargés en ouvrant un scene, ces resultats sont crées au demarrage)
                    if (!ResultsPolarimetry.DIC_PHOTOMETRY_RESULTS.ContainsKey(basket.Header.Id))
                    {
                        // Creating the entry here lets later photometry code index
                        // DIC_PHOTOMETRY_RESULTS by basket Id without a lookup failure.
                        ResultsPolarimetry.DIC_PHOTOMETRY_RESULTS.Add(basket.Header.Id, new PolarimetryBasketResults());
                    }
                    // Chargement des images de POLAR (si elles ne contiennent rien)
                    if ((!this.Results.Images.ContainsKey(basket.Header.Id)) ||
                       (this.Results.Images[basket.Header.Id].Length != basket.Count) ||
                       Array.Exists(this.Results.Images[basket.Header.Id], img => (img == null) || (img.DATA.Length == 0)))
                    {
                        // A fresh array replaces the whole entry, so images already held for this
                        // basket are dropped, not merged.
                        RallazoImageProcess[] R = new RallazoImageProcess[basket.Count];
                        for (int i = 0; i < basket.Count; i++)
                        {
                            R[i] = new RallazoImageProcess();

                            // Only the requested image, or all images for -1, is read from disk.
                            // The other entries remain empty RallazoImageProcess objects.
                            if ((context.BasketImgId.Image == -1) || (context.BasketImgId.Image == i))
                            {
                                // On cherche à compléter les images manquantes.
                                // Traitement étape par étape
                                strFilePath = this.OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.preprocess, i);
                                if (!R[i].Load(strFilePath, read_last_success))
                                {
                                    global_success = read_last_success = false;
                                    // Stops reading this basket. The later entries stay as empty
                                    // image objects, and the array is still stored below.
                                    break;
                                }
                            }
                        }
                        // Adds the array for a new basket Id, or overwrites the existing entry so
                        // its length matches basket.Count.
                        if (!this.Results.Images.ContainsKey(basket.Header.Id))
                        {
                            this.Results.Images.Add(basket.Header.Id, R);
                        }
                        else
                        {
                            this.Results.Images[basket.Header.Id] = R;
                        }
                    }
                }
            }
            return global_success;
        }

        public override bool ProcessStep(ProcessExecContext contextStep)
        {
            // The base step must succeed first; when it fails no polarimetry-specific work or
            // logging happens.
            if (!base.ProcessStep(contextStep))
            {
                return false;
            }
            bool global_success = true;
            try
            {
                RallazoBasket p_result;
                if (this.OBSERVATION.Baskets.ContainsKey(contextStep.BasketImgId.Basket_Id))
                {
                    p_result = this.OBSERVATION.Baskets[contextStep.BasketImgId.Basket_Id];
                }
                else
                {
                    p_result = null;
                }

                switch (contextStep.Step)
                {
                    case ERallazoProcessStep.photometry:
                        // Basket_All runs photometry on every pre-processed basket; otherwise only
                        // the identified basket is processed.
                        if (contextStep.BasketImgId.Basket_All)
                        {
                            global_success = ComputePhotometry();
                        }
                        else
                        {
                            global_success = ComputePhotometryOnBasket(contextStep.BasketImgId);
                        }
                        break;

                    case ERallazoProcessStep.polarimetry:
                        List<RallazoBasket> lstBaskets = this.OBSERVATION.Baskets.GetBaskets_PreProcess();
                        // A true result stops the step before ComputePolarimetry, which would
                        // otherwise read incomplete photometry data.
                        if (ResultsPolarimetry.RequestPhotometry(lstBaskets))
                        {
                            // Résultats de photometrie manquants pour le calcul de polarisation
                            Results.TRACER.LogText(ERallazoProcessStep.polarimetry, RallazoStrings.UCPolarimetry_MissingPhotometryRes);
                            RallazoLogger.LogError(RallazoStrings.UCPolarimetry_MissingPhotometryRes, LogLevel.Basic, true);
                            global_success = false;
                        }
                        else
                        {
                            global_success = ComputePolarimetry();
                        }
                        break;
                }

                if (!global_success)
                {
                    // The failure is logged with the step name and the basket/image identifier
                    // that was requested.
                    RallazoLogger.LogInfo(String.Format(RallazoStrings.ProcessStepCompute_Ko, RallazoEnum<ERallazoProcessStep>.GetEnumName(contextStep.Step), contextStep.BasketImgId), LogLevel.Basic, true);
                }

            }
            catch (Exception ex)
            {
                // Any exception from the steps above is turned into a traced failure and a false
                // return, so callers never see it thrown.
                this.Results.TRACER.Error(String.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(contextStep.Step), ex.Message), LogLevel.Basic, true);
                global_success = false;
            }
            return global_success;
        }

        /// <summary>
        /// Runs every stage in order, master, pre-process, photometry and polarimetry, and reports
        /// overall success.
        /// </summary>
        public override bool ComputeProcess()
        {
            bool globalSuccess = true;
            DateTime startDT = DateTime.Now;
            RallazoLogger TRACER = this.Results.TRACER;
            // A base failure does not prevent ProcessMaster from running, but it blocks every step
            // after it.
            if (!base.ComputeProcess())
            {
                globalSuccess = false;
            }
            if (!this.ProcessMaster())
            {
                TRACER.Info(RallazoStrings.SrlobservationProcess_trace_StoppedAtThermal);
                globalSuccess = false;
            }
            // PRE-PROCCESS
            if (globalSuccess && !this.ProcessPreProcess_All())
            {
                TRACER.Info(RallazoStrings.SrlobservationProcess_trace_StoppedAtPreProcess);
                globalSuccess = false;
            }
            // PHOTOMETRY
            if (globalSuccess && !this.ComputePhotometry())
            {
                TRACER.Info(RallazoStrings.RallazoObsProcessTrace_StoppedAtPhotometry);
                globalSuccess = false;
            }

            // POLARIMETRY
            if (globalSuccess && !this.ComputePolarimetry())
            {
                TRACER.Info(RallazoStrings.RallazoObsProcessTrace_StoppedAtPolarimetry);
                globalSuccess = false;
            }
            // Durée
            if (globalSuccess)
            {
                // Elapsed time is shown in seconds with two decimals; for example 1534 ms gives
                // "1.53".
                TRACER.Info(ERallazoProcessStep.global, String.Format(RallazoStrings.ProcessCompleted, ((DateTime.Now - startDT).TotalMilliseconds / 1000.0).ToString("0.00")), LogLevel.Basic, false, false);
            }
            return globalSuccess;
        }

        /// <summary>
        /// Pre-processes one image of one basket and then stores the resulting array for that
        /// basket.
        /// </summary>
        public override bool ProcessPreProcess(RallazoBasket p_basket, Int32 p_imageIndex)
        {
            RallazoLogger TRACER = this.Results.TRACER;

            // The normalized flat is built only while its data is empty, so it is computed once
            // from Master_Flat and reused for later images.
            if (this.Results.Master_FlatNormalized.DATA.Length == 0)
            {
                this.Results.Master_FlatNormalized = new RallazoImageProcess(this.Results.Master_Flat);
                // FlatNormalized : UNIQUEMENT pour POLAR.
                RallazoAreaInt rectSpotA = ParamsPolarimetry.GetSpotARect();
                RallazoAreaInt rectSpotB = ParamsPolarimetry.GetSpotBRect();
                // Normalization uses the rectangles around spot A and spot B from the polarimetry
                // parameters.
                ProcessStep_Master.NormalizeFlat(this.Results.Master_FlatNormalized, rectSpotA, rectSpotB, TRACER);
            }

            RallazoImageProcess[] R;
            
            if (!base.ProcessPreProcessSingleImage(p_basket, p_imageIndex, out R))
            {
                return false;
            }
            
            // Replaces the basket's whole entry in Results.Images with the array returned for this
            // image.
            this.Results.Images[p_basket.Header.Id] = R;
            return true;
        }

        /// <summary>
        /// Runs photometry on every pre-processed basket with Image -1, meaning all images. A
        /// failing basket does not stop the rest, but it makes the result false.
        /// </summary>
        public bool ComputePhotometry()
        {
            bool globalSuccess = true;
            RallazoLogger TRACER = this.Results.TRACER;
            List<RallazoBasket> lstBasket = this.OBSERVATION.Baskets.GetBaskets_PreProcess();
            foreach (RallazoBasket basket in lstBasket)
            {
                if (!this.ComputePhotometryOnBasket(BasketImageId.GetId(basket.Header.Id, -1)))
                {
                    globalSuccess = false;
                }
            }
            return globalSuccess;
        }

        /// <summary>
        /// Both spots must pass the bounds check; spot A is checked first and a failure there
        /// returns at once.
        /// </summary>
        private bool CheckSpotParamsValidity(ProcessParams_Polarimetry polParams, RallazoImageProcess img)
        {
            if (!this.CheckSpotParamsValidity(polParams.SpotA, polParams.PHOTOMETRY, img))
            {
                return false;
            }
            if (!this.CheckSpotParamsValidity(polParams.SpotB, polParams.PHOTOMETRY, img))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The square of half-width RingOuter around the spot must lie inside the image. For
        /// example, with Width 100 and RingOuter 10, X must be at least 10 and below 90; X = 90
        /// fails because 100 &gt;= Width.
        /// </summary>
        private bool CheckSpotParamsValidity(PointD spot, ProcessStepParams_Photometry param, RallazoImageProcess img)
        {
            if ((spot.X - param.RingOuter) < 0)
            {
                return false;
            }
            if ((spot.X + param.RingOuter) >= img.Width)
            {
                return false;
            }
            if ((spot.Y - param.RingOuter) < 0)
            {
                return false;
            }
            if ((spot.Y + param.RingOuter) >= img.Height)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads images, checks spot bounds, then measures spot A and spot B on the selected images
        /// and stores their ADU values before recomputing the basket's stack result.
        /// </summary>
        public bool ComputePhotometryOnBasket(BasketImageId basketImageId)
        {
            RallazoLogger TRACER = this.Results.TRACER;
            // The basket is looked up by Id, so the Id must exist in the observation's baskets.
            RallazoBasket basket = this.OBSERVATION.Baskets[basketImageId.Basket_Id];
            TRACER.LogText(ERallazoProcessStep.photometry, String.Format(RallazoStrings.RallazoOBservationProcess_ComputePhotometry, basket.Header.Name), false);

            // Goes through the override above, which reloads images from the pre-process files
            // when they are missing or empty.
            if (!this.LoadProcessedImage(ProcessExecContext.GetContext(ERallazoProcessStep.photometry, basketImageId), false))
            {
                // Pas de console pour "Erreurs process"
                TRACER.LogText(ERallazoProcessStep.photometry, String.Format(RallazoStrings.LoadImageForProcessFailed, ERallazoProcessStep.photometry), false);
                RallazoLogger.LogError(String.Format(RallazoStrings.LoadImageForProcessFailed, ERallazoProcessStep.photometry), LogLevel.Basic, true);
                return false;
            }

            if (!ResultsPolarimetry.DIC_PHOTOMETRY_RESULTS.ContainsKey(basketImageId.Basket_Id))
            {
                ResultsPolarimetry.DIC_PHOTOMETRY_RESULTS.Add(basketImageId.Basket_Id, new PolarimetryBasketResults());
            }
            PolarimetryBasketResults photROBO = ResultsPolarimetry.DIC_PHOTOMETRY_RESULTS[basketImageId.Basket_Id];
            // A full-basket run clears earlier results; a single-image run keeps the other images'
            // values.
            if (basketImageId.Image == -1)
            {
                photROBO.ClearResults();
            }

            RallazoImageProcess[] imgsIN = this.Results.Images[basketImageId.Basket_Id];
            // The bounds check uses one image as a size reference: index 0 for a full run,
            // otherwise the requested image.
            if (imgsIN.Length != 0)
            {
                RallazoImageProcess firstImage = imgsIN[basketImageId.Image == -1 ? 0 : basketImageId.Image];
                if (!this.CheckSpotParamsValidity(this.ParamsPolarimetry, firstImage))
                {
                    TRACER.LogText(ERallazoProcessStep.photometry, "Invalid parameters (process params don't fit inside the image)", true);
                    return false;
                }
            }

            // Total success status for photometry of every image of the basket. {true} if EVERY images were sucessfuly processed
            bool success = true;
            for (int i = 0; i < imgsIN.Length; i++)
            {
                // Pads the result list so index i exists; with 4 images and 2 stored entries, two
                // new SpotsIntensity objects are appended.
                while (photROBO.IMAGES_SPOTS_RESULTS.Count <= i)
                {
                    photROBO.IMAGES_SPOTS_RESULTS.Add(new SpotsIntensity());
                }
                if (basketImageId.Image_All || (i == basketImageId.Image))
                {
                    Double adu = 0;
                    bool success_img = true;
                    // The same adu variable serves both spots. A failure on spot A still lets spot
                    // B be measured, and a failed spot leaves its stored ADU value unchanged.
                    if (!ProcessStep_Photometry.Compute(imgsIN[i], this.ParamsPolarimetry.PHOTOMETRY, this.ParamsPolarimetry.SpotA, out adu, TRACER))
                    {
                        TRACER.LogText(ERallazoProcessStep.photometry, String.Format(RallazoStrings.RallazoObservationProcess_Photometry_Error, basket.Header.Name, i + 1), true);
                        // Photometry failed => ERROR (and exclusion of images)
                        success_img = false;
                    }
                    else
                    {
                        TRACER.LogText(ERallazoProcessStep.photometry, String.Format(RallazoStrings.ProcessPola_PhotometryADU, "A", adu.ToString()));
                        photROBO.IMAGES_SPOTS_RESULTS[i].SpotA_ADU = adu;
                    }
                    if (!ProcessStep_Photometry.Compute(imgsIN[i], this.ParamsPolarimetry.PHOTOMETRY, this.ParamsPolarimetry.SpotB, out adu, TRACER))
                    {
                        TRACER.LogText(ERallazoProcessStep.photometry, String.Format(RallazoStrings.RallazoObservationProcess_Photometry_Error, basket.Header.Name, i + 1), true);
                        // Photometry failed => ERROR (and exclusion of images)
                        success_img = false;
                    }
                    else
                    {
                        TRACER.LogText(ERallazoProcessStep.photometry, String.Format(RallazoStrings.ProcessPola_PhotometryADU, "B", adu.ToString()));
                        photROBO.IMAGES_SPOTS_RESULTS[i].SpotB_ADU = adu;
                    }
                    // One failed image makes the basket result false, but the loop still processes
                    // the remaining images.
                    if (!success_img)
                    {
                        success = false;
                    }
                    else
                    {
                        TRACER.LogText(ERallazoProcessStep.photometry, String.Format(RallazoStrings.RallazoObservationProcess_Photometry_Success, basket.Header.Name, i + 1));
                    }

                    // Update status panel
                    UpdateStatus(ERallazoProcessStep.photometry, basket, i, success_img);
                }
            }

            // The stack result is recomputed even when some images failed, using whatever values
            // are stored.
            photROBO.ComputeStackResult();

            return success;
        }

        /// <summary>
        /// Derives the Stokes parameters, the polarization rate and the angle from the photometry
        /// results of object baskets 1 and 2.
        /// </summary>
        public bool ComputePolarimetry()
        {
            RallazoLogger TRACER = this.Results.TRACER;
            TRACER.LogText(ERallazoProcessStep.polarimetry, RallazoStrings.RallazoOBservationProcess_ComputePolarimetry);
            bool globalSuccess = true;

            // Si des baskets contiennent des données de photometrie sans image associées (le cas après chargement d'une scéance), on prepare les images de photometrie histoire de se baser dessus pour le calcul de polarisation
            Dictionary<BasketId, PolarimetryBasketResults> photometryResultsNormalized = ResultsPolarimetry.NormalizedPhotometryResults();

            //Récupération des résultats de photometrie
            BasketId param_basketIN = BasketId.GetId(EnumRallazoImageClass.Object, 1);
            // Object basket 1 supplies the IN values and object basket 2 the OUT values; a missing
            // basket is logged and no result is computed.
            BasketId param_basketOUT = BasketId.GetId(EnumRallazoImageClass.Object, 2);
            if (!photometryResultsNormalized.ContainsKey(param_basketIN))
            {
                TRACER.LogText(ERallazoProcessStep.polarimetry, String.Format(RallazoStrings.RallazoObsProcess_ErrorBasketNotFound, param_basketIN.ToString()), true);
                globalSuccess = false;
            }
            else if (!photometryResultsNormalized.ContainsKey(param_basketOUT))
            {
                TRACER.LogText(ERallazoProcessStep.polarimetry, String.Format(RallazoStrings.RallazoObsProcess_ErrorBasketNotFound, param_basketOUT.ToString()), true);
                globalSuccess = false;
            }
            else
            {
                // Recupération des données photometriques des baskets IN/OUT
                PolarimetryBasketResults photBasketIN = photometryResultsNormalized[param_basketIN];
                PolarimetryBasketResults photBasketOUT = photometryResultsNormalized[param_basketOUT];
                PhotomBasketResults photBasketIN_REC = photBasketIN.BASKET_RESULTS;
                PhotomBasketResults photBasketOUT_REC = photBasketOUT.BASKET_RESULTS;
                // Calcul des parametres de stockes
                Double IN_MX = photBasketIN_REC.MEAN1;
                Double IN_MY = photBasketIN_REC.MEAN2;
                Double OUT_MX = photBasketOUT_REC.MEAN1;
                Double OUT_MY = photBasketOUT_REC.MEAN2;
                StockesParams sparams = ResultsPolarimetry.POLARIMETRY_RESULTS.STOCKES;
                // For example, IN means of 40 and 60 give I = 100 and Q = 20, and OUT means of 45
                // and 55 give U = 10.
                sparams.I = IN_MX + IN_MY;
                sparams.Q = IN_MY - IN_MX;
                sparams.U = OUT_MY - OUT_MX;
                if (sparams.I != 0)
                {
                    ResultsPolarimetry.POLARIMETRY_RESULTS.Rate = System.Math.Sqrt(sparams.Q * sparams.Q + sparams.U * sparams.U) / sparams.I * 100;
                }
                // When Q is 0, Theta keeps its previous value. Atan2(U, Q)/2 lies between −90° and
                // 90° and takes the signs of U and Q into account.
                if (sparams.Q != 0)
                {
                    ResultsPolarimetry.POLARIMETRY_RESULTS.Theta = System.Math.Atan2(sparams.U, sparams.Q) / 2;
                    // Converts radians to degrees; with U = 10 and Q = 20, Atan2 gives about
                    // 0.4636 rad, and halving that gives about 13.28°.
                    ResultsPolarimetry.POLARIMETRY_RESULTS.Theta = 180.0 / System.Math.PI * ResultsPolarimetry.POLARIMETRY_RESULTS.Theta;
                }
            }
            // The status is reported against Object1, image 0, whether the computation succeeded
            // or not.
            UpdateStatus(ERallazoProcessStep.polarimetry, BasketId.Object1, 0, globalSuccess);
            
            return globalSuccess;
        }
    }
}
