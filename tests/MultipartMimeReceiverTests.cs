using System;
using System.Collections.Generic;
using System.Text;
using dorraNo.StreamReceiver;
using Xunit;

namespace dorraNo.Tests
{
    public class MultipartMimeReceiverTests
    {
        /// <summary>
        /// ProcessPart receives the boundary and header lines without the blank line, plus exactly
        /// Content-Length bytes of content.
        /// </summary>
        private sealed class Parts : MultipartMimeReceiver
        {
            public readonly List<string> Received = new List<string>();

            public void Feed(string data)
            {
                ProcessData(Encoding.ASCII.GetBytes(data));
            }

            protected override void ProcessPart(string headers, byte[] content)
            {
                Received.Add(headers + "|" + Encoding.ASCII.GetString(content));
            }
        }

        [Fact]
        public void PartsSplitAcrossReadsAreJoined()
        {
            Parts parts = new Parts();
            // Nothing is given out until all 3 content bytes have arrived. A header name split
            // across feeds is still parsed.
            parts.Feed("--b\r\nContent-Length: 3\r\n\r\nab");
            Assert.Empty(parts.Received);
            parts.Feed("c\r\n--b\r\nContent-Len");
            parts.Feed("gth: 2\r\n\r\nxy\r\n");
            Assert.Equal(new[] { "--b\r\nContent-Length: 3|abc", "--b\r\nContent-Length: 2|xy" }, parts.Received);
        }

        [Fact]
        public void APartIsGivenOutOnceItsContentIsInWhateverItsLengthHeadersCase()
        {
            Parts parts = new Parts();
            // The Content-Length header name is matched regardless of case.
            parts.Feed("--b\r\ncontent-length: 3\r\n\r\nabc");
            Assert.Equal(new[] { "--b\r\ncontent-length: 3|abc" }, parts.Received);
        }

        [Fact]
        public void LineFeedOnlySeparatorsAreFollowed()
        {
            Parts parts = new Parts();
            // LF-only separators work, and a zero-length part is given out with empty content.
            parts.Feed("--b\nX-FrameType: Image\nContent-Length: 2\n\nhi\n--b\nContent-Length: 0\n\n\n");
            Assert.Equal(new[] { "--b\nX-FrameType: Image\nContent-Length: 2|hi", "--b\nContent-Length: 0|" }, parts.Received);
        }

        [Fact]
        public void APartWithoutContentLengthIsAnError()
        {
            Exception error = Assert.Throws<Exception>(() => new Parts().Feed("--b\r\nContent-Type: image/jpeg\r\n\r\nxyz\r\n"));
            // A missing length is reported as -1.
            Assert.Equal("Invalid content length: -1", error.Message);
        }
    }
}
