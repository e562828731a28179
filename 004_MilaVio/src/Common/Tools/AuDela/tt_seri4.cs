/*
 * Measures one image, stores the results as FITS header keys, and aligns images by a shift found
 * from object lists or by direct pixel comparison. tt_ima_series_stat_1 runs global statistics,
 * background, cut levels, contrast and then the object search, writing each result into the header
 * of the same image. tt_ima_series_register_1 picks a transform according to the mode and
 * resamples the second image onto the first one's grid. The two fine-registration methods search a
 * grid of small sub-pixel shifts, score each with LesserSquareResidual and apply the best shift to
 * the second image.
 */
namespace MilaVio.Common.Tools.AuDela
{
    using FITS;
    using MilaVio.Common.Log;
    using MilaVio.Common.Units;
    using MilaVio.Img;
    using System;

    public class tt_seri4
    {
        /// <summary>
        /// Each stage reads what the earlier ones put into stats: the background pass needs the
        /// global values, and the cut levels and object search use the background. If the object
        /// listing fails, the method returns false, but the header keys written up to that point
        /// stay set.
        /// </summary>
        public static bool tt_ima_series_stat_1(RallazoImageAcq p_in, out tt.tt_ima_series_stat stats, out tt.tt_imgobjstats imgObjStats, out tt.TT_TBL_OBJELIST objList, out tt.TT_TBL_PIXELIST pixelList)
        {
            imgObjStats = new tt.tt_imgobjstats();
            double a = 65535.0;
            stats = new tt.tt_ima_series_stat();
            tt_util2.tt_util_statima(p_in, a, out stats);
            FitsKey key = new FitsKey("MEAN", stats.mean, "");
            p_in.m_header.SetKey(key);
            FitsKey key2 = new FitsKey("SIGMA", stats.sigma, "");
            p_in.m_header.SetKey(key2);
            FitsKey key3 = new FitsKey("DATAMAX", stats.maxi, "");
            p_in.m_header.SetKey(key3);
            FitsKey key4 = new FitsKey("DATAMIN", stats.mini, "");
            p_in.m_header.SetKey(key4);
            tt_util2.tt_util_bgk(p_in, stats);
            FitsKey key5 = new FitsKey("BGMEAN", stats.bgmean, "");
            p_in.m_header.SetKey(key5);
            FitsKey key6 = new FitsKey("BGSIGMA", stats.bgsigma, "");
            p_in.m_header.SetKey(key6);
            // SKYLEVEL gets the same value as BGMEAN.
            FitsKey key7 = new FitsKey("SKYLEVEL", stats.bgmean, "");
            p_in.m_header.SetKey(key7);
            double cutp;
            double cutd;
            tt_util2.tt_util_cuts(p_in, stats, out cutp, out cutd, true);
            FitsKey key9 = new FitsKey("MIPS-HI", cutp, "");
            p_in.m_header.SetKey(key9);
            FitsKey key10 = new FitsKey("MIPS-LO", cutd, "");
            p_in.m_header.SetKey(key10);
            tt_util2.tt_util_contrast(p_in, out stats.contrast);
            FitsKey key11 = new FitsKey("CONTRAST", stats.contrast, "");
            p_in.m_header.SetKey(key11);
            tt.tt_imgobjparams param = new tt.tt_imgobjparams
            {
                sigma_bruit = stats.bgsigma
            };
            if (!tt_util2.tt_util_listpixima(p_in, true, stats, param, false, out objList, out pixelList, out imgObjStats))
            {
                return false;
            }
            FitsKey key12 = new FitsKey("NBSTARS", imgObjStats.nbStars, "");
            p_in.m_header.SetKey(key12);
            FitsKey key13 = new FitsKey("FWHM", imgObjStats.fwhm, "");
            p_in.m_header.SetKey(key13);
            FitsKey key14 = new FitsKey("D_FWHM", imgObjStats.fwhm_sigma, "");
            p_in.m_header.SetKey(key14);
            return true;
        }

