namespace DradaBex.IProperties
{
    // Class is defined to match <getProperties version='x.y'/>
    public class IVersion
    {
        // <getProperties version='1.7'/>
        public readonly double INDIV = 1.7;
        /// <summary>
        /// Readonly, set at construction and separate from INDIV.
        /// </summary>
        public readonly int INDI_VERSION_MAJOR = 1;
        public readonly int INDI_VERSION_MINOR = 8;
        public readonly int INDI_VERSION_RELEASE = 5;
    }
}
