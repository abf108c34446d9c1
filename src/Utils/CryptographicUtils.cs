using System.Linq;
using System.Security.Cryptography;

namespace UCAgent.Utils {
	public class CryptographicUtils {

		public static byte[] generateKey(int length) {
			var key = new byte[length];
			using (var generator = new RNGCryptoServiceProvider())
				generator.GetBytes(key);
			return key;
		}

		public static byte[] hashSHA1(byte[] value) {
			using (var sha1 = SHA1.Create())
				return sha1.ComputeHash(value);
		}

		public static byte[] hashSHA1(byte[] first, byte[] second) {
			// Hashes the two arrays joined, first before second.
			return hashSHA1(first.Concat(second).ToArray());
		}

		public static bool checkKeys(byte[] first, byte[] second) {
			// True only for equal length and equal contents; throws on a null argument.
			return first.SequenceEqual(second);
		}
	}
}
