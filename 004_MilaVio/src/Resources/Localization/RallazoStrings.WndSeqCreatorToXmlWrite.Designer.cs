namespace MilaVio.Resources.Localization {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    internal partial class RallazoStrings {
        
        internal static string WndSeqCreator_Label_Process {
            get {
                return ResourceManager.GetString("WndSeqCreator_Label_Process", resourceCulture);
            }
        }
        
        internal static string WndSeqCreator_LabelName {
            get {
                return ResourceManager.GetString("WndSeqCreator_LabelName", resourceCulture);
            }
        }
        
        internal static string WndSeqCreator_Title {
            get {
                return ResourceManager.GetString("WndSeqCreator_Title", resourceCulture);
            }
        }
        
        internal static string WndSeqEditor_AddSeq {
            get {
                return ResourceManager.GetString("WndSeqEditor_AddSeq", resourceCulture);
            }
        }
        
        internal static string WndSeqEditor_basketEditor {
            get {
                return ResourceManager.GetString("WndSeqEditor_basketEditor", resourceCulture);
            }
        }
        
        internal static string WndSeqEditor_basketList {
            get {
                return ResourceManager.GetString("WndSeqEditor_basketList", resourceCulture);
            }
        }
        
        internal static string WndSeqEditor_Cancel {
            get {
                return ResourceManager.GetString("WndSeqEditor_Cancel", resourceCulture);
            }
        }
        
        internal static string WndSeqEditor_Link {
            get {
                return ResourceManager.GetString("WndSeqEditor_Link", resourceCulture);
            }
        }
        
        internal static string WndSeqEditor_Ok {
            get {
                return ResourceManager.GetString("WndSeqEditor_Ok", resourceCulture);
            }
        }
        
        internal static string WndSeqEditor_RemSeq {
            get {
                return ResourceManager.GetString("WndSeqEditor_RemSeq", resourceCulture);
            }
        }
        
        internal static string WndSeqEditor_Title {
            get {
                return ResourceManager.GetString("WndSeqEditor_Title", resourceCulture);
            }
        }
        
        internal static string WndSeqsEditor_Delete {
            get {
                return ResourceManager.GetString("WndSeqsEditor_Delete", resourceCulture);
            }
        }
        
        internal static string WndSeqsEditor_Edit {
            get {
                return ResourceManager.GetString("WndSeqsEditor_Edit", resourceCulture);
            }
        }
        
        internal static string WndSeqsEditor_New {
            get {
                return ResourceManager.GetString("WndSeqsEditor_New", resourceCulture);
            }
        }
        
        internal static string WndSeqsEditor_Title {
            get {
                return ResourceManager.GetString("WndSeqsEditor_Title", resourceCulture);
            }
        }
        
        internal static string WndSeqSelector_buttonCancel {
            get {
                return ResourceManager.GetString("WndSeqSelector_buttonCancel", resourceCulture);
            }
        }
        
        internal static string WndSeqSelector_buttonSelect {
            get {
                return ResourceManager.GetString("WndSeqSelector_buttonSelect", resourceCulture);
            }
        }
        
        internal static string WndSeqSelector_Title {
            get {
                return ResourceManager.GetString("WndSeqSelector_Title", resourceCulture);
            }
        }
        
        internal static string WndStarRefSelector_Title {
            get {
                return ResourceManager.GetString("WndStarRefSelector_Title", resourceCulture);
            }
        }
        
        internal static string WorkingAreas {
            get {
                return ResourceManager.GetString("WorkingAreas", resourceCulture);
            }
        }
        
        internal static string XmlRead_Error {
            get {
                return ResourceManager.GetString("XmlRead_Error", resourceCulture);
            }
        }
        
        internal static string XmlReadAttribute_Error {
            get {
                return ResourceManager.GetString("XmlReadAttribute_Error", resourceCulture);
            }
        }
        
        internal static string XmlWrite_Error {
            get {
                return ResourceManager.GetString("XmlWrite_Error", resourceCulture);
            }
        }
    }
}
