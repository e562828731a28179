/*
 * Numbers the kinds of value a FITS header key can hold.
 */
namespace FITS
{
    public enum FitsKeyType
    {
        FLAG = 0,
        BOOLEAN = 1,
        STRING = 2,
        INTEGER = 3,
        DOUBLE = 4
    }
}