        public static bool tt_ima_series_register_1(RallazoImageAcq p_in, tt.TT_TBL_OBJELIST p_inObjets, RallazoImageAcq p_tmp1, tt.TT_TBL_OBJELIST p_tmp1Objets, ERegiTrans p_mode, double p_nullValue, out RallazoImageAcq p_out, RallazoAreaInt p_outCrop)
        {
            // Both coefficient sets start with coefficients 0 and 4 at 1 and the rest at 0. That
            // start only lasts where no matcher overwrites it: p_a is an out argument of
            // tt_util_match_translate, which is skipped in NEVER mode.
            p_out = new RallazoImageAcq();
            tt.nttObjetTableData[] p_objIN = p_tmp1Objets.objet;
            tt.nttObjetTableData[] p_objREF = p_inObjets.objet;
            double[] p_a = new double[6];
            double[] p_a2 = new double[6];
            double[] p_j0inv = new double[6];
            int num2 = 0;
            int num5 = 0;
            p_a[0] = 1.0;
            p_a[4] = 1.0;
            p_a[1] = 0.0;
            p_a[2] = 0.0;
            p_a[3] = 0.0;
            p_a[5] = 0.0;
            p_a2[0] = 1.0;
            p_a2[4] = 1.0;
            p_a2[1] = 0.0;
            p_a2[2] = 0.0;
            p_a2[3] = 0.0;
            p_a2[5] = 0.0;
            if ((p_mode == ERegiTrans.TT_REGITRANS_AUTO) || (p_mode == ERegiTrans.TT_REGITRANS_BEFORE))
            {
                // AUTO and BEFORE run the translation match first; num2 receives a count from that
                // match, which BEFORE compares with 2 later.
                if (!tt_util2.tt_util_match_translate(p_tmp1, p_in, p_objIN, p_objREF, out p_a, out num2))
                {
                    return false;
                }
            }
            if (((p_mode == ERegiTrans.TT_REGITRANS_BEFORE) || (p_mode == ERegiTrans.TT_REGITRANS_AFTER)) || (p_mode == ERegiTrans.TT_REGITRANS_NEVER))
            {
                // BEFORE, AFTER and NEVER run tt_util_focas1 into p_a2. num5 receives its count,
                // which is compared with 2 when the transform is chosen.
                if (tt_util3.tt_util_focas1(p_objIN, p_objREF, p_a2, p_j0inv, out num5, 0) != true)
                {
                    return false;
                }
            }
            // AFTER mode passes the object lists to the translation match in the same order
            // as the call above.
            if ((p_mode == ERegiTrans.TT_REGITRANS_AFTER) && (tt_util2.tt_util_match_translate(p_tmp1, p_in, p_objIN, p_objREF, out p_a, out num2) != true))
            {
                return false;
            }
            p_out.Init(p_in);
            bool flag2 = true;
            // flag2 chooses p_a (translation) when true and p_a2 (focas) when false. NEVER always
            // uses p_a2, and AUTO always uses p_a. AFTER uses p_a2 when num5 > 2. BEFORE uses p_a2
            // only when num2 < 2 and num5 > 2. For example, BEFORE with num2 = 1 and num5 = 5
            // takes p_a2, and with num2 = 3 it takes p_a.
            if (p_mode == ERegiTrans.TT_REGITRANS_NEVER)
            {
                flag2 = false;
            }
            else if (p_mode == ERegiTrans.TT_REGITRANS_AFTER)
            {
                if (num5 > 2)
                {
                    flag2 = false;
                }
                else
                {
                    flag2 = true;
                }
            }
            else if (p_mode == ERegiTrans.TT_REGITRANS_BEFORE)
            {
                if ((num2 < 2) && (num5 > 2))
                {
                    flag2 = false;
                }
                else
                {
                    flag2 = true;
                }
            }
            else if (p_mode == ERegiTrans.TT_REGITRANS_AUTO)
            {
                flag2 = true;
            }
            double[] numArray11 = (flag2 == true) ? p_a : p_a2;
            tt.TT_COEFA pCoefa = new tt.TT_COEFA();
            for (int i = 0; i < 6; i++)
            {
                pCoefa.a[i] = numArray11[i];
            }
            double p_normalizeParam = 1.0;
            // p_out was initialised from p_in, so p_tmp1 is resampled onto the reference image's
            // layout. Pixels with no source get p_nullValue, and the result can be limited to
            // p_outCrop.
            tt_util2.tt_util_regima1(p_tmp1, p_out, pCoefa, p_nullValue, p_normalizeParam, p_outCrop);
            return true;
        }

