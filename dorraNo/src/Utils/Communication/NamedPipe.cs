using System;
using System.IO;
using System.IO.Pipes;

namespace dorraNo.Utils.Communication
{
    /// <summary>
    /// A stream over a named pipe.
    /// </summary>
    public abstract class NamedPipe : Stream
    {
        /// <summary>
        /// Subclasses must set this in their constructors; every member below uses it without a
        /// null check.
        /// </summary>
        protected PipeStream pipe;
        private bool disposed;

        public override bool CanRead { get { return pipe.CanRead; } }
        /// <summary>
        /// Not seekable: Length, Position, Seek and SetLength all throw NotSupportedException.
        /// </summary>
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return pipe.CanWrite; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return pipe.Read(buffer, offset, count);
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return pipe.BeginRead(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// A read still pending when the pipe is disposed ends as the end of the stream.
        /// </summary>
        public override int EndRead(IAsyncResult asyncResult)
        {
            try
            {
                return pipe.EndRead(asyncResult);
            }
            catch (ObjectDisposedException)
            {
                // A pipe disposed other than through this stream is still an error.
                if (!disposed)
                {
                    throw;
                }
                return 0;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            pipe.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            pipe.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set before the pipe is disposed, so a pending read that fails from that disposal
                // ends as end of stream.
                disposed = true;
                pipe.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The client end of a named pipe on this machine, connected on creation.
    /// </summary>
    public class NamedPipeClient : NamedPipe
    {
        public NamedPipeClient(string name)
        {
            // "." is the local machine; Asynchronous lets BeginRead use overlapped I/O.
            NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            // Throws TimeoutException when no server accepts within 5000 ms, so no stream is made.
            client.Connect(5000);
            pipe = client;
        }
    }
}
