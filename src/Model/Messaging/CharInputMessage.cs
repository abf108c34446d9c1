using UCAgent.Utils;

namespace UCAgent.Model.Messaging {
	public class CharInputMessage : InputMessage {
		public const byte CODE = 19;
		
		internal CharInputMessage(byte[] bytes) {
			this.bytes = bytes;
			this.bytes[0] = CharInputMessage.CODE;
			this.bytes[1] = CharInputMessage.CODE;
		}
		
		public char Character {
			// The character is stored as a 4-byte int at the value offset, the same slot
			// TypeCharMessage uses for its character.
			get { return (char)(ByteUtils.FetchInt(bytes, INDEX_VALUE)); }
			set { ByteUtils.Insert((int)value, bytes, INDEX_VALUE); }
		}
		
		internal CharInputMessage(bool controlPressed, bool shiftPressed, bool altPressed, bool commandPressed,
			char character, KeyInputType inputType, long timestamp)
				: base(controlPressed, shiftPressed, altPressed, commandPressed, inputType, timestamp) {
					// The code goes into bytes 0 and 1, which the base constructor does not touch
					// because it writes only from byte 2 onward.
					bytes[0] = CharInputMessage.CODE;
					bytes[1] = CharInputMessage.CODE;
            
					Character = character;
		}
	}
}
