// Stand-in for 32feet.NET's Bluetooth sockets (InTheHand.Net.Personal), which no registry here serves,
// for a computer without a Bluetooth radio. It carries the RFCOMM stream over TCP on 127.0.0.1 at the
// port that UCAGENT_BLUETOOTH_PORT sets (default 5961), so that a client can connect as a phone would.
using System;
using System.Net;
using System.Net.Sockets;

namespace InTheHand.Net.Sockets {
	public class BluetoothListener {
		private readonly TcpListener listener;

		public BluetoothListener(Guid service) {
			string port = Environment.GetEnvironmentVariable("UCAGENT_BLUETOOTH_PORT");
			listener = new TcpListener(IPAddress.Loopback, string.IsNullOrEmpty(port) ? 5961 : int.Parse(port));
		}

		public void Start() {
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
		}

		public void Stop() {
			listener.Stop();
		}

		public BluetoothClient AcceptBluetoothClient() {
			return new BluetoothClient(listener.AcceptTcpClient());
		}
	}

	public class BluetoothClient {
		private readonly TcpClient client;

		internal BluetoothClient(TcpClient client) {
			this.client = client;
		}

		public NetworkStream GetStream() {
			return client.GetStream();
		}

		public void Close() {
			client.Close();
		}
	}
}
