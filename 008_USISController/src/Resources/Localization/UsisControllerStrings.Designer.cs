namespace USIS_Controller.Resources.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class UsisControllerStrings {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("USIS_Controller.Resources.Localization.UsisControllerStrings", typeof(UsisControllerStrings).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }

        internal static string About_Credits {
            get {
                return ResourceManager.GetString("About_Credits", resourceCulture);
            }
        }

        internal static string About_Description {
            get {
                return ResourceManager.GetString("About_Description", resourceCulture);
            }
        }

        internal static string About_DevelopedBy {
            get {
                return ResourceManager.GetString("About_DevelopedBy", resourceCulture);
            }
        }

        internal static string About_Protocol {
            get {
                return ResourceManager.GetString("About_Protocol", resourceCulture);
            }
        }

        internal static string About_SpecifiedBy {
            get {
                return ResourceManager.GetString("About_SpecifiedBy", resourceCulture);
            }
        }

        internal static string About_Title {
            get {
                return ResourceManager.GetString("About_Title", resourceCulture);
            }
        }

        internal static string About_Usage {
            get {
                return ResourceManager.GetString("About_Usage", resourceCulture);
            }
        }

        internal static string Connect {
            get {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }

        internal static string Device {
            get {
                return ResourceManager.GetString("Device", resourceCulture);
            }
        }

        internal static string DeviceSelect {
            get {
                return ResourceManager.GetString("DeviceSelect", resourceCulture);
            }
        }

        internal static string DeviceUpdateFirmware {
            get {
                return ResourceManager.GetString("DeviceUpdateFirmware", resourceCulture);
            }
        }

        internal static string Disconnect {
            get {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }

        internal static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }

        internal static string NoDevice {
            get {
                return ResourceManager.GetString("NoDevice", resourceCulture);
            }
        }

        internal static string NoDeviceFound {
            get {
                return ResourceManager.GetString("NoDeviceFound", resourceCulture);
            }
        }

        internal static string Ready {
            get {
                return ResourceManager.GetString("Ready", resourceCulture);
            }
        }

        internal static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }

        internal static string ShowCommunication {
            get {
                return ResourceManager.GetString("ShowCommunication", resourceCulture);
            }
        }

        internal static string StopMotors {
            get {
                return ResourceManager.GetString("StopMotors", resourceCulture);
            }
        }

        internal static string Usis_UpdateFirmwareConfirmation {
            get {
                return ResourceManager.GetString("Usis_UpdateFirmwareConfirmation", resourceCulture);
            }
        }

        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }

        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }

        internal static string YamlDeviceFolderDoesNotExist {
            get {
                return ResourceManager.GetString("YamlDeviceFolderDoesNotExist", resourceCulture);
            }
        }
    }
}
