/*
 * Fetches a named secret from Azure Key Vault as a service principal, reading the vault URI,
 * tenant, client id and client secret from app settings.
 */
using Azure.Core;
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using System;
using System.Configuration;

namespace Garverio.Azure
{
	public static class VaultHelper
	{
		/// <summary>
		/// These settings are read once, when the class is first used.
		/// </summary>
		private static readonly string keyVaultUri = ConfigurationManager.AppSettings["KEYVAULT_URI"];
		private static readonly string keyVaultTenantId= ConfigurationManager.AppSettings["AZURE_TENANT_ID"];
		private static readonly string keyVaultClientId = ConfigurationManager.AppSettings["AZURE_CLIENT_ID"];
		private static readonly string keyVaultSecret = ConfigurationManager.AppSettings["AZURE_SECRET"];

		public static string GetSecret(string secretName)
		{
			SecretClient client = new SecretClient(new Uri(keyVaultUri), new ClientSecretCredential(keyVaultTenantId,keyVaultClientId,keyVaultSecret));

			// The first Value unwraps the response, and the second is the secret's string.
			return client.GetSecret(secretName).Value.Value;
		}
	}
}
