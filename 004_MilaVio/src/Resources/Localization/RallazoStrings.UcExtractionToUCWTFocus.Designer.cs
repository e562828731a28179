namespace MilaVio.Resources.Localization {
    internal partial class RallazoStrings {
        
        internal static string UcExtractionArea_background_Mouse_tooltip {
            get {
                return ResourceManager.GetString("UcExtractionArea_background_Mouse_tooltip", resourceCulture);
            }
        }
        
        internal static string UcExtractionArea_Edit {
            get {
                return ResourceManager.GetString("UcExtractionArea_Edit", resourceCulture);
            }
        }
        
        internal static string UcExtractionArea_Mouse {
            get {
                return ResourceManager.GetString("UcExtractionArea_Mouse", resourceCulture);
            }
        }
        
        internal static string UcExtractionArea_Spectrum_Mouse_tooltip {
            get {
                return ResourceManager.GetString("UcExtractionArea_Spectrum_Mouse_tooltip", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_acquire {
            get {
                return ResourceManager.GetString("UCimageBasket_acquire", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_add {
            get {
                return ResourceManager.GetString("UCimageBasket_add", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_AddImageError {
            get {
                return ResourceManager.GetString("UCimageBasket_AddImageError", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_AddingImageAlreadyPresent {
            get {
                return ResourceManager.GetString("UCimageBasket_AddingImageAlreadyPresent", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_cantAddInexistingImage {
            get {
                return ResourceManager.GetString("UCimageBasket_cantAddInexistingImage", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_cantAddSameNameImage {
            get {
                return ResourceManager.GetString("UCimageBasket_cantAddSameNameImage", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_copyingImage {
            get {
                return ResourceManager.GetString("UCimageBasket_copyingImage", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_dontUse {
            get {
                return ResourceManager.GetString("UCimageBasket_dontUse", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_remove {
            get {
                return ResourceManager.GetString("UCimageBasket_remove", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_removeError {
            get {
                return ResourceManager.GetString("UCimageBasket_removeError", resourceCulture);
            }
        }
        
        internal static string UCimageBasket_why {
            get {
                return ResourceManager.GetString("UCimageBasket_why", resourceCulture);
            }
        }
        
        internal static string UCImages_basketPaste {
            get {
                return ResourceManager.GetString("UCImages_basketPaste", resourceCulture);
            }
        }
        
        internal static string UCImages_basketSelection {
            get {
                return ResourceManager.GetString("UCImages_basketSelection", resourceCulture);
            }
        }
        
        internal static string UCImages_basketSelectionQuestion {
            get {
                return ResourceManager.GetString("UCImages_basketSelectionQuestion", resourceCulture);
            }
        }
        
        internal static string UCImgWS_display_name {
            get {
                return ResourceManager.GetString("UCImgWS_display_name", resourceCulture);
            }
        }
        
        internal static string UCImgWS_display_pixel {
            get {
                return ResourceManager.GetString("UCImgWS_display_pixel", resourceCulture);
            }
        }
        
        internal static string UCImgWS_display_threshold {
            get {
                return ResourceManager.GetString("UCImgWS_display_threshold", resourceCulture);
            }
        }
        
        internal static string UCImgWS_display_zoom {
            get {
                return ResourceManager.GetString("UCImgWS_display_zoom", resourceCulture);
            }
        }
        
        internal static string UCImgWS_FitAuto {
            get {
                return ResourceManager.GetString("UCImgWS_FitAuto", resourceCulture);
            }
        }
        
        internal static string UCImgWS_tools_name {
            get {
                return ResourceManager.GetString("UCImgWS_tools_name", resourceCulture);
            }
        }
        
        internal static string UCImgWS_tools_WorkingArea_ShowProfil {
            get {
                return ResourceManager.GetString("UCImgWS_tools_WorkingArea_ShowProfil", resourceCulture);
            }
        }
        
        internal static string UCImgWS_Unselect {
            get {
                return ResourceManager.GetString("UCImgWS_Unselect", resourceCulture);
            }
        }
        
        internal static string UCImgWS_UnselectTooltip {
            get {
                return ResourceManager.GetString("UCImgWS_UnselectTooltip", resourceCulture);
            }
        }
        
        internal static string UCInstrument_buttonCancel {
            get {
                return ResourceManager.GetString("UCInstrument_buttonCancel", resourceCulture);
            }
        }
        
        internal static string UCInstrument_buttonCreate {
            get {
                return ResourceManager.GetString("UCInstrument_buttonCreate", resourceCulture);
            }
        }
        
        internal static string UCInstrument_Camera {
            get {
                return ResourceManager.GetString("UCInstrument_Camera", resourceCulture);
            }
        }
        
        internal static string UCInstrument_instrument {
            get {
                return ResourceManager.GetString("UCInstrument_instrument", resourceCulture);
            }
        }
        
        internal static string UCInstrument_name {
            get {
                return ResourceManager.GetString("UCInstrument_name", resourceCulture);
            }
        }
        
        internal static string UCInstrument_telescope {
            get {
                return ResourceManager.GetString("UCInstrument_telescope", resourceCulture);
            }
        }
        
        internal static string UCInstrument_title {
            get {
                return ResourceManager.GetString("UCInstrument_title", resourceCulture);
            }
        }
        
        internal static string UcLinesCorrelationParameters_MinIdentifiedLinesTooltip {
            get {
                return ResourceManager.GetString("UcLinesCorrelationParameters_MinIdentifiedLinesTooltip", resourceCulture);
            }
        }
        
        internal static string UcLinesCorrelationParameters_ResidualToleranceTooltip {
            get {
                return ResourceManager.GetString("UcLinesCorrelationParameters_ResidualToleranceTooltip", resourceCulture);
            }
        }
        
        internal static string UcLinesDetectionParametersSmoothWidth_Tooltip {
            get {
                return ResourceManager.GetString("UcLinesDetectionParametersSmoothWidth_Tooltip", resourceCulture);
            }
        }
        
        internal static string UCObject_checkName {
            get {
                return ResourceManager.GetString("UCObject_checkName", resourceCulture);
            }
        }
        
        internal static string UCObject_comment {
            get {
                return ResourceManager.GetString("UCObject_comment", resourceCulture);
            }
        }
        
        internal static string UCObject_coordinates {
            get {
                return ResourceManager.GetString("UCObject_coordinates", resourceCulture);
            }
        }
        
        internal static string UCObject_magnitude {
            get {
                return ResourceManager.GetString("UCObject_magnitude", resourceCulture);
            }
        }
        
        internal static string UCObject_target {
            get {
                return ResourceManager.GetString("UCObject_target", resourceCulture);
            }
        }
        
        internal static string UCObject_type {
            get {
                return ResourceManager.GetString("UCObject_type", resourceCulture);
            }
        }
        
        internal static string UCObservation_context {
            get {
                return ResourceManager.GetString("UCObservation_context", resourceCulture);
            }
        }
        
        internal static string UCObservation_definition {
            get {
                return ResourceManager.GetString("UCObservation_definition", resourceCulture);
            }
        }
        
        internal static string UCObservation_export {
            get {
                return ResourceManager.GetString("UCObservation_export", resourceCulture);
            }
        }
        
        internal static string UCObservation_Images {
            get {
                return ResourceManager.GetString("UCObservation_Images", resourceCulture);
            }
        }
        
        internal static string UCObservation_object {
            get {
                return ResourceManager.GetString("UCObservation_object", resourceCulture);
            }
        }
        
        internal static string UCObservation_output {
            get {
                return ResourceManager.GetString("UCObservation_output", resourceCulture);
            }
        }
        
        internal static string UCObservation_process {
            get {
                return ResourceManager.GetString("UCObservation_process", resourceCulture);
            }
        }
        
        internal static string UCObservation_rename {
            get {
                return ResourceManager.GetString("UCObservation_rename", resourceCulture);
            }
        }
        
        internal static string UCObservation_title {
            get {
                return ResourceManager.GetString("UCObservation_title", resourceCulture);
            }
        }
        
        internal static string UcOrdersDetectionAuto_bin_x {
            get {
                return ResourceManager.GetString("UcOrdersDetectionAuto_bin_x", resourceCulture);
            }
        }
        
        internal static string UcOrdersDetectionAuto_BoundariesCoefficient {
            get {
                return ResourceManager.GetString("UcOrdersDetectionAuto_BoundariesCoefficient", resourceCulture);
            }
        }
        
        internal static string UcOrdersDetectionAuto_maxOffset {
            get {
                return ResourceManager.GetString("UcOrdersDetectionAuto_maxOffset", resourceCulture);
            }
        }
        
        internal static string UcOrdersDetectionAuto_Thickness {
            get {
                return ResourceManager.GetString("UcOrdersDetectionAuto_Thickness", resourceCulture);
            }
        }
        
        internal static string UcOrdersDetectionAutoTip_bin_x {
            get {
                return ResourceManager.GetString("UcOrdersDetectionAutoTip_bin_x", resourceCulture);
            }
        }
        
        internal static string UcOrdersDetectionAutoTip_BoundariesCoefficient {
            get {
                return ResourceManager.GetString("UcOrdersDetectionAutoTip_BoundariesCoefficient", resourceCulture);
            }
        }
        
        internal static string UcOrdersDetectionAutoTip_maxOffset {
            get {
                return ResourceManager.GetString("UcOrdersDetectionAutoTip_maxOffset", resourceCulture);
            }
        }
        
        internal static string UcOrdersDetectionAutoTip_Thickness {
            get {
                return ResourceManager.GetString("UcOrdersDetectionAutoTip_Thickness", resourceCulture);
            }
        }
        
        internal static string UCPolarimetry_Compute {
            get {
                return ResourceManager.GetString("UCPolarimetry_Compute", resourceCulture);
            }
        }
        
        internal static string UCPolarimetry_MissingPhotometryRes {
            get {
                return ResourceManager.GetString("UCPolarimetry_MissingPhotometryRes", resourceCulture);
            }
        }
        
        internal static string UCPolPhotometryData_oversampling {
            get {
                return ResourceManager.GetString("UCPolPhotometryData_oversampling", resourceCulture);
            }
        }
        
        internal static string UCProcess_buttonEditParams {
            get {
                return ResourceManager.GetString("UCProcess_buttonEditParams", resourceCulture);
            }
        }
        
        internal static string UCProcessBaskets_columnCalibration {
            get {
                return ResourceManager.GetString("UCProcessBaskets_columnCalibration", resourceCulture);
            }
        }
        
        internal static string UCProcessBaskets_columnDuplicated {
            get {
                return ResourceManager.GetString("UCProcessBaskets_columnDuplicated", resourceCulture);
            }
        }
        
        internal static string UCProcessBaskets_columnExplanation {
            get {
                return ResourceManager.GetString("UCProcessBaskets_columnExplanation", resourceCulture);
            }
        }
        
        internal static string UCProcessBaskets_columnFreeType {
            get {
                return ResourceManager.GetString("UCProcessBaskets_columnFreeType", resourceCulture);
            }
        }
        
        internal static string UCProcessBaskets_columnIsUsed {
            get {
                return ResourceManager.GetString("UCProcessBaskets_columnIsUsed", resourceCulture);
            }
        }
        
        internal static string UCProcessBaskets_columnName {
            get {
                return ResourceManager.GetString("UCProcessBaskets_columnName", resourceCulture);
            }
        }
        
        internal static string UCProcessBaskets_columnRallazoType {
            get {
                return ResourceManager.GetString("UCProcessBaskets_columnRallazoType", resourceCulture);
            }
        }
        
        internal static string UCProcessBaskets_description {
            get {
                return ResourceManager.GetString("UCProcessBaskets_description", resourceCulture);
            }
        }
        
        internal static string UCResponse_noCorrection {
            get {
                return ResourceManager.GetString("UCResponse_noCorrection", resourceCulture);
            }
        }
        
        internal static string UCResponse_note {
            get {
                return ResourceManager.GetString("UCResponse_note", resourceCulture);
            }
        }
        
        internal static string UCResponse_profile {
            get {
                return ResourceManager.GetString("UCResponse_profile", resourceCulture);
            }
        }
        
        internal static string UCResponse_reference {
            get {
                return ResourceManager.GetString("UCResponse_reference", resourceCulture);
            }
        }
        
        internal static string UCSession_addTimeStamp {
            get {
                return ResourceManager.GetString("UCSession_addTimeStamp", resourceCulture);
            }
        }
        
        internal static string UCSession_changeFolder {
            get {
                return ResourceManager.GetString("UCSession_changeFolder", resourceCulture);
            }
        }
        
        internal static string UCSession_createObservaton_CannotSaveFile {
            get {
                return ResourceManager.GetString("UCSession_createObservaton_CannotSaveFile", resourceCulture);
            }
        }
        
        internal static string UCSession_createObservaton_FolderError {
            get {
                return ResourceManager.GetString("UCSession_createObservaton_FolderError", resourceCulture);
            }
        }
        
        internal static string UCSession_defaultParameters {
            get {
                return ResourceManager.GetString("UCSession_defaultParameters", resourceCulture);
            }
        }
        
        internal static string UCSession_exploreFolder {
            get {
                return ResourceManager.GetString("UCSession_exploreFolder", resourceCulture);
            }
        }
        
        internal static string UCSession_externalEditor {
            get {
                return ResourceManager.GetString("UCSession_externalEditor", resourceCulture);
            }
        }
        
        internal static string UCSession_groupbox_note {
            get {
                return ResourceManager.GetString("UCSession_groupbox_note", resourceCulture);
            }
        }
        
        internal static string UCSession_groupbox_observationList {
            get {
                return ResourceManager.GetString("UCSession_groupbox_observationList", resourceCulture);
            }
        }
        
        internal static string UCSession_observationCopy {
            get {
                return ResourceManager.GetString("UCSession_observationCopy", resourceCulture);
            }
        }
        
        internal static string UCSession_observationNew {
            get {
                return ResourceManager.GetString("UCSession_observationNew", resourceCulture);
            }
        }
        
        internal static string UCSession_observationRemove {
            get {
                return ResourceManager.GetString("UCSession_observationRemove", resourceCulture);
            }
        }
        
        internal static string UCSession_observationRemoveWarning {
            get {
                return ResourceManager.GetString("UCSession_observationRemoveWarning", resourceCulture);
            }
        }
        
        internal static string UCSession_removeObservaton_error {
            get {
                return ResourceManager.GetString("UCSession_removeObservaton_error", resourceCulture);
            }
        }
        
        internal static string UCSession_removeObservaton_setWorkingFolderFailure {
            get {
                return ResourceManager.GetString("UCSession_removeObservaton_setWorkingFolderFailure", resourceCulture);
            }
        }
        
        internal static string UCSession_SetWorkingFolder_Error {
            get {
                return ResourceManager.GetString("UCSession_SetWorkingFolder_Error", resourceCulture);
            }
        }
        
        internal static string UCSession_SetWorkingFolder_FolderDoesNotExist {
            get {
                return ResourceManager.GetString("UCSession_SetWorkingFolder_FolderDoesNotExist", resourceCulture);
            }
        }
        
        internal static string UCSession_title {
            get {
                return ResourceManager.GetString("UCSession_title", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_buttonEdit {
            get {
                return ResourceManager.GetString("UCSessionContext_buttonEdit", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_buttonLock {
            get {
                return ResourceManager.GetString("UCSessionContext_buttonLock", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_confirmation {
            get {
                return ResourceManager.GetString("UCSessionContext_confirmation", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_confirmationQuestion {
            get {
                return ResourceManager.GetString("UCSessionContext_confirmationQuestion", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_device {
            get {
                return ResourceManager.GetString("UCSessionContext_device", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_deviceDetails {
            get {
                return ResourceManager.GetString("UCSessionContext_deviceDetails", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_newSiteName {
            get {
                return ResourceManager.GetString("UCSessionContext_newSiteName", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_observer {
            get {
                return ResourceManager.GetString("UCSessionContext_observer", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_OnlyForNewObservation {
            get {
                return ResourceManager.GetString("UCSessionContext_OnlyForNewObservation", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_process {
            get {
                return ResourceManager.GetString("UCSessionContext_process", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_site {
            get {
                return ResourceManager.GetString("UCSessionContext_site", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_siteDetails {
            get {
                return ResourceManager.GetString("UCSessionContext_siteDetails", resourceCulture);
            }
        }
        
        internal static string UCSessionContext_title {
            get {
                return ResourceManager.GetString("UCSessionContext_title", resourceCulture);
            }
        }
        
        internal static string UCSite_Altitude {
            get {
                return ResourceManager.GetString("UCSite_Altitude", resourceCulture);
            }
        }
        
        internal static string UCSite_AltitudeUnit {
            get {
                return ResourceManager.GetString("UCSite_AltitudeUnit", resourceCulture);
            }
        }
        
        internal static string UCSite_Description {
            get {
                return ResourceManager.GetString("UCSite_Description", resourceCulture);
            }
        }
        
        internal static string UCSite_Latitude {
            get {
                return ResourceManager.GetString("UCSite_Latitude", resourceCulture);
            }
        }
        
        internal static string UCSite_LatitudeUnit {
            get {
                return ResourceManager.GetString("UCSite_LatitudeUnit", resourceCulture);
            }
        }
        
        internal static string UCSite_Longitude {
            get {
                return ResourceManager.GetString("UCSite_Longitude", resourceCulture);
            }
        }
        
        internal static string UCSite_LongitudeUnit {
            get {
                return ResourceManager.GetString("UCSite_LongitudeUnit", resourceCulture);
            }
        }
        
        internal static string UCSite_Name {
            get {
                return ResourceManager.GetString("UCSite_Name", resourceCulture);
            }
        }
        
        internal static string UCSite_UAICode {
            get {
                return ResourceManager.GetString("UCSite_UAICode", resourceCulture);
            }
        }
        
        internal static string UCSpectro_description {
            get {
                return ResourceManager.GetString("UCSpectro_description", resourceCulture);
            }
        }
        
        internal static string UCSpectro_name {
            get {
                return ResourceManager.GetString("UCSpectro_name", resourceCulture);
            }
        }
        
        internal static string UCSpectro_slit {
            get {
                return ResourceManager.GetString("UCSpectro_slit", resourceCulture);
            }
        }
        
        internal static string UCT_CalibrationX_SavePolynom_Error {
            get {
                return ResourceManager.GetString("UCT_CalibrationX_SavePolynom_Error", resourceCulture);
            }
        }
        
        internal static string UCTelescope_Diameter {
            get {
                return ResourceManager.GetString("UCTelescope_Diameter", resourceCulture);
            }
        }
        
        internal static string UCTelescope_Focal {
            get {
                return ResourceManager.GetString("UCTelescope_Focal", resourceCulture);
            }
        }
        
        internal static string UCTelescope_name {
            get {
                return ResourceManager.GetString("UCTelescope_name", resourceCulture);
            }
        }
        
        internal static string UcThorlabs_DetectDevicesError {
            get {
                return ResourceManager.GetString("UcThorlabs_DetectDevicesError", resourceCulture);
            }
        }
        
        internal static string UCThreshold_Auto {
            get {
                return ResourceManager.GetString("UCThreshold_Auto", resourceCulture);
            }
        }
        
        internal static string UCThreshold_high {
            get {
                return ResourceManager.GetString("UCThreshold_high", resourceCulture);
            }
        }
        
        internal static string UCThreshold_low {
            get {
                return ResourceManager.GetString("UCThreshold_low", resourceCulture);
            }
        }
        
        internal static string UCThreshold_Reset {
            get {
                return ResourceManager.GetString("UCThreshold_Reset", resourceCulture);
            }
        }
        
        internal static string UCThreshold_ResetWarning {
            get {
                return ResourceManager.GetString("UCThreshold_ResetWarning", resourceCulture);
            }
        }
        
        internal static string UCThreshold_ResetWarningTitle {
            get {
                return ResourceManager.GetString("UCThreshold_ResetWarningTitle", resourceCulture);
            }
        }
        
        internal static string UcWorkshopProfil_ButtonAdd {
            get {
                return ResourceManager.GetString("UcWorkshopProfil_ButtonAdd", resourceCulture);
            }
        }
        
        internal static string UcWorkshopProfil_ToolsHeader {
            get {
                return ResourceManager.GetString("UcWorkshopProfil_ToolsHeader", resourceCulture);
            }
        }
        
        internal static string UCWT_ALPY_ToolName {
            get {
                return ResourceManager.GetString("UCWT_ALPY_ToolName", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_buttonCompute {
            get {
                return ResourceManager.GetString("UCWT_CalibX_buttonCompute", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_Display_ToolName {
            get {
                return ResourceManager.GetString("UCWT_CalibX_Display_ToolName", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_labelCoef0 {
            get {
                return ResourceManager.GetString("UCWT_CalibX_labelCoef0", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_labelCoef1 {
            get {
                return ResourceManager.GetString("UCWT_CalibX_labelCoef1", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_labelCoef2 {
            get {
                return ResourceManager.GetString("UCWT_CalibX_labelCoef2", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_labelCoef3 {
            get {
                return ResourceManager.GetString("UCWT_CalibX_labelCoef3", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_labelCoef4 {
            get {
                return ResourceManager.GetString("UCWT_CalibX_labelCoef4", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_labelHeaderPixel {
            get {
                return ResourceManager.GetString("UCWT_CalibX_labelHeaderPixel", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_labelHeaderPolynom {
            get {
                return ResourceManager.GetString("UCWT_CalibX_labelHeaderPolynom", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_labelHeaderWavelength {
            get {
                return ResourceManager.GetString("UCWT_CalibX_labelHeaderWavelength", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_labelOrder {
            get {
                return ResourceManager.GetString("UCWT_CalibX_labelOrder", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_LineSize {
            get {
                return ResourceManager.GetString("UCWT_CalibX_LineSize", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibX_toggleButtonSpline {
            get {
                return ResourceManager.GetString("UCWT_CalibX_toggleButtonSpline", resourceCulture);
            }
        }
        
        internal static string UCWT_CalibXCalc_Compute_NotEnoughReference {
            get {
                return ResourceManager.GetString("UCWT_CalibXCalc_Compute_NotEnoughReference", resourceCulture);
            }
        }
        
        internal static string UCWT_EditExtractedArea_buttonBackgroundBottom {
            get {
                return ResourceManager.GetString("UCWT_EditExtractedArea_buttonBackgroundBottom", resourceCulture);
            }
        }
        
        internal static string UCWT_EditExtractedArea_buttonBackgroundTop {
            get {
                return ResourceManager.GetString("UCWT_EditExtractedArea_buttonBackgroundTop", resourceCulture);
            }
        }
        
        internal static string UCWT_EditExtractedArea_buttonSpectrumArea {
            get {
                return ResourceManager.GetString("UCWT_EditExtractedArea_buttonSpectrumArea", resourceCulture);
            }
        }
        
        internal static string UCWT_EditExtractedArea_labelTitle {
            get {
                return ResourceManager.GetString("UCWT_EditExtractedArea_labelTitle", resourceCulture);
            }
        }
        
        internal static string UCWT_eShel_Lambda {
            get {
                return ResourceManager.GetString("UCWT_eShel_Lambda", resourceCulture);
            }
        }
        
        internal static string UCWT_eShel_Order {
            get {
                return ResourceManager.GetString("UCWT_eShel_Order", resourceCulture);
            }
        }
        
        internal static string UCWT_eShel_Selection {
            get {
                return ResourceManager.GetString("UCWT_eShel_Selection", resourceCulture);
            }
        }
        
        internal static string UCWT_ESHEL_ToolName {
            get {
                return ResourceManager.GetString("UCWT_ESHEL_ToolName", resourceCulture);
            }
        }
        
        internal static string UCWT_OrdersDetection_AutoDetect {
            get {
                return ResourceManager.GetString("UCWT_OrdersDetection_AutoDetect", resourceCulture);
            }
        }
        
        internal static string UCWT_OrdersDetection_ShowAngle {
            get {
                return ResourceManager.GetString("UCWT_OrdersDetection_ShowAngle", resourceCulture);
            }
        }
        
        internal static string UCWT_OrdersDetection_ShowOrdersProfiles {
            get {
                return ResourceManager.GetString("UCWT_OrdersDetection_ShowOrdersProfiles", resourceCulture);
            }
        }
        
        internal static string UCWT_OrdersDetection_ShowPoints {
            get {
                return ResourceManager.GetString("UCWT_OrdersDetection_ShowPoints", resourceCulture);
            }
        }
        
        internal static string UCWT_OrdersDetection_ShowPolyCurve {
            get {
                return ResourceManager.GetString("UCWT_OrdersDetection_ShowPolyCurve", resourceCulture);
            }
        }
        
        internal static string UCWT_OrdersDetection_ToolName {
            get {
                return ResourceManager.GetString("UCWT_OrdersDetection_ToolName", resourceCulture);
            }
        }
        
        internal static string UCWT_Polarimetry_display {
            get {
                return ResourceManager.GetString("UCWT_Polarimetry_display", resourceCulture);
            }
        }
        
        internal static string UCWT_Polarimetry_title {
            get {
                return ResourceManager.GetString("UCWT_Polarimetry_title", resourceCulture);
            }
        }
        
        internal static string UCWT_POLARIMETRY_ToolName {
            get {
                return ResourceManager.GetString("UCWT_POLARIMETRY_ToolName", resourceCulture);
            }
        }
        
        internal static string UCWT_Polarimetry_validate {
            get {
                return ResourceManager.GetString("UCWT_Polarimetry_validate", resourceCulture);
            }
        }
        
        internal static string UCWT_Smile_buttonApply {
            get {
                return ResourceManager.GetString("UCWT_Smile_buttonApply", resourceCulture);
            }
        }
        
        internal static string UCWT_Smile_buttonDetect {
            get {
                return ResourceManager.GetString("UCWT_Smile_buttonDetect", resourceCulture);
            }
        }
        
        internal static string UCWT_Smile_buttonSetValue {
            get {
                return ResourceManager.GetString("UCWT_Smile_buttonSetValue", resourceCulture);
            }
        }
        
        internal static string UCWT_Smile_labelAngleUnit {
            get {
                return ResourceManager.GetString("UCWT_Smile_labelAngleUnit", resourceCulture);
            }
        }
        
        internal static string UCWT_Smile_labelRadius {
            get {
                return ResourceManager.GetString("UCWT_Smile_labelRadius", resourceCulture);
            }
        }
        
        internal static string UCWT_Smile_labelTitle {
            get {
                return ResourceManager.GetString("UCWT_Smile_labelTitle", resourceCulture);
            }
        }
        
        internal static string UCWT_Smile_labelY0 {
            get {
                return ResourceManager.GetString("UCWT_Smile_labelY0", resourceCulture);
            }
        }
        
        internal static string UCWT_SpectrometryTitle {
            get {
                return ResourceManager.GetString("UCWT_SpectrometryTitle", resourceCulture);
            }
        }
        
        internal static string UCWT_Tilt_buttonApply {
            get {
                return ResourceManager.GetString("UCWT_Tilt_buttonApply", resourceCulture);
            }
        }
        
        internal static string UCWT_Tilt_buttonDetect {
            get {
                return ResourceManager.GetString("UCWT_Tilt_buttonDetect", resourceCulture);
            }
        }
        
        internal static string UCWT_Tilt_buttonSetValues {
            get {
                return ResourceManager.GetString("UCWT_Tilt_buttonSetValues", resourceCulture);
            }
        }
        
        internal static string UCWT_Tilt_labelAngle {
            get {
                return ResourceManager.GetString("UCWT_Tilt_labelAngle", resourceCulture);
            }
        }
        
        internal static string UCWT_Tilt_labelTitle {
            get {
                return ResourceManager.GetString("UCWT_Tilt_labelTitle", resourceCulture);
            }
        }
        
        internal static string UCWT_Tilt_labelUnit {
            get {
                return ResourceManager.GetString("UCWT_Tilt_labelUnit", resourceCulture);
            }
        }
        
        internal static string UCWT_WHOPPSHEL_ToolName {
            get {
                return ResourceManager.GetString("UCWT_WHOPPSHEL_ToolName", resourceCulture);
            }
        }
        
        internal static string UCWTColor_activate {
            get {
                return ResourceManager.GetString("UCWTColor_activate", resourceCulture);
            }
        }
        
        internal static string UCWTColor_desactivate {
            get {
                return ResourceManager.GetString("UCWTColor_desactivate", resourceCulture);
            }
        }
        
        internal static string UCWTColor_labelEnd {
            get {
                return ResourceManager.GetString("UCWTColor_labelEnd", resourceCulture);
            }
        }
        
        internal static string UCWTColor_labelStart {
            get {
                return ResourceManager.GetString("UCWTColor_labelStart", resourceCulture);
            }
        }
        
        internal static string UCWTColor_mirror {
            get {
                return ResourceManager.GetString("UCWTColor_mirror", resourceCulture);
            }
        }
        
        internal static string UCWTColor_Title {
            get {
                return ResourceManager.GetString("UCWTColor_Title", resourceCulture);
            }
        }
        
        internal static string UCWTColor_ToolName {
            get {
                return ResourceManager.GetString("UCWTColor_ToolName", resourceCulture);
            }
        }
        
        internal static string UCWTContinuum_ToolName {
            get {
                return ResourceManager.GetString("UCWTContinuum_ToolName", resourceCulture);
            }
        }
        
        internal static string UCWTFCameraTools_SetCropArea {
            get {
                return ResourceManager.GetString("UCWTFCameraTools_SetCropArea", resourceCulture);
            }
        }
        
        internal static string UCWTFCameraTools_toolName {
            get {
                return ResourceManager.GetString("UCWTFCameraTools_toolName", resourceCulture);
            }
        }
        
        internal static string UCWTFocus_clear {
            get {
                return ResourceManager.GetString("UCWTFocus_clear", resourceCulture);
            }
        }
        
        internal static string UCWTFocus_max {
            get {
                return ResourceManager.GetString("UCWTFocus_max", resourceCulture);
            }
        }
        
        internal static string UCWTFocus_min {
            get {
                return ResourceManager.GetString("UCWTFocus_min", resourceCulture);
            }
        }
        
        internal static string UCWTFocus_rangeDec {
            get {
                return ResourceManager.GetString("UCWTFocus_rangeDec", resourceCulture);
            }
        }
        
        internal static string UCWTFocus_rangeInc {
            get {
                return ResourceManager.GetString("UCWTFocus_rangeInc", resourceCulture);
            }
        }
        
        internal static string UCWTFocus_title {
            get {
                return ResourceManager.GetString("UCWTFocus_title", resourceCulture);
            }
        }
        
        internal static string UCWTFocus_toolName {
            get {
                return ResourceManager.GetString("UCWTFocus_toolName", resourceCulture);
            }
        }
        
        internal static string UCWTFocus_updateWorkingArea {
            get {
                return ResourceManager.GetString("UCWTFocus_updateWorkingArea", resourceCulture);
            }
        }
    }
}
