// Stand-in for the download server that the updater (003_Update, Form1) calls at
// http://downloads.example/. It serves the files of one folder over HTTP on 127.0.0.1; the updater
// reaches it as its web proxy, so a request line carries the full address and the file served is
// the last part of its path.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DownloadServer
{
    static class Program
    {
        // DownloadServer.exe <port> <folder>
        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, args[1])).Start();
            }
        }

        static void Serve(TcpClient client, string folder)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string target = reader.ReadLine().Split(' ')[1];
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }

                string path = Path.Combine(folder, Path.GetFileName(new Uri(new Uri("http://localhost/"), target).AbsolutePath));
                bool found = File.Exists(path);
                byte[] body = found ? File.ReadAllBytes(path) : new byte[0];
                Console.WriteLine("{0} {1}", target, found ? body.Length + " bytes" : "not found");

                byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                    "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }
    }
}
