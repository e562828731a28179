/*
 * Wraps the basket type enum, defaulting to Generic. It stores the value as a BasketType attribute
 * on the given node and reads it back by name.
 */
using System;
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Basket
{
    // BasketType
    public class EBasketType : RallazoEnum<EnumBasketType>
    { 
        public EBasketType() : base(EnumBasketType.Generic) { }
        public EBasketType(EnumBasketType basketType) : base(basketType) { }

        public bool WriteXml(System.Xml.XmlNode p_xmlRoot)
        {
            return RallazoXmlTools.SetAttribute(p_xmlRoot, "BasketType", Value.ToString());
        }

        public bool ReadXml(System.Xml.XmlNode p_xmlRoot)
        {
            string txt;
            if (!RallazoXmlTools.ReadAttribute(p_xmlRoot, "BasketType", out txt))
                return false;

            EnumBasketType value;
            // Value is left unchanged if the attribute is missing or unparsable. Enum.TryParse
            // also accepts numeric text.
            if (!Enum.TryParse(txt, out value))
                return false;

            Value = value;
            return true;
        }
    }
}
