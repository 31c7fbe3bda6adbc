using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace tests
{
    /// <summary>
    /// The server stand-in for the whole run: started once on a new storage folder, stopped by its
    /// process when the run ends.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private readonly Process process = ImportPart.StartInMono("server.exe", ImportPart.NewFolder());

        public Server()
        {
            for (int i = 0; i < 50 && !Listening(); i++)
            {
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        private static bool Listening()
        {
            try
            {
                new TcpClient("127.0.0.1", 8090).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    [CollectionDefinition(nameof(Server))]
    public class ServerCollection : ICollectionFixture<Server>
    {
    }
}
