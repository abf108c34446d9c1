using UCAgent.Utils;

namespace UCAgent.Model.Messaging
{
    // 1.1
	public class TypeCharMessage : UMessage
	{
		/// <summary>
		/// Both byte 0 and byte 1 carry this code, so a receiver can recognise the message type
		/// from either byte.
		/// </summary>
		public const byte CODE = 18;

		protected const int INDEX_CHARACTER = 4; // int (starts after flags)
		/// <summary>
		/// The timestamp sits at byte 24, the same offset InputMessage uses, so both message kinds
		/// share one layout.
		/// </summary>
		protected const int INDEX_TIMESTAMP = 24; // long (starts after 16 byte struct + int (character) in INDEX_CHARACTER)
		
		public char Character
		{
			get { return (char)(ByteUtils.FetchInt(bytes, INDEX_CHARACTER)); }
			set { ByteUtils.Insert((int)value, bytes, INDEX_CHARACTER); }
		}

		public long Timestamp
		{
			get { return ByteUtils.FetchLong(bytes, INDEX_TIMESTAMP); }
			set { ByteUtils.Insert(value, bytes, INDEX_TIMESTAMP); }
		}
		
		// for message type recognition
		internal TypeCharMessage(byte[] bytes) {
			// Adopts the caller's array rather than copying it, and overwrites bytes 0 and 1 with
			// this type's code.
			this.bytes = bytes;
			this.bytes[0] = TypeCharMessage.CODE;
			this.bytes[1] = TypeCharMessage.CODE;
		}
		
		internal TypeCharMessage(char character, long timestamp) {
			bytes[0] = TypeCharMessage.CODE;
			bytes[1] = TypeCharMessage.CODE;
			Character = character;
			Timestamp = timestamp;
		}
	}
}
