/*
 * Enumerations for property vectors: the state of a vector, the kind used to choose a typed
 * dictionary, and the access permission.
 */
namespace DradaBex.IProperties
{
    public enum IPropertyState
    {
        IPS_IDLE,
        IPS_OK,
        IPS_BUSY,
        IPS_ALERT
    }
    public enum IProperyType
    {
        Unknown,
        Text,
        Number,
        Switch,
        Lights,
        BLOB
    }
    public enum IPermission
    {
        IP_RO,
        IP_WO,
        IP_RW
    }
}
