// Stands in for the device library (XDOP), which is not in this repository: the service-type value.
namespace CodeGenerator
{
    /// <summary>
    /// The kinds of service that a device holds.
    /// </summary>
    public enum ServiceType
    {
        BasicControl
    }
}
