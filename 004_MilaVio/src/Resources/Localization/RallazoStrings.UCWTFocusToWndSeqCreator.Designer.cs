namespace MilaVio.Resources.Localization {
    internal partial class RallazoStrings {
        
        internal static string UCWTFocus_workingArea {
            get {
                return ResourceManager.GetString("UCWTFocus_workingArea", resourceCulture);
            }
        }
        
        internal static string UCWTFwhm_fwhmX {
            get {
                return ResourceManager.GetString("UCWTFwhm_fwhmX", resourceCulture);
            }
        }
        
        internal static string UCWTFwhm_fwhmY {
            get {
                return ResourceManager.GetString("UCWTFwhm_fwhmY", resourceCulture);
            }
        }
        
        internal static string UCWTFwhm_posX {
            get {
                return ResourceManager.GetString("UCWTFwhm_posX", resourceCulture);
            }
        }
        
        internal static string UCWTFwhm_posY {
            get {
                return ResourceManager.GetString("UCWTFwhm_posY", resourceCulture);
            }
        }
        
        internal static string UCWTFwhm_title {
            get {
                return ResourceManager.GetString("UCWTFwhm_title", resourceCulture);
            }
        }
        
        internal static string UCWTFwhm_ToolName {
            get {
                return ResourceManager.GetString("UCWTFwhm_ToolName", resourceCulture);
            }
        }
        
        internal static string UCWTHistogram_ColumnCount {
            get {
                return ResourceManager.GetString("UCWTHistogram_ColumnCount", resourceCulture);
            }
        }
        
        internal static string UCWTHistogram_FirstColumn {
            get {
                return ResourceManager.GetString("UCWTHistogram_FirstColumn", resourceCulture);
            }
        }
        
        internal static string UCWTHistogram_invalidADU {
            get {
                return ResourceManager.GetString("UCWTHistogram_invalidADU", resourceCulture);
            }
        }
        
        internal static string UCWTHistogram_noImage {
            get {
                return ResourceManager.GetString("UCWTHistogram_noImage", resourceCulture);
            }
        }
        
        internal static string UCWTHistogram_saturated {
            get {
                return ResourceManager.GetString("UCWTHistogram_saturated", resourceCulture);
            }
        }
        
        internal static string UCWTHistogram_toolName {
            get {
                return ResourceManager.GetString("UCWTHistogram_toolName", resourceCulture);
            }
        }
        
        internal static string UCWTOperations_ToolName {
            get {
                return ResourceManager.GetString("UCWTOperations_ToolName", resourceCulture);
            }
        }
        
        internal static string UCWTStats_average {
            get {
                return ResourceManager.GetString("UCWTStats_average", resourceCulture);
            }
        }
        
        internal static string UCWTStats_max {
            get {
                return ResourceManager.GetString("UCWTStats_max", resourceCulture);
            }
        }
        
        internal static string UCWTStats_mean {
            get {
                return ResourceManager.GetString("UCWTStats_mean", resourceCulture);
            }
        }
        
        internal static string UCWTStats_min {
            get {
                return ResourceManager.GetString("UCWTStats_min", resourceCulture);
            }
        }
        
        internal static string UCWTStats_title {
            get {
                return ResourceManager.GetString("UCWTStats_title", resourceCulture);
            }
        }
        
        internal static string UCWTStats_toolName {
            get {
                return ResourceManager.GetString("UCWTStats_toolName", resourceCulture);
            }
        }
        
        internal static string UCWTStats_total {
            get {
                return ResourceManager.GetString("UCWTStats_total", resourceCulture);
            }
        }
        
        internal static string UCZoom_fit {
            get {
                return ResourceManager.GetString("UCZoom_fit", resourceCulture);
            }
        }
        
        internal static string UCZoom_parseError {
            get {
                return ResourceManager.GetString("UCZoom_parseError", resourceCulture);
            }
        }
        
        internal static string UnknownProcessId {
            get {
                return ResourceManager.GetString("UnknownProcessId", resourceCulture);
            }
        }
        
        internal static string UnknownUsisPropertyForDevice {
            get {
                return ResourceManager.GetString("UnknownUsisPropertyForDevice", resourceCulture);
            }
        }
        
        internal static string USIS_Device {
            get {
                return ResourceManager.GetString("USIS_Device", resourceCulture);
            }
        }
        
        internal static string Usis_NoDevice {
            get {
                return ResourceManager.GetString("Usis_NoDevice", resourceCulture);
            }
        }
        
        internal static string Usis_UpdateFirmwareConfirmation {
            get {
                return ResourceManager.GetString("Usis_UpdateFirmwareConfirmation", resourceCulture);
            }
        }
        
        internal static string USIS_ValueNotReach {
            get {
                return ResourceManager.GetString("USIS_ValueNotReach", resourceCulture);
            }
        }
        
        internal static string UsisDeviceReplyAnError {
            get {
                return ResourceManager.GetString("UsisDeviceReplyAnError", resourceCulture);
            }
        }
        
        internal static string UsisInvalidReply {
            get {
                return ResourceManager.GetString("UsisInvalidReply", resourceCulture);
            }
        }
        
        internal static string UsisNoAnswerReceived {
            get {
                return ResourceManager.GetString("UsisNoAnswerReceived", resourceCulture);
            }
        }
        
        internal static string UsisNonAcquisitionParametersWarning {
            get {
                return ResourceManager.GetString("UsisNonAcquisitionParametersWarning", resourceCulture);
            }
        }
        
        internal static string UWTS_Echelle {
            get {
                return ResourceManager.GetString("UWTS_Echelle", resourceCulture);
            }
        }
        
        internal static string Validate {
            get {
                return ResourceManager.GetString("Validate", resourceCulture);
            }
        }
        
        internal static string ViewTools {
            get {
                return ResourceManager.GetString("ViewTools", resourceCulture);
            }
        }
        
        internal static string VirtualKeyboard_StartOSK_error {
            get {
                return ResourceManager.GetString("VirtualKeyboard_StartOSK_error", resourceCulture);
            }
        }
        
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        internal static string WarningInvalidArea {
            get {
                return ResourceManager.GetString("WarningInvalidArea", resourceCulture);
            }
        }
        
        internal static string Wavelength {
            get {
                return ResourceManager.GetString("Wavelength", resourceCulture);
            }
        }
        
        internal static string Where_X_IsForImageNumber {
            get {
                return ResourceManager.GetString("Where_X_IsForImageNumber", resourceCulture);
            }
        }
        
        internal static string WidthCoefficient {
            get {
                return ResourceManager.GetString("WidthCoefficient", resourceCulture);
            }
        }
        
        internal static string Win_IrTools_RiCurve {
            get {
                return ResourceManager.GetString("Win_IrTools_RiCurve", resourceCulture);
            }
        }
        
        internal static string Win_IrTools_RiCurveSmoothed {
            get {
                return ResourceManager.GetString("Win_IrTools_RiCurveSmoothed", resourceCulture);
            }
        }
        
        internal static string Win_IrTools_SourceCorrected {
            get {
                return ResourceManager.GetString("Win_IrTools_SourceCorrected", resourceCulture);
            }
        }
        
        internal static string Win_irTools_WarnSourceObs_irCorrected {
            get {
                return ResourceManager.GetString("Win_irTools_WarnSourceObs_irCorrected", resourceCulture);
            }
        }
        
        internal static string Win_IrToolsCompute_Failure {
            get {
                return ResourceManager.GetString("Win_IrToolsCompute_Failure", resourceCulture);
            }
        }
        
        internal static string Win_IrToolsError_RequireSpectrum {
            get {
                return ResourceManager.GetString("Win_IrToolsError_RequireSpectrum", resourceCulture);
            }
        }
        
        internal static string Win_KeepCamera_SaveOld {
            get {
                return ResourceManager.GetString("Win_KeepCamera_SaveOld", resourceCulture);
            }
        }
        
        internal static string Win_KeepCamera_WarningMessage {
            get {
                return ResourceManager.GetString("Win_KeepCamera_WarningMessage", resourceCulture);
            }
        }
        
        internal static string Win_KeepInstrument_SaveOld {
            get {
                return ResourceManager.GetString("Win_KeepInstrument_SaveOld", resourceCulture);
            }
        }
        
        internal static string Win_KeepInstrument_WarningMessage {
            get {
                return ResourceManager.GetString("Win_KeepInstrument_WarningMessage", resourceCulture);
            }
        }
        
        internal static string Win_KeepObserver_Continue {
            get {
                return ResourceManager.GetString("Win_KeepObserver_Continue", resourceCulture);
            }
        }
        
        internal static string Win_KeepObserver_SaveOld {
            get {
                return ResourceManager.GetString("Win_KeepObserver_SaveOld", resourceCulture);
            }
        }
        
        internal static string Win_KeepObserver_WarningMessage {
            get {
                return ResourceManager.GetString("Win_KeepObserver_WarningMessage", resourceCulture);
            }
        }
        
        internal static string Win_KeepSite_SaveOld {
            get {
                return ResourceManager.GetString("Win_KeepSite_SaveOld", resourceCulture);
            }
        }
        
        internal static string Win_KeepSite_WarningMessage {
            get {
                return ResourceManager.GetString("Win_KeepSite_WarningMessage", resourceCulture);
            }
        }
        
        internal static string Win_KeepSpectroscope_SaveOld {
            get {
                return ResourceManager.GetString("Win_KeepSpectroscope_SaveOld", resourceCulture);
            }
        }
        
        internal static string Win_KeepSpectroscope_WarningMessage {
            get {
                return ResourceManager.GetString("Win_KeepSpectroscope_WarningMessage", resourceCulture);
            }
        }
        
        internal static string Win_KeepTelescope_SaveOld {
            get {
                return ResourceManager.GetString("Win_KeepTelescope_SaveOld", resourceCulture);
            }
        }
        
        internal static string Win_KeepTelescope_WarningMessage {
            get {
                return ResourceManager.GetString("Win_KeepTelescope_WarningMessage", resourceCulture);
            }
        }
        
        internal static string Win_Wavelength_buttonCancel {
            get {
                return ResourceManager.GetString("Win_Wavelength_buttonCancel", resourceCulture);
            }
        }
        
        internal static string Win_Wavelength_buttonValidate {
            get {
                return ResourceManager.GetString("Win_Wavelength_buttonValidate", resourceCulture);
            }
        }
        
        internal static string Win_Wavelength_labelPixel {
            get {
                return ResourceManager.GetString("Win_Wavelength_labelPixel", resourceCulture);
            }
        }
        
        internal static string Win_Wavelength_labelUnit {
            get {
                return ResourceManager.GetString("Win_Wavelength_labelUnit", resourceCulture);
            }
        }
        
        internal static string Win_Wavelength_labelWavelength {
            get {
                return ResourceManager.GetString("Win_Wavelength_labelWavelength", resourceCulture);
            }
        }
        
        internal static string Win_Wavelength_Title {
            get {
                return ResourceManager.GetString("Win_Wavelength_Title", resourceCulture);
            }
        }
        
        internal static string Win_Wavelength_Type {
            get {
                return ResourceManager.GetString("Win_Wavelength_Type", resourceCulture);
            }
        }
        
        internal static string WinAcq_disconnect {
            get {
                return ResourceManager.GetString("WinAcq_disconnect", resourceCulture);
            }
        }
        
        internal static string WinAcq_disconnectToolTip {
            get {
                return ResourceManager.GetString("WinAcq_disconnectToolTip", resourceCulture);
            }
        }
        
        internal static string WinArchivateObs_Title {
            get {
                return ResourceManager.GetString("WinArchivateObs_Title", resourceCulture);
            }
        }
        
        internal static string WinArchivateSession_Title {
            get {
                return ResourceManager.GetString("WinArchivateSession_Title", resourceCulture);
            }
        }
        
        internal static string WinCamConf_buttonChooseDevice_choose {
            get {
                return ResourceManager.GetString("WinCamConf_buttonChooseDevice_choose", resourceCulture);
            }
        }
        
        internal static string WinCamConf_buttonChooseDevice_disconnect {
            get {
                return ResourceManager.GetString("WinCamConf_buttonChooseDevice_disconnect", resourceCulture);
            }
        }
        
        internal static string WinCamConf_buttonCropError {
            get {
                return ResourceManager.GetString("WinCamConf_buttonCropError", resourceCulture);
            }
        }
        
        internal static string WinCamConf_buttonCropHorizontal {
            get {
                return ResourceManager.GetString("WinCamConf_buttonCropHorizontal", resourceCulture);
            }
        }
        
        internal static string WinCamConf_buttonCropVertical {
            get {
                return ResourceManager.GetString("WinCamConf_buttonCropVertical", resourceCulture);
            }
        }
        
        internal static string WinCamConf_flipHorizontal {
            get {
                return ResourceManager.GetString("WinCamConf_flipHorizontal", resourceCulture);
            }
        }
        
        internal static string WinCamConf_flipVertical {
            get {
                return ResourceManager.GetString("WinCamConf_flipVertical", resourceCulture);
            }
        }
        
        internal static string WinCamConf_Geometry {
            get {
                return ResourceManager.GetString("WinCamConf_Geometry", resourceCulture);
            }
        }
        
        internal static string WinCamConf_groupBoxAcqDevice {
            get {
                return ResourceManager.GetString("WinCamConf_groupBoxAcqDevice", resourceCulture);
            }
        }
        
        internal static string WinCamConf_groupBoxCrop {
            get {
                return ResourceManager.GetString("WinCamConf_groupBoxCrop", resourceCulture);
            }
        }
        
        internal static string WinCamConf_label_height {
            get {
                return ResourceManager.GetString("WinCamConf_label_height", resourceCulture);
            }
        }
        
        internal static string WinCamConf_label_width {
            get {
                return ResourceManager.GetString("WinCamConf_label_width", resourceCulture);
            }
        }
        
        internal static string WinCamConf_label_X {
            get {
                return ResourceManager.GetString("WinCamConf_label_X", resourceCulture);
            }
        }
        
        internal static string WinCamConf_label_Y {
            get {
                return ResourceManager.GetString("WinCamConf_label_Y", resourceCulture);
            }
        }
        
        internal static string WinCamConf_labelCurrent {
            get {
                return ResourceManager.GetString("WinCamConf_labelCurrent", resourceCulture);
            }
        }
        
        internal static string WinCamConf_Rotate {
            get {
                return ResourceManager.GetString("WinCamConf_Rotate", resourceCulture);
            }
        }
        
        internal static string WinCamConf_Title {
            get {
                return ResourceManager.GetString("WinCamConf_Title", resourceCulture);
            }
        }
        
        internal static string WinCamSel_buttonCancel {
            get {
                return ResourceManager.GetString("WinCamSel_buttonCancel", resourceCulture);
            }
        }
        
        internal static string WinCamSel_buttonConnect {
            get {
                return ResourceManager.GetString("WinCamSel_buttonConnect", resourceCulture);
            }
        }
        
        internal static string WinCamSel_DetectedDevice {
            get {
                return ResourceManager.GetString("WinCamSel_DetectedDevice", resourceCulture);
            }
        }
        
        internal static string WinCamSel_Title {
            get {
                return ResourceManager.GetString("WinCamSel_Title", resourceCulture);
            }
        }
        
        internal static string WinCreateObs_buttonCancel {
            get {
                return ResourceManager.GetString("WinCreateObs_buttonCancel", resourceCulture);
            }
        }
        
        internal static string WinCreateObs_buttonCreate {
            get {
                return ResourceManager.GetString("WinCreateObs_buttonCreate", resourceCulture);
            }
        }
        
        internal static string WinCreateObs_name {
            get {
                return ResourceManager.GetString("WinCreateObs_name", resourceCulture);
            }
        }
        
        internal static string WinCreateObs_preview {
            get {
                return ResourceManager.GetString("WinCreateObs_preview", resourceCulture);
            }
        }
        
        internal static string WinCreateObs_title {
            get {
                return ResourceManager.GetString("WinCreateObs_title", resourceCulture);
            }
        }
        
        internal static string WinCropManager_Current {
            get {
                return ResourceManager.GetString("WinCropManager_Current", resourceCulture);
            }
        }
        
        internal static string WinDevConf_buttonChooseDeviceRotator_choose {
            get {
                return ResourceManager.GetString("WinDevConf_buttonChooseDeviceRotator_choose", resourceCulture);
            }
        }
        
        internal static string WinDevConf_groupBoxDevice_Rotator {
            get {
                return ResourceManager.GetString("WinDevConf_groupBoxDevice_Rotator", resourceCulture);
            }
        }
        
        internal static string WinDevSel_FilterWheelTitle {
            get {
                return ResourceManager.GetString("WinDevSel_FilterWheelTitle", resourceCulture);
            }
        }
        
        internal static string WinDevSel_RotatorTitle {
            get {
                return ResourceManager.GetString("WinDevSel_RotatorTitle", resourceCulture);
            }
        }
        
        internal static string Window_CreateLine_Cancel {
            get {
                return ResourceManager.GetString("Window_CreateLine_Cancel", resourceCulture);
            }
        }
        
        internal static string Window_CreateLine_NewLine {
            get {
                return ResourceManager.GetString("Window_CreateLine_NewLine", resourceCulture);
            }
        }
        
        internal static string Window_CreateLine_Ok {
            get {
                return ResourceManager.GetString("Window_CreateLine_Ok", resourceCulture);
            }
        }
        
        internal static string Window_CreateLine_Title {
            get {
                return ResourceManager.GetString("Window_CreateLine_Title", resourceCulture);
            }
        }
        
        internal static string Window_ProcessLog_Title {
            get {
                return ResourceManager.GetString("Window_ProcessLog_Title", resourceCulture);
            }
        }
        
        internal static string WindowAbout_credit {
            get {
                return ResourceManager.GetString("WindowAbout_credit", resourceCulture);
            }
        }
        
        internal static string WindowAbout_fc {
            get {
                return ResourceManager.GetString("WindowAbout_fc", resourceCulture);
            }
        }
        
        internal static string WindowAbout_label_cbuil {
            get {
                return ResourceManager.GetString("WindowAbout_label_cbuil", resourceCulture);
            }
        }
        
        internal static string WindowAbout_label_fb {
            get {
                return ResourceManager.GetString("WindowAbout_label_fb", resourceCulture);
            }
        }
        
        internal static string WindowAbout_label_jm {
            get {
                return ResourceManager.GetString("WindowAbout_label_jm", resourceCulture);
            }
        }
        
        internal static string WindowAbout_label_MilaVio {
            get {
                return ResourceManager.GetString("WindowAbout_label_MilaVio", resourceCulture);
            }
        }
        
        internal static string WindowAbout_label_MilaVioDescription {
            get {
                return ResourceManager.GetString("WindowAbout_label_MilaVioDescription", resourceCulture);
            }
        }
        
        internal static string WindowAbout_label_MilaVioDescription2 {
            get {
                return ResourceManager.GetString("WindowAbout_label_MilaVioDescription2", resourceCulture);
            }
        }
        
        internal static string WindowAbout_label_version {
            get {
                return ResourceManager.GetString("WindowAbout_label_version", resourceCulture);
            }
        }
        
        internal static string WindowAbout_nd {
            get {
                return ResourceManager.GetString("WindowAbout_nd", resourceCulture);
            }
        }
        
        internal static string WindowAbout_thanks {
            get {
                return ResourceManager.GetString("WindowAbout_thanks", resourceCulture);
            }
        }
        
        internal static string WindowAbout_Title {
            get {
                return ResourceManager.GetString("WindowAbout_Title", resourceCulture);
            }
        }
        
        internal static string Windows_AssignLinesList_CreateNewList {
            get {
                return ResourceManager.GetString("Windows_AssignLinesList_CreateNewList", resourceCulture);
            }
        }
        
        internal static string Windows_AssignLinesList_ListToUpdate {
            get {
                return ResourceManager.GetString("Windows_AssignLinesList_ListToUpdate", resourceCulture);
            }
        }
        
        internal static string Windows_AssignLinesList_Title {
            get {
                return ResourceManager.GetString("Windows_AssignLinesList_Title", resourceCulture);
            }
        }
        
        internal static string Windows_AssignLinesList_Update {
            get {
                return ResourceManager.GetString("Windows_AssignLinesList_Update", resourceCulture);
            }
        }
        
        internal static string Windows_SelectLinesList_Title {
            get {
                return ResourceManager.GetString("Windows_SelectLinesList_Title", resourceCulture);
            }
        }
        
        internal static string WinNewDevice_cancel {
            get {
                return ResourceManager.GetString("WinNewDevice_cancel", resourceCulture);
            }
        }
        
        internal static string WinNewDevice_create {
            get {
                return ResourceManager.GetString("WinNewDevice_create", resourceCulture);
            }
        }
        
        internal static string WinNewDevice_name {
            get {
                return ResourceManager.GetString("WinNewDevice_name", resourceCulture);
            }
        }
        
        internal static string WinNewDevice_NewCamera {
            get {
                return ResourceManager.GetString("WinNewDevice_NewCamera", resourceCulture);
            }
        }
        
        internal static string WinNewDevice_NewSpectro {
            get {
                return ResourceManager.GetString("WinNewDevice_NewSpectro", resourceCulture);
            }
        }
        
        internal static string WinNewDevice_NewTelescope {
            get {
                return ResourceManager.GetString("WinNewDevice_NewTelescope", resourceCulture);
            }
        }
        
        internal static string WinNewObserver_cancel {
            get {
                return ResourceManager.GetString("WinNewObserver_cancel", resourceCulture);
            }
        }
        
        internal static string WinNewObserver_create {
            get {
                return ResourceManager.GetString("WinNewObserver_create", resourceCulture);
            }
        }
        
        internal static string WinNewObserver_name {
            get {
                return ResourceManager.GetString("WinNewObserver_name", resourceCulture);
            }
        }
        
        internal static string WinNewObserver_title {
            get {
                return ResourceManager.GetString("WinNewObserver_title", resourceCulture);
            }
        }
        
        internal static string WinNewSite_cancel {
            get {
                return ResourceManager.GetString("WinNewSite_cancel", resourceCulture);
            }
        }
        
        internal static string WinNewSite_create {
            get {
                return ResourceManager.GetString("WinNewSite_create", resourceCulture);
            }
        }
        
        internal static string WinNewSite_title {
            get {
                return ResourceManager.GetString("WinNewSite_title", resourceCulture);
            }
        }
        
        internal static string WinNotepad_addDateTime {
            get {
                return ResourceManager.GetString("WinNotepad_addDateTime", resourceCulture);
            }
        }
        
        internal static string WinNotepad_applyTemplate {
            get {
                return ResourceManager.GetString("WinNotepad_applyTemplate", resourceCulture);
            }
        }
        
        internal static string WinNotepad_applyTemplateErrorOpeningFile {
            get {
                return ResourceManager.GetString("WinNotepad_applyTemplateErrorOpeningFile", resourceCulture);
            }
        }
        
        internal static string WinSaveImage_applyThreshold {
            get {
                return ResourceManager.GetString("WinSaveImage_applyThreshold", resourceCulture);
            }
        }
        
        internal static string WinSaveImage_buttonFilename {
            get {
                return ResourceManager.GetString("WinSaveImage_buttonFilename", resourceCulture);
            }
        }
        
        internal static string WinSaveImage_cancel {
            get {
                return ResourceManager.GetString("WinSaveImage_cancel", resourceCulture);
            }
        }
        
        internal static string WinSaveImage_format {
            get {
                return ResourceManager.GetString("WinSaveImage_format", resourceCulture);
            }
        }
        
        internal static string WinSaveImage_save {
            get {
                return ResourceManager.GetString("WinSaveImage_save", resourceCulture);
            }
        }
        
        internal static string WinSaveImage_title {
            get {
                return ResourceManager.GetString("WinSaveImage_title", resourceCulture);
            }
        }
        
        internal static string WinSpectrumChartCreated_chart {
            get {
                return ResourceManager.GetString("WinSpectrumChartCreated_chart", resourceCulture);
            }
        }
        
        internal static string WinSpectrumChartCreated_folder {
            get {
                return ResourceManager.GetString("WinSpectrumChartCreated_folder", resourceCulture);
            }
        }
        
        internal static string WinSpectrumChartCreated_Title {
            get {
                return ResourceManager.GetString("WinSpectrumChartCreated_Title", resourceCulture);
            }
        }
        
        internal static string WinStepParamSelection_source_name {
            get {
                return ResourceManager.GetString("WinStepParamSelection_source_name", resourceCulture);
            }
        }
        
        internal static string WinStepParamSelection_title {
            get {
                return ResourceManager.GetString("WinStepParamSelection_title", resourceCulture);
            }
        }
        
        internal static string Wnd_DeviceList_Title {
            get {
                return ResourceManager.GetString("Wnd_DeviceList_Title", resourceCulture);
            }
        }
        
        internal static string Wnd_FitViewer_buttonLoad {
            get {
                return ResourceManager.GetString("Wnd_FitViewer_buttonLoad", resourceCulture);
            }
        }
        
        internal static string Wnd_FitViewer_expanderHeader {
            get {
                return ResourceManager.GetString("Wnd_FitViewer_expanderHeader", resourceCulture);
            }
        }
        
        internal static string Wnd_FitViewer_labelFilename {
            get {
                return ResourceManager.GetString("Wnd_FitViewer_labelFilename", resourceCulture);
            }
        }
        
        internal static string Wnd_FitViewer_title {
            get {
                return ResourceManager.GetString("Wnd_FitViewer_title", resourceCulture);
            }
        }
        
        internal static string Wnd_RiBuilder_title {
            get {
                return ResourceManager.GetString("Wnd_RiBuilder_title", resourceCulture);
            }
        }
        
        internal static string WndAutoCalibrationTool_Name {
            get {
                return ResourceManager.GetString("WndAutoCalibrationTool_Name", resourceCulture);
            }
        }
        
        internal static string WndCrop_ErrorLoadingFile {
            get {
                return ResourceManager.GetString("WndCrop_ErrorLoadingFile", resourceCulture);
            }
        }
        
        internal static string WndCrop_FileAddedToObservation {
            get {
                return ResourceManager.GetString("WndCrop_FileAddedToObservation", resourceCulture);
            }
        }
        
        internal static string WndCrop_FileCropped {
            get {
                return ResourceManager.GetString("WndCrop_FileCropped", resourceCulture);
            }
        }
        
        internal static string WndCrop_FileCroppedSaveError {
            get {
                return ResourceManager.GetString("WndCrop_FileCroppedSaveError", resourceCulture);
            }
        }
        
        internal static string WndCrop_SetArea {
            get {
                return ResourceManager.GetString("WndCrop_SetArea", resourceCulture);
            }
        }
        
        internal static string WndCrop_SkippingFile {
            get {
                return ResourceManager.GetString("WndCrop_SkippingFile", resourceCulture);
            }
        }
        
        internal static string WndFitViewer_LoadFile_Error {
            get {
                return ResourceManager.GetString("WndFitViewer_LoadFile_Error", resourceCulture);
            }
        }
        
        internal static string WndFitViewer_LoadHeaderError {
            get {
                return ResourceManager.GetString("WndFitViewer_LoadHeaderError", resourceCulture);
            }
        }
        
        internal static string WndMain_button_acquisition {
            get {
                return ResourceManager.GetString("WndMain_button_acquisition", resourceCulture);
            }
        }
        
        internal static string WndMain_button_session {
            get {
                return ResourceManager.GetString("WndMain_button_session", resourceCulture);
            }
        }
        
        internal static string WndMain_menuitem_about {
            get {
                return ResourceManager.GetString("WndMain_menuitem_about", resourceCulture);
            }
        }
        
        internal static string WndMain_menuitem_configSoftware {
            get {
                return ResourceManager.GetString("WndMain_menuitem_configSoftware", resourceCulture);
            }
        }
        
        internal static string WndMain_menuitem_devices {
            get {
                return ResourceManager.GetString("WndMain_menuitem_devices", resourceCulture);
            }
        }
        
        internal static string WndMain_menuitem_files {
            get {
                return ResourceManager.GetString("WndMain_menuitem_files", resourceCulture);
            }
        }
        
        internal static string WndMain_menuitem_fitViewer {
            get {
                return ResourceManager.GetString("WndMain_menuitem_fitViewer", resourceCulture);
            }
        }
        
        internal static string WndMain_menuitem_open_fits {
            get {
                return ResourceManager.GetString("WndMain_menuitem_open_fits", resourceCulture);
            }
        }
        
        internal static string WndMain_menuitem_open_obs {
            get {
                return ResourceManager.GetString("WndMain_menuitem_open_obs", resourceCulture);
            }
        }
        
        internal static string WndMain_menuitem_tools {
            get {
                return ResourceManager.GetString("WndMain_menuitem_tools", resourceCulture);
            }
        }
        
        internal static string WndMain_menuitem_tools_files {
            get {
                return ResourceManager.GetString("WndMain_menuitem_tools_files", resourceCulture);
            }
        }
        
        internal static string WndMain_menuitem_tools_virtualKeyboard {
            get {
                return ResourceManager.GetString("WndMain_menuitem_tools_virtualKeyboard", resourceCulture);
            }
        }
        
        internal static string WndMain_newAcquisitionTitle {
            get {
                return ResourceManager.GetString("WndMain_newAcquisitionTitle", resourceCulture);
            }
        }
        
        internal static string WndMain_newSessionTitle {
            get {
                return ResourceManager.GetString("WndMain_newSessionTitle", resourceCulture);
            }
        }
        
        internal static string WndMain_Title {
            get {
                return ResourceManager.GetString("WndMain_Title", resourceCulture);
            }
        }
        
        internal static string WndResponseBuilderSourceSelector_Browse {
            get {
                return ResourceManager.GetString("WndResponseBuilderSourceSelector_Browse", resourceCulture);
            }
        }
        
        internal static string WndResponseBuilderSourceSelector_FitsFile {
            get {
                return ResourceManager.GetString("WndResponseBuilderSourceSelector_FitsFile", resourceCulture);
            }
        }
        
        internal static string WndResponseBuilderSourceSelector_Title {
            get {
                return ResourceManager.GetString("WndResponseBuilderSourceSelector_Title", resourceCulture);
            }
        }
        
        internal static string WndRIB_BalmerLines {
            get {
                return ResourceManager.GetString("WndRIB_BalmerLines", resourceCulture);
            }
        }
        
        internal static string WndRIB_Bounds {
            get {
                return ResourceManager.GetString("WndRIB_Bounds", resourceCulture);
            }
        }
        
        internal static string WndRIB_Coarse {
            get {
                return ResourceManager.GetString("WndRIB_Coarse", resourceCulture);
            }
        }
        
        internal static string WndRIB_Continuum {
            get {
                return ResourceManager.GetString("WndRIB_Continuum", resourceCulture);
            }
        }
        
        internal static string WndRIB_Fine {
            get {
                return ResourceManager.GetString("WndRIB_Fine", resourceCulture);
            }
        }
        
        internal static string WndRIB_FromFiles {
            get {
                return ResourceManager.GetString("WndRIB_FromFiles", resourceCulture);
            }
        }
        
        internal static string WndRIB_FromObs {
            get {
                return ResourceManager.GetString("WndRIB_FromObs", resourceCulture);
            }
        }
        
        internal static string WndRIB_High {
            get {
                return ResourceManager.GetString("WndRIB_High", resourceCulture);
            }
        }
        
        internal static string WndRIB_Lines {
            get {
                return ResourceManager.GetString("WndRIB_Lines", resourceCulture);
            }
        }
        
        internal static string WndRIB_Low {
            get {
                return ResourceManager.GetString("WndRIB_Low", resourceCulture);
            }
        }
        
        internal static string WndRIB_Reference {
            get {
                return ResourceManager.GetString("WndRIB_Reference", resourceCulture);
            }
        }
        
        internal static string WndRIB_Response {
            get {
                return ResourceManager.GetString("WndRIB_Response", resourceCulture);
            }
        }
        
        internal static string WndRIB_Source {
            get {
                return ResourceManager.GetString("WndRIB_Source", resourceCulture);
            }
        }
        
        internal static string WndRIB_TelluricBands {
            get {
                return ResourceManager.GetString("WndRIB_TelluricBands", resourceCulture);
            }
        }
        
        internal static string WndSelectBasket_Cancel {
            get {
                return ResourceManager.GetString("WndSelectBasket_Cancel", resourceCulture);
            }
        }
        
        internal static string WndSelectBasket_Ok {
            get {
                return ResourceManager.GetString("WndSelectBasket_Ok", resourceCulture);
            }
        }
        
        internal static string WndSelectBasket_Title {
            get {
                return ResourceManager.GetString("WndSelectBasket_Title", resourceCulture);
            }
        }
        
        internal static string WndSeqCreator_ButtonCancel {
            get {
                return ResourceManager.GetString("WndSeqCreator_ButtonCancel", resourceCulture);
            }
        }
        
        internal static string WndSeqCreator_ButtonCreate {
            get {
                return ResourceManager.GetString("WndSeqCreator_ButtonCreate", resourceCulture);
            }
        }
    }
}
