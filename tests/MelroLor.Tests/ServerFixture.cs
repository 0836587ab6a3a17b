using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelroLor.Tests
{
    /// <summary>
    /// Starts the server replacement (stubs/DalnoTixServer, built by the README's test command) on
    /// 127.0.0.1:443/80 for the tests of the "server" collection, unless one answers already.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process process;

        public ServerFixture()
        {
            if (Listening())
            {
                return;
            }
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test output folder toward the root until it reaches the folder
            // holding stubs/DalnoTixServer, which becomes the working directory.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "DalnoTixServer")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            var start = new ProcessStartInfo("dotnet", "stubs/DalnoTixServer/bin/Debug/net10.0/DalnoTixServer.dll")
            {
                WorkingDirectory = dir,
                UseShellExecute = false
            };
            // .NET configuration reads the double underscore as a nested key, so this setting
            // lowers the server's logging to warnings.
            start.EnvironmentVariables["Logging__LogLevel__Default"] = "Warning";
            process = Process.Start(start);
            // Polls every 100 ms up to 300 times, giving the server about 30 seconds to open port
            // 443.
            for (int i = 0; i < 300 && !Listening(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(Listening(), "the server replacement did not start");
        }

        private static bool Listening()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    // Only port 443 is probed, and a refused connection raises SocketException,
                    // which counts as not listening.
                    client.Connect("127.0.0.1", 443);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // process stays null when an existing server was reused, so that server is left
            // running.
            process?.Kill();
            process?.WaitForExit();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
