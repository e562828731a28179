/*
 * Runs the spectrum extraction step for a basket of 2D spectral images and provides the helpers it
 * and the eShel path rely on. ComputeExtractedImage optionally removes sky from each image with
 * RemoveSky and sums them into one stacked image. It can save or reload that stack, then calls
 * ExtractSpectrum per image, passing the stack as the reference for rejection. Each extracted 1D
 * result replaces its source entry in the caller's array. RemoveBackground_eShel,
 * ExtractSpectrum_eShel and GetEchelleBackgroundOrderPosition form a separate path that works per
 * echelle order, using order bounds and vertical positions from order detection.
 */
using System;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Status;
using MilaVio.Resources.Localization;
using MilaVio.Common.Context;

namespace MilaVio.Observation.Process.Step.Extraction
{
    /// <summary>
    /// Gere l'extraction de spectre
    /// </summary>
    internal class ProcessStep_Extraction
    {
        #region METHODS
        /// <summary>
        /// Returns true only if every step that ran succeeded. A negative index extracts all
        /// images; otherwise only the image at that position is extracted, though sky removal and
        /// stacking still cover the whole array. The entries of p_arImg are replaced by their
        /// extracted 1D images, so the caller's array holds results afterwards.
        /// </summary>
        public static bool ComputeExtractedImage(RallazoImageProcess[] p_arImg, int index, ObsProcess process, BasketHeader p_header, ProcessStepParams_Extraction p_inExtractData, RallazoLogger p_inTracer, bool p_inSaveImg, ProcessStatusMgr status_mgr)
        {
            bool computeOk = true;

            //Logging
            p_inTracer.Info(ERallazoProcessStep.extraction, string.Format(RallazoStrings.RallazoExtractionProcess_Compute, p_header.Name));

            // An empty array would leave the stack null and nothing to extract, so the step fails
            // early.
            if (p_arImg.Length == 0)
            {
                p_inTracer.Error(ERallazoProcessStep.extraction, string.Format(RallazoStrings.ProcessStepCompute_Ko, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.extraction), "no image"));
                return false;
            }

            // For ISIS computing mode, we need a temp file, precomputed : the stacking of the bacground removed images.
            RallazoImageProcess rallazoImageProcess = null;
            for (int j = 0; j < p_arImg.Length; j++)
            {
                // Sky removal applies only to Object-class baskets with a background area set. The
                // stack below is always built from whatever state each image is in after this.
                if ((p_header.Id.RallazoType.Value == EnumRallazoImageClass.Object) && p_inExtractData.HasBackground)
                {
                    p_inTracer.Info(ERallazoProcessStep.extraction, string.Format(RallazoStrings.RallazoExtractionProcess_RemoveSky, j, p_header.Name));
                    // On failure the loop breaks, so the stack holds only the earlier images.
                    // computeOk then being false skips both saving and extraction.
                    if (!RemoveSky(j, p_arImg[j], p_inExtractData, p_inTracer))
                    {
                        p_inTracer.Error(ERallazoProcessStep.extraction, string.Format(RallazoStrings.ProcessStepCompute_Ko, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.extraction), " n°" + j.ToString()));
                        computeOk = false;
                        break;
                    }
                }

                // The first image seeds the stack through the constructor and later ones are added
                // to it. The stack is the sum over the images, not an average.
                if (rallazoImageProcess == null)
                {
                    //Create stacking image
                    rallazoImageProcess = new RallazoImageProcess(p_arImg[j]);
                }
                else
                {
                    rallazoImageProcess.Add(p_arImg[j]);
                }
            }

