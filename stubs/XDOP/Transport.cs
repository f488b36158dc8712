// Stands in for the device library (XDOP), which is not in this repository: the serial port transport.
using System.IO.Ports;

namespace XDOP.Transport
{
    /// <summary>
    /// The port name and baud rate of a serial transport.
    /// </summary>
    public class SerialTransportParameter
    {
        public SerialTransportParameter(string portName, int baudRate)
        {
            PortName = portName;
            BaudRate = baudRate;
        }

        public string PortName { get; }

        public int BaudRate { get; }
    }

    /// <summary>
    /// Sends and receives the lines of the device link over a serial port.
    /// </summary>
    public class SerialTransport
    {
        private readonly SerialPort port;

        /// <summary>
        /// Sets up the port without opening it.
        /// </summary>
        public SerialTransport(SerialTransportParameter parameter)
        {
            port = new SerialPort(parameter.PortName, parameter.BaudRate) { NewLine = "\n" };
        }

        public void Open()
        {
            port.Open();
        }

        public void Close()
        {
            port.Close();
        }

        /// <summary>
        /// Waits for the next line; throws once the port is closed.
        /// </summary>
        public string ReadLine()
        {
            return port.ReadLine();
        }

        public void WriteLine(string line)
        {
            port.WriteLine(line);
        }
    }
}
