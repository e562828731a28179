namespace UsisControl.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class UsisControlResource {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("UsisControl.Resources.UsisControlResource", typeof(UsisControlResource).Assembly);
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

        internal static string Property {
            get {
                return ResourceManager.GetString("Property", resourceCulture);
            }
        }

        internal static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }

        internal static string Target {
            get {
                return ResourceManager.GetString("Target", resourceCulture);
            }
        }

        internal static string Calibration {
            get {
                return ResourceManager.GetString("Calibration", resourceCulture);
            }
        }

        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }

        internal static string Infos {
            get {
                return ResourceManager.GetString("Infos", resourceCulture);
            }
        }

        internal static string Range {
            get {
                return ResourceManager.GetString("Range", resourceCulture);
            }
        }

        internal static string Set {
            get {
                return ResourceManager.GetString("Set", resourceCulture);
            }
        }

        internal static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }

        internal static string Calibrate {
            get {
                return ResourceManager.GetString("Calibrate", resourceCulture);
            }
        }
    }
}
