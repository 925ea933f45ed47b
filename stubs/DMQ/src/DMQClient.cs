// Stand-in for the DMQ message-queue client library (no package holds it), with only the members the
// main program calls. It joins a queue of the stand-in queue program (stubs/DMQ/Queue) over TCP: each
// text sent reaches every other client of that queue, and each text they send raises MessageReceived.
// The queue is named "NAME" (the queue program on localhost, port 5800) or "HOST:PORT/NAME".
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DMQ
{
    public class SocketDataEventArgs : EventArgs
    {
        public string Message { get; }

        public SocketDataEventArgs(string message)
        {
            Message = message;
        }
    }

    public class DMQClient : IDisposable
    {
        private TcpClient _tcp;
        private StreamWriter _writer;
        private volatile bool _disposed;

        public event EventHandler<SocketDataEventArgs> MessageReceived;
        public event EventHandler<SocketDataEventArgs> Disconnected;

        /// <summary>
        /// Connects to the queue program and joins the queue. The last argument is accepted and not
        /// used by the stand-in.
        /// </summary>
        public void Open(string client, string queue, bool persistent)
        {
            string host = "localhost";
            int port = Line.DefaultPort;
            int slash = queue.IndexOf('/');
            if (slash >= 0)
            {
                string[] address = queue.Substring(0, slash).Split(':');
                host = address[0];
                if (address.Length > 1)
                    port = int.Parse(address[1]);
                queue = queue.Substring(slash + 1);
            }
            _tcp = new TcpClient(host, port);
            var stream = _tcp.GetStream();
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            _writer.WriteLine("OPEN " + client + " " + queue);
            var reader = new StreamReader(stream, Encoding.UTF8);
            new Thread(() => Read(reader)) { IsBackground = true, Name = "DMQ reader" }.Start();
        }

        public void SendText(string text)
        {
            lock (_writer)
            {
                try
                {
                    _writer.WriteLine(Line.Escape(text));
                }
                catch (IOException)
                {
                    // The queue is gone; Disconnected has been or will be raised by the reader.
                }
            }
        }

        private void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    MessageReceived?.Invoke(this, new SocketDataEventArgs(Line.Unescape(line)));
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            if (!_disposed)
                Disconnected?.Invoke(this, new SocketDataEventArgs("disconnected"));
        }

        public void Dispose()
        {
            _disposed = true;
            _tcp?.Close();
        }
    }
}
