// Stands in for the device library (XDOP), which is not in this repository: protocol options and the service base.
namespace XDOP.Core
{
    /// <summary>
    /// Options of the line protocol with a device.
    /// </summary>
    public class ProtocolOptions
    {
        /// <summary>
        /// How long a request waits for its reply, in milliseconds.
        /// </summary>
        public int ReplyTimeout { get; set; } = 2000;
    }

    /// <summary>
    /// A service that a device holds.
    /// </summary>
    public interface IServiceObjectV4
    {
        CodeGenerator.ServiceType ServiceType { get; }
    }
}
