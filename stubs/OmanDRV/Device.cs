// Stand-in for the Orderman SDK: the terminal (an Orderman Sol handheld), simulated. It keeps the
// forms created for it, prints its visible screen on every Transmit() and keeps the checksums of
// what was downloaded to it for as long as the program runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ORDERMAN.OmanDRV.Devices;
using ORDERMAN.OmanDRV.Hermes.Bluetooth;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.FileIO;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Ordercard;
using ORDERMAN.OmanDRV.Hermes.Resources;
using ORDERMAN.OmanDRV.HermesManager;

namespace ORDERMAN.OmanDRV.Hermes
{
    public interface IHermesDevice : IDevice
    {
        int SerialNumber { get; }
        Version Version { get; }
        DeviceType DeviceType { get; }
        HermesResources Resources { get; }
        HermesData Data { get; }
        void Transmit();
    }

    public interface ISol : IHermesDevice
    {
        int ResourceChecksum { get; }
        int DataChecksum { get; }
        HermesBluetooth Bluetooth { get; }
        HermesOrderCard OrderCard { get; }
        HermesFileIO FileIO { get; }
    }

    internal class SimulatedTerminal : ISol
    {
        /// <summary>What a terminal keeps across power-ons: the checksums of its downloads.</summary>
        private static readonly Dictionary<int, int[]> Stored = new Dictionary<int, int[]>();
        internal static readonly object Output = new object();
        private readonly List<Form> _forms = new List<Form>();

        internal SimulatedTerminal(int serial, Version version, ConnectionType connection, bool orderCard, bool beltPrinter)
        {
            SerialNumber = serial;
            Version = version;
            Connection = connection;
            DeviceType = orderCard ? DeviceType.SolPlus : DeviceType.Sol;
            Resources = new HermesResources(this);
            Data = new HermesData(this);
            FileIO = new HermesFileIO(this);
            if (orderCard)
                OrderCard = new HermesOrderCard();
            if (beltPrinter)
                Bluetooth = new HermesBluetooth(this);
            lock (Stored)
            {
                if (!Stored.ContainsKey(serial))
                    Stored[serial] = new int[2];
            }
        }

        public int SerialNumber { get; }
        public Version Version { get; }
        public DeviceType DeviceType { get; }
        public object Tag { get; set; }
        public HermesResources Resources { get; }
        public HermesData Data { get; }
        public HermesFileIO FileIO { get; }
        public HermesBluetooth Bluetooth { get; }
        public HermesOrderCard OrderCard { get; }
        internal ConnectionType Connection { get; }

        public int ResourceChecksum
        {
            get { lock (Stored) return Stored[SerialNumber][0]; }
            internal set { lock (Stored) Stored[SerialNumber][0] = value; }
        }

        public int DataChecksum
        {
            get { lock (Stored) return Stored[SerialNumber][1]; }
            internal set { lock (Stored) Stored[SerialNumber][1] = value; }
        }

        internal void Add(Form form)
        {
            lock (_forms)
                _forms.Add(form);
        }

        internal void Remove(Form form)
        {
            lock (_forms)
                _forms.Remove(form);
        }

        /// <summary>Moves a form to the top of the shown ones.</summary>
        internal void ToFront(Form form)
        {
            lock (_forms)
            {
                if (_forms.Remove(form))
                    _forms.Add(form);
            }
        }

        /// <summary>The form on top of the visible ones.</summary>
        internal Form Shown
        {
            get { lock (_forms) return _forms.LastOrDefault(f => f.IsVisible); }
        }

        internal void Print(string text)
        {
            lock (Output)
            {
                Console.Out.Write(text);
                Console.Out.Flush();
            }
        }

        /// <summary>Sends what changed to the terminal: prints the visible screen.</summary>
        public void Transmit()
        {
            Form form = Shown;
            if (form != null)
                Print(Screen(form));
        }

        internal string Screen(Form form)
        {
            var text = new StringBuilder();
            text.AppendLine("[" + SerialNumber + "] " + form.Name);
            foreach (Control control in form.AllControls())
            {
                if (control.IsShown)
                    control.Describe(text, Data);
            }
            return text.ToString();
        }
    }
}

namespace ORDERMAN.OmanDRV.Hermes.FileIO
{
    public class HermesFileIO
    {
        private readonly SimulatedTerminal _terminal;

        internal HermesFileIO(SimulatedTerminal terminal)
        {
            _terminal = terminal;
        }

        /// <summary>Deletes the terminal's resources ("res") or data ("data").</summary>
        public void DeleteFileObject(string name)
        {
            if (name == "res")
                _terminal.ResourceChecksum = 0;
            else if (name == "data")
                _terminal.Data.Clear();
        }
    }
}

namespace ORDERMAN.OmanDRV.Hermes.Data
{
    /// <summary>The record sets downloaded to the terminal and its string table.</summary>
    public class HermesData
    {
        private readonly SimulatedTerminal _terminal;
        private readonly Dictionary<int, string> _strings = new Dictionary<int, string>();
        private readonly StringBuilder _received = new StringBuilder();

        internal HermesData(SimulatedTerminal terminal)
        {
            _terminal = terminal;
        }

        internal void Clear()
        {
            lock (_received)
                _received.Clear();
            _terminal.DataChecksum = 0;
        }

        /// <summary>The text of a string id, or null.</summary>
        internal string Text(int id)
        {
            lock (_strings)
            {
                string text;
                return _strings.TryGetValue(id, out text) ? text : null;
            }
        }

        public void SetStringTable(RecordSet stringTable)
        {
            lock (_strings)
            {
                _strings.Clear();
                foreach (Record record in stringTable)
                    _strings[Convert.ToInt32(record.Cells[0].Value)] = Convert.ToString(record.Cells[1].Value);
            }
        }

        public void Download(RecordSet recordSet)
        {
            lock (_received)
            {
                _received.Append(recordSet.Name).Append(':');
                foreach (Record record in recordSet)
                    _received.Append(record.Text()).Append(';');
            }
        }

        public void GetChecksum(Action<int> callback)
        {
            int checksum;
            lock (_received)
                checksum = Checksum.Of(_received.ToString());
            _terminal.DataChecksum = checksum;
            callback(checksum);
        }
    }

    internal static class Checksum
    {
        /// <summary>A CRC-32 of the text, as a signed int.</summary>
        public static int Of(string text)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return unchecked((int)~crc);
        }
    }
}
