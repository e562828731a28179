/*
 * Identifies a basket by an image class plus a number. It provides a display text, a file-name
 * text that can be parsed back, value equality and hashing for use as a dictionary key, and XML
 * read and write. Identity depends only on the class value and the number; HasNumberId changes the
 * display text and is saved to XML, but it never affects equality. XML is written under a BasketId
 * child node marked Version 3, and nodes from older versions are read as legacy numbered baskets.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;
using MilaVio.Resources.Style;

namespace MilaVio.Observation.Basket
{
    /// <summary>
    /// Unique Identifier for a single RALLAZO Image
    /// </summary>
    public class BasketId
    {
        /// <summary>
        /// Backing field for RallazoType; it holds a class wrapper object, so Duplicate copies its
        /// value rather than sharing it.
        /// </summary>
        private ERallazoImageClass m_RallazoType;

        public static readonly string s_xmlTagName = "BasketId";    // Basket Xml Node Name

        #region StandardValues   Convenient pre-build values.             
        /// <summary>
        /// Prebuilt ids with explicit numbers. Each one is a separate instance, so compare with
        /// Equals or IsEqual, not by reference.
        /// </summary>
        public static readonly BasketId Offset0 = GetId(EnumRallazoImageClass.Offset, 0);
        public static readonly BasketId Dark0 = GetId(EnumRallazoImageClass.Dark, 0);
        public static readonly BasketId Flat0 = GetId(EnumRallazoImageClass.Flat, 0);
        public static readonly BasketId Object0 = GetId(EnumRallazoImageClass.Object, 0);
        public static readonly BasketId Calibration0 = GetId(EnumRallazoImageClass.Calibration, 0);

        public static readonly BasketId Offset1 = GetId(EnumRallazoImageClass.Offset, 1);
        public static readonly BasketId Dark1 = GetId(EnumRallazoImageClass.Dark, 1);
        public static readonly BasketId Flat1 = GetId(EnumRallazoImageClass.Flat, 1);
        public static readonly BasketId Object1 = GetId(EnumRallazoImageClass.Object, 1);
        public static readonly BasketId Object2 = GetId(EnumRallazoImageClass.Object, 2);
        public static readonly BasketId Object3 = GetId(EnumRallazoImageClass.Object, 3);
        public static readonly BasketId Object4 = GetId(EnumRallazoImageClass.Object, 4);
        public static readonly BasketId Calibration1 = GetId(EnumRallazoImageClass.Calibration, 1);
        #endregion

        public ERallazoImageClass RallazoType { get { return m_RallazoType; } set { m_RallazoType = value; } }
        public int Num { get; set; }

        #region Basket with numeric Id (old obsolote form)

        // in older RALLAZO version (Privito < 7.3.11), baskets may have Num and Image sequences dedicated to a unique purpose (object, flat...).
        // the same image (eg file 'object12.srlimg') could then be affected to distinct baskets (example object12.fits was in both Object1 and Object2 lists)
        // in order to get over this limitation, more recent versions references images in a unique sequence, independant of BasketId, ie : in ObsDir/img/img00001.srlimg
        // Baskets contains a list of reference to images in this sequence.
        // Legacy Baskets may have been imported from an older config file, in this case the HasNumeroId flag is valid
        // in previous Privito versions (<7.3.11), the flag HasNumberId is used in Xml files in order te reassociate baskets to observation steps
        // removed since Privito 7.3.11
        public bool HasNumberId { get; set; }

        #endregion

        public static BasketId GetId(EnumRallazoImageClass imgClass, int num)
        {
            return new BasketId(new ERallazoImageClass(imgClass), num);
        }

        /// <summary>
        /// No number is given here, so the constructor chain sets Num to 1; the result equals
        /// Offset1, Object1 and so on, not the ...0 ids.
        /// </summary>
        public static BasketId GetId(EnumRallazoImageClass imgClass)
        {
            return new BasketId(new ERallazoImageClass(imgClass));
        }

        public BasketId() : this(new ERallazoImageClass()) { }
        /// <summary>
        /// Defaults the number to 1. The parameterless constructor also reaches this through a
        /// default ERallazoImageClass.
        /// </summary>
        public BasketId(ERallazoImageClass RallazoType) : this(RallazoType, 1) { }
        public BasketId(ERallazoImageClass RallazoType, int Num)
        {
            m_RallazoType = RallazoType;
            this.Num = Num;
        }

        public override string ToString()   // Inteligible User string
        {
            // For example, class Object with Num 2 shows the name followed by "2" only when
            // HasNumberId is set. Otherwise only the name is shown, so ids that differ only in Num
            // can display the same text.
            return HasNumberId ? (RallazoType.Name() + Num.ToString()) : RallazoType.Name();
        }

        public string ToIdString()          // File name
        {
            // Uses EnumName rather than the localized Name(), joined to the number by an
            // underscore; Num 3 gives EnumName + "_3". FromIdString splits this text back apart.
            return RallazoType.EnumName + "_" + Num.ToString();            
        }

        public static BasketId FromIdString(string str)
        {
            // Any text that does not split into exactly two parts gives null, including an enum
            // name that itself contains '_'.
            string[] res = str.Split('_');
            if (res.Length != 2)
                return null;

            BasketId id = new BasketId();
            try
            {
                id.RallazoType.EnumName = res[0];
                id.Num = int.Parse(res[1]);
            }
            catch (Exception e)
            {
                // Parse errors are only logged. The id is still returned, with whatever was set
                // before the failure: the default class, or the parsed class with the default Num
                // of 1.
                RallazoLogger.LogError("Error parsing basketId string [" + str + "] : " + e.Message);
            }

            return id;
        }

        public Tuple<EnumRallazoImageClass, int> GetUniqueId()
        {
            // Relies on RallazoType converting to its enum value, so the tuple holds the same two
            // fields used by Equals and GetHashCode.
            return new Tuple<EnumRallazoImageClass, int>(RallazoType, Num);
        }

        public bool Equals(BasketId id)
        {
            // Only the class value and Num are compared. Unlike IsEqual, a null argument is not
            // checked here.
            if ((id.Num == Num) && (RallazoType.Value == id.RallazoType.Value)) return true;
            else return false;
        }

        public override bool Equals(object obj)
        {
            try
            {
                // A non-BasketId object fails the cast, and a null one fails inside
                // Equals(BasketId); both end in the catch and give false.
                return Equals((BasketId)obj);
            }
            catch
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // The class value goes into the upper 16 bits and the number is added. For example,
            // class value 2 with Num 3 gives 131075. This hash uses the same fields as Equals,
            // which dictionary lookups depend on.
            return ((int)RallazoType.Value << 16) + Num;
        }

        public bool IsEqual(BasketId basketId)
        {
            if (basketId == null)
                return false;

            if ((basketId.Num == Num) && (basketId.RallazoType.Value == RallazoType.Value))
                return true;

            return false;
        }

        public BasketId Duplicate()
        {
            // The initializer sets Value on the new id's own class object, so the copy does not
            // share the wrapper with this id.
            return new BasketId { RallazoType = { Value = RallazoType.Value }, Num = Num, HasNumberId = HasNumberId };
        }

        // Xml imports/exports  ---------------
        public bool WriteXml(XmlNode p_nodeRoot)
        {
            // Adds a new BasketId child under p_nodeRoot, so each call appends another node. Any
            // exception is logged and gives false.
            bool status = true;
            try
            {
                XmlNode nodeBasket = RallazoXmlTools.AddNode(p_nodeRoot, s_xmlTagName);
                RallazoXmlTools.SetAttribute(nodeBasket, "Version", "3", true);       // Be carefull about Format Version !
                RallazoXmlTools.SetAttribute(nodeBasket, "RallazoType", RallazoType.Name());
                RallazoXmlTools.SetAttribute(nodeBasket, "Num", Num.ToString());
                RallazoXmlTools.SetAttribute(nodeBasket, "HasNumberId", HasNumberId ? 1 : 0);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format("BasketId write error: {0}", e.Message));
                return false;
            }
            return status;
        }

        public bool ReadXml(XmlNode p_nodeRoot)
        {
            bool status = true;
            try
            {
                XmlNode nodeBasket = RallazoXmlTools.FindNode(p_nodeRoot, s_xmlTagName);
                if (nodeBasket == null)
                    return false;

                // get version
                double version = 0;
                RallazoXmlTools.ReadAttribute(nodeBasket, "Version", out version);
                // Versions below 3 mark the id as a legacy numbered basket. This is set before the
                // attributes are read, so a HasNumberId attribute in the same node still overrides
                // it.
                if (version < 3)
                {
                    HasNumberId = true;
                }

                // Attributes
                int val;

                // Unknown attributes are ignored. A bad Num or HasNumberId sets the result to
                // false but reading continues, while a bad RallazoType is only logged and does not
                // change the result.
                foreach (XmlAttribute attribute in nodeBasket.Attributes)
                {
                    switch (attribute.Name)
                    {
                        case "RallazoType":
                            EnumRallazoImageClass enumVal;
                            if (ERallazoImageClass.TryParse(attribute.Value, out enumVal))
                            {
                                RallazoType = enumVal;
                                break;
                            }

                            RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageBasketHeader_ReadXml_readAttributeError, attribute.Name, attribute.Value));
                            break;
                        case "Num":
                            if (int.TryParse(attribute.Value, out val)) Num = val; else status = false;
                            break;
                        case "HasNumberId":
                            if (int.TryParse(attribute.Value, out val)) HasNumberId = (val == 1); else status = false;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format("BasketId read error: {0}", e.Message));
                return false;
            }

            return status;
        }
    }
}
