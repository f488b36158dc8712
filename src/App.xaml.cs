using System.Windows;
using CodeGenerator;
using XDOP.schemas_coscom_org.service;
using XDOP.schemas_coscom_org.device;
using System.Timers;
using System.Windows.Threading;
using XDOP.Core;
using XDOP.Transport;
namespace CoscomV4_Tutorial
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
