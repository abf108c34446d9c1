using UCAgent.Utils;

namespace UCAgent.Model.Messaging {
	/// <summary>
	/// Key input message that stores the key code as a 4-byte big-endian int at INDEX_VALUE, after
	/// the fields set by InputMessage.
	/// </summary>
	public class KeyInputMessage : InputMessage {

		public const byte CODE = 17;

		public int KeyCode {
			get { return ByteUtils.FetchInt(bytes, INDEX_VALUE); }
			set { ByteUtils.Insert(value, bytes, INDEX_VALUE); }
		}

		/// <summary>
		/// Wraps the given array in place, so its first two bytes are overwritten with CODE.
		/// </summary>
		internal KeyInputMessage(byte[] bytes) {
			this.bytes = bytes;
			this.bytes[0] = CODE;
			this.bytes[1] = CODE;

		}

		internal KeyInputMessage(bool controlPressed, bool shiftPressed, bool altPressed, bool commandPressed, int keyCode, KeyInputType inputType, long timestamp)
			: base(controlPressed, shiftPressed, altPressed, commandPressed, inputType, timestamp) 
		{

			bytes[0] = CODE;
			bytes[1] = CODE;
			KeyCode = keyCode;
		}
	}
}
