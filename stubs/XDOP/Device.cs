// Stands in for the device library (XDOP), which is not in this repository: the treadmill device and its link.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using XDOP.Core;
using XDOP.Core.Serializer;
using XDOP.schemas_coscom_org.service;
using XDOP.Transport;

namespace XDOP.schemas_coscom_org.device
{
    /// <summary>
    /// An MCU treadmill controller on a serial port, holding one basic control service.
    /// </summary>
    public class MCU6Treadmill_1
    {
        private readonly object requestLock = new object();
        private readonly BlockingCollection<string> replies = new BlockingCollection<string>();
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        private SerialTransport transport;
        private ProtocolOptions options;
        private BasicControlService service;

        /// <summary>
        /// The services of the connected device.
        /// </summary>
        public List<IServiceObjectV4> Services { get; } = new List<IServiceObjectV4>();

        /// <summary>
        /// Opens the transport, starts reading and checks that a device answers.
        /// On failure the port is closed again before the exception is thrown.
        /// </summary>
        public void Connect(SerialTransport transport, ProtocolOptions options)
        {
            this.transport = transport;
            this.options = options;
            service = new BasicControlService(this);
            transport.Open();
            try
            {
                new Thread(ReadLines) { IsBackground = true }.Start();
                new Thread(RaiseEvents) { IsBackground = true }.Start();
                Request("INFO");
            }
            catch (Exception)
            {
                transport.Close();
                throw;
            }
            Services.Add(service);
        }

        /// <summary>
        /// Closes the port, which ends the reading; later requests throw.
        /// </summary>
        public void DisposeDevice()
        {
            transport.Close();
        }

        /// <summary>
        /// Sends one request and waits for its reply; returns what follows "OK", and throws the text of "ERR".
        /// </summary>
        internal string Request(string line)
        {
            lock (requestLock)
            {
                string reply;
                while (replies.TryTake(out reply))
                {
                    // A reply that came after its request timed out is dropped.
                }
                transport.WriteLine(line);
                if (!replies.TryTake(out reply, options.ReplyTimeout))
                {
                    throw new TimeoutException("The device did not answer " + line);
                }
                string[] parts = LineSerializer.Read(reply, 2);
                if (parts[0] != "OK")
                {
                    throw new InvalidOperationException(parts.Length > 1 ? parts[1] : reply);
                }
                return parts.Length > 1 ? parts[1] : "";
            }
        }

        private void ReadLines()
        {
            try
            {
                while (true)
                {
                    string line = transport.ReadLine();
                    (line.StartsWith("EVENT ") ? events : replies).Add(line);
                }
            }
            catch (Exception)
            {
                // The port was closed.
                events.CompleteAdding();
            }
        }

        /// <summary>
        /// Raises the events in the order they came, on a thread of their own, so a handler
        /// that waits for the UI thread never holds up the replies.
        /// </summary>
        private void RaiseEvents()
        {
            foreach (string line in events.GetConsumingEnumerable())
            {
                service.Raise(LineSerializer.Read(line, 3));
            }
        }
    }
}
