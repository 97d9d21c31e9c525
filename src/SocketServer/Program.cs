using System;
using System.Net.Sockets;

namespace SocketServer
{
    /// <summary>
    /// Console example of XFBSoketServer: SocketServer.exe &lt;ip&gt; &lt;port&gt;. Each line typed is sent to
    /// every client; an empty line or the end of input closes the server.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            XFBSoketServer server = new XFBSoketServer();
            server._conectedCallback = endPoint => Console.WriteLine("connected: " + endPoint);
            server._recivedCallback = (string data, ref Socket socket) => Console.WriteLine("received: " + data);
            server._disconectedCallback = endPoint => Console.WriteLine("disconnected: " + endPoint);
            server.Start(args[0], int.Parse(args[1]));

            string line;
            while (!string.IsNullOrEmpty(line = Console.ReadLine()))
            {
                server.Send(line);
            }
            server.Close();
        }
    }
}
