/*
 * Wraps the kind of a process status element, giving each of the five known kinds a fixed name for
 * display and XML and mapping those names back to the kind.
 */
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process.Status
{
    public class ProcessStatusType : RallazoEnum<EProcessStatusType>
    {
        /// <summary>
        /// A default-constructed type is Image.
        /// </summary>
        public ProcessStatusType() : base(EProcessStatusType.Image)
        {
        }

        public ProcessStatusType(EProcessStatusType status_type) : base(status_type)
        {
        }

        /// <summary>
        /// Name and InvariantName return the same text for the five known kinds; any other value
        /// falls back to the base ToString.
        /// </summary>
        public override string Name()
        {
            switch (Value)
            {
                case EProcessStatusType.Basket:
                    return "Basket";
                case EProcessStatusType.Image:
                    return "Image";
                case EProcessStatusType.Order:
                    return "Order";
                case EProcessStatusType.Process:
                    return "Process";
                case EProcessStatusType.Step:
                    return "Step";
                default:
                    return base.ToString();
            }
        }

        public override string InvariantName()
        {
            switch (Value)
            {
                case EProcessStatusType.Basket:
                    return "Basket";
                case EProcessStatusType.Image:
                    return "Image";
                case EProcessStatusType.Order:
                    return "Order";
                case EProcessStatusType.Process:
                    return "Process";
                case EProcessStatusType.Step:
                    return "Step";
                default:
                    return base.ToString();
            }
        }

        /// <summary>
        /// Inverse of InvariantName for the five known names. Matching is case-sensitive, and any
        /// other text, including null, yields Image, so "Order" gives Order but "order" gives Image
        /// and reading never fails on an unknown Type.
        /// </summary>
        public static EProcessStatusType FromInvariantString(string txt)
        {
            switch (txt)
            {
                case "Basket":
                    return EProcessStatusType.Basket;
                case "Image":
                    return EProcessStatusType.Image;
                case "Order":
                    return EProcessStatusType.Order;
                case "Process":
                    return EProcessStatusType.Process;
                case "Step":
                    return EProcessStatusType.Step;
                default:
                    return EProcessStatusType.Image;
            }
        }
    }
}
