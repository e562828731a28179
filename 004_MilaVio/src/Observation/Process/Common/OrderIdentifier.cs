using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Common {
    public class OrderIdentifier {
        public static readonly string Global = "Global";

        /// <summary>
        /// Backward compatibility to avoid requality test for Global.
        /// This int should never be used as an index or such as it can be confused easily with " positive" index
        /// </summary>
        public const int GlobalOrderId = -1;

        private int m_posX;
        private int m_posY;


        /// <summary>
        /// Génère l'identifiant
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string Generate(int index) {
            if (index == GlobalOrderId) {
                return Global;
            }

            return "Order" + index.ToString();
        }

        /// <summary>
        /// Retourne l'index
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static int GetIndex(string orderId) {
            // Any name shorter than five characters, such as "Global"'s shorter peers, maps to the
            // masters.
            if (orderId.Length < 5) {
                return GlobalOrderId;
            }

            // Everything after the fifth character is parsed, for example "Order7" gives 7.
            // "Global" gives "l", which does not parse, so it maps to -1 as well.
            if (int.TryParse(orderId.Substring(5), out var value)) {
                return value;
            }

            return GlobalOrderId;
        }

        /// <summary>
        /// Position X
        /// </summary>
        public int PositionX {
            get { return m_posX; }

            set {
                m_posX = value;
                IsSet = true;
            }
        }

        /// <summary>
        /// Position Y
        /// </summary>
        public int PositionY {
            get { return m_posY; }

            set {
                m_posY = value;
                IsSet = true;
            }
        }

        /// <summary>
        /// Indique si la position et l'ordre ont été évalués
        /// </summary>
        public bool IsSet { get; set; }

        /// <summary>
        /// Ordre détecté
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public OrderIdentifier() {
            IsSet = false;
            // A new identifier starts with IsSet false, so GetStatus reports Missing until a
            // position is set.
            Order = 34;
        }

        /// <summary>
        /// Constructeur à partir des valeurs
        /// </summary>
        /// <param name="is_set"></param>
        /// <param name="order"></param>
        /// <param name="pos_x"></param>
        /// <param name="pos_y"></param>
        public OrderIdentifier(bool is_set, int order, int pos_x, int pos_y) {
            // The fields are set directly so that the position setters do not override the
            // is_set argument.
            IsSet = is_set;
            Order = order;
            m_posX = pos_x;
            m_posY = pos_y;
        }


        public bool IsEqual(object obj) {
            var other = obj as OrderIdentifier;
            if (other == null) {
                return false;
            }

            if (m_posX != other.m_posX || m_posY != other.m_posY || IsSet != other.IsSet || Order != other.Order) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Dupliaction de l'objet courant
        /// </summary>
        /// <returns></returns>
        public OrderIdentifier Duplicate() {
            // The fields are set directly so that the position setters do not force IsSet to true
            // and the copied IsSet value is kept.
            return new OrderIdentifier() {m_posX = m_posX, m_posY = m_posY, IsSet = IsSet, Order = Order};
        }

        /// <summary>
        /// Evalue une distance depuis une coordonnée X,Y
        /// </summary>
        /// <param name="posX"></param>
        /// <param name="posY"></param>
        /// <returns></returns>
        public double Distance(double posX, double posY) {
            // This returns the squared distance with no square root, so it is only good for
            // comparing or ranking. For example, from (3,4) to (0,0) it gives 25.
            return Math.Pow(posX - PositionX, 2.0) + Math.Pow(posY - PositionY, 2.0);
        }


        public ERallazoStatus GetStatus() {
            if (IsSet) {
                return ERallazoStatus.Complete;
            }

            return ERallazoStatus.Missing;
        }


        /// <summary>
        /// Ecriture
        /// </summary>
        /// <param name="p_node"></param>
        /// <returns></returns>
        public bool XmlWrite(XmlNode p_node) {
            var result = true;

            try {
                var orderNode = RallazoXmlTools.FindNode(p_node, "OrderIdentifier", true);
                if (orderNode == null) {
                    return false;
                }

                // Écriture de la version
                RallazoXmlTools.SetAttribute(orderNode, "Version", "1.0");

                // Save order status
                RallazoXmlTools.SetAttribute(orderNode, "PositionX", m_posX);
                RallazoXmlTools.SetAttribute(orderNode, "PositionY", m_posY);
                RallazoXmlTools.SetAttribute(orderNode, "IsSet", IsSet ? 1 : 0);
                RallazoXmlTools.SetAttribute(orderNode, "Order", Order);
            } catch (Exception e) {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error,
                    "OrderIdentifier", e.Message));
                return false;
            }

            return result;
        }


        /// <summary>
        /// Lecture
        /// </summary>
        /// <param name="p_node"></param>
        /// <returns></returns>
        public bool XmlRead(XmlNode p_node) {
            var result = true;

            try {
                var orderNode = RallazoXmlTools.FindNode(p_node, "OrderIdentifier", false);
                if (orderNode == null) {
                    return false;
                }

                double version = 0;
                RallazoXmlTools.ReadAttribute(orderNode, "Version", out version);

                // Read order status
                if (!RallazoXmlTools.ReadAttribute(orderNode, "PositionX", out m_posX)) {
                    result = false;
                }

                if (!RallazoXmlTools.ReadAttribute(orderNode, "PositionY", out m_posY)) {
                    result = false;
                }

                int detected;
                if (!RallazoXmlTools.ReadAttribute(orderNode, "IsSet", out detected)) {
                    result = false;
                } else {
                    IsSet = detected == 1;
                }

                if (RallazoXmlTools.ReadAttribute(orderNode, "Order", out detected)) {
                    Order = detected;
                } else if (RallazoXmlTools.ReadAttribute(orderNode, "PhysicalOrder", out detected)) {
                    Order = detected;
                } else {
                    result = false;
                }
            } catch (Exception e) {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error,
                    "OrderIdentifier", e.Message));
                return false;
            }

            return result;
        }
    }
}
