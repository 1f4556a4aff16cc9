/*
 * Names of Key Vault secrets that can be passed to VaultHelper.GetSecret.
 */
namespace Garverio.Azure
{
	public static class VaultSecrets
	{
		public const string JWT_AES_KEY = "AESKey";
		public const string JWT_AES_VECTOR = "AESVector";
		public const string JWT_SECRET_KEY = "JWTSecretKey";
		public const string VIVAWALLET_ISV_CLIENT_ID= "VivaWallet-ISV-Client-ID";
		public const string VIVAWALLET_ISV_CLIENT_SECRET = "VivaWallet-ISV-Client-Secret";
	}
}
