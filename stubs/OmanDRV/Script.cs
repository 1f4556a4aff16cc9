// Stand-in for the Orderman SDK: simulated terminals driven by a script, the file named by the
// environment variable OMANDRV_SCRIPT, played on a background thread when the network opens.
// One line is one thing a waiter does on the current terminal:
//   on <serial> [firmware=1.20] [usb|radio|ethernet] [ordercard] [beltprinter]   power on
//   wait <Form>                          until that form (or "MessageBox") is on the screen
//   press <button>                       by name, or by its text (a postback button posts back)
//   type <textbox> <text>                type into a textbox
//   pick <list> <row text>               tap a list row (its button)
//   click <list> <row text> [region=N]   tap a region of a row
//   gesture <list> <row text> <Gesture> [region=N] [cell=N]   a gesture on a row
//   gesture <button> <Gesture>           a gesture on a button
//   draw <fax>                           draw on the fax pad
//   card <hex bytes>|fail                the order card reader reads a card
//   printer <result>                     the belt printer's result for its next job
//   sleep <ms>; print                    wait; print the screen
// Each action waits (OMANDRV_TIMEOUT ms, 10000) until the shown form has its control; if it does
// not, the reason is printed and the script stops. The end of the script is printed too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Bluetooth;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Ordercard;
using ORDERMAN.OmanDRV.HermesManager;

namespace ORDERMAN.OmanDRV
{
    internal class TerminalScript
    {
        private readonly HermesNetwork _network;
        private readonly string[] _lines;
        private readonly int _timeout;
        private volatile bool _stopped;
        private SimulatedTerminal _terminal;

        private TerminalScript(HermesNetwork network, string[] lines)
        {
            _network = network;
            _lines = lines;
            int timeout;
            _timeout = int.TryParse(Environment.GetEnvironmentVariable("OMANDRV_TIMEOUT"), out timeout) ? timeout : 10000;
        }

        /// <summary>
        /// Plays the script of OMANDRV_SCRIPT, if any, for the network. A base station connects
        /// after Open has returned, so its events come from the background, a moment later, once
        /// the caller has attached its handlers.
        /// </summary>
        internal static TerminalScript Start(HermesNetwork network, Action<string> error, Action connected)
        {
            string path = Environment.GetEnvironmentVariable("OMANDRV_SCRIPT");
            var script = string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new TerminalScript(network, File.ReadAllLines(path));
            new Thread(() =>
            {
                Thread.Sleep(500);
                connected();
                if (script != null)
                    script.Run();
                else if (!string.IsNullOrEmpty(path))
                    error("Script " + path + " not found");
            }) { IsBackground = true, Name = "OmanDRV script" }.Start();
            return script;
        }

        internal void Stop()
        {
            _stopped = true;
        }

        private static void Say(string text)
        {
            lock (SimulatedTerminal.Output)
            {
                Console.Out.WriteLine("[OmanDRV] " + text);
                Console.Out.Flush();
            }
        }

        private void Run()
        {
            Wait(() => _network.HasListeners ? "" : null, "the network");
            foreach (string raw in _lines)
            {
                string line = raw.Trim();
                if (_stopped)
                    return;
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Say("> " + line);
                try
                {
                    Execute(line);
                }
                catch (Exception ex)
                {
                    Say("script stopped at '" + line + "': " + ex.Message);
                    return;
                }
            }
            Say("script ended");
        }

        /// <summary>Polls until find gives something, or the timeout.</summary>
        private T Wait<T>(Func<T> find, string what) where T : class
        {
            DateTime end = DateTime.Now.AddMilliseconds(_timeout);
            while (true)
            {
                T found = find();
                if (found != null)
                    return found;
                if (DateTime.Now > end || _stopped)
                    throw new TimeoutException("not found: " + what + " (screen: " + (_terminal?.Shown?.Name ?? "none") + ")");
                Thread.Sleep(50);
            }
        }

        private IEnumerable<T> Shown<T>() where T : Control
        {
            Form form = _terminal?.Shown;
            return form == null ? Enumerable.Empty<T>() : form.AllControls().OfType<T>().Where(c => c.IsShown);
        }

        private static string Option(List<string> words, string name)
        {
            string word = words.FirstOrDefault(w => w.StartsWith(name + "="));
            if (word != null)
                words.Remove(word);
            return word?.Substring(name.Length + 1);
        }

