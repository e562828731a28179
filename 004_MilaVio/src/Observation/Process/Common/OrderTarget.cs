/*
 * Describes which orders are targeted: every order, or only the single number held in Order.
 * IsTarget answers this for a given order, and Full is one shared instance that targets all
 * orders.
 */
namespace MilaVio.Observation.Process.Common {
    public class OrderTarget {
        public static readonly OrderTarget Full = new OrderTarget();

        public static OrderTarget Get(int order, bool order_all) {
            return new OrderTarget() {OrderAll = order_all, Order = order};
        }

        public int Order { get; set; }
        public bool OrderAll { get; set; }

        private string OrderIdString => OrderIdentifier.Generate(Order);

        public OrderTarget Duplicate() {
            return new OrderTarget(Order, OrderAll);
        }


        public override string ToString() {
            return string.Format("Order: {0} All: {1}", Order, OrderAll ? 1 : 0);
        }

        public OrderTarget() {
            OrderAll = true;
            Order = OrderIdentifier.GlobalOrderId;
        }

        /// <summary>
        /// OrderAll is still set to true here, so the given order does not restrict what IsTarget
        /// accepts.
        /// </summary>
        public OrderTarget(int order) {
            OrderAll = true;
            Order = order;
        }

        public OrderTarget(int order, bool all_order) {
            OrderAll = all_order;
            Order = order;
        }

        /// <summary>
        /// When OrderAll is false, matching is by equality: with Order 3, IsTarget(3) is true and
        /// IsTarget(4) is false.
        /// </summary>
        public bool IsTarget(int order) {
            if (OrderAll) {
                return true;
            }

            return Order == order;
        }
    }
}
