namespace UCAgent.Model.Messaging {
	public abstract class UMessage {
		/// <summary>
		/// Every frame is 32 bytes; wrapping constructors replace this array with the received one.
		/// </summary>
		protected byte[] bytes = new byte[32];

		public byte[] getBytes() {
			return bytes;
		}
	}
}
