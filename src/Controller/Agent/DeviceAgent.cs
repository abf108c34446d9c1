using System;
using System.Threading;
using UCAgent.Model;

namespace UCAgent.Controller.Agent {
	/// <summary>
	/// Listens on its own thread while Running and hands each new connection on.
	/// </summary>
	public abstract class DeviceAgent {
		private volatile Thread thread;
		private readonly object sync = new object();

		public event AgentStateDelegate OnStateChanged;
		public event DeviceConnectionDelegate OnNewConnection;

		public bool Running {
			get { return thread != null; }
			set {
				if (value == Running) return;
				SaveEnabled(value);
				if (value) {
					thread = new Thread(DoAgentWork);
					thread.Name = GetType().Name;
					thread.IsBackground = true;
					thread.Start();
				} else {
					lock (sync) {
						thread = null;
						StopListening();
					}
				}
			}
		}

		protected abstract void SaveEnabled(bool enabled);

		protected abstract void StartListening();

		protected abstract void StopListening();

		protected abstract DeviceConnection AcceptConnection();

		private void DoAgentWork() {
			Thread current = Thread.CurrentThread;
			ChangeState(AgentState.Connecting);
			try {
				lock (sync) {
					if (thread == current)
						StartListening();
				}
				if (thread == current)
					ChangeState(AgentState.Enabled);
				while (thread == current) {
					DeviceConnection connection = AcceptConnection();
					connection.Running = true;
					if (OnNewConnection != null)
						OnNewConnection(connection);
				}
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}
			// When it can't listen, the agent stops without changing the saved choice.
			lock (sync) {
				if (thread == current) {
					thread = null;
					StopListening();
				}
			}
			// A run started since then reports its own state.
			if (thread == null)
				ChangeState(AgentState.Disabled);
		}

		private void ChangeState(AgentState state) {
			if (OnStateChanged != null)
				OnStateChanged(state);
		}
	}
}
