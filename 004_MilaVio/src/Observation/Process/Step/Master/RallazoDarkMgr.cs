/*
 * Derives dark-current frames from one stored master dark and master offset by linear exposure
 * scaling. Callers fill DARK and OFFSET, then call ComputeThermal for an offset-free thermal
 * signal as integers, or ComputeDark for a dark that keeps the offset, as doubles. Both methods
 * first run IsValid, which logs a reason and refuses when the sources cannot support the requested
 * exposure. Reset swaps in empty images, which IsValid then reports as missing.
 */
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.Master
{
    /// <summary>
    /// Used to manage the computation of different DARK (science image as a dark or synthetic one) and OFFSET
    /// </summary>
    public class RallazoDarkMgr
    {
        /// <summary>
        /// Masterr offset image
        /// </summary>
        public RallazoImageAcq OFFSET { get; set; }
        /// <summary>
        /// Master dark image
        /// </summary>
        public RallazoImageAcq DARK { get; set; }
        public RallazoDarkMgr()
        {
            Reset();
        }
        /// <summary>
        /// Fresh empty images have zero-length data, which IsValid treats as a missing source dark
        /// or offset.
        /// </summary>
        public void Reset()
        {
            OFFSET = new RallazoImageAcq();
            DARK = new RallazoImageAcq();
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure, each logging why. The
        /// offset is required only when the target exposure differs from the dark's, since only
        /// then is the dark rescaled.
        /// </summary>
        private bool IsValid( int p_targetExposure_ms, RallazoLogger p_tracer )
        {
            bool l_darkIsValid = ( DARK.DATA.Length != 0 );
            bool l_offsetIsValid = ( OFFSET.DATA.Length != 0 );
            bool l_computeDark = ( p_targetExposure_ms != DARK.Exposure_ms );

            if( !l_darkIsValid ) // Unable to compute any thing
            {
                p_tracer.LogText( ERallazoProcessStep.master, string.Format( RallazoStrings.RallazoDarkMgr_CannotCompute, RallazoStrings.RallazoDarkMgr_MissingSourceDark ), true );
                return false;
            }

            if( l_computeDark && !l_offsetIsValid )
            {
                p_tracer.LogText( ERallazoProcessStep.master, string.Format( RallazoStrings.RallazoDarkMgr_CannotCompute, RallazoStrings.RallazoDarkMgr_MissingSourceOffset ), true );
                return false;
            }

            // Rejects a zero or negative dark exposure, which would otherwise become the divisor
            // of the scale factor.
            if( DARK.Exposure_ms <= 0 )
            {
                p_tracer.LogText( ERallazoProcessStep.master, string.Format( RallazoStrings.RallazoDarkMgr_CannotCompute, string.Format( RallazoStrings.RallazoDarkMgr_InvalidExpose, ( DARK.Exposure_ms / 1000.0 ).ToString( "0.0" ) ) ), true );
                return false;
            }

            if( l_computeDark && ( OFFSET.DATA.Length != DARK.DATA.Length ) )
            {
                p_tracer.LogText( ERallazoProcessStep.master, string.Format( RallazoStrings.RallazoDarkMgr_CannotCompute, RallazoStrings.RallazoDarkMgr_SourceLengthDiffers ), true );
                return false;
            }

            // Only scaling down is accepted: a 30 s dark can give a 10 s frame, but a 60 s request
            // is refused. The message shows whole seconds because of the integer division.
            if( DARK.Exposure_ms < p_targetExposure_ms )
            {
                p_tracer.Error( string.Format( RallazoStrings.CannotExtrapoleDark, p_targetExposure_ms / 1000, DARK.Exposure_ms / 1000 ) );
                return false;
            }

            return true;
        }
        /// <summary>
        /// Computes each pixel as (dark - offset) * target / dark exposure, truncated to int, and
        /// stamps the target exposure on the result.
        /// </summary>
        public bool ComputeThermal( int p_thermalExposure_ms,
                                    out RallazoImageAcq p_outThermal,
                                    RallazoLogger p_tracer )
        {
            p_outThermal = new RallazoImageAcq();
            p_tracer.LogText( ERallazoProcessStep.master, string.Format( RallazoStrings.RallazoDarkMgr_ComputeThermal, ( p_thermalExposure_ms / 1000.0 ).ToString( "0.0" ) ), true );
            if( !IsValid( p_thermalExposure_ms, p_tracer ) ) { return false; }
            // The thermal frame always subtracts the offset, even at the dark's own exposure.
            if( OFFSET.DATA.Length != DARK.DATA.Length )
            {
                // IsValid skips the offset checks when the exposures are equal, so they are
                // repeated here, picking the message from whether the offset is empty or only
                // differs in length.
                p_tracer.LogText( ERallazoProcessStep.master, string.Format( RallazoStrings.RallazoDarkMgr_CannotCompute, OFFSET.DATA.Length == 0 ? RallazoStrings.RallazoDarkMgr_MissingSourceOffset : RallazoStrings.RallazoDarkMgr_SourceLengthDiffers ), true );
                return false;
            }

            // Compute Thermal    
            p_outThermal.Init( DARK );
            int[] lThermalData = p_outThermal.DATA;
            int[] lOffsetData = OFFSET.DATA;
            int[] lDarkData = DARK.DATA;

            // Example: a 60000 ms dark and a 30000 ms target give a scale of 0.5, so a pixel of
            // 1100 with an offset of 100 becomes (1100 - 100) * 0.5 = 500. The int cast truncates
            // toward zero, so -3 * 0.5 = -1.5 becomes -1.
            double lScale = ( (double)p_thermalExposure_ms ) / DARK.Exposure_ms;
            int lLen = lThermalData.Length;
            // Walks the indexes from the last one down to 0.
            while( lLen-- > 0 )
            {
                lThermalData[lLen] = (int)( ( lDarkData[lLen] - lOffsetData[lLen] ) * lScale );
            }
            p_outThermal.Exposure_ms = p_thermalExposure_ms;
            p_tracer.LogText( ERallazoProcessStep.master, RallazoStrings.RallazoDarkMgr_ComputeThermal_Ok );
            return true;
        }

        /// <summary>
        /// Unlike ComputeThermal, the result is a double image that keeps the offset: (dark -
        /// offset) * scale + offset.
        /// </summary>
        public bool ComputeDark(int p_desiredExposure_ms,
                                out RallazoImageProcess p_outDark,
                                RallazoLogger p_tracer )
        {
            p_outDark = new RallazoImageProcess();
            p_tracer.Info( ERallazoProcessStep.master, string.Format( RallazoStrings.RallazoDarkMgr_ComputeDark, ( p_desiredExposure_ms / 1000.0 ).ToString( "0.0" ) ), LogLevel.Expert, true, false );
            // Taken before validation. At equal exposure the stored dark is returned unchanged and
            // no offset is needed.
            bool l_dark = ( p_desiredExposure_ms == DARK.Exposure_ms );
            if( !IsValid( p_desiredExposure_ms, p_tracer ) ) { return false; }

            // Compute Dark
            p_outDark.Init( DARK );
            double[] lDarkData = p_outDark.DATA;
            int[] lOffsetData = OFFSET.DATA;
            int[] lDarkSourceData = DARK.DATA;

            if( l_dark ) // already a DARK
            {
                // For the equal-exposure case the out image is rebuilt directly from DARK.
                p_outDark = new RallazoImageProcess( DARK );
                p_tracer.Info( ERallazoProcessStep.master, RallazoStrings.RallazoDarkMgr_ComputeDark_Ok, LogLevel.Expert, true, false );
            }
            else
            {
                // Protects the per-pixel loop from index errors. IsValid already compared the dark
                // and offset lengths; this also covers the length of the Init output.
                if( lDarkData.Length != lOffsetData.Length ||
                    lOffsetData.Length != lDarkSourceData.Length )
                {
                    p_tracer.LogText( ERallazoProcessStep.master, RallazoStrings.RallazoDarkMgr_SourceLengthDiffers );
                    return false;
                }

                double lScale = ( (double)p_desiredExposure_ms ) / DARK.Exposure_ms;
                int lLen = lDarkData.Length;
                while( lLen-- > 0 )
                {
                    // With the numbers above, 1100 and an offset of 100 at scale 0.5 give 1000 *
                    // 0.5 + 100 = 600, kept as a double without truncation.
                    lDarkData[lLen] = ( lDarkSourceData[lLen] - lOffsetData[lLen] ) * lScale + lOffsetData[lLen];
                }
                p_outDark.Exposure_ms = p_desiredExposure_ms;
                p_tracer.Info( ERallazoProcessStep.master, RallazoStrings.RallazoDarkMgr_ComputeDark_Ok, LogLevel.Expert, true, false );
            }
            return true;
        }
    }
}
