using System;
using System.IO;
using System.Threading;
using InTheHand.Net.Sockets;
using UCAgent.Model.Messaging;

namespace UCAgent.Model {
	public class BluetoothConnection : DeviceConnection {
		private const int MESSAGE_LENGTH = 32;

		private Thread thread;
		private BluetoothClient client;

		public BluetoothConnection(BluetoothClient client) {
			this.client = client;
		}

		protected override void Start() {
			base.Start();
			thread = new Thread(DoConnectionWork);
			thread.Name = "BluetoothConnection";
			thread.Start();
		}

		protected override void Stop() {
			try {
				client.Close();
			}
			catch {}
		}

		private void DoConnectionWork() {
			// Every message is a 32-byte frame, and one buffer is reused, so each parsed message
			// must be handled before the next read.
			byte[] buffer = new byte[MESSAGE_LENGTH];
			try {
				Stream stream = client.GetStream();
				// The agent speaks first, and the client reads this ack before it sends input.
				stream.Write(MessageManager.getConnectionAckMessage(0).getBytes(), 0, MESSAGE_LENGTH);
				while (Read(stream, buffer)) {
					UMessage reply = handleMessage(MessageManager.parse(buffer));
					if (reply != null)
						stream.Write(reply.getBytes(), 0, MESSAGE_LENGTH);
				}
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}
			// Reached at end of stream or after any error; base.Stop then clears Running.
			try {
				client.Close();
			}
			catch {}
			base.Stop();
		}

		/// <summary>
		/// A frame may arrive over several reads; this returns false at end of stream before the
		/// buffer is full.
		/// </summary>
		private static bool Read(Stream stream, byte[] buffer) {
			int count = 0;
			while (count < buffer.Length) {
				int read = stream.Read(buffer, count, buffer.Length - count);
				if (read <= 0)
					return false;
				count += read;
			}
			return true;
		}
	}
}
