/*
 * Extracts a one-row spectrum from each image of a basket. ComputeExtractedImage takes the images
 * in order: for Object baskets with background settings, RemoveSky runs on each image before it is
 * added to a stacked image. When the IsisCheck setting is on, it saves that stack and then reloads
 * it from a file in the session folder. ExtractSpectrum then runs on every image or only on the
 * one selected by index, and the status manager is updated after each one. Processing stops at the
 * first failing image, and the combined result is logged and returned.
 */
namespace MilaVio.Observation.Process.Extraction
{
    using MilaVio.Common.Log;
    using MilaVio.Img;
    using MilaVio.Observation.Basket;
    using MilaVio.Observation.Common;
    using MilaVio.Observation.Process.Params;
    using System;
    using System.IO;
    using MilaVio.Common.Tools;
    using MilaVio.Common.Tools.Isis;

    class ProcessStep_Extraction
    {
        #region Static methods

        /// <summary>
        /// Returns false on an empty array, on a failed sky removal, stack save or extraction, and
        /// true otherwise. A negative index extracts every image; index 2 extracts only p_arImg[2].
        /// statusMgr is updated once for each image that is extracted.
        /// </summary>
        public static bool ComputeExtractedImage(RallazoImageProcess[] p_arImg, int index, string observationName, BasketHeader p_header,  ProcessStepParams_Extraction p_inExtractData, RallazoLogger p_inTracer, bool p_inSaveImg, ProcessStatusMgr  statusMgr)
        {
            bool status = true;
            p_inTracer.LogText(Common.ERallazoProcessStep.extraction, string.Format(Resources.Localization.RallazoStrings.RallazoExtractionProcess_Compute, p_header.Name));

            // An empty array returns before any stacking, so stackedImage is non-null in every
            // later step.
            if (p_arImg.Length == 0)
            {
                p_inTracer.Error(Common.ERallazoProcessStep.extraction, string.Format(Resources.Localization.RallazoStrings.ProcessStepCompute_Ko, RallazoEnum<Common.ERallazoProcessStep>.GetEnumName(Common.ERallazoProcessStep.extraction), "no image"));
                return false;
            }

            RallazoImageProcess stackedImage = null;
            // sky class light images
            for (int i = 0; i < p_arImg.Length; i++)
            {
                // The test depends only on the basket header and the parameters, so either every
                // image gets sky removal or none does.
                if (p_header.Id.RallazoType.Value == EnumRallazoImageClass.Object && p_inExtractData.HasBackground)
                {
                    p_inTracer.LogText(Common.ERallazoProcessStep.extraction, string.Format(Resources.Localization.RallazoStrings.RallazoExtractionProcess_RemoveSky, i, p_header.Name));
                    // If sky removal fails, the loop breaks, so the stack only holds the images
                    // before index i.
                    if (!RemoveSky(i, p_arImg[i], p_inExtractData, p_inTracer))
                    {
                        p_inTracer.Error(Common.ERallazoProcessStep.extraction, string.Format(Resources.Localization.RallazoStrings.ProcessStepCompute_Ko, RallazoEnum<Common.ERallazoProcessStep>.GetEnumName(Common.ERallazoProcessStep.extraction), " n°" + i.ToString()));
                        status = false;
                        break;
                    }
                }
                // The first image seeds the stack, and each later image is passed to Add on it.
                if (stackedImage == null)
                {
                    stackedImage = new RallazoImageProcess(p_arImg[i]);
                }
                else
                {
                    stackedImage.Add(p_arImg[i]);
                }
            }
            if (status)
            {
                // Runs only when stacking succeeded; a failed save sets status to false, but the
                // load below still runs.
                if (Config.RallazoConfig.INSTANCE.IsisCheck)
                {
                    // Index -1 asks for the basket-level file of the stacked step rather than a
                    // per-image file.
                    string path = Process.Common.RallazoProcessStep.GetFileInfo(observationName, p_header, Process.Common.ERallazoProcessStep.stacked, -1).FullName;
                    if (!stackedImage.Save(path, true))
                    {
                        RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoExtractionProcess_ComputeExtractedImage_SaveStackedImgError, path), LogLevel.Basic, false);
                        status = false;
                    }
                    // A failed load of "_skyeddddd.fit" only logs a text line and does not change
                    // status.
                    if (!stackedImage.Load(MilaVio.Common.Context.RallazoRunningContext.Instance.ActiveSession.Folder + "\\_skyeddddd.fit", true))
                    {
                        p_inTracer.LogText(Common.ERallazoProcessStep.extraction, "Computing Isis mode require the file \"_skyeddddd.fit\"");
                    }
                }
            }

            // This loop runs whatever the status from stacking, and it passes the same
            // stackedImage to every extraction.
            for (int i = 0; i < p_arImg.Length; i++)
            {
                if (index < 0 || index == i)
                {
                    p_inTracer.LogText(Common.ERallazoProcessStep.extraction, string.Format(Resources.Localization.RallazoStrings.RallazoExtractionProcess_Binning, i, p_header.Name));
                    System.IO.FileInfo fi = Common.RallazoProcessStep.GetFileInfo(observationName, p_header, Common.ERallazoProcessStep.extraction, i);
                    bool r = ExtractSpectrum(p_arImg[i], stackedImage, p_inExtractData, p_inTracer, p_inSaveImg, fi);
                    // A success records the status from the extraction parameters' GetStatus, and
                    // a failure records Ko.
                    statusMgr.Update(Common.ERallazoProcessStep.extraction, p_header.Id, i, r ? (ERallazoStatus)p_inExtractData.GetStatus() : ERallazoStatus.Ko, DateTime.Now, false);

                    if (!r)
                    {
                        p_inTracer.LogText(new LogItemProcess(Common.ERallazoProcessStep.extraction, string.Format(Resources.Localization.RallazoStrings.ProcessStepCompute_Ko, "Extraction", " n°" + i.ToString())) { TYPE = ELogType.Error }, false);
                        status = false;
                        break;
                    }
                }
            }
            
