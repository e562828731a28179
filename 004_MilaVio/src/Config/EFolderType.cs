namespace MilaVio.Config
{
    #region EFolderType
    /// <summary>
    /// Type of folder to handle.
    /// </summary>
    public enum EFolderType
    {
        /// <summary>
        /// Means that there is no folder to handle.
        /// </summary>
        Nothing,
        /// <summary>
        /// This type stands for working folder.
        /// </summary>
        WorkingDirectory,
    }
    #endregion // EFolderType
}
