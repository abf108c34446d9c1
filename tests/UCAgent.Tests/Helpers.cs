using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace UCAgent.Tests
{
    /// <summary>
    /// Waits, and pumps the test thread's window messages while it waits.
    /// </summary>
    static class Wait
    {
        public static void Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > 10000) throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// The key events that the user32 stand-in writes, in a file of this test run.
    /// </summary>
    static class KeyLog
    {
        static readonly string path = Path.GetTempFileName();

        // Mono keeps a variable set through Environment from native code.
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        static KeyLog()
        {
            setenv("UCAGENT_USER32_LOG", path, 1);
        }

        public static void Clear() { File.WriteAllText(path, ""); }

        public static string[] WaitFor(int count)
        {
            string[] lines = null;
            Wait.Until(() => (lines = File.ReadAllLines(path)).Length >= count);
            return lines;
        }
    }

    /// <summary>
    /// A phone's side of a connection: 32-byte messages over a TCP stream.
    /// </summary>
    class Phone : IDisposable
    {
        public readonly TcpClient Client;

        public Phone(TcpClient client)
        {
            Client = client;
            Client.ReceiveTimeout = 5000;
        }

        public static Phone Connect(int port)
        {
            for (int tries = 0; ; tries++)
            {
                try { return new Phone(new TcpClient("localhost", port)); }
                catch (SocketException) { if (tries > 100) throw; Thread.Sleep(100); }
            }
        }

        public void Send(byte[] bytes) { Client.GetStream().Write(bytes, 0, bytes.Length); }

        /// <summary>Reads length bytes, or fewer where the agent closes the connection.</summary>
        public byte[] Read(int length)
        {
            var buffer = new byte[length];
            int count = 0, read = 1;
            while (count < length && (read = Client.GetStream().Read(buffer, count, length - count)) > 0)
                count += read;
            return buffer.Take(count).ToArray();
        }

        public void Dispose() { Client.Close(); }
    }

    /// <summary>
    /// The update site's stand-in (stubs/update-server), which the program reaches through http_proxy.
    /// </summary>
    static class UpdateSite
    {
        static readonly int port = FreePort();
        static readonly string versionFile = Path.GetTempFileName();
        static Process server;

        static UpdateSite()
        {
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
        }

        public static void Init() { }

        public static void Serve(string version)
        {
            File.WriteAllText(versionFile, version);
            if (server != null) return;
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            server = Process.Start("python3", string.Format("\"{0}\" {1} \"{2}\"",
                Path.Combine(dir, "stubs", "update-server", "server.py"), port, versionFile));
            Phone.Connect(port).Dispose();
        }

        public static void Stop()
        {
            if (server == null) return;
            server.Kill();
            server.WaitForExit();
            server = null;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }
    }
}
