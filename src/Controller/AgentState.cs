using UCAgent.Model;

namespace UCAgent.Controller {
	/// <summary>
	/// Tests wait for Disabled to learn that an agent has stopped.
	/// </summary>
	public enum AgentState { Disabled, Connecting, Enabled }

	public delegate void AgentStateDelegate(AgentState state);

	public delegate void DeviceConnectionDelegate(DeviceConnection connection);

	public delegate void DefaultDelegate();
}
