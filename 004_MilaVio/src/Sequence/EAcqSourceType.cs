using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Wraps EnumAcqSourceType with a localized display name. The default value is Manual.
    /// </summary>
    public class EAcqSourceType : RallazoEnum<EnumAcqSourceType>
    {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public EAcqSourceType()
            : base(EnumAcqSourceType.Manual)
        {
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="seqtype"></param>
        public EAcqSourceType(EnumAcqSourceType sourceType)
            : base(sourceType)
        {
        }

        /// <summary>
        /// Retourne le nom du type sélectionné
        /// </summary>
        /// <returns></returns>
        public override string Name()
        {
            // Values with no case below give an empty name.
            string name = "";
            switch (Value)
            {
                case EnumAcqSourceType.Manual:
                    name = RallazoStrings.AcqSourceChoice_Manual;
                    break;
                case EnumAcqSourceType.Basket:
                    name = RallazoStrings.AcqSourceChoice_Basket;
                    break;
                case EnumAcqSourceType.Sequence:
                    name = RallazoStrings.AcqSourceChoice_Sequence;
                    break;
            }
            return name;
        }

        /// <summary>
        /// Récupère le nom d'un type
        /// </summary>
        /// <param name="p_type"></param>
        /// <returns></returns>
        static public string Name(EnumAcqSourceType sourceType)
        {
            // Builds a temporary wrapper so the static and instance names come from the same
            // switch.
            return new EAcqSourceType(sourceType).Name();
        }
    }
}
