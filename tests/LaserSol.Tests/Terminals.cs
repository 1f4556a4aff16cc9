/*
 * Plays terminal scripts through an OmanFrontEnd and captures everything written to the console
 * while a script runs. Run holds a lock for the whole process and rewrites the settings file. It
 * then writes the script to a temporary file named by the OMANDRV_SCRIPT variable and polls the
 * captured text until the driver's script line appears or 60 seconds pass. RunToEnd, Steps, Screen
 * and Ended are the helpers tests use to build scripts and to read single screens out of the
 * output. PowerOnTests calls Run directly for a script that powers on three terminals.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Garverio.LaserSol.Tests
{
    /// <summary>
    /// Plays a terminal script through OmanFrontEnd as the main window starts it, against the Hotel
    /// server of the fixture, and gives back what the terminals printed.
    /// </summary>
    public static class Terminals
    {
        /// <summary>
        /// Serializes runs, because the console writer and the environment variable are shared by
        /// the whole process. _started is touched only under this lock.
        /// </summary>
        private static readonly object Lock = new object();
        private static bool _started;

        /// <summary>
        /// Locks each write and each read on the instance, because the front end writes while Run
        /// keeps reading ToString in its polling loop.
        /// </summary>
        private class Capture : StringWriter
        {
            public override void Write(char value) { lock (this) base.Write(value); }
            public override void Write(string value) { lock (this) base.Write(value); }
            public override void WriteLine(string value) { lock (this) base.WriteLine(value); }
            public override string ToString() { lock (this) return base.ToString(); }
        }

        private static void Start()
        {
            // Language and resource checksum are set once per process. The settings text is
            // rewritten on every run.
            if (_started)
                return;
            Settings();
            AppStatic.SetAppLanguage(AppDefinitions.DEF_LANGUAGE);
            AppStatic.CalculateResourcesChecksum();
            _started = true;
        }

        /// <summary>The settings every run starts from: favourites hidden on the orders screen.</summary>
        private static void Settings()
        {
            // The settings text is rewritten before each run, so each script starts from these
            // same three values.
            File.WriteAllText(Path.Combine(AppStatic.GetExeDir(), AppDefinitions.DEF_SETTINGSFILENAME),
                "ComConnectionDelay=0\nComConnectionAttempts=3\nSol.1001.MFE_OrdersForm.ShowFavourites=False\n");
        }

        public static string Run(params string[] script)
        {
            lock (Lock)
            {
                Settings();
                Start();
                string file = Path.GetTempFileName();
                File.WriteAllLines(file, script);
                // Set before the front end is built, so the front end is created with the script
                // path already in place.
                Environment.SetEnvironmentVariable("OMANDRV_SCRIPT", file);
                TextWriter console = Console.Out;
                var output = new Capture();
                // Everything the front end prints goes to the capture until the finally block puts
                // the old writer back.
                Console.SetOut(output);
                var settings = AppStatic.SettingsFile;
                var frontEnd = new OmanFrontEnd(settings.GetValue("ComPort", AppDefinitions.DEF_COMPORT), AppStatic.GetResourcesDir(),
                    settings.GetValue("EnableEthernet", false), settings.GetValue("EnableRadio", true), settings.GetValue("BridgeMode", false),
                    settings.GetValue("EnableOmb4", false));
                frontEnd.AfterConnect += (s, e) => AppStatic.LogManager.Add(Properties.ResourcesData.INFO_OMAN_CONNECTED);
                try
                {
                    // Polls every 50 ms for "[OmanDRV] script ", which also matches "script
                    // ended", and then allows 200 ms for trailing output. When 60 seconds pass
                    // without it, the text captured so far is returned, and Ended fails on it.
                    DateTime end = DateTime.Now.AddSeconds(60);
                    while (!output.ToString().Contains("[OmanDRV] script ") && DateTime.Now < end)
                        Thread.Sleep(50);
                    Thread.Sleep(200);
                    return output.ToString();
                }
                finally
                {
                    // Runs whether the wait returned or threw, so the next run finds the console
                    // restored and no script file left behind.
                    frontEnd.DisposeOmanFacade();
                    Console.SetOut(console);
                    File.Delete(file);
                }
            }
        }

        /// <summary>Plays the parts of a script one after the other; the script must reach its end.</summary>
        public static string RunToEnd(params string[][] parts)
        {
            // All parts are flattened into one script, so Login() followed by Steps(...) plays as
            // one session on the same terminals.
            string output = Run(parts.SelectMany(p => p).ToArray());
            Ended(output);
            return output;
        }

        public static string[] Steps(params string[] steps) => steps;

        /// <summary>The last screen printed for that form.</summary>
        public static string Screen(string output, string terminalAndForm)
        {
            // Takes the last header line for that terminal and form, up to the next line starting
            // with "[". For example, "[1001] MFE_OrdersForm⏎btnX: 2⏎[1001] MFE_MessageBox" yields
            // the header and "btnX: 2". When the form never shows, the assert fails with the whole
            // output.
            int at = output.LastIndexOf(terminalAndForm + Environment.NewLine, StringComparison.Ordinal);
            Assert.True(at >= 0, terminalAndForm + " never shown:" + Environment.NewLine + output);
            int next = output.IndexOf(Environment.NewLine + "[", at + 1, StringComparison.Ordinal);
            return next < 0 ? output.Substring(at) : output.Substring(at, next - at);
        }

        public static void Ended(string output)
        {
            Assert.True(output.Contains("[OmanDRV] script ended"), output);
        }
    }

    [Collection("Hotel")]
    public class PowerOnTests
    {
        public PowerOnTests(HotelFixture hotel)
        {
        }

        [Fact]
        public void RegisteredTerminalSyncsAndShowsTheLoginWhileOthersAreRefused()
        {
            // One script powers on an unregistered serial, a terminal with an older firmware and a
            // registered one. Only the last reaches the login, after its resources and data are
            // synchronized in that order.
            string output = Terminals.Run(
                "on 1555 firmware=1.20", "wait MFE_DeviceNotRegistered",
                "on 1002 firmware=1.10", "wait MFE_FirmwareTooOldForm",
                "on 1001 firmware=1.20", "wait MFE_LoginForm");
            Terminals.Ended(output);
            Assert.Contains("Rete Orderman connessa.", output);
            Assert.Contains("Palmare 1555 non registrato!", Terminals.Screen(output, "[1555] MFE_DeviceNotRegistered"));
            Assert.Contains("Versione rilevata:  / 1.10", Terminals.Screen(output, "[1002] MFE_FirmwareTooOldForm"));
            Assert.True(output.IndexOf("[1001] MFE_SynchResourcesForm") < output.IndexOf("[1001] MFE_SynchDataForm"));
            string login = Terminals.Screen(output, "[1001] MFE_LoginForm");
            Assert.Contains("| Mario", login);
            Assert.Contains("| Anna", login);
            Assert.NotNull(AppStatic.CalculateChecksum(AppStatic.GetResourcesDir(), false));
        }
    }
}
