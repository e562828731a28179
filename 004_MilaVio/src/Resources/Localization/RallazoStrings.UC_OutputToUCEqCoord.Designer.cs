namespace MilaVio.Resources.Localization {
    internal partial class RallazoStrings {
        
        internal static string UC_Output_eShel_Export_DAT {
            get {
                return ResourceManager.GetString("UC_Output_eShel_Export_DAT", resourceCulture);
            }
        }
        
        internal static string UC_Output_eShel_Export_FITS {
            get {
                return ResourceManager.GetString("UC_Output_eShel_Export_FITS", resourceCulture);
            }
        }
        
        internal static string UC_Output_eShel_ShowGraph {
            get {
                return ResourceManager.GetString("UC_Output_eShel_ShowGraph", resourceCulture);
            }
        }
        
        internal static string UC_Output_eShel_Zoom_H_Less {
            get {
                return ResourceManager.GetString("UC_Output_eShel_Zoom_H_Less", resourceCulture);
            }
        }
        
        internal static string UC_Output_eShel_Zoom_H_Plus {
            get {
                return ResourceManager.GetString("UC_Output_eShel_Zoom_H_Plus", resourceCulture);
            }
        }
        
        internal static string UC_Output_eShel_Zoom_V_Less {
            get {
                return ResourceManager.GetString("UC_Output_eShel_Zoom_V_Less", resourceCulture);
            }
        }
        
        internal static string UC_Output_eShel_Zoom_V_Plus {
            get {
                return ResourceManager.GetString("UC_Output_eShel_Zoom_V_Plus", resourceCulture);
            }
        }
        
        internal static string UC_ParamsCalibDetection_Report {
            get {
                return ResourceManager.GetString("UC_ParamsCalibDetection_Report", resourceCulture);
            }
        }
        
        internal static string UC_PhotometryDataCrownInnerDiam {
            get {
                return ResourceManager.GetString("UC_PhotometryDataCrownInnerDiam", resourceCulture);
            }
        }
        
        internal static string UC_PhotometryDataCrownOuterDiam {
            get {
                return ResourceManager.GetString("UC_PhotometryDataCrownOuterDiam", resourceCulture);
            }
        }
        
        internal static string UC_PhotometryDataObjDiameter {
            get {
                return ResourceManager.GetString("UC_PhotometryDataObjDiameter", resourceCulture);
            }
        }
        
        internal static string UC_PhotomObjParams_header {
            get {
                return ResourceManager.GetString("UC_PhotomObjParams_header", resourceCulture);
            }
        }
        
        internal static string UC_PolPhotometryResults {
            get {
                return ResourceManager.GetString("UC_PolPhotometryResults", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_Basket {
            get {
                return ResourceManager.GetString("UC_PolRes_Basket", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_Mean_A {
            get {
                return ResourceManager.GetString("UC_PolRes_Mean_A", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_Mean_A_Norm {
            get {
                return ResourceManager.GetString("UC_PolRes_Mean_A_Norm", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_Mean_B {
            get {
                return ResourceManager.GetString("UC_PolRes_Mean_B", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_Mean_B_Norm {
            get {
                return ResourceManager.GetString("UC_PolRes_Mean_B_Norm", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_Photometry {
            get {
                return ResourceManager.GetString("UC_PolRes_Photometry", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_Polarization {
            get {
                return ResourceManager.GetString("UC_PolRes_Polarization", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_Rate {
            get {
                return ResourceManager.GetString("UC_PolRes_Rate", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_RMS_A {
            get {
                return ResourceManager.GetString("UC_PolRes_RMS_A", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_RMS_A_Norm {
            get {
                return ResourceManager.GetString("UC_PolRes_RMS_A_Norm", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_RMS_B {
            get {
                return ResourceManager.GetString("UC_PolRes_RMS_B", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_RMS_B_Norm {
            get {
                return ResourceManager.GetString("UC_PolRes_RMS_B_Norm", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_Stockes {
            get {
                return ResourceManager.GetString("UC_PolRes_Stockes", resourceCulture);
            }
        }
        
        internal static string UC_PolRes_Theta {
            get {
                return ResourceManager.GetString("UC_PolRes_Theta", resourceCulture);
            }
        }
        
        internal static string UC_PreProcessComputeError {
            get {
                return ResourceManager.GetString("UC_PreProcessComputeError", resourceCulture);
            }
        }
        
        internal static string UC_Process_buttonProcess {
            get {
                return ResourceManager.GetString("UC_Process_buttonProcess", resourceCulture);
            }
        }
        
        internal static string UC_Process_checkboxSaveIntermediateImages {
            get {
                return ResourceManager.GetString("UC_Process_checkboxSaveIntermediateImages", resourceCulture);
            }
        }
        
        internal static string UC_Process_checkboxSaveTmpImgTooltip {
            get {
                return ResourceManager.GetString("UC_Process_checkboxSaveTmpImgTooltip", resourceCulture);
            }
        }
        
        internal static string UC_Process_ComputeCrop_Failure {
            get {
                return ResourceManager.GetString("UC_Process_ComputeCrop_Failure", resourceCulture);
            }
        }
        
        internal static string UC_Process_ComputeScale_Failure {
            get {
                return ResourceManager.GetString("UC_Process_ComputeScale_Failure", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderCalibrationDetection {
            get {
                return ResourceManager.GetString("UC_Process_HeaderCalibrationDetection", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderCMOS {
            get {
                return ResourceManager.GetString("UC_Process_HeaderCMOS", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderColorize {
            get {
                return ResourceManager.GetString("UC_Process_HeaderColorize", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderCrop {
            get {
                return ResourceManager.GetString("UC_Process_HeaderCrop", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderExtraction {
            get {
                return ResourceManager.GetString("UC_Process_HeaderExtraction", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderFinal {
            get {
                return ResourceManager.GetString("UC_Process_HeaderFinal", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderGeometry {
            get {
                return ResourceManager.GetString("UC_Process_HeaderGeometry", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderMasters {
            get {
                return ResourceManager.GetString("UC_Process_HeaderMasters", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderPhotometry {
            get {
                return ResourceManager.GetString("UC_Process_HeaderPhotometry", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderPolarimetry {
            get {
                return ResourceManager.GetString("UC_Process_HeaderPolarimetry", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderPreProcess {
            get {
                return ResourceManager.GetString("UC_Process_HeaderPreProcess", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderRegistration {
            get {
                return ResourceManager.GetString("UC_Process_HeaderRegistration", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderRI {
            get {
                return ResourceManager.GetString("UC_Process_HeaderRI", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderScale {
            get {
                return ResourceManager.GetString("UC_Process_HeaderScale", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderSeparation {
            get {
                return ResourceManager.GetString("UC_Process_HeaderSeparation", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderStack {
            get {
                return ResourceManager.GetString("UC_Process_HeaderStack", resourceCulture);
            }
        }
        
        internal static string UC_Process_HeaderWavelength {
            get {
                return ResourceManager.GetString("UC_Process_HeaderWavelength", resourceCulture);
            }
        }
        
        internal static string UC_Process_removeTempFiles {
            get {
                return ResourceManager.GetString("UC_Process_removeTempFiles", resourceCulture);
            }
        }
        
        internal static string UC_Process_SourceImageMissing {
            get {
                return ResourceManager.GetString("UC_Process_SourceImageMissing", resourceCulture);
            }
        }
        
        internal static string UC_Process_toggleButtonShowLog {
            get {
                return ResourceManager.GetString("UC_Process_toggleButtonShowLog", resourceCulture);
            }
        }
        
        internal static string UC_ProcessCalibRI_buttonCompute {
            get {
                return ResourceManager.GetString("UC_ProcessCalibRI_buttonCompute", resourceCulture);
            }
        }
        
        internal static string UC_ProcessCalibRI_buttonNeutral {
            get {
                return ResourceManager.GetString("UC_ProcessCalibRI_buttonNeutral", resourceCulture);
            }
        }
        
        internal static string UC_ProcessCalibRI_buttonSelect {
            get {
                return ResourceManager.GetString("UC_ProcessCalibRI_buttonSelect", resourceCulture);
            }
        }
        
        internal static string UC_ProcessCalibRI_buttonShowIR {
            get {
                return ResourceManager.GetString("UC_ProcessCalibRI_buttonShowIR", resourceCulture);
            }
        }
        
        internal static string UC_ProcessCalibRI_buttonShowRes {
            get {
                return ResourceManager.GetString("UC_ProcessCalibRI_buttonShowRes", resourceCulture);
            }
        }
        
        internal static string UC_ProcessCalibRI_buttonShowSource {
            get {
                return ResourceManager.GetString("UC_ProcessCalibRI_buttonShowSource", resourceCulture);
            }
        }
        
        internal static string UC_ProcessCalibRI_label_RI {
            get {
                return ResourceManager.GetString("UC_ProcessCalibRI_label_RI", resourceCulture);
            }
        }
        
        internal static string UC_ProcessCalibRI_labelFilenameTooltip {
            get {
                return ResourceManager.GetString("UC_ProcessCalibRI_labelFilenameTooltip", resourceCulture);
            }
        }
        
        internal static string UC_ProcessExtraction_buttonCompute {
            get {
                return ResourceManager.GetString("UC_ProcessExtraction_buttonCompute", resourceCulture);
            }
        }
        
        internal static string UC_ProcessExtraction_ComputeFailed {
            get {
                return ResourceManager.GetString("UC_ProcessExtraction_ComputeFailed", resourceCulture);
            }
        }
        
        internal static string UC_ProcessExtraction_EditAreas {
            get {
                return ResourceManager.GetString("UC_ProcessExtraction_EditAreas", resourceCulture);
            }
        }
        
        internal static string UC_ProcessExtraction_labelBackBottom {
            get {
                return ResourceManager.GetString("UC_ProcessExtraction_labelBackBottom", resourceCulture);
            }
        }
        
        internal static string UC_ProcessExtraction_labelBackTop {
            get {
                return ResourceManager.GetString("UC_ProcessExtraction_labelBackTop", resourceCulture);
            }
        }
        
        internal static string UC_ProcessExtraction_Save2dSpectrum {
            get {
                return ResourceManager.GetString("UC_ProcessExtraction_Save2dSpectrum", resourceCulture);
            }
        }
        
        internal static string UC_ProcessExtraction_Save2dSpectrum_short {
            get {
                return ResourceManager.GetString("UC_ProcessExtraction_Save2dSpectrum_short", resourceCulture);
            }
        }
        
        internal static string UC_ProcessExtraction_Save2dSpectrum_tooltip {
            get {
                return ResourceManager.GetString("UC_ProcessExtraction_Save2dSpectrum_tooltip", resourceCulture);
            }
        }
        
        internal static string UC_ProcessGeoSmile_buttonCalculate {
            get {
                return ResourceManager.GetString("UC_ProcessGeoSmile_buttonCalculate", resourceCulture);
            }
        }
        
        internal static string UC_ProcessGeoSmile_checkboxSmile {
            get {
                return ResourceManager.GetString("UC_ProcessGeoSmile_checkboxSmile", resourceCulture);
            }
        }
        
        internal static string UC_ProcessGeoSmile_labelRadius {
            get {
                return ResourceManager.GetString("UC_ProcessGeoSmile_labelRadius", resourceCulture);
            }
        }
        
        internal static string UC_ProcessGeoSmile_labelY0 {
            get {
                return ResourceManager.GetString("UC_ProcessGeoSmile_labelY0", resourceCulture);
            }
        }
        
        internal static string UC_ProcessGeoTilt_buttonCalculate {
            get {
                return ResourceManager.GetString("UC_ProcessGeoTilt_buttonCalculate", resourceCulture);
            }
        }
        
        internal static string UC_ProcessGeoTilt_checkboxTilt {
            get {
                return ResourceManager.GetString("UC_ProcessGeoTilt_checkboxTilt", resourceCulture);
            }
        }
        
        internal static string UC_ProcessGeoTilt_labelAngle {
            get {
                return ResourceManager.GetString("UC_ProcessGeoTilt_labelAngle", resourceCulture);
            }
        }
        
        internal static string UC_ProcessGeoTilt_labelUnit {
            get {
                return ResourceManager.GetString("UC_ProcessGeoTilt_labelUnit", resourceCulture);
            }
        }
        
        internal static string UC_ProcessRegistration_ComputeFailed {
            get {
                return ResourceManager.GetString("UC_ProcessRegistration_ComputeFailed", resourceCulture);
            }
        }
        
        internal static string UC_ProcessStack_Failed {
            get {
                return ResourceManager.GetString("UC_ProcessStack_Failed", resourceCulture);
            }
        }
        
        internal static string UC_ProcessWavelength_buttonApply {
            get {
                return ResourceManager.GetString("UC_ProcessWavelength_buttonApply", resourceCulture);
            }
        }
        
        internal static string UC_ProcessWavelength_buttonCalibrate {
            get {
                return ResourceManager.GetString("UC_ProcessWavelength_buttonCalibrate", resourceCulture);
            }
        }
        
        internal static string UC_ProcessWavelength_checkBoxSpline {
            get {
                return ResourceManager.GetString("UC_ProcessWavelength_checkBoxSpline", resourceCulture);
            }
        }
        
        internal static string UC_ProcessWavelength_labelCoefs {
            get {
                return ResourceManager.GetString("UC_ProcessWavelength_labelCoefs", resourceCulture);
            }
        }
        
        internal static string UC_Registration_Process_SourceImageMissing {
            get {
                return ResourceManager.GetString("UC_Registration_Process_SourceImageMissing", resourceCulture);
            }
        }
        
        internal static string UC_ResponseTool_SetTheCurve {
            get {
                return ResourceManager.GetString("UC_ResponseTool_SetTheCurve", resourceCulture);
            }
        }
        
        internal static string UC_Result_buttonDisplay {
            get {
                return ResourceManager.GetString("UC_Result_buttonDisplay", resourceCulture);
            }
        }
        
        internal static string UC_Result_buttonDisplayLog {
            get {
                return ResourceManager.GetString("UC_Result_buttonDisplayLog", resourceCulture);
            }
        }
        
        internal static string UC_Result_buttonExportDAT {
            get {
                return ResourceManager.GetString("UC_Result_buttonExportDAT", resourceCulture);
            }
        }
        
        internal static string UC_Result_buttonExportFIT {
            get {
                return ResourceManager.GetString("UC_Result_buttonExportFIT", resourceCulture);
            }
        }
        
        internal static string UC_Result_Export_FileNotFound {
            get {
                return ResourceManager.GetString("UC_Result_Export_FileNotFound", resourceCulture);
            }
        }
        
        internal static string Uc_ResultPolarimetry_Export {
            get {
                return ResourceManager.GetString("Uc_ResultPolarimetry_Export", resourceCulture);
            }
        }
        
        internal static string Uc_ResultPolarimetry_ExportAndOpen {
            get {
                return ResourceManager.GetString("Uc_ResultPolarimetry_ExportAndOpen", resourceCulture);
            }
        }
        
        internal static string UC_RotatorParams_Angle {
            get {
                return ResourceManager.GetString("UC_RotatorParams_Angle", resourceCulture);
            }
        }
        
        internal static string UC_RotatorParams_AngleUnit {
            get {
                return ResourceManager.GetString("UC_RotatorParams_AngleUnit", resourceCulture);
            }
        }
        
        internal static string UC_RotatorParams_Name {
            get {
                return ResourceManager.GetString("UC_RotatorParams_Name", resourceCulture);
            }
        }
        
        internal static string UC_Session_UseAsDefaultProcess {
            get {
                return ResourceManager.GetString("UC_Session_UseAsDefaultProcess", resourceCulture);
            }
        }
        
        internal static string UC_Thorlabs_Acceleration {
            get {
                return ResourceManager.GetString("UC_Thorlabs_Acceleration", resourceCulture);
            }
        }
        
        internal static string UC_Thorlabs_Apply {
            get {
                return ResourceManager.GetString("UC_Thorlabs_Apply", resourceCulture);
            }
        }
        
        internal static string UC_Thorlabs_CanHome {
            get {
                return ResourceManager.GetString("UC_Thorlabs_CanHome", resourceCulture);
            }
        }
        
        internal static string UC_Thorlabs_Current {
            get {
                return ResourceManager.GetString("UC_Thorlabs_Current", resourceCulture);
            }
        }
        
        internal static string UC_Thorlabs_CurrentAngle {
            get {
                return ResourceManager.GetString("UC_Thorlabs_CurrentAngle", resourceCulture);
            }
        }
        
        internal static string UC_Thorlabs_Description {
            get {
                return ResourceManager.GetString("UC_Thorlabs_Description", resourceCulture);
            }
        }
        
        internal static string UC_Thorlabs_Home {
            get {
                return ResourceManager.GetString("UC_Thorlabs_Home", resourceCulture);
            }
        }
        
        internal static string UC_Thorlabs_IsHomed {
            get {
                return ResourceManager.GetString("UC_Thorlabs_IsHomed", resourceCulture);
            }
        }
        
        internal static string UC_Thorlabs_MaxValue {
            get {
                return ResourceManager.GetString("UC_Thorlabs_MaxValue", resourceCulture);
            }
        }
        
        internal static string UC_Thorlabs_Velocity {
            get {
                return ResourceManager.GetString("UC_Thorlabs_Velocity", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibrationX_LoadPoly_LoadFailure {
            get {
                return ResourceManager.GetString("UC_ToolCalibrationX_LoadPoly_LoadFailure", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibrationX_SavePoly_Error {
            get {
                return ResourceManager.GetString("UC_ToolCalibrationX_SavePoly_Error", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonAddLine {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonAddLine", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonCompute {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonCompute", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonDelLine {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonDelLine", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonExport {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonExport", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonImport {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonImport", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonLoadPoly {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonLoadPoly", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonSavePoly {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonSavePoly", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonSavePolynomial {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonSavePolynomial", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonSavePolynomialToLibrary {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonSavePolynomialToLibrary", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonSpline {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonSpline", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_buttonWizard {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_buttonWizard", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_labelCoefs {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_labelCoefs", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_labelOrder {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_labelOrder", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_labelPixel {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_labelPixel", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_labelTitle {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_labelTitle", resourceCulture);
            }
        }
        
        internal static string UC_ToolCalibX_labelWavelength {
            get {
                return ResourceManager.GetString("UC_ToolCalibX_labelWavelength", resourceCulture);
            }
        }
        
        internal static string UCAcquireButton_Start {
            get {
                return ResourceManager.GetString("UCAcquireButton_Start", resourceCulture);
            }
        }
        
        internal static string UCAcquireButton_Stop {
            get {
                return ResourceManager.GetString("UCAcquireButton_Stop", resourceCulture);
            }
        }
        
        internal static string UCArea_Bottom {
            get {
                return ResourceManager.GetString("UCArea_Bottom", resourceCulture);
            }
        }
        
        internal static string UCArea_Center {
            get {
                return ResourceManager.GetString("UCArea_Center", resourceCulture);
            }
        }
        
        internal static string UCArea_Height {
            get {
                return ResourceManager.GetString("UCArea_Height", resourceCulture);
            }
        }
        
        internal static string UCArea_Left {
            get {
                return ResourceManager.GetString("UCArea_Left", resourceCulture);
            }
        }
        
        internal static string UCArea_Top {
            get {
                return ResourceManager.GetString("UCArea_Top", resourceCulture);
            }
        }
        
        internal static string UCArea_Width {
            get {
                return ResourceManager.GetString("UCArea_Width", resourceCulture);
            }
        }
        
        internal static string UCCalibAndResp_groupCalib {
            get {
                return ResourceManager.GetString("UCCalibAndResp_groupCalib", resourceCulture);
            }
        }
        
        internal static string UCCalibAndResp_groupResponse {
            get {
                return ResourceManager.GetString("UCCalibAndResp_groupResponse", resourceCulture);
            }
        }
        
        internal static string UcCalibFilterPoorLines {
            get {
                return ResourceManager.GetString("UcCalibFilterPoorLines", resourceCulture);
            }
        }
        
        internal static string UcCalibFilterPoorLines_tooltip {
            get {
                return ResourceManager.GetString("UcCalibFilterPoorLines_tooltip", resourceCulture);
            }
        }
        
        internal static string UCCalibration_note {
            get {
                return ResourceManager.GetString("UCCalibration_note", resourceCulture);
            }
        }
        
        internal static string UCCalibration_question {
            get {
                return ResourceManager.GetString("UCCalibration_question", resourceCulture);
            }
        }
        
        internal static string UCCalibration_Use {
            get {
                return ResourceManager.GetString("UCCalibration_Use", resourceCulture);
            }
        }
        
        internal static string UCCalibration_warn {
            get {
                return ResourceManager.GetString("UCCalibration_warn", resourceCulture);
            }
        }
        
        internal static string UcCalibrationTwoPass_Pass1_Parameters {
            get {
                return ResourceManager.GetString("UcCalibrationTwoPass_Pass1_Parameters", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParam_BackRate {
            get {
                return ResourceManager.GetString("UcCalibXeShelParam_BackRate", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParam_LinesThreshold {
            get {
                return ResourceManager.GetString("UcCalibXeShelParam_LinesThreshold", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParam_minimum_pixels {
            get {
                return ResourceManager.GetString("UcCalibXeShelParam_minimum_pixels", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParam_MinLines {
            get {
                return ResourceManager.GetString("UcCalibXeShelParam_MinLines", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParam_NbCombination {
            get {
                return ResourceManager.GetString("UcCalibXeShelParam_NbCombination", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParam_NbLinesKept {
            get {
                return ResourceManager.GetString("UcCalibXeShelParam_NbLinesKept", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParam_PolynomialDegree {
            get {
                return ResourceManager.GetString("UcCalibXeShelParam_PolynomialDegree", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParam_ResidualTolerance {
            get {
                return ResourceManager.GetString("UcCalibXeShelParam_ResidualTolerance", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParam_Section {
            get {
                return ResourceManager.GetString("UcCalibXeShelParam_Section", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParamTip_BackRate {
            get {
                return ResourceManager.GetString("UcCalibXeShelParamTip_BackRate", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParamTip_LinesThreshold {
            get {
                return ResourceManager.GetString("UcCalibXeShelParamTip_LinesThreshold", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParamTip_minimum_lines {
            get {
                return ResourceManager.GetString("UcCalibXeShelParamTip_minimum_lines", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParamTip_MinLines {
            get {
                return ResourceManager.GetString("UcCalibXeShelParamTip_MinLines", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParamTip_NbCombination {
            get {
                return ResourceManager.GetString("UcCalibXeShelParamTip_NbCombination", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParamTip_PolynomialDegree {
            get {
                return ResourceManager.GetString("UcCalibXeShelParamTip_PolynomialDegree", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParamTip_ResidualTolerance {
            get {
                return ResourceManager.GetString("UcCalibXeShelParamTip_ResidualTolerance", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelParamTip_Section {
            get {
                return ResourceManager.GetString("UcCalibXeShelParamTip_Section", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_Associated {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_Associated", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_CalibrationParameters {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_CalibrationParameters", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_CentralLambda {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_CentralLambda", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_Controler {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_Controler", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_Detect {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_Detect", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_Detected {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_Detected", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_first_pass {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_first_pass", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_FirstPassRange {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_FirstPassRange", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_Reference {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_Reference", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_ReferenceLines {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_ReferenceLines", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_ReferenceOrder {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_ReferenceOrder", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_Show {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_Show", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_SpectrumCorrected {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_SpectrumCorrected", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_Target {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_Target", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTool_Threshold {
            get {
                return ResourceManager.GetString("UcCalibXeShelTool_Threshold", resourceCulture);
            }
        }
        
        internal static string UcCalibXeShelTooltip_NbLinesKept {
            get {
                return ResourceManager.GetString("UcCalibXeShelTooltip_NbLinesKept", resourceCulture);
            }
        }
        
        internal static string UcCalibXSmoothWidth {
            get {
                return ResourceManager.GetString("UcCalibXSmoothWidth", resourceCulture);
            }
        }
        
        internal static string UCCam_description {
            get {
                return ResourceManager.GetString("UCCam_description", resourceCulture);
            }
        }
        
        internal static string UCCam_name {
            get {
                return ResourceManager.GetString("UCCam_name", resourceCulture);
            }
        }
        
        internal static string UCCam_sensor {
            get {
                return ResourceManager.GetString("UCCam_sensor", resourceCulture);
            }
        }
        
        internal static string UCDefinition_Context {
            get {
                return ResourceManager.GetString("UCDefinition_Context", resourceCulture);
            }
        }
        
        internal static string UCDefinition_Object {
            get {
                return ResourceManager.GetString("UCDefinition_Object", resourceCulture);
            }
        }
        
        internal static string UCDuplicateObs_groupDuplicate {
            get {
                return ResourceManager.GetString("UCDuplicateObs_groupDuplicate", resourceCulture);
            }
        }
        
        internal static string UCDuplicateObs_images {
            get {
                return ResourceManager.GetString("UCDuplicateObs_images", resourceCulture);
            }
        }
        
        internal static string UCDuplicateObs_object {
            get {
                return ResourceManager.GetString("UCDuplicateObs_object", resourceCulture);
            }
        }
        
        internal static string UCDuplicateObs_ProcessParams {
            get {
                return ResourceManager.GetString("UCDuplicateObs_ProcessParams", resourceCulture);
            }
        }
        
        internal static string UCEqCoord_DEC {
            get {
                return ResourceManager.GetString("UCEqCoord_DEC", resourceCulture);
            }
        }
        
        internal static string UCEqCoord_RA {
            get {
                return ResourceManager.GetString("UCEqCoord_RA", resourceCulture);
            }
        }
    }
}
