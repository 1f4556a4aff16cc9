/*
 * Copies an optional AZURE_AUTHORITY_HOST app setting into the process environment, then prints
 * what VaultHelper.GetSecret returns for the first argument, or for VaultSecrets.JWT_AES_KEY when
 * there is none, and exits 0; any exception is printed as its type name and message, exiting 1.
 */
using System;
using System.Configuration;

namespace Garverio.Azure.Example
{
    /// <summary>Prints the secret named by the argument (AESKey when none).</summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string authority = ConfigurationManager.AppSettings["AZURE_AUTHORITY_HOST"];
            if (!string.IsNullOrEmpty(authority))
                Environment.SetEnvironmentVariable("AZURE_AUTHORITY_HOST", authority);
            try
            {
                Console.WriteLine(VaultHelper.GetSecret(args.Length > 0 ? args[0] : VaultSecrets.JWT_AES_KEY));
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.GetType().Name + ": " + ex.Message);
                return 1;
            }
        }
    }
}
