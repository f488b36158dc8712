using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using CodeGenerator;
using XDOP.schemas_coscom_org.service;
using XDOP.schemas_coscom_org.device;
using System.Timers;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls;
using XDOP.Core;
using XDOP.Transport;
using System.Globalization;
using XDOP.Core.Serializer;
namespace CoscomV4_Tutorial
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private System.Timers.Timer FailsafeTimer = new System.Timers.Timer();
        /// <summary>
        /// a reference to the instantiated Device
        /// </summary>
        private MCU6Treadmill_1 MyDevice = null;
        /// <summary>
        /// a reference to the basic control service in the treadmill device
        /// </summary>
        private ISBasicControlService MyService = null;
        public MainWindow()
        {
            InitializeComponent();
            /// choose the first port to be default
            foreach (string portName in SerialPort.GetPortNames())
            {
                AvailablePorts.Items.Add(portName);
            }
            if (AvailablePorts.Items.Count > 0) AvailablePorts.SelectedIndex = 0;
            FailsafeTimer.AutoReset = true;
            // The failsafe reset is sent every 500 ms. AutoReset keeps it repeating until it is
            // stopped.
            FailsafeTimer.Interval = 500;
            FailsafeTimer.Elapsed += FailsafeTimer_Elapsed;
            // Input is parsed with a fixed format rather than the OS culture, so "1.5" parses on
            // every machine. With no group separator, "1,5" or "1,000" throws, and the error is
            // shown in the catch.
            InputNumberFormat.NumberDecimalSeparator = ".";
            InputNumberFormat.NumberGroupSeparator = "";
        }

        void FailsafeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (MyService != null)
                {
                    // The timer fires on a thread-pool thread, not the UI thread, so only the
                    // service is touched here. Exceptions are swallowed so one failed reset does
                    // not stop the next tick from trying again.
                    MyService.ResetFailsafe();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This is shared and static, so the same parse format applies to every instance. It is set
        /// up in the constructor.
        /// </summary>
        public static NumberFormatInfo InputNumberFormat = new NumberFormatInfo();
        /// <summary>
        /// the user clicked on set speed button
        /// try to get the target speed value from the GUI textbox and
        /// set it using the ISBasicControlService.SetSpeed method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetSpeed_Click(object sender, RoutedEventArgs e)
        {
            // The Control group is enabled only after a connect succeeds, but this check also
            // covers clicks after a disconnect.
            if (MyService != null)
            {
                try
                {

                    MyService.SetSpeed(double.Parse(TargetSpeed.Text, InputNumberFormat), 0.2);
                }
                catch (Exception E)
                {
                    MessageBox.Show("Error: " + E.Message);
                }
            }
        }
        private void SetElevation_Click(object sender, RoutedEventArgs e)
        {
            if (MyService != null)
            {
                try
                {

                    MyService.SetElevation(double.Parse(TargetElevation.Text, InputNumberFormat));
                }
                catch (Exception E)
                {
                    MessageBox.Show("Error: " + E.Message);
                }
            }
        }
        /// <summary>
        /// the user clicked to the connect button
        /// start a connecting thread, because the connect function may blocks the 
        /// main thread for a longer time which stops updating the GUI, not a good choice
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            // Connect is disabled so a second connect thread cannot start while this one runs.
            // Every failed path below enables it again.
            Connect.IsEnabled = false;
            Thread tConnect = new Thread(ConnectInThread);
            // The port name is read here on the UI thread, because the worker thread must not read
            // controls.
            tConnect.Start(AvailablePorts.Text);
        }
        private void ConnectInThread(object args)
        {
            try
            {
                ProtocolOptions pOptions = new ProtocolOptions();
                SerialTransport serialTransport = new SerialTransport(new SerialTransportParameter((string)args, 19200));

                MyDevice = new MCU6Treadmill_1();
                MyDevice.Connect(serialTransport, pOptions);

                foreach (IServiceObjectV4 sObj in MyDevice.Services)
                {
                    // If more than one service matches, the last one wins. If none matches,
                    // MyService stays null and the call below throws, which the catch turns into
                    // an error message with the buttons reset.
                    if (sObj.ServiceType.Equals(XDOP.schemas_coscom_org.service.BasicControlService.CodeGeneratorServiceType)) MyService = (ISBasicControlService)sObj;
                }

                // These must be assigned before they are passed by ref.
                string deviceType = "", serNo = "", firmware = "";
                MyService.GetDeviceInformation(ref deviceType, ref serNo, ref firmware);

                // setting the GUI Text Must be done using the main thread
                // We use here one method for all texts with the main control
                // in parameter
                this.Dispatcher.Invoke(new SetControlText(SetControlTextImplementation), new object[] { this.DeviceType, deviceType });
                this.Dispatcher.Invoke(new SetControlText(SetControlTextImplementation), new object[] { this.Serial, serNo });
                this.Dispatcher.Invoke(new SetControlText(SetControlTextImplementation), new object[] { this.Firmware, firmware });
                // check here if connected device was really an MCU5 or MCU6 treadmill
                if (deviceType.Contains("MCU5") == false &&
                    deviceType.Contains("MCU6") == false)
                {
                    MessageBox.Show("Device found but was no MCU device");
                    // A device that is not MCU5 or MCU6 is disposed before any handlers are
                    // attached, so it never raises events into this window.
                    MyDevice.DisposeDevice();
                    MyDevice = null;
                    MyService = null;
                    this.Dispatcher.Invoke(new SetControlEnabled(SetControlEnabledImplementation), new object[] { this.Connect, true });
                    return;
                }
                // register the control lost, actual speed, actual elevation event of the service to handle
                MyService.ActualElevationChanged += new XDOP.schemas_coscom_org.service.OnChangeBasicRemoteServiceActualElevation(MyService_ActualElevationChanged);
                MyService.ActualSpeedChanged += new XDOP.schemas_coscom_org.service.OnChangeBasicRemoteServiceActualSpeed(MyService_ActualSpeedChanged);
                MyService.ControlAllowedChanged += new XDOP.schemas_coscom_org.service.OnChangeBasicRemoteServiceControlAllowed(MyService_ControlAllowedChanged);
                MyService.SetEventMask("1111111111111111111111");
                // looks like the connect succeeded, so set all kind of GUI items to enabled and disabled to what we can do now
                this.Dispatcher.Invoke(new SetControlEnabled(SetControlEnabledImplementation), new object[] { this.Connect, false });
                this.Dispatcher.Invoke(new SetControlEnabled(SetControlEnabledImplementation), new object[] { this.Disconnect, true });
                this.Dispatcher.Invoke(new SetControlEnabled(SetControlEnabledImplementation), new object[] { this.gbControl, true });
            }
            catch (Exception Ex)
            {
                // A device that connected before a later step failed is disposed, so its port is
                // closed again and the next connect on it can succeed.
                if (MyDevice != null)
                {
                    MyDevice.DisposeDevice();
                    MyDevice = null;
                    MyService = null;
                }
                // when getting from a different thread so the main contorls are no longer control we 
                // must use invoke as well. The Call here will be done in the main GUI tread again
                this.Dispatcher.Invoke(new SetControlEnabled(SetControlEnabledImplementation), new object[] { this.Connect, true });
                this.Dispatcher.Invoke(new SetControlEnabled(SetControlEnabledImplementation), new object[] { this.Disconnect, false });
                this.Dispatcher.Invoke(new SetControlEnabled(SetControlEnabledImplementation), new object[] { this.gbControl, false });
                MessageBox.Show("Error: " + Ex.Message);
            }
        }


        /// <summary>
        /// Disconnect Button Clicked, Dispose the conenction to the Device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            // With no device connected, this only resets the buttons.
            if (MyDevice != null)
            {
                MyDevice.DisposeDevice();
                MyDevice = null;
                MyService = null;
                // Control ends with the connection, so the failsafe reset stops until control is
                // allowed again.
                FailsafeTimer.Stop();
                FailsafeActive.Text = "No";
            }
            Connect.IsEnabled = true;
            gbControl.IsEnabled = false;
            Disconnect.IsEnabled = false;
        }

        #region eventhandling

        void MyService_ControlAllowedChanged(byte newValue)
        {
            // A value of 0 is shown as "Allowed" below. The timer runs whenever control is
            // allowed (Start leaves a running timer running). Every other value stops it, so the
            // failsafe reset is sent only while this client holds control.
            if (newValue == 0)
            {
                FailsafeTimer.Start();
                this.Dispatcher.Invoke(new SetControlText(SetControlTextImplementation), new object[] { FailsafeActive, "Yes" });
            }
            else
            {
                FailsafeTimer.Stop();
                this.Dispatcher.Invoke(new SetControlText(SetControlTextImplementation), new object[] { FailsafeActive, "No" });
            }

            // 0 shows as "Allowed", 1 as "pending", and any other byte as "not allowed".
            this.Dispatcher.Invoke(new SetControlText(SetControlTextImplementation),new object[]{ControlAllowed,
                    (newValue==0 ? "Allowed" :(newValue == 1 ? "pending" : "not allowed"))});
        }
        void MyService_ActualSpeedChanged(double newValue)
        {
            // "N2" uses the current culture with two decimals; under en-US, 3.456 shows as "3.46".
            // This can differ from the "." format that InputNumberFormat uses for input.
            this.Dispatcher.Invoke(new SetControlText(SetControlTextImplementation), new object[] { ActualSpeed, newValue.ToString("N2") });
        }
        void MyService_ActualElevationChanged(double newValue)
        {
            this.Dispatcher.Invoke(new SetControlText(SetControlTextImplementation), new object[] { ActualElevation, newValue.ToString("N2") });
        }
        /// <summary>
        /// These delegate types let one method serve every control through Dispatcher.Invoke.
        /// </summary>
        private delegate void SetControlText(TextBox c, string text);
        private void SetControlTextImplementation(TextBox c, String text)
        {
            c.Text = text;
        }
        private delegate void SetControlEnabled(Control b, bool isEnabled);
        private void SetControlEnabledImplementation(Control b, bool isEnabled)
        {
            b.IsEnabled = isEnabled;
        }
        #endregion


        /// <summary>
        /// Request Control was Clicked. Request control for the service
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RequestControl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no service connected, the click does nothing.
                if (MyService != null) MyService.RequestControl(RequestControlMessage.Text);
            }
            catch (Exception E)
            {
                MessageBox.Show("Error: " + E.Message);
            }
        }
    }
}
