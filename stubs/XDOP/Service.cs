// Stands in for the device library (XDOP), which is not in this repository: the basic control service.
using XDOP.Core;
using XDOP.Core.Serializer;
using XDOP.schemas_coscom_org.device;

namespace XDOP.schemas_coscom_org.service
{
    public delegate void OnChangeBasicRemoteServiceActualSpeed(double newValue);

    public delegate void OnChangeBasicRemoteServiceActualElevation(double newValue);

    public delegate void OnChangeBasicRemoteServiceControlAllowed(byte newValue);

    /// <summary>
    /// Remote control of a treadmill: device information, control, speed and elevation.
    /// </summary>
    public interface ISBasicControlService
    {
        event OnChangeBasicRemoteServiceActualSpeed ActualSpeedChanged;

        event OnChangeBasicRemoteServiceActualElevation ActualElevationChanged;

        /// <summary>
        /// 0 allowed, 1 pending, 2 not allowed.
        /// </summary>
        event OnChangeBasicRemoteServiceControlAllowed ControlAllowedChanged;

        void GetDeviceInformation(ref string deviceType, ref string serial, ref string firmware);

        /// <summary>
        /// '1' at position 0, 1 or 2 turns on the control, actual speed or actual elevation event.
        /// </summary>
        void SetEventMask(string mask);

        void RequestControl(string message);

        void ResetFailsafe();

        void SetSpeed(double speed, double acceleration);

        void SetElevation(double elevation);
    }

    /// <summary>
    /// The basic control service of a connected device.
    /// </summary>
    public class BasicControlService : IServiceObjectV4, ISBasicControlService
    {
        public static readonly CodeGenerator.ServiceType CodeGeneratorServiceType = CodeGenerator.ServiceType.BasicControl;

        private readonly MCU6Treadmill_1 device;

        internal BasicControlService(MCU6Treadmill_1 device)
        {
            this.device = device;
        }

        public event OnChangeBasicRemoteServiceActualSpeed ActualSpeedChanged;

        public event OnChangeBasicRemoteServiceActualElevation ActualElevationChanged;

        public event OnChangeBasicRemoteServiceControlAllowed ControlAllowedChanged;

        public CodeGenerator.ServiceType ServiceType
        {
            get { return CodeGeneratorServiceType; }
        }

        public void GetDeviceInformation(ref string deviceType, ref string serial, ref string firmware)
        {
            string[] info = device.Request("INFO").Split(';');
            deviceType = info[0];
            serial = info[1];
            firmware = info[2];
        }

        public void SetEventMask(string mask)
        {
            device.Request(LineSerializer.Write("MASK", mask));
        }

        public void RequestControl(string message)
        {
            device.Request(LineSerializer.Write("CONTROL", message));
        }

        public void ResetFailsafe()
        {
            device.Request("FAILSAFE");
        }

        public void SetSpeed(double speed, double acceleration)
        {
            device.Request(LineSerializer.Write("SPEED", speed, acceleration));
        }

        public void SetElevation(double elevation)
        {
            device.Request(LineSerializer.Write("ELEVATION", elevation));
        }

        /// <summary>
        /// Raises the event of an "EVENT name value" line.
        /// </summary>
        internal void Raise(string[] line)
        {
            switch (line[1])
            {
                case "CONTROL":
                    ControlAllowedChanged?.Invoke(byte.Parse(line[2]));
                    break;
                case "SPEED":
                    ActualSpeedChanged?.Invoke(LineSerializer.ReadNumber(line[2]));
                    break;
                case "ELEVATION":
                    ActualElevationChanged?.Invoke(LineSerializer.ReadNumber(line[2]));
                    break;
            }
        }
    }
}
