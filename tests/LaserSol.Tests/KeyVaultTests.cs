/*
 * Runs the GetSecretExample program under mono as a separate process. It checks what the program
 * prints for a stored secret name, for an unknown name, and for a copy whose config holds a wrong
 * client secret. Standard output is the only result read, and on failure it begins with the
 * exception type name.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Garverio.LaserSol.Tests
{
    /// <summary>
    /// VaultHelper.GetSecret through the example program and its App.config, against the Key Vault
    /// stand-in that test.sh starts.
    /// </summary>
    public class KeyVaultTests
    {
        /// <summary>
        /// Goes five levels up from the test output folder, then into the example project's Debug
        /// net48 build.
        /// </summary>
        private static readonly string ExampleDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "..", "GarverioAzure", "example", "bin", "Debug", "net48"));

        private static string GetSecret(string dir, string name)
        {
            var process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "GetSecretExample.exe") + "\" " + name)
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            // Standard output is read to the end before WaitForExit, so a full pipe cannot block
            // the child process.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        [Fact]
        public void StoredSecretIsReturned()
        {
            Assert.Equal("demo-aes-key-0123456789", GetSecret(ExampleDir, "AESKey").Trim());
        }

        [Fact]
        public void UnknownNameFailsWithTheAzureError()
        {
            string output = GetSecret(ExampleDir, "Missing");
            Assert.StartsWith("RequestFailedException", output);
            Assert.Contains("SecretNotFound", output);
        }

        [Fact]
        public void WrongClientCredentialsFailAtSignIn()
        {
            // The example build is copied to a temporary folder, overwriting any earlier copies
            // there. Only the copy's config gets the wrong client secret value.
            string dir = Path.Combine(Path.GetTempPath(), "getsecret-wrong");
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(ExampleDir))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
            string config = Path.Combine(dir, "GetSecretExample.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("value=\"lasersol-secret\"", "value=\"wrong-secret\""));
            string output = GetSecret(dir, "AESKey");
            Assert.StartsWith("AuthenticationFailedException", output);
            Assert.Contains("ClientSecretCredential authentication failed", output);
        }
    }
}
