/*
 * Starts the handheld network in one of two modes and republishes its events through its own
 * events. In bridge mode a HermesCommClient is opened; otherwise an OmanDRVFacade is configured
 * with the serial port and the ethernet, radio and Omb4 flags. In both modes a device power-on
 * reaches Hermes_DevicePowerOn. That method builds an AppCore for the device, stores it in
 * AppStatic.DeviceInstances under the serial number and in the device Tag, and starts its
 * power-on. The constructor throws if the resources folder is missing or the network cannot start.
 */
using System;
using System.IO;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.Devices;
using ORDERMAN.OmanDRV.HermesManager;

namespace Garverio.LaserSol
{
    public class OmanFrontEnd
    {
        /// <summary>
        /// Stays null in bridge mode, where DisposeOmanFacade does nothing.
        /// </summary>
        private OmanDRVFacade _omanFacade;

        /// <summary>
        /// Set only in bridge mode.
        /// </summary>
        private HermesCommClient _commClientFE;
        private OMConfig _omanConfig;

        private string _resourcesPath;

        public event OnBeforeHermesDevicePowerOn BeforeHermesDevicePowerOn;

        public event OnAfterHermesDevicePowerOn AfterHermesDevicePowerOn;

        public event OnAfterConnect AfterConnect;

        public event OnAfterDisconnect AfterDisconnect;

        public event OnAfterErrorProvided OnErrorProvided;

        public OmanFrontEnd(string comPort, string resourcesPath, bool enableEthernet, bool enableRadio, bool bridgeMode, bool enableOmb4)
        {
            // Checked before anything is opened, so a bad path fails without leaving a connection
            // behind.
            if (!Directory.Exists(resourcesPath))
                throw new Exception("could not find directory");
            _resourcesPath = resourcesPath;

            if (bridgeMode)
            {
                _commClientFE = new HermesCommClient();
                _commClientFE.Init();

                // Handlers are attached only when Open returns null. Otherwise the error it returns
                // is thrown.
                Exception openError = _commClientFE.Open();
                if (openError == null)
                {
                    _commClientFE.Hermes.DevicePowerOn += new EventHandler<PowerOnEventArgs>(Hermes_DevicePowerOn);
                    // Only bridge mode reports lost connections. In facade mode AfterConnect is
                    // raised from oman_Connected, and AfterDisconnect is never raised.
                    _commClientFE.NetworkConnected += _commClientFE_NetworkConnected;
                    _commClientFE.NetworkConnectionLost += _commClientFE_NetworkConnectionLost;
                    _commClientFE.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(oman_ErrorProvider);
                    return;
                }
                throw openError;
            }
            else
            {

                _omanFacade = new OmanDRVFacade();
                _omanFacade.Connected += new EventHandler(oman_Connected);
                _omanFacade.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(oman_ErrorProvider);

                _omanConfig = new OMConfig();
                _omanConfig.MachineName = Environment.MachineName;
                _omanConfig.ComPort = comPort;
                _omanConfig.EnableOmb4 = enableOmb4;
                _omanConfig.EnableEthernet = enableEthernet;
                _omanConfig.EnableRadio = enableRadio;


                // Whether the open worked is judged afterwards by Hermes being non-null.
                _omanFacade.Open(_omanConfig);

                if (_omanFacade.Hermes != null)
                {
                    _omanFacade.Hermes.DevicePowerOn += new EventHandler<PowerOnEventArgs>(Hermes_DevicePowerOn);
                    return;
                }
                else
                {
                    // The facade is closed and disposed before the throw, so a failed start leaves
                    // no open facade behind.
                    DisposeOmanFacade();
                    throw new Exception("Impossibile avviare la rete Orderman. Controllare la configurazione: porta seriale, .NET Framework");
                }
            }
        }

        private void _commClientFE_NetworkConnectionLost(object sender, EventArgs e)
        {
            if (AfterDisconnect != null)
                AfterDisconnect(sender, e);
        }

        private void _commClientFE_NetworkConnected(object sender, EventArgs e)
        {
            if (AfterConnect != null)
                AfterConnect(sender, e);
        }

        public OmanDRVFacade OmanFacade
        {
            get { return _omanFacade;}
            set { _omanFacade = value;}
        }

        /// <summary>
        /// The facade's Connected event raises the same AfterConnect event that bridge mode raises
        /// on NetworkConnected.
        /// </summary>
        private void oman_Connected(object sender, EventArgs e)
        {
            if (AfterConnect != null)
                AfterConnect(sender, e);
        }

        private void oman_ErrorProvider(object sender, ErrorProviderEventArgs e)
        {
            if (OnErrorProvided != null)
                OnErrorProvided(sender, e);
        }

        /// <summary>
        /// BeforeHermesDevicePowerOn runs before the device resources are set up. An earlier
        /// AppCore for the same serial has its OLE objects destroyed before its dictionary entry is
        /// replaced. Any exception, including one from a subscriber, is logged with the serial, and
        /// AfterHermesDevicePowerOn is then skipped.
        /// </summary>
        private void Hermes_DevicePowerOn(object sender, PowerOnEventArgs e)
        {
            try
            {
                if (BeforeHermesDevicePowerOn != null)
                    BeforeHermesDevicePowerOn(sender, e);

                // Inizializza il gestore risorse del dispositivo.
                e.Device.Resources.Init(_resourcesPath);

                // Controlla se c'è già un'app associata al dispositivo.
                if (AppStatic.DeviceInstances.ContainsKey(e.Device.SerialNumber))
                    AppStatic.DeviceInstances[e.Device.SerialNumber].DestroyOleObjects();
                
                // App core è l'entry point di LaserSol.
                AppCore appCore = new AppCore(e.Device);

                // Se non c'è un'app associata al dispositivo la inizializza.
                if (AppStatic.DeviceInstances.ContainsKey(e.Device.SerialNumber))
                    AppStatic.DeviceInstances[e.Device.SerialNumber] = appCore;
                else
                    AppStatic.DeviceInstances.Add(e.Device.SerialNumber, appCore);

                // Per comodità di gestione nel programma il Tag del dispositivo punta sempre all'AppCore.
                e.Device.Tag = appCore;

                // Lancia l'avvio e l'autenticazione del palmare.
                appCore.PerformPoweron(e);

                // Raised only after PerformPoweron has returned without throwing.
                if (AfterHermesDevicePowerOn != null)
                    AfterHermesDevicePowerOn(sender, e); // Eventuale callback di accensione personalizzato.
            }
            catch (Exception ex)
            {
                AppStatic.LogManager.Add("Errore durante l'avvio del palmare {0} [{1}]", e.Device.SerialNumber, ex.Message);
            }
        }

        /// <summary>
        /// Closes and then disposes the facade. The field keeps its reference afterwards.
        /// </summary>
        public void DisposeOmanFacade()
        {
            if (_omanFacade != null)
            {
                _omanFacade.Close();
                _omanFacade.Dispose();
            }
        }

        /// <summary>
        /// The delegates are public nested types, so subscribers refer to them through
        /// OmanFrontEnd.
        /// </summary>
        public delegate void OnAfterConnect(object sender, EventArgs e);
        public delegate void OnAfterDisconnect(object sender, EventArgs e);
        public delegate void OnAfterErrorProvided(object sender, ErrorProviderEventArgs e);
        public delegate void OnAfterHermesDevicePowerOn(object sender, PowerOnEventArgs e);
        public delegate void OnBeforeHermesDevicePowerOn(object sender, PowerOnEventArgs e);
    }
}
