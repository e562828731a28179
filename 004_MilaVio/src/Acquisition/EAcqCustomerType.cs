using System;

namespace MilaVio.Acquisition
{
    /// <summary>
    /// Type of customer
    /// </summary>
    public enum EAcqCustomerType
    {
        /// <summary>
        /// Disk is the default used by AcqCustomer.
        /// </summary>
        Observation,
        Disk
    }
}
