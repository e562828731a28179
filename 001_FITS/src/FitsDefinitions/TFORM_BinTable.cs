/*
 * Maps FITS binary-table TFORMn codes to and from the TYPE enum and gives each type's element
 * size. A TFORM such as "10E" is handled in two steps. GetRepeatCount and GetRepeatCountNbDigit
 * read and count the leading digits, and ConvertStringToType maps the letter that follows.
 * ConvertTypeToString is the reverse mapping used when Write builds header keys, and
 * GetTypeBitCount feeds column byte counts and element sizes.
 */
namespace FITS.FitsDefinitions
{
    public class TFORM_BinTable
    {
        /// <summary>
        /// Unknown is the first member, so it is the enum's default value, and GetTypeBitCount
        /// gives it 0 bits.
        /// </summary>
        public enum TYPE
        {
            Unknown,
            Logical,          /* logicals      */
            Bit,              /* bits          */
            UnsignedByte,     /* unsigned bytes */
            Integer16,        /* integer*2     */
            Integer32,        /* integer*4     */
            Integer64,        /* integer*8     */
            Character,        /* character     */
            Float32,          /* real     */
            Float64,          /* double     */
            Complex64,        /* complex     */
            Complex128,       /* double complex */
            Array32,          /* array descriptor - 32bit */
            Array64,          /* array descriptor - 64bit */
        }

        /// <summary>
        /// One letter per type, shared by ConvertStringToType and ConvertTypeToString so reading
        /// and writing use the same codes.
        /// </summary>
        private const string TFORM_Logical = "L";
        private const string TFORM_Bit = "X";
        private const string TFORM_UnsignedByte = "B";
        private const string TFORM_Integer16 = "I";
        private const string TFORM_Integer32 = "J";
        private const string TFORM_Integer64 = "K";
        private const string TFORM_Character = "A";
        private const string TFORM_Float32 = "E";
        private const string TFORM_Float64 = "D";
        private const string TFORM_Complex64 = "C";
        private const string TFORM_Complex128 = "M";
        private const string TFORM_Array32 = "P";
        private const string TFORM_Array64 = "Q";


        /// <summary>
        /// Reads the leading digits of a TFORM, so "10E" gives 10. Without leading digits the
        /// repeat count is 1, so a bare "E" gives 1.
        /// </summary>
        public static int GetRepeatCount(string dataType)
        {
            int nbDigit = GetRepeatCountNbDigit(dataType);
            // A count too large for int makes int.Parse throw OverflowException.
            return nbDigit == 0 ? 1 : int.Parse(dataType.Substring(0, nbDigit));
        }

        /// <summary>
        /// Counts leading digits: "10E" gives 2, while "E" and "" give 0; ReadData cuts this many
        /// characters off to reach the type letter.
        /// </summary>
        public static int GetRepeatCountNbDigit(string dataType)
        {
            int i = 0;
            for (; i < dataType.Length && char.IsDigit(dataType[i]); i++)
            {

            }
            return i;
        }

        /// <summary>
        /// Convert the type character to an enumerated value
        /// </summary>
        public static TYPE ConvertStringToType(string dataType)
        {
            // After surrounding spaces are trimmed, only a lone letter matches, so "E " is Float32
            // while any other text, such as "E(5)", gives Unknown.
            switch (dataType.Trim())
            {
                case TFORM_Logical:
                    return TYPE.Logical;
                case TFORM_Bit:
                    return TYPE.Bit;
                case TFORM_UnsignedByte:
                    return TYPE.UnsignedByte;
                case TFORM_Integer16:
                    return TYPE.Integer16;
                case TFORM_Integer32:
                    return TYPE.Integer32;
                case TFORM_Integer64:
                    return TYPE.Integer64;
                case TFORM_Character:
                    return TYPE.Character;
                case TFORM_Float32:
                    return TYPE.Float32;
                case TFORM_Float64:
                    return TYPE.Float64;
                case TFORM_Complex64:
                    return TYPE.Complex64;
                case TFORM_Complex128:
                    return TYPE.Complex128;
                case TFORM_Array32:
                    return TYPE.Array32;
                case TFORM_Array64:
                    return TYPE.Array64;
                default:
                    return TYPE.Unknown;
            }
        }

        /// <summary>
        /// Convert the enumerated value to character type
        /// </summary>
        public static string ConvertTypeToString(TYPE dataType)
        {
            // Unknown and undefined values give an empty string.
            switch (dataType)
            {
                case TYPE.Logical:
                    return TFORM_Logical;
                case TYPE.Bit:
                    return TFORM_Bit;
                case TYPE.UnsignedByte:
                    return TFORM_UnsignedByte;
                case TYPE.Integer16:
                    return TFORM_Integer16;
                case TYPE.Integer32:
                    return TFORM_Integer32;
                case TYPE.Integer64:
                    return TFORM_Integer64;
                case TYPE.Character:
                    return TFORM_Character;
                case TYPE.Float32:
                    return TFORM_Float32;
                case TYPE.Float64:
                    return TFORM_Float64;
                case TYPE.Complex64:
                    return TFORM_Complex64;
                case TYPE.Complex128:
                    return TFORM_Complex128;
                case TYPE.Array32:
                    return TFORM_Array32;
                case TYPE.Array64:
                    return TFORM_Array64;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Size in bits of one element; Bit returns 1. A P descriptor is two 32-bit integers and a Q
        /// descriptor two 64-bit ones. Unknown gives 0.
        /// </summary>
        public static int GetTypeBitCount(TYPE tform)
        {
            // ByteCount multiplies this by Repeat and rounds up to whole bytes, and ToString
            // divides it by 8 to get one element's size.
            switch (tform)
            {
                case TFORM_BinTable.TYPE.Logical:
                    return 8;
                case TFORM_BinTable.TYPE.Bit:
                    return 1;
                    /* unsigned byte          i.e. uint8 */
                case TFORM_BinTable.TYPE.UnsignedByte:
                    return 8;
                case TFORM_BinTable.TYPE.Integer16:
                    return 16;
                case TFORM_BinTable.TYPE.Integer32:
                    return 32;
                case TFORM_BinTable.TYPE.Integer64:
                    return 64;
                case TFORM_BinTable.TYPE.Character:
                    return 8;
                case TFORM_BinTable.TYPE.Float32:
                    return 32;
                case TFORM_BinTable.TYPE.Float64:
                    return 64;
                // Complex64 is two 32-bit floats and Complex128 two 64-bit doubles, real part
                // first, as ToString reads them.
                case TFORM_BinTable.TYPE.Complex64:
                    return 64;
                case TFORM_BinTable.TYPE.Complex128:
                    return 128;
                case TFORM_BinTable.TYPE.Array32:
                    /* array descriptor - 32bit */
                    return 64;
                case TFORM_BinTable.TYPE.Array64:
                    /* array descriptor - 64bit */
                    return 128;
                default:
                    return 0;
            }
        }
    }
}