        public static bool tt_ima_series_registerfine_1(RallazoImageAcq p_img1, RallazoImageAcq p_img2, out RallazoImageAcq p_outImg, RallazoLogger p_inTracer, out double trans_x0, out double trans_y0, double p_delta = 1.0, int oversampling = 4)
        {
            trans_x0 = 0.0;
            trans_y0 = 0.0;
            // Both images must have the same size, because LesserSquareResidual compares them at
            // the same flat index.
            if ((p_img1.Width != p_img2.Width) || (p_img1.Height != p_img2.Height))
            {
                p_outImg = new RallazoImageAcq();
                return false;
            }
            RallazoImageAcq p_outImgTranslated = new RallazoImageAcq(p_img1);
            if ((oversampling <= 0) || (p_delta == 0.0))
            {
                p_outImg = new RallazoImageAcq();
                return false;
            }
            double num = 1.0 / oversampling;
            double p_refResidualMinValue = double.MaxValue;
            // Tries every shift from -p_delta/2 to +p_delta/2 on both axes, in steps of
            // 1/oversampling. The zero checks keep 0 and -0 from being scored twice. With p_delta
            // = 1 and oversampling = 4, each axis takes 0, ±0.25 and ±0.5, which gives 25 shifts.
            // A negative p_delta runs no iteration, so the shift stays 0,0.
            for (double i = 0.0; i <= (p_delta / 2.0); i += num)
            {
                for (double j = 0.0; j <= (p_delta / 2.0); j += num)
                {
                    LesserSquareResidual(p_img2, p_img1, ref p_outImgTranslated, p_delta, i, j, ref p_refResidualMinValue, ref trans_x0, ref trans_y0);
                    if (j != 0.0)
                    {
                        LesserSquareResidual(p_img2, p_img1, ref p_outImgTranslated, p_delta, i, -j, ref p_refResidualMinValue, ref trans_x0, ref trans_y0);
                    }
                }
                if (i != 0.0)
                {
                    for (double j = 0.0; j <= (p_delta / 2.0); j += num)
                    {
                        LesserSquareResidual(p_img2, p_img1, ref p_outImgTranslated, p_delta, -i, j, ref p_refResidualMinValue, ref trans_x0, ref trans_y0);
                        if (j != 0.0)
                        {
                            LesserSquareResidual(p_img2, p_img1, ref p_outImgTranslated, p_delta, -i, -j, ref p_refResidualMinValue, ref trans_x0, ref trans_y0);
                        }
                    }
                }
            }
            p_inTracer.Info("Correlation : residumin=" + p_refResidualMinValue.ToString() + "; transX:" + trans_x0.ToString() + "; transY:" + trans_y0.ToString());
            // Only the best shift is kept, and it is applied once more to p_img2 for the output.
            // p_outImgTranslated was only scratch space for the search.
            p_outImg = new RallazoImageAcq(p_img2);
            tt_util2.tt_util_transima1(p_img2, ref p_outImg, trans_x0, trans_y0);
            return true;
        }

        public static void LesserSquareResidual(RallazoImageAcq p_imgToTranslate, RallazoImageAcq p_imgToCompare, ref RallazoImageAcq p_outImgTranslated, double p_delta, double p_transX, double p_transY, ref double p_refResidualMinValue, ref double p_refResMinVal_TransX, ref double p_refResMinVal_TransY)
        {
            // Sums squared differences between the shifted image and the comparison image. It
            // updates the shared minimum and its shift only when the sum is strictly smaller, so
            // on a tie the shift tried earlier wins.
            double num = 0.0;
            double num3;
            // A border of ceil(|p_delta|) pixels is left out on every side, where the shifted
            // image has no source data. With p_delta = 1 on a 100x80 image, columns 1..98 and rows
            // 1..78 are compared.
            int num2 = (int)Math.Ceiling(Math.Abs(p_delta));
            tt_util2.tt_util_transima1(p_imgToTranslate, ref p_outImgTranslated, p_transX, p_transY);
            for (int i = num2; i < (p_imgToTranslate.Width - num2); i++)
            {
                for (int j = num2; j < (p_imgToTranslate.Height - num2); j++)
                {
                    // Pixels are addressed as column i times Height plus row j.
                    int index = (i * p_imgToTranslate.Height) + j;
                    num3 = p_outImgTranslated.DATA[index] - p_imgToCompare.DATA[index];
                    num += num3 * num3;
                    // The sum can only grow, so once it passes the best value so far this shift
                    // cannot win, and the method stops early.
                    if (num > p_refResidualMinValue)
                    {
                        return;
                    }
                }
            }
            if (num < p_refResidualMinValue)
            {
                p_refResidualMinValue = num;
                p_refResMinVal_TransX = p_transX;
                p_refResMinVal_TransY = p_transY;
            }
        }

