/*
 * Registers one image against a reference image so the two line up, and shrinks a shared crop
 * rectangle by the remaining shift. Apply either passes the image through, aligns it by
 * intercorrelation of detected objects, or copies it for other modes, and can then refine the
 * result with a least-squares step. Statistics of the reference are computed on the first
 * intercorrelation call and kept in the instance fields for later calls.
 */
using MilaVio.Common;
using MilaVio.Common.Log;
using MilaVio.Common.Tools.AuDela;
using MilaVio.Common.Tools.AuDela.tt;
using MilaVio.Common.Units;
using MilaVio.Common.Xml;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Params;
using System;
using System.Threading;
using System.Windows.Forms;

namespace MilaVio.Observation.Process.Registration
{
    public class ProcessStep_Registration
    {
        /// <summary>
        /// Reference statistics and object lists, filled once under a lock and reused by every
        /// later intercorrelation call, whatever p_imgRef those calls pass.
        /// </summary>
        tt_ima_series_stat m_imgRefStats;
        tt_imgobjstats m_imgRefStats2;
        TT_TBL_OBJELIST m_objListRef;
        TT_TBL_PIXELIST m_pixelListRef;

        public bool Apply(RallazoImageProcess p_imgRef, RallazoImageProcess p_img, out RallazoImageProcess p_outImg, RallazoAreaInt p_outCrop, ProcessStepParams_Registration p_params, RallazoLogger p_inTracer)
        {

            // When the step is switched off, the output is the same object as the input, not a
            // copy.
            if (!p_params.Activated)
            {
                p_outImg = p_img;
                return true;
            }

            // Assigns the out value before the paths that return false; it is replaced at the end
            // by an image built from imgAcq.
            p_outImg = new RallazoImageProcess();
            RallazoImageAcq imgAcq = new RallazoImageAcq();

            RallazoImageAcq imgAcqRef = p_imgRef.GetImageAcq();
            RallazoImageAcq imgAcqSrc = p_img.GetImageAcq();

            ERegistrationType regType = p_params.Mode;

            switch (regType)
            {
                case ERegistrationType.Intercorrelation:
                    {
                        bool _lock = false;

                        try
                        {
                            // Locking on a string literal uses the interned instance, so this lock
                            // is shared with every instance of the class in the process.
                            Monitor.Enter("RegIntercoRefStat", ref _lock);
                            if (m_imgRefStats == null)
                            {
                                p_inTracer.LogText(ERallazoProcessStep.registration, "registering reference image : stats");
                                if (!tt_seri4.tt_ima_series_stat_1(imgAcqRef, out m_imgRefStats, out m_imgRefStats2, out m_objListRef, out m_pixelListRef)) { return false; }
                            }
                        }
                        finally
                        {
                            if (_lock) { Monitor.Exit("RegIntercoRefStat"); }
                        }

                        //src stats
                        if (!tt_seri4.tt_ima_series_stat_1(imgAcqSrc, out tt_ima_series_stat imgSrcStats, out tt_imgobjstats imgSrcStats2, out TT_TBL_OBJELIST objListSrc, out TT_TBL_PIXELIST pixelListSrc)) { return false; }

                        //registration
                        if (!tt_seri4.tt_ima_series_register_1(imgAcqRef, m_objListRef, imgAcqSrc, objListSrc, ERegiTrans.TT_REGITRANS_BEFORE, 0, out imgAcq, p_outCrop)) { return false; }
                    }
                    break;
                // Modes other than Intercorrelation keep the source pixels and work on a copy of
                // p_img.
                default: p_outImg = new RallazoImageProcess(p_img); imgAcq = p_outImg.GetImageAcq(); break;
            }

            if (p_params.UseLesserSquare)
            {
                p_inTracer.LogText(ERallazoProcessStep.registration, "registering image : applying less square algorithm");
                if (!tt_seri4.tt_ima_series_registerfine_1(imgAcqRef, imgAcq, out imgAcq, p_inTracer, out double px, out double py, p_params.LesserSquare_DELTA, p_params.LesserSquare_OVERSAMPLING))
                { return false; }

                bool _lock = false;
                try
                {
                    Monitor.Enter("tt_util_regrec", ref _lock);

                    // The refined shift moves one crop edge by its rounded-up value: px = 2.3 adds
                    // 3 to Left, while px = -2.3 gives Ceiling -2 and adds -2 to Right; py is
                    // handled the same way with Bottom and Top.
                    if (px > 0) { p_outCrop.Left += (int)Math.Ceiling(px); }
                    else { p_outCrop.Right += (int)Math.Ceiling(px); }

                    if (py > 0) { p_outCrop.Bottom += (int)Math.Ceiling(py); }
                    else { p_outCrop.Top += (int)Math.Ceiling(py); }
                }
                finally
                {
                    if (_lock) { Monitor.Exit("tt_util_regrec"); }
                }
            }

            p_outImg = new RallazoImageProcess(imgAcq);
            return true;
        }
    }
}
