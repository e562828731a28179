/*
 * Wraps the EAcqCustomerType enum in RallazoEnum, passing EAcqCustomerType.Disk to the base
 * constructor.
 */
using MilaVio.Common.Tools;

namespace MilaVio.Acquisition
{
    public class AcqCustomerType : RallazoEnum<EAcqCustomerType>
    {
        public AcqCustomerType()
            : base(EAcqCustomerType.Disk)
        {
        }
    }
}
