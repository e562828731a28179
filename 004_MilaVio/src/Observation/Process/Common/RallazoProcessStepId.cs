/*
 * Wraps an ERallazoProcessStep value and turns it into the text the rest of the program needs:
 * localized display names through Name and UiName, fixed invariant names that convert both ways,
 * and the short suffix that marks a step's output file. GetFileInfo combines that suffix with the
 * running session's folder, the observation name, an optional order number, the basket id and a
 * one-based index to produce a .fit path. The two GetGeneric helpers work the other way: they take
 * an existing file name and collapse its numbered part to "X", so that files of a series share one
 * pattern. Apart from the constructors, IsUniqueResult, Name() and the instance GetFileInfo, every
 * member is static, and the class keeps no state beyond the wrapped value.
 */
namespace MilaVio.Observation.Process.Common
{
    using System;
    using MilaVio.Common.Tools;
    using MilaVio.Resources.Localization;
    using MilaVio.Common.Context;
    using System.IO;

    using MilaVio.Observation.Basket;

    /// <summary>
    /// Typed wrapper around one ERallazoProcessStep held by the RallazoEnum base and read through
    /// Value; the instance members all dispatch on that value.
    /// </summary>
    internal class RallazoProcessStepId : RallazoEnum<ERallazoProcessStep>
    {
        #region Constructor
        /// <summary>
        /// The parameterless form starts at unknown, which Name, InvariantName and FileExtension
        /// each handle with their own fallback text.
        /// </summary>
        public RallazoProcessStepId() : base(ERallazoProcessStep.unknown) { }
        public RallazoProcessStepId(ERallazoProcessStep sourceType) : base(sourceType) { }
        #endregion

        #region Properties

