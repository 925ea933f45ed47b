// Stand-in for the DMQ message-queue server (not the real queue): relays text lines between the clients
// of each queue on loopback, in the protocol of ../src/Line.cs.
// Usage: DMQQueue [PORT [QUEUE]]   (PORT 5800 by default, 0 takes a free port; the port taken is printed)
// Each line typed on its input is sent to every client of QUEUE ("sumo" by default), and what those
// clients send is printed as "CLIENT: TEXT". The main program joins a queue with `-dmq QUEUE`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DMQ;

namespace DMQQueue
{
    internal static class Program
    {
        private class Member
        {
            public string Name;
            public string Queue;
            public StreamWriter Writer;
        }

        private static readonly List<Member> Members = new List<Member>();
        private static string _console = "sumo";

        private static void Main(string[] args)
        {
            if (args.Length > 1)
                _console = args[1];
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : Line.DefaultPort);
            listener.Start();
            Console.WriteLine("Queue " + _console + " listening on localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(ReadConsole) { IsBackground = true }.Start();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void ReadConsole()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                Send(null, _console, Line.Escape(line));
        }

        private static void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.UTF8);
            var open = (reader.ReadLine() ?? "").Split(' ');
            if (open.Length != 3 || open[0] != "OPEN")
            {
                client.Close();
                return;
            }
            var me = new Member
            {
                Name = open[1],
                Queue = open[2],
                Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" }
            };
            lock (Members)
                Members.Add(me);
            Console.WriteLine(me.Name + " joined " + me.Queue);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (me.Queue == _console)
                        Console.WriteLine(me.Name + ": " + Line.Unescape(line));
                    Send(me, me.Queue, line);
                }
            }
            catch (IOException)
            {
            }
            lock (Members)
                Members.Remove(me);
            client.Close();
            Console.WriteLine(me.Name + " left " + me.Queue);
        }

        /// <summary>
        /// Sends one escaped line to every member of the queue except its sender.
        /// </summary>
        private static void Send(Member from, string queue, string line)
        {
            lock (Members)
            {
                foreach (var m in Members)
                {
                    if (m == from || m.Queue != queue)
                        continue;
                    try
                    {
                        m.Writer.WriteLine(line);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
    }
}
