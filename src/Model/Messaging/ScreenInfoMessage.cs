namespace UCAgent.Model.Messaging {

	/// <summary>
	/// Carries nothing but CODE in its first two bytes.
	/// </summary>
	public class ScreenInfoMessage : UMessage {
		public const byte CODE = 34;

		internal ScreenInfoMessage(byte[] bytes) {
			this.bytes = bytes;
			this.bytes[0] = CODE;
			this.bytes[1] = CODE;
		}

		internal ScreenInfoMessage() {
			bytes[0] = CODE;
			bytes[1] = CODE;
		}
	}
}
