using System;
using System.Collections.Generic;
using System.Text;
using ICATCHERWEBSERVERLib;

namespace dorraNo.Console.Playback.Server
{
    class SessionServer
    {
		/// <summary>
		/// The same boundary is announced in the StartStream header and written before every frame,
		/// so both must use this constant.
		/// </summary>
		private const string MJPEGBoundary = "54693cfb-2849-4ce3-8be0-f4592bde8755";
		private StubServer stub;
		
        /// <summary>
        /// Create a new SessionServer and initialise it.
        /// </summary>
        public SessionServer()
        {
            stub = new StubServerClass();
            stub.Initialise();
        }

        /// <summary>
        /// Attach to a listening socket.
        /// </summary>
        /// <param name="data">The hello packet received.</param>
        /// <returns>The ID of the socket.</returns>
        public int AttachSocket(byte[] data)
        {
            object dataObj = data;
            // The packet is passed by reference as a COM variant; only the returned socket ID is
            // used afterwards.
            return stub.Attach(ref dataObj);
        }

        /// <summary>
        /// Send a reply to a command asynchronously.
        /// </summary>
        /// <param name="socketID">The ID of the connection.</param>
        /// <param name="data">The data to send as the body.</param>
        /// <param name="contentType">The MIME content type of the data.</param>
        public void SendSocketReply(int socketID, byte[] data, string contentType)
        {
            // Content-Length counts only the body bytes; the status line and blank line are added
            // by the overload below.
            string header = "Content-Type: " + contentType + "\r\n" +
                "Content-Length: " + data.Length + "\r\n";

            SendSocketReply(socketID, header, data, 200);
        }

        /// <summary>
        /// Send a reply to a command asynchronously.
        /// </summary>
        /// <param name="socketID">The ID of the connection.</param>
        /// <param name="headers">The headers to send with the command reply.</param>
        /// <param name="data">The data to send as the body.</param>
        public void SendSocketReply(int socketID, string headers, byte[] data)
        {
            SendSocketReply(socketID, headers, data, 200);
        }

        /// <summary>
        /// Send a reply to a command asynchronously with a specific return code.
        /// </summary>
        /// <param name="socketID">The ID of the connection.</param>
        /// <param name="headers">The headers to send with the command reply.</param>
        /// <param name="data">The data to send as the body.</param>
        /// <param name="code">The return code to send.</param>
        public void SendSocketReply(int socketID, string headers, byte[] data, int code)
        {
            // Each header passed in must already end in CRLF; the extra CRLF here ends the header
            // block. An empty header string gives the status line followed directly by the blank
            // line.
            string header = "HTTP/1.1 " + code + (code == 200 ? " OK" : " Internal Server Error") + "\r\n" + headers + "\r\n";
            byte[] headerData = new ASCIIEncoding().GetBytes(header);

            // Header and body go in one buffer and one send call. For example, a 40-byte header
            // and a 5-byte body give 45 bytes, with the body starting at offset 40.
            byte[] replyData = new byte[data.Length + headerData.Length];
            headerData.CopyTo(replyData, 0);
            data.CopyTo(replyData, headerData.Length);

            object dataObj = replyData;
            stub.SendByteData(socketID, 0, ref dataObj);
        }

        /// <summary>
        /// Send an internal server error.
        /// </summary>
        /// <param name="socketID">The socket to send the error to.</param>
        public void SendSocketError(int socketID)
        {
            SendSocketReply(socketID, string.Empty,
                Encoding.ASCII.GetBytes("Internal server error"), 500);
        }

        /// <summary>
        /// Start an MJPEG stream on a connection.
        /// </summary>
        /// <param name="socketID">The ID of the connection to stream to.</param>
        public void StartStream(int socketID)
        {
            // There is no Content-Length, because the stream has no fixed end. Each frame sent
            // later by SendStreamReply is one part of the multipart reply.
            string header = "HTTP/1.0 200 OK\r\n" +
                "Server: Console OOP playback server\r\n" +
                "Date: " + DateTime.Now.ToString("R") + "\r\n" +
                "Content-Type: multipart/x-mixed-replace;boundary=\"" +
				MJPEGBoundary + "\"\r\n\r\n";
            byte[] headerData = new ASCIIEncoding().GetBytes(header);

            object dataObj = headerData;
            stub.SendByteData(socketID, 1, ref dataObj);
        }

        /// <summary>
        /// Determine whether a socket is valid or not.
        /// </summary>
        /// <param name="socketID">The socket to test.</param>
        /// <returns>True if the socket connected, false otherwise.</returns>
        public bool SocketValid(int socketID)
        {
            try
            {
                // Only whether this call throws matters. An ArgumentException is read as an
                // unknown socket; other exceptions reach the caller.
                stub.get_BufferEmpty(socketID);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Check if the send buffer is empty for a socket.
        /// </summary>
        /// <param name="socketID">The socket to check.</param>
        /// <returns>Whether the send buffer is empty or not.</returns>
        public bool BufferEmpty(int socketID)
        {
            return (stub.get_BufferEmpty(socketID) != 0);
        }

        /// <summary>
        /// Send a single image in a multi-image stream.
        /// </summary>
        /// <param name="socketID">The socket to send the data on.</param>
        /// <param name="headers">The headers to send before the image data.</param>
        /// <param name="data">The image data.</param>
        public void SendStreamReply(int socketID, string headers, byte[] data)
        {
            string header = "--" + MJPEGBoundary + "\r\n" + headers + "\r\n";
            byte[] headerData =  new ASCIIEncoding().GetBytes(header);

            // Two extra bytes hold the CRLF that ends the image before the next boundary. For
            // example, a 30-byte header and a 1000-byte image give 1032 bytes, with the CRLF at
            // offset 1030.
            byte[] replyData = new byte[data.Length + headerData.Length + 2];
            headerData.CopyTo(replyData, 0);
            data.CopyTo(replyData, headerData.Length);
            new ASCIIEncoding().GetBytes("\r\n").CopyTo(replyData, data.Length + headerData.Length);

            object dataObj = replyData;
            stub.SendByteData(socketID, 1, ref dataObj);
        }
    }
}
