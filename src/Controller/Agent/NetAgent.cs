using System.Net;
using System.Net.Sockets;
using UCAgent.Model;
using UCAgent.Properties;

namespace UCAgent.Controller.Agent {
	public class NetAgent : DeviceAgent {
		/// <summary>
		/// Fixed port on every local address; the tests connect to it as well.
		/// </summary>
		public const int PORT = 5960;

		private TcpListener listener;

		protected override void SaveEnabled(bool enabled) {
			Settings.Default.netAgentEnabled = enabled;
			Settings.Default.Save();
		}

		protected override void StartListening() {
			listener = new TcpListener(IPAddress.Any, PORT);
			// Under Mono, connections that this side closed would keep the port from a restart.
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
		}

		protected override void StopListening() {
			if (listener != null)
				listener.Stop();
		}

		protected override DeviceConnection AcceptConnection() {
			var connection = new NetConnection(listener.AcceptSocket());
			// The key is read once, when the connection is accepted, and is null while
			// authentication is off.
			connection.AuthenticationKey = UCSystem.AuthenticationEnabled ? UCSystem.AuthenticationKey : null;
			return connection;
		}
	}
}
