using UCAgent.Controller;
using UCAgent.Model;
using UCAgent.Model.Messaging;
using Xunit;
using static UCAgent.Model.Messaging.InputMessage;

namespace UCAgent.Tests
{
    public class BluetoothAgentTests
    {
        // The stand-in's port when UCAGENT_BLUETOOTH_PORT is unset.
        public const int PORT = 5961;

        [Fact]
        public void ClientKeysReachUser32()
        {
            DeviceConnection connection = null;
            DeviceConnectionDelegate handler = c => connection = c;
            // Removed at the end so later tests on the shared agent do not see this handler.
            UCSystem.BluetoothAgent.OnNewConnection += handler;
            UCSystem.BluetoothAgent.Running = true;
            KeyLog.Clear();
            using (var phone = Phone.Connect(PORT))
            {
                // The agent sends its ack first; reading it keeps the following frames in step.
                Assert.IsType<ConnectionAckMessage>(MessageManager.parse(phone.Read(32)));
                phone.Send(new KeyInputMessage(false, false, false, false, 0x0D, KeyInputType.Tap, 0).getBytes());
                phone.Send(new CharInputMessage(false, false, false, false, '7', KeyInputType.Tap, 0).getBytes());
                // A Tap is one down and one up. VkKeyScan maps '7' to key 55 with no Shift, so no
                // Shift events appear.
                Assert.Equal(new[] { "down vk 13", "up vk 13", "down vk 55", "up vk 55" }, KeyLog.WaitFor(4));
                Assert.IsType<BluetoothConnection>(connection);
            }
            UCSystem.BluetoothAgent.OnNewConnection -= handler;
        }
    }
}
