/*
 * Turns a processing-step value into text and into result file locations, mapping each step to a
 * localized label, a fixed invariant key and a short file-name suffix. The suffix from
 * FileExtension is joined with the observation name, the basket header name and an optional
 * one-based index to build a .fit path inside the active session folder. The two InvariantName
 * overloads map in opposite directions, so a step written out as its key can be read back to the
 * same value. IsUniqueResult picks out the steps whose file path is built with an index.
 */
using System.IO;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Common
{
    /// <summary>
    /// Wraps an ERallazoProcessStep value and maps each step to a localized display name, a stable text
    /// key and a file-name suffix.
    /// </summary>
    internal class RallazoProcessStep : RallazoEnum<ERallazoProcessStep>
    {
        /// <summary>
        /// A default-constructed instance holds unknown, so Name gives the unknown label and the
        /// file suffix is "_U" until a real step is given.
        /// </summary>
        public RallazoProcessStep() : base(ERallazoProcessStep.unknown)
        {
        }

        public RallazoProcessStep(ERallazoProcessStep sourceType) : base(sourceType)
        {
        }

        /// <summary>
        /// Convenience overload for callers that hold only the enum value; it wraps the value and
        /// forwards to the instance GetFileInfo, so both overloads build identical paths.
        /// </summary>
        public static FileInfo GetFileInfo(string ObservationName, BasketHeader p_header, ERallazoProcessStep p_fileType,
            int index = -1)
        {
            return new RallazoProcessStep(p_fileType).GetFileInfo(ObservationName, p_header, index);
        }

        /// <summary>
        /// Builds the path from the session folder each time it is called, so a change of active
        /// session changes the result; the session must be set, since its Folder is read directly.
        /// </summary>
        public FileInfo GetFileInfo(string ObservationName, BasketHeader p_header, int index = -1)
        {
            var txtIndex = "";
            // Any negative index, including the default -1, leaves the index segment out; zero and
            // above are written one-based, so index 0 becomes "_1" and index 4 becomes "_5".
            if (index >= 0)
                txtIndex = "_" + (index + 1);
            // Example: folder Obs, observation "M42", header name "Ha", index 0, step preprocess
            // gives Obs\M42_Ha_1_P.fit, while step global with no index gives Obs\M42_Ha.fit
            // because its suffix is empty; the separator is a hard-coded backslash.
            return new FileInfo(RallazoRunningContext.Instance.ActiveSession.Folder + "\\" + ObservationName +
                                "_" + p_header.Name + txtIndex + FileExtension(Value) + ".fit");
        }

        /// <summary>
        /// True when a step yields a single result file; preprocess, geometry and extraction return
        /// false, which fits callers that pass an index to GetFileInfo for those steps.
        /// </summary>
        public bool IsUniqueResult
        {
            get
            {
                // Only the three listed cases fall through to false; every other value, including
                // unknown and steps added later, counts as unique.
                switch (Value)
                {
                    case ERallazoProcessStep.preprocess:
                    case ERallazoProcessStep.geometry:
                    case ERallazoProcessStep.extraction:
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns the text for the display language from the localized string resources; unlike
        /// InvariantName, the result depends on the current culture and should not be stored or
        /// parsed back.
        /// </summary>
        public override string Name()
        {
            switch (Value)
            {
                case ERallazoProcessStep.calibIR:
                    return RallazoStrings.RallazoProcessStep_IR;
                case ERallazoProcessStep.calibWavelength:
                    return RallazoStrings.RallazoProcessStep_Wavelength;
                case ERallazoProcessStep.extraction:
                    return RallazoStrings.RallazoProcessStep_extracted;
                case ERallazoProcessStep.flat:
                    return RallazoStrings.RallazoProcessStep_flat;
                case ERallazoProcessStep.global:
                    return RallazoStrings.RallazoProcessStep_global;
                case ERallazoProcessStep.master:
                    return RallazoStrings.RallazoProcessStep_master;
                case ERallazoProcessStep.preprocess:
                    return RallazoStrings.RallazoProcessStep_preprocess;
                case ERallazoProcessStep.skyed:
                    return RallazoStrings.RallazoProcessStep_skyed;
                case ERallazoProcessStep.stacked:
                    return RallazoStrings.RallazoProcessStep_stacked;
                case ERallazoProcessStep.geometry:
                    return RallazoStrings.RallazoProcessStep_transformed;
                case ERallazoProcessStep.unknown:
                    return RallazoStrings.RallazoProcessStep_unknown;
                case ERallazoProcessStep.photometry:
                    return RallazoStrings.RallazoProcessStep_photometry;
                case ERallazoProcessStep.polarimetry:
                    return RallazoStrings.RallazoProcessStep_polarimetry;
                case ERallazoProcessStep.Scale:
                    return RallazoStrings.RallazoProcessStep_scale;
                case ERallazoProcessStep.crop:
                    return RallazoStrings.RallazoProcessStep_crop;
                case ERallazoProcessStep.orderDetection:
                    return RallazoStrings.RallazoProcessStep_OrderDetection;
                // Values without a case here get the same label as unknown.
                default:
                    return RallazoStrings.RallazoProcessStep_unknown;
            }
        }

        /// <summary>
        /// Gives the culture-independent key for a step, for storage or lookup; the spelling of
        /// each string must stay fixed, because the string overload below matches these exact keys
        /// to read the value back.
        /// </summary>
        public static string InvariantName(ERallazoProcessStep value)
        {
            switch (value)
            {
                case ERallazoProcessStep.calibIR:
                    return "CorrectionRI";
                case ERallazoProcessStep.calibWavelength:
                    return "CalibrationX";
                case ERallazoProcessStep.extraction:
                    return "Extraction";
                case ERallazoProcessStep.flat:
                    return "Flat";
                case ERallazoProcessStep.global:
                    return "Global";
                case ERallazoProcessStep.master:
                    return "Master";
                case ERallazoProcessStep.preprocess:
                    return "Preprocess";
                case ERallazoProcessStep.skyed:
                    return "Sky";
                case ERallazoProcessStep.stacked:
                    return "Stack";
                case ERallazoProcessStep.geometry:
                    return "Geometry";
                case ERallazoProcessStep.unknown:
                    return "Unknown";
                case ERallazoProcessStep.photometry:
                    return "Photometry";
                case ERallazoProcessStep.polarimetry:
                    return "Polarimetry";
                case ERallazoProcessStep.crop:
                    return "Crop";
                case ERallazoProcessStep.registration:
                    return "Registration";
                case ERallazoProcessStep.colorization:
                    return "Colorization";
                case ERallazoProcessStep.Scale:
                    return "Scale";
                case ERallazoProcessStep.orderDetection:
                    return "OderDetection";
                default:
                    // Values without a case map to "Unknown", which the string overload turns back
                    // into unknown.
                    return "Unknown";
            }
        }

        /// <summary>
        /// Inverse of the overload above: each key it produces maps back to the step it came from,
        /// so a change to a key must be made in both methods.
        /// </summary>
        public static ERallazoProcessStep InvariantName(string value)
        {
            // Matching is exact and case-sensitive, so "flat" or "FLAT" does not match "Flat"; a
            // null string matches no case and reaches default.
            switch (value)
            {
                case "CorrectionRI":
                    return ERallazoProcessStep.calibIR;
                case "CalibrationX":
                    return ERallazoProcessStep.calibWavelength;
                case "Extraction":
                    return ERallazoProcessStep.extraction;
                case "Flat":
                    return ERallazoProcessStep.flat;
                case "Global":
                    return ERallazoProcessStep.global;
                case "Master":
                    return ERallazoProcessStep.master;
                case "Preprocess":
                    return ERallazoProcessStep.preprocess;
                case "Sky":
                    return ERallazoProcessStep.skyed;
                case "Stack":
                    return ERallazoProcessStep.stacked;
                case "Geometry":
                    return ERallazoProcessStep.geometry;
                case "Unknown":
                    return ERallazoProcessStep.unknown;
                case "Photometry":
                    return ERallazoProcessStep.photometry;
                case "Polarimetry":
                    return ERallazoProcessStep.polarimetry;
                case "Crop":
                    return ERallazoProcessStep.crop;
                case "Registration":
                    return ERallazoProcessStep.registration;
                case "Colorization":
                    return ERallazoProcessStep.colorization;
                case "Scale":
                    return ERallazoProcessStep.Scale;
                case "OderDetection":
                    return ERallazoProcessStep.orderDetection;
                default:
                    // Unrecognized, misspelled or null input yields unknown rather than an
                    // exception, so callers cannot tell a bad key from a stored "Unknown".
                    return ERallazoProcessStep.unknown;
            }
        }

        /// <summary>
        /// The suffix goes between the name parts and the ".fit" extension in GetFileInfo; the
        /// suffixes must stay distinct, or two steps would write to the same file.
        /// </summary>
        public static string FileExtension(ERallazoProcessStep value)
        {
            switch (value)
            {
                case ERallazoProcessStep.crop:
                    return "_CROP";
                case ERallazoProcessStep.Scale:
                    return "_N";
                case ERallazoProcessStep.calibIR:
                    return "_R";
                case ERallazoProcessStep.calibWavelength:
                    return "_C";
                case ERallazoProcessStep.extraction:
                    return "_E";
                case ERallazoProcessStep.flat:
                    return "_Mflat";
                case ERallazoProcessStep.global:
                    // The global result carries no suffix, so its file name is just observation,
                    // header name and optional index.
                    return "";
                case ERallazoProcessStep.master:
                    return "_M";
                case ERallazoProcessStep.preprocess:
                    return "_P";
                case ERallazoProcessStep.registration:
                    return "_T";
                case ERallazoProcessStep.skyed:
                    return "_Esky";
                case ERallazoProcessStep.stacked:
                    return "_S";
                case ERallazoProcessStep.geometry:
                    return "_G";
                case ERallazoProcessStep.photometry:
                    return "_Photo";
                case ERallazoProcessStep.polarimetry:
                    return "_Pol";
                case ERallazoProcessStep.colorization:
                    return "_color";
                // unknown shares the default branch, so every value without its own case is
                // written with the "_U" suffix.
                case ERallazoProcessStep.unknown:
                default:
                    return "_U";
            }
        }
    }
}
