using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace dorraNo.StreamReceiver
{
    internal abstract class MultipartMimeReceiver : StreamReceiver
    {
        private byte[] buffer = new byte[0];
        private byte[] lineSeparator = new byte[0];
        private byte[] lineSeparatorDouble = new byte[0];
        private long bufferStart;
        private long bufferEnd;

        /// <summary>
        /// Processes a single part that has been extracted from the stream.
        /// </summary>
        /// <param name="headers">The headers of the part.</param>
        /// <param name="content">The content of the part.</param>
        protected abstract void ProcessPart(string headers, byte[] content);

        /// <summary>
        /// Main entry point for sub-classes to call. Processes new network data, outputting
        /// parts to ProcessPart.
        /// </summary>
        protected override void ProcessData(byte[] newData)
        {
            lock (buffer)
            {
                // Add the received data to the buffer.
                long newEnd = bufferEnd + newData.Length;
                if (newEnd > buffer.Length)
                {
                    // Need more capacity in the buffer.
                    Array.Resize(ref buffer, (int)newEnd * 2);
                }

                // Add the new data to the buffer.
                newData.CopyTo(buffer, bufferEnd);
                bufferEnd = newEnd;

                // Attempt to find a line separator if one hasn't been determined.
                if (lineSeparator.Length == 0)
                {
                    long idxLineLfOnly = FindSequence(buffer, bufferStart, bufferEnd - bufferStart, new byte[] { 10 });
                    long idxLineCrLf = FindSequence(buffer, bufferStart, bufferEnd - bufferStart, new byte[] { 13, 10 });

                    if (idxLineLfOnly != -1)
                    {
                        if (idxLineCrLf == -1 || idxLineLfOnly < idxLineCrLf)
                        {
                            // Found a LF-only separator, so deal with that.
                            lineSeparator = new byte[] { 10 };
                            lineSeparatorDouble = new byte[] { 10, 10 };
                        }
                        else
                        {
                            // Found a CRLF separator...
                            lineSeparator = new byte[] { 13, 10 };
                            lineSeparatorDouble = new byte[] { 13, 10, 13, 10 };
                        }
                    }
                }

                if (lineSeparator.Length > 0)
                {
                    bool finished;

                    do
                    {
                        finished = true;

                        // Skip any line separators at the start of the buffer.
                        long idx = FindSequence(buffer, bufferStart, bufferEnd - bufferStart, lineSeparator);
                        while(idx == bufferStart)
                        {
                            bufferStart += lineSeparator.Length;
                            idx = FindSequence(buffer, bufferStart, bufferEnd - bufferStart, lineSeparator);
                        }

                        // Find the header and content blocks.
                        long idxHeaders = FindSequence(buffer, bufferStart, bufferEnd - bufferStart, lineSeparatorDouble);
                        if (idxHeaders >= bufferStart)
                        {
                            long lengthHeaders = idxHeaders - bufferStart;
                            string headers = Encoding.ASCII.GetString(buffer, (int)bufferStart, (int)lengthHeaders);

                            // Find the content-length among the headers.
                            long length = -1;
                            foreach (KeyValuePair<string, string> header in splitHeaders(headers))
                            {
                                if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                                {
                                    length = int.Parse(header.Value);
                                    break;
                                }
                            }

                            // If the content length is not available, we need to do... something.
                            if (length < 0)
                            {
                                throw new Exception("Invalid content length: " + length);
                            }

                            // Do we have the entirety of the content?
                            long startOfContent = bufferStart + lengthHeaders + lineSeparatorDouble.Length;
                            if (startOfContent + length <= bufferEnd)
                            {
                                byte[] content = new byte[length];
                                Array.Copy(buffer, startOfContent, content, 0, length);

                                // Process the part.
                                ProcessPart(headers, content);

                                // Move the buffer start.
                                bufferStart = startOfContent + length;
                                finished = false;
                            }
                        }
                    } while (!finished);
                }

                if (bufferStart > 0)
                {
                    Array.Copy(buffer, bufferStart, buffer, 0, buffer.Length - bufferStart);
                    bufferEnd -= bufferStart;
                    bufferStart = 0;
                }
            }
        }

        private long FindSequence(byte[] data, int start, byte[] sequence)
        {
            return FindSequence(data, start, 0, sequence);
        }

        private long FindSequence(byte[] data, long start, long dataLength, byte[] sequence)
        {
            for (long index = Array.IndexOf(data, sequence[0], (int)start); index >= 0 && (index + sequence.Length <= start + dataLength); index = Array.IndexOf(data, sequence[0], (int)index + 1))
            {
                bool ok = true;
                for (long subIdx = 1; subIdx < sequence.Length; ++subIdx)
                {
                    if (data[index + subIdx] != sequence[subIdx])
                    {
                        ok = false;
                        break;
                    }
                }

                if ((dataLength > 0) && (index > start + dataLength))
                {
                    return -1;
                }

                if (ok)
                {
                    return index;
                }
            }

            return -1;
        }

        private IEnumerable<KeyValuePair<string, string>> splitHeaders(string headers)
        {
            String[] lines = headers.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach(string line in lines)
            {
                if (line != String.Empty)
                {
                    // Find the separator.
                    int sepIdx = line.IndexOf(": ");

                    // Was a separator found, though?
                    if (sepIdx == -1)
                    {
                        // This is unusual... but let's just go with it anyway.
                        yield return new KeyValuePair<string, string>(line, string.Empty);
                    }
                    else
                    {
                        yield return new KeyValuePair<string, string>(line.Substring(0, sepIdx), line.Substring(sepIdx + 2));
                    }
                }
            }
        }
    }
}
