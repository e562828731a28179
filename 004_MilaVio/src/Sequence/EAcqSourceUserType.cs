using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Sequence
{
    /// <summary>
    /// Classe gérant le type d'utilisation de l'acquisition 
    /// </summary>
    public class EAcqSourceUserType : RallazoEnum<EnumAcqSourceUserType>
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public EAcqSourceUserType() : base(EnumAcqSourceUserType.Disk)
        {
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="value"></param>
        public EAcqSourceUserType(EnumAcqSourceUserType value) : base(value)
        {
        }
        
        /// <summary>
        /// Retourne le nom du type d'utilisation courant
        /// </summary>
        /// <returns></returns>
        public override string Name()
        {
            // Values not listed below give an empty name.
            switch (Value)
            {
                 case EnumAcqSourceUserType.Free:
                      return  RallazoStrings.AcqSourceType_Free;
                case EnumAcqSourceUserType.Disk:
                    return RallazoStrings.AcqSourceUserType_Disk;
                case EnumAcqSourceUserType.Observation:
                    return RallazoStrings.AcqSourceUserType_Observation;
                default:
                    return "";
            }
        }
    }
}