            if (!status)
            {
                p_inTracer.Error(Common.ERallazoProcessStep.extraction, string.Format(Resources.Localization.RallazoStrings.ProcessStepCompute_Ko, RallazoEnum<Common.ERallazoProcessStep>.GetEnumName(Common.ERallazoProcessStep.extraction), ""));
            }
            else
            {
                p_inTracer.LogText(Common.ERallazoProcessStep.extraction, string.Format(Resources.Localization.RallazoStrings.ProcessStepCompute_Ok, RallazoEnum<Common.ERallazoProcessStep>.GetEnumName(Common.ERallazoProcessStep.extraction)));
            }
            return status;
        }

        /// <summary>
        /// Clamps each of the four background bounds to at least 1 before calling l_sky3, so a
        /// bound of 0 or -5 becomes 1. The clamp is written back into p_inExtractData, so later
        /// images and callers see the adjusted values. Any exception is logged and turned into a
        /// false result.
        /// </summary>
        public static bool RemoveSky(int p_index, RallazoImageProcess p_inImg, ProcessStepParams_Extraction p_inExtractData, RallazoLogger p_inTracer)
        {
            try
            {
                if (p_inExtractData.BackgndBottom.Bottom <= 0) { p_inExtractData.BackgndBottom.Bottom = 1; }
                if (p_inExtractData.BackgndBottom.Top <= 0) { p_inExtractData.BackgndBottom.Top = 1; }
                if (p_inExtractData.BackgndTop.Bottom <= 0) { p_inExtractData.BackgndTop.Bottom = 1; }
                if (p_inExtractData.BackgndTop.Top <= 0) { p_inExtractData.BackgndTop.Top = 1; }
                if (!RallazoIsisProcessing.l_sky3(p_inImg, p_inExtractData.BackgndBottom.Bottom
                                                      , p_inExtractData.BackgndBottom.Top
                                                      , p_inExtractData.BackgndTop.Bottom
                                                      , p_inExtractData.BackgndTop.Top))
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoExtractionProcess_RemoveSkyError, e.Message), LogLevel.Basic, false);
                return false;
            }
        }

        /// <summary>
        /// Turns p_img into a single row of Width values taken between the spectrum area bounds,
        /// then saves it to p_fi when p_save is set. Returns false only if l_opt5 fails or the save
        /// fails.
        /// </summary>
        public static bool ExtractSpectrum(RallazoImageProcess p_img, RallazoImageProcess p_imgStack, ProcessStepParams_Extraction p_extractParams, RallazoLogger p_tracer, bool p_save, FileInfo p_fi)
        {
            double[] data = new double[p_img.Width];
            // Flooring the bottom and taking the ceiling of the top widens fractional bounds to
            // whole rows: 10.4 and 20.2 become rows 10 and 21.
            int spectrumAreaBottom = (int)Math.Floor(p_extractParams.SpectrumArea.Bottom);
            int spectrumAreaTop = (int)Math.Ceiling(p_extractParams.SpectrumArea.Top);
            string message;
            // A rejection coefficient above 999 selects l_opt, which does not use the stack. Any
            // lower value selects l_opt5, which uses the stack and the coefficient.
            if (p_extractParams.RejectionCoef > 999d)
            {
                RallazoIsisProcessing.l_opt(p_img, out data, spectrumAreaBottom, spectrumAreaTop, out message);
            }
            else
            {
                if(!RallazoIsisProcessing.l_opt5(p_img, p_imgStack, out data, spectrumAreaBottom, spectrumAreaTop, p_extractParams.RejectionCoef, out message))
                {
                    // The message from l_opt5 is logged before returning false.
                    p_tracer.LogText(Common.ERallazoProcessStep.extraction, message, true); //respnse is sent back even if process failed
                    return false;
                }
            }
            // The image becomes one row high. NAXIS2 is removed so the saved header matches
            // one-dimensional data, and CRVAL1 and CDELT1 are cleared from the header.
            p_img.Height = 1;
            p_img.m_header.RemoveKey("NAXIS2");
            p_img.DATA = data;
            p_img.m_header.RemoveKey("CRVAL1");
            p_img.m_header.RemoveKey("CDELT1");
            if (p_save)
            {
                if (!p_img.Save(p_fi, true))
                {
                    RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoExtractionProcess_ComputeExtractedImage_SaveResultError, p_fi.FullName), LogLevel.Basic, false);
                    return false;
                }
                // With IsisCheck on, the saved file is reloaded and written again with "int.fit"
                // added to its full name, so x.fit also produces x.fitint.fit.
                if (Config.RallazoConfig.INSTANCE.IsisCheck)
                {
                    RallazoImageAcq img;
                    img = new RallazoImageAcq();
                    img.Load(p_fi.FullName, true);
                    img.Save(new FileInfo(p_fi.FullName + "int.fit"), true);
                }
            }
            return true;
        }

        #endregion
    }
}
