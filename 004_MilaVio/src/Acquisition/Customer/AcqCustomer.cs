using MilaVio.Common.Tools;

namespace MilaVio.Acquisition.Customer
{
    /// <summary>
    /// Abstract customer for object implementing IAcqSource
    /// </summary>
    public class AcqCustomer
    {
        /// <summary>
        /// Copies only CustomerType, the sole state of this class.
        /// </summary>
        public AcqCustomer Duplicate()
        {
            AcqCustomer ret = new AcqCustomer();

            ret.CustomerType = CustomerType;

            return ret;
        }

        /// <summary>
        /// Customer kind
        /// </summary>
        public AcqCustomerType CustomerType = new AcqCustomerType();
    }
}
