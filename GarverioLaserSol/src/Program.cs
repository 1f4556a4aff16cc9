using System;
using System.Windows.Forms;
using Garverio.Utils;

namespace Garverio.LaserSol
{
    /// <summary>
    /// Punto di ingresso dell'applicazione.
    /// </summary>
    internal static class Program
    {
        [MTAThread]
        private static void Main()
        {
            // L'avvio richiede che uno dei server sia in esecuzione.
            if (!ProcessUtils.IsProcessRunning("Geri")
                && !ProcessUtils.IsProcessRunning("Hotel")
                && !ProcessUtils.IsProcessRunning("Plus"))
            {
                MessageBox.Show("Server non trovato, impossibile avviare LaserSol.");
                Environment.Exit(1);
                return;
            }
            Application.Run(new DFE_MainForm());
        }
    }
}
