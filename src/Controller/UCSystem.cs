using System;
using UCAgent.Controller.Agent;
using UCAgent.Properties;

namespace UCAgent.Controller {
	/// <summary>
	/// The agent's name, its credentials and its two agents; each value is kept in Settings.
	/// </summary>
	public static class UCSystem {
		/// <summary>
		/// Single shared instances; the window and the tests drive these same agents.
		/// </summary>
		public static readonly NetAgent NetAgent = new NetAgent();
		public static readonly BluetoothAgent BluetoothAgent = new BluetoothAgent();

		public static string Name {
			// An empty stored name falls back to the machine name, so storing "" restores the
			// default.
			get { return Settings.Default.agentName == "" ? Environment.MachineName : Settings.Default.agentName; }
			set { Settings.Default.agentName = value; Settings.Default.Save(); }
		}

		public static string AuthenticationName {
			get { return Settings.Default.authenticationName == "" ? null : Settings.Default.authenticationName; }
			// Null is stored as the empty string, which the getter turns back into null.
			set { Settings.Default.authenticationName = value ?? ""; Settings.Default.Save(); }
		}

		/// <summary>
		/// SHA-1 of the password's UTF-8 bytes.
		/// </summary>
		public static byte[] AuthenticationKey {
			// Stored as Base64, with empty meaning no key; each read decodes a new array.
			get { return Settings.Default.authenticationKey == "" ? null : Convert.FromBase64String(Settings.Default.authenticationKey); }
			set { Settings.Default.authenticationKey = value == null ? "" : Convert.ToBase64String(value); Settings.Default.Save(); }
		}

		public static bool AuthenticationEnabled {
			get { return Settings.Default.authenticationEnabled; }
			set { Settings.Default.authenticationEnabled = value; Settings.Default.Save(); }
		}
	}
}
