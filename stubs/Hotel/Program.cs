// Stand-in for the Hotel management program: the server process. It creates the databases,
// loads the demo data when they are empty and runs until stopped, as process "Hotel".
using System;
using System.Threading;

namespace Hotel
{
    internal static class Program
    {
        private static int Main()
        {
            try
            {
                HotelDatabase.EnsureCreated();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Hotel: database not reachable: " + ex.Message);
                return 1;
            }
            Console.WriteLine("Hotel: company " + HotelDatabase.CompanyDatabase + " ready; spool " + HotelSettings.SpoolDir);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
