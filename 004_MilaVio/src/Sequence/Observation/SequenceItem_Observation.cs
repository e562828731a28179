/*
 * A sequence item for observations that carries a BasketId on top of the base item data. WriteXml
 * adds a versioned SequenceItem_Observation child holding the basket id under the item's header
 * node, and then writes the base item. ReadXml finds that child, reads the id, and then reads the
 * base item. SetBasket and Duplicate store BasketId.Duplicate() results and not the given object.
 */
using System;
using MilaVio.Config;
using MilaVio.Common.Tools;
using System.Xml;
using MilaVio.Resources.Localization;
using MilaVio.Common.Log;
using MilaVio.Sequence;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Device.Rotator;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;

namespace MilaVio.Sequence.Observation
{
    public class SequenceItem_Observation : SequenceItem
    {
        /// <summary>
        /// The setter is private, so the id changes only through the constructor, SetBasket,
        /// Duplicate or ReadXml, and the constructor starts it as a new BasketId.
        /// </summary>
        public BasketId BASKET_ID { get; private set; }

        public static readonly string s_xmlHeaderObservation = "SequenceItem_Observation";

        #region SequenceItem
        public override EnumAcqSourceUserType PILOT_TYPE
        {
            get
            {
                return EnumAcqSourceUserType.Observation;
            }
        }
        #endregion
        #region SequenceItem
        public override SequenceItem CreateInstance()
        {
            return new SequenceItem_Observation();
        }
        #endregion

        #region XML

        #region Save
        public override bool WriteXml(XmlNode p_root)
        {
            try
            {
                XmlNode rootNode;
                // p_root may be the item's header node itself, or a parent in which the header is
                // searched for. s_xmlHeader comes from the base item.
                if (p_root.Name != s_xmlHeader)
                    rootNode = RallazoXmlTools.FindNode(p_root, s_xmlHeader, false);
                else
                    rootNode = p_root;

                // write Sequence Item node
                XmlNode nodeSeqItem = RallazoXmlTools.AddNode(rootNode, s_xmlHeaderObservation);
                // When the child node cannot be added, the method returns false before anything
                // else is written.
                if (nodeSeqItem == null)
                    return false;
                // After the version, the basket id goes into this node, and the base item data is
                // then written starting from p_root, not from the node found here.
                RallazoXmlTools.SetAttribute(nodeSeqItem, "Version", "1", true);
                 // write basket id
                BASKET_ID.WriteXml(nodeSeqItem);
                
                // write Item
                if(!base.WriteXml(p_root))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.Camera_Save_error, ex.Message), LogLevel.Basic);
            }
            return false;
        }
        #endregion Save

        #region Load
        public override bool ReadXml(XmlNode p_rootNode)
        {
            bool bIsOK = true;

            try
            {
                int iVer = 0;
                XmlNode rootNode;
                // The node is resolved the same way as in WriteXml, so both methods accept either
                // the header node or its parent.
                if (p_rootNode.Name != s_xmlHeader)
                    rootNode = RallazoXmlTools.FindNode(p_rootNode, s_xmlHeader, false);
                else
                    rootNode = p_rootNode;

                // When the header or the observation node is missing, the method returns false and
                // BASKET_ID is left untouched.
                if (rootNode == null)
                    return false;

                XmlNode nodeSeqItem = RallazoXmlTools.FindNode(rootNode, s_xmlHeaderObservation,false);
                if (nodeSeqItem == null)
                    return false;


                RallazoXmlTools.ReadAttribute(nodeSeqItem, "Version", out iVer);

                // The basket id and the base item are both read. A failure in either makes the
                // result false.
                if (!BASKET_ID.ReadXml(nodeSeqItem))
                    bIsOK = false;

                if (!base.ReadXml(p_rootNode))
                    bIsOK = false;

                return bIsOK ;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.Camera_Load_error, ex.Message), LogLevel.Basic);
            }

            return false;
        }
        #endregion


        #endregion

        public SequenceItem_Observation()
        {
            // BASKET_ID starts non-null, so WriteXml and ReadXml can call it before SetBasket has
            // ever run.
            BASKET_ID = new BasketId();
        }

        public void SetBasket(BasketId basketId)
        {
            // Stores BasketId.Duplicate() of the argument, not the argument itself.
            BASKET_ID = basketId.Duplicate();
        }

        public override SequenceItem Duplicate()
        {
            // The result of base.Duplicate is cast directly. Its basket id is then replaced with a
            // duplicate of this item's id, so the copy does not hold this item's BasketId object.
            SequenceItem_Observation item = (SequenceItem_Observation)base.Duplicate();

            item.BASKET_ID = BASKET_ID.Duplicate();

            return item;
        }
    }
}
