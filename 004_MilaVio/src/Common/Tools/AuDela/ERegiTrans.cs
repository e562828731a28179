namespace MilaVio.Common.Tools.AuDela
{
    /// <summary>
    /// Registration & Transformation method
    /// </summary>
    public enum ERegiTrans
    {
        /// <summary>
        /// Only registration (only for local measurement points)
        /// </summary>
        TT_REGITRANS_ONLY = 0, 
        /// <summary>
        /// Registration & Transformation (pre registration)
        /// </summary>
        TT_REGITRANS_BEFORE = 1, 
        /// <summary>
        /// Registration & Transformation (post registration)
        /// </summary>
        TT_REGITRANS_AFTER = 2,  
        /// <summary>
        /// Registration & Transformation (no registration)
        /// </summary>
        TT_REGITRANS_NEVER = 3,
        /// <summary>
        /// Registration & Transformation (translation found by matching the stars)
        /// </summary>
        TT_REGITRANS_AUTO = 4
    }
}
