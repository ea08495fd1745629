using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IRC
{
    /// <summary>
    /// The connections to IRC servers, one for each server console, keyed by the console's view
    /// name. Each connection reads on a thread of its own, answers PING itself and hands every
    /// other line to MainForm on the UI thread.
    /// </summary>
    public class ServerControl
    {
        private MainForm            mainForm;
        private Hashtable           Connections = new Hashtable();

        private class Connection
        {
            public TcpClient		Client;
            public StreamWriter		Writer;
            public bool			Connected;
        }

        public ServerControl(MainForm _mainForm)
        {
            this.mainForm	= _mainForm;
        }

        /// <summary>
        /// Connects in the background and registers with NICK and USER.
        /// </summary>
        public void Connect(string _Server, int _Port, string _Nick)
        {
            Connection connectionIndex = new Connection();
            this.Connections[_Server] = connectionIndex;

            Thread readerThread = new Thread(delegate() {
                string reason = "";
                try {
                    connectionIndex.Client = new TcpClient(_Server, _Port);
                    NetworkStream streamIndex = connectionIndex.Client.GetStream();
                    connectionIndex.Writer = new StreamWriter(streamIndex, new UTF8Encoding(false));
                    connectionIndex.Writer.NewLine = "\r\n";
                    connectionIndex.Writer.AutoFlush = true;
                    connectionIndex.Connected = true;
                    this.Write(connectionIndex, "NICK " + _Nick);
                    this.Write(connectionIndex, "USER " + _Nick + " 0 * :" + _Nick);

                    StreamReader readerIndex = new StreamReader(streamIndex, new UTF8Encoding(false));
                    string line;
                    while ((line = readerIndex.ReadLine()) != null) {
                        if (line.StartsWith("PING ")) {
                            this.Write(connectionIndex, "PONG " + line.Substring(5));
                        } else {
                            this.Hand(new Action<string, string>(this.mainForm.ParseInput), line, _Server);
                        }
                    }
                } catch (Exception e) {
                    reason = ": " + e.Message;
                }
                connectionIndex.Connected = false;
                if (connectionIndex.Client != null) {
                    connectionIndex.Client.Close();
                }
                this.Hand(new Action<string, string>(this.mainForm.ConnectionClosed), _Server, reason);
            });
            readerThread.IsBackground = true;
            readerThread.Start();
        }

        public void SendRaw(string _Line, string _Server)
        {
            Connection connectionIndex = (Connection)this.Connections[_Server];
            if (connectionIndex != null && connectionIndex.Connected) {
                this.Write(connectionIndex, _Line);
            } else {
                this.mainForm.Print(_Server, "Not connected: " + _Line + " was not sent");
            }
        }

        /// <summary>
        /// Sends QUIT and closes the sending side. The reader closes the connection when the
        /// server has closed its side, and then reports it.
        /// </summary>
        public void Disconnect(string _Server, string _QuitMsg)
        {
            Connection connectionIndex = (Connection)this.Connections[_Server];
            if (connectionIndex != null && connectionIndex.Connected) {
                this.Write(connectionIndex, "QUIT :" + _QuitMsg);
                connectionIndex.Connected = false;
                try {
                    connectionIndex.Client.Client.Shutdown(SocketShutdown.Send);
                } catch (Exception) {
                }
            }
        }

        public bool IsConnected(string _Server)
        {
            Connection connectionIndex = (Connection)this.Connections[_Server];
            return connectionIndex != null && connectionIndex.Connected;
        }

        private void Write(Connection _Connection, string _Line)
        {
            lock (_Connection) {
                try {
                    _Connection.Writer.WriteLine(_Line);
                } catch (Exception) {
                    // A broken connection ends the reader, which reports it.
                }
            }
        }

        private void Hand(Action<string, string> _Method, string _First, string _Second)
        {
            try {
                this.mainForm.BeginInvoke(_Method, _First, _Second);
            } catch (InvalidOperationException) {
                // The main form is gone.
            }
        }
    }
}
