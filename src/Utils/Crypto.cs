using System.Security.Cryptography;

namespace UCAgent.Utils {
	/// <summary>
	/// AES-128 CBC with PKCS7 padding; each message is encrypted on its own with the same key and IV.
	/// </summary>
	public class Crypto {
		private readonly Aes aes = Aes.Create();

		public Crypto(byte[] key, byte[] iv) {
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = key;
			aes.IV = iv;
		}

		public byte[] Encrypt(byte[] message) {
			using (var encryptor = aes.CreateEncryptor())
				return encryptor.TransformFinalBlock(message, 0, message.Length);
		}

		public byte[] Decrypt(byte[] message) {
			using (var decryptor = aes.CreateDecryptor())
				return decryptor.TransformFinalBlock(message, 0, message.Length);
		}
	}
}
