using System;
using InTheHand.Net.Sockets;
using UCAgent.Model;
using UCAgent.Properties;

namespace UCAgent.Controller.Agent {
	/// <summary>
	/// Serves clients that find this agent by SERVICE_ID; each accepted client becomes a
	/// BluetoothConnection.
	/// </summary>
	public class BluetoothAgent : DeviceAgent {
		/// <summary>
		/// Clients look the service up by this id, so changing it cuts off every client built
		/// against it.
		/// </summary>
		public static readonly Guid SERVICE_ID = new Guid("6a3c1f52-8e0d-4b7a-9c21-5d4e8f7b1a36");

		private BluetoothListener listener;

		protected override void SaveEnabled(bool enabled) {
			Settings.Default.bluetoothAgentEnabled = enabled;
			Settings.Default.Save();
		}

		protected override void StartListening() {
			listener = new BluetoothListener(SERVICE_ID);
			listener.Start();
		}

		protected override void StopListening() {
			if (listener != null)
				listener.Stop();
		}

		protected override DeviceConnection AcceptConnection() {
			return new BluetoothConnection(listener.AcceptBluetoothClient());
		}
	}
}
