/*
 * Adds a single angle value, in degrees, to the basket header. The angle is carried through
 * duplication, XML write and read, and a display control. Every other header member is handled by
 * the base class, which each override calls first.
 */
using System.Windows.Controls;
using System.Xml;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Common.Log;

namespace MilaVio.Observation.Basket
{
    // Polarimetry

    // Header for Basket of type Polarimetry
    public class BasketHeaderPolarimetry : BasketHeader
    {
        // Angle (degrees)
        public double ANGLE { get; set; }

        public BasketHeaderPolarimetry() : base() { ClassType = new EBasketType(EnumBasketType.Polarimetry); }

        public override BasketHeader CreateInstance()
        {
            return new BasketHeaderPolarimetry();
        }

        public override UserControl GetUserControl()
        {
            UC_BasketPolarimetry uc = new UC_BasketPolarimetry();
            uc.SetSource(this);
            return uc;
        }



        public override BasketHeader Duplicate()
        {
            // The base copy is cast back to this class so the angle can be set on it; the cast
            // only gives a usable object if base.Duplicate returns a BasketHeaderPolarimetry.
            BasketHeaderPolarimetry po = base.Duplicate() as BasketHeaderPolarimetry;
            po.ANGLE = ANGLE;
            return po;
        }

        #region XML

        public override XmlNode WriteXml(XmlNode p_xmlNode)
        {
            // root node
            XmlNode node = base.WriteXml(p_xmlNode);
            // A null node from the base write is passed straight back, and no angle attribute is
            // written.
            if (node == null)
                return null;

            // Attributes
            RallazoXmlTools.SetAttribute(node, "Angle", ANGLE.ToString());

            return node;
        }

        public override bool ReadXml(XmlNode p_xmlNode)
        {
            // read base members
            if (!base.ReadXml(p_xmlNode))
                return false;

            double Angle;
            // The angle is read from the header child node found under p_xmlNode, not from
            // p_xmlNode itself. A missing or unreadable attribute fails the whole read and leaves
            // ANGLE unchanged, even though base members have already been loaded.
            if (!RallazoXmlTools.ReadAttribute(RallazoXmlTools.FindNode(p_xmlNode, BasketHeader.s_xmlNodeName), "Angle", out Angle)) return false;
            ANGLE = Angle;

            return true;
        }
        #endregion
    }
}
