/*
 * Runs the echelle reduction chain for one observation. It registers the steps, reloads the files
 * a step needs when that step is rerun alone, and executes steps either one at a time through
 * ProcessStep or in sequence through ComputeProcess. Data moves from preprocessed basket images
 * and the master flat into per-order 2D images in DicBasketOrderImage (separation, geometry,
 * extraction). It then moves into per-order 1D spectra in DicBasketOrderSpectrum (stack onward),
 * which later steps change in place. Order positions in ResultsEshel.Orders, keyed by absolute
 * order number, are shared by separation, extraction and calibration. Each step relies on the
 * earlier ones having filled these dictionaries, either by running or through LoadProcessedImage.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using MilaVio.Resources.Localization;
using MilaVio.Img;
using MilaVio.Common;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Units;
using MilaVio.Common.Tools;
using static MilaVio.Common.Tools.Window_progressInfo;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.OrdersDetection;
using MilaVio.Observation.Process.Step.OrderSeparation;
using MilaVio.Observation.Process.Step.Extraction;
using MilaVio.Observation.Process.Step.Stack;
using MilaVio.Observation.Process.Step.Blaze;
using MilaVio.Observation.Process.Step.Crop;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Step.CalibXeShel;
using MilaVio.Observation.Process.Step.CalibY;
using MilaVio.Observation.Process.Step.Final;
using MilaVio.Observation.Process.Step.Scaling;
using MilaVio.Observation.Process.Step.Merge;
using MilaVio.Common.Tools.Isis;

namespace MilaVio.Observation.Process
{
    public class ObsProcess_eShel : ObsProcess
    {
        /// <summary>
        /// Steps whose saved files are written once per order. GetStepFiles checks it to decide
        /// between listing files for every order in Min..Max and a single entry with order -1. It
        /// holds the per-order chain from ordersSeparation to echelleFinal, without ordersDetection
        /// and echelleCalibDetection.
        /// </summary>
        private List<ERallazoProcessStep> m_lstStepForOrder;
        /// <summary>
        /// Results seen as echelle results. The "as" cast yields null if Results holds any other
        /// type; the constructor assigns a ProcessResults_Echelle, so for this class it is filled
        /// unless Results is replaced later.
        /// </summary>
        public ProcessResults_Echelle ResultsEshel
        {
            get
            {
                return Results as ProcessResults_Echelle;
            }
        }

        /// <summary>
        /// Params seen as echelle parameters, with the same "as" cast rule: null if Params is
        /// replaced by another type, otherwise the ProcessParams_Echelle set in the constructor.
        /// </summary>
        public ProcessParams_Echelle ParamsEshel
        {
            get
            {
                return Params as ProcessParams_Echelle;
            }
        }

        /// <summary>
        /// Builds the process under the eShel process id; the protected overload takes the id so a
        /// derived process can reuse the same step registration under its own id.
        /// </summary>
        public ObsProcess_eShel(RallazoObservation p_observation)
            : this(p_observation, RallazoProcessId.eShel)
        {
        }

        protected ObsProcess_eShel(RallazoObservation p_observation, RallazoProcessId process_id) : base(p_observation, process_id)
        {
            // ordersDetection goes first because every later echelle step works on order positions
            // that it stores in ResultsEshel.Orders.
            m_lstProcessStep.Add(ERallazoProcessStep.ordersDetection);

            // The capacity of 10 matches the ten steps added just below.
            m_lstStepForOrder = new List<ERallazoProcessStep>(10);
            m_lstStepForOrder.Add(ERallazoProcessStep.ordersSeparation);
            m_lstStepForOrder.Add(ERallazoProcessStep.geometryEchelle);
            m_lstStepForOrder.Add(ERallazoProcessStep.extraction);
            m_lstStepForOrder.Add(ERallazoProcessStep.stack);
            m_lstStepForOrder.Add(ERallazoProcessStep.blaze);
            m_lstStepForOrder.Add(ERallazoProcessStep.echelleCalibX);
            m_lstStepForOrder.Add(ERallazoProcessStep.echelleCalibIR);
            m_lstStepForOrder.Add(ERallazoProcessStep.Scale);
            m_lstStepForOrder.Add(ERallazoProcessStep.Crop);
            m_lstStepForOrder.Add(ERallazoProcessStep.echelleFinal);

            // The registered order mirrors the sequence ComputeProcess follows;
            // echelleCalibDetection sits between blaze and echelleCalibX here, but it is absent
            // from m_lstStepForOrder, so its files are listed under order -1.
            m_lstProcessStep.Add(ERallazoProcessStep.ordersSeparation);
            m_lstProcessStep.Add(ERallazoProcessStep.geometryEchelle);
            m_lstProcessStep.Add(ERallazoProcessStep.extraction);
            m_lstProcessStep.Add(ERallazoProcessStep.stack);
            m_lstProcessStep.Add(ERallazoProcessStep.blaze);
            m_lstProcessStep.Add(ERallazoProcessStep.echelleCalibDetection);
            m_lstProcessStep.Add(ERallazoProcessStep.echelleCalibX);
            m_lstProcessStep.Add(ERallazoProcessStep.echelleCalibIR);
            m_lstProcessStep.Add(ERallazoProcessStep.Scale);
            m_lstProcessStep.Add(ERallazoProcessStep.Crop);
            m_lstProcessStep.Add(ERallazoProcessStep.echelleFinal);
            // Both containers are replaced by the echelle types so that the ParamsEshel and
            // ResultsEshel casts yield non-null values for every method below.
            Params = new ProcessParams_Echelle();
            Results = new ProcessResults_Echelle();
        }

        public override bool IsSubStep(ERallazoProcessStep step)
        {
            // CMOS and every echelle step except echelleFinal are reported as sub-steps;
            // echelleFinal and any step not listed are decided by the base class. GetStepFiles
            // only lists per-order files for steps that pass this test.
            switch (step)
            {
                case ERallazoProcessStep.CMOS:
                case ERallazoProcessStep.ordersDetection:
                case ERallazoProcessStep.ordersSeparation:
                case ERallazoProcessStep.geometryEchelle:
                case ERallazoProcessStep.stack:
                case ERallazoProcessStep.extraction:
                case ERallazoProcessStep.echelleCalibIR:
                case ERallazoProcessStep.Crop:
                case ERallazoProcessStep.Scale:
                case ERallazoProcessStep.echelleCalibDetection:
                case ERallazoProcessStep.echelleCalibX:
                case ERallazoProcessStep.blaze:
                    return true;
            }

            return base.IsSubStep(step);
        }

        public override ObsProcess CreateInstance()
        {
            // Builds a fresh ObsProcess_eShel for the same observation, with new default
            // parameters and results and the eShel process id.
            return new ObsProcess_eShel(OBSERVATION);
        }

        public void SetOrderRange(Int32 min, Int32 max, RallazoBasketArray baskets)
        {
            // Parameters and result containers are sized from the same min and max so that the
            // Min..Max loops in every step find matching per-order entries.
            this.ParamsEshel.SetOrderRange(min, max);
            this.ResultsEshel.InitResults_Orders(min, max, baskets);
        }

        #region Load / Save

        public override bool LoadProcessedImage(ProcessExecContext context, bool final_step = false)
        {
            // Restores the in-memory inputs of context.Step from the files saved by the step
            // before it, so one step can be rerun without running the chain. The result is false
            // if any file failed to load. After the first failure, ignoreExceptionTrace_true is
            // set to false and passed to every later Load call as its trace flag.
            bool isAllImagesLoaded = true;
            bool ignoreExceptionTrace_true = true;

            // The base loading runs first; its failure marks the result false but does not stop
            // the echelle branches below.
            bool bHasBaseLoadingFinished = base.LoadProcessedImage(context);
            if (!bHasBaseLoadingFinished) isAllImagesLoaded = false;

            // The CMOS step works on the preprocessed images and on the master flat, so both are
            // reloaded for the selected basket, or for every basket when Basket_All is set.
            if (context.Step == ERallazoProcessStep.CMOS)
            {
                foreach (RallazoBasket objBasket in OBSERVATION.Baskets.GetBaskets_PreProcess())
                {
                    if (context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.IsEqual(objBasket.Header.Id))
                    {
                        if (!LoadBasketImages(ERallazoProcessStep.preprocess, objBasket, context.BasketImgId.Image, ref ignoreExceptionTrace_true))
                            isAllImagesLoaded = false;
                    }
                }

                // The master flat always comes from the first flat basket, whichever basket is
                // selected; an observation without a flat basket makes the [0] index throw.
                if (!Results.Master_Flat.Load(GetFilename(OBSERVATION.Baskets.GetBaskets_Flat()[0].Header.Id, ERallazoProcessStep.master), ignoreExceptionTrace_true))
                    isAllImagesLoaded = ignoreExceptionTrace_true = false;
            }

            // Detection only needs the master flat. It is read from the CMOS output when the
            // sensor is CMOS, otherwise from the master file. Every basket of class Flat loads
            // into the same Master_Flat, so the last one read is kept.
            if (context.Step == ERallazoProcessStep.ordersDetection)
            {
                foreach (RallazoBasket basket in OBSERVATION.Baskets.GetBaskets_Flat())
                {
                    if (basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat)
                    {
                        if(!Results.Master_Flat.Load(GetFilename(basket.Header.Id, IsCMOS ? ERallazoProcessStep.CMOS : ERallazoProcessStep.master), ignoreExceptionTrace_true))   isAllImagesLoaded = ignoreExceptionTrace_true = false;
                    }
                }
            }

            // Separation cuts orders from each preprocessed image, so the images of the selected
            // baskets are reloaded from the CMOS or preprocess output, together with the master
            // flat.
            if (context.Step == ERallazoProcessStep.ordersSeparation)
            {
                foreach (RallazoBasket objBasket in OBSERVATION.Baskets.GetBaskets_PreProcess())
                {
                    if (context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.IsEqual(objBasket.Header.Id))
                    {
                        RallazoImageProcess[] images = new RallazoImageProcess[objBasket.Count];

                        for (int i = 0; i < objBasket.Count; i++)
                        {
                            // Every slot gets an image object, but only selected indexes are read
                            // from disk (Image < 0 means all). The array length therefore always
                            // equals the basket count, with unread slots left as empty objects.
                            images[i] = new RallazoImageProcess();
                            if (context.BasketImgId.Image < 0 || context.BasketImgId.Image == i)
                            {
                                string strFilename = GetFilename(objBasket.Header.Id, IsCMOS ? ERallazoProcessStep.CMOS : ERallazoProcessStep.preprocess, i);
                                if (!images[i].Load(strFilename, ignoreExceptionTrace_true))
                                {
                                    isAllImagesLoaded = ignoreExceptionTrace_true = false;
                                }
                            }
                        }
                        // Replaces any array already stored for this basket, so a rerun never
                        // mixes new and old images.
                        SetImageArray(Results.Images, objBasket.Header.Id, images);
                    }
                }
                if (!Results.Master_Flat.Load(GetFilename(OBSERVATION.Baskets.GetBaskets_Flat()[0].Header.Id, IsCMOS ? ERallazoProcessStep.CMOS : ERallazoProcessStep.master), ignoreExceptionTrace_true))
                    isAllImagesLoaded = ignoreExceptionTrace_true = false;
            }

            // Geometry works on the per-order strips written by ordersSeparation, both for the
            // preprocessed baskets and for the flat.
            if (context.Step == ERallazoProcessStep.geometryEchelle)
            {
                List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
                if (!LoadImages(context, lstBasket, ERallazoProcessStep.ordersSeparation, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;

                // The flat is passed as a header list because LoadImage_Master reads one file per
                // order with image index -1, matching how the flat's single master strip is saved.
                List<BasketHeader> lstBasketFlat = new List<BasketHeader>();
                lstBasketFlat.Add(OBSERVATION.Baskets.GetBaskets_Flat()[0].Header);
                if (!LoadImage_Master(context, lstBasketFlat, ERallazoProcessStep.ordersSeparation, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;
            }

            // Extraction reads the slant-corrected per-order strips written by the geometry step,
            // for the images and for the flat.
            if (context.Step == ERallazoProcessStep.extraction)
            {
                List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
                if (!LoadImages(context, lstBasket, ERallazoProcessStep.geometryEchelle, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;

                List<BasketHeader> lstBasketFlat = new List<BasketHeader>();
                lstBasketFlat.Add(OBSERVATION.Baskets.GetBaskets_Flat()[0].Header);
                if (!LoadImage_Master(context, lstBasketFlat, ERallazoProcessStep.geometryEchelle, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;
            }

            // Stacking reads the 1D spectra written per image and per order by extraction; the
            // flat's extracted spectrum is reloaded as a one-element array.
            if (context.Step == ERallazoProcessStep.stack)
            {
                List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
                if (!LoadImages(context, lstBasket, ERallazoProcessStep.extraction, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;

                List<BasketHeader> lstBasketFlat = new List<BasketHeader>();
                lstBasketFlat.Add(OBSERVATION.Baskets.GetBaskets_Flat()[0].Header);
                if (!LoadImage_Master(context, lstBasketFlat, ERallazoProcessStep.extraction, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;
            }

            // Blaze needs the stacked spectra of the preprocessed baskets and of the first flat.
            // DetectBlaze reads the flat's spectrum, and BlazeRectification changes every basket's
            // spectrum, flat included.
            if (context.Step == ERallazoProcessStep.blaze)
            {
                List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
                lstBasket.Add(OBSERVATION.Baskets.GetBaskets_Flat()[0]);
                if (!LoadSpectrum(context, lstBasket, ERallazoProcessStep.stack, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;
            }

            if (context.Step == ERallazoProcessStep.echelleCalibDetection)
            {
                List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
                
                // Duplicate keeps the basket selection of the caller but narrows the order target
                // to the primary order only, since detection uses just the primary and secondary
                // orders.
                ProcessExecContext newContext = context.Duplicate();
                newContext.Order.Order = ParamsEshel.CalibrationDetection.Primary.Order;
                newContext.Order.OrderAll = false;
                if (!LoadSpectrum(newContext, lstBasket, ERallazoProcessStep.blaze, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;

                // Duplicated from the already narrowed context, so OrderAll stays false and only
                // the secondary order's blaze output is read.
                ProcessExecContext newContext2 = newContext.Duplicate();
                newContext2.Order.Order = ParamsEshel.CalibrationDetection.Secondary.Order;
               
                if (!LoadSpectrum(newContext2, lstBasket, ERallazoProcessStep.blaze, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;
            }

            // Loads the blaze-corrected spectra of the targeted orders as input to the X
            // calibration.
            if (context.Step == ERallazoProcessStep.echelleCalibX)
            {
                List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
                if (!LoadSpectrum(context, lstBasket, ERallazoProcessStep.blaze, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;

                // When a single order other than the primary is rerun, the primary order's blaze
                // spectrum is loaded as well, so it is present in DicBasketOrderSpectrum next to
                // the target order.
                if (context.Order.Order != ParamsEshel.CalibrationDetection.Primary.Order)
                {
                    ProcessExecContext newContext = ProcessExecContext.GetContext(ERallazoProcessStep.blaze, context.BasketImgId, new OrderTarget(ParamsEshel.CalibrationDetection.Primary.Order, false));
                    if (!LoadSpectrum(newContext, lstBasket, ERallazoProcessStep.blaze, ref ignoreExceptionTrace_true))
                        isAllImagesLoaded = false;
                }
            }

            // From this step on, only baskets of class Object are reloaded; ProcessResponse,
            // ProcessScale, ProcessCrop and ProcessFinal only read the main object basket. Every
            // basket in the observation is scanned to find them.
            if (context.Step == ERallazoProcessStep.echelleCalibIR)
            {
                List<RallazoBasket> lstBasket = new List<RallazoBasket>();

                foreach (RallazoBasket basket in OBSERVATION.Baskets.Values)
                {
                    if (basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Object)
                    {
                        lstBasket.Add(basket);
                    }
                }

                if (!LoadSpectrum(context, lstBasket, ERallazoProcessStep.echelleCalibX, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;
            }

            // Scaling reads the output of the instrumental response step for the object baskets.
            if (context.Step == ERallazoProcessStep.Scale)
            {
                List<RallazoBasket> lstBasket = new List<RallazoBasket>();

                foreach (RallazoBasket basket in OBSERVATION.Baskets.Values)
                {
                    if (basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Object)
                    {
                        lstBasket.Add(basket);
                    }
                }

                if (!LoadSpectrum(context, lstBasket, ERallazoProcessStep.echelleCalibIR, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;
            }

            // Cropping reads the output of the scaling step for the object baskets.
            if (context.Step == ERallazoProcessStep.Crop)
            {
                List<RallazoBasket> lstBasket = new List<RallazoBasket>();

                foreach (RallazoBasket basket in OBSERVATION.Baskets.Values)
                {
                    if (basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Object)
                    {
                        lstBasket.Add(basket);
                    }
                }
                
                if (!LoadSpectrum(context, lstBasket, ERallazoProcessStep.Scale, ref ignoreExceptionTrace_true))
                    isAllImagesLoaded = false;
            }

            // With final_step set, the final step's own files are reloaded with a false trace
            // flag; otherwise the Crop outputs are loaded as the input of the final step.
            if (context.Step == ERallazoProcessStep.echelleFinal)
            {
                List<RallazoBasket> lstBasket = new List<RallazoBasket>();

                foreach (RallazoBasket basket in OBSERVATION.Baskets.Values)
                {
                    if (basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Object)
                    {
                        lstBasket.Add(basket);
                    }
                }

                // A local copy of the flag is used. If the load cleared it during a normal reload,
                // the shared flag is cleared as well; when final_step is set, the shared flag is
                // left as it was.
                bool ignoreTrace = final_step ? false : ignoreExceptionTrace_true;
                ERallazoProcessStep step = final_step ? ERallazoProcessStep.echelleFinal : ERallazoProcessStep.Crop;

                if (!LoadSpectrum(context, lstBasket, step, ref ignoreTrace))
                    isAllImagesLoaded = false;
                if (!final_step && !ignoreTrace)
                    ignoreExceptionTrace_true = false;
            }



            return isAllImagesLoaded;
        }

        private bool LoadImages(ProcessExecContext context, List<RallazoBasket> baskets, ERallazoProcessStep step, ref bool traceError)
        {
            // For each basket, and for each detected order that lies in Min..Max and is targeted
            // by the context, this reads the selected images of the given step and stores them
            // under the basket id and order. It stops and returns false at the first file that
            // fails, so later orders and baskets stay unloaded. Slots for images that are not
            // selected stay null.
            bool isAllImagesLoaded = true;
            ProcessStepResults_OrderDetection order;

            foreach (RallazoBasket basket in baskets)
            {
                // The keys of Orders are absolute order numbers as written by
                // ProcessOrdersDetection. That map can hold orders outside the configured range,
                // so the condition below filters them out.
                foreach (Int32 detectedIndex in ResultsEshel.Orders.Keys)
                {
                    order = ResultsEshel.Orders[detectedIndex];

                    if ((order.Order >= ParamsEshel.Orders.Min) && (order.Order <= ParamsEshel.Orders.Max) && context.Order.IsTarget(order.Order))
                    {
                        RallazoImageProcess[] images = new RallazoImageProcess[basket.Count];

                        for (int i = 0; i < basket.Count; i++)
                        {
                            if (context.BasketImgId.Image < 0 || context.BasketImgId.Image == i)
                            {
                                string strFilename = GetFilename(basket.Header.Id, step, i, order.Order);
                                images[i] = new RallazoImageProcess();
                                if (!images[i].Load(strFilename, traceError))
                                {
                                    isAllImagesLoaded = traceError = false;
                                    return false;
                                }
                            }
                        }

                        if (!ResultsEshel.DicBasketOrderImage.ContainsKey(basket.Header.Id))
                        {
                            ResultsEshel.DicBasketOrderImage.Add(basket.Header.Id, new Dictionary<Int32, RallazoImageProcess[]>());
                        }

                        SetOrderImageArray(ResultsEshel.DicBasketOrderImage[basket.Header.Id], order.Order, images);
                    }
                }
            }

            return isAllImagesLoaded;
        }

        private bool LoadSpectrum(ProcessExecContext context, List<RallazoBasket> baskets, ERallazoProcessStep step, ref bool traceError)
        {
            // Reads one 1D file (image index -1) per basket and per targeted order in Min..Max.
            // Unlike LoadImages it continues after a failed file. The image object is stored even
            // when its load failed, so every targeted order has an entry afterwards, replacing the
            // previous one.
            bool isAllImagesLoaded = true;

            foreach (RallazoBasket basket in baskets)
            {
                for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
                {
                    if (context.Order.IsTarget(order))
                    {
                        RallazoImageProcess image = new RallazoImageProcess();

                        string strFilename = GetFilename(basket.Header.Id, step, -1, order);

                        if (!image.Load(strFilename, traceError))
                        {
                            isAllImagesLoaded = traceError = false;
                        }

                        if (!ResultsEshel.DicBasketOrderSpectrum.ContainsKey(basket.Header.Id))
                        {
                            ResultsEshel.DicBasketOrderSpectrum.Add(basket.Header.Id, new Dictionary<Int32, RallazoImageProcess>());
                        }

                        if (!ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id].ContainsKey(order))
                        {
                            ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id].Add(order, image);
                        }
                        else
                        {
                            ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order] = image;
                        }
                    }
                }
            }

            return isAllImagesLoaded;
        }

        private bool LoadImage_Master(ProcessExecContext context, List<BasketHeader> lstBasketHeader, ERallazoProcessStep step, ref bool traceError)
        {
            // Like LoadImages but for a single master image per order: each order's file is saved
            // with index -1 and stored as a one-element array. A failure is noted and the loop
            // continues.
            bool isAllImagesLoaded = true;

            foreach (BasketHeader basketHeader in lstBasketHeader)
            {
                foreach (Int32 detectedIndex in ResultsEshel.Orders.Keys)
                {
                    ProcessStepResults_OrderDetection order = ResultsEshel.Orders[detectedIndex];

                    if ((order.Order >= ParamsEshel.Orders.Min) && (order.Order <= ParamsEshel.Orders.Max) && context.Order.IsTarget(order.Order))
                    {
                        RallazoImageProcess[] images = new RallazoImageProcess[1];

                        images[0] = new RallazoImageProcess();
                        string strFilename = GetFilename(basketHeader.Id, step, -1, order.Order);
                        if (!images[0].Load(strFilename, traceError))
                        {
                            isAllImagesLoaded = traceError = false;
                        }

                        if (!ResultsEshel.DicBasketOrderImage.ContainsKey(basketHeader.Id))
                        {
                            ResultsEshel.DicBasketOrderImage.Add(basketHeader.Id, new Dictionary<Int32, RallazoImageProcess[]>());
                        }

                        SetOrderImageArray(ResultsEshel.DicBasketOrderImage[basketHeader.Id], order.Order, images);
                    }
                }
            }

            return isAllImagesLoaded;
        }

        public override List<Duplicate_FileInfo> GetStepFiles(ERallazoProcessStep step, BasketImageId basket_image_id)
        {
            // Without an order target, every order in the configured range is listed.
            return GetStepFiles(step, basket_image_id, OrderTarget.Full);
        }

        public override List<Duplicate_FileInfo> GetAllFiles(bool include_step_files, bool include_final_files)
        {
            // When final files are requested, the instrumental response file named in the global
            // (-1) echelleCalibIR parameters is added as well. It is taken from the session
            // folder, so it is carried along with the observation's other files.
            List<Duplicate_FileInfo> files = base.GetAllFiles(include_step_files, include_final_files);

            if (include_final_files)
            {
                ProcessStepParams_Intensity_Echelle ir_params = Params.StepParamsMgr[-1][ERallazoProcessStep.echelleCalibIR] as ProcessStepParams_Intensity_Echelle;

                if (ir_params != null && ir_params.IMAGENAME != null)
                {
                    files.Add(new Duplicate_FileInfo(RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + ir_params.IMAGENAME));  
                }
            }

            return files;
        }

        public override List<Duplicate_FileInfo> GetStepFiles(ERallazoProcessStep step, BasketImageId basketImageId, OrderTarget orderTarget)
        {
            // Starts from the base list, then adds the per-order files of the preprocessed baskets
            // and the flats that match the selection. Only steps both registered here and reported
            // as sub-steps add anything.
            List<Duplicate_FileInfo> files = base.GetStepFiles(step, basketImageId);

            List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
            lstBasket.AddRange(OBSERVATION.Baskets.GetBaskets_Flat());
            foreach (RallazoBasket basket in lstBasket)
            {
                if((basketImageId.Basket_All || basketImageId.Basket_Id == basket.Header.Id))
                {
                    List<Int32> lstOrders = new List<Int32>();
                    // Per-order steps are listed for every order in Min..Max; other steps get the
                    // single order value -1. For example, orders 30..32 and the stack step give
                    // three names per basket.
                    if(m_lstStepForOrder.Contains(step))
                    {
                        for (Int32 i = ParamsEshel.Orders.Min; i <= ParamsEshel.Orders.Max; i++)
                        {
                            lstOrders.Add(i);
                        }
                    }
                    else
                    {
                        lstOrders.Add(-1);
                    }

                    if (this.m_lstProcessStep.Contains(step) && this.IsSubStep(step))
                    {
                        foreach (Int32 order in lstOrders)
                        {
                            // Steps that keep one file per image list one name per image when all
                            // images are selected, except for flats, which only have their master.
                            // Example: extraction over orders 30..32 with a 4-image object basket
                            // gives 12 names, and the flat basket gives 3.
                            if (basketImageId.Image == -1 && (step == ERallazoProcessStep.preprocess || step == ERallazoProcessStep.CMOS || step == ERallazoProcessStep.ordersSeparation
                                || step == ERallazoProcessStep.geometryEchelle || step == ERallazoProcessStep.extraction) && basket.Header.Id.RallazoType.Value != EnumRallazoImageClass.Flat)
                            {
                                for (int i = 0; i < basket.Count; i++)
                                {
                                    files.Add(new Duplicate_FileInfo(GetFilename(basket.Header.Id, step, i, order)));
                                }
                            }
                            else
                            {
                                files.Add(new Duplicate_FileInfo(GetFilename(basket.Header.Id, step, -1, order)));
                            }
                        }   
                    }
                }
            }

            return files;
        }

        private void SetOrderImageArray(Dictionary<Int32, RallazoImageProcess[]> p_dic, Int32 orderId, RallazoImageProcess[] p_arImg)
        {
            // Inserts or replaces the array for one order, so reruns overwrite earlier results
            // without a duplicate-key exception.
            if (p_dic.ContainsKey(orderId))
                p_dic[orderId] = p_arImg;
            else
                p_dic.Add(orderId, p_arImg);
        }

        private void SetImageArray(Dictionary<BasketId, RallazoImageProcess[]> p_dic, BasketId p_id, RallazoImageProcess[] p_arImg)
        {
            // Inserts or replaces the image array of one basket, with the same overwrite rule as
            // SetOrderImageArray.
            if (p_dic.ContainsKey(p_id))
                p_dic[p_id] = p_arImg;
            else
                p_dic.Add(p_id, p_arImg);
        }

        #endregion

        #region Processing / Execution

        /// <summary>
        /// Execute one specific step from the observation context (data and results managed by the observation)
        /// </summary>
        /// <param name="contextStep"></param>

        /// <returns></returns>
        public override bool ProcessStep(ProcessExecContext contextStep)
        {
            // Saving is switched off while the step runs. It is switched back on and followed by
            // one explicit Save at the end, whether the step succeeded, failed or threw.
            OBSERVATION.EnableObservationSave(false);
            bool result = true;
            RallazoLogger tracer = Results.TRACER;

            // When the base refuses the step, no echelle step runs, but the save and status
            // notification below still happen.
            if (!base.ProcessStep(contextStep))
            {
                result = false;
            }
            else
            {
                try
                {
                    // Steps without a case here (for example master or preprocess) leave result as
                    // the base computed it.
                    switch (contextStep.Step)
                    {
                        case ERallazoProcessStep.CMOS:
                            result = ProcessCMOS(contextStep);
                            break;

                        case ERallazoProcessStep.ordersDetection:
                            result = ProcessOrdersDetection(contextStep);
                            break;


                        case ERallazoProcessStep.ordersSeparation:
                            result = ProcessOrdersSeparation(contextStep);
                            break;

                        case ERallazoProcessStep.geometryEchelle:
                            result = ProcessGeometry(contextStep);
                            break;


                        case ERallazoProcessStep.extraction:
                            result = ProcessExtraction(contextStep);
                            break;

                        case ERallazoProcessStep.stack:
                            result = ProcessStack(contextStep);
                            break;

                        case ERallazoProcessStep.blaze:
                            result = ProcessBlaze(contextStep);
                            break;

                        case ERallazoProcessStep.echelleCalibDetection:
                            result = ProcessCalibrationDetection(contextStep);
                            break;

                        case ERallazoProcessStep.echelleCalibX:
                            result = ProcessCalibX(contextStep);
                            break;

                        case ERallazoProcessStep.echelleCalibIR:
                            result = ProcessResponse(contextStep);
                            break;

                        case ERallazoProcessStep.Scale:
                            result = ProcessScale(contextStep);
                            break;

                        case ERallazoProcessStep.Crop:
                            result = ProcessCrop(contextStep);
                            break;

                        case ERallazoProcessStep.echelleFinal:
                            result = ProcessFinal(contextStep);
                            break;
                    }

                    // A false result is logged with the step name and the basket and image
                    // selection.
                    if (!result)
                    {
                        RallazoLogger.LogInfo(String.Format(RallazoStrings.ProcessStepCompute_Ko, RallazoEnum<ERallazoProcessStep>.GetEnumName(contextStep.Step), contextStep.BasketImgId));

                    }

                }

                catch (Exception exc)
                {
                    // An exception in any step is logged and turned into a false result, so
                    // callers only ever see a boolean.
                    tracer.Error(String.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(contextStep.Step), exc.Message), LogLevel.Basic, true);
                    result = false;
                }
            }
            OBSERVATION.EnableObservationSave(true);
            OBSERVATION.Save();
            RallazoRunningContext.NotifyProcessStatusChanged();

            return result;
        }

        public override bool ComputeProcess()
        {
            // Runs the whole chain over every basket and every order. It calls base, then master,
            // preprocess, CMOS (only for CMOS sensors), then the echelle steps in a fixed order.
            // Each step runs only if everything before it succeeded, so the first failure logs
            // where processing stopped and skips the rest. A base failure still lets master run,
            // but blocks every later step.
            RallazoLogger tracer = Results.TRACER;

            OBSERVATION.EnableObservationSave(false);

            // watch times each step and is restarted after each one; watch_total spans the whole
            // run and is reported in seconds with two decimals, for example 12345 ms gives 12.35.
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            System.Diagnostics.Stopwatch watch_total = new System.Diagnostics.Stopwatch();

            watch.Start();
            watch_total.Start();

            Boolean success = true;

            // The full-run context selects every basket, image and order, so each step's
            // CanProcessOrder accepts all of Min..Max.
            ProcessExecContext context = ProcessExecContext.GetContextFullRun();

            if (!base.ComputeProcess())
                success = false;

            // This is the base master computation; for this class it goes through the
            // ProcessMaster override further down, which keeps the flat unnormalised.
            if (!ProcessMaster())
            {
                tracer.Info(ERallazoProcessStep.master, RallazoStrings.SrlobservationProcess_trace_StoppedAtThermal, LogLevel.Basic);
                success = false;
            }
            else
            {
                RallazoLogger.LogInfo(string.Format("Process master: {0}ms", watch.ElapsedMilliseconds));
            }

            watch.Restart();
            RallazoRunningContext.NotifyProcessStatusChanged();
            if (success)
            {
                if (!ProcessPreProcess_All())
                {
                    tracer.Info(ERallazoProcessStep.preprocess, RallazoStrings.SrlobservationProcess_trace_StoppedAtPreProcess, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process preprocess: {0}ms", watch.ElapsedMilliseconds));
                }
                RallazoRunningContext.NotifyProcessStatusChanged();
                watch.Restart();
            }

            // CMOS corrections only run for CMOS sensors; a failure here is reported with the
            // preprocess stop message.
            if (IsCMOS)
            {
                if (success)
                {
                    if (!ProcessCMOS(context))
                    {
                        tracer.Info(ERallazoProcessStep.preprocess, RallazoStrings.SrlobservationProcess_trace_StoppedAtPreProcess, LogLevel.Basic);
                        success = false;
                    }
                    else
                    {
                        RallazoLogger.LogInfo(string.Format("Process CMOS corrections: {0}ms", watch.ElapsedMilliseconds));
                    }
                    RallazoRunningContext.NotifyProcessStatusChanged();
                    watch.Restart();
                }
            }

            // Orders detection must succeed before separation, because every later step looks up
            // order positions in ResultsEshel.Orders.
            if (success)
            {
                if (!ProcessOrdersDetection(context))
                {
                    tracer.Info(ERallazoProcessStep.ordersDetection, String.Format(RallazoStrings.ProcessStoppedAtStep, ERallazoProcessStep.ordersDetection), LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process orders detection: {0}ms", watch.ElapsedMilliseconds));
                }
                RallazoRunningContext.NotifyProcessStatusChanged();
                watch.Restart();
            }

            if (success)
            {
                if (!ProcessOrdersSeparation(context))
                {
                    tracer.Info(ERallazoProcessStep.ordersSeparation, RallazoStrings.SrlobservationProcess_trace_StoppedAtOrderExtraction, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process orders extraction: {0}ms", watch.ElapsedMilliseconds));
                }
                RallazoRunningContext.NotifyProcessStatusChanged();
                watch.Restart();
            }

            if (success)
            {
                if (!ProcessGeometry(context))
                {
                    tracer.Info(ERallazoProcessStep.geometryEchelle, RallazoStrings.SrlobservationProcess_trace_StoppedAtGeometry, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process geometry: {0}ms", watch.ElapsedMilliseconds));
                }
                RallazoRunningContext.NotifyProcessStatusChanged();
                watch.Restart();
            }

            if (success)
            {
                if (!ProcessExtraction(context))
                {
                    tracer.Info(ERallazoProcessStep.extraction, RallazoStrings.SrlobservationProcess_trace_StoppedAtExtraction, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process spectrum extraction: {0}ms", watch.ElapsedMilliseconds));
                }
                RallazoRunningContext.NotifyProcessStatusChanged();
                watch.Restart();
            }

            if (success)
            {
                if (!ProcessStack(context))
                {
                    tracer.Info(ERallazoProcessStep.stack, RallazoStrings.SrlobservationProcess_trace_StoppedAtStack, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process stacking: {0}ms", watch.ElapsedMilliseconds));
                }
                RallazoRunningContext.NotifyProcessStatusChanged();
                watch.Restart();
            }

            if (success)
            {
                if (!ProcessBlaze(context))
                {
                    tracer.Info(ERallazoProcessStep.blaze, RallazoStrings.SrlobservationProcess_trace_StoppedAtBlaze, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process blaze: {0}ms", watch.ElapsedMilliseconds));
                }
                RallazoRunningContext.NotifyProcessStatusChanged();
                watch.Restart();
            }

            // Calibration detection must come after blaze because it reads the calibration
            // basket's blaze-corrected spectra for the primary and secondary orders.
            if (success)
            {
                if (!ProcessCalibrationDetection(context))
                {
                    tracer.Info(ERallazoProcessStep.echelleCalibDetection, RallazoStrings.SrlobservationProcess_trace_StoppedAtCalibrationDetection, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process calibration detection: {0}ms", watch.ElapsedMilliseconds));
                }
                RallazoRunningContext.NotifyProcessStatusChanged();
                watch.Restart();
            }
             
            // X calibration uses the detection results just computed; its stop message is logged
            // under the calibX step id.
            if (success)
            {
                if (!ProcessCalibX(context))
                {
                    tracer.Info(ERallazoProcessStep.calibX, RallazoStrings.SrlobservationProcess_trace_StoppedAtCalibX, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process calibration: {0}ms", watch.ElapsedMilliseconds));
                }

                watch.Restart();
                RallazoRunningContext.NotifyProcessStatusChanged();
            }

            if (success)
            {
                if (!ProcessResponse(context))
                {
                    tracer.Info(ERallazoProcessStep.echelleCalibIR, RallazoStrings.SrlobservationProcess_trace_StoppedAtRI, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process instrumental response: {0}ms", watch.ElapsedMilliseconds));
                }

                watch.Restart();
                RallazoRunningContext.NotifyProcessStatusChanged();
            }

            if (success)
            {
                if (!ProcessScale(context))
                {
                    tracer.Info(ERallazoProcessStep.Scale, RallazoStrings.SrlobservationProcess_trace_StoppedAtScaling, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process scaling: {0}ms", watch.ElapsedMilliseconds));
                }

                watch.Restart();
                RallazoRunningContext.NotifyProcessStatusChanged();
            }

            if (success)
            {
                if (!ProcessCrop(context))
                {
                    tracer.Info(ERallazoProcessStep.Crop, RallazoStrings.RallazoObservationProcess_trace_StoppedAtCrop, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process cropping: {0}ms", watch.ElapsedMilliseconds));
                }
                RallazoRunningContext.NotifyProcessStatusChanged();
                watch.Restart();
            }

            // The final step saves the per-order files, builds the zip and, when merging is
            // enabled, the merged spectrum.
            if (success)
            {
                if (!ProcessFinal(context))
                {
                    tracer.Info(ERallazoProcessStep.echelleFinal, RallazoStrings.RallazoObservationProcess_trace_StoppedAtFinal, LogLevel.Basic);
                    success = false;
                }
                else
                {
                    RallazoLogger.LogInfo(string.Format("Process final: {0}ms", watch.ElapsedMilliseconds));
                }
                RallazoRunningContext.NotifyProcessStatusChanged();
                watch.Restart();
            }

            watch.Stop();

            // The completion message with the total time is logged only when every step succeeded.
            if (success)
            {
                tracer.Info(ERallazoProcessStep.@global, string.Format(RallazoStrings.ProcessCompleted, (watch_total.ElapsedMilliseconds / 1000.0).ToString("0.00")), LogLevel.Basic);
            }
            // Saving is switched back on and the observation saved whatever the outcome, so
            // partial results and statuses are kept.
            OBSERVATION.EnableObservationSave(true);
            OBSERVATION.Save();
            return success;
        }


        public override bool GetFinalFilename(Int32 order, out FileInfo fi)
        {
            // Returns true in every case; the FileInfo is built from the path alone, with no check
            // that the file exists.
            fi = new FileInfo(GetFinalFilename(order));

            return true;
        }

        public string GetFinalFilename(Int32 order)
        {
            // Uses the images' date when available, otherwise the current time, converted to UTC
            // either way.
            DateTime dt;

            if (!OBSERVATION.GetImagesDate(out dt))
            {
                dt = DateTime.Now;
            }

            //compliant with BeSS preferred date format
            dt = dt.ToUniversalTime();

            string folder = RallazoRunningContext.Instance.Session.Folder.ToString();
            string strOrder = order.ToString();
            // Date and time are joined with a "T", giving a name of the form
            // Name_order_yyyyMMddTHHmmss followed by the FIT encoding extension.
            string strDateTime = dt.ToString("yyyyMMdd") + "T" + dt.ToString("HHmmss");
            string strEncoding = RallazoEncodingFormat.ToString(EnumFileEncodingFormat.FIT);

            string filename = folder + @"\" + OBSERVATION.Name + "_" + strOrder + "_" + strDateTime + "." + strEncoding;

            //filename for final result (all orders)
            if (order == -1)
                filename = folder + @"\" + OBSERVATION.Name + "_" + strDateTime + "." + strEncoding;

            return filename;
        }

        public void GetBessFilename(Int32 order, out string full_filename, out string root_name)
        {
            // Same date rule as GetFinalFilename: images date, or now when unavailable, in UTC.
            DateTime dt;

            if (!OBSERVATION.GetImagesDate(out dt))
            {
                dt = DateTime.Now;
            }

            //compliant with BeSS preferred date format
            dt = dt.ToUniversalTime();

            string folder = RallazoRunningContext.Instance.Session.Folder.ToString();
            // The order is padded to two digits, so order 7 becomes "07" while 34 stays "34"; the
            // date here has no "T" separator.
            string strOrder = order.ToString("00");
            string strDateTime = dt.ToString("yyyyMMddHHmmss");
            string strEncoding = RallazoEncodingFormat.ToString(EnumFileEncodingFormat.FIT);

            // root_name ends with an underscore and is shared by every order of the observation.
            // ZipOrders writes it into the BSS_ORD key of each archived order file.
            root_name = OBSERVATION.Name + "_" + strDateTime + "_";
            string filename = root_name + strOrder + "." + strEncoding;

            full_filename = folder + @"\" + filename;
        }

        public override bool SaveFinalFile()
        {
            // Reports false and writes nothing; final per-order files, the zip and the merged
            // spectrum are written by ProcessFinal.
            return false;
        }


        #endregion

        #region PreProcess

        /// <summary>
        /// The raw master flat stays in Master_Flat, which orders detection and flat separation
        /// read. A normalised copy is made separately in ProcessPreProcess.
        /// </summary>
        public override bool ProcessMaster(RallazoBasket p_basket, bool normalise)
        {
            //on annule la normalisation pour un flat echelle.
            return base.ProcessMaster(p_basket, false);
        }

        public override bool ComputePreProcess(RallazoBasket p_basket, string p_observationName, Int32 index, RallazoImageProcess p_dark, RallazoImageProcess p_flat, RallazoLogger p_tracer, out RallazoImageProcess p_outImage)
        {
            // Index is shown one-based in the log, so index 0 appears as image 1.
            p_tracer.Info(ERallazoProcessStep.preprocess, string.Format(RallazoStrings.RallazoOBservationProcess_ComputePreProcess, index + 1), LogLevel.Basic, true);

            // An out-of-range index yields an empty output image and false, before the image
            // library is touched.
            if (index < 0 || index >= p_basket.Count)
            {
                p_tracer.Error(ERallazoProcessStep.preprocess, String.Format(RallazoStrings.RallazoBasket_Process_trace_ComputePreProcess_badIndex, index), false);
                p_outImage = new RallazoImageProcess();
                return false;
            }

            // A missing dark or flat simply gives a null array here; only the dark is used below.
            double[] darkData = p_dark == null ? null : p_dark.DATA;
            double[] flatData = p_flat == null ? null : p_flat.DATA;

            // The raw image is fetched from the image library; p_outImage is the object that gets
            // corrected and returned.
            if (!RallazoImageLibrary.Instance.GetImage(p_basket[index], out p_outImage))
            {
                p_tracer.Error(ERallazoProcessStep.preprocess, RallazoStrings.RallazoBasket_Process_trace_ComputePreProcessError, false);
                return false;
            }

            double[] curData = p_outImage.DATA;

            // soustraction du dark
            if (darkData != null)
            {
                // Sizes must match pixel for pixel; a mismatch fails before any pixel is changed.
                if (curData.Length != darkData.Length)
                {
                    p_tracer.Error(ERallazoProcessStep.preprocess, string.Format(RallazoStrings.RallazoBasketProcess_ComputePreProcess_invalidSize, index), false);
                    return false;
                }

                // Counts down from Length-1 to 0 with the post-decrement test. Each dark value is
                // truncated to an integer before subtraction: a dark pixel of 100.7 removes 100.
                Int32 i = curData.Length;
                while (i-- != 0)
                {
                    curData[i] -= (Int32)darkData[i];
                }
            }

            // Header filling can still fail after the subtraction, in which case the corrected
            // data is returned with false.
            if (!FillFitHeader(p_outImage, OBSERVATION))
                return false;

            return true;
        }

        public override bool ProcessPreProcess(RallazoBasket p_basket, Int32 p_imageIndex)
        {
            RallazoLogger tracer = Results.TRACER;
            bool success_true = true;

            // The normalised flat is built once, when its data is still empty; later calls reuse
            // it.
            if (Results.Master_FlatNormalized.DATA.Length == 0)
            {
                // The normalisation row is the reference order's PositionY. Normalisation is
                // applied only for 0 < y < Height; otherwise the copy stays as the raw flat.
                int? normY = this.ParamsEshel.Orders.Detection?.OrderReference?.PositionY;
                this.Results.Master_FlatNormalized = new RallazoImageProcess(this.Results.Master_Flat);
                if (normY != null && normY > 0 && normY < this.Results.Master_Flat.Height)
                { 
                    Observation.Process.Step.Master.ProcessStep_Master.NormalizeFlat(this.Results.Master_FlatNormalized, normY.Value, tracer);
                }
            }

            RallazoImageProcess[] images;
            // The base preprocesses the single image; on success the whole returned array replaces
            // this basket's entry in Results.Images.
            if (!base.ProcessPreProcessSingleImage(p_basket, p_imageIndex, out images))
            {
                success_true = false;
            }
            else
            {
                SetImageArray(Results.Images, p_basket.Header.Id, images);
            }

            return success_true;
        }

        public override bool ProcessCMOS(ProcessExecContext context)
        {
            // Corrects, optionally bins and saves the selected images of every preprocessed basket
            // and of the master flat. Baskets are matched by class, so every basket of the
            // selected class is handled.
            bool result_true = true;

            RallazoLogger tracer = Results.TRACER;

            tracer.Info(ERallazoProcessStep.CMOS, RallazoStrings.RallazoObservationProcess_CMOS, LogLevel.Basic, true);

            // The CMOS parameters are global, read from the -1 entry without creating them.
            ProcessStepParams_CMOS cmos = Params.GetStep(-1, ERallazoProcessStep.CMOS, false) as ProcessStepParams_CMOS;

            List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
            lstBasket.AddRange(OBSERVATION.Baskets.GetBaskets_Flat());
            foreach (RallazoBasket basket in lstBasket)
            {
                if(context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.RallazoType == basket.Header.Id.RallazoType.Value)
                {
                    RallazoImageProcess[] images;

                    // Preprocessed baskets use their image arrays. The flat uses a one-element
                    // array holding Master_Flat itself, so binning it works on that same object.
                    if (basket.Header.Id.RallazoType.IsPreProcess())
                        images = Results.Images[basket.Header.Id];
                    else
                        images = new RallazoImageProcess[] { Results.Master_Flat };
                    
                    // correction chaque image
                    bool[] results_true = new bool[images.Length];
                    // Each slot starts as true, so a slot is only false after its own correction
                    // or save failed.
                    for (int i = 0; i < images.Length; i++)
                    {
                        results_true[i] = true;

                        if (context.BasketImgId.Image_All || context.BasketImgId.Image == i)
                        {


                            if (!ProcessCMOS(images, i))
                            {
                                results_true[i] = false;
                            }

                            tracer.Info(ERallazoProcessStep.CMOS, string.Format(RallazoStrings.RallazoObservationProcess_CMOS_Success, basket.Header.Id, i + 1), LogLevel.Basic, true);

                            // Without binning, each image is saved and its status updated right
                            // after correction. With binning, both wait for the second pass so
                            // that the saved file is the binned image.
                            if (!cmos.BinningActive || cmos.Binning == 1)
                            {
                                if (Params.SaveStepResults)
                                {
                                    // Preprocessed baskets save one file per image; the flat
                                    // master saves under index -1.
                                    Int32 image_index = basket.Header.Id.RallazoType.IsPreProcess() ? i : -1;
                                    string filename = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.CMOS, image_index);
                                    if (!images[i].Save(filename))
                                    {
                                        tracer.Error(string.Format(RallazoStrings.RallazoObservationProcess_Compute_TraceFileSaveError, filename), LogLevel.Basic, true);
                                        results_true[i] = false;
                                    }
                                }

                                UpdateStatus(ERallazoProcessStep.CMOS, basket, i + 1, results_true[i]);
                            }
                        }

                    }

                    // Second pass: only images whose correction succeeded are binned and saved;
                    // every selected image gets its status here, failures included.
                    if (cmos.BinningActive && cmos.Binning > 1)
                    {
                        for (int i = 0; i < images.Length; i++)
                        {
                            if (context.BasketImgId.Image_All || context.BasketImgId.Image == i)
                            {
                                if (results_true[i])
                                {
                                    tracer.Info(ERallazoProcessStep.CMOS, string.Format(RallazoStrings.BinningBasketImage, i + 1, basket.Header.Id, cmos.Binning), LogLevel.Basic, true);
                                    images[i].Bin(cmos.Binning);
                                    if (Params.SaveStepResults)
                                    {
                                        Int32 image_index = basket.Header.Id.RallazoType.IsPreProcess() ? i : -1;
                                        string filename = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.CMOS, image_index);

                                        if (!images[i].Save(filename))
                                        {
                                            tracer.Error(string.Format(RallazoStrings.RallazoObservationProcess_Compute_TraceFileSaveError, filename), LogLevel.Basic, true);
                                            results_true[i] = false;
                                        }
                                    }
                                }
                                 UpdateStatus(ERallazoProcessStep.CMOS, basket, i + 1, results_true[i]);
                            }
                           
                        }
                    }

                    if (cmos.CorrectionMethod != ProcessStepParams_CMOS.CmosSensorCorrectionMethod.None)
                    {
                        tracer.Info(ERallazoProcessStep.CMOS, string.Format(RallazoStrings.ProcessStepComputed_CMOS, basket.Header.Id.ToString()));
                    }
                }
                
            }

            if (cmos.CorrectionMethod == ProcessStepParams_CMOS.CmosSensorCorrectionMethod.None && cmos.BinningActive && cmos.Binning > 1)
            {
                tracer.Info(ERallazoProcessStep.CMOS, RallazoStrings.ProcessStepComputed_CMOS_nothingToDo);
            }

            return result_true;
        }


        #endregion

        #region Echelle Process

        public bool ProcessOrdersDetection(ProcessExecContext context)
        {
            // Finds order start points on the master flat, traces each order and numbers the
            // orders absolutely from the reference order. Numbering follows each order's distance
            // in detection index from the reference, with the sign taken from vertical position.
            // It fails when the reference is not set, a trace fails, or any order in Min..Max is
            // not found.
            bool success_true = true;
            RallazoLogger tracer = Results.TRACER;
            tracer.Info(ERallazoProcessStep.ordersDetection, String.Format(RallazoStrings.ProcessStepComputed_OrderDetection, ParamsEshel.Orders.Min, ParamsEshel.Orders.Max, ParamsEshel.Orders.Detection.OrderReference.Order, "x:" + ParamsEshel.Orders.Detection.OrderReference.PositionX + " y:" + ParamsEshel.Orders.Detection.OrderReference.PositionY));
            ResultsEshel.Orders.Clear();
            PointD[] arPoint;
            // Returns at once when no start points can be found, without updating the step status.
            if (!ProcessStep_OrdersDetection.DetectOrdersVerticalPosition(Results.Master_Flat, ParamsEshel.Orders.Detection.LinesDetection, tracer, Params.SaveStepResults, OBSERVATION.Name, UseSubfolderForTemporaryFiles, Results.STATUS_MGR, out arPoint))
            {
                return false;
            }

            //initialisation des variables pour la recherche
            double minDist = double.MaxValue;
            // idMinDist stays 0 when no traced point is closer than MaxValue, for instance when
            // every trace failed, so the first detected order then serves as reference.
            Int32 idMinDist = 0;
            RallazoImageAcq img = Results.Master_Flat.GetImageAcq();

            Int32 bin = ParamsEshel.Orders.Detection.HorizontalBinning;
            // Assigning a member of the foreach variable compiles only because PointD is a class,
            // so the points in arPoint change in place. With bin 2, a point at X 1200 moves to
            // 600.
            foreach (PointD p in arPoint)
            {
                p.X = p.X / bin;
            }
            // The image is binned horizontally only, by the same factor, so the scaled points line
            // up with it.
            RallazoImageAcq imgDebinned = img.Bin(bin, 1);

            ResultsEshel.Orders.Clear();

            //key is a counter to identify each detected order, not the absolute order
            Dictionary<Int32, ProcessStepResults_OrderDetection> lstOrders = new Dictionary<Int32, ProcessStepResults_OrderDetection>(arPoint.Length);
            Dictionary<Int32, bool> orders_done = new Dictionary<Int32, bool>();

            for (Int32 i = 0; i < arPoint.Length; i++)
            {
                ProcessStepResults_OrderDetection po = new ProcessStepResults_OrderDetection(arPoint[i]);

                // A failed trace still stores its output in lstOrders below, so every detection
                // index gets an entry; only success is cleared.
                if (!ProcessStep_OrdersDetection.TrackOrder(imgDebinned, bin, arPoint, i, ParamsEshel.Orders.Detection.NextPointHeightSearch, ParamsEshel.Orders.Detection.BoundsDetectionCoefficient, ParamsEshel.Orders.Detection.NextPointYOffsetTolerance, out po))
                {
                    success_true = false;
                }
                else
                {
                    //retient le point le plus proche du point de ref
                    foreach (OrderPoint p in po.OrderPoints)
                    {
                        // The reference order is the traced order with any point closest to the
                        // configured reference position, not the one with the closest start point.
                        double curDistance = ParamsEshel.Orders.Detection.OrderReference.Distance(p.X, p.Y);
                        if (minDist > curDistance)
                        {
                            minDist = curDistance;
                            idMinDist = i;
                        }
                    }
                }

                lstOrders.Add(i, po);
                orders_done.Add(i, false);
            }

            OrderIdentifier oi = new OrderIdentifier(true, ParamsEshel.Orders.Detection.OrderReference.Order, img.Width / 2, (Int32)(img.Height * 0.2));
            // A missing reference position is an error, but numbering still runs with whatever
            // order came closest.
            if (!ParamsEshel.Orders.Detection.OrderReference.IsSet)
            {
                tracer.Error(ERallazoProcessStep.ordersDetection, RallazoStrings.ReferenceOrderNotSet, true);
                success_true = false;
            }
            else
            {
                var pt = ParamsEshel.Orders.Detection.OrderReference;
            }

            double refOrderYPosition = 0;

            // idMinDist is always a key unless no start point was found at all; in that case the
            // reference Y stays 0.
            if (!lstOrders.ContainsKey(idMinDist))
                success_true = false;
            else
                refOrderYPosition = lstOrders[idMinDist].VerticalPosition_Y;

            foreach (Int32 index in lstOrders.Keys)
            {
                // Example: reference order 34 at index 5; index 3 lying higher (smaller Y) becomes
                // 34 + 2 = 36, and index 7 lying lower (larger Y) becomes 34 - 2 = 32.
                Int32 order = Math.Abs(idMinDist - index);
                ProcessStepResults_OrderDetection p = lstOrders[index];
                if (p.VerticalPosition_Y > refOrderYPosition)
                    order = -order;
                p.Order = ParamsEshel.Orders.Detection.OrderReference.Order + order;
                p.DetectedIndex = index;
                // Orders is keyed by absolute order, so two indexes mapping to the same number
                // leave only the last. Orders outside Min..Max are kept but not logged.
                ResultsEshel.Orders[p.Order] = p;

                if (p.Order >= ParamsEshel.Orders.Min && p.Order <= ParamsEshel.Orders.Max)
                {
                    // Polynomial and X bounds are logged with bounds shown one-based.
                    tracer.Info(ERallazoProcessStep.ordersDetection, string.Format(RallazoStrings.ProcessStepComputed_OrderDetectionOrder, p.Order, RallazoConvert.PolynomialCoefficientsToString(p.Polynomial, 2, p.Polynomial.Length), p.MinX + 1, p.MaxX + 1));
                }
            }

            // Per-order result containers are initialised only after numbering, so they follow the
            // final order range.
            ResultsEshel.InitResults_Orders(ParamsEshel.Orders.Min, ParamsEshel.Orders.Max, OBSERVATION.Baskets);

            List<Int32> lstNotDetected = new List<Int32>();
            // Every order in the range must have been detected; the missing ones are gathered for
            // a single error message.
            for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
            {
                if (!ResultsEshel.Orders.ContainsKey(order))
                {
                    lstNotDetected.Add(order);
                }
            }
            if (lstNotDetected.Count > 0)
            {
                success_true = false;
                string strError = "";
                foreach (Int32 order in lstNotDetected)
                {
                    // Builds "30,31," and then drops the final comma; one missing order uses the
                    // single-order message, more use the range message.
                    strError = strError + order.ToString() + ",";
                }
                strError = strError.Substring(0, strError.Length - 1);
                string strSource = "";

                if (lstNotDetected.Count <= 1)
                    strSource = String.Format(RallazoStrings.ProcessOrdersDetectionFailure_OrderNotCovered, strError);
                else
                    strSource = String.Format(RallazoStrings.ProcessOrdersDetectionFailure_OrderRangeNotCovered, strError);

                tracer.Error(ERallazoProcessStep.ordersDetection, string.Format(RallazoStrings.RallazoObservationProcess_ApplyProcessStep_Error, "OrdersDetection", strSource), false);
            }

            // The detection status is recorded against the flat basket, the only image detection
            // reads.
            UpdateStatus(ERallazoProcessStep.ordersDetection, BasketId.GetId(EnumRallazoImageClass.Flat), success_true);

            return success_true;

        }

        public bool ProcessOrdersSeparation(ProcessExecContext context)
        {
            // For each preprocessed basket and the first flat, cuts every targeted order out of
            // each selected image into DicBasketOrderImage. Baskets are selected by class, and an
            // Unknown class selects them all.
            RallazoLogger tracer = Results.TRACER;
            bool success_true = true;
  
            List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
            RallazoBasket basketFlat = OBSERVATION.Baskets.GetBaskets_Flat()[0];
            lstBasket.Add(basketFlat);
            foreach (RallazoBasket basket in lstBasket)
            {
                if((context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.RallazoType == EnumRallazoImageClass.Unknown || context.BasketImgId.Basket_Id.RallazoType.Value == basket.Header.Id.RallazoType.Value))
                {
                    for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
                    {
                        if (!CanProcessOrder(order, context))
                            continue;

                        RallazoImageProcess[] arImage = null;

                        if (!ResultsEshel.DicBasketOrderImage.ContainsKey(basket.Header.Id))
                        {
                            ResultsEshel.DicBasketOrderImage.Add(basket.Header.Id, new Dictionary<Int32, RallazoImageProcess[]>());
                        }

                        Dictionary<Int32, RallazoImageProcess[]> dic = ResultsEshel.DicBasketOrderImage[basket.Header.Id];

                        // Calibration and object baskets use their preprocessed images; the flat
                        // uses the master flat as a one-element array. Any other class leaves
                        // arImage null and is skipped.
                        switch (basket.Header.Id.RallazoType.Value)
                        {
                            case EnumRallazoImageClass.Calibration:
                            case EnumRallazoImageClass.Object:
                                {
                                    arImage = Results.Images[basket.Header.Id];
                                    break;
                                }
                            case EnumRallazoImageClass.Flat:
                                {
                                    arImage = new RallazoImageProcess[] { Results.Master_Flat };
                                    break;
                                }
                        }

                        if (arImage != null)
                        {
                            if (!ProcessOrderSeparation(ParamsEshel.Orders.Detection, order, arImage, dic, basket, context))
                            {
                                success_true = false;
                            }
                        }
                    }

                    // success_true is cumulative, so after one failed basket no later basket gets
                    // the completion message.
                    if (success_true)
                    {
                        tracer.Info(ERallazoProcessStep.ordersSeparation, string.Format(RallazoStrings.ProcessStepComputed_OrderSeparation, basket.Header.Id.ToString()));
                    }
                }

            }
            return success_true;
        }



        public bool ProcessOrderSeparation(ProcessStepParams_OrdersDetectionAuto paramAuto, Int32 order, RallazoImageProcess[] arImage, Dictionary<Int32, RallazoImageProcess[]> arImgResult, RallazoBasket basket, ProcessExecContext context)
        {
            // Cuts one order out of each selected source image. The strip height is derived from
            // the spacing between this order and its neighbour. It stops at the first image that
            // fails, and an exception is logged and reported as a failure.
            RallazoLogger tracer = Results.TRACER;
            bool success_true = true;
            String outFilename = "";
            for (Int32 i = 0; i < arImage.Length; i++)
            {
                if (context.BasketImgId.Image_All || context.BasketImgId.Image == i)
                {
                    tracer.Info(ERallazoProcessStep.ordersSeparation, string.Format(RallazoStrings.ProcessingOrderSeparation, order, basket.Header.Id, i), LogLevel.Expert, true);
                    try
                    {
                        // The result array is sized to the source count; slots of images not
                        // processed here stay null, which ProcessGeometry checks for.
                        if (!arImgResult.ContainsKey(order))
                        {
                            arImgResult.Add(order, new RallazoImageProcess[arImage.Length]); // les cases non initialisées seront des images null
                        }

                        BasketId id = new BasketId(new ERallazoImageClass(EnumRallazoImageClass.Object));
                        RallazoImageProcess imgSource = arImage[i];

                        if (!ResultsEshel.Orders.ContainsKey(order))
                        {
                            success_true = false;
                        }
                        else
                        {
                            // The spacing is measured between the order and order-1. For the
                            // lowest order there is no order-1 in range, so order+1 and order are
                            // used instead.
                            Int32 corThicknessOrderBound = order;
                            if (corThicknessOrderBound == ParamsEshel.Orders.Min)
                            {
                                corThicknessOrderBound++;
                            }

                            // Height is 2.8 times the vertical distance, truncated: orders at Y
                            // 500 and 540 give |2.8 x -40| = 112 pixels, and a distance of 41
                            // gives 114.8, cut to 114.
                            Int32 thicknessOrderBound = (Int32)Math.Abs(2.8 * (ResultsEshel.Orders[corThicknessOrderBound].VerticalPosition_Y - ResultsEshel.Orders[corThicknessOrderBound - 1].VerticalPosition_Y));

                            RallazoImageProcess imgExtractedOrder;

                            if (!ProcessStep_OrderSeparation.Extract(imgSource, paramAuto, ResultsEshel.Orders[order], thicknessOrderBound, out imgExtractedOrder))
                            {
                                success_true = false;
                            }
                            else
                            {
                                arImgResult[order][i] = imgExtractedOrder;

                                if (Params.SaveStepResults)
                                {
                                    // The flat master saves under index -1; other baskets save one
                                    // file per image.
                                    Int32 image_index = basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat ? -1 : i;
                                    outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.ordersSeparation, image_index, order);
                                    imgExtractedOrder.Save(outFilename);
                                }
                            }
                        }

                        // The status is recorded per order and per image with a one-based index.
                        UpdateStatus(order, ERallazoProcessStep.ordersSeparation, basket.Header.Id, i + 1, success_true);

                        if (!success_true)
                        {
                            break;
                        }
                    }
                    catch (Exception exc)
                    {
                        success_true = false;
                        tracer.Error(string.Format(RallazoStrings.RallazoObservationProcess_ApplyProcessStep_Error, "OrdersExtraction", "general error: " + exc.Message));
                    }
                }

            }

            return success_true;
        }


        public bool ProcessGeometry(ProcessExecContext context)
        {
            // Applies each order's slant correction, when active for that order, to every selected
            // per-order image of the preprocessed baskets and the flat. Inactive orders pass
            // through unchanged but are still saved, so extraction can reload them from the
            // geometry files.
            bool success_true = true;
            bool saved_images_for_any_order = false;

            RallazoLogger tracer = Results.TRACER;

            List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
            lstBasket.Add(OBSERVATION.Baskets.GetBaskets_Flat()[0]);

            bool active_for_input_orders = false;

            // Only decides whether to log that geometry is off for every order; the per-order
            // IsActive check below still governs each image.
            for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
            {
                if (ParamsEshel.Geometry(order).IsActive)
                {
                    active_for_input_orders = true;
                    break;
                }
            }

            if (!active_for_input_orders)
            {
                tracer.Info(ERallazoProcessStep.geometryEchelle, RallazoStrings.ProcessStepComputed_Geometry_NotActivated);
            }

            foreach (RallazoBasket basket in lstBasket)
            {
                if (context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.IsEqual(basket.Header.Id))
                {
                    bool successAllOrders_true = true;
                    for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
                    {
                        if (CanProcessOrder(order, context))
                        {
                            if (!ResultsEshel.DicBasketOrderImage.ContainsKey(basket.Header.Id))
                            {
                                ResultsEshel.DicBasketOrderImage.Add(basket.Header.Id, new Dictionary<Int32, RallazoImageProcess[]>());
                            }
                            Dictionary<Int32, RallazoImageProcess[]> dic = ResultsEshel.DicBasketOrderImage[basket.Header.Id];
                            if (!dic.ContainsKey(order))
                            {
                                // Slots created here are null and are skipped below, so an order
                                // that was never separated produces no status entry.
                                dic.Add(order, new RallazoImageProcess[basket.Count]); // les cases non initialisées seront des images null
                            }

                            RallazoImageProcess[] arImage = dic[order];
                            for (Int32 i = 0; i < arImage.Length; i++)
                            {
                                if (context.BasketImgId.Image_All || context.BasketImgId.Image == i)
                                {
                                    if (arImage[i] != null)
                                    {
                                        bool successOrderComputation_true = true;
                                        // ApplySlant works on arImage[i] in place; when the order
                                        // is not active, the image goes straight to the save
                                        // branch.
                                        if (ParamsEshel.Geometry(order).IsActive && !ProcessStep_Geometry.ApplySlant(arImage[i], ParamsEshel.Geometry(order).Slant_deg))
                                        {
                                            successOrderComputation_true = false;
                                        }
                                        else 
                                        {
                                            // Set on every successful image, saved to disk or not;
                                            // it triggers one observation save after the loops.
                                            saved_images_for_any_order = true;
                                            if (Params.SaveStepResults)
                                            {
                                                Int32 image_index = basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat ? -1 : i;
                                                string outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.geometryEchelle, image_index, order);
                                                if (!arImage[i].Save(outFilename))
                                                {
                                                    successOrderComputation_true = false;
                                                }
                                            }
                                        }

                                        UpdateStatus(order, ERallazoProcessStep.geometryEchelle, basket.Header.Id, i + 1, successOrderComputation_true);
                                        if (!successOrderComputation_true)
                                        {
                                            success_true = false;
                                            successAllOrders_true = false;
                                        }
                                    }
                                }
                            }
                        }
                    }


                    if (successAllOrders_true)
                    {
                        tracer.Info(ERallazoProcessStep.geometryEchelle, string.Format(RallazoStrings.ProcessStepComputed_Geometry, basket.Header.Id.ToString()));
                    }
                }
            }

            if (saved_images_for_any_order)
            {
                OBSERVATION.Save();
            }

            return success_true;
        }

        /// <summary>
        /// In a full run, any order in Min..Max is accepted. Otherwise only the exact context order
        /// is accepted, inside the range or not. Example: with Min 30 and Max 50, a single-order
        /// run on 34 handles 34 alone.
        /// </summary>
        private bool CanProcessOrder(Int32 order, ProcessExecContext context)
        {
            if (context.Order.OrderAll)
            {
                if (order < ParamsEshel.Orders.Min || order > ParamsEshel.Orders.Max)
                {
                    return false;
                }

                return true;
            }

            return order == context.Order.Order;

            
        }

        public bool ProcessExtraction(ProcessExecContext context)
        {
            // For each selected basket and order, removes the inter-order background using the
            // neighbouring orders' positions, then collapses the order strip to a 1D spectrum. The
            // spectrum replaces the strip in the same slot.
            bool success_true = true;

            RallazoLogger tracer = Results.TRACER;

            List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
            lstBasket.Add(OBSERVATION.Baskets.GetBaskets_Flat()[0]);
            foreach (RallazoBasket basket in lstBasket)
            {
                if (context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.IsEqual(basket.Header.Id))
                {
                    for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
                    {
                        if (CanProcessOrder(order, context))
                        {
                            if (!ResultsEshel.DicBasketOrderImage.ContainsKey(basket.Header.Id))
                            {
                                ResultsEshel.DicBasketOrderImage.Add(basket.Header.Id, new Dictionary<Int32, RallazoImageProcess[]>());
                            }
                            if (!ResultsEshel.DicBasketOrderImage[basket.Header.Id].ContainsKey(order))
                            {
                                ResultsEshel.DicBasketOrderImage[basket.Header.Id].Add(order, new RallazoImageProcess[basket.Count]);
                            }

                            RallazoImageProcess[] images = ResultsEshel.DicBasketOrderImage[basket.Header.Id][order];
                            if (images == null)
                            {
                                success_true = false;
                                continue;
                            }
                            bool successOrderComputation_true = true;

                            Int32 maxIndex = images.Length;
                            // A flat basket holds one master strip per order, so only slot 0 is
                            // processed, whatever the basket's image count.
                            if (basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat && images.Length > 0)
                            {
                                maxIndex = 1;
                            }
                            for (Int32 i = 0; i < maxIndex; i++)
                            {
                                if (context.BasketImgId.Image_All || context.BasketImgId.Image == i)
                                {
                                    tracer.Info(ERallazoProcessStep.extraction, string.Format(RallazoStrings.ProcessStackBackgroundCorrection, basket.Header.Id, order, i), LogLevel.Basic, true);
                                    // Needs the order itself and at least one neighbour. Order 30
                                    // runs with 29 missing as long as 31 was detected; the
                                    // specific error is only logged when the order itself is
                                    // absent.
                                    if (!ResultsEshel.Orders.ContainsKey(order) || (!ResultsEshel.Orders.ContainsKey(order - 1) && !ResultsEshel.Orders.ContainsKey(order + 1)))
                                    {
                                        successOrderComputation_true = false;
                                        if (!ResultsEshel.Orders.ContainsKey(order))
                                        {
                                            tracer.Error(ERallazoProcessStep.extraction, RallazoStrings.RallazoExtractionProcess_Error_CannotRunLessThan2Order, true);
                                        }

                                    }
                                    else
                                    {
                                        try
                                        {
                                            double refOrderUpperBound;
                                            double refOrderLowerBound;

                                            // The background reference bounds come from
                                            // neighbouring orders in Orders; failure to find them
                                            // fails this image without an exception.
                                            if (!ProcessStep_Extraction.GetEchelleBackgroundOrderPosition(order, ResultsEshel.Orders, out refOrderUpperBound, out refOrderLowerBound))
                                            {
                                                successOrderComputation_true = false;

                                            }
                                            else if (!ProcessStep_Extraction.RemoveBackground_eShel(images[i], ResultsEshel.Orders[order], refOrderUpperBound, refOrderLowerBound, tracer))
                                            {
                                                successOrderComputation_true = false;
                                            }
                                            else
                                            {
                                                tracer.Info(ERallazoProcessStep.extraction, string.Format(RallazoStrings.ProcessSpectrumExtraction, basket.Header.Id, order, i), LogLevel.Basic, true);

                                                RallazoImageProcess spect_image;

                                                //we have the order position, now extract the order pixels from the image
                                                if (!ProcessStep_Extraction.ExtractSpectrum_eShel(images[i], ParamsEshel.Orders.Detection.NextPointHeightSearch, ResultsEshel.Orders[order], tracer, out spect_image))
                                                {
                                                    successOrderComputation_true = false;
                                                }
                                                else
                                                {
                                                    // The extracted spectrum replaces the 2D strip, so
                                                    // stacking and later loads see 1D spectra in
                                                    // DicBasketOrderImage.
                                                    images[i] = spect_image;

                                                    FillFitHeader(spect_image, OBSERVATION, images[i]);

                                                    if (Params.SaveStepResults)
                                                    {
                                                        Int32 image_index = basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat ? -1 : i;
                                                        string outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.extraction, image_index, order);
                                                        spect_image.Save(outFilename);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            tracer.Error(string.Format(RallazoStrings.RallazoObservationProcess_ApplyProcessStep_Error, "Stack", "general error: " + exc.Message));
                                            successOrderComputation_true = false;
                                        }

                                    

                                    }

                                    // Status index is 0 for the flat master and one-based for
                                    // other images.
                                    Int32 index = basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat ? 0 : i + 1;
                                    UpdateStatus(order, ERallazoProcessStep.extraction, basket.Header.Id, index, successOrderComputation_true);

                                    if (!successOrderComputation_true)
                                    {
                                        success_true = false;
                                    }
                                }
                            }
                        }
                    }

                    if (success_true)
                    {
                        tracer.Info(ERallazoProcessStep.extraction, string.Format(RallazoStrings.ProcessStepComputed_ExtractionBasket, basket.Header.Id));
                    }
                }
            }

            // The observation is saved after extraction, whatever the outcome.
            OBSERVATION.Save();
            return success_true;
        }

        public bool ProcessStack(ProcessExecContext context)
        {
            // Combines the extracted spectra of each basket and order into one spectrum in
            // DicBasketOrderSpectrum. Nothing is stacked, and no status is written, unless every
            // image of the basket is selected.
            bool success_true = true;

            RallazoLogger tracer = Results.TRACER;
            List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
            lstBasket.Add(OBSERVATION.Baskets.GetBaskets_Flat()[0]);
            foreach (RallazoBasket basket in lstBasket)
            {
                if (context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.IsEqual(basket.Header.Id))
                {

                    for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
                    {
                        if (CanProcessOrder(order, context))
                        {

                            try
                            {
                                if (!ResultsEshel.DicBasketOrderImage.ContainsKey(basket.Header.Id))
                                {
                                    ResultsEshel.DicBasketOrderImage.Add(basket.Header.Id, new Dictionary<Int32, RallazoImageProcess[]>());
                                }
                                if (!ResultsEshel.DicBasketOrderImage[basket.Header.Id].ContainsKey(order))
                                {
                                    ResultsEshel.DicBasketOrderImage[basket.Header.Id].Add(order, new RallazoImageProcess[basket.Count]);
                                }

                                RallazoImageProcess[] images = ResultsEshel.DicBasketOrderImage[basket.Header.Id][order];
                                if (images == null)
                                {
                                    success_true = false;
                                    continue;
                                }
                                bool successOrderComputation_true = true;


                                if (context.BasketImgId.Image_All && successOrderComputation_true)
                                {
                                    tracer.Info(ERallazoProcessStep.stack, string.Format(RallazoStrings.ProcessSpectrumStack, basket.Header.Id, order), LogLevel.Basic, true);

                                    //now we can stack all the spectra of this order 
                                    RallazoImageProcess stack_image_result = null;
                                    // The flat's array holds a single spectrum, so its stack is
                                    // built from that one spectrum.
                                    if (!Observation.Process.Step.Stack.ProcessStack.StackImages(images, tracer, out stack_image_result))
                                    {
                                        success_true = successOrderComputation_true = false;
                                    }

                                    // The stack result is stored even when stacking failed,
                                    // replacing any earlier spectrum for this order.
                                    if (!ResultsEshel.DicBasketOrderSpectrum.ContainsKey(basket.Header.Id))
                                    {
                                        ResultsEshel.DicBasketOrderSpectrum.Add(basket.Header.Id, new Dictionary<Int32, RallazoImageProcess>());
                                    }

                                    if (!ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id].ContainsKey(order))
                                    {
                                        ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id].Add(order, stack_image_result);
                                    }
                                    else
                                    {
                                        ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order] = stack_image_result;
                                    }




                                    // A null result is never saved; a save failure is logged but
                                    // does not change the success flag.
                                    if (Params.SaveStepResults && stack_image_result != null)
                                    {
                                        string outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.stack, -1, order);
                                        if (!stack_image_result.Save(outFilename))
                                        {
                                            tracer.Error(ERallazoProcessStep.extraction, string.Format(RallazoStrings.Process_ComputeResultSaveError, outFilename), false);
                                        }
                                    }

                                    UpdateStatus(order, ERallazoProcessStep.stack, basket.Header.Id, successOrderComputation_true);
                                }


                            }
                            catch (Exception exc)
                            {
                                RallazoLogger.LogError("eShel stacking error : " + exc.Message);
                                success_true = false;
                            }
                        }

                    }

                    if (success_true)
                    {
                        tracer.Info(ERallazoProcessStep.stack, string.Format(RallazoStrings.ProcessStepComputed_Stack, basket.Header.Id));
                    }
                }
            }

            OBSERVATION.Save();
            return success_true;
        }

        public bool ProcessBlaze(ProcessExecContext context)
        {
            // Detection must succeed for every targeted order before any rectification; a single
            // failed order skips rectification for all baskets.
            bool success_true = true;

            RallazoLogger tracer = Results.TRACER;

            if (!DetectBlaze(context))
            {
                success_true = false;
            }
            else if (!BlazeRectification(context))
            {
                success_true = false;
            }

            OBSERVATION.Save();
            return success_true;
        }

        public bool DetectBlaze(ProcessExecContext context)
        {
            // Derives a blaze function per targeted order from the flat's stacked spectrum and
            // keeps it in ResultsEshel.Blaze. The status is recorded under the flat basket.
            bool success_true = true;
            RallazoLogger tracer = Results.TRACER;
            RallazoBasket basketFlat = OBSERVATION.Baskets.GetBaskets_Flat()[0];
            for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
            {
                if(!CanProcessOrder(order, context))
                {
                    continue;
                }

                if (!ResultsEshel.DicBasketOrderSpectrum.ContainsKey(basketFlat.Header.Id))
                {
                    ResultsEshel.DicBasketOrderSpectrum.Add(basketFlat.Header.Id, new Dictionary<Int32, RallazoImageProcess>());
                }
                if (!ResultsEshel.DicBasketOrderSpectrum[basketFlat.Header.Id].ContainsKey(order))
                {
                    // A missing flat spectrum is replaced by a new empty image, so detection runs
                    // on its data rather than throwing a missing-key exception.
                    ResultsEshel.DicBasketOrderSpectrum[basketFlat.Header.Id].Add(order, new RallazoImageProcess());
                }
                RallazoImageProcess spectrum = ResultsEshel.DicBasketOrderSpectrum[basketFlat.Header.Id][order];
                tracer.Info(ERallazoProcessStep.blaze, string.Format(RallazoStrings.ComputeBlaze, order), LogLevel.Basic, true);
                double[] arFunc;
                if (!ProcessStep_Blaze.DetectBlaze(spectrum.DATA, true, tracer, out arFunc))
                {
                    success_true = false;
                }
                else if (!ResultsEshel.Blaze.ContainsKey(order))
                {
                    ResultsEshel.Blaze.Add(order, new ProcessStepResults_Blaze() { Function = arFunc });
                }
                else
                {
                    ResultsEshel.Blaze[order].Function = arFunc;
                }
                UpdateStatus(order, ERallazoProcessStep.blaze, basketFlat.Header.Id, success_true);
            }
            return success_true;
        }

        public bool BlazeRectification(ProcessExecContext context)
        {
            // Applies the stored blaze function to each selected basket's spectrum of each
            // targeted order, the flat included. Rectify receives the DATA array and its result is
            // not reassigned, so the spectrum changes in place.
            bool success_true = true;

            RallazoLogger tracer = Results.TRACER;

            List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
            lstBasket.Add(OBSERVATION.Baskets.GetBaskets_Flat()[0]);
            foreach (RallazoBasket basket in lstBasket)
            {
                if (context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.IsEqual(basket.Header.Id))
                {
                    for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
                    {
                        if (CanProcessOrder(order, context))
                        {
                            if (!ResultsEshel.DicBasketOrderSpectrum.ContainsKey(basket.Header.Id))
                            {
                                ResultsEshel.DicBasketOrderSpectrum.Add(basket.Header.Id, new Dictionary<Int32, RallazoImageProcess>());
                            }
                            if (!ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id].ContainsKey(order))
                            {
                                ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id].Add(order, new RallazoImageProcess());
                            }
                            RallazoImageProcess spectrum = ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order];
                            bool step_success = true;

                            tracer.Info(ERallazoProcessStep.blaze, string.Format(RallazoStrings.ProcessSpectrumBlazeCorrection, basket.Header.Id, order), LogLevel.Basic, true);

                            // An order without a blaze function fails that order only; the loop
                            // goes on with the next one.
                            if (!ResultsEshel.Blaze.ContainsKey(order))
                            {
                                step_success = success_true = false;
                            }
                            else if (!ProcessStep_Blaze.Rectify(spectrum.DATA, ResultsEshel.Blaze[order].Function, tracer))
                            {
                                step_success = success_true = false;
                            }
                            else if (Params.SaveStepResults)
                            {
                                string outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.blaze, -1, order);
                                spectrum.Save(outFilename);
                            }

                            UpdateStatus(order, ERallazoProcessStep.blaze, basket.Header.Id, step_success);
                        }
                    }

                    if (success_true)
                    {
                        tracer.Info(ERallazoProcessStep.blaze, string.Format(RallazoStrings.ProcessStepComputed_Blaze, basket.Header.Id));
                    }
                }
            }

            return success_true;
        }

        public bool ProcessCalibrationDetection(ProcessExecContext context)
        {
            // Computes a wavelength solution on the calibration basket's spectrum for the primary
            // order and then the secondary one, stopping at the first failure. It then derives the
            // horizontal pixel shift per vertical pixel from both solutions and both order
            // positions, or stores 0 when that is not possible.
            RallazoLogger tracer = Results.TRACER;
            bool success_true = true;
            BasketId id = OBSERVATION.Baskets.GetBasket_CalibObject().Header.Id;
            Int32[] orders = new Int32[] { ParamsEshel.CalibrationDetection.Primary.Order, ParamsEshel.CalibrationDetection.Secondary.Order };
            foreach (int order in orders)
            {
                // In a single-order run, only the order equal to the context order is processed;
                // the offset below is still recomputed from stored results.
                if (!CanProcessOrder(order, context))
                {
                    continue;
                }

        

                // An order without any echelleCalibX entry ends detection at once, and the
                // secondary order is not attempted.
                if (!ParamsEshel.StepParamsMgr[order].ContainsKey(ERallazoProcessStep.echelleCalibX))
                {
                    success_true = false;
                    break;
                }


                // An entry that exists but is not the expected type is replaced by default X
                // calibration parameters so that the Automatic settings below can be read.
                if (ParamsEshel.CalibrationX(order) == null)
                {
                    ParamsEshel.StepParamsMgr.Set(ERallazoProcessStep.echelleCalibX, new ProcessStepParams_CalibX_Echelle(), order);
                    ProcessStepParams_CalibX_Echelle x_params = ParamsEshel.CalibrationX(order);
                    RallazoLogger.LogWarning("Invalid X calibration parameters. Try to restart Privito. If the error persist, report the observation and the error to Selbetor Instruments (include the .obs.rallazo observation file).", LogLevel.Expert, false);
                }

                double[] data = ResultsEshel.DicBasketOrderSpectrum[id][order].DATA;

                StepParams_CalibrationParameters t;

                ReferenceOrderDefinition r;

                ProcessStepResults_CalibrationPass cal;

                // Picks the definition (central wavelength and detection settings) that matches
                // this order; any order that is not the secondary is treated as the primary.
                if (order == ParamsEshel.CalibrationDetection.Secondary.Order)
                {
                    r = ParamsEshel.CalibrationDetection.Secondary;
                }
                else
                {
                    r = ParamsEshel.CalibrationDetection.Primary;
                }

                t = r.ParamsAutoDetection;

                // success_true is overwritten by each pass, so its value after the loop is that of
                // the last order processed.
                success_true = ProcessStepCalibXeShel.ProcessCalibrationDetection(order, data, this.ParamsEshel.CalibrationDetection, t, ParamsEshel.CalibrationX(order).Automatic, tracer, out cal);

                if (order == ParamsEshel.CalibrationDetection.Primary.Order)
                {
                    ResultsEshel.CalibrationDetection.Primary = cal;
                }
                else if (order == ParamsEshel.CalibrationDetection.Secondary.Order)
                {
                    ResultsEshel.CalibrationDetection.Secondary = cal;
                }

                if (!success_true)
                {
                    tracer.Info(ERallazoProcessStep.echelleCalibDetection, string.Format(RallazoStrings.ProcessStepComputed_CalibrationDetectionParam, order, r.CentralLambda_ang.ToString("0")));
                }
                else
                {
                    tracer.Info(ERallazoProcessStep.echelleCalibDetection, string.Format(RallazoStrings.ProcessStepComputed_CalibrationDetectionResult, order, r.CentralLambda_ang.ToString("0"), cal.FullRange.RMS.ToString("0.000"), RallazoConvert.PolynomialCoefficientsToString(cal.FullRange.Calibration.Coefficients, 4, -1), cal.FullRange.MinLambda.ToString("0"), cal.FullRange.MaxLambda.ToString("0")));
                }

                // Status slot 1 is the primary and slot 2 the secondary; if both settings name the
                // same order, slot 1 is used.
                Int32 order_num = order == ParamsEshel.CalibrationDetection.Primary.Order ? 1 : 2;
                UpdateStatusCalibrationDetection(order_num, success_true);

                if(!success_true)
                {
                    break;
                }
            }

            Int32 order_primary = ParamsEshel.CalibrationDetection.Primary.Order;
            Int32 order_secondary = ParamsEshel.CalibrationDetection.Secondary.Order;

            // The offset is computed only when the step status is Complete and both orders were
            // detected; in every other case it is reset to 0.
            if (this.Results.STATUS_MGR.GetStatus(ERallazoProcessStep.echelleCalibDetection) != ERallazoStatus.Complete)
            {
                ResultsEshel.CalibrationDetection.HorizontalPixelOffsetPerVerticalPixel = 0;
            }
            else if (!ResultsEshel.Orders.ContainsKey(order_primary) || !ResultsEshel.Orders.ContainsKey(order_secondary))
            {
                ResultsEshel.CalibrationDetection.HorizontalPixelOffsetPerVerticalPixel = 0;
            }
            else
            {
                ProcessStepResults_CalibrationX_SingleOrder prim_fulrange = ResultsEshel.CalibrationDetection.Primary.FullRange;
                ProcessStepResults_CalibrationX_SingleOrder sec_fulrange = ResultsEshel.CalibrationDetection.Secondary.FullRange;
                ProcessStepResults_OrderDetection prim_ord = ResultsEshel.Orders[order_primary];
                ProcessStepResults_OrderDetection sec_ = ResultsEshel.Orders[order_secondary];
                double calib_pos;
                if (ProcessStepCalibXeShel.ComputeLambdaOffset(order_primary, prim_ord, prim_fulrange, order_secondary, sec_, sec_fulrange, out calib_pos))
                {
                    ResultsEshel.CalibrationDetection.HorizontalPixelOffsetPerVerticalPixel = calib_pos;
                }
                else
                {
                    ResultsEshel.CalibrationDetection.HorizontalPixelOffsetPerVerticalPixel = 0;
                }
            }

            return success_true;
        }

        /// <summary>
        /// Records the calibration detection status of the primary (1) or secondary (2) order and resets the X calibration status.
        /// </summary>
        /// <param name="order_num"></param>
        /// <param name="result"></param>
        public void UpdateStatusCalibrationDetection(Int32 order_num, bool result)
        {
            // On success, the status defined by the parameters is recorded; on failure,
            // StatusFailure. The key is the step plus the slot number, and X calibration status is
            // reset because its polynomials use these detection results.
            ERallazoProcessStep st = ERallazoProcessStep.echelleCalibDetection;
            ERallazoStatus status = result ? Params.GetStatus(st) : ERallazoStatus.StatusFailure;

            List<Object> ids = new List<object>(2);
            ids.Add(st);
            ids.Add(order_num);

            Results.STATUS_MGR.Update(ids, status, DateTime.Now, false);

            Results.STATUS_MGR.Reset(ERallazoProcessStep.echelleCalibX);

            OBSERVATION.Save();
        }

        public bool ProcessCalibX_ComputePolynomial(Int32 order, StepParams_CalibrationParameters parameters_calibX, RallazoLogger tracer, out ProcessStepResults_CalibrationX_SingleOrder detected_order_result_target)
        {
            // Computes the pixel-to-wavelength polynomial of one order from the calibration
            // basket's spectrum, using the detection results and the primary order's position. It
            // fails when the order was not detected, the computation fails, or the coefficients
            // are invalid.
            detected_order_result_target = new ProcessStepResults_CalibrationX_SingleOrder();
            BasketId basketId = OBSERVATION.Baskets.GetBasket_CalibObject().Header.Id;
            ProcessStepResults_OrderDetection detected_order_primary = ResultsEshel.Orders[ParamsEshel.CalibrationDetection.Primary.Order]; 
            if (!ResultsEshel.Orders.ContainsKey(order))
            {
               return false;
            }

            ProcessStepResults_OrderDetection detected_order_target = ResultsEshel.Orders[order];

            if (!ProcessStepCalibXeShel.ComputeCalibXCoef_eShel(order, ParamsEshel.CalibrationDetection, ResultsEshel.CalibrationDetection, detected_order_primary, detected_order_target, ResultsEshel.DicBasketOrderSpectrum[basketId][order].DATA, parameters_calibX, tracer, out detected_order_result_target))
            {
                tracer.Error(ERallazoProcessStep.echelleCalibX, String.Format(RallazoStrings.ProcessStepComputationFailedForOrder, RallazoProcessStepId.UiName(ERallazoProcessStep.calibX), order, ERallazoImageClass.GetName(EnumRallazoImageClass.Calibration)), false);
                return false;
            }

            // A computation can report success with unusable coefficients, so validity is checked
            // separately before the result is accepted.
            if (!detected_order_result_target.AreCoefficientsValid())
            {
                tracer.Error(ERallazoProcessStep.echelleCalibX, String.Format(RallazoStrings.ProcessStepComputationFailedForOrder, RallazoProcessStepId.UiName(ERallazoProcessStep.calibX), order, ERallazoImageClass.GetName(EnumRallazoImageClass.Calibration)), false);
                return false;
            }
            return true;

        }

        public bool ProcessCalibX(ProcessExecContext context)
        {
            // For each targeted order, computes the polynomial, stores it in CalibrationX and
            // applies it to every selected preprocessed basket's spectrum. The flat is never
            // calibrated. A failed polynomial marks every basket's status for that order as
            // failed.
            RallazoLogger tracer = Results.TRACER;
            bool success_true = true;



            for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
            {
                if(CanProcessOrder(order, context))
                {
                    bool can_ComputeAndAll_forEach_Order = true;

                    // Without an echelleCalibX entry for the order, nothing is computed; an empty
                    // result is still stored and the baskets get a failed status.
                    if (!ParamsEshel.StepParamsMgr[order].ContainsKey(ERallazoProcessStep.echelleCalibX))
                    {
                        can_ComputeAndAll_forEach_Order = false;
                    }


                    ProcessStepParams_CalibX_Echelle x_params = ParamsEshel.CalibrationX(order);
                    if (x_params == null)
                    {
                        ParamsEshel.StepParamsMgr.Set(ERallazoProcessStep.echelleCalibX, new ProcessStepParams_CalibX_Echelle(), order);
                        x_params = ParamsEshel.CalibrationX(order);
                        RallazoLogger.LogWarning("Invalid X calibration parameters. Try to restart Privito. If the error persist, report the observation and the error to Selbetor Instruments (include the .obs.rallazo observation file).", LogLevel.Expert, false);
                    }

                    ProcessStepResults_CalibrationX_SingleOrder detected_order_result_target = new ProcessStepResults_CalibrationX_SingleOrder();

                    if (can_ComputeAndAll_forEach_Order)
                    {
                        if (!ProcessCalibX_ComputePolynomial(order, x_params.Automatic, tracer, out detected_order_result_target))
                        {
                            can_ComputeAndAll_forEach_Order = false;
                        }
                    }

                    // The result is stored even when computation failed, so CalibrationX always
                    // has an entry for each processed order.
                    if (!ResultsEshel.CalibrationX.ContainsKey(order))
                    {
                        ResultsEshel.CalibrationX.Add(order, detected_order_result_target);
                    }
                    else
                    {
                        ResultsEshel.CalibrationX[order] = detected_order_result_target;
                    }


                    List<RallazoBasket> lstBasket = OBSERVATION.Baskets.GetBaskets_PreProcess();
                    foreach (RallazoBasket basket in lstBasket)
                    {
                        if (context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.IsEqual(basket.Header.Id))
                        {
                            //here we have a valid calibration x. Apply it on all images                  
                            bool r_ComputeCalibrationX = can_ComputeAndAll_forEach_Order;
                            if (can_ComputeAndAll_forEach_Order)
                            {
                                RallazoImageProcess image = ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order];
                                // The spectrum is converted to wavelength in place from the
                                // order's coefficients, with a spline when the parameters ask for
                                // it.
                                if (!ProcessStepCalibX.CalibrateX(image, ResultsEshel.CalibrationX[order].PixelToLambdaCoefficients, x_params.UseSpline, tracer))
                                {
                                    tracer.LogText(new LogItemProcess(ERallazoProcessStep.echelleCalibX, RallazoStrings.RallazoImageProcess_ApplyCalibrationX_Error) { TYPE = ELogType.Error });
                                    r_ComputeCalibrationX = false;
                                    success_true = false;
                                }
                                else
                                {
                                    // The typical resolving power of the instrument is written
                                    // into the header of each calibrated spectrum before saving.
                                    image.m_header.SetKey("BSS_ITRP", ProcessIdentifier.GetInstrumentTypicalResolvingPower());
                                    if (Params.SaveStepResults)
                                    {
                                        string outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.echelleCalibX, -1, order);
                                        if (!image.Save(outFilename))
                                        {
                                            r_ComputeCalibrationX = false;
                                            success_true = false;
                                        }
                                    }

                                }
                                if (r_ComputeCalibrationX)
                                {
                                    tracer.Info(ERallazoProcessStep.echelleCalibX, String.Format(RallazoStrings.Process_CalibX_eShel_Success, order, basket.Header.Id), LogLevel.Basic, true);
                                }
                                else
                                {
                                    tracer.LogText(new LogItemProcess(ERallazoProcessStep.echelleCalibX, String.Format(RallazoStrings.ProcessStepComputationFailedForOrder, RallazoProcessStepId.UiName(ERallazoProcessStep.echelleCalibX), order, basket.Header.Id.RallazoType.Name())));
                                }
                            }

                            UpdateStatus(order, ERallazoProcessStep.echelleCalibX, basket.Header.Id, r_ComputeCalibrationX);

                            // Any basket failing on this order fails the whole step.
                            if (success_true && (!r_ComputeCalibrationX))
                            {
                                success_true = false;
                            }
                        }
                    }

                    // The polynomial summary is logged once per order, only when the polynomial
                    // was computed.
                    if (can_ComputeAndAll_forEach_Order)
                    {
                        string info = string.Format(RallazoStrings.ProcessStepComputed_CalibrationResult, new object[]{order, detected_order_result_target.RMS.ToString("0.00000"),
                                       RallazoConvert.PolynomialCoefficientsToString(detected_order_result_target.Calibration.Coefficients,4,-1), detected_order_result_target.MinLambda.ToString("0"), detected_order_result_target.MaxLambda.ToString("0") });
                        tracer.Info(ERallazoProcessStep.echelleCalibX, info, LogLevel.Basic);
                    }
                    

                }
            }

       
            return success_true;
        }


        /// <summary>
        /// Correction de la réponse instrumentale, ordre par ordre
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool ProcessResponse(ProcessExecContext context)
        {
            // The response parameters are global (CalibrationIR takes no order), so within one run
            // every order is either neutral or corrected. The first loop only decides whether to
            // log that the correction is off. Only the main object basket is corrected, and each
            // order's spectrum changes in place.
            RallazoLogger tracer = Results.TRACER;
            bool success_true = true;
            bool applyIR_for_any_orders = false;
            for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
            {
                if (context.Order.OrderAll || context.Order.Order == order)
                {
                    if (!ParamsEshel.CalibrationIR().NEUTRAL)
                    {
                        applyIR_for_any_orders = true;
                        break;
                    }
                }
            }

            if (!applyIR_for_any_orders)
            {
                tracer.Info(ERallazoProcessStep.echelleCalibIR, RallazoStrings.ProcessStepComputed_IR_NotActivated);
            }

            RallazoBasket basket = OBSERVATION.Baskets.GetBasket_MainObject();


            List<Int32> lstCorrectedOrders_onlyNeutral = new List<Int32>();
            List<Int32> lstCorrectedOrders = new List<Int32>();
            List<Int32> lstCorrectionNotApplied = new List<Int32>();

            for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
            {
                if (!CanProcessOrder(order, context))
                {
                    continue;
                }

                bool r = true;

                ProcessStepParams_Intensity_Echelle ir_params = ParamsEshel.CalibrationIR();

                if (!ir_params.NEUTRAL)
                {
                    // The response file is read once per order: each order takes its own HDU, or
                    // the main HDU when the file holds a single spectrum.
                    string irfile = ir_params.IMAGENAME;

                    RallazoImageProcess ri;
                    if (!LoadResponse(irfile, order, out ri))
                    {
                        tracer.Error(ERallazoProcessStep.echelleCalibIR, string.Format(RallazoStrings.RallazoObservationProcess_ApplyIR_IRFileLoadError, irfile), false);

                        r = false;
                    }
                    else
                    {
                        // The loaded response is kept per order in InstrumentalResponse before
                        // being applied.
                        ResultsEshel.InstrumentalResponse[order] = ri;
                        tracer.Info(ERallazoProcessStep.echelleCalibIR, RallazoStrings.RallazoCalibrationProcess_ApplyIR, LogLevel.Basic, true);
                        if (!ProcessStep_IR.ApplyIR(ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order], ri))
                            r = false;
                    }

                }

                string outFilename = "";
                // Neutral orders pass through unchanged but are still saved, so the Scale step can
                // reload them.
                if (r && Params.SaveStepResults)
                {
                    outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.echelleCalibIR, -1, order);
                    if (!ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order].Save(outFilename))
                    {
                        tracer.Error(String.Format(RallazoStrings.RallazoObservationProcess_ApplyCalibrationY_Error, outFilename));
                        r = false;
                    }
                }

                if (r)
                {
                    if (ir_params.NEUTRAL)
                    {
                        lstCorrectedOrders_onlyNeutral.Add(order);
                    }
                    else
                    {
                        lstCorrectedOrders.Add(order);
                    }
                }

                UpdateStatus(order, ERallazoProcessStep.echelleCalibIR, basket.Header.Id, r);

                if (!r)
                {
                    lstCorrectionNotApplied.Add(order);
                    success_true = false;
                }
            }

            if (success_true)
            {
                if (applyIR_for_any_orders)
                {
                    // When more orders were neutral than corrected, the neutral list is reported;
                    // otherwise the corrected list.
                    if (lstCorrectedOrders_onlyNeutral.Count > lstCorrectedOrders.Count)
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder(lstCorrectedOrders_onlyNeutral.Count);
                        foreach (Int32 order in lstCorrectedOrders_onlyNeutral)
                        {
                            sb.Append(string.Format(", {0}", order));
                        }

                        // Each entry is prefixed with ", ", so the first two characters are
                        // dropped: orders 30 and 31 give ", 30, 31" and then "30, 31".
                        string strOrders = sb.Length > 2 ? sb.ToString().Substring(2) : "";

                        tracer.Info(ERallazoProcessStep.echelleCalibIR, string.Format(RallazoStrings.ProcessStepComputed_IR_NotActivatedForOrder, strOrders));
                    }
                    else
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder(lstCorrectedOrders.Count);
                        foreach (Int32 order in lstCorrectedOrders)
                        {
                            sb.Append(string.Format(", {0}", order));
                        }

                        string strOrders = sb.Length > 2 ? sb.ToString().Substring(2) : "";

                        tracer.Info(ERallazoProcessStep.echelleCalibIR, string.Format(RallazoStrings.ProcessStepComputed_IR_AppliedForOrder, strOrders));
                    }
                }
            }
            else
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder(lstCorrectionNotApplied.Count);
                foreach (Int32 order in lstCorrectionNotApplied)
                {
                    sb.Append(string.Format(", {0}", order));
                }

                // This branch only runs when some order failed, and each failure adds its order to
                // the list, so the string is long enough for Substring(2).
                string strOrders = sb.ToString().Substring(2);

                tracer.Info(ERallazoProcessStep.echelleCalibIR, string.Format(RallazoStrings.ProcessStepComputed_IR_FailedForOrder, strOrders));
            }
                
            return success_true;
        }


        private bool LoadResponse(string filename, Int32 order, out RallazoImageProcess spectrum)
        {
            // Reads the instrumental response for one order. A file can hold one HDU per order
            // tagged by its ORDER key, or a single spectrum in the main HDU that then serves every
            // order.
            spectrum = new RallazoImageProcess();

            // CheckFileName takes the name by ref, so the name used below may differ from the one
            // passed in.
            if (!RallazoImageLibrary.Instance.CheckFileName(ref filename))
                return false;

            double[] buffer;
            Int32 hdu_number;
            FITS.FitsHeader header;

            if (!FITS.FitsReader.FindHdu(filename, "ORDER", order, out Int32 nhdu, out Int32 first_nhdu))
            {
                if (first_nhdu > 1)
                    return false; //an hdu with order has been found, but not for the correct order

                hdu_number = 1; //assume main hdu
            }
            else
            {
                hdu_number = nhdu;
            }



            if (!FITS.FitsReader.LoadImage_double(filename, hdu_number, out buffer, out header))
            {
                return false;
            }

            // DATA is set before FillFromFits so the spectrum holds the buffer while the header
            // values are copied.
            spectrum.DATA = buffer;
            spectrum.FillFromFits(buffer, header);

            return true;
        }

        public bool ProcessScale(ProcessExecContext context)
        {
            // When scaling is active, finds one coefficient on the main object spectrum and
            // divides every targeted order by it. When inactive, the spectra are saved unchanged.
            RallazoLogger tracer = Results.TRACER;
            bool success_true = true;

            RallazoBasket basket = OBSERVATION.Baskets.GetBasket_MainObject();

            ProcessStepParams_Scaling psf = ParamsEshel.Scale();

            // closestOrder stays -1 only when the loop never finds a difference under MaxValue,
            // for instance with an empty order range.
            Int32 closestOrder = -1;
            if (psf.ACTIVE)
            {
                //trouver l'ordre le plus proche de la longueur d'onde souhaitée
                double midWL = (psf.BOUND_HIGH + psf.BOUND_LOW) / 2;

                // Bounds of 6500 and 6600 give a midpoint of 6550; the order whose central
                // wavelength from the primary calibration definition lies nearest to it is chosen.
                double minDifference = double.MaxValue;
                for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
                {
                    //on prend l'ordre primaire de calibration.
                    double newLambda = Math.Abs(ParamsEshel.CalibrationDetection.Primary.OrderCentralLambda_ang(order) - midWL);
                    if (newLambda < minDifference)
                    {
                        closestOrder = order;
                        minDifference = newLambda;
                    }
                }

                if (closestOrder == -1)
                {
                    success_true = false;
                }
                else
                {
                    // The coefficient is stored straight into ResultsEshel.Scale_Coefficient, so
                    // it is computed again in every run, even a single-order one.
                    if (!ProcessStep_Scaling.ComputeCoefficient(ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][closestOrder], psf, tracer, out ResultsEshel.Scale_Coefficient))
                    {
                        success_true = false;
                    }
                    else
                    {
                        tracer.Info(ERallazoProcessStep.Scale, String.Format(RallazoStrings.ProcessStepScale_eShel_Coefficient, ResultsEshel.Scale_Coefficient, closestOrder, psf), LogLevel.Basic, true);
                    }
                }
            }

            for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
            {
                if (CanProcessOrder(order, context))
                {
                    // After a failed coefficient, no order is divided or saved, but each one still
                    // gets a failed status.
                    if (success_true)
                    {
                        if (psf.ACTIVE)
                        {
                            // Div changes the spectrum in place, so the later steps read the
                            // scaled data.
                            ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order].Div(ResultsEshel.Scale_Coefficient);
                        }

                        if (Params.SaveStepResults)
                        {
                            string outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.Scale, -1, order);
                            if (!ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order].Save(outFilename))
                            {
                                tracer.Error(string.Format(RallazoStrings.RallazoObservationProcess_ApplyProcessStep_ErrorSavingFile, "Scale", outFilename));
                                success_true = false;
                            }
                        }
                        if (success_true)
                        {
                            string title = string.Format(RallazoStrings.ProcessStepScale_eShel, order, ResultsEshel.Scale_Coefficient);
                            tracer.Info(ERallazoProcessStep.Scale, title, LogLevel.Basic, true);
                        }
                    }
                    UpdateStatus(order, ERallazoProcessStep.Scale, basket.Header.Id, success_true);
                }

                
            }

            if (success_true)
            {
                if (psf.ACTIVE)
                {
                    tracer.Info(ERallazoProcessStep.Scale, string.Format(RallazoStrings.ProcessStepComputed_Scale, psf.BOUND_LOW.ToString("0"), psf.BOUND_HIGH.ToString("0"), closestOrder, ResultsEshel.Scale_Coefficient.ToString("0.00")));
                }
                else
                {
                    tracer.Info(ERallazoProcessStep.Scale, RallazoStrings.ProcessStepComputed_Scale_NotActivated);
                }
            }

            return success_true;
        }


        public bool ProcessCrop(ProcessExecContext context)
        {
            // Crops the main object spectrum of each targeted order with that order's own crop
            // parameters, in place. An order without crop parameters fails with an error and gets
            // no status update.
            RallazoLogger tracer = Results.TRACER;
            bool success_true = true;

            RallazoBasket basket = OBSERVATION.Baskets.GetBasket_MainObject();



            for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
            {
                if (CanProcessOrder(order, context))
                {
                    if (!ParamsEshel.StepParamsMgr[order].ContainsKey(ERallazoProcessStep.Crop))
                    {
                        success_true = false;
                        tracer.Error(ERallazoProcessStep.Crop, String.Format(RallazoStrings.NoParameterForOrder, order), false);
                    }
                    else
                    {
                        ProcessStepParams_Crop prm = ParamsEshel.Crop(order);
                        bool r = ProcessStep_Crop.Compute(ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order], prm, tracer);
                        if (!r)
                        {
                            success_true = false;
                        }
                        else if (Params.SaveStepResults)
                        {
                            string outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.Crop, -1, order);
                            if (!ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order].Save(outFilename))
                            {
                                tracer.Error(string.Format(RallazoStrings.RallazoObservationProcess_ApplyProcessStep_ErrorSavingFile, "Crop", outFilename));
                                success_true = false;
                            }
                        }

                        // The status follows the crop result alone; a save failure only affects
                        // the step's return value.
                        UpdateStatus(order, ERallazoProcessStep.Crop, basket.Header.Id, r);
                    }
                }

            }

            if (success_true)
            {
                tracer.Info(ERallazoProcessStep.Crop, RallazoStrings.ProcessStepComputed_Crop_ForOrder);
            }

            return success_true;
        }

        public override bool ProcessFinal(ProcessExecContext context)
        {
            // Saves each order's main object spectrum as a final file, walking from Max down to
            // Min. It then zips all final orders. When merging is enabled and every order was
            // processed, it also writes one merged, linearised spectrum.
            RallazoLogger tracer = Results.TRACER;
            bool success_true = true;
            RallazoBasket basket = OBSERVATION.Baskets.GetBasket_MainObject();
            double[] x = null;
            double[] y = null;
            // The merged step is the smallest wavelength step among merged orders, but it starts
            // at 1, so a step above 1 is never used: steps of 0.05 and 0.04 give 0.04.
            double minPixelStep = 1;

            for (Int32 order = ParamsEshel.Orders.Max; order >= ParamsEshel.Orders.Min; order--)
            {
                if (CanProcessOrder(order, context))
                {
                    String outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.echelleFinal, -1, order);

                    tracer.Error(ERallazoProcessStep.Final, String.Format(RallazoStrings.ProcessFinal_SaveSpectrum, order), LogLevel.Basic, true, false);

                    RallazoImageProcess im = ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][order];


                    bool r = im.Save(outFilename);
                    if (!r)
                    {
                        tracer.Error(string.Format(RallazoStrings.RallazoObservationProcess_ApplyProcessStep_ErrorSavingFile, "Final", outFilename));
                        success_true = false;
                    }


                    //et on sauvegarde en FITS, à fusionner avec le fit des 1ères itération
                    if (ParamsEshel.Final.Merge)
                    {
                        tracer.Error(ERallazoProcessStep.Final, String.Format(RallazoStrings.ProcessStep_MergeOrder, order), LogLevel.Basic, true, false);
                        if (im.PixelLambdaStep_Angstrom < minPixelStep)
                        {
                            minPixelStep = im.PixelLambdaStep_Angstrom;
                        }

                        double[] xf = im.GetWavelengthValues();
                        // Clone copies the double array, so merging never changes the order's own
                        // spectrum.
                        double[] yf = (im.DATA.Clone() as double[]);

                        // The first order processed, the highest, seeds the merged arrays; each
                        // lower order is then merged into them.
                        if (x == null)
                        {
                            x = xf;
                            y = yf;
                        }
                        else
                        {
                            double[] xRes;
                            double[] yRes;
                            // A failed merge is logged and that order is left out of the merged
                            // result; the message names order+1 as the previously merged
                            // neighbour.
                            if (!IsisEshel.merge_spectre(x, y, xf, yf, true, out xRes, out yRes, order))
                            {
                                RallazoLogger.LogError(String.Format("Cannot merge order {0} and order {1}.", order, order + 1));
                            }
                            else
                            {
                                x = xRes;
                                y = yRes;
                            }
                        }
                    }

                    // The status follows the save of the per-order file, not the merge.
                    UpdateStatus(order, ERallazoProcessStep.echelleFinal, basket.Header.Id, r);
                }
            }

                // The -1 final name is turned into a generic per-order pattern for the completion
                // message.
                string genOrderFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.echelleFinal, -1, -1);
                genOrderFilename = RallazoProcessStepId.GetGenericOrderFilename(genOrderFilename);
                tracer.Info(ERallazoProcessStep.echelleFinal, String.Format(RallazoStrings.ProcessStepComputed_Final_ForOrder, ParamsEshel.Orders.Min, ParamsEshel.Orders.Max, genOrderFilename));

                // All orders in the range are listed even in a single-order run, so the zip is
                // rebuilt from whatever final files are on disk.
                List<Int32> lstOrders = new List<int>(ParamsEshel.Orders.Max - ParamsEshel.Orders.Min + 1);
                for (Int32 order = ParamsEshel.Orders.Min; order <= ParamsEshel.Orders.Max; order++)
                {
                    lstOrders.Add(order);
                }

                String outFilenameZip = GetFilename(basket.Header.Id, ERallazoProcessStep.echelleFinal, -1, -1);
                // The extension of the merged name is replaced, so "name.ext" becomes "name.zip"
                // in the same folder.
                outFilenameZip = outFilenameZip.Substring(0, outFilenameZip.LastIndexOf('.')) + ".zip";
                FileInfo fi_1 = new FileInfo(outFilenameZip);
                if (ZipOrders(lstOrders, outFilenameZip, tracer, false))
                {
                    tracer.Info(ERallazoProcessStep.echelleFinal, String.Format(RallazoStrings.ProcessStepComputed_Final_ZipCreated, fi_1.Name));
                }

                // Only a run over all orders writes the merged file; a run over one order leaves it
                // as it is.
                if (ParamsEshel.Final.Merge && context.Order.OrderAll)
                {
                    // x[0] rounded up is the first sample: a first wavelength of 6500.3 starts the
                    // grid at 6501, spaced by pixelLambdaStep.
                    double pixelLambdaStep = minPixelStep;
                    try
                    {
                        RallazoProcessStep_Merge.Linearise(x, y, false, Math.Ceiling(x[0]), pixelLambdaStep, out x, out y);
                    }
                    catch (Exception exc)
                    {
                        RallazoLogger.LogError(exc.Message);
                    }
                    RallazoImageProcess im = new RallazoImageProcess() { PixelLambdaStart_Angstrom = x[0], PixelLambdaStep_Angstrom = pixelLambdaStep, DATA = y, Width = y.Length, Height = 1 };

                    // The primary calibration order's spectrum supplies the header values copied
                    // into the merged file.
                    RallazoImageProcess imRef = ResultsEshel.DicBasketOrderSpectrum[basket.Header.Id][ParamsEshel.CalibrationDetection.Primary.Order];
                    FillFitHeader(im, OBSERVATION, imRef);
                    string outFilename = GetFilename(basket.Header.Id, ERallazoProcessStep.echelleFinal, -1, -1);

                    im.Save(outFilename);
                }

            

            return success_true;
        }

        #endregion


        public override ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            // The status is looked up with the step id as the only key, while per-order and
            // per-slot statuses are written with longer key lists.
            List<Object> ids = new List<object>();
            ids.Add(step);

            return ResultsEshel.STATUS_MGR.GetStatus(ids);
        }

        public bool ZipOrders(List<Int32> lst_order, string zip_filename, RallazoLogger tracer, bool use_window)
        {
            // An empty list writes no archive and counts as success.
            if (lst_order.Count == 0) { return true; }

            FileInfo fi_zip = new FileInfo(zip_filename);
            List<ToArchiveItem> list = new List<ToArchiveItem>(lst_order.Count);

            bool are_all_files_present = true;
            foreach (Int32 i in lst_order)
            {
                // Final files are looked up under BasketId.Object1; missing ones are skipped and
                // noted, so the archive holds only the orders present.
                String filename = GetFilename(BasketId.Object1, ERallazoProcessStep.echelleFinal, -1, i);

                if (!System.IO.File.Exists(filename))
                {
                    are_all_files_present = false;
                    continue;
                }

                string outName;
                string ordName;
                // The archived copy gets the date-based two-digit order name, and root_name is
                // written to BSS_ORD so every order file carries the shared root.
                GetBessFilename(i, out outName, out ordName);
                FileInfo fi_out = new FileInfo(outName);

                RallazoImageProcess im = new RallazoImageProcess();
                im.Load(filename, true);
                im.m_header.SetKey("BSS_ORD", ordName);
                // CDELT2, the FITS step along the second axis, is removed from the copy; the
                // first-axis wavelength keys stay.
                im.m_header.RemoveKey("CDELT2");
                im.Save(outName);

                list.Add(new ToArchiveItem(fi_out, fi_out.Name));
            }

            // use_window chooses between a progress window and writing progress to the logger.
            if (use_window)
            {
                Window_progressInfo.ArchivateWindow(fi_zip, list, true);
            }
            else
            {
                Window_progressInfo.ArchivateLogger(fi_zip, list, tracer);
            }

            // The renamed copies are deleted once archived; a failed delete is logged and the
            // remaining files are still handled.
            foreach (ToArchiveItem pf in list)
            {
                try
                {
                    if (pf != null) { pf.Source.File.Delete(); }
                }
                catch (Exception e)
                {
                    tracer.Error("Failed to remove temporary file \"" + pf.Source.File.FullName + "\": " + e.Message);
                }
            }

            if (!are_all_files_present)
            {
                tracer.Warning("Some files are missing, check the created archive", LogLevel.Basic, true);
            }
            // Returns false whenever an order file was missing, even though an archive of the
            // others was written.
            return are_all_files_present;
        }


        /// <summary>
        /// handle xml reading from v5.40, erasing the ircorrection params if found in parsed file
        /// </summary>
        /// <param name="nodeRoot"></param>
        /// <returns></returns>
        public override bool XmlRead(XmlNode nodeRoot)
        {
            // Extra handling only runs after the base read succeeded; a base failure returns false
            // at once.
            if (!base.XmlRead(nodeRoot))
            {
                return false;
            }

            //suppression irCorrection pour la V5
            foreach (Int32 order in ParamsEshel.StepParamsMgr.OrdersStepParams.Keys)
            {
                // The global -1 entry is kept, which is the one GetAllFiles reads; only per-order
                // response entries are dropped. Removal happens in each inner dictionary, so
                // enumerating the outer keys stays valid.
                if (order == -1)
                {
                    continue;
                }

                ProcessStepParamsDictionary ordDic = ParamsEshel.StepParamsMgr.OrdersStepParams[order];
                if (ordDic.ContainsKey(ERallazoProcessStep.echelleCalibIR))
                {
                    ordDic.Remove(ERallazoProcessStep.echelleCalibIR);
                }
            }

            // Files without final parameters get defaults, so ProcessFinal can read
            // ParamsEshel.Final.Merge without a null check.
            if (ParamsEshel.Final == null)
                ParamsEshel.Final = new ProcessStepParams_Final_Echelle();

            return true;
        }
    }
}
