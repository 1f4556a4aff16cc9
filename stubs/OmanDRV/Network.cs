// Stand-in for the Orderman SDK: the network of terminals. Opening it starts the simulated
// terminals of the script named by OMANDRV_SCRIPT (see Script.cs).
using System;
using ORDERMAN.OmanDRV.Devices;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.HermesManager;

namespace ORDERMAN.OmanDRV
{
    public class ErrorProviderEventArgs : EventArgs
    {
        public ErrorProviderEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString() => Message;
    }

    public class OMConfig
    {
        public string MachineName { get; set; }
        public string ComPort { get; set; }
        public bool EnableOmb4 { get; set; }
        public bool EnableEthernet { get; set; }
        public bool EnableRadio { get; set; }
    }

    public class OmanDRVFacade : IDisposable
    {
        private TerminalScript _script;

        public event EventHandler Connected;
        public event EventHandler<ErrorProviderEventArgs> ErrorProvider;

        public HermesNetwork Hermes { get; private set; }

        public bool Open(OMConfig config)
        {
            Hermes = new HermesNetwork();
            _script = TerminalScript.Start(Hermes, message => ErrorProvider?.Invoke(this, new ErrorProviderEventArgs(message)),
                () => Connected?.Invoke(this, EventArgs.Empty));
            return true;
        }

        public void Close()
        {
            _script?.Stop();
        }

        public void Dispose()
        {
            Close();
        }
    }
}

namespace ORDERMAN.OmanDRV.HermesManager
{
    public enum ConnectionType
    {
        PortUsb,
        Radio,
        Ethernet
    }

    public class PowerOnEventArgs : EventArgs
    {
        public PowerOnEventArgs(IHermesDevice device, ConnectionType connectionType)
        {
            Device = device;
            ConnectionType = connectionType;
        }

        public IHermesDevice Device { get; }
        public ConnectionType ConnectionType { get; }
    }

    /// <summary>The terminals of the network: raises DevicePowerOn when one is switched on.</summary>
    public class HermesNetwork
    {
        public event EventHandler<PowerOnEventArgs> DevicePowerOn;

        internal bool HasListeners => DevicePowerOn != null;

        internal void PowerOn(SimulatedTerminal terminal)
        {
            DevicePowerOn?.Invoke(this, new PowerOnEventArgs(terminal, terminal.Connection));
        }
    }

    /// <summary>Client of a network bridge; Open gives null when connected.</summary>
    public class HermesCommClient
    {
        private TerminalScript _script;

        public event EventHandler NetworkConnected;
        public event EventHandler NetworkConnectionLost;
        public event EventHandler<ErrorProviderEventArgs> ErrorProvider;

        public HermesNetwork Hermes { get; private set; }

        public void Init()
        {
            Hermes = new HermesNetwork();
        }

        public Exception Open()
        {
            _script = TerminalScript.Start(Hermes, message => ErrorProvider?.Invoke(this, new ErrorProviderEventArgs(message)),
                () => NetworkConnected?.Invoke(this, EventArgs.Empty));
            return null;
        }
    }
}

namespace ORDERMAN.OmanDRV.Devices
{
    public interface IDevice
    {
        object Tag { get; set; }
    }

    public enum DeviceType
    {
        Sol,
        SolPlus
    }
}