        public static bool LesserSquareSubArea(RallazoImageAcq p_img1, RallazoImageAcq p_img2, out RallazoImageAcq p_outImg, RallazoLogger p_inTracer, int x0, int y0, int dx, double p_delta = 10.0, int oversampling = 4)
        {
            if ((oversampling <= 0) || (p_delta == 0.0))
            {
                p_outImg = new RallazoImageAcq();
                return false;
            }
            RallazoImageAcq rallazoImg = new RallazoImageAcq();
            // These empty dx by dx images are replaced at once by the GetSubImage results below.
            rallazoImg.Init(dx, dx);
            RallazoImageAcq p_img = new RallazoImageAcq();
            p_img.Init(dx, dx);
            // The window reaches dx pixels on each side of (x0, y0), and Top lies above Bottom by
            // 2*dx. Both images are cut from the same area, so their pixels line up.
            RallazoAreaInt area = new RallazoAreaInt
            {
                Left = x0 - dx,
                Right = x0 + dx,
                Top = y0 + dx,
                Bottom = y0 - dx
            };
            rallazoImg = p_img1.GetSubImage(area);
            p_img = p_img2.GetSubImage(area);
            RallazoImageAcq p_outImgTranslated = new RallazoImageAcq(rallazoImg);
            double num = 1.0 / oversampling;
            double p_refResidualMinValue = double.MaxValue;
            double p_refResMinVal_TransX = 0.0;
            double p_refResMinVal_TransY = 0.0;
            // This uses the same symmetric grid as tt_ima_series_registerfine_1, but here the
            // window from p_img2 is shifted and compared with the window from p_img1. With the
            // defaults p_delta = 10 and oversampling = 4, each axis has 41 steps, giving 1681
            // shifts. The residual also skips a 10-pixel border, so the window must be more than
            // 20 pixels across for any pixel to be compared.
            for (double i = 0.0; i <= (p_delta / 2.0); i += num)
            {
                for (double j = 0.0; j <= (p_delta / 2.0); j += num)
                {
                    LesserSquareResidual(p_img, rallazoImg, ref p_outImgTranslated, p_delta, i, j, ref p_refResidualMinValue, ref p_refResMinVal_TransX, ref p_refResMinVal_TransY);
                    if (j != 0.0)
                    {
                        LesserSquareResidual(p_img, rallazoImg, ref p_outImgTranslated, p_delta, i, -j, ref p_refResidualMinValue, ref p_refResMinVal_TransX, ref p_refResMinVal_TransY);
                    }
                }
                if (i != 0.0)
                {
                    for (double j = 0.0; j <= (p_delta / 2.0); j += num)
                    {
                        LesserSquareResidual(p_img, rallazoImg, ref p_outImgTranslated, p_delta, -i, j, ref p_refResidualMinValue, ref p_refResMinVal_TransX, ref p_refResMinVal_TransY);
                        if (j != 0.0)
                        {
                            LesserSquareResidual(p_img, rallazoImg, ref p_outImgTranslated, p_delta, -i, -j, ref p_refResidualMinValue, ref p_refResMinVal_TransX, ref p_refResMinVal_TransY);
                        }
                    }
                }
            }
            p_inTracer.Info("Correlation : residumin=" + p_refResidualMinValue.ToString() + "; transX:" + p_refResMinVal_TransX.ToString() + "; transY:" + p_refResMinVal_TransY.ToString());
            // The shift found on the small window is applied to the whole of p_img2, not only to
            // the sub-area.
            p_outImg = new RallazoImageAcq(p_img2);
            tt_util2.tt_util_transima1(p_img2, ref p_outImg, p_refResMinVal_TransX, p_refResMinVal_TransY);
            return true;
        }
    }
}
