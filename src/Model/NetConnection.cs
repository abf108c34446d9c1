using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using UCAgent.Controller;
using UCAgent.Model.Messaging;
using UCAgent.Utils;

namespace UCAgent.Model {
	/// <summary>
	/// Serves one device over TCP in one of three ways: an already connected socket, an outgoing
	/// (passive) connect, or a single accepted connection. Messages have a fixed size: 32 bytes in
	/// plain form, 48 when encrypted.
	/// </summary>
	public class NetConnection : DeviceConnection {
		private const int ACCEPT_TIMEOUT_MILLIS = 3000;
		private const int STOP_TIMEOUT_MILLIS = 1000;
		private const int READ_TIMEOUT_MILLIS = 250;
		private const int WRITE_TIMEOUT_MILLIS = 250;
		private const int ENCRYPTED_MESSAGE_LENGTH = 48;
		private const int AES_KEY_BYTES_COUNT = 16;
		private const int AES_IV_BYTES_COUNT = 16;

		private Thread thread;
		private Socket serverSocket;
		private Socket socket;
		private bool stopFlag;
		private bool encryptedContent;

		private bool passiveMode;
		private int passivePort;
		private IPAddress passiveAddress;

		private byte[] aesKey;
		private byte[] aesIV;
		private Crypto crypto;

		public int Port {
			get { return ((IPEndPoint)serverSocket.LocalEndPoint).Port; }
		}

		public byte[] AuthenticationCheck { get; set; }

		public byte[] AuthenticationKey { get; set; }

		public NetConnection() : this(0) {}

		/// <summary>
		/// Random tag from 0 to 99 that tells connections apart in console output.
		/// </summary>
		private int debugId = new Random().Next(100);

		/// <summary>
		/// A port of 0 lets the OS choose one; Port reports the port actually bound. The backlog is
		/// one because only one client is served.
		/// </summary>
		public NetConnection(int port) {
			var endpoint = new IPEndPoint(IPAddress.Any, port);
			serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
			serverSocket.Bind(endpoint);
			serverSocket.Listen(1);

		}

		public NetConnection(Socket socket) {
			this.socket = socket;
		}

		public NetConnection(IPAddress address, int port) {
			passiveMode = true;
			passiveAddress = address;
			passivePort = port;
		}

		protected override void Start() {
			base.Start();
			thread = new Thread(DoConnectionWork);
			thread.Name = "NetConnection";
			thread.Start();
		}

		/// <summary>
		/// Closing the sockets makes a blocked Receive return, so the worker can see stopFlag. The
		/// join waits at most STOP_TIMEOUT_MILLIS.
		/// </summary>
		protected override void Stop() {
			stopFlag = true;
			try {
				if (serverSocket != null)
					serverSocket.Close();
			}
			catch {}
			try {
				if (socket != null)
					socket.Close();
			}
			catch {}
			try {
				thread.Join(STOP_TIMEOUT_MILLIS);
			}
			catch {}
		}

		/// <summary>
		/// SHA-1 gives 20 bytes, and the IV takes the first 16.
		/// </summary>
		private void SetAesIV(byte[] ivSeed) {
			aesIV = new byte[AES_IV_BYTES_COUNT];
			var hash = CryptographicUtils.hashSHA1(ivSeed);
			for (int i = 0; i < AES_IV_BYTES_COUNT; i++)
				aesIV[i] = hash[i];
		}

		/// <summary>
		/// With a key set, the IV and the expected hash both come from the freshly generated public
		/// key. This must run before the first message is read.
		/// </summary>
		private void SendConnectionAck(Socket socket) {
			var ackMessage = (ConnectionAckMessage)MessageManager.getConnectionAckMessage(passivePort);
			if (AuthenticationKey != null) {
				ackMessage.GeneratePublicKey();
				ackMessage.AuthenticationRequired = true;
				ackMessage.AuthenticationName = UCSystem.AuthenticationName;
				var publicKey = ackMessage.PublicKey;
				SetAesIV(publicKey);
				AuthenticationCheck = CryptographicUtils.hashSHA1(AuthenticationKey, publicKey);
			}
			socket.Send(ackMessage.getBytes());
		}

