// Stand-in for the console web server's StubServer COM object, through which the playback server
// answers HTTP connections that the console hands over to it. Here a handed-over connection is a
// loopback TCP port the console listens on and relays to its HTTP client: the packet data given
// to Attach names that port in ASCII.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using ICATCHERWEBSERVERLib;

namespace Stubs.PlaybackServerLauncher
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class StubServerStandIn : IStubServer
    {
        private readonly Dictionary<int, Socket> sockets = new Dictionary<int, Socket>();
        private int lastSocket;

        public void Initialise()
        {
        }

        /// <summary>
        /// Connects to the loopback port the packet names and returns the connection's ID.
        /// </summary>
        public int Attach(ref object pTransfer)
        {
            int port = int.Parse(Encoding.ASCII.GetString((byte[])pTransfer));
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(new IPEndPoint(IPAddress.Loopback, port));
            lock (sockets)
            {
                sockets.Add(++lastSocket, socket);
                return lastSocket;
            }
        }

        /// <summary>
        /// Sends the bytes on the connection: DataType 0 is a whole reply, after which the
        /// connection is closed; 1 is a part of a stream. A connection that fails is dropped.
        /// </summary>
        public void SendByteData(int Socket, int DataType, ref object pByte)
        {
            Socket socket = Find(Socket);
            try
            {
                socket.Send((byte[])pByte);
            }
            catch (SocketException)
            {
                DataType = 0;
            }
            if (DataType == 0)
            {
                lock (sockets)
                {
                    sockets.Remove(Socket);
                }
                socket.Close();
            }
        }

        /// <summary>
        /// Sends complete synchronously, so a connection still held has an empty buffer.
        /// </summary>
        public int get_BufferEmpty(int Socket)
        {
            Find(Socket);
            return 1;
        }

        private Socket Find(int id)
        {
            lock (sockets)
            {
                Socket socket;
                if (!sockets.TryGetValue(id, out socket))
                {
                    throw new ArgumentException("Unknown socket " + id, "Socket");
                }
                return socket;
            }
        }
    }
}
