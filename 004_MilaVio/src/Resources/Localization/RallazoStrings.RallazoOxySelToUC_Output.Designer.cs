namespace MilaVio.Resources.Localization {
    using System;
    
    
    internal partial class RallazoStrings {
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error : The azimut is not correct when trying to get the selection window position in Oxyplot graphs.
        /// </summary>
        internal static string RallazoOxySel_GetAreaError {
            get {
                return ResourceManager.GetString("RallazoOxySel_GetAreaError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when loading XML data {0}.
        /// </summary>
        internal static string RallazoProcess_XmlRead_error {
            get {
                return ResourceManager.GetString("RallazoProcess_XmlRead_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à An image basket named {0} is already added in the session.
        /// </summary>
        internal static string RallazoProcessBaskets_CreateImageBasket_alreadyExist {
            get {
                return ResourceManager.GetString("RallazoProcessBaskets_CreateImageBasket_alreadyExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when writing XML data {0} : {1}.
        /// </summary>
        internal static string RallazoProcessData_XmlWrite_error {
            get {
                return ResourceManager.GetString("RallazoProcessData_XmlWrite_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Alpy600_1.
        /// </summary>
        internal static string RallazoProcessInventory_Alpy600_1 {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_Alpy600_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à eShel_1.
        /// </summary>
        internal static string RallazoProcessInventory_eShel_1 {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_eShel_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Imaging_1.
        /// </summary>
        internal static string RallazoProcessInventory_Imaging_1 {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_Imaging_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ImagingColor_1.
        /// </summary>
        internal static string RallazoProcessInventory_ImagingColor_1 {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_ImagingColor_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Lisa.
        /// </summary>
        internal static string RallazoProcessInventory_Lisa {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_Lisa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Polarimetry_1.
        /// </summary>
        internal static string RallazoProcessInventory_Polarimetry_1 {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_Polarimetry_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Polarimetry_2.
        /// </summary>
        internal static string RallazoProcessInventory_Polarimetry_2 {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_Polarimetry_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when reading inventory description file {0}.
        /// </summary>
        internal static string RallazoProcessInventory_ReadFile_error {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_ReadFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Uvex.
        /// </summary>
        internal static string RallazoProcessInventory_Uvex {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_Uvex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à WhoppShel.
        /// </summary>
        internal static string RallazoProcessInventory_WhoppShel {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_WhoppShel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when writing inventory description file {0}.
        /// </summary>
        internal static string RallazoProcessInventory_WriteFile_error {
            get {
                return ResourceManager.GetString("RallazoProcessInventory_WriteFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stack.
        /// </summary>
        internal static string RallazoProcessStack_Compute {
            get {
                return ResourceManager.GetString("RallazoProcessStack_Compute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Blaze.
        /// </summary>
        internal static string RallazoProcessStep_blaze {
            get {
                return ResourceManager.GetString("RallazoProcessStep_blaze", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à CMOS.
        /// </summary>
        internal static string RallazoProcessStep_CMOS {
            get {
                return ResourceManager.GetString("RallazoProcessStep_CMOS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Colorization.
        /// </summary>
        internal static string RallazoProcessStep_colorization {
            get {
                return ResourceManager.GetString("RallazoProcessStep_colorization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Crop.
        /// </summary>
        internal static string RallazoProcessStep_crop {
            get {
                return ResourceManager.GetString("RallazoProcessStep_crop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dark.
        /// </summary>
        internal static string RallazoProcessStep_dark {
            get {
                return ResourceManager.GetString("RallazoProcessStep_dark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à eShel/Calib/Detection.
        /// </summary>
        internal static string RallazoProcessStep_eShelCalibDetection {
            get {
                return ResourceManager.GetString("RallazoProcessStep_eShelCalibDetection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à eShel/Calib/Ir.
        /// </summary>
        internal static string RallazoProcessStep_eShelCalibIR {
            get {
                return ResourceManager.GetString("RallazoProcessStep_eShelCalibIR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à eShel/Calib/X.
        /// </summary>
        internal static string RallazoProcessStep_eShelCalibX {
            get {
                return ResourceManager.GetString("RallazoProcessStep_eShelCalibX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à eShel/ReferenceOrder.
        /// </summary>
        internal static string RallazoProcessStep_eShelReferenceOrder {
            get {
                return ResourceManager.GetString("RallazoProcessStep_eShelReferenceOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Extraction.
        /// </summary>
        internal static string RallazoProcessStep_extraction {
            get {
                return ResourceManager.GetString("RallazoProcessStep_extraction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Final.
        /// </summary>
        internal static string RallazoProcessStep_final {
            get {
                return ResourceManager.GetString("RallazoProcessStep_final", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Flat.
        /// </summary>
        internal static string RallazoProcessStep_flat {
            get {
                return ResourceManager.GetString("RallazoProcessStep_flat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Geometry eShel.
        /// </summary>
        internal static string RallazoProcessStep_GeometryEshel {
            get {
                return ResourceManager.GetString("RallazoProcessStep_GeometryEshel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Global.
        /// </summary>
        internal static string RallazoProcessStep_global {
            get {
                return ResourceManager.GetString("RallazoProcessStep_global", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à UV / IR / Spectral Response.
        /// </summary>
        internal static string RallazoProcessStep_IR {
            get {
                return ResourceManager.GetString("RallazoProcessStep_IR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Master.
        /// </summary>
        internal static string RallazoProcessStep_master {
            get {
                return ResourceManager.GetString("RallazoProcessStep_master", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Offset.
        /// </summary>
        internal static string RallazoProcessStep_offset {
            get {
                return ResourceManager.GetString("RallazoProcessStep_offset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Order Detection.
        /// </summary>
        internal static string RallazoProcessStep_OrderDetection {
            get {
                return ResourceManager.GetString("RallazoProcessStep_OrderDetection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Order extraction.
        /// </summary>
        internal static string RallazoProcessStep_OrdersExtraction {
            get {
                return ResourceManager.GetString("RallazoProcessStep_OrdersExtraction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Photometry.
        /// </summary>
        internal static string RallazoProcessStep_photometry {
            get {
                return ResourceManager.GetString("RallazoProcessStep_photometry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Polarimetry.
        /// </summary>
        internal static string RallazoProcessStep_polarimetry {
            get {
                return ResourceManager.GetString("RallazoProcessStep_polarimetry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Preprocessed.
        /// </summary>
        internal static string RallazoProcessStep_preprocess {
            get {
                return ResourceManager.GetString("RallazoProcessStep_preprocess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Registration.
        /// </summary>
        internal static string RallazoProcessStep_registration {
            get {
                return ResourceManager.GetString("RallazoProcessStep_registration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Scaling.
        /// </summary>
        internal static string RallazoProcessStep_scale {
            get {
                return ResourceManager.GetString("RallazoProcessStep_scale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Subtracted from the Sky.
        /// </summary>
        internal static string RallazoProcessStep_skyed {
            get {
                return ResourceManager.GetString("RallazoProcessStep_skyed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stacking.
        /// </summary>
        internal static string RallazoProcessStep_stacking {
            get {
                return ResourceManager.GetString("RallazoProcessStep_stacking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Thermal.
        /// </summary>
        internal static string RallazoProcessStep_thermal {
            get {
                return ResourceManager.GetString("RallazoProcessStep_thermal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Transformed.
        /// </summary>
        internal static string RallazoProcessStep_transformed {
            get {
                return ResourceManager.GetString("RallazoProcessStep_transformed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unknown step.
        /// </summary>
        internal static string RallazoProcessStep_unknown {
            get {
                return ResourceManager.GetString("RallazoProcessStep_unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Wavelength.
        /// </summary>
        internal static string RallazoProcessStep_Wavelength {
            get {
                return ResourceManager.GetString("RallazoProcessStep_Wavelength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Registration Data XML read error {0}.
        /// </summary>
        internal static string RallazoRegistrationData_XmlRead_error {
            get {
                return ResourceManager.GetString("RallazoRegistrationData_XmlRead_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Registration Data XML write error {0}.
        /// </summary>
        internal static string RallazoRegistrationData_XmlWrite_error {
            get {
                return ResourceManager.GetString("RallazoRegistrationData_XmlWrite_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a folder.
        /// </summary>
        internal static string RallazoSelectFolderDlg_selectFolder {
            get {
                return ResourceManager.GetString("RallazoSelectFolderDlg_selectFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when displaying the dialog box.
        /// </summary>
        internal static string RallazoSelectFolderDlg_Show_error {
            get {
                return ResourceManager.GetString("RallazoSelectFolderDlg_Show_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when creating a new observation.
        /// </summary>
        internal static string RallazoSession_AddNewObservation_failure {
            get {
                return ResourceManager.GetString("RallazoSession_AddNewObservation_failure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The observation folder {0} does not exist.
        /// </summary>
        internal static string RallazoSession_AddNewObservation_InexistingFolder {
            get {
                return ResourceManager.GetString("RallazoSession_AddNewObservation_InexistingFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Note load error {0}.
        /// </summary>
        internal static string RallazoSession_LoadNotes_error {
            get {
                return ResourceManager.GetString("RallazoSession_LoadNotes_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reading configuration file: {0} fails {1}.
        /// </summary>
        internal static string RallazoSession_loadXml_error {
            get {
                return ResourceManager.GetString("RallazoSession_loadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Invalid XML file (secontext expected) {0}.
        /// </summary>
        internal static string RallazoSession_loadXml_invalidFile {
            get {
                return ResourceManager.GetString("RallazoSession_loadXml_invalidFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reading configuration file: Observation {0} fails.
        /// </summary>
        internal static string RallazoSession_loadXmlObservation_error {
            get {
                return ResourceManager.GetString("RallazoSession_loadXmlObservation_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Note save error {0}.
        /// </summary>
        internal static string RallazoSession_SaveNote_error {
            get {
                return ResourceManager.GetString("RallazoSession_SaveNote_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Writing configuration file: {0} fails {1}.
        /// </summary>
        internal static string RallazoSession_saveXml_error {
            get {
                return ResourceManager.GetString("RallazoSession_saveXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Configuration file save to {0}.
        /// </summary>
        internal static string RallazoSession_saveXml_success {
            get {
                return ResourceManager.GetString("RallazoSession_saveXml_success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reading setup: SiteName tag not found or incorrect&lt;br/&gt;Telescope name not found or miscounted&lt;br/&gt;Telescope aperture not found or incorrect&lt;br/&gt;Telescope focal length not found or incorrect&lt;br/&gt;.
        /// </summary>
        internal static string RallazoSessionContext_readXml_attributeError {
            get {
                return ResourceManager.GetString("RallazoSessionContext_readXml_attributeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reading configuration file: secontext fails {0}.
        /// </summary>
        internal static string RallazoSessionContext_readXml_error {
            get {
                return ResourceManager.GetString("RallazoSessionContext_readXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when saving session setup : {0}.
        /// </summary>
        internal static string RallazoSessionContext_writeXml_error {
            get {
                return ResourceManager.GetString("RallazoSessionContext_writeXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à You must change observation name because the name already exist.
        /// </summary>
        internal static string RallazoSessionWarningSameObservationName {
            get {
                return ResourceManager.GetString("RallazoSessionWarningSameObservationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Load Observer failure : Load Site file&lt;br/&gt;{0}.
        /// </summary>
        internal static string RallazoSite_LoadXml_error {
            get {
                return ResourceManager.GetString("RallazoSite_LoadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Xml file can not be read {0}.
        /// </summary>
        internal static string RallazoSite_ReadXml_error {
            get {
                return ResourceManager.GetString("RallazoSite_ReadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Xml file error: Site altitude error &lt;br/&gt;Altitude must be in the range [-400, 10000] m.
        /// </summary>
        internal static string RallazoSite_ReadXml_InvalidAltitude {
            get {
                return ResourceManager.GetString("RallazoSite_ReadXml_InvalidAltitude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Xml file error: Site latitude error &lt;br/&gt;Format  : ±DDMM&lt;br/&gt;Longitude sign must be "+" or "-" but {0} found&lt;br/&gt;Latitude must be in the range: [-90°, 90°].
        /// </summary>
        internal static string RallazoSite_ReadXml_InvalidLatitude {
            get {
                return ResourceManager.GetString("RallazoSite_ReadXml_InvalidLatitude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Xml file error: Site longitude error &lt;br/&gt; format : ±DDDMM&lt;br/&gt;Longitude sign must be "+" or "-" &lt;br/&gt;Value read {0}&lt;br/&gt;Longitude must be in the range [-180°, 180°].
        /// </summary>
        internal static string RallazoSite_ReadXml_InvalidLongitude {
            get {
                return ResourceManager.GetString("RallazoSite_ReadXml_InvalidLongitude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Xml file qrror: Site {0} not found!.
        /// </summary>
        internal static string RallazoSite_ReadXml_NodeNotFound {
            get {
                return ResourceManager.GetString("RallazoSite_ReadXml_NodeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Save Observer to {0}.
        /// </summary>
        internal static string RallazoSite_SaveXml_error {
            get {
                return ResourceManager.GetString("RallazoSite_SaveXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Site file can not be written {0}.
        /// </summary>
        internal static string RallazoSite_WriteXml_error {
            get {
                return ResourceManager.GetString("RallazoSite_WriteXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error in Spectrograph XML file reading &lt;br/&gt;&lt;br/&gt;{0}.
        /// </summary>
        internal static string RallazoSpectroscope_ReadXml_error {
            get {
                return ResourceManager.GetString("RallazoSpectroscope_ReadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Format not correct in telescope description file&lt;br/&gt;Spectrograph node&lt;br/&gt;{0} not found!.
        /// </summary>
        internal static string RallazoSpectroscope_ReadXml_NodeNotFound {
            get {
                return ResourceManager.GetString("RallazoSpectroscope_ReadXml_NodeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Invalid XML value for slit!.
        /// </summary>
        internal static string RallazoSpectroscope_ReadXml_SlitInvalid {
            get {
                return ResourceManager.GetString("RallazoSpectroscope_ReadXml_SlitInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Spectrograph XML file save error &lt;br/&gt;&lt;br/&gt;{0}.
        /// </summary>
        internal static string RallazoSpectroscope_WriteXml_error {
            get {
                return ResourceManager.GetString("RallazoSpectroscope_WriteXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when reading XML file&lt;br/&gt;&lt;br/&gt;{0}.
        /// </summary>
        internal static string RallazoTelescope_ReadXml_error {
            get {
                return ResourceManager.GetString("RallazoTelescope_ReadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Format not correct in telescope description file&lt;br/&gt;Invalid pupil diameter&lt;br/&gt;Exptected [2, 1000]cm&lt;br/&gt;Found  {0}.
        /// </summary>
        internal static string RallazoTelescope_ReadXml_InvalidDiameter {
            get {
                return ResourceManager.GetString("RallazoTelescope_ReadXml_InvalidDiameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Format not correct in telescope description file&lt;br/&gt;Invalid focal length&lt;br/&gt;Exptected [50, 100000]mm&lt;br/&gt;Found {0}.
        /// </summary>
        internal static string RallazoTelescope_ReadXml_InvalidFocal {
            get {
                return ResourceManager.GetString("RallazoTelescope_ReadXml_InvalidFocal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Format not correct in telescope description file&lt;br/&gt;Telescope node&lt;br/&gt;{0} not found!.
        /// </summary>
        internal static string RallazoTelescope_ReadXml_NodeNotFound {
            get {
                return ResourceManager.GetString("RallazoTelescope_ReadXml_NodeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when writing XML data {0}.
        /// </summary>
        internal static string RallazoTelescope_WriteXml_error {
            get {
                return ResourceManager.GetString("RallazoTelescope_WriteXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SideReaLight.%s.xml: FindNode() failed for node {0}.
        /// </summary>
        internal static string RallazoXmlFile_FindNode_error {
            get {
                return ResourceManager.GetString("RallazoXmlFile_FindNode_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SideReaLight.%s.xml: SetAttribute() failed for attribut{0}.
        /// </summary>
        internal static string RallazoXmlFile_SetAttribute_error {
            get {
                return ResourceManager.GetString("RallazoXmlFile_SetAttribute_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Open connexion with the camera automatically at software startup..
        /// </summary>
        internal static string StartupCameraConnexion {
            get {
                return ResourceManager.GetString("StartupCameraConnexion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Status : SIDErostat&lt;br/&gt;Open connexion with the camera automatically at software startup.
        /// </summary>
        internal static string StartupCameraConnexionTooltip {
            get {
                return ResourceManager.GetString("StartupCameraConnexionTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stop all devices.
        /// </summary>
        internal static string StopAllMotors {
            get {
                return ResourceManager.GetString("StopAllMotors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stop all motors.
        /// </summary>
        internal static string StopMotors {
            get {
                return ResourceManager.GetString("StopMotors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à You should use {0} editor pages to modify your file manually..
        /// </summary>
        internal static string TelluricFileResetWarning {
            get {
                return ResourceManager.GetString("TelluricFileResetWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when reading the Telluric Ranges file.
        ///The file will be erased!.
        /// </summary>
        internal static string TelluricInitialisationError {
            get {
                return ResourceManager.GetString("TelluricInitialisationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Telluric Range %d..
        /// </summary>
        internal static string TelluricRangeCreation {
            get {
                return ResourceManager.GetString("TelluricRangeCreation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when reading telluric range file.&lt;br/&gt;It will be erased..
        /// </summary>
        internal static string TelluricRangeReadError {
            get {
                return ResourceManager.GetString("TelluricRangeReadError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when reading the Telluric Ranges file.
        ///The file will be renamed!.
        /// </summary>
        internal static string TelluricRangesFileReadError {
            get {
                return ResourceManager.GetString("TelluricRangesFileReadError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when writing the Telluric Ranges file..
        /// </summary>
        internal static string TelluricRangesFileWriteError {
            get {
                return ResourceManager.GetString("TelluricRangesFileWriteError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Theoretical.
        /// </summary>
        internal static string Theoretical {
            get {
                return ResourceManager.GetString("Theoretical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when connecting to the camera : {0}.
        /// </summary>
        internal static string TISCamera_ConnectToDevice_failureCause {
            get {
                return ResourceManager.GetString("TISCamera_ConnectToDevice_failureCause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when calling get device image : {0}.
        /// </summary>
        internal static string TISCAmera_GetImage_emptyImage {
            get {
                return ResourceManager.GetString("TISCAmera_GetImage_emptyImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when running an exposure : {0}.
        /// </summary>
        internal static string TISCamera_StartExposure_exposureFailed {
            get {
                return ResourceManager.GetString("TISCamera_StartExposure_exposureFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Requested exposure {0}s is out of the limits [{1}, {2}] s. Using {3}s.
        /// </summary>
        internal static string TISCamera_StartExposure_exposureLimit {
            get {
                return ResourceManager.GetString("TISCamera_StartExposure_exposureLimit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à To.
        /// </summary>
        internal static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Lock reload.
        /// </summary>
        internal static string Tools_UCLogViewer_button_lock {
            get {
                return ResourceManager.GetString("Tools_UCLogViewer_button_lock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Open log root folder.
        /// </summary>
        internal static string Tools_UCLogViewer_button_openLog {
            get {
                return ResourceManager.GetString("Tools_UCLogViewer_button_openLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible d&apos;ouvrir le dossier.&lt;br/&gt;{0}.
        /// </summary>
        internal static string Tools_UCLogViewer_openLogError {
            get {
                return ResourceManager.GetString("Tools_UCLogViewer_openLogError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ready.
        /// </summary>
        internal static string Tools_UCLogViewer_ready {
            get {
                return ResourceManager.GetString("Tools_UCLogViewer_ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when refreshing.
        ///Logs has X N entries.
        /// </summary>
        internal static string Tools_UCLogViewer_refreshError {
            get {
                return ResourceManager.GetString("Tools_UCLogViewer_refreshError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SideReaLight version {0}.
        /// </summary>
        internal static string Tools_UCLogViewer_MilaVioVersion {
            get {
                return ResourceManager.GetString("Tools_UCLogViewer_MilaVioVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Clear lists.
        /// </summary>
        internal static string Tools_WinRenameFiles_button_clear {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_button_clear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when renaming..
        /// </summary>
        internal static string Tools_WinRenameFiles_button_error {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_button_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rename.
        /// </summary>
        internal static string Tools_WinRenameFiles_button_rename {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_button_rename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à New file names.
        /// </summary>
        internal static string Tools_WinRenameFiles_column_NewNames {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_column_NewNames", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à File Name.
        /// </summary>
        internal static string Tools_WinRenameFiles_column_SourceFiles {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_column_SourceFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à This tool recursively searches in the session for all Fits files named as typed in &quot;Root&quot;..
        /// </summary>
        internal static string Tools_WinRenameFiles_Description1 {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_Description1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Each file will be renamed in adding an incremental number if necessary to avoid duplication..
        /// </summary>
        internal static string Tools_WinRenameFiles_Description2 {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_Description2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à When the iterative process is finished, the files are renamed..
        /// </summary>
        internal static string Tools_WinRenameFiles_Description3 {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_Description3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à After this step the tool can not be used or additional query can be launch..
        /// </summary>
        internal static string Tools_WinRenameFiles_Description4 {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_Description4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Naming rules.
        /// </summary>
        internal static string Tools_WinRenameFiles_LabelRenameType {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_LabelRenameType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Root.
        /// </summary>
        internal static string Tools_WinRenameFiles_LabelRootName {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_LabelRootName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when previewing..
        /// </summary>
        internal static string Tools_WinRenameFiles_preview_error {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_preview_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Audela (root_001.fit, root_002.fit etc...).
        /// </summary>
        internal static string Tools_WinRenameFiles_radiobutton_typeAudela {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_radiobutton_typeAudela", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Isis (root_0001.fit, root_0002.fit etc...).
        /// </summary>
        internal static string Tools_WinRenameFiles_radiobutton_typeIsis {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_radiobutton_typeIsis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rename files.
        /// </summary>
        internal static string Tools_WinRenameFiles_Title {
            get {
                return ResourceManager.GetString("Tools_WinRenameFiles_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Top.
        /// </summary>
        internal static string Top {
            get {
                return ResourceManager.GetString("Top", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Log Level.
        /// </summary>
        internal static string Trace_LogLevel {
            get {
                return ResourceManager.GetString("Trace_LogLevel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Invalid column to adjust in &lt;br/&gt;TrackingOrder(image, orders, targetColumn).
        /// </summary>
        internal static string TrackingOrderNextColumnError {
            get {
                return ResourceManager.GetString("TrackingOrderNextColumnError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error when adjusting polynomail function with orders.&lt;br/&gt;{0}.
        /// </summary>
        internal static string TrackOrder_PolynomialAdjustmentError {
            get {
                return ResourceManager.GetString("TrackOrder_PolynomialAdjustmentError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Single Acquisition.
        /// </summary>
        internal static string UC_AcqCtrl_Acquire {
            get {
                return ResourceManager.GetString("UC_AcqCtrl_Acquire", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Continuous acquisition.
        /// </summary>
        internal static string UC_AcqCtrl_Loop {
            get {
                return ResourceManager.GetString("UC_AcqCtrl_Loop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Preview, short exposure.
        /// </summary>
        internal static string UC_AcqCtrl_Preview {
            get {
                return ResourceManager.GetString("UC_AcqCtrl_Preview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select device and float rotation.
        /// </summary>
        internal static string UC_AcqCtrl_SelectDev {
            get {
                return ResourceManager.GetString("UC_AcqCtrl_SelectDev", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Add Observation.
        /// </summary>
        internal static string UC_AcqSrc_SeqObs_Observation {
            get {
                return ResourceManager.GetString("UC_AcqSrc_SeqObs_Observation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Add Sequence.
        /// </summary>
        internal static string UC_AcqSrc_SeqObs_Sequence {
            get {
                return ResourceManager.GetString("UC_AcqSrc_SeqObs_Sequence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Bad Basket type for acquiring sequence {0}.
        /// </summary>
        internal static string UC_Baskets_AcqSeq_BadType {
            get {
                return ResourceManager.GetString("UC_Baskets_AcqSeq_BadType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} : Sequence {1}.
        /// </summary>
        internal static string UC_Baskets_AcquireSequence {
            get {
                return ResourceManager.GetString("UC_Baskets_AcquireSequence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.
        /// </summary>
        internal static string UC_Baskets_groupbox_basket {
            get {
                return ResourceManager.GetString("UC_Baskets_groupbox_basket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Acquisition list.
        /// </summary>
        internal static string UC_Baskets_groupbox_baskets {
            get {
                return ResourceManager.GetString("UC_Baskets_groupbox_baskets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Downloading image from the camera....
        /// </summary>
        internal static string UC_ButtonAcquire_Downloading {
            get {
                return ResourceManager.GetString("UC_ButtonAcquire_Downloading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Waiting for device to be ready..
        /// </summary>
        internal static string UC_ButtonAcquire_Rotating {
            get {
                return ResourceManager.GetString("UC_ButtonAcquire_Rotating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Advanced computation options.
        /// </summary>
        internal static string UC_Calibration_Advance {
            get {
                return ResourceManager.GetString("UC_Calibration_Advance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Show first calibration image.
        /// </summary>
        internal static string UC_Calibration_First {
            get {
                return ResourceManager.GetString("UC_Calibration_First", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Show previous calibration image.
        /// </summary>
        internal static string UC_Calibration_Pass {
            get {
                return ResourceManager.GetString("UC_Calibration_Pass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Show last calibration image.
        /// </summary>
        internal static string UC_Calibration_Second {
            get {
                return ResourceManager.GetString("UC_Calibration_Second", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Show reference lines were found.
        /// </summary>
        internal static string UC_Calibration_ShowReference {
            get {
                return ResourceManager.GetString("UC_Calibration_ShowReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Show found lines.
        /// </summary>
        internal static string UC_Calibration_ShowReference_short {
            get {
                return ResourceManager.GetString("UC_Calibration_ShowReference_short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Applying spectra dispersion process has failed!.
        /// </summary>
        internal static string UC_CalibRI_Process_ApplyDispersion_Failure {
            get {
                return ResourceManager.GetString("UC_CalibRI_Process_ApplyDispersion_Failure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ondelettes adjustment process failed..
        /// </summary>
        internal static string UC_CalibRI_Process_Compute_RI_Failure {
            get {
                return ResourceManager.GetString("UC_CalibRI_Process_Compute_RI_Failure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Source image missing.
        /// </summary>
        internal static string UC_CalibRI_Process_SourceImageMissing {
            get {
                return ResourceManager.GetString("UC_CalibRI_Process_SourceImageMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Advanced identification parameters.
        /// </summary>
        internal static string UC_CalibX_eShel_Advance_Identification {
            get {
                return ResourceManager.GetString("UC_CalibX_eShel_Advance_Identification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Line index.
        /// </summary>
        internal static string UC_CalibX_eShel_Advance_Index {
            get {
                return ResourceManager.GetString("UC_CalibX_eShel_Advance_Index", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reference lines found.
        /// </summary>
        internal static string UC_CalibX_eShel_Advance_LinesFound {
            get {
                return ResourceManager.GetString("UC_CalibX_eShel_Advance_LinesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reference lines data&lt;br/&gt;Reference line info.
        /// </summary>
        internal static string UC_CalibX_eShel_Advance_LinesInfo {
            get {
                return ResourceManager.GetString("UC_CalibX_eShel_Advance_LinesInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Max λ.
        /// </summary>
        internal static string UC_CalibX_eShel_Advance_MaxLambda {
            get {
                return ResourceManager.GetString("UC_CalibX_eShel_Advance_MaxLambda", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Min λ.
        /// </summary>
        internal static string UC_CalibX_eShel_Advance_MinLambda {
            get {
                return ResourceManager.GetString("UC_CalibX_eShel_Advance_MinLambda", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Parameters.
        /// </summary>
        internal static string UC_CalibX_eShel_Advance_Parameters {
            get {
                return ResourceManager.GetString("UC_CalibX_eShel_Advance_Parameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Range search scope (px).
        /// </summary>
        internal static string UC_CalibX_eShel_Advance_RangeScope {
            get {
                return ResourceManager.GetString("UC_CalibX_eShel_Advance_RangeScope", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Results.
        /// </summary>
        internal static string UC_CalibX_eShel_Advance_Results {
            get {
                return ResourceManager.GetString("UC_CalibX_eShel_Advance_Results", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Theorical λ.
        /// </summary>
        internal static string UC_CalibX_eShel_Advance_TheoricalLambda {
            get {
                return ResourceManager.GetString("UC_CalibX_eShel_Advance_TheoricalLambda", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Absorption.
        /// </summary>
        internal static string UC_CalibX_RefPoint_buttonAbsorption {
            get {
                return ResourceManager.GetString("UC_CalibX_RefPoint_buttonAbsorption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Edit.
        /// </summary>
        internal static string UC_CalibX_RefPoint_buttonEditArea {
            get {
                return ResourceManager.GetString("UC_CalibX_RefPoint_buttonEditArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Emission.
        /// </summary>
        internal static string UC_CalibX_RefPoint_buttonEmission {
            get {
                return ResourceManager.GetString("UC_CalibX_RefPoint_buttonEmission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Line.
        /// </summary>
        internal static string UC_CalibX_RefPoint_labelLine {
            get {
                return ResourceManager.GetString("UC_CalibX_RefPoint_labelLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calibration parameters.
        /// </summary>
        internal static string UC_CalibXParamsHeader {
            get {
                return ResourceManager.GetString("UC_CalibXParamsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calibration parameters&lt;br/&gt;Reference lines.
        /// </summary>
        internal static string UC_CalibXParamsHeaderRefLines {
            get {
                return ResourceManager.GetString("UC_CalibXParamsHeaderRefLines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unknown device.
        /// </summary>
        internal static string UC_DeviceSettings_UnknowDevice {
            get {
                return ResourceManager.GetString("UC_DeviceSettings_UnknowDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error during computing new wavelength..
        /// </summary>
        internal static string UC_DispRefPoint_ProcessingNewCoef_Error {
            get {
                return ResourceManager.GetString("UC_DispRefPoint_ProcessingNewCoef_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible line position value..
        /// </summary>
        internal static string UC_DispRefPoint_ProcessNEwValueError {
            get {
                return ResourceManager.GetString("UC_DispRefPoint_ProcessNEwValueError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Number of channels.
        /// </summary>
        internal static string UC_eShelCalib_Channels {
            get {
                return ResourceManager.GetString("UC_eShelCalib_Channels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Function.
        /// </summary>
        internal static string UC_eShelCalib_ChannelsStatus {
            get {
                return ResourceManager.GetString("UC_eShelCalib_ChannelsStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Control.
        /// </summary>
        internal static string UC_eShelCalib_Control {
            get {
                return ResourceManager.GetString("UC_eShelCalib_Control", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Motors.
        /// </summary>
        internal static string UC_eShelCalib_Device {
            get {
                return ResourceManager.GetString("UC_eShelCalib_Device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mirror.
        /// </summary>
        internal static string UC_eShelCalib_Mirror {
            get {
                return ResourceManager.GetString("UC_eShelCalib_Mirror", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Simulation.
        /// </summary>
        internal static string UC_eShelCalib_Simulator {
            get {
                return ResourceManager.GetString("UC_eShelCalib_Simulator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Number of filters.
        /// </summary>
        internal static string UC_Filter_Count {
            get {
                return ResourceManager.GetString("UC_Filter_Count", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Current filter.
        /// </summary>
        internal static string UC_Filter_Current {
            get {
                return ResourceManager.GetString("UC_Filter_Current", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Go.
        /// </summary>
        internal static string UC_Filter_Go {
            get {
                return ResourceManager.GetString("UC_Filter_Go", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Move to.
        /// </summary>
        internal static string UC_Filter_GoToFilter {
            get {
                return ResourceManager.GetString("UC_Filter_GoToFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Comment.
        /// </summary>
        internal static string UC_FitHeader_ColComment {
            get {
                return ResourceManager.GetString("UC_FitHeader_ColComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Key.
        /// </summary>
        internal static string UC_FitHeader_ColKey {
            get {
                return ResourceManager.GetString("UC_FitHeader_ColKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Value.
        /// </summary>
        internal static string UC_FitHeader_ColValue {
            get {
                return ResourceManager.GetString("UC_FitHeader_ColValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Source.
        /// </summary>
        internal static string UC_LightSourceSelector_Title {
            get {
                return ResourceManager.GetString("UC_LightSourceSelector_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Apply image binning.
        /// </summary>
        internal static string UC_Master_ApplyBinning {
            get {
                return ResourceManager.GetString("UC_Master_ApplyBinning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error during master computation..
        /// </summary>
        internal static string UC_MastersComputeError {
            get {
                return ResourceManager.GetString("UC_MastersComputeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Compute.
        /// </summary>
        internal static string UC_NavigateBasketProcess_buttonCompute {
            get {
                return ResourceManager.GetString("UC_NavigateBasketProcess_buttonCompute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Compute all.
        /// </summary>
        internal static string UC_NavigateBasketProcess_buttonComputeAll {
            get {
                return ResourceManager.GetString("UC_NavigateBasketProcess_buttonComputeAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choices.
        /// </summary>
        internal static string UC_NavigateBasketProcess_labelHeader {
            get {
                return ResourceManager.GetString("UC_NavigateBasketProcess_labelHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Results.
        /// </summary>
        internal static string UC_NavigateBasketProcess_labelResult {
            get {
                return ResourceManager.GetString("UC_NavigateBasketProcess_labelResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sources.
        /// </summary>
        internal static string UC_NavigateBasketProcess_labelSource {
            get {
                return ResourceManager.GetString("UC_NavigateBasketProcess_labelSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Position.
        /// </summary>
        internal static string UC_OrderDetectionResult_position {
            get {
                return ResourceManager.GetString("UC_OrderDetectionResult_position", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Advanced detection options.
        /// </summary>
        internal static string UC_OrdersDetection_EditParams {
            get {
                return ResourceManager.GetString("UC_OrdersDetection_EditParams", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à CreateGraph.
        /// </summary>
        internal static string UC_Output_eShel_CreateGraph {
            get {
                return ResourceManager.GetString("UC_Output_eShel_CreateGraph", resourceCulture);
            }
        }
    }
}
