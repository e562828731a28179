/*
 * Aligns a target image onto a reference image and returns the aligned image. In intercorrelation
 * mode, object lists of both images feed a registration call; the reference lists are computed
 * once and cached in instance fields, so one instance serves a series against the same reference.
 * The result, or the untouched target in other modes, can then go through a least-squares
 * refinement whose shifts enlarge the caller's crop rectangle.
 */
using MathNet.Numerics.LinearAlgebra.Single;
using MilaVio.Common.Log;
using MilaVio.Common.Tools.AuDela;
using static MilaVio.Common.Tools.AuDela.tt;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using System;

namespace MilaVio.Observation.Process.Step.Registration
{
    /// <summary>
    /// Classe regroupant les méthodes propres à l'étape d'enregistrement / alignement d'une image source
    /// </summary>
    public class ProcessStep_Registration
    {
        /// <summary>
        /// Both lock objects are const string literals, which C# interns, so every instance locks
        /// on the same two objects.
        /// </summary>
        private const string m_lock_imgref = "RegIntercoRefStat";
        private const string m_lock_regrec = "tt_util_regrec";

        /// <summary>
        /// Cached statistics of the reference image, filled on the first intercorrelation call and
        /// reused afterwards; later calls do not re-analyse a different p_imgRef.
        /// </summary>
        private tt_ima_series_stat m_imgRefStats = null;
        private tt_imgobjstats m_imgRefStats2 = null;
        private TT_TBL_OBJELIST m_objListRef = null;
        private TT_TBL_PIXELIST m_pixelListRef;

        /// <summary>
        /// Applique les corrections géométriques sur une image
        /// </summary>
        public bool Apply(
        RallazoImageProcess p_imgRef,
        RallazoImageProcess p_img,
        out RallazoImageProcess p_outImg,
        RallazoAreaInt p_outCrop,
        ProcessStepParams_Registration p_params,
        RallazoLogger p_inTracer)
        {

            if (!p_params.Activated)
            {
                // When the step is deactivated, the caller receives the same object it passed in,
                // not a copy.
                p_outImg = p_img;
                return true;
            }

            // Assigned up front because it is an out parameter, so every later return false leaves
            // the caller with this empty image.
            p_outImg = new RallazoImageProcess();

            RallazoImageAcq imgacq = new RallazoImageAcq();

            RallazoImageAcq imgacq_ref = p_imgRef.GetImageAcq();
            RallazoImageAcq imgacq_tgt = p_img.GetImageAcq();

            ERegistrationType regmode = p_params.Mode;
            switch (regmode)
            {
                case ERegistrationType.Intercorrelation:

                    lock (m_lock_imgref)
                    {
                        // Checked inside the lock so that concurrent Apply calls compute the
                        // reference statistics only once.
                        if (m_imgRefStats == null)
                        {
                            p_inTracer.LogText(ERallazoProcessStep.registration, "registering reference image : stats", false);

                            // fetch or calculate reference stats
                            if (!tt_seri4.tt_ima_series_stat_1(
                                imgacq_ref,
                                out m_imgRefStats,
                                out m_imgRefStats2,
                                out m_objListRef,
                                out m_pixelListRef))
                                return false;
                        }
                    }

                    // target image stats
                    if (!tt_seri4.tt_ima_series_stat_1(
                                imgacq_tgt,
                                out tt_ima_series_stat imgStats,
                                out tt_imgobjstats imgStats2,
                                out TT_TBL_OBJELIST objlist,
                                out TT_TBL_PIXELIST pixlist))
                        return false;

                    // Only the object lists are passed on; apart from the null check on
                    // m_imgRefStats, the statistics outputs are not read again in this method.
                    if (!tt_seri4.tt_ima_series_register_1(imgacq_ref, m_objListRef, imgacq_tgt, objlist,
                    ERegiTrans.TT_REGITRANS_BEFORE, 0.0, out imgacq, p_outCrop))
                    {
                        return false;
                    }
                    break;
                default:
                    // For other modes the target acquisition is carried forward unregistered, so the
                    // image built at the end from imgacq holds the input data.
                    p_outImg = new RallazoImageProcess(p_img);
                    imgacq = imgacq_tgt;
                    break;
            }

            if (p_params.UseLesserSquare)
            {

                p_inTracer.LogText(ERallazoProcessStep.registration, "registering image : applying less square algorithm", false);

                // imgacq is both input and output, so the refinement works on the intercorrelation
                // result or, in other modes, on the unregistered target.
                if (!tt_seri4.tt_ima_series_registerfine_1(imgacq_ref, imgacq, out imgacq, p_inTracer, out double shiftx, out double shifty, p_params.LesserSquare_DELTA, p_params.LesserSquare_OVERSAMPLING))
                { return false; }

                // Serializes the edits of p_outCrop across calls made on any thread.
                lock (m_lock_regrec)
                {
                    // Positive shifts grow Left or Bottom, and all others add to Right or Top. For
                    // example, shiftx 2.3 gives Ceiling 3, so Left += 3; shiftx -1.7 gives Ceiling
                    // -1, so Right += -1; a shift of zero takes the else branch and adds 0.
                    if (shiftx > 0) { p_outCrop.Left += (int)Math.Ceiling(shiftx); } else { p_outCrop.Right += (int)Math.Ceiling(shiftx); }
                    if (shifty > 0) { p_outCrop.Bottom += (int)Math.Ceiling(shifty); } else { p_outCrop.Top += (int)Math.Ceiling(shifty); }
                }
            }

            // Replaces any image assigned earlier, including the one made in the default branch.
            p_outImg = new RallazoImageProcess(imgacq);

            return true;
        }
    }
}
