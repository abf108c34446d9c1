using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using UCAgent.Controller;
using UCAgent.Controller.Agent;
using UCAgent.Model;
using UCAgent.Model.Messaging;
using UCAgent.Utils;
using Xunit;
using static UCAgent.Model.Messaging.InputMessage;

namespace UCAgent.Tests
{
    public class NetAgentTests
    {
        static readonly byte[] key = CryptographicUtils.hashSHA1(Encoding.UTF8.GetBytes("secret"));
        DeviceConnection connection;

        public NetAgentTests()
        {
            UCSystem.AuthenticationEnabled = false;
            UCSystem.NetAgent.Running = true;
            UCSystem.NetAgent.OnNewConnection += c => connection = c;
            KeyLog.Clear();
        }

        [Fact]
        public void ClientInputReachesUser32AndScreenInfoIsAnswered()
        {
            using (var phone = Phone.Connect(NetAgent.PORT))
            {
                var ack = (ConnectionAckMessage)MessageManager.parse(phone.Read(32));
                Assert.False(ack.AuthenticationRequired);
                phone.Send(new KeyInputMessage(false, false, false, false, 0x70, KeyInputType.Tap, 0).getBytes());
                phone.Send(new CharInputMessage(false, false, false, false, 'B', KeyInputType.Tap, 0).getBytes());
                phone.Send(new TypeCharMessage('é', 0).getBytes());
                phone.Send(new MediaActionMessage(MediaActionMessage.ActionType.VolumeDown).getBytes());
                phone.Send(new ScreenInfoMessage().getBytes());
                Assert.IsType<ScreenInfoMessage>(MessageManager.parse(phone.Read(32)));
                Assert.Equal(new[] { "down vk 112", "up vk 112", "down vk 16", "down vk 66", "up vk 66", "up vk 16",
                    "down unicode 233", "up unicode 233", "down vk 174", "up vk 174" }, KeyLog.WaitFor(10));
                Assert.IsType<NetConnection>(connection);
            }
        }

        [Fact]
        public void ModifiersArePressedInOrderAndReleasedInReverse()
        {
            using (var phone = Phone.Connect(NetAgent.PORT))
            {
                phone.Read(32);
                phone.Send(new KeyInputMessage(true, false, true, true, 65, KeyInputType.Down, 0).getBytes());
                phone.Send(new KeyInputMessage(true, false, true, true, 65, KeyInputType.Up, 0).getBytes());
                phone.Send(new KeyInputMessage(false, true, false, false, 65, KeyInputType.Tap, 0).getBytes());
                Assert.Equal(new[] { "down vk 17", "down vk 18", "down vk 91", "down vk 65",
                    "up vk 65", "up vk 91", "up vk 18", "up vk 17",
                    "down vk 16", "down vk 65", "up vk 65", "up vk 16" }, KeyLog.WaitFor(12));
            }
        }

        [Fact]
        public void ProtectionAcceptsTheRightHashAndEncryptsBothWays()
        {
            var aes = Protect();
            using (var phone = Phone.Connect(NetAgent.PORT))
            {
                var ack = (ConnectionAckMessage)MessageManager.parse(phone.Read(32));
                Assert.True(ack.AuthenticationRequired);
                Assert.Equal("phone", ack.AuthenticationName);
                var auth = new AuthenticationMessage(new byte[32]) { ContentEncrypted = true };
                auth.KeyHash = CryptographicUtils.hashSHA1(key, ack.PublicKey);
                phone.Send(auth.getBytes());
                Assert.True(((AuthenticationAckMessage)MessageManager.parse(phone.Read(32))).Accepted);

                aes.IV = CryptographicUtils.hashSHA1(ack.PublicKey).Take(16).ToArray();
                phone.Send(aes.CreateEncryptor().TransformFinalBlock(new ScreenInfoMessage().getBytes(), 0, 32));
                byte[] reply = phone.Read(48);
                Assert.Equal(48, reply.Length);
                Assert.IsType<ScreenInfoMessage>(MessageManager.parse(aes.CreateDecryptor().TransformFinalBlock(reply, 0, 48)));
            }
        }

        [Fact]
        public void ProtectionRefusesAWrongHashAndCloses()
        {
            Protect();
            using (var phone = Phone.Connect(NetAgent.PORT))
            {
                phone.Read(32);
                var auth = new AuthenticationMessage(new byte[32]) { KeyHash = new byte[20] };
                phone.Send(auth.getBytes());
                Assert.False(((AuthenticationAckMessage)MessageManager.parse(phone.Read(32))).Accepted);
                Assert.Empty(phone.Read(32));
            }
        }

        static Aes Protect()
        {
            UCSystem.AuthenticationName = "phone";
            UCSystem.AuthenticationKey = key;
            UCSystem.AuthenticationEnabled = true;
            var aes = Aes.Create();
            aes.Key = key.Take(16).ToArray();
            return aes;
        }

        [Fact]
        public void NetConnectionListensOnItsOwnPort()
        {
            var listening = new NetConnection(0);
            listening.Running = true;
            using (var phone = Phone.Connect(listening.Port))
            {
                phone.Send(new KeyInputMessage(false, false, false, false, 65, KeyInputType.Down, 0).getBytes());
                Assert.Equal(new[] { "down vk 65" }, KeyLog.WaitFor(1));
            }
        }

        [Fact]
        public void NetConnectionConnectsOutToADevice()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            int port = ((IPEndPoint)device.LocalEndpoint).Port;
            new NetConnection(IPAddress.Loopback, port).Running = true;
            using (var phone = new Phone(device.AcceptTcpClient()))
            {
                Assert.Equal(port, ((ConnectionAckMessage)MessageManager.parse(phone.Read(32))).Port);
                phone.Send(new KeyInputMessage(false, false, false, false, 65, KeyInputType.Up, 0).getBytes());
                Assert.Equal(new[] { "up vk 65" }, KeyLog.WaitFor(1));
            }
            device.Stop();
        }
    }
}