            // Record stacking.
            if ((computeOk) && (p_inExtractData.Record2dSpectrum) && (p_header.Id.RallazoType.Value == EnumRallazoImageClass.Object))
            {
                // The stacked 2D spectrum is written under the filename of the sky step, not the
                // extraction step.
                string filename = process.GetFilename(p_header.Id, ERallazoProcessStep.sky);
                //Save image                
                if (!rallazoImageProcess.Save(filename))
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.RallazoExtractionProcess_ComputeExtractedImage_SaveStackedImgError, filename), LogLevel.Basic, false);
                    computeOk = false;
                }

                //Isis Check
                if (RallazoConfig.INSTANCE.IsisCheck)
                {
                    // In IsisCheck mode the stack is reloaded from a fixed file in the session
                    // folder, replacing the computed sum. If loading fails, only a text message is
                    // logged and computeOk is unchanged.
                    if (!rallazoImageProcess.Load(RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\_skyeddddd.fit", true))
                    {
                        p_inTracer.LogText(ERallazoProcessStep.extraction, "Computing Isis mode require the file \"_skyeddddd.fit\"");
                    }
                }
            }

            if (computeOk)
            {
                //Compute Extraction
                for (int j = 0; j < p_arImg.Length; j++)
                {
                    if (index < 0 || index == j)
                    {
                        bool computeStatus;
                        RallazoImageProcess imageExtract;
                        p_inTracer.Info(ERallazoProcessStep.extraction, string.Format(RallazoStrings.RallazoExtractionProcess_Binning, j, p_header.Name));


                        // The stacked image is passed as the reference that ExtractSpectrum uses
                        // when a rejection coefficient is set.
                        computeStatus = ExtractSpectrum(p_arImg[j], rallazoImageProcess, p_inExtractData, p_inTracer, out imageExtract);

                        if (computeStatus)
                        {
                            ObsProcess.FillFitHeader(imageExtract, process.OBSERVATION, p_arImg[j]);

                            // From here on p_arImg[j] is the 1D result; the 2D source is only
                            // reachable through the header data copied just above.
                            p_arImg[j] = imageExtract;
                            // Saving
                            if (p_inSaveImg)
                            {
                                string destFilename = process.GetFilename(p_header.Id, ERallazoProcessStep.extraction, j);
                                if (!imageExtract.Save(destFilename))
                                {
                                    RallazoLogger.LogError(string.Format(RallazoStrings.RallazoExtractionProcess_ComputeExtractedImage_SaveResultError, destFilename), LogLevel.Basic, false);
                                    // A save failure returns at once, so no status update is made
                                    // for this image and the final error log is skipped.
                                    return false;
                                }
                                if (RallazoConfig.INSTANCE.IsisCheck)
                                {
                                    RallazoImageAcq rallazoImageAcq = new RallazoImageAcq();
                                    rallazoImageAcq.Load(destFilename, true);
                                    // In IsisCheck mode the saved file is reloaded as an
                                    // acquisition image and saved again with "int.fit" appended to
                                    // its name.
                                    rallazoImageAcq.Save(new System.IO.FileInfo(destFilename + "int.fit"), true);
                                }
                            }
                        }

                        // Status positions are 1-based (j + 1). A successful image gets the status
                        // reported by the extraction parameters; a failed one gets Error.
                        status_mgr.Update(ERallazoProcessStep.extraction, p_header.Id, j + 1, (computeStatus ? p_inExtractData.GetStatus() : ERallazoStatus.Error), DateTime.Now, true);
                        if (!computeStatus)
                        {
                            p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.extraction, string.Format(RallazoStrings.ProcessStepCompute_Ko, "Extraction", " n°" + j.ToString())) { TYPE = ELogType.Error }
                            ,false);
                            computeOk = false;
                            break;
                        }
                    }
                }
            }

            if (!computeOk)
            {
                p_inTracer.Error(ERallazoProcessStep.extraction, string.Format(RallazoStrings.ProcessStepCompute_Ko, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.extraction), ""));
            }
            else
            {
                p_inTracer.Info(ERallazoProcessStep.extraction, string.Format(RallazoStrings.ProcessStepComputed_ExtractionBasket, p_header.Id));
            }
            return computeOk;
        }

        /// <summary>
        /// Remove the sky background of an image.
        /// </summary>
        /// <param name="p_index">The index of current image.</param>
        /// <param name="p_inImg">The image to compute.</param>
        /// <param name="p_inExtractData">Extraction parameters.</param>
        /// <param name="p_inTracer">The tracer.</param>
        /// <returns>Operation status.</returns>
        public static bool RemoveSky(int p_index, RallazoImageProcess p_inImg, ProcessStepParams_Extraction p_inExtractData, RallazoLogger p_inTracer)
        {
            try
            {
                // Each background bound at or below zero is forced to 1. The parameters object is
                // changed in place, so the clamped values persist for later images and callers.
                if (p_inExtractData.BackgndBottom.Bottom <= 0)
                {
                    p_inExtractData.BackgndBottom.Bottom = 1;
                }
                if (p_inExtractData.BackgndBottom.Top <= 0)
                {
                    p_inExtractData.BackgndBottom.Top = 1;
                }
                if (p_inExtractData.BackgndTop.Bottom <= 0)
                {
                    p_inExtractData.BackgndTop.Bottom = 1;
                }
                if (p_inExtractData.BackgndTop.Top <= 0)
                {
                    p_inExtractData.BackgndTop.Top = 1;
                }

                // Appel la tache ISIS pour retirer le fond du ciel
                if (!RallazoIsisProcessing.l_sky3(p_inImg, (int)p_inExtractData.BackgndBottom.Bottom, (int)p_inExtractData.BackgndBottom.Top, (int)p_inExtractData.BackgndTop.Bottom, (int)p_inExtractData.BackgndTop.Top))
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the clamping or the ISIS call is logged with its message and
                // reported as a false result instead of propagating.
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoExtractionProcess_RemoveSkyError, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Extraction ordre par ordre
        /// </summary>
        public static bool ExtractSpectrum(RallazoImageProcess spectrum_2d, RallazoImageProcess spectrum_2d_stacked, ProcessStepParams_Extraction p_extractParams, RallazoLogger p_tracer, out RallazoImageProcess spectrum_1d)
        {
            spectrum_1d = null;
            double[] res1 = new double[spectrum_2d.Width];
            // The spectrum area is widened to whole rows: Bottom 10.4 floors to 10 and Top 20.2
            // ceils to 21.
            int iSpectrumAreaY1 = (int)Math.Floor(p_extractParams.SpectrumArea.Bottom);
            int iSpectrumAreaY2 = (int)Math.Ceiling(p_extractParams.SpectrumArea.Top);

            string strRResult;

            // Valeurs par défaut = extraction optimale
            if (p_extractParams.RejectionCoef > 999)
            {
                if (!RallazoIsisProcessing.l_opt(spectrum_2d, out res1, iSpectrumAreaY1, iSpectrumAreaY2, out strRResult))
                {
                    p_tracer.LogText(ERallazoProcessStep.extraction, strRResult, true);
                    return false;
                }
            }
            else
            {
                // Extraction avec rejection des pixels d'OAR (ou celles ayant reçu un rayon cosmique)
                if (!RallazoIsisProcessing.l_opt5(spectrum_2d, spectrum_2d_stacked, out res1, iSpectrumAreaY1, iSpectrumAreaY2, p_extractParams.RejectionCoef, out strRResult))
                {
                    p_tracer.LogText(ERallazoProcessStep.extraction, strRResult, true);
                    return false;
                }
            }

            // The output is a single-row image as wide as the source, and its data is the array
            // filled by the ISIS call.
            spectrum_1d = new RallazoImageProcess();
            spectrum_1d.Init(spectrum_2d.Width, 1);
            spectrum_1d.DATA = res1;

            return true;
        }

        /// <summary>
        /// Background removing. Used in ESHEL.
        /// </summary>
        public static bool RemoveBackground_eShel(RallazoImageProcess image, ProcessStepResults_OrderDetection order, double backgroundY1, double backgroundY2, RallazoLogger tracer)
        {
            if (image == null)
            {
                RallazoLogger.LogError("Cannot remove background while extracting spectrum : image is null");
                return false;
            }

            int ny = image.Height;
            int npix = image.Width;
            double[] tab_in = image.DATA;
            MathLib mathLib = new MathLib();

            // Fit des enveloppes sup. et inf. du profil de fond du ciel, dans l'interordre

            // Haut de CCD
            int topY1 = (int)(ny / 2 - backgroundY1 / 2);
            int topY2 = (int)(ny / 2 + backgroundY2 / 2);
            if (topY1 < 0 || topY2 < 0)
                return false;
            int nXpoints = Math.Abs(order.MaxX - order.MinX + 1);
            double[] xarr_lu_orig_1 = new double[nXpoints];
            double[] points_data = new double[nXpoints];
            double[] sigmaData = new double[nXpoints];

            int nsig = 5;
            double chiSquare;
            double nbpixpost = 0;
            int nbpts_traites = 0;
            // The row mean is taken over columns MinX to MaxX - 1. Adding 1000 to it gives a
            // threshold, so brighter pixels are left out of the envelope fit.
            for (int i = order.MinX; i < order.MaxX; i++)
                nbpixpost += tab_in[topY1 * npix + i];
            nbpixpost /= (order.MaxX - order.MinX);
            nbpts_traites = 0;
            nbpixpost += 1000;                    // rejection des raies du CU
            for (int i = order.MinX; i < order.MaxX; i++)
            {
                if (tab_in[topY1 * npix + i] < nbpixpost)
                {
                    xarr_lu_orig_1[nbpts_traites] = i;
                    points_data[nbpts_traites] = tab_in[topY1 * npix + i];
                    sigmaData[nbpts_traites] = 1;     // poids egaux pour tous les points de fit du fond du ciel
                    nbpts_traites++;
                }
            }
            chiSquare = 0;
            double[] ab_poly_1 = new double[nsig + 1];
            for (int i = 0; i <= nsig; i++)     // initialisation des coefs du pol a 0.0
            {
                ab_poly_1[i] = 0;
            }
            // Only the first nbpts_traites accepted points are fitted. nsig = 5 gives a degree-5
            // polynomial with six coefficients, starting from zero.
            if (!mathLib.fitPoly(nbpts_traites, nsig, xarr_lu_orig_1, points_data, sigmaData, ab_poly_1, ref chiSquare))
                return false;
            // The same point arrays are reused for the second row, and only the new accepted count
            // is passed to the second fit.
            nbpixpost = 0;
            nbpts_traites = 0;
            for (int i = order.MinX; i < order.MaxX; i++)
                nbpixpost += tab_in[topY2 * npix + i];
            nbpixpost /= (order.MaxX - order.MinX);
            nbpixpost += 1000;                    // rejection des raies du CU
            for (int i = order.MinX; i < order.MaxX; i++)
            {
                if (tab_in[topY2 * npix + i] < nbpixpost)
                {
                    xarr_lu_orig_1[nbpts_traites] = i;
                    points_data[nbpts_traites] = tab_in[topY2 * npix + i];
                    sigmaData[nbpts_traites] = 1;     // poids egaux pour tous les points de fit du fond du ciel
                    nbpts_traites++;
                }
            }
            chiSquare = 0;
            double[] ab_poly_2 = new double[nsig + 1];
            for (int i = 0; i <= nsig; i++)     // initialisation des coefs du pol a 0.0
            {
                ab_poly_2[i] = 0;
            }
            if (!mathLib.fitPoly(nbpts_traites, nsig, xarr_lu_orig_1, points_data, sigmaData, ab_poly_2, ref chiSquare))
                return false;

            // calcul du fond du ciel a B-lambda, interordre i
            for (int i = 0; i < npix; i++)
            {
                double enveloppe_sup = 0;
                for (int ic = 0; ic <= nsig; ic++)
                    enveloppe_sup += ab_poly_1[ic] * Math.Pow(i, ic);
                double enveloppe_inf = 0;
                for (int ic = 0; ic <= nsig; ic++)
                    enveloppe_inf += ab_poly_2[ic] * Math.Pow(i, ic);

                // The cast applies to the sum before the division, so the result is integer
                // division. For example, 10.7 + 5.0 gives 15, then 15 / 2 gives 7.
                int fond_ciel = (int) (enveloppe_sup + enveloppe_inf) / 2;
                // soustraction du fond du ciel 
                for (int k = 0; k < ny; k++)
                    tab_in[k * npix + i] -= fond_ciel;
            }
            return true;
        }

        /// <summary>
        /// The extracted band is centred vertically and is wide_y rows tall, rounded down to an
        /// even half-width. For a height of 100 and wide_y = 5, y1 = 48 and y2 = 52. The order's X
        /// bounds are shifted by one before being passed to IsisEshel.
        /// </summary>
        public static bool ExtractSpectrum_eShel(RallazoImageProcess image, int wide_y, ProcessStepResults_OrderDetection order, RallazoLogger tracer, out RallazoImageProcess imageResult)
        {
            int width = image.Width;
            int height = image.Height;
            int[] img_i = image.GetImageAcq().DATA;

            int y1 = height / 2 - wide_y / 2;
            int y2 = height / 2 + wide_y / 2;
            int xmin = order.MinX + 1;
            int xmax = order.MaxX + 1;

            // The result length counts both ends. MinX 100 and MaxX 199 give xmin 101, xmax 200
            // and 100 samples.
            int res_len = xmax - xmin + 1;
            double[,] result = new double[2, res_len];

            // imageResult is created before the ISIS call, so the out value is a non-null but
            // uninitialised image when the call fails.
            imageResult = new RallazoImageProcess();
            if (!IsisEshel.l_opt(img_i, width, height, y1, y2, xmin, xmax, result))
                return false;

            imageResult.Init(res_len, 1);
            for (int i = 0; i < imageResult.Width; i++)
            {
                // Only row 1 of the two-row result buffer is copied into the 1D output.
                imageResult.DATA[i] = result[1, i];
            }
            // The header is rewritten as one-dimensional before the basic keys are copied from the
            // source header.
            imageResult.m_header.SetKey("NAXIS", 1);
            imageResult.m_header.RemoveKey("NAXIS2");
            imageResult.m_header.RemoveKey("BIN2");
            imageResult.CopyHeaderBasics(image.m_header);

            return true;
        }


        /// <summary>
        /// Get y1 and y2 for the four zones (for eshel check background) between orders
        /// </summary>
        /// <param name="order">Order to check</param>
        /// <param name="order_results">Search results</param>
        /// <returns>Operation status.</returns>
        public static bool GetEchelleBackgroundOrderPosition(int order, ProcessStepResults_Orders order_results, out double y1, out double y2)
        {
            // Fails only when both neighbouring orders are missing. With one neighbour, its gap is
            // used for both sides.
            if (!order_results.ContainsKey(order - 1) && !order_results.ContainsKey(order + 1))
            {
                y1 = y2 = 0;
                return false;
            }
            // y1 is the gap to the previous order and y2 the gap to the next. With positions 300,
            // 250 and 210 for order-1, order and order+1, y1 = 50 and y2 = 40. If order-1 is
            // missing, both become 40.
            y1 = order_results.ContainsKey(order - 1) ?
                order_results[order - 1].VerticalPosition_Y - order_results[order].VerticalPosition_Y :
                order_results[order].VerticalPosition_Y - order_results[order + 1].VerticalPosition_Y;

            y2 = order_results.ContainsKey(order + 1) ?
                order_results[order].VerticalPosition_Y - order_results[order + 1].VerticalPosition_Y :
                order_results[order - 1].VerticalPosition_Y - order_results[order].VerticalPosition_Y;
            return true;
        }

        #endregion
    }
}
