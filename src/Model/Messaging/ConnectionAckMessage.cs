using UCAgent.Utils;

namespace UCAgent.Model.Messaging
{
    // 1.1
    public class ConnectionAckMessage : UMessage
    {
        public const byte CODE = 4;

        // byte indexes in message
        protected const int INDEX_FLAGS = 2;
        protected const int INDEX_PORT = 4;

        /// <summary>
        /// The key spans bytes 8 to 15 inclusive, which is 8 bytes. This matches the length read in
        /// the getter and the size passed to the generator.
        /// </summary>
        protected const int INDEX_PUBLIC_KEY_START = 8;
        protected const int INDEX_PUBLIC_KEY_FINISH = 15;
        /// <summary>
        /// The authentication name is bounded to bytes 16 to 31 inclusive, so at most 16 bytes are
        /// stored.
        /// </summary>
        protected const int INDEX_AUTHENTICATION_NAME_START = 16;
        protected const int INDEX_AUTHENTICATION_NAME_FINISH = 31;

        // flags
        protected const int FLAG_AUTHENTICATION_REQUIRED = 0; // bool

        // direct value setting
        public int Port
        {
            get { return ByteUtils.FetchInt(bytes, INDEX_PORT); }
            set { ByteUtils.Insert(value, bytes, INDEX_PORT); }
        }

        public bool AuthenticationRequired
        {
            // This flag is one position within byte 2, so setting it leaves the other flags in
            // that byte untouched.
            get { return ByteUtils.FetchBoolean(bytes, INDEX_FLAGS, FLAG_AUTHENTICATION_REQUIRED); }
            set { ByteUtils.Insert(value, bytes, INDEX_FLAGS, FLAG_AUTHENTICATION_REQUIRED); }
        }

		public string AuthenticationName
		{
			get { return ByteUtils.FetchString(bytes, INDEX_AUTHENTICATION_NAME_START, INDEX_AUTHENTICATION_NAME_FINISH); }
			set { ByteUtils.Insert(value, bytes, INDEX_AUTHENTICATION_NAME_START, INDEX_AUTHENTICATION_NAME_FINISH); }
		}

        public byte[] PublicKey
        {
            get { return ByteUtils.FetchByteArray(bytes, INDEX_PUBLIC_KEY_START, 8); }
            set { ByteUtils.Insert(value, bytes, INDEX_PUBLIC_KEY_START); }
        }

		// for message type recognition
		internal ConnectionAckMessage(byte[] bytes)
		{
			// Adopts the caller's array and stamps this type's code over bytes 0 and 1.
			this.bytes = bytes;
			this.bytes[0] = ConnectionAckMessage.CODE;
			this.bytes[1] = ConnectionAckMessage.CODE;
		}

        internal ConnectionAckMessage(int port)
        {
            this.bytes[0] = ConnectionAckMessage.CODE;
            this.bytes[1] = ConnectionAckMessage.CODE;

            // Only the port is written here. The flag, name and key keep whatever the array
            // already held.
            Port = port;
        }
        // called from Desktop with both port number and authentication name
        internal ConnectionAckMessage(int port, string authenticationName)
        {
            this.bytes[0] = ConnectionAckMessage.CODE;
            this.bytes[1] = ConnectionAckMessage.CODE;

            Port = port;

            //2.1 message
            AuthenticationRequired = true;
            AuthenticationName = authenticationName;
            GeneratePublicKey();
        }

        public void GeneratePublicKey()
        {
            PublicKey = CryptographicUtils.generateKey(8);
        }
    }
}