        /// <summary>
        /// False only for global, master, geometry and extraction; every other value, unknown
        /// included, reports true. The switch has no other inputs, so a step added to the enum
        /// reports true unless a case is added here.
        /// </summary>
        public bool IsUniqueResult
        {
            get
            {
                switch (this.Value)
                {
                    case ERallazoProcessStep.@global:
                    case ERallazoProcessStep.master:
                    case ERallazoProcessStep.geometry:
                    case ERallazoProcessStep.extraction:
                        return false;
                    default:
                        return true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Replaces the second-to-last underscore token of the bare file name with "X" and drops
        /// any directory. For "C:\run\M42_Object_2_P.fit" the tokens are M42, Object, 2 and P.fit;
        /// the loop copies the first two, then "X_P.fit" is appended, giving "M42_Object_X_P.fit".
        /// With no underscore the result is "X_" plus the whole name; with exactly one, the first
        /// token is lost, so "a_b.fit" becomes "X_b.fit". An empty string comes back unchanged and
        /// null throws on Length.
        /// </summary>
        public static string GetGenericFilename( string filename )
        {
            if ( filename.Length > 0 )
            {
                filename = new FileInfo( filename ).Name;
                var tokens = filename.Split( new[] { '_' } );
                // length is the index of the last token, so the loop stops before index length -
                // 1, which is the token being replaced.
                int length = tokens.Length - 1;
                filename = "";
                for ( int i = 0; i < length - 1; i++ ) filename += tokens[i] + "_";
                filename += "X_" + tokens[length];
            }
            return filename;
        }

        /// <summary>
        /// Works like GetGenericFilename but also removes the second token, which is where
        /// GetFileInfo places the order number. For "M42_3_Object_2_P.fit", tokens[0] is kept,
        /// index 1 is skipped, index 2 is copied, index 3 becomes "X", and the result is
        /// "M42_Object_X_P.fit". With three tokens or fewer, only the first and last survive:
        /// "M42_Object_P.fit" becomes "M42_X_P.fit".
        /// </summary>
        public static string GetGenericOrderFilename( string filename )
        {
            if ( filename.Length > 0 )
            {
                filename = new FileInfo( filename ).Name;
                var tokens = filename.Split( new[] { '_' } );
                int length = tokens.Length - 1;
                filename = tokens[0];
                if ( tokens.Length > 3 )
                {
                    filename += "_";
                    // Starting at 2 is what drops tokens[1]; the upper bound again leaves out the
                    // token that "X" replaces.
                    for ( int i = 2; i < length - 1; i++ ) filename += tokens[i] + "_";
                }
                else
                {
                    filename += "_";
                }
                filename += "X_" + tokens[length];
            }
            return filename;
        }

        /// <summary>
        /// Builds "&lt;session
        /// folder&gt;\[&lt;observation&gt;\]&lt;observation&gt;_[&lt;order&gt;_]&lt;basket&gt;[_&lt;n&gt;]&lt;suffix&gt;.fit"
        /// with Windows "\" separators. For example, with observation "M42", basket Object_2,
        /// index 0, order 3, is_step_file true and the preprocess step, it gives
        /// "&lt;folder&gt;\M42\M42_3_Object_2_1_P.fit".
        /// </summary>
        public static FileInfo GetFileInfo( ERallazoProcessStep step, string observation_name, BasketId basket_id, int index = -1, bool is_step_file = false, int order = -1 )
        {
            // Only exactly -1 means no order; any other value, negative ones included, is printed
            // followed by an underscore.
            var order_str = order.ToString();
            if ( order == -1 ) order_str = "";
            var idx = "";
            // index is zero-based on input but written one-based, so 0 yields "_1"; any negative
            // index adds nothing.
            if ( index >= 0 )
            {
                idx = "_" + ( index + 1 );
            }
            // The folder is read from the running context's current session at call time, so the
            // same arguments give a different path after the session changes. Separators are
            // literal backslashes rather than Path.Combine, and the path is neither checked nor
            // created; FileInfo only wraps it.
            return ( new FileInfo
            (
            String.Format
            (
            "{0}\\{1}{2}_{3}{4}{5}{6}.fit"
            , RallazoRunningContext.Instance.Session.Folder
            , is_step_file ? observation_name + "\\" : ""
            , observation_name
            , order_str.Length > 0 ? String.Format( "{0}_", order_str ) : ""
            , basket_id.ToIdString(), idx
            , RallazoProcessStepId.FileExtension( step )
            )
            ) );
        }

        /// <summary>
        /// Instance shortcut that passes the wrapped Value as the step to the static overload, with
        /// the same defaults.
        /// </summary>
        public FileInfo GetFileInfo( string observation_name, BasketId basket_id, int index = -1, bool is_step_file = false, int order = -1 )
        {
            return ( GetFileInfo( Value, observation_name, basket_id, index, is_step_file, order ) );
        }

        /// <summary>
        /// Builds a temporary wrapper only to reuse the instance override.
        /// </summary>
        public static string Name( ERallazoProcessStep step )
        {
            return ( new RallazoProcessStepId( step ).Name() );
        }
        /// <summary>
        /// Returns the localized resource string for the wrapped step. Some resource names differ
        /// from the step names: geometry reads RallazoProcessStep_transformed, sky reads
        /// RallazoProcessStep_skyed, and ordersSeparation borrows the UC_Process header text. Final
        /// and echelleFinal share one string, and a value with no case falls back to the unknown
        /// text.
        /// </summary>
        public override string Name()
        {
            switch ( Value )
            {
                case ERallazoProcessStep.unknown: return RallazoStrings.RallazoProcessStep_unknown;
                case ERallazoProcessStep.@global: return RallazoStrings.RallazoProcessStep_global;
                case ERallazoProcessStep.flat: return RallazoStrings.RallazoProcessStep_flat;
                case ERallazoProcessStep.master: return RallazoStrings.RallazoProcessStep_master;
                case ERallazoProcessStep.preprocess: return RallazoStrings.RallazoProcessStep_preprocess;
                case ERallazoProcessStep.CMOS: return RallazoStrings.RallazoProcessStep_CMOS;
                case ERallazoProcessStep.registration: return RallazoStrings.RallazoProcessStep_registration;
                case ERallazoProcessStep.colorization: return RallazoStrings.RallazoProcessStep_colorization;
                case ERallazoProcessStep.geometry: return RallazoStrings.RallazoProcessStep_transformed;
                case ERallazoProcessStep.sky: return RallazoStrings.RallazoProcessStep_skyed;
                case ERallazoProcessStep.stack: return RallazoStrings.RallazoProcessStep_stacking;
                case ERallazoProcessStep.extraction: return RallazoStrings.RallazoProcessStep_extraction;
                case ERallazoProcessStep.calibX: return RallazoStrings.RallazoProcessStep_Wavelength;
                case ERallazoProcessStep.calibIR: return RallazoStrings.RallazoProcessStep_IR;
                case ERallazoProcessStep.echelleCalibIR: return RallazoStrings.RallazoProcessStep_eShelCalibIR;
                case ERallazoProcessStep.photometry: return RallazoStrings.RallazoProcessStep_photometry;
                case ERallazoProcessStep.polarimetry: return RallazoStrings.RallazoProcessStep_polarimetry;
                case ERallazoProcessStep.Crop: return RallazoStrings.RallazoProcessStep_crop;
                case ERallazoProcessStep.Scale: return RallazoStrings.RallazoProcessStep_scale;
                case ERallazoProcessStep.ordersDetection: return RallazoStrings.RallazoProcessStep_OrderDetection;
                case ERallazoProcessStep.ordersSeparation: return RallazoStrings.UC_Process_HeaderSeparation;
                case ERallazoProcessStep.geometryEchelle: return RallazoStrings.RallazoProcessStep_GeometryEshel;
                case ERallazoProcessStep.echelleCalibDetection: return RallazoStrings.RallazoProcessStep_eShelCalibDetection;
                case ERallazoProcessStep.echelleCalibX: return RallazoStrings.RallazoProcessStep_eShelCalibX;
                case ERallazoProcessStep.blaze: return RallazoStrings.RallazoProcessStep_blaze;
                case ERallazoProcessStep.Final: return RallazoStrings.RallazoProcessStep_final;
                case ERallazoProcessStep.echelleFinal: return RallazoStrings.RallazoProcessStep_final;
            }
            return ( RallazoStrings.RallazoProcessStep_unknown );
        }

        /// <summary>
        /// Header text for a step, chosen mostly from the UC_Process_Header resources; unknown and
        /// global defer to Name. flat has no case, so it receives the unknown text, as does any
        /// value not listed. Several pairs share a header: geometry and geometryEchelle, calibX and
        /// echelleCalibX, calibIR and echelleCalibIR, and Final and echelleFinal.
        /// </summary>
        public static string UiName( ERallazoProcessStep step )
        {
            switch ( step )
            {
                case ERallazoProcessStep.unknown: return RallazoProcessStepId.Name( step );
                case ERallazoProcessStep.@global: return RallazoProcessStepId.Name( step );
                case ERallazoProcessStep.master: return RallazoStrings.UC_Process_HeaderMasters;
                case ERallazoProcessStep.preprocess: return RallazoStrings.UC_Process_HeaderPreProcess;
                case ERallazoProcessStep.CMOS: return RallazoStrings.UC_Process_HeaderCMOS;
                case ERallazoProcessStep.registration: return RallazoStrings.UC_Process_HeaderRegistration;
                case ERallazoProcessStep.colorization: return RallazoStrings.UC_Process_HeaderColorize;
                case ERallazoProcessStep.geometry: return RallazoStrings.UC_Process_HeaderGeometry;
                case ERallazoProcessStep.ordersSeparation: return RallazoStrings.UC_Process_HeaderSeparation;
                case ERallazoProcessStep.geometryEchelle: return RallazoStrings.UC_Process_HeaderGeometry;
                case ERallazoProcessStep.sky: return RallazoStrings.RallazoProcessStep_skyed;
                case ERallazoProcessStep.stack: return RallazoStrings.UC_Process_HeaderStack;
                case ERallazoProcessStep.extraction: return RallazoStrings.UC_Process_HeaderExtraction;
                case ERallazoProcessStep.calibX: return RallazoStrings.UC_Process_HeaderWavelength;
                case ERallazoProcessStep.calibIR: return RallazoStrings.UC_Process_HeaderRI;
                case ERallazoProcessStep.echelleCalibIR: return RallazoStrings.UC_Process_HeaderRI;
                case ERallazoProcessStep.photometry: return RallazoStrings.UC_Process_HeaderPhotometry;
                case ERallazoProcessStep.polarimetry: return RallazoStrings.UC_Process_HeaderPolarimetry;
                case ERallazoProcessStep.Crop: return RallazoStrings.UC_Process_HeaderCrop;
                case ERallazoProcessStep.Scale: return RallazoStrings.UC_Process_HeaderScale;
                case ERallazoProcessStep.ordersDetection: return RallazoStrings.RallazoProcessStep_OrderDetection;
                case ERallazoProcessStep.echelleCalibDetection: return RallazoStrings.UC_Process_HeaderCalibrationDetection;
                case ERallazoProcessStep.echelleCalibX: return RallazoStrings.UC_Process_HeaderWavelength;
                case ERallazoProcessStep.blaze: return RallazoStrings.RallazoProcessStep_blaze;
                case ERallazoProcessStep.Final: return RallazoStrings.UC_Process_HeaderFinal;
                case ERallazoProcessStep.echelleFinal: return RallazoStrings.UC_Process_HeaderFinal;
            }
            return ( RallazoStrings.RallazoProcessStep_unknown );
        }

        /// <summary>
        /// Fixed, non-localized identifiers, one per listed step, so they do not change with the
        /// interface language. Each output here is accepted by the string overload below and maps
        /// back to the same step, so a value written with this method reads back unchanged.
        /// </summary>
        public static string InvariantName( ERallazoProcessStep value )
        {
            switch ( value )
            {
                case ERallazoProcessStep.calibIR: return "CorrectionIR";
                case ERallazoProcessStep.echelleCalibIR: return "EchelleIntensityCorrection";
                case ERallazoProcessStep.calibX: return "CalibrationX";
                case ERallazoProcessStep.echelleCalibX: return "CalibrationX_Echelle";
                case ERallazoProcessStep.extraction: return "Extraction";
                case ERallazoProcessStep.flat: return "Flat";
                case ERallazoProcessStep.@global: return "Global";
                case ERallazoProcessStep.master: return "Master";
                case ERallazoProcessStep.preprocess: return "Preprocess";
                case ERallazoProcessStep.CMOS: return "CmosCorrection";
                case ERallazoProcessStep.sky: return "Sky";
                case ERallazoProcessStep.stack: return "Stack";
                case ERallazoProcessStep.geometry: return "Geometry";
                case ERallazoProcessStep.unknown: return "Unknown";
                case ERallazoProcessStep.photometry: return "Photometry";
                case ERallazoProcessStep.polarimetry: return "Polarimetry";
                case ERallazoProcessStep.Crop: return "Crop";
                case ERallazoProcessStep.registration: return "Registration";
                case ERallazoProcessStep.colorization: return "Colorization";
                case ERallazoProcessStep.Scale: return "Scale";
                case ERallazoProcessStep.ordersDetection: return "OrdersDetection";
                case ERallazoProcessStep.ordersSeparation: return "OrdersSeparation";
                case ERallazoProcessStep.geometryEchelle: return "EchelleGeometry";
                case ERallazoProcessStep.echelleCalibDetection: return "EchelleCalibrationDetection";
                case ERallazoProcessStep.blaze: return "Blaze";
                case ERallazoProcessStep.Final: return "Final";
                case ERallazoProcessStep.echelleFinal: return "EchelleFinal";
            }
            return ( "Unknown" );
        }

        /// <summary>
        /// Reverse of the overload above, matched with case-sensitive ordinal comparison. Besides
        /// the names that overload produces, it accepts extra spellings: CorrectionRI,
        /// GeometryEshel, eShelCalibDetection, eShelCalibX and EchelleCalibration. It also maps
        /// eShelCalibIR and IntensityCorrection to calibIR. Any unmatched text returns unknown, and
        /// so does null, which matches no case of a string switch.
        /// </summary>
        public static ERallazoProcessStep InvariantName( string value )
        {
            switch ( value )
            {
                case "CmosCorrection": return ( ERallazoProcessStep.CMOS );
                case "CorrectionIR":
                case "CorrectionRI": return ( ERallazoProcessStep.calibIR );
                case "CalibrationX": return ( ERallazoProcessStep.calibX );
                case "Extraction": return ( ERallazoProcessStep.extraction );
                case "Flat": return ( ERallazoProcessStep.flat );
                case "Global": return ( ERallazoProcessStep.@global );
                case "Master": return ( ERallazoProcessStep.master );
                case "Preprocess": return ( ERallazoProcessStep.preprocess );
                case "Sky": return ( ERallazoProcessStep.sky );
                case "Stack": return ( ERallazoProcessStep.stack );
                case "Geometry": return ( ERallazoProcessStep.geometry );
                case "Unknown": return ( ERallazoProcessStep.unknown );
                case "Photometry": return ( ERallazoProcessStep.photometry );
                case "Polarimetry": return ( ERallazoProcessStep.polarimetry );
                case "Crop": return ( ERallazoProcessStep.Crop );
                case "Registration": return ( ERallazoProcessStep.registration );
                case "Colorization": return ( ERallazoProcessStep.colorization );
                case "Scale": return ( ERallazoProcessStep.Scale );
                case "OrdersDetection": return ( ERallazoProcessStep.ordersDetection );
                case "OrdersSeparation": return ( ERallazoProcessStep.ordersSeparation );
                case "GeometryEshel":
                case "EchelleGeometry": return ( ERallazoProcessStep.geometryEchelle );
                case "eShelCalibDetection":
                case "EchelleCalibrationDetection": return ( ERallazoProcessStep.echelleCalibDetection );
                case "eShelCalibX":
                case "CalibrationX_Echelle":
                case "EchelleCalibration": return ( ERallazoProcessStep.echelleCalibX );
                case "eShelCalibIR":
                case "IntensityCorrection": return ( ERallazoProcessStep.calibIR );
                case "EchelleIntensityCorrection": return ( ERallazoProcessStep.echelleCalibIR );
                case "Blaze": return ( ERallazoProcessStep.blaze );
                case "Final": return ( ERallazoProcessStep.Final );
                case "EchelleFinal": return ( ERallazoProcessStep.echelleFinal );
            }
            return ( ERallazoProcessStep.unknown );
        }

        /// <summary>
        /// Suffix that GetFileInfo places between the basket part and ".fit". Some steps share a
        /// suffix, so the file name alone cannot tell them apart: calibIR and echelleCalibIR both
        /// give "_R", calibX and echelleCalibX "_C", geometry and geometryEchelle "_G", and Final
        /// and echelleFinal "_F". global adds nothing, while unknown and any unlisted value give
        /// "_U".
        /// </summary>
        public static string FileExtension( ERallazoProcessStep value )
        {
            switch ( value )
            {
                case ERallazoProcessStep.CMOS: return ( "_CMOS" );
                case ERallazoProcessStep.Crop: return ( "_CROP" );
                case ERallazoProcessStep.Scale: return ( "_N" );
                case ERallazoProcessStep.calibIR: return ( "_R" );
                case ERallazoProcessStep.echelleCalibIR: return ( "_R" );
                case ERallazoProcessStep.echelleCalibDetection: return ( "_CD" );
                case ERallazoProcessStep.calibX: return ( "_C" );
                case ERallazoProcessStep.echelleCalibX: return ( "_C" );
                case ERallazoProcessStep.extraction: return ( "_E" );
                case ERallazoProcessStep.flat: return ( "_Mflat" );
                case ERallazoProcessStep.@global: return ( "" );
                case ERallazoProcessStep.master: return ( "_M" );
                case ERallazoProcessStep.preprocess: return ( "_P" );
                case ERallazoProcessStep.registration: return ( "_T" );
                case ERallazoProcessStep.sky: return ( "_Sky" );
                case ERallazoProcessStep.stack: return ( "_S" );
                case ERallazoProcessStep.geometryEchelle: return ( "_G" );
                case ERallazoProcessStep.geometry: return ( "_G" );
                case ERallazoProcessStep.photometry: return ( "_Photo" );
                case ERallazoProcessStep.polarimetry: return ( "_Pol" );
                case ERallazoProcessStep.colorization: return ( "_color" );
                case ERallazoProcessStep.ordersDetection: return ( "_OD" );
                case ERallazoProcessStep.ordersSeparation: return ( "_OS" );
                case ERallazoProcessStep.blaze: return ( "_B" );
                case ERallazoProcessStep.Final: return ( "_F" );
                case ERallazoProcessStep.echelleFinal: return ( "_F" );
            }
            return ( "_U" );
        }
    }
}
