/*
 * Divides a profile, first resampled onto the response's X values, by the response Y values,
 * giving one ratio per response point.
 */
namespace MilaVio.Common.Tools.Isis
{
    using System;

    internal class IsisForm1_Process
    {
        public static void ComputeReponse(double[] p_profilY, double[] p_profilX, double[] p_responseY, double[] p_responseX, bool spline, out double[] p_outResult)
        {
            IsisProcessing.SameBase(p_responseX, p_profilY, p_profilX, out p_outResult, spline);
            for (int i = 0; i < p_responseY.Length; i++)
            {
                // Points equal to -32000, zero, or within 0.0001 of zero get a ratio of 1.0;
                // otherwise, for example, 2.0 over a response of 4.0 gives 0.5.
                if ((p_outResult[i] != -32000.0) && ((p_outResult[i] != 0.0) && (Math.Abs(p_outResult[i]) > 0.0001)))
                {
                    p_outResult[i] = p_outResult[i] / p_responseY[i];
                }
                else
                {
                    p_outResult[i] = 1.0;
                }
            }
        }
    }
}
