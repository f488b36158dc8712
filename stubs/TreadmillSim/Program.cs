// Stands in for the treadmill: plays an MCU treadmill controller on one serial port, speaking the
// device link that stubs/XDOP describes. Usage: TreadmillSim <port> [deviceType]
using System;
using System.Diagnostics;
using System.Threading;
using XDOP.Core.Serializer;
using XDOP.Transport;

namespace TreadmillSim
{
    /// <summary>
    /// The treadmill's state, its answers to requests and its 100 ms steps.
    /// </summary>
    internal static class Program
    {
        private const string NotAllowed = "ERR control not allowed";
        private static readonly object sync = new object();
        private static readonly Stopwatch sinceFailsafe = new Stopwatch();
        private static SerialTransport port;
        private static Timer steps;
        private static string deviceType;
        private static string mask = "";
        private static byte control = 2;
        private static double targetSpeed, actualSpeed, acceleration, targetElevation, actualElevation;

        private static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: TreadmillSim <port> [deviceType]");
                return;
            }
            deviceType = args.Length > 1 ? args[1] : "MCU6-SIM";
            port = new SerialTransport(new SerialTransportParameter(args[0], 19200));
            port.Open();
            steps = new Timer(Step, null, 100, 100);
            while (true)
            {
                string request = port.ReadLine();
                Console.WriteLine(request);
                lock (sync)
                {
                    string reply;
                    try
                    {
                        reply = Answer(LineSerializer.Read(request, 2));
                    }
                    catch (Exception e)
                    {
                        reply = "ERR " + e.Message;
                    }
                    port.WriteLine(reply);
                }
            }
        }

        private static string Answer(string[] request)
        {
            string argument = request.Length > 1 ? request[1] : "";
            switch (request[0])
            {
                case "INFO":
                    return "OK " + deviceType + ";SIM-0001;1.0";
                case "MASK":
                    mask = argument;
                    return "OK";
                case "CONTROL":
                    if (control != 0)
                    {
                        Report(0, "CONTROL", control = 1);
                    }
                    Report(0, "CONTROL", control = 0);
                    sinceFailsafe.Restart();
                    return "OK";
                case "FAILSAFE":
                    sinceFailsafe.Restart();
                    return "OK";
                case "SPEED":
                    if (control != 0)
                    {
                        return NotAllowed;
                    }
                    string[] values = LineSerializer.Read(argument, 2);
                    targetSpeed = LineSerializer.ReadNumber(values[0]);
                    acceleration = LineSerializer.ReadNumber(values[1]);
                    return "OK";
                case "ELEVATION":
                    if (control != 0)
                    {
                        return NotAllowed;
                    }
                    targetElevation = LineSerializer.ReadNumber(argument);
                    return "OK";
                default:
                    return "ERR unknown request " + request[0];
            }
        }

        /// <summary>
        /// Every 100 ms: moves the actual values toward their targets and applies the failsafe.
        /// </summary>
        private static void Step(object state)
        {
            lock (sync)
            {
                if (control == 0 && sinceFailsafe.ElapsedMilliseconds > 2000)
                {
                    targetSpeed = 0;
                    Report(0, "CONTROL", control = 2);
                }
                double speed = Toward(actualSpeed, targetSpeed, acceleration * 0.1);
                if (speed != actualSpeed)
                {
                    Report(1, "SPEED", actualSpeed = speed);
                }
                double elevation = Toward(actualElevation, targetElevation, 0.1);
                if (elevation != actualElevation)
                {
                    Report(2, "ELEVATION", actualElevation = elevation);
                }
            }
        }

        private static double Toward(double actual, double target, double step)
        {
            return actual < target ? Math.Min(actual + step, target) : Math.Max(actual - step, target);
        }

        /// <summary>
        /// Sends an event where the event mask has '1' at its position.
        /// </summary>
        private static void Report(int position, string name, object value)
        {
            if (mask.Length > position && mask[position] == '1')
            {
                port.WriteLine(LineSerializer.Write("EVENT", name, value));
            }
        }
    }
}
