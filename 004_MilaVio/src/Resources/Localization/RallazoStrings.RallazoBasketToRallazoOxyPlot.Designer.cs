namespace MilaVio.Resources.Localization {
    using System;
    
    
    /// <summary>
    ///   Classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    internal partial class RallazoStrings {
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Développement de l&apos;image de flat impossible.
        /// </summary>
        internal static string RallazoBasketProcess_ComputePreProcess_FlatFailure {
            get {
                return ResourceManager.GetString("RallazoBasketProcess_ComputePreProcess_FlatFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le flat est invalide!.
        /// </summary>
        internal static string RallazoBasketProcess_ComputePreProcess_invalidFlat {
            get {
                return ResourceManager.GetString("RallazoBasketProcess_ComputePreProcess_invalidFlat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;image formée (spectre!).
        /// </summary>
        internal static string RallazoBasketProcess_ComputePreProcess_invalidSize {
            get {
                return ResourceManager.GetString("RallazoBasketProcess_ComputePreProcess_invalidSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Index invalide dans une image preprocessée du panier. index recherché : {0}; Taille réelle du panier : {1}.
        /// </summary>
        internal static string RallazoBasketProcess_GetPreProcessed_IndexInvalid {
            get {
                return ResourceManager.GetString("RallazoBasketProcess_GetPreProcessed_IndexInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calibration.ReadXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoCalibration_ReadXml_error {
            get {
                return ResourceManager.GetString("RallazoCalibration_ReadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calibration.XmlWrite: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoCalibration_XmlWrite_error {
            get {
                return ResourceManager.GetString("RallazoCalibration_XmlWrite_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Etape d&apos;étalonnage en longueur d&apos;onde : OK.
        /// </summary>
        internal static string RallazoCalibrationbProcess_CalibrateX_Ok {
            get {
                return ResourceManager.GetString("RallazoCalibrationbProcess_CalibrateX_Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Etape d&apos;étalonnage en intensité : application de la fonction de réponse instrumentale.
        /// </summary>
        internal static string RallazoCalibrationProcess_ApplyIR {
            get {
                return ResourceManager.GetString("RallazoCalibrationProcess_ApplyIR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Etape d&apos;étalonnage en intensité : OK.
        /// </summary>
        internal static string RallazoCalibrationProcess_ApplyIR_Ok {
            get {
                return ResourceManager.GetString("RallazoCalibrationProcess_ApplyIR_Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Camera.ReadXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoCamera_ReadXml_error {
            get {
                return ResourceManager.GetString("RallazoCamera_ReadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Camera.ReadXml: la balise {0} devrait être définie.
        /// </summary>
        internal static string RallazoCamera_ReadXml_NodeNotFound {
            get {
                return ResourceManager.GetString("RallazoCamera_ReadXml_NodeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Camera.WriteXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoCamera_WriteXml_error {
            get {
                return ResourceManager.GetString("RallazoCamera_WriteXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une exception est survenue dans RallazoConvert.GetBytes: {0}.
        /// </summary>
        internal static string RallazoConvert_GetBytesException {
            get {
                return ResourceManager.GetString("RallazoConvert_GetBytesException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de convertir le string &quot;{0}&quot; en double!.
        /// </summary>
        internal static string RallazoConvert_stringToDouble_error {
            get {
                return ResourceManager.GetString("RallazoConvert_stringToDouble_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calcul des darks: impossible de faire le calcul : {0}.
        /// </summary>
        internal static string RallazoDarkMgr_CannotCompute {
            get {
                return ResourceManager.GetString("RallazoDarkMgr_CannotCompute", resourceCulture);
            }
        }
        
        internal static string RallazoDarkMgr_ComputeDark {
            get {
                return ResourceManager.GetString("RallazoDarkMgr_ComputeDark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calcul des darks: calcul OK.
        /// </summary>
        internal static string RallazoDarkMgr_ComputeDark_Ok {
            get {
                return ResourceManager.GetString("RallazoDarkMgr_ComputeDark_Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calcul des dark/offset thermiques: impossible de faire le calcul : {0}.
        /// </summary>
        internal static string RallazoDarkMgr_ComputeThermal {
            get {
                return ResourceManager.GetString("RallazoDarkMgr_ComputeThermal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à erreur du calcul des dark/offset thermiques: {0}.
        /// </summary>
        internal static string RallazoDarkMgr_ComputeThermal_Ok {
            get {
                return ResourceManager.GetString("RallazoDarkMgr_ComputeThermal_Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La durée d&apos;exposition est invalide ({0} s)!.
        /// </summary>
        internal static string RallazoDarkMgr_InvalidExpose {
            get {
                return ResourceManager.GetString("RallazoDarkMgr_InvalidExpose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calcul des darks: image dark manquante!.
        /// </summary>
        internal static string RallazoDarkMgr_MissingSourceDark {
            get {
                return ResourceManager.GetString("RallazoDarkMgr_MissingSourceDark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calcul des darks: image offset manquante!.
        /// </summary>
        internal static string RallazoDarkMgr_MissingSourceOffset {
            get {
                return ResourceManager.GetString("RallazoDarkMgr_MissingSourceOffset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;image en seuil ({0}) n&apos;a pas la même longueur que l&apos;image dont elle est le seuil! Les valeurs obtenues seront fausses!.
        /// </summary>
        internal static string RallazoDarkMgr_SourceLengthDiffers {
            get {
                return ResourceManager.GetString("RallazoDarkMgr_SourceLengthDiffers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur dans la lecture du fichier de caméra : {0}.
        /// </summary>
        internal static string RallazoDeviceInventory_ReadCameraFile_error {
            get {
                return ResourceManager.GetString("RallazoDeviceInventory_ReadCameraFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Instruments file read error: {0}.
        /// </summary>
        internal static string RallazoDeviceInventory_ReadInstrumentFile_error {
            get {
                return ResourceManager.GetString("RallazoDeviceInventory_ReadInstrumentFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Spectroscopes file read error: {0}.
        /// </summary>
        internal static string RallazoDeviceInventory_ReadSpectroscopeFile_error {
            get {
                return ResourceManager.GetString("RallazoDeviceInventory_ReadSpectroscopeFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur dans la lecture du fichier de télescope : {0}.
        /// </summary>
        internal static string RallazoDeviceInventory_ReadTelescopeFile_error {
            get {
                return ResourceManager.GetString("RallazoDeviceInventory_ReadTelescopeFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à robotError: {0}.
        /// </summary>
        internal static string RallazoDeviceInventory_RobotError {
            get {
                return ResourceManager.GetString("RallazoDeviceInventory_RobotError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur dans la mise à jour du fichier de caméra : {0}.
        /// </summary>
        internal static string RallazoDeviceInventory_UpdateCameraFile_error {
            get {
                return ResourceManager.GetString("RallazoDeviceInventory_UpdateCameraFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur dans la mise à jour du fichier d&apos;instruments: {0}.
        /// </summary>
        internal static string RallazoDeviceInventory_UpdateInstrumentFile_error {
            get {
                return ResourceManager.GetString("RallazoDeviceInventory_UpdateInstrumentFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur dans la mise à jour du fichier de spectroscopes: {0}.
        /// </summary>
        internal static string RallazoDeviceInventory_UpdateSpectroscopeFile_error {
            get {
                return ResourceManager.GetString("RallazoDeviceInventory_UpdateSpectroscopeFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur dans la mise à jour du fichier de télescope : {0}.
        /// </summary>
        internal static string RallazoDeviceInventory_UpdateTelescopeFile_error {
            get {
                return ResourceManager.GetString("RallazoDeviceInventory_UpdateTelescopeFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unable to get the XML attribute &apos;{0}&apos; in &apos;{1}&apos;.
        /// </summary>
        internal static string RallazoEnum_NameProp_error {
            get {
                return ResourceManager.GetString("RallazoEnum_NameProp_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Post traitement spectroscopique : Binning vertical du spectre.. Binning vertical du spectre..
        /// </summary>
        internal static string RallazoExtractionProcess_Binning {
            get {
                return ResourceManager.GetString("RallazoExtractionProcess_Binning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Post traitements spectroscopiques : Starting....
        /// </summary>
        internal static string RallazoExtractionProcess_Compute {
            get {
                return ResourceManager.GetString("RallazoExtractionProcess_Compute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à le calcul : Ok!.
        /// </summary>
        internal static string RallazoExtractionProcess_Compute_Ok {
            get {
                return ResourceManager.GetString("RallazoExtractionProcess_Compute_Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à la sauvegarde du resultat de l&apos;extraction (au format fits) a échoué : {0}.
        /// </summary>
        internal static string RallazoExtractionProcess_ComputeExtractedImage_SaveResultError {
            get {
                return ResourceManager.GetString("RallazoExtractionProcess_ComputeExtractedImage_SaveResultError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à la sauvegarde de image non pré courrigée spectre (format fits) : {0}.
        /// </summary>
        internal static string RallazoExtractionProcess_ComputeExtractedImage_SaveStackedImgError {
            get {
                return ResourceManager.GetString("RallazoExtractionProcess_ComputeExtractedImage_SaveStackedImgError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur est survenue: impossible de faire les traitements spectroscopiques si le nombre d&apos;ordres est strictement inférieur à deux (demandé : {0}).
        /// </summary>
        internal static string RallazoExtractionProcess_Error_CannotRunLessThan2Order {
            get {
                return ResourceManager.GetString("RallazoExtractionProcess_Error_CannotRunLessThan2Order", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Post traitement spectroscopiques : stacking du spectre extrait (pour traiter le ciel).Stacking du spectre.
        /// </summary>
        internal static string RallazoExtractionProcess_RemoveSky {
            get {
                return ResourceManager.GetString("RallazoExtractionProcess_RemoveSky", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur est survenue lors du stacking du spectre extrait (pour traiter le ciel) : {0}.
        /// </summary>
        internal static string RallazoExtractionProcess_RemoveSkyError {
            get {
                return ResourceManager.GetString("RallazoExtractionProcess_RemoveSkyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Post traitement spectroscopiques : stacking du spectre extrait.. Stacking du spectre extrait..
        /// </summary>
        internal static string RallazoExtractionProcess_stackingImage {
            get {
                return ResourceManager.GetString("RallazoExtractionProcess_stackingImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à  Ouvrir un fichier....
        /// </summary>
        internal static string RallazoFileDlg_titleLoading {
            get {
                return ResourceManager.GetString("RallazoFileDlg_titleLoading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à  Sauvegarder un fichier....
        /// </summary>
        internal static string RallazoFileDlg_titleSaving {
            get {
                return ResourceManager.GetString("RallazoFileDlg_titleSaving", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Création du fichier &quot;{0}&quot; impossible:
        ///{1}.
        /// </summary>
        internal static string RallazoFileStream_Create_error {
            get {
                return ResourceManager.GetString("RallazoFileStream_Create_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à test si deux fichiers étaient identiques : Attention : une erreur est survenue lors de la comparaison : {0}.
        /// </summary>
        internal static string RallazoFileStream_IsIdentical_warning {
            get {
                return ResourceManager.GetString("RallazoFileStream_IsIdentical_warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible d&apos;écrire dans le fichier &quot;{0}&quot;:
        ///{1}.
        /// </summary>
        internal static string RallazoFileStream_OpenWrite_error {
            get {
                return ResourceManager.GetString("RallazoFileStream_OpenWrite_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à bitpix invalide : {0}.
        /// </summary>
        internal static string RallazoFitsIO_GetDataType_invalidBITPIX {
            get {
                return ResourceManager.GetString("RallazoFitsIO_GetDataType_invalidBITPIX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chargement du fichier FITS impossible: {0}.
        /// </summary>
        internal static string RallazoFitsIO_Load_error {
            get {
                return ResourceManager.GetString("RallazoFitsIO_Load_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chargement du fichier FITS impossible: nombre d&apos;axes incorrect: {0}.
        /// </summary>
        internal static string RallazoFitsIO_Load_errorBadNumberOfAxis {
            get {
                return ResourceManager.GetString("RallazoFitsIO_Load_errorBadNumberOfAxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chargement du fichier FITS impossible: le bitpix est incorrect: {0}.
        /// </summary>
        internal static string RallazoFitsIO_Load_errorBadNumberOfBitPerPixel {
            get {
                return ResourceManager.GetString("RallazoFitsIO_Load_errorBadNumberOfBitPerPixel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de charger le fichier de configuration (&quot;etalon.xml&quot;): {0}. Chemin utilisé : {1}.
        /// </summary>
        internal static string RallazoFolderLocation_Get_error {
            get {
                return ResourceManager.GetString("RallazoFolderLocation_Get_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur de chargement du serveur de fichier.
        /// </summary>
        internal static string RallazoFolderLocation_Get_errorTitle {
            get {
                return ResourceManager.GetString("RallazoFolderLocation_Get_errorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible d&apos;enregistrer le serveur de fichier: {0}.
        /// </summary>
        internal static string RallazoFolderLocation_Set_error {
            get {
                return ResourceManager.GetString("RallazoFolderLocation_Set_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à FWHM: erreur dans le calcul: {0}.
        /// </summary>
        internal static string RallazoFWHM_Compute_error {
            get {
                return ResourceManager.GetString("RallazoFWHM_Compute_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à GeometryData.XmlRead: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoGeometryData_XmlRead_error {
            get {
                return ResourceManager.GetString("RallazoGeometryData_XmlRead_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à GeometryData.XmlWrite: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoGeometryData_XmlWrite_error {
            get {
                return ResourceManager.GetString("RallazoGeometryData_XmlWrite_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à HorrizontalArea.XmlWrite: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoHorizontalArea_XmlWrite_error {
            get {
                return ResourceManager.GetString("RallazoHorizontalArea_XmlWrite_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le format du fichier est invalide {0})!.
        /// </summary>
        internal static string RallazoImage_LoadFromFile_badFormat {
            get {
                return ResourceManager.GetString("RallazoImage_LoadFromFile_badFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier image n&apos;existe pas! ({0}).
        /// </summary>
        internal static string RallazoImage_LoadFromFile_inexistingFile {
            get {
                return ResourceManager.GetString("RallazoImage_LoadFromFile_inexistingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Image.ProcessTools.Median: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoImage_Processtools_Median_Error {
            get {
                return ResourceManager.GetString("RallazoImage_Processtools_Median_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur lors de l&apos;export de l&apos;image: {0}.
        /// </summary>
        internal static string RallazoImageAcq_Export_error {
            get {
                return ResourceManager.GetString("RallazoImageAcq_Export_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à FillBitmap_PBGRA32: les dimensions du bitmap ({0}) sont différent de celles de l&apos;image ({1}).
        /// </summary>
        internal static string RallazoImageAcq_FillBitmap_PBGRA32_invalidSize {
            get {
                return ResourceManager.GetString("RallazoImageAcq_FillBitmap_PBGRA32_invalidSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur lors de l&apos;import de l&apos;image: {0}.
        /// </summary>
        internal static string RallazoImageAcq_Import_error {
            get {
                return ResourceManager.GetString("RallazoImageAcq_Import_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Image.WriteXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoImageBase_WriteXml_error {
            get {
                return ResourceManager.GetString("RallazoImageBase_WriteXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Image.XmlRead: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoImageBase_XmlRead_error {
            get {
                return ResourceManager.GetString("RallazoImageBase_XmlRead_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stacking.RallazoBasketProcess.ApplyMedian_error: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoImageBasket_MedianError {
            get {
                return ResourceManager.GetString("RallazoImageBasket_MedianError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ImageBasket.ReadXml: Une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoImageBasket_ReadXml_error {
            get {
                return ResourceManager.GetString("RallazoImageBasket_ReadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ImageBasket.WriteXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoImageBasket_WriteXml_error {
            get {
                return ResourceManager.GetString("RallazoImageBasket_WriteXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stacking.RallazoImageBasketHeader.ReadXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoImageBasketHeader_ReadXml_error {
            get {
                return ResourceManager.GetString("RallazoImageBasketHeader_ReadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur dans la lecture de l&apos;attribut &quot;{0}&quot; dans &quot;{1}&quot;.
        /// </summary>
        internal static string RallazoImageBasketHeader_ReadXml_readAttributeError {
            get {
                return ResourceManager.GetString("RallazoImageBasketHeader_ReadXml_readAttributeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stacking.RallazoImageBasketHeader.WriteXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoImageBasketHeader_WriteXml_error {
            get {
                return ResourceManager.GetString("RallazoImageBasketHeader_WriteXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de parser la chaîne &quot;{0}&quot; dans l’objet RallazoEnumLoader!.
        /// </summary>
        internal static string RallazoImageClass_tryParseError {
            get {
                return ResourceManager.GetString("RallazoImageClass_tryParseError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur ImageFit.FillHeader: {0}.
        /// </summary>
        internal static string RallazoImageFit_FillHeader_Error {
            get {
                return ResourceManager.GetString("RallazoImageFit_FillHeader_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ImageFit.ReadHeader: {0}.
        /// </summary>
        internal static string RallazoImageFit_ReadHeader_Error {
            get {
                return ResourceManager.GetString("RallazoImageFit_ReadHeader_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ImageFit.Save: {0}.
        /// </summary>
        internal static string RallazoImageFit_Save_Error {
            get {
                return ResourceManager.GetString("RallazoImageFit_Save_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur: application de l&apos;étalonnage en longueur d&apos;onde: {0}.
        /// </summary>
        internal static string RallazoImageProcess_ApplyCalibrationX_Error {
            get {
                return ResourceManager.GetString("RallazoImageProcess_ApplyCalibrationX_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;image des coéfficients n&apos;est pas valide pour le rééchantillonnage! Image décimée {0} par {1}.
        /// </summary>
        internal static string RallazoImageProcess_ApplyCalibrationX_invalidCoef {
            get {
                return ResourceManager.GetString("RallazoImageProcess_ApplyCalibrationX_invalidCoef", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Il n&apos;y a pas assé de coéfficients pour le rééchantillonnage (requis&gt;2, reçu : {0}).
        /// </summary>
        internal static string RallazoImageProcess_ApplyCalibrationX_NotEnoughCoeff {
            get {
                return ResourceManager.GetString("RallazoImageProcess_ApplyCalibrationX_NotEnoughCoeff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ComputeRI: WARNING: CALIBRATION IMAGE MISSING. The plugin will not perform any correction. Image.ComputeRI.Analyze.
        /// </summary>
        internal static string RallazoImageProcess_ComputeRI_CalibrationMissing_Start {
            get {
                return ResourceManager.GetString("RallazoImageProcess_ComputeRI_CalibrationMissing_Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ComputeRI: WARNING: CALIBRATION IMAGE MISSING. The plugin will not perform any correction.. ComputeRI: WARNING: CALIBRATION IMAGE MISSING..
        /// </summary>
        internal static string RallazoImageProcess_ComputeRI_CalibrationMissing_Step {
            get {
                return ResourceManager.GetString("RallazoImageProcess_ComputeRI_CalibrationMissing_Step", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stacking.RallazoImageProcess.Divide: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoImageProcess_Divide_Error {
            get {
                return ResourceManager.GetString("RallazoImageProcess_Divide_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stacking.RallazoImageProcess.RallazoImageProcess: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoImageProcess_ResampleX_Error {
            get {
                return ResourceManager.GetString("RallazoImageProcess_ResampleX_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Zone.
        /// </summary>
        internal static string RallazoImageTool_Area {
            get {
                return ResourceManager.GetString("RallazoImageTool_Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Affichage.
        /// </summary>
        internal static string RallazoImageTool_Display {
            get {
                return ResourceManager.GetString("RallazoImageTool_Display", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Libre.
        /// </summary>
        internal static string RallazoImageTool_Free {
            get {
                return ResourceManager.GetString("RallazoImageTool_Free", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Non défini.
        /// </summary>
        internal static string RallazoImageTool_None {
            get {
                return ResourceManager.GetString("RallazoImageTool_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Inconnu.
        /// </summary>
        internal static string RallazoImageTool_Unknown {
            get {
                return ResourceManager.GetString("RallazoImageTool_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Instrument.LoadXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoInstrument_LoadXml_error {
            get {
                return ResourceManager.GetString("RallazoInstrument_LoadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Instrument.ReadXml: la caméra d&apos;ID {0} n&apos;a pas pu être chargée!.
        /// </summary>
        internal static string RallazoInstrument_ReadXml_cameraNotFound {
            get {
                return ResourceManager.GetString("RallazoInstrument_ReadXml_cameraNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Instrument.ReadXml: le spectroscope d&apos;ID {0} n&apos;a pas pu être chargé!.
        /// </summary>
        internal static string RallazoInstrument_ReadXml_spectroscopeNotFound {
            get {
                return ResourceManager.GetString("RallazoInstrument_ReadXml_spectroscopeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Instrument.ReadXml: le télescope d&apos;ID {0} n&apos;a pas pu être chargé!.
        /// </summary>
        internal static string RallazoInstrument_ReadXml_telescopeNotFound {
            get {
                return ResourceManager.GetString("RallazoInstrument_ReadXml_telescopeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Instrument.WriteXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoInstrument_SaveXml_error {
            get {
                return ResourceManager.GetString("RallazoInstrument_SaveXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à InstrumentalResponse.ReadXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoInstrumentalResponse_ReadXml_error {
            get {
                return ResourceManager.GetString("RallazoInstrumentalResponse_ReadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à InstrumentalResponse.XmlWrite: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoInstrumentalResponse_XmlWrite_error {
            get {
                return ResourceManager.GetString("RallazoInstrumentalResponse_XmlWrite_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur.
        /// </summary>
        internal static string RallazoLog_Error {
            get {
                return ResourceManager.GetString("RallazoLog_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Info.
        /// </summary>
        internal static string RallazoLog_Info {
            get {
                return ResourceManager.GetString("RallazoLog_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Diffuse.
        /// </summary>
        internal static string RallazoObjectType_Diffuse {
            get {
                return ResourceManager.GetString("RallazoObjectType_Diffuse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Point Like.
        /// </summary>
        internal static string RallazoObjectType_PointLike {
            get {
                return ResourceManager.GetString("RallazoObjectType_PointLike", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unknow.
        /// </summary>
        internal static string RallazoObjectType_Unknown {
            get {
                return ResourceManager.GetString("RallazoObjectType_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à HasCircularDependencies.
        /// </summary>
        internal static string RallazoObservation_GetStatus_dependenceLoopFound {
            get {
                return ResourceManager.GetString("RallazoObservation_GetStatus_dependenceLoopFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sauvegarde de l&apos;observation.
        /// </summary>
        internal static string RallazoObservation_SaveToXmlFile {
            get {
                return ResourceManager.GetString("RallazoObservation_SaveToXmlFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Oberservation.SaveToXmlFile: erreur lors de la sauvegarde : {0}.
        /// </summary>
        internal static string RallazoObservation_SaveToXmlFile_error {
            get {
                return ResourceManager.GetString("RallazoObservation_SaveToXmlFile_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sauvegarde de l&apos;observation : Ok!.
        /// </summary>
        internal static string RallazoObservation_SaveToXmlFile_success {
            get {
                return ResourceManager.GetString("RallazoObservation_SaveToXmlFile_success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.XmlRead: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObservation_XmlRead_error {
            get {
                return ResourceManager.GetString("RallazoObservation_XmlRead_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.XmlWrite: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObservation_XmlWrite_error {
            get {
                return ResourceManager.GetString("RallazoObservation_XmlWrite_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ObservationImageBasketSet.XmlRead: Entrée non trouvée pour le type {0}!.
        /// </summary>
        internal static string RallazoObservationImageBasketSet_XmlRead_error {
            get {
                return ResourceManager.GetString("RallazoObservationImageBasketSet_XmlRead_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ObservationImageBasketSet.XmlWrite: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObservationImageBasketSet_XmlWrite_error {
            get {
                return ResourceManager.GetString("RallazoObservationImageBasketSet_XmlWrite_error", resourceCulture);
            }
        }
        
        internal static string RallazoObservationObject_NewObservationName {
            get {
                return ResourceManager.GetString("RallazoObservationObject_NewObservationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ObservationObject.XmlRead: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObservationObject_XmlRead_error {
            get {
                return ResourceManager.GetString("RallazoObservationObject_XmlRead_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ObservationObject.XmlWrite: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObservationObject_XmlWrite_error {
            get {
                return ResourceManager.GetString("RallazoObservationObject_XmlWrite_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.ApplyCalibrationY: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObservationProcess_ApplyCalibrationY_Error {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_ApplyCalibrationY_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ObservationProcess.ApplyCrop: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObservationProcess_ApplyCrop_Error {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_ApplyCrop_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.ApplyGeometryToBasket.SmiledImageSaveError: une erreur est survenue; {0} {1}.
        /// </summary>
        internal static string RallazoObservationProcess_ApplyGeometryToBasket_SmiledImageSaveError {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_ApplyGeometryToBasket_SmiledImageSaveError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.ApplyGeometryToBasket.TiltedImageSaveError: une erreur est survenue; {0} {1}.
        /// </summary>
        internal static string RallazoObservationProcess_ApplyGeometryToBasket_TiltedImageSaveError {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_ApplyGeometryToBasket_TiltedImageSaveError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur lors du chargement du fichier de réponse instrumentale: {0}.
        /// </summary>
        internal static string RallazoObservationProcess_ApplyIR_IRFileLoadError {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_ApplyIR_IRFileLoadError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ObservationProcess.ApplyProcessStep: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObservationProcess_ApplyProcessStep_Error {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_ApplyProcessStep_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ObservationProcess.ApplyProcessStep: une erreur est survenue lors de la sauvegarde d&apos;une image; {0} {1}.
        /// </summary>
        internal static string RallazoObservationProcess_ApplyProcessStep_ErrorSavingFile {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_ApplyProcessStep_ErrorSavingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.ApplyRegistrationToBasket.SaveError: Impossible de sauvegarder l&apos;image alignée; {0}.
        /// </summary>
        internal static string RallazoObservationProcess_ApplyRegistrationToBasket_SaveError {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_ApplyRegistrationToBasket_SaveError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.CMOS: correction du défaut CMOS.
        /// </summary>
        internal static string RallazoObservationProcess_CMOS {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_CMOS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.CMOS: OK!.
        /// </summary>
        internal static string RallazoObservationProcess_CMOS_Success {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_CMOS_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Colorization: starting.
        /// </summary>
        internal static string RallazoOBservationProcess_Colorization {
            get {
                return ResourceManager.GetString("RallazoOBservationProcess_Colorization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Compute: Impossible de sauvegarder le fichier trace; {0}.
        /// </summary>
        internal static string RallazoObservationProcess_Compute_TraceFileSaveError {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_Compute_TraceFileSaveError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.ComputePhotometry: starting.
        /// </summary>
        internal static string RallazoOBservationProcess_ComputePhotometry {
            get {
                return ResourceManager.GetString("RallazoOBservationProcess_ComputePhotometry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.ComputePolarimetry: starting.
        /// </summary>
        internal static string RallazoOBservationProcess_ComputePolarimetry {
            get {
                return ResourceManager.GetString("RallazoOBservationProcess_ComputePolarimetry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.ComputePreProcess: starting.
        /// </summary>
        internal static string RallazoOBservationProcess_ComputePreProcess {
            get {
                return ResourceManager.GetString("RallazoOBservationProcess_ComputePreProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Geometry: Correction des smiles.
        /// </summary>
        internal static string RallazoObservationProcess_Geometry {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_Geometry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Geometry.
        /// </summary>
        internal static string RallazoObservationProcess_GeometryImageName {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_GeometryImageName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Geometry: Impossible de corriger les smiles, erreur: {0}.
        /// </summary>
        internal static string RallazoObservationProcess_GeometrySmile_Error {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_GeometrySmile_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Geometry: Original smile, OK!.
        /// </summary>
        internal static string RallazoObservationProcess_GeometrySmileSuccess {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_GeometrySmileSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Geometry: tiltedGeometry, OK!.
        /// </summary>
        internal static string RallazoObservationProcess_GeometryTiltSuccess {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_GeometryTiltSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Photometry: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObservationProcess_Photometry_Error {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_Photometry_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Photometry: compute, OK!.
        /// </summary>
        internal static string RallazoObservationProcess_Photometry_Success {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_Photometry_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ObservationProcess.PreProcessFailure.
        /// </summary>
        internal static string RallazoObservationProcess_PreProcessFailure {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_PreProcessFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Registration.
        /// </summary>
        internal static string RallazoOBservationProcess_Registration {
            get {
                return ResourceManager.GetString("RallazoOBservationProcess_Registration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Registration: Erreur; {0}.
        /// </summary>
        internal static string RallazoObservationProcess_Registration_Error {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_Registration_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Registration: OK!.
        /// </summary>
        internal static string RallazoObservationProcess_RegistrationSuccess {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_RegistrationSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Stack.
        /// </summary>
        internal static string RallazoOBservationProcess_Stack {
            get {
                return ResourceManager.GetString("RallazoOBservationProcess_Stack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Stack...
        /// </summary>
        internal static string RallazoObservationProcess_Stack_Error {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_Stack_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Stack: Erreur de sauvegarde; {0}.
        /// </summary>
        internal static string RallazoObservationProcess_Stack_SaveError {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_Stack_SaveError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Stack: OK!.
        /// </summary>
        internal static string RallazoObservationProcess_StackSuccess {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_StackSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attention : une image dark est manquante (pour le dark : {0}. Pour l&apos;offset : {1}), l&apos;image de seuil ne pourra pas être calculée.
        /// </summary>
        internal static string SrlobservationProcess_trace_darkMapFailure {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_darkMapFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attention : une image n&apos;a pas le bon temps d&apos;integration par rapport à celui attendu ({0}).
        /// </summary>
        internal static string RallazoObservationProcess_trace_exposureError {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_trace_exposureError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attention : le flat est manquant, impossible de faire les corrections.
        /// </summary>
        internal static string SrlobservationProcess_trace_FlatMissing {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_FlatMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La procédure s&apos;est terminée avec succès.
        /// </summary>
        internal static string SrlobservationProcess_trace_ProcessSuccessful {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_ProcessSuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting at blaze correction....
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtBlaze {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtBlaze", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Processus interrompu à la détection des positions des rayons de calibration (alpha).
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtCalibrationDetection {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtCalibrationDetection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Processus interrompu à l&apos;application de l&apos;étalonnage en longueur d&apos;onde (gamma).
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtCalibX {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtCalibX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Processus interrompu à la correction du défaut CMOS (Gamma).
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtCMOS {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtCMOS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting at crop....
        /// </summary>
        internal static string RallazoObservationProcess_trace_StoppedAtCrop {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_trace_StoppedAtCrop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting at extraction task. last order was {0}/{1}.
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtExtraction {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtExtraction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Processus interrompu avant l&apos;application des pertes dues aux filtres.
        /// </summary>
        internal static string RallazoObservationProcess_trace_StoppedAtFinal {
            get {
                return ResourceManager.GetString("RallazoObservationProcess_trace_StoppedAtFinal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting at geometry task....
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtGeometry {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtGeometry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Processus interrompu une fois l&apos;extraction des rayons effectua (Delta).
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtOrderExtraction {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtOrderExtraction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting at pre processing task....
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtPreProcess {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtPreProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting at registration task....
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtRegistration {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtRegistration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Processus interrompu à la correction de la reponse instrumentale (beta).
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtRI {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtRI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting on scaling task....
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtScaling {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtScaling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting on stacking task....
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtStack {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtStack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Processus interrompu à la correction dark et offset.
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedAtThermal {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedAtThermal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting (booked).
        /// </summary>
        internal static string SrlobservationProcess_trace_StoppedOnMaster {
            get {
                return ResourceManager.GetString("SrlobservationProcess_trace_StoppedOnMaster", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ObservationProcessStep.FilesSaveError: Impossible de sauvegarder le fichier de résultats...
        /// </summary>
        internal static string RallazoObservationProcessStepFileSaveError {
            get {
                return ResourceManager.GetString("RallazoObservationProcessStepFileSaveError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur dans la lecture du fichier d&apos;observateurs : {0}.
        /// </summary>
        internal static string RallazoObserver_Read_error {
            get {
                return ResourceManager.GetString("RallazoObserver_Read_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observer.ReadXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObserver_ReadXml_error {
            get {
                return ResourceManager.GetString("RallazoObserver_ReadXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur dans la sauvegarde du fichier d&apos;observateurs: {0}.
        /// </summary>
        internal static string RallazoObserver_Save_error {
            get {
                return ResourceManager.GetString("RallazoObserver_Save_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à unknown - observer not found.
        /// </summary>
        internal static string RallazoObserver_Unknown {
            get {
                return ResourceManager.GetString("RallazoObserver_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observer.WriteXml: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoObserver_WriteXml_error {
            get {
                return ResourceManager.GetString("RallazoObserver_WriteXml_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ObsProcess: Erreur; le panier est introuvable...
        /// </summary>
        internal static string RallazoObsProcess_ErrorBasketNotFound {
            get {
                return ResourceManager.GetString("RallazoObsProcess_ErrorBasketNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting at photometry task....
        /// </summary>
        internal static string RallazoObsProcessTrace_StoppedAtPhotometry {
            get {
                return ResourceManager.GetString("RallazoObsProcessTrace_StoppedAtPhotometry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.Process: Aborting at polarimetry task....
        /// </summary>
        internal static string RallazoObsProcessTrace_StoppedAtPolarimetry {
            get {
                return ResourceManager.GetString("RallazoObsProcessTrace_StoppedAtPolarimetry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SpectrumHost.refresh: une erreur est survenue; {0}.
        /// </summary>
        internal static string RallazoOxyPlotModel_spectrum_Refresh_error {
            get {
                return ResourceManager.GetString("RallazoOxyPlotModel_spectrum_Refresh_error", resourceCulture);
            }
        }
    }
}
