/*
 * Writes and reads the Type and Id attributes that identify a status element in XML, converting
 * the id according to its type: step ids use the step's invariant name, basket ids their id
 * string, and order and image ids plain integers.
 */
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using System;
using System.Xml;

namespace MilaVio.Observation.Process.Status
{
    public class ProcessStatusCommon
    {
        /// <summary>
        /// element_id must match element_type, an ERallazoProcessStep for Step and a BasketId for
        /// Basket, or the cast throws; other types use ToString, so image 3 is written as "3".
        /// </summary>
        public static bool WriteXml_TypeAndId(XmlNode node, ProcessStatusType element_type, object element_id)
        {
            RallazoXmlTools.SetAttribute(node, "Type", element_type.InvariantName());

            var value = element_id.ToString(); // by default

            switch (element_type.Value)
            {
                case EProcessStatusType.Step:
                    value = RallazoProcessStepId.InvariantName((ERallazoProcessStep)element_id);
                    break;
                case EProcessStatusType.Basket:
                    value = ((BasketId)element_id).ToIdString();
                    break;
            }
            RallazoXmlTools.SetAttribute(node, "Id", value);

            return true;
        }

        /// <summary>
        /// Returns false if either attribute is missing but still tries both; a missing Type leaves
        /// element_type as passed, and a Process id leaves element_id unchanged. Order and Image
        /// ids go through Int32.Parse, which throws on non-numeric text.
        /// </summary>
        public static bool ReadXml(XmlNode node, ref ProcessStatusType element_type, ref object element_id)
        {
            var success = true;

            string value;
            if (RallazoXmlTools.ReadAttribute(node, "Type", out value))
                element_type = new ProcessStatusType(ProcessStatusType.FromInvariantString(value));
            else
                success = false;

            if (RallazoXmlTools.ReadAttribute(node, "Id", out value))
            {
                switch (element_type.Value)
                {
                    case EProcessStatusType.Process:
                        break;
                    case EProcessStatusType.Step:
                        element_id = RallazoProcessStepId.InvariantName(value);
                        break;
                    case EProcessStatusType.Basket:
                        element_id = BasketId.FromIdString(value);
                        break;
                    case EProcessStatusType.Order:
                        element_id = Int32.Parse(value);
                        break;
                    case EProcessStatusType.Image:
                        element_id = Int32.Parse(value);
                        break;
                    default:
                        value = "";
                        break;
                }
            }
            else
                success = false;

            return success;
        }
    }
}
