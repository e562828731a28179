/*
 * Identifies a processing pipeline by a type plus an integer subtype. Two ids are equal, and hash
 * alike, when both fields match. Predefined static instances cover the known pipelines, with the
 * Uvex variants differing only by subtype. An id converts to and from the text form "invariant
 * type name|subtype", and reads and writes a "ProcessId" XML element whose layout depends on its
 * Version attribute. Helper queries classify the type as spectro or echelle and map type and
 * subtype to a typical resolving power.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System.Collections.Generic;
using System.Xml;

namespace MilaVio.Observation.Process
{
	/// <summary>
	/// Process identifier without any pointing info
	/// </summary>
	public class RallazoProcessId : IEqualityComparer<RallazoProcessId>
	{
        /// <summary>
        /// Each static id is a separate object, so comparisons must use Equals; a copy made with
        /// Duplicate or GetId is never the same reference.
        /// </summary>
        public static RallazoProcessId Alpy600 { get; } = RallazoProcessId.GetId(ERallazoProcessType.Alpy600, 1);
        public static RallazoProcessId Lisa { get; } = RallazoProcessId.GetId(ERallazoProcessType.Lisa, 1);
        public static RallazoProcessId eShel { get; } = RallazoProcessId.GetId(ERallazoProcessType.eShel, 1);
        public static RallazoProcessId Whoppshel { get; } = RallazoProcessId.GetId(ERallazoProcessType.Whoppshel, 1);
        public static RallazoProcessId Polarimetry { get; } = RallazoProcessId.GetId(ERallazoProcessType.Polarimetry, 1);
        public static RallazoProcessId Image { get; } = RallazoProcessId.GetId(ERallazoProcessType.Image, 1);
        public static RallazoProcessId ImageColor { get; } = RallazoProcessId.GetId(ERallazoProcessType.ImageColor, 1);
        public static RallazoProcessId Uvex_150 { get; } = RallazoProcessId.GetId(ERallazoProcessType.Uvex, 1);
        public static RallazoProcessId Uvex_300 { get; } = RallazoProcessId.GetId(ERallazoProcessType.Uvex, 2);
        public static RallazoProcessId Uvex_600 { get; } = RallazoProcessId.GetId(ERallazoProcessType.Uvex, 3);
        public static RallazoProcessId Uvex_1200 { get; } = RallazoProcessId.GetId(ERallazoProcessType.Uvex, 4);
        public static RallazoProcessId Uvex_1800 { get; } = RallazoProcessId.GetId(ERallazoProcessType.Uvex, 5);
        public static RallazoProcessId Unknown { get; } = RallazoProcessId.GetId(ERallazoProcessType.Unknown, 0);


        /// <summary>
        /// Returns the spectro instrument typical resolving power
        /// </summary>
        /// <returns>resolving power or 0</returns>
        public int GetInstrumentTypicalResolvingPower()
		{
            // Only Uvex looks at Subtype, e.g. Uvex subtype 4 gives 1200 and subtype 6 gives 0.
            // Image, ImageColor, Polarimetry and Unknown also give 0.
            switch (Type)
            {
                case ERallazoProcessType.Alpy600: return 600;
                case ERallazoProcessType.Lisa: return 1000;
                case ERallazoProcessType.eShel: return 10000;
                case ERallazoProcessType.Whoppshel: return 28000;
                case ERallazoProcessType.Uvex:
                    switch (Subtype)
                    {
                        case 1: return 150;
                        case 2: return 300;
                        case 3: return 600;
                        case 4: return 1200;
                        case 5: return 1800;
                            default: break;
                    }
                    break;
                    default: break;
            }

            return 0;
		}
		/// <summary>
		/// Retourne un Id de process type
		/// </summary>
		/// <param name="process_type">Type de process généré (mtrix en dur dans le code)</param>
		/// <param name="process_subtype">Sous-type spécifique au type du process (variable)</param>
		/// <returns>Un nouvel identifiant</returns>
		static public RallazoProcessId GetId(ERallazoProcessType process_type, int process_subtype)
		{
			// Every call returns a new object, even for identical arguments.
			return new RallazoProcessId() { Type = process_type, Subtype = process_subtype };
		}
        /// <summary>
        /// Type de la procédure
        /// </summary>
        public ERallazoProcessType Type { get; set; }
		/// <summary>
		/// Sous-type spécifique au type de la procédure
		/// </summary>
		public int Subtype { get; set; }

		/// <summary>
		/// Retourne la chaine décrivant l'Id
		/// </summary>
		public string IdString
		{
			get
			{
				return $"{RallazoEnum<ERallazoProcessType>.GetEnumName(Type)} {Subtype}";
			}
		}
		/// <summary>
		/// Textual description of a process Id, guaranteed to not change
		/// </summary>
		public string InvariantString()
		{
            // Produces "<invariant type name>|<subtype>", the form that FromInvariantString splits
            // back apart.
            return string.Format($"{new RallazoProcessType(Type).InvariantName()}" + "|" + $"{Subtype}");
		}
		public bool FromInvariantString(string text)
		{
			// Exactly one '|' is required. Type is assigned before the subtype is parsed, so input
			// like "X|abc" changes Type and still returns false.
			string[] splatted = text.Split(new char[] { '|' });
			if (splatted.Length != 2) return false;
			Type = RallazoProcessType.FromInvariantString(splatted[0]);
            if (int.TryParse(splatted[1], out int res)) Subtype = res;
            else return false;

			return true;
		}
        public override string ToString()
        {
            return IdString;
        }

		/// <summary>
		/// Constructeur par défaut
		/// </summary>
		public RallazoProcessId() : this(ERallazoProcessType.Unknown, 0)
		{
        }
		/// <summary>
		/// Constructeur paramétré
		/// </summary>
		public RallazoProcessId(ERallazoProcessType process_type, int subtype)
		{
			Type = process_type;
			Subtype = subtype;
		}
		public bool IsEqual( RallazoProcessId obj)
		{
			// Both this and Equals(object) route to the two-argument Equals; a
			// non-RallazoProcessId argument becomes null through the as-cast and compares unequal.
			return Equals(this, obj);
		}
		/// <summary>
		/// Surcharge de Equals
		/// </summary>
		public override bool Equals(object obj)
		{
			RallazoProcessId castObj = obj as RallazoProcessId;
			return Equals(this, castObj);
		}
		public bool Equals(RallazoProcessId obj1, RallazoProcessId obj2)
		{
			// A null on either side gives false, so two null ids are not considered equal.
			if (obj1 == null || obj2 == null)
				return false;
			else
				return ((obj1.Type == obj2.Type) && (obj1.Subtype == obj2.Subtype));
		}
		public override int GetHashCode()
		{
			return this.GetHashCode(this);
		}
		public int GetHashCode(RallazoProcessId obj1)
		{
			int typeHash = Type.GetHashCode();
			int subTypeHash = Subtype.GetHashCode();
			// The subtype hash is shifted 16 bits before being added, e.g. subtype 3 adds 196608
			// to the type hash. Ids that are equal by Type and Subtype therefore hash alike.
			return typeHash + (subTypeHash << 16);
		}
        public bool IsEchelle()
        {
            // Echelle types are a subset of those accepted by IsSpectro.
            switch (Type)
            {
                case ERallazoProcessType.eShel:
                case ERallazoProcessType.Whoppshel:
                    return true;

                default:
                    return false;
            }
        }
        public bool IsSpectro()
        {
            // Image, ImageColor, Polarimetry and Unknown are not spectro.
            switch (Type)
            {
                case ERallazoProcessType.eShel:
                case ERallazoProcessType.Whoppshel:
                case ERallazoProcessType.Uvex:
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                    return true;

                default:
                    return false;
            }
        }
        public RallazoProcessId Duplicate()
		{
			// The copy is equal by Equals but is a distinct object, so changing it leaves the
			// source untouched.
			return new RallazoProcessId() { Type = Type, Subtype = Subtype };
		}

        public bool WriteXml(XmlNode p_inNode)
        {
            // A null parent node writes nothing and returns false.
            if (p_inNode == null) return false;

            // The "ProcessId" node under the given node is created when absent.
            XmlNode node = RallazoXmlTools.FindNode(p_inNode, "ProcessId", true);
            if (node == null) return false;

            // Always written as version 3.0, so ReadXml reads it back through the "Subtype"
            // attribute and the invariant type name.
            RallazoXmlTools.SetAttribute(node, "Version", 3.0);
            RallazoXmlTools.SetAttribute(node, "Type", new RallazoProcessType(Type).InvariantName());
            RallazoXmlTools.SetAttribute(node, "Subtype", Subtype);

            return true;
        }
        public bool ReadXml(XmlNode p_inNode)
        {
            bool bOk = true;

            XmlNode node = RallazoXmlTools.FindNode(p_inNode, "ProcessId", false);
            // The element name "RallazoProcessId" is accepted as a fallback when "ProcessId" is
            // absent.
            if (node == null) node = RallazoXmlTools.FindNode(p_inNode, "RallazoProcessId", false);
            if (node == null)
            {
                RallazoLogger.LogError(RallazoStrings.ProcessIdReadXmlFailure, LogLevel.Basic);
                return false;
            }

            // The success of this read is not checked; version is compared below whatever its
            // value.
            if (RallazoXmlTools.ReadAttribute(node, "Version", out double version))
            { }

            // Up to and including 2.0 the subtype comes from "Id", otherwise from "Subtype". A
            // missing attribute leaves Subtype unchanged.
            if (version <= 2.0)
            {
                if (RallazoXmlTools.ReadAttribute(node, "Id", out int subtype_id))
                    Subtype = subtype_id;
            }
            else
            {
                if (RallazoXmlTools.ReadAttribute(node, "Subtype", out int subtype_id))
                    Subtype = subtype_id;
            }

            if (RallazoXmlTools.ReadAttribute(node, "Type", out string sType))
            {
                // Below 2.0 the type text is parsed with FromString; from 2.0 up it goes through
                // FromInvariantString. Version 2.0 thus reads "Id" for the subtype but the
                // invariant form for the type.
                if (version < 2.0)
                {
                    Type = RallazoProcessType.FromString(sType);
                    if (Type == ERallazoProcessType.Unknown)
                    {
                        RallazoLogger.LogError(string.Format(RallazoStrings.ProcessIdReadXmlObsUnknown, sType), LogLevel.Basic, true);
                        bOk = false;
                    }
                }
                else if (RallazoXmlTools.ReadAttribute(node, "Type", out string invariant_string))
                {
                    Type = RallazoProcessType.FromInvariantString(sType);
                    // An unknown type is logged and makes the result false, but the already-read
                    // Subtype is kept.
                    if (Type == ERallazoProcessType.Unknown)
                    {
                        RallazoLogger.LogError(string.Format(RallazoStrings.ProcessIdReadXmlObsUnknown, sType), LogLevel.Basic, true);
                        bOk = false;
                    }
                }
            }

            // Without a Type attribute, Type is left unchanged and the method still returns true.
            return bOk;
        }


    }
}