		private UMessage ParseBytes(byte[] buffer) {
			if (!encryptedContent)
				return MessageManager.parse(buffer);
			return MessageManager.parse(crypto.Decrypt(buffer));
		}

		private byte[] MessageBytes(UMessage message) {
			if(!encryptedContent)
				return message.getBytes();
			return crypto.Encrypt(message.getBytes());
		}

		/// <summary>
		/// The first message is always read as a plain 32-byte message. Encryption, if the client
		/// asks for it, applies only from the next message on.
		/// </summary>
		private void DoConnectionWork() {

			Console.WriteLine("Start" +debugId);

			int readed;
			byte[] buffer = new byte[32];
			try {
				if (socket != null) {
					socket.ReceiveTimeout = READ_TIMEOUT_MILLIS;
					SendConnectionAck(socket);
				} else if (passiveMode) {
					socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
					socket.Connect(passiveAddress, passivePort);
					socket.ReceiveTimeout = READ_TIMEOUT_MILLIS;
					SendConnectionAck(socket);
				} else {
					socket = AcceptWithTimeout(serverSocket, ACCEPT_TIMEOUT_MILLIS);
					socket.ReceiveTimeout = READ_TIMEOUT_MILLIS;
				}

				socket.NoDelay = true;
				socket.SendTimeout = WRITE_TIMEOUT_MILLIS;

				// Check for authentication request.
				if (AuthenticationCheck != null) {
					readed = socket.Receive(buffer);
					var firstMessage = MessageManager.parse(buffer);
					// Anything other than a valid AuthenticationMessage ends the connection
					// without a reply.
					if (firstMessage == null || !(firstMessage is AuthenticationMessage)) {
						stopFlag = true;
					} else {
						var authMessage = (AuthenticationMessage)firstMessage;
						if (!CryptographicUtils.checkKeys(AuthenticationCheck, authMessage.KeyHash)) {
							socket.Send(MessageManager.getAuthenticationAckMessage(false).getBytes());
							stopFlag = true;
						} else {
							socket.Send(MessageManager.getAuthenticationAckMessage(true).getBytes());
						}
						// Check content encryption request.
						if (authMessage.ContentEncrypted) {
							encryptedContent = true;
							buffer = new byte[ENCRYPTED_MESSAGE_LENGTH];
							// Needs AuthenticationKey to hold at least 16 bytes. This block also
							// runs after a failed check, but stopFlag keeps the loop from
							// starting.
							aesKey = new byte[AES_KEY_BYTES_COUNT];
							for (int i = 0; i < AES_KEY_BYTES_COUNT; i++)
								aesKey[i] = AuthenticationKey[i];
							crypto = new Crypto(aesKey, aesIV);
						}
					}
				}

				while (!stopFlag) {
					readed = socket.Receive(buffer);
					// A short read means a closed or partial stream, and it ends the connection.
					if (readed != buffer.Length)
						break;
					UMessage replyMessage = handleMessage(ParseBytes(buffer));
					if (replyMessage != null) {
						socket.Send(MessageBytes(replyMessage));
					}
				}
			} catch(Exception ex){
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			}

			// Cleanup and base.Stop run however the loop ended, including after an exception.
			try {
				if (socket != null)
					socket.Close();
			}
			catch {}
			try {
				if (serverSocket != null)
					serverSocket.Close();
			}
			catch {}

			Console.WriteLine("Stop" + debugId);


			base.Stop();
		}

		/// <summary>
		/// Returns null on timeout or when the accept fails. The callback may still run after the
		/// wait has given up.
		/// </summary>
		private Socket AcceptWithTimeout(Socket listener, int timeout) {
			var waitHandle = new ManualResetEvent(false);
			Socket connectedSocket = null;

			listener.BeginAccept(result => {
				try {
					var serverSocket = result.AsyncState as Socket;
					connectedSocket = serverSocket.EndAccept(result);
				}
				catch {}
				finally {
					waitHandle.Set();
				}
			}, listener);

			if (waitHandle.WaitOne(TimeSpan.FromMilliseconds(timeout), false) && connectedSocket != null)
				return connectedSocket;
			return null;
		}
	}
}
