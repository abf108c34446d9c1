namespace UCAgent.Model.Messaging {
	public class MessageManager {

		/// <summary>
		/// Returns the message whose code is in byte 0, or null for an unknown code.
		/// </summary>
		public static UMessage parse(byte[] bytes) {
			// Only byte 0 picks the type. The message keeps the given array, so a reused buffer
			// must not be refilled before the message is handled.
			switch (bytes[0]) {
				case ConnectionAckMessage.CODE: return new ConnectionAckMessage(bytes);
				case AuthenticationMessage.CODE: return new AuthenticationMessage(bytes);
				case AuthenticationAckMessage.CODE: return new AuthenticationAckMessage(bytes);
				case KeyInputMessage.CODE: return new KeyInputMessage(bytes);
				case TypeCharMessage.CODE: return new TypeCharMessage(bytes);
				case CharInputMessage.CODE: return new CharInputMessage(bytes);
				case MediaActionMessage.CODE: return new MediaActionMessage(bytes);
				case ScreenInfoMessage.CODE: return new ScreenInfoMessage(bytes);
				default: return null;
			}
		}

		/// <summary>
		/// Sent first on each Bluetooth connection, there with port 0.
		/// </summary>
		public static UMessage getConnectionAckMessage(int port) {
			return new ConnectionAckMessage(port);
		}

		public static UMessage getAuthenticationAckMessage(bool accepted) {
			return new AuthenticationAckMessage(accepted);
		}

		public static UMessage getScreenInfoMessage() {
			return new ScreenInfoMessage();
		}
	}
}
