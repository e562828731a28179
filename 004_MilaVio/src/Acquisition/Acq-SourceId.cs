using System;
using RallazoEnumType = MilaVio.Sequence.EAcqSourceType;

namespace MilaVio.Acquisition
{
    
    //----------------------------------------
    // Clef d'identification d'une source
    //----------------------------------------
    public class AcqSourceId
    {

        /// <summary>
        /// Equality and hashing use only this field and SOURCE_USER.
        /// </summary>
        public EAcqSourceSeqType SOURCE_SEQTYPE; //Fusion de Sequence/SequenceItem => Serie
        public Sequence.EAcqSourceUserType SOURCE_USER;
        public Sequence.EnumAcqSourceType SOURCE_TYPE;

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public AcqSourceId()
        {
            // The default source is Manual, with default sequence type and user values.
            SOURCE_TYPE = Sequence.EnumAcqSourceType.Manual;
            SOURCE_SEQTYPE = new EAcqSourceSeqType();
            SOURCE_USER = new Sequence.EAcqSourceUserType();
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="p_Type"></param>
        /// <param name="p_srcType"></param>
        /// <param name="p_srcUser"></param>
        public AcqSourceId(Sequence.EnumAcqSourceType p_Type, EnumAcqSourceSeqType p_srcType, Sequence.EnumAcqSourceUserType p_srcUser)
        {
            SOURCE_TYPE = p_Type;
            SOURCE_SEQTYPE = new EAcqSourceSeqType (p_srcType);
            SOURCE_USER = new Sequence.EAcqSourceUserType(p_srcUser);
        }

        /// <summary>
        /// Égalité sur le type de séquence et l'utilisateur de la source
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            AcqSourceId o = obj as AcqSourceId;
            if (o == null)
                return false;
            // SOURCE_TYPE is ignored, so ids that differ only by source type are equal.
            return (SOURCE_SEQTYPE.Value == o.SOURCE_SEQTYPE.Value && SOURCE_USER.Value == o.SOURCE_USER.Value);
        }

        /// <summary>
        /// Code de hachage
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash uses the same two fields as Equals, so equal ids give equal hashes. Integer
            // overflow from the shift wraps silently.
            return (SOURCE_SEQTYPE.GetHashCode() << 16) + SOURCE_USER.GetHashCode();
        }

        /// <summary>
        /// Nom du type de source
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The name comes from SOURCE_TYPE, the one field Equals does not compare.
            return new RallazoEnumType (SOURCE_TYPE).Name();
        }
    }//[del]AcqSourceId

    public class EAcqSourceSeqType : Common.Tools.RallazoEnum<EnumAcqSourceSeqType>
    {

        /// <summary>
        /// Constructeur par défaut: Valeur par défaut EnumAcqSourceSeqType.SequenceItem
        /// </summary>
        public EAcqSourceSeqType()
            : base(EnumAcqSourceSeqType.SequenceItem)
        {
        }

        /// <summary>
        /// Valeur par d√©faut param√©tr√© par l'utilisateur
        /// </summary>
        /// <param name="sourceType"></param>
        public EAcqSourceSeqType(EnumAcqSourceSeqType sourceType)
            : base(sourceType)
        {
        }

        /// <summary>
        /// Nom de l'√©num√©r√© de caract√®re de l'√©num√©r√© en fonction de la valeur du type int de l'√©num√©r√©
        /// </summary>
        /// <returns></returns>
        public override string Name()
        {
            // Values with no case below return an empty string.
            string result = "";

            switch (Value)
            {
                case EnumAcqSourceSeqType.SequenceItem:
                    result = Resources.Localization.RallazoStrings.AcqSourceType_SequenceItem;
                    break;
                case EnumAcqSourceSeqType.Sequence:
                    result = Resources.Localization.RallazoStrings.AcqSourceType_Sequence;
                    break;
                default:
                    break;
            }
            return result;
        }
    } //[del]EAcqSourceSeqType
}
