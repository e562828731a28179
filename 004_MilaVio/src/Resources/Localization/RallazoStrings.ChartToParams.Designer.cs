namespace MilaVio.Resources.Localization {
    
    
    internal partial class RallazoStrings {
        
        internal static string ChartSpectrumParams_Title {
            get {
                return ResourceManager.GetString("ChartSpectrumParams_Title", resourceCulture);
            }
        }
        
        internal static string ChartSpectrumParams_Units {
            get {
                return ResourceManager.GetString("ChartSpectrumParams_Units", resourceCulture);
            }
        }
        
        internal static string ChartSpectrumParams_Wavelength {
            get {
                return ResourceManager.GetString("ChartSpectrumParams_Wavelength", resourceCulture);
            }
        }
        
        internal static string CheckLog {
            get {
                return ResourceManager.GetString("CheckLog", resourceCulture);
            }
        }
        
        internal static string CleanUpIntermediateFiles {
            get {
                return ResourceManager.GetString("CleanUpIntermediateFiles", resourceCulture);
            }
        }
        
        internal static string Common_IncludeConfigFiles {
            get {
                return ResourceManager.GetString("Common_IncludeConfigFiles", resourceCulture);
            }
        }
        
        internal static string Common_IncludeIntermediateFiles {
            get {
                return ResourceManager.GetString("Common_IncludeIntermediateFiles", resourceCulture);
            }
        }
        
        internal static string Common_SelectFile {
            get {
                return ResourceManager.GetString("Common_SelectFile", resourceCulture);
            }
        }
        
        internal static string CompressingFile {
            get {
                return ResourceManager.GetString("CompressingFile", resourceCulture);
            }
        }
        
        internal static string ComputeBlaze {
            get {
                return ResourceManager.GetString("ComputeBlaze", resourceCulture);
            }
        }
        
        internal static string Config_labelHotPixelNbSigma {
            get {
                return ResourceManager.GetString("Config_labelHotPixelNbSigma", resourceCulture);
            }
        }
        
        internal static string Config_Win_button_context_folder {
            get {
                return ResourceManager.GetString("Config_Win_button_context_folder", resourceCulture);
            }
        }
        
        internal static string Config_Win_button_library_folder {
            get {
                return ResourceManager.GetString("Config_Win_button_library_folder", resourceCulture);
            }
        }
        
        internal static string Config_Win_button_SessionDefaultFolder {
            get {
                return ResourceManager.GetString("Config_Win_button_SessionDefaultFolder", resourceCulture);
            }
        }
        
        internal static string Config_Win_close {
            get {
                return ResourceManager.GetString("Config_Win_close", resourceCulture);
            }
        }
        
        internal static string Config_Win_combo_logLevel_advanced {
            get {
                return ResourceManager.GetString("Config_Win_combo_logLevel_advanced", resourceCulture);
            }
        }
        
        internal static string Config_Win_combo_logLevel_developper {
            get {
                return ResourceManager.GetString("Config_Win_combo_logLevel_developper", resourceCulture);
            }
        }
        
        internal static string Config_Win_combo_logLevel_user {
            get {
                return ResourceManager.GetString("Config_Win_combo_logLevel_user", resourceCulture);
            }
        }
        
        internal static string Config_Win_groupCamera {
            get {
                return ResourceManager.GetString("Config_Win_groupCamera", resourceCulture);
            }
        }
        
        internal static string Config_Win_groupGeneral {
            get {
                return ResourceManager.GetString("Config_Win_groupGeneral", resourceCulture);
            }
        }
        
        internal static string Config_Win_label_Language {
            get {
                return ResourceManager.GetString("Config_Win_label_Language", resourceCulture);
            }
        }
        
        internal static string Config_Win_label_loglevel {
            get {
                return ResourceManager.GetString("Config_Win_label_loglevel", resourceCulture);
            }
        }
        
        internal static string Config_Win_label_template_folder {
            get {
                return ResourceManager.GetString("Config_Win_label_template_folder", resourceCulture);
            }
        }
        
        internal static string Config_Win_logLevel_Basic {
            get {
                return ResourceManager.GetString("Config_Win_logLevel_Basic", resourceCulture);
            }
        }
        
        internal static string Config_Win_logLevel_Expert {
            get {
                return ResourceManager.GetString("Config_Win_logLevel_Expert", resourceCulture);
            }
        }
        
        internal static string Config_Win_Title {
            get {
                return ResourceManager.GetString("Config_Win_Title", resourceCulture);
            }
        }
        
        internal static string Contrast {
            get {
                return ResourceManager.GetString("Contrast", resourceCulture);
            }
        }
        
        internal static string CopyToClipboard {
            get {
                return ResourceManager.GetString("CopyToClipboard", resourceCulture);
            }
        }
        
        internal static string CreateArchive {
            get {
                return ResourceManager.GetString("CreateArchive", resourceCulture);
            }
        }
        
        internal static string CropLibrary_Load {
            get {
                return ResourceManager.GetString("CropLibrary_Load", resourceCulture);
            }
        }
        
        internal static string CropTool_ShowImageFromBasket {
            get {
                return ResourceManager.GetString("CropTool_ShowImageFromBasket", resourceCulture);
            }
        }
        
        internal static string CropTool_Source {
            get {
                return ResourceManager.GetString("CropTool_Source", resourceCulture);
            }
        }
        
        internal static string CropTool_Title {
            get {
                return ResourceManager.GetString("CropTool_Title", resourceCulture);
            }
        }
        
        internal static string CropTool_Values {
            get {
                return ResourceManager.GetString("CropTool_Values", resourceCulture);
            }
        }
        
        internal static string CropValuesRemoveWarning {
            get {
                return ResourceManager.GetString("CropValuesRemoveWarning", resourceCulture);
            }
        }
        
        internal static string Current {
            get {
                return ResourceManager.GetString("Current", resourceCulture);
            }
        }
        
        internal static string CurveSelection {
            get {
                return ResourceManager.GetString("CurveSelection", resourceCulture);
            }
        }
        
        internal static string DblClicToDisplay {
            get {
                return ResourceManager.GetString("DblClicToDisplay", resourceCulture);
            }
        }
        
        internal static string Declinaison_FromString_error {
            get {
                return ResourceManager.GetString("Declinaison_FromString_error", resourceCulture);
            }
        }
        
        internal static string Default {
            get {
                return ResourceManager.GetString("Default", resourceCulture);
            }
        }
        
        internal static string DefaultParameters {
            get {
                return ResourceManager.GetString("DefaultParameters", resourceCulture);
            }
        }
        
        internal static string Degree {
            get {
                return ResourceManager.GetString("Degree", resourceCulture);
            }
        }
        
        internal static string DeleteFileFailure {
            get {
                return ResourceManager.GetString("DeleteFileFailure", resourceCulture);
            }
        }
        
        internal static string DeletingFile {
            get {
                return ResourceManager.GetString("DeletingFile", resourceCulture);
            }
        }
        
        internal static string DeletingFiles {
            get {
                return ResourceManager.GetString("DeletingFiles", resourceCulture);
            }
        }
        
        internal static string DetectedDeviceItem_ReadXmlError {
            get {
                return ResourceManager.GetString("DetectedDeviceItem_ReadXmlError", resourceCulture);
            }
        }
        
        internal static string Device {
            get {
                return ResourceManager.GetString("Device", resourceCulture);
            }
        }
        
        internal static string Device_nullDevice {
            get {
                return ResourceManager.GetString("Device_nullDevice", resourceCulture);
            }
        }
        
        internal static string Device_Reconnect {
            get {
                return ResourceManager.GetString("Device_Reconnect", resourceCulture);
            }
        }
        
        internal static string DeviceCamera_Overview_coolerActivated {
            get {
                return ResourceManager.GetString("DeviceCamera_Overview_coolerActivated", resourceCulture);
            }
        }
        
        internal static string DeviceCamera_Overview_coolerDesactivated {
            get {
                return ResourceManager.GetString("DeviceCamera_Overview_coolerDesactivated", resourceCulture);
            }
        }
        
        internal static string DeviceCamera_Overview_CurrentAngle {
            get {
                return ResourceManager.GetString("DeviceCamera_Overview_CurrentAngle", resourceCulture);
            }
        }
        
        internal static string DeviceCamera_Overview_NoCooler {
            get {
                return ResourceManager.GetString("DeviceCamera_Overview_NoCooler", resourceCulture);
            }
        }
        
        internal static string DeviceCamera_Overview_Nodevice {
            get {
                return ResourceManager.GetString("DeviceCamera_Overview_Nodevice", resourceCulture);
            }
        }
        
        internal static string DeviceCamera_Overview_NoRef {
            get {
                return ResourceManager.GetString("DeviceCamera_Overview_NoRef", resourceCulture);
            }
        }
        
        internal static string DeviceEshelCalibration_LightSource {
            get {
                return ResourceManager.GetString("DeviceEshelCalibration_LightSource", resourceCulture);
            }
        }
        
        internal static string DeviceEshelCalibrator_Overview_Nodevice {
            get {
                return ResourceManager.GetString("DeviceEshelCalibrator_Overview_Nodevice", resourceCulture);
            }
        }
        
        internal static string DeviceRotator_Overview_Connected {
            get {
                return ResourceManager.GetString("DeviceRotator_Overview_Connected", resourceCulture);
            }
        }
        
        internal static string DeviceRotator_Overview_Nodevice {
            get {
                return ResourceManager.GetString("DeviceRotator_Overview_Nodevice", resourceCulture);
            }
        }
        
        internal static string DeviceRotator_Overview_NotConnected {
            get {
                return ResourceManager.GetString("DeviceRotator_Overview_NotConnected", resourceCulture);
            }
        }
        
        internal static string DeviceRotator_Overview_NotHomed {
            get {
                return ResourceManager.GetString("DeviceRotator_Overview_NotHomed", resourceCulture);
            }
        }
        
        internal static string DoubleConvertError {
            get {
                return ResourceManager.GetString("DoubleConvertError", resourceCulture);
            }
        }
        
        internal static string EquatorialCoordinates_ReadXml_error {
            get {
                return ResourceManager.GetString("EquatorialCoordinates_ReadXml_error", resourceCulture);
            }
        }
        
        internal static string EquatorialCoordinates_WriteXml_error {
            get {
                return ResourceManager.GetString("EquatorialCoordinates_WriteXml_error", resourceCulture);
            }
        }
        
        internal static string Error_With_Info {
            get {
                return ResourceManager.GetString("Error_With_Info", resourceCulture);
            }
        }
        
        internal static string eShelCalibration_ConnexionFailure {
            get {
                return ResourceManager.GetString("eShelCalibration_ConnexionFailure", resourceCulture);
            }
        }
        
        internal static string eShelCalibration_ConnexionSuccess {
            get {
                return ResourceManager.GetString("eShelCalibration_ConnexionSuccess", resourceCulture);
            }
        }
        
        internal static string ERallazoImageClass_Calibration {
            get {
                return ResourceManager.GetString("ERallazoImageClass_Calibration", resourceCulture);
            }
        }
        
        internal static string ERallazoImageClass_Dark {
            get {
                return ResourceManager.GetString("ERallazoImageClass_Dark", resourceCulture);
            }
        }
        
        internal static string ERallazoImageClass_Flat {
            get {
                return ResourceManager.GetString("ERallazoImageClass_Flat", resourceCulture);
            }
        }
        
        internal static string ERallazoImageClass_Free {
            get {
                return ResourceManager.GetString("ERallazoImageClass_Free", resourceCulture);
            }
        }
        
        internal static string ERallazoImageClass_Object {
            get {
                return ResourceManager.GetString("ERallazoImageClass_Object", resourceCulture);
            }
        }
        
        internal static string ERallazoImageClass_Offset {
            get {
                return ResourceManager.GetString("ERallazoImageClass_Offset", resourceCulture);
            }
        }
        
        internal static string ERallazoImageClass_Unknown {
            get {
                return ResourceManager.GetString("ERallazoImageClass_Unknown", resourceCulture);
            }
        }
        
        internal static string Experimental {
            get {
                return ResourceManager.GetString("Experimental", resourceCulture);
            }
        }
        
        internal static string ExportImage_UnknownFormat {
            get {
                return ResourceManager.GetString("ExportImage_UnknownFormat", resourceCulture);
            }
        }
        
        internal static string ExportSpectrum_PrivitoSignature {
            get {
                return ResourceManager.GetString("ExportSpectrum_PrivitoSignature", resourceCulture);
            }
        }
        
        internal static string ExportSpectrum_Export {
            get {
                return ResourceManager.GetString("ExportSpectrum_Export", resourceCulture);
            }
        }
        
        internal static string FactoryReset {
            get {
                return ResourceManager.GetString("FactoryReset", resourceCulture);
            }
        }
        
        internal static string FileDeleted {
            get {
                return ResourceManager.GetString("FileDeleted", resourceCulture);
            }
        }
        
        internal static string FileFilter_All {
            get {
                return ResourceManager.GetString("FileFilter_All", resourceCulture);
            }
        }
        
        internal static string FileFilter_Archives {
            get {
                return ResourceManager.GetString("FileFilter_Archives", resourceCulture);
            }
        }
        
        internal static string FileFilter_CSV {
            get {
                return ResourceManager.GetString("FileFilter_CSV", resourceCulture);
            }
        }
        
        internal static string FileFilter_FITS {
            get {
                return ResourceManager.GetString("FileFilter_FITS", resourceCulture);
            }
        }
        
        internal static string FileFilter_ImagesAll {
            get {
                return ResourceManager.GetString("FileFilter_ImagesAll", resourceCulture);
            }
        }
        
        internal static string FileFilter_ImagesFIT_BMP_PNG {
            get {
                return ResourceManager.GetString("FileFilter_ImagesFIT_BMP_PNG", resourceCulture);
            }
        }
        
        internal static string FileFilter_Notes {
            get {
                return ResourceManager.GetString("FileFilter_Notes", resourceCulture);
            }
        }
        
        internal static string FileFilter_Observation {
            get {
                return ResourceManager.GetString("FileFilter_Observation", resourceCulture);
            }
        }
        
        internal static string FileFilter_ODS {
            get {
                return ResourceManager.GetString("FileFilter_ODS", resourceCulture);
            }
        }
        
        internal static string FileFilter_Site {
            get {
                return ResourceManager.GetString("FileFilter_Site", resourceCulture);
            }
        }
        
        internal static string FileFITS_FormatUnknown {
            get {
                return ResourceManager.GetString("FileFITS_FormatUnknown", resourceCulture);
            }
        }
        
        internal static string FileNotExist {
            get {
                return ResourceManager.GetString("FileNotExist", resourceCulture);
            }
        }
        
        internal static string Firmware {
            get {
                return ResourceManager.GetString("Firmware", resourceCulture);
            }
        }
        
        internal static string fitAutoTooltip {
            get {
                return ResourceManager.GetString("fitAutoTooltip", resourceCulture);
            }
        }
        
        internal static string FitCurvePolynomialCoefficients {
            get {
                return ResourceManager.GetString("FitCurvePolynomialCoefficients", resourceCulture);
            }
        }
        
        internal static string FitViewer_HideHeader {
            get {
                return ResourceManager.GetString("FitViewer_HideHeader", resourceCulture);
            }
        }
        
        internal static string FitViewer_ShowHeader {
            get {
                return ResourceManager.GetString("FitViewer_ShowHeader", resourceCulture);
            }
        }
        
        internal static string FlatConstantThreshold {
            get {
                return ResourceManager.GetString("FlatConstantThreshold", resourceCulture);
            }
        }
        
        internal static string FlatConstantThresholdToolTip {
            get {
                return ResourceManager.GetString("FlatConstantThresholdToolTip", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Blaze {
            get {
                return ResourceManager.GetString("FreeDesk_Blaze", resourceCulture);
            }
        }
        
        internal static string FreeDesk_CalibrationX {
            get {
                return ResourceManager.GetString("FreeDesk_CalibrationX", resourceCulture);
            }
        }
        
        internal static string FreeDesk_CMOS {
            get {
                return ResourceManager.GetString("FreeDesk_CMOS", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Colorization {
            get {
                return ResourceManager.GetString("FreeDesk_Colorization", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Crop {
            get {
                return ResourceManager.GetString("FreeDesk_Crop", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Extraction {
            get {
                return ResourceManager.GetString("FreeDesk_Extraction", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Final {
            get {
                return ResourceManager.GetString("FreeDesk_Final", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Final_RawADU {
            get {
                return ResourceManager.GetString("FreeDesk_Final_RawADU", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Geometry {
            get {
                return ResourceManager.GetString("FreeDesk_Geometry", resourceCulture);
            }
        }
        
        internal static string FreeDesk_IR {
            get {
                return ResourceManager.GetString("FreeDesk_IR", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Master {
            get {
                return ResourceManager.GetString("FreeDesk_Master", resourceCulture);
            }
        }
        
        internal static string FreeDesk_PolarimetryPhotometryEdit {
            get {
                return ResourceManager.GetString("FreeDesk_PolarimetryPhotometryEdit", resourceCulture);
            }
        }
        
        internal static string FreeDesk_PreProcess {
            get {
                return ResourceManager.GetString("FreeDesk_PreProcess", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Registration {
            get {
                return ResourceManager.GetString("FreeDesk_Registration", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Result {
            get {
                return ResourceManager.GetString("FreeDesk_Result", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Scale {
            get {
                return ResourceManager.GetString("FreeDesk_Scale", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Separation {
            get {
                return ResourceManager.GetString("FreeDesk_Separation", resourceCulture);
            }
        }
        
        internal static string FreeDesk_SmileCompute {
            get {
                return ResourceManager.GetString("FreeDesk_SmileCompute", resourceCulture);
            }
        }
        
        internal static string FreeDesk_Stack {
            get {
                return ResourceManager.GetString("FreeDesk_Stack", resourceCulture);
            }
        }
        
        internal static string FreeDesk_TiltCompute {
            get {
                return ResourceManager.GetString("FreeDesk_TiltCompute", resourceCulture);
            }
        }
        
        internal static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }
        
        internal static string FullRangeCalibrationProcessFailed {
            get {
                return ResourceManager.GetString("FullRangeCalibrationProcessFailed", resourceCulture);
            }
        }
        
        internal static string Gap {
            get {
                return ResourceManager.GetString("Gap", resourceCulture);
            }
        }
        
        internal static string GenericDevice_Load_error {
            get {
                return ResourceManager.GetString("GenericDevice_Load_error", resourceCulture);
            }
        }
        
        internal static string Global_NotFound {
            get {
                return ResourceManager.GetString("Global_NotFound", resourceCulture);
            }
        }
        
        internal static string High {
            get {
                return ResourceManager.GetString("High", resourceCulture);
            }
        }
        
        internal static string HotPixelDetection {
            get {
                return ResourceManager.GetString("HotPixelDetection", resourceCulture);
            }
        }
        
        internal static string HotPixelsCosmeticFileWriteFailure {
            get {
                return ResourceManager.GetString("HotPixelsCosmeticFileWriteFailure", resourceCulture);
            }
        }
        
        internal static string ImageBaskets {
            get {
                return ResourceManager.GetString("ImageBaskets", resourceCulture);
            }
        }
        
        internal static string ImageFits_notfound {
            get {
                return ResourceManager.GetString("ImageFits_notfound", resourceCulture);
            }
        }
        
        internal static string ImgStatThresholdError {
            get {
                return ResourceManager.GetString("ImgStatThresholdError", resourceCulture);
            }
        }
        
        internal static string INDI_Message_Received {
            get {
                return ResourceManager.GetString("INDI_Message_Received", resourceCulture);
            }
        }
        
        internal static string IndiNavigatorConnexionError {
            get {
                return ResourceManager.GetString("IndiNavigatorConnexionError", resourceCulture);
            }
        }
        
        internal static string IntensityParameters_NoCorrection {
            get {
                return ResourceManager.GetString("IntensityParameters_NoCorrection", resourceCulture);
            }
        }
        
        internal static string InvalidSpectrumAreaParameter {
            get {
                return ResourceManager.GetString("InvalidSpectrumAreaParameter", resourceCulture);
            }
        }
        
        internal static string IsisProcessing_l_opt5_InvalidArea {
            get {
                return ResourceManager.GetString("IsisProcessing_l_opt5_InvalidArea", resourceCulture);
            }
        }
        
        internal static string IsisProcessing_l_oriError {
            get {
                return ResourceManager.GetString("IsisProcessing_l_oriError", resourceCulture);
            }
        }
        
        internal static string IsisProcessing_l_sky3_IncorrectVerticalCoord {
            get {
                return ResourceManager.GetString("IsisProcessing_l_sky3_IncorrectVerticalCoord", resourceCulture);
            }
        }
        
        internal static string IsisProcessing_l_sky3_NotEnoughPixel {
            get {
                return ResourceManager.GetString("IsisProcessing_l_sky3_NotEnoughPixel", resourceCulture);
            }
        }
        
        internal static string LineCalib_DeprecatedFileReset {
            get {
                return ResourceManager.GetString("LineCalib_DeprecatedFileReset", resourceCulture);
            }
        }
        
        internal static string LineCalib_LoadError {
            get {
                return ResourceManager.GetString("LineCalib_LoadError", resourceCulture);
            }
        }
        
        internal static string LineCalib_LoadOk {
            get {
                return ResourceManager.GetString("LineCalib_LoadOk", resourceCulture);
            }
        }
        
        internal static string LineCalib_ReadError {
            get {
                return ResourceManager.GetString("LineCalib_ReadError", resourceCulture);
            }
        }
        
        internal static string LineCalib_SaveError {
            get {
                return ResourceManager.GetString("LineCalib_SaveError", resourceCulture);
            }
        }
        
        internal static string LineCalib_SaveOk {
            get {
                return ResourceManager.GetString("LineCalib_SaveOk", resourceCulture);
            }
        }
        
        internal static string LineHeightThreshold {
            get {
                return ResourceManager.GetString("LineHeightThreshold", resourceCulture);
            }
        }
        
        internal static string LinesAssociation {
            get {
                return ResourceManager.GetString("LinesAssociation", resourceCulture);
            }
        }
        
        internal static string LinesDetection {
            get {
                return ResourceManager.GetString("LinesDetection", resourceCulture);
            }
        }
        
        internal static string LinesEditor_Add {
            get {
                return ResourceManager.GetString("LinesEditor_Add", resourceCulture);
            }
        }
        
        internal static string LinesEditor_ConfirmationDefault {
            get {
                return ResourceManager.GetString("LinesEditor_ConfirmationDefault", resourceCulture);
            }
        }
        
        internal static string LinesEditor_Current {
            get {
                return ResourceManager.GetString("LinesEditor_Current", resourceCulture);
            }
        }
        
        internal static string LinesEditor_Default {
            get {
                return ResourceManager.GetString("LinesEditor_Default", resourceCulture);
            }
        }
        
        internal static string LinesEditor_Export {
            get {
                return ResourceManager.GetString("LinesEditor_Export", resourceCulture);
            }
        }
        
        internal static string LinesEditor_File {
            get {
                return ResourceManager.GetString("LinesEditor_File", resourceCulture);
            }
        }
        
        internal static string LinesEditor_Import {
            get {
                return ResourceManager.GetString("LinesEditor_Import", resourceCulture);
            }
        }
        
        internal static string LinesEditor_Ok {
            get {
                return ResourceManager.GetString("LinesEditor_Ok", resourceCulture);
            }
        }
        
        internal static string LinesEditor_Remove {
            get {
                return ResourceManager.GetString("LinesEditor_Remove", resourceCulture);
            }
        }
        
        internal static string LinesEditor_Reset {
            get {
                return ResourceManager.GetString("LinesEditor_Reset", resourceCulture);
            }
        }
        
        internal static string LinesEditor_Save {
            get {
                return ResourceManager.GetString("LinesEditor_Save", resourceCulture);
            }
        }
        
        internal static string LinesEditor_Title {
            get {
                return ResourceManager.GetString("LinesEditor_Title", resourceCulture);
            }
        }
        
        internal static string LinkedSequence_DiskItem_Load_Error {
            get {
                return ResourceManager.GetString("LinkedSequence_DiskItem_Load_Error", resourceCulture);
            }
        }
        
        internal static string LinkedSequence_DiskItem_Save_Error {
            get {
                return ResourceManager.GetString("LinkedSequence_DiskItem_Save_Error", resourceCulture);
            }
        }
        
        internal static string LoadImageForProcessFailed {
            get {
                return ResourceManager.GetString("LoadImageForProcessFailed", resourceCulture);
            }
        }
        
        internal static string LogCommunications {
            get {
                return ResourceManager.GetString("LogCommunications", resourceCulture);
            }
        }
        
        internal static string Low {
            get {
                return ResourceManager.GetString("Low", resourceCulture);
            }
        }
        
        internal static string Manual {
            get {
                return ResourceManager.GetString("Manual", resourceCulture);
            }
        }
        
        internal static string ManualCalibrationCoefficients {
            get {
                return ResourceManager.GetString("ManualCalibrationCoefficients", resourceCulture);
            }
        }
        
        internal static string MasterProcess_ComputeMasterFlat {
            get {
                return ResourceManager.GetString("MasterProcess_ComputeMasterFlat", resourceCulture);
            }
        }
        
        internal static string MasterProcess_ComputeMasterFlat_errorNoImage {
            get {
                return ResourceManager.GetString("MasterProcess_ComputeMasterFlat_errorNoImage", resourceCulture);
            }
        }
        
        internal static string MasterProcess_ComputeMedian {
            get {
                return ResourceManager.GetString("MasterProcess_ComputeMedian", resourceCulture);
            }
        }
        
        internal static string MasterProcess_FlatBadDark {
            get {
                return ResourceManager.GetString("MasterProcess_FlatBadDark", resourceCulture);
            }
        }
        
        internal static string MasterProcess_FlatNormalization {
            get {
                return ResourceManager.GetString("MasterProcess_FlatNormalization", resourceCulture);
            }
        }
        
        internal static string MasterProcess_Scale {
            get {
                return ResourceManager.GetString("MasterProcess_Scale", resourceCulture);
            }
        }
        
        internal static string MedianFilter {
            get {
                return ResourceManager.GetString("MedianFilter", resourceCulture);
            }
        }
        
        internal static string Menu_AddCurveToViewer {
            get {
                return ResourceManager.GetString("Menu_AddCurveToViewer", resourceCulture);
            }
        }
        
        internal static string Menu_Copy {
            get {
                return ResourceManager.GetString("Menu_Copy", resourceCulture);
            }
        }
        
        internal static string Menu_Paste {
            get {
                return ResourceManager.GetString("Menu_Paste", resourceCulture);
            }
        }
        
        internal static string Menu_Remove {
            get {
                return ResourceManager.GetString("Menu_Remove", resourceCulture);
            }
        }
        
        internal static string Menu_viewHeader {
            get {
                return ResourceManager.GetString("Menu_viewHeader", resourceCulture);
            }
        }
        
        internal static string NewCropLibraryItem {
            get {
                return ResourceManager.GetString("NewCropLibraryItem", resourceCulture);
            }
        }
        
        internal static string NewPolynomial {
            get {
                return ResourceManager.GetString("NewPolynomial", resourceCulture);
            }
        }
        
        internal static string NoParameterForOrder {
            get {
                return ResourceManager.GetString("NoParameterForOrder", resourceCulture);
            }
        }
        
        internal static string Number {
            get {
                return ResourceManager.GetString("Number", resourceCulture);
            }
        }
        
        internal static string ObservationLoad_processIdUnknown {
            get {
                return ResourceManager.GetString("ObservationLoad_processIdUnknown", resourceCulture);
            }
        }
        
        internal static string ObsProcess_DeletingObsoleteFiles {
            get {
                return ResourceManager.GetString("ObsProcess_DeletingObsoleteFiles", resourceCulture);
            }
        }
        
        internal static string ObsProcess_LoadFiles {
            get {
                return ResourceManager.GetString("ObsProcess_LoadFiles", resourceCulture);
            }
        }
        
        internal static string ObsProcess_Start {
            get {
                return ResourceManager.GetString("ObsProcess_Start", resourceCulture);
            }
        }
        
        internal static string ObsProcessTraceMgr_ReadLogFile_Error {
            get {
                return ResourceManager.GetString("ObsProcessTraceMgr_ReadLogFile_Error", resourceCulture);
            }
        }
        
        internal static string ObsProcessTraceMgr_WriteLogFile_Error {
            get {
                return ResourceManager.GetString("ObsProcessTraceMgr_WriteLogFile_Error", resourceCulture);
            }
        }
        
        internal static string OpenInViewer {
            get {
                return ResourceManager.GetString("OpenInViewer", resourceCulture);
            }
        }
        
        internal static string Order_LowerCase {
            get {
                return ResourceManager.GetString("Order_LowerCase", resourceCulture);
            }
        }
        
        internal static string OrderNumber {
            get {
                return ResourceManager.GetString("OrderNumber", resourceCulture);
            }
        }
        
        internal static string OrderParameters {
            get {
                return ResourceManager.GetString("OrderParameters", resourceCulture);
            }
        }
        
        internal static string OrderRange {
            get {
                return ResourceManager.GetString("OrderRange", resourceCulture);
            }
        }
        
        internal static string OrdersDetection {
            get {
                return ResourceManager.GetString("OrdersDetection", resourceCulture);
            }
        }
        
        internal static string OrderSelector_ProcessAllOrder {
            get {
                return ResourceManager.GetString("OrderSelector_ProcessAllOrder", resourceCulture);
            }
        }
        
        internal static string OrdersToProcess {
            get {
                return ResourceManager.GetString("OrdersToProcess", resourceCulture);
            }
        }
        
        internal static string Output_Echelle_Title {
            get {
                return ResourceManager.GetString("Output_Echelle_Title", resourceCulture);
            }
        }
        
        internal static string OverwriteExistingFileQuestion {
            get {
                return ResourceManager.GetString("OverwriteExistingFileQuestion", resourceCulture);
            }
        }
        
        internal static string PageAcquisition_acquisition {
            get {
                return ResourceManager.GetString("PageAcquisition_acquisition", resourceCulture);
            }
        }
        
        internal static string PageAcquisition_button_loadFile {
            get {
                return ResourceManager.GetString("PageAcquisition_button_loadFile", resourceCulture);
            }
        }
        
        internal static string PageAcquisition_button_openFolder {
            get {
                return ResourceManager.GetString("PageAcquisition_button_openFolder", resourceCulture);
            }
        }
        
        internal static string PageAcquisition_button_saveFile {
            get {
                return ResourceManager.GetString("PageAcquisition_button_saveFile", resourceCulture);
            }
        }
        
        internal static string PageAcquisition_OnStartFailed_ExistingFile {
            get {
                return ResourceManager.GetString("PageAcquisition_OnStartFailed_ExistingFile", resourceCulture);
            }
        }
        
        internal static string PageAcquisition_OnStartFailed_ExistingFileTitle {
            get {
                return ResourceManager.GetString("PageAcquisition_OnStartFailed_ExistingFileTitle", resourceCulture);
            }
        }
        
        internal static string PageAcquisition_openFolder_error {
            get {
                return ResourceManager.GetString("PageAcquisition_openFolder_error", resourceCulture);
            }
        }
        
        internal static string PageAcquisition_SaveToFile_LogInfo {
            get {
                return ResourceManager.GetString("PageAcquisition_SaveToFile_LogInfo", resourceCulture);
            }
        }
        
        internal static string PageAcquisition_SaveToFile_OverwriteError {
            get {
                return ResourceManager.GetString("PageAcquisition_SaveToFile_OverwriteError", resourceCulture);
            }
        }
        
        internal static string PageAcquisition_UpdateImgWarning_text {
            get {
                return ResourceManager.GetString("PageAcquisition_UpdateImgWarning_text", resourceCulture);
            }
        }
        
        internal static string Parameters {
            get {
                return ResourceManager.GetString("Parameters", resourceCulture);
            }
        }
        
        internal static string ParamsHotPixelsHeader {
            get {
                return ResourceManager.GetString("ParamsHotPixelsHeader", resourceCulture);
            }
        }
        
        internal static string ParamsHotPixelsNbSigma {
            get {
                return ResourceManager.GetString("ParamsHotPixelsNbSigma", resourceCulture);
            }
        }
        
        internal static string ParamsHotPixelsThreshold {
            get {
                return ResourceManager.GetString("ParamsHotPixelsThreshold", resourceCulture);
            }
        }
    }
}
