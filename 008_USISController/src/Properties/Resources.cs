namespace USIS_Controller.Properties {
    /// <summary>
    ///   The program's resources: its icon, embedded from Resources/Usis.ico.
    /// </summary>
    internal class Resources {

        internal static global::System.Drawing.Icon Usis {
            get {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("USIS_Controller.Resources.Usis.ico")) {
                    return new global::System.Drawing.Icon(stream);
                }
            }
        }
    }
}
