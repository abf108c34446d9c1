using UCAgent.Utils;

namespace UCAgent.Model.Messaging {
	// 2.1
	public class AuthenticationAckMessage : UMessage {
		public const byte CODE = 6;

		// byte indexes in message
		protected const int INDEX_FLAGS = 2;

		// flags
		protected const int FLAG_ACCEPTED = 0; // bool

		public bool Accepted {
			get { return ByteUtils.FetchBoolean(bytes, INDEX_FLAGS, FLAG_ACCEPTED); }
			set { ByteUtils.Insert(value, bytes, INDEX_FLAGS, FLAG_ACCEPTED); }
		}

		// for message type recognition
		internal AuthenticationAckMessage(byte[] bytes) {
			// Keeps the received array itself, so the message reads and writes the caller's
			// buffer.
			this.bytes = bytes;
			this.bytes[0] = CODE;
			this.bytes[1] = CODE;
		}

		internal AuthenticationAckMessage(bool accepted) {
			// Bytes 0 and 1 both hold the code, and the flags byte follows at 2.
			bytes[0] = CODE;
			bytes[1] = CODE;
			Accepted = accepted;
		}
	}
}
