using UCAgent.Utils;

namespace UCAgent.Model.Messaging {
	// 2.1
	public class AuthenticationMessage : UMessage {
		public const byte CODE = 5;

		// byte indexes in message
		protected const int INDEX_FLAGS = 2;
		/// <summary>
		/// Bytes 4 to 23 hold the 20-byte hash, leaving bytes 24 to 31 of the 32-byte frame free.
		/// </summary>
		protected const int INDEX_KEY_HASH = 4; // 20 bytes (SHA-1)

		// flags
		protected const int FLAG_CONTENT_ENCRYPTED = 0; // bool

		public bool ContentEncrypted {
			get { return ByteUtils.FetchBoolean(bytes, INDEX_FLAGS, FLAG_CONTENT_ENCRYPTED); }
			set { ByteUtils.Insert(value, bytes, INDEX_FLAGS, FLAG_CONTENT_ENCRYPTED); }
		}

		public byte[] KeyHash {
			get { return ByteUtils.FetchByteArray(bytes, INDEX_KEY_HASH, 20); }
			set { ByteUtils.Insert(value, bytes, INDEX_KEY_HASH); }
		}

		// for message type recognition
		internal AuthenticationMessage(byte[] bytes) {
			// The message wraps the received array without copying it.
			this.bytes = bytes;
			this.bytes[0] = CODE;
			this.bytes[1] = CODE;
		}
	}
}
