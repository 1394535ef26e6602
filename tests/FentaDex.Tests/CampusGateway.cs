using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FentaDex.Api;

namespace FentaDex.Tests
{
    /// <summary>
    /// Starts the campus gateway stand-in (stubs/CampusGateway) on a free loopback port, and stops it when disposed.
    /// </summary>
    public sealed class CampusGateway : IDisposable
    {
        /// <summary>The consumer key that the stand-in is started with.</summary>
        public const string ConsumerKey = "test-key";
        /// <summary>The consumer secret that the stand-in is started with.</summary>
        public const string ConsumerSecret = "test-secret";

        private readonly Process process;

        /// <summary>The stand-in's base address.</summary>
        public string Url { get; }

        /// <summary>The stand-in's token endpoint.</summary>
        public string TokenUrl => Url + "/token";

        /// <summary>Starts the stand-in and waits until it accepts connections.</summary>
        public CampusGateway()
        {
            // The listener is closed again so the gateway process can bind the port; the port is
            // known to be free only at this moment.
            var port = FreePort();
            Url = "http://127.0.0.1:" + port;
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test output folder to the folder holding FentaDex.sln. If no parent
            // has it, GetDirectoryName ends at null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "FentaDex.sln")))
            {
                // BaseDirectory ends in a separator. Trimming it makes the first step reach the
                // parent, not the same folder without its slash.
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            // Several builds of the gateway may exist, so the most recently written dll is used.
            // Last throws when none has been built.
            var dll = Directory.GetFiles(Path.Combine(root, "stubs", "CampusGateway", "bin"), "CampusGateway.dll", SearchOption.AllDirectories)
                .OrderBy(File.GetLastWriteTimeUtc).Last();
            // A Warning log level keeps the gateway's startup output out of the test output.
            process = Process.Start(new ProcessStartInfo("dotnet",
                $"\"{dll}\" --urls {Url} --consumerKey {ConsumerKey} --consumerSecret {ConsumerSecret} --Logging:LogLevel:Default=Warning")
            {
                UseShellExecute = false
            });
            WaitForPort(port, process);
        }

        /// <summary>A manager that talks to the stand-in.</summary>
        public GoogleGroupsManager Manager(string consumerSecret = ConsumerSecret)
        {
            return new GoogleGroupsManager(ConsumerKey, consumerSecret, Url, TokenUrl);
        }

        /// <summary>A free port on the loopback address.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Waits up to a minute until the port accepts connections, or the process ends.</summary>
        public static void WaitForPort(int port, Process process)
        {
            // 600 tries with 100 ms between them is about one minute. The loop stops early if the
            // process exits, and then the port check throws.
            for (var i = 0; i < 600 && !process.HasExited; i++)
            {
                try
                {
                    // A connection that opens proves the gateway listens; it is closed at once.
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException($"Nothing listens on port {port}.");
        }

        /// <summary>Stops the stand-in.</summary>
        public void Dispose()
        {
            // Waiting after Kill makes sure the process has ended before the next test starts its
            // own gateway.
            process.Kill();
            process.WaitForExit();
        }
    }
}
