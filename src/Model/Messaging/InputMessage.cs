using UCAgent.Utils;

namespace UCAgent.Model.Messaging {
	public abstract class InputMessage : UMessage {
		// byte indexes in message
		protected const int INDEX_FLAGS = 2;
		protected const int INDEX_TYPE_FLAGS = 3;
		
		/// <summary>
		/// The value starts at byte 4, and the timestamp is fixed at byte 24, so any value must fit
		/// within bytes 4 to 23.
		/// </summary>
		protected const int INDEX_VALUE = 4; // dynamic length
		
		protected const int INDEX_TIMESTAMP = 24;
			// long (starts after 16 byte struct + (value array in INDEX_VALUE))
		
		// flags
		protected const int FLAG_CONTROL = 0; // bool
		protected const int FLAG_SHIFT = 1; // bool
		protected const int FLAG_ALT = 2; // bool
		/// <summary>
		/// The modifier flags use positions 0, 1, 2 and 4 of byte 2.
		/// </summary>
		protected const int FLAG_COMMAND = 4; // bool
		
		// type flags
		protected const int FLAG_STATE_TYPE = 0; // bool
		protected const int FLAG_UP_TYPE = 1; // bool
		
		// flag setup
		public bool ControlPressed {
			get { return ByteUtils.FetchBoolean(bytes, INDEX_FLAGS, FLAG_CONTROL); }
			set { ByteUtils.Insert(value, bytes, INDEX_FLAGS, FLAG_CONTROL); }
		}
		
		public bool ShiftPressed {
			get { return ByteUtils.FetchBoolean(bytes, INDEX_FLAGS, FLAG_SHIFT); }
			set { ByteUtils.Insert(value, bytes, INDEX_FLAGS, FLAG_SHIFT); }
		}
		
		public bool AltPressed {
			get { return ByteUtils.FetchBoolean(bytes, INDEX_FLAGS, FLAG_ALT); }
			set { ByteUtils.Insert(value, bytes, INDEX_FLAGS, FLAG_ALT); }
		}
		
		public bool CommandPressed {
			get { return ByteUtils.FetchBoolean(bytes, INDEX_FLAGS, FLAG_COMMAND); }
			set { ByteUtils.Insert(value, bytes, INDEX_FLAGS, FLAG_COMMAND); }
		}
		
		public long Timestamp {
			get { return ByteUtils.FetchLong(bytes, INDEX_TIMESTAMP); }
			set { ByteUtils.Insert(value, bytes, INDEX_TIMESTAMP); }
		}
		
		public KeyInputType InputType {
			get {
				// When the state flag is clear, the input is Tap whatever the up flag holds. When
				// it is set, the up flag chooses Up or Down.
				if (!ByteUtils.FetchBoolean(bytes, INDEX_TYPE_FLAGS, FLAG_STATE_TYPE)) {
					return KeyInputType.Tap;
				}
				if (ByteUtils.FetchBoolean(bytes, INDEX_TYPE_FLAGS, FLAG_UP_TYPE)) {
					return KeyInputType.Up;
				}
				return KeyInputType.Down;
			}
			set {
				if(value == KeyInputType.Tap) {
					// Setting Tap leaves the up flag as it was. The getter ignores that flag while
					// the state flag is clear.
					ByteUtils.Insert(false, bytes, INDEX_TYPE_FLAGS, FLAG_STATE_TYPE);
				} else {
					ByteUtils.Insert(true, bytes, INDEX_TYPE_FLAGS, FLAG_STATE_TYPE);
					bool upValue = value == KeyInputType.Up;
					ByteUtils.Insert(upValue, bytes, INDEX_TYPE_FLAGS, FLAG_UP_TYPE);
				}
			}
		}

		/// <summary>
		/// Used by subclasses that adopt an existing byte array instead of filling in fields.
		/// </summary>
		internal InputMessage() {
		}
		
		/// <summary>
		/// Fills flags, type and timestamp but not the code bytes. Each subclass must stamp its own
		/// code into bytes 0 and 1.
		/// </summary>
		internal InputMessage(bool controlPressed, bool shiftPressed, bool altPressed, bool commandPressed,
			KeyInputType inputType, long timestamp) {
				ControlPressed = controlPressed;
				ShiftPressed = shiftPressed;
				AltPressed = altPressed;
				CommandPressed = commandPressed;
				InputType = inputType;
				Timestamp = timestamp;
		}
		
		// static utility
		public enum KeyInputType { Tap = 0, Up = 1, Down = 2 };
	}
}
