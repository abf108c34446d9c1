namespace UCAgent.Model.Messaging {

	/// <summary>
	/// The action travels as a single byte at index 3. The enum values are the wire values, so
	/// renumbering them changes the protocol.
	/// </summary>
	public class MediaActionMessage : UMessage {

		public const byte CODE = 20;

		private const int INDEX_ACTION = 3;

		public ActionType Action {
			get { return (ActionType) bytes[INDEX_ACTION]; }
			set { bytes[INDEX_ACTION] = (byte) value; }
		}

		/// <summary>
		/// Uses the given array itself and overwrites its first two bytes with CODE.
		/// </summary>
		internal MediaActionMessage(byte[] bytes) {
			this.bytes = bytes;
			this.bytes[0] = CODE;
			this.bytes[1] = CODE;
		}

		internal MediaActionMessage(ActionType actionType) {
			bytes[0] = CODE;
			bytes[1] = CODE;
			Action = actionType;
		}

		public enum ActionType : byte {
			VolumeUp = 0,
			VolumeDown = 1,
			VolumeMuteToggle = 2
		}
	}
}
