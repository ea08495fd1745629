using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace IRC.Tests
{
    /// <summary>
    /// The IRC server that a test plays: a loopback port that takes one client, keeps the lines
    /// it sends and sends it what the test says.
    /// </summary>
    public class FakeServer : IDisposable
    {
        public int Port;
        private TcpListener listener;
        private TcpClient client;
        private StreamWriter writer;
        private BlockingCollection<string> received = new BlockingCollection<string>();

        public FakeServer()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Takes the client's connection and reads its registration.</summary>
        public void Accept(string _Nick)
        {
            Task<TcpClient> accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(10000), "the client did not connect");
            client = accept.Result;
            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
            writer.NewLine = "\r\n";
            writer.AutoFlush = true;
            StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            Thread readerThread = new Thread(delegate() {
                try {
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        received.Add(line);
                    }
                } catch (Exception) {
                }
                received.Add(null);
            });
            readerThread.IsBackground = true;
            readerThread.Start();

            Assert.Equal("NICK " + _Nick, Next());
            Assert.Equal("USER " + _Nick + " 0 * :" + _Nick, Next());
            Send(":irc.test 001 " + _Nick + " :Welcome to the test network " + _Nick + "!" + _Nick + "@localhost");
        }

        /// <summary>The next line the client sent, or null when the connection closed.</summary>
        public string Next()
        {
            string line;
            Assert.True(received.TryTake(out line, 10000), "the client sent nothing");
            return line;
        }

        /// <summary>Skips the client's lines up to one that starts with _Start.</summary>
        public string Expect(string _Start)
        {
            string line;
            while ((line = Next()) != null) {
                if (line.StartsWith(_Start)) {
                    return line;
                }
            }
            throw new Xunit.Sdk.XunitException("connection closed before " + _Start);
        }

        public void Send(string _Line)
        {
            writer.WriteLine(_Line);
        }

        public void Dispose()
        {
            if (client != null) {
                client.Close();
            }
            listener.Stop();
        }
    }
}
