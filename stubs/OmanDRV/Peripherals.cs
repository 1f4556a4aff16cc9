// Stand-in for the Orderman SDK: the terminal's peripherals, simulated: the Bluetooth belt
// printer (prints its job to standard output) and the order card reader (reads what the script
// gives it).
using System;
using System.Collections.Generic;
using System.Text;

namespace ORDERMAN.OmanDRV.Hermes.Bluetooth
{
    public enum BeltPrinterFontSize { SIZE_2, SIZE_3, SIZE_5 }

    public enum BeltPrinterFontRotation { NORMAL }

    public enum BeltPrinterJobResultCode
    {
        Success, DeviceNotFound, Cancelled, BT_GeneralError, MCU_UnknownError, MemoryError, NoResponse, OutOfPaper,
        PrintCoverOpen, MarkerNotFound, AbnormalTemperature
    }

    public class BeltprinterEventArgs : EventArgs
    {
        internal BeltprinterEventArgs(BeltPrinterJobResultCode code)
        {
            ErrorCode = code;
        }

        public BeltPrinterJobResultCode ErrorCode { get; }
    }

    public interface IBTService
    {
    }

    public interface IBeltPrinter : IBTService
    {
        IBeltPrinterJob CreateBeltPrinterJob();
        IBeltPrinterMacro CreateBeltPrinterMacro();
    }

    public interface IBeltPrinterJob
    {
        event EventHandler<BeltprinterEventArgs> Completed;
        BeltPrinterCommands Commands { get; }
        void Close();
    }

    public interface IBeltPrinterMacro
    {
        BeltPrinterCommands Commands { get; }
        void Write(int macroNo);
    }

    /// <summary>The commands of a job; PrintOutJob prints what was given so far.</summary>
    public class BeltPrinterCommands
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly Action<string> _printOut;

        internal BeltPrinterCommands(Action<string> printOut)
        {
            _printOut = printOut;
        }

        public void SelectFont(int font, int charSet, BeltPrinterFontSize width, BeltPrinterFontSize height, BeltPrinterFontRotation rotation, int attributes)
        {
        }

        public void PaperFeed(int dots)
        {
            _text.AppendLine();
        }

        public void PrintText(string text)
        {
            _text.Append(text);
        }

        public void PrintOutJob()
        {
            _printOut(_text.ToString());
        }
    }

    public class HermesBluetooth
    {
        private readonly List<IBTService> _services = new List<IBTService>();

        internal HermesBluetooth(SimulatedTerminal terminal)
        {
            Printer = new BeltPrinter(terminal);
        }

        internal BeltPrinter Printer { get; }

        public IEnumerable<IBTService> BTServices => _services;

        /// <summary>Looks for the Bluetooth services in range, then calls back.</summary>
        public void GetBTServices(Action found)
        {
            _services.Clear();
            _services.Add(Printer);
            found();
        }
    }

    internal class BeltPrinter : IBeltPrinter
    {
        private readonly SimulatedTerminal _terminal;

        public BeltPrinter(SimulatedTerminal terminal)
        {
            _terminal = terminal;
        }

        /// <summary>The result the printer gives its next jobs (the script sets it).</summary>
        internal BeltPrinterJobResultCode NextResult { get; set; }

        public IBeltPrinterJob CreateBeltPrinterJob() => new Job(this);

        public IBeltPrinterMacro CreateBeltPrinterMacro() => new Macro();

        private class Job : IBeltPrinterJob
        {
            public Job(BeltPrinter printer)
            {
                // The printer takes its time: the result comes back on another thread.
                Commands = new BeltPrinterCommands(text => new System.Threading.Thread(() =>
                {
                    System.Threading.Thread.Sleep(300);
                    BeltPrinterJobResultCode result = printer.NextResult;
                    printer.NextResult = BeltPrinterJobResultCode.Success;
                    if (result == BeltPrinterJobResultCode.Success)
                        printer._terminal.Print("[" + printer._terminal.SerialNumber + "] BELTPRINTER" + Environment.NewLine + text + Environment.NewLine + "[" + printer._terminal.SerialNumber + "] END BELTPRINTER" + Environment.NewLine);
                    else
                        printer._terminal.Print("[" + printer._terminal.SerialNumber + "] BELTPRINTER " + result + Environment.NewLine);
                    Completed?.Invoke(this, new BeltprinterEventArgs(result));
                }) { IsBackground = true }.Start());
            }

            public event EventHandler<BeltprinterEventArgs> Completed;
            public BeltPrinterCommands Commands { get; }

            public void Close()
            {
            }
        }

        private class Macro : IBeltPrinterMacro
        {
            public BeltPrinterCommands Commands { get; } = new BeltPrinterCommands(text => { });

            public void Write(int macroNo)
            {
            }
        }
    }
}

namespace ORDERMAN.OmanDRV.Hermes.Ordercard
{
    public class ResultEventArgs : EventArgs
    {
        public enum ReadOrdercardResult { Success, NoCard, ReadError }

        internal ResultEventArgs(ReadOrdercardResult result, byte[] transponderId)
        {
            Result = result;
            TransponderId = transponderId;
        }

        public ReadOrdercardResult Result { get; }
        public byte[] TransponderId { get; }
    }

    public class HermesOrderCard
    {
        public event EventHandler<ResultEventArgs> ResultReceived;

        /// <summary>Starts polling for cards; the simulated reader reads when the script gives it a card.</summary>
        public void Enable(int intervalSeconds)
        {
        }

        public void Disable()
        {
        }

        internal void Read(ResultEventArgs.ReadOrdercardResult result, byte[] transponderId)
        {
            ResultReceived?.Invoke(this, new ResultEventArgs(result, transponderId));
        }
    }
}