        /// <summary>A row of a shown list named so (or of a list made in code, with no name).</summary>
        private Tuple<List, ListItem> Row(string list, string text)
        {
            return Wait(() =>
            {
                foreach (List candidate in Shown<List>().Where(l => l.Name == list || l.Name == null))
                {
                    ListItem item = candidate.AllItems().FirstOrDefault(i => i.Cells.Shown(_terminal.Data).Split('|').Any(c => c.Trim() == text))
                        ?? candidate.AllItems().FirstOrDefault(i => i.Cells.Shown(_terminal.Data).Contains(text));
                    if (item != null)
                        return Tuple.Create(candidate, item);
                }
                return null;
            }, list + " row " + text);
        }

        private void Execute(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string verb = words[0];
            words.RemoveAt(0);
            string rest = string.Join(" ", words.Skip(1));
            switch (verb)
            {
                case "on":
                    var version = new Version(Option(words, "firmware") ?? "1.20");
                    var connection = words.Contains("usb") ? ConnectionType.PortUsb : words.Contains("ethernet") ? ConnectionType.Ethernet : ConnectionType.Radio;
                    _terminal = new SimulatedTerminal(int.Parse(words[0]), version, connection, words.Contains("ordercard"), words.Contains("beltprinter"));
                    _network.PowerOn(_terminal);
                    break;
                case "wait":
                    Wait(() => _terminal?.Shown?.Name == words[0] ? "" : null, "form " + words[0]);
                    _terminal.Transmit();
                    break;
                case "press":
                    string name = string.Join(" ", words);
                    Wait(() => Shown<Button>().FirstOrDefault(b => b.Name == name) ?? Shown<Button>().FirstOrDefault(b => b.Shown(_terminal.Data) == name), "button " + name).Press();
                    break;
                case "type":
                    Wait(() => Shown<Textbox>().FirstOrDefault(t => t.Name == words[0]), "textbox " + words[0]).Text = rest;
                    break;
                case "pick":
                    var picked = Row(words[0], rest);
                    picked.Item1.OnButtonClick(picked.Item2);
                    break;
                case "click":
                    int clickRegion = int.Parse(Option(words, "region") ?? "0");
                    var clicked = Row(words[0], string.Join(" ", words.Skip(1)));
                    clicked.Item1.OnRegionClick(clicked.Item2, clickRegion);
                    break;
                case "gesture":
                    string region = Option(words, "region");
                    int cell = int.Parse(Option(words, "cell") ?? "0");
                    var type = (GestureType)Enum.Parse(typeof(GestureType), words[words.Count - 1]);
                    if (words.Count == 2)
                    {
                        Wait(() => Shown<Button>().FirstOrDefault(b => b.Name == words[0]), "button " + words[0]).OnGesture(type);
                        break;
                    }
                    var row = Row(words[0], string.Join(" ", words.Skip(1).Take(words.Count - 2)));
                    row.Item1.OnGesture(row.Item2, cell, region == null ? -1 : int.Parse(region), type);
                    break;
                case "draw":
                    Wait(() => Shown<Fax>().FirstOrDefault(f => f.Name == words[0]), "fax " + words[0]).Draw();
                    break;
                case "card":
                    if (_terminal.OrderCard == null)
                        throw new Exception("the terminal has no card reader");
                    if (words[0] == "fail")
                        _terminal.OrderCard.Read(ResultEventArgs.ReadOrdercardResult.ReadError, new byte[0]);
                    else
                        _terminal.OrderCard.Read(ResultEventArgs.ReadOrdercardResult.Success,
                            Enumerable.Range(0, words[0].Length / 2).Select(i => byte.Parse(words[0].Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray());
                    break;
                case "printer":
                    if (_terminal.Bluetooth == null)
                        throw new Exception("the terminal has no belt printer");
                    _terminal.Bluetooth.Printer.NextResult = (BeltPrinterJobResultCode)Enum.Parse(typeof(BeltPrinterJobResultCode), words[0]);
                    break;
                case "sleep":
                    Thread.Sleep(int.Parse(words[0]));
                    break;
                case "print":
                    _terminal.Transmit();
                    break;
                default:
                    throw new Exception("unknown action " + verb);
            }
        }
    }
}
