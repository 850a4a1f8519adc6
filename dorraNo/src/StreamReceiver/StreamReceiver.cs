/*
 * Reads an HTTP response body in a loop of asynchronous reads and hands each chunk to a subclass
 * through ProcessData. A zero-length read reports StreamClosed and any exception reports
 * StreamError, and both close the response by default.
 */
using System;
using System.Net;
using System.IO;

namespace dorraNo.StreamReceiver
{
	internal abstract class StreamReceiver : IDisposable
	{
		protected HttpWebRequest request;
		protected HttpWebResponse response;
		protected Stream infoStream;

		/// <summary>
		/// Read once in ConnectStream, so a subclass must change it before connecting.
		/// </summary>
		protected int bufferSize = 512 * 1024; // 512KB
		protected byte[] receiveBuffer;

		protected StreamReceiver() { }

		protected StreamReceiver(Uri streamUri)
		{
			ConnectStream(streamUri);
		}

		protected virtual void ConnectStream(Uri streamUri)
		{
			request = (HttpWebRequest)WebRequest.Create(streamUri);

			if (streamUri.UserInfo != string.Empty)
			{
				string[] authParts = streamUri.UserInfo.Split(':');
				request.Credentials = new NetworkCredential(Uri.UnescapeDataString(authParts[0]), Uri.UnescapeDataString(authParts[1]));
				request.PreAuthenticate = true;
			}

			// The response is fetched synchronously; only the body is read asynchronously.
			response = (HttpWebResponse)request.GetResponse();

			infoStream = response.GetResponseStream();

			receiveBuffer = new byte[bufferSize];
			infoStream.BeginRead(receiveBuffer, 0, receiveBuffer.Length, streamCallback, null);
		}

		private void streamCallback(IAsyncResult ar)
		{
			try
			{
				int count;

				count = infoStream.EndRead(ar);

				if (count == 0)
				{
					StreamClosed();
					return;
				}

				// process the response
				byte[] newData = new byte[count];
				Array.Copy(receiveBuffer, 0, newData, 0, count);
				ProcessData(newData);

				infoStream.BeginRead(receiveBuffer, 0, receiveBuffer.Length, streamCallback, null);
			}
			catch (Exception ex)
			{
				StreamError(ex);
			}
		}

		protected abstract void ProcessData(byte[] newData);

		protected virtual void StreamClosed()
		{
			CloseStream();
		}

		protected virtual void StreamError(Exception ex)
		{
			CloseStream();
		}

		protected virtual void CloseStream()
		{
			if (infoStream != null)
				infoStream.Close();
			if (response != null)
				response.Close();
		}

		#region Dispose
		public virtual void Dispose()
		{
			CloseStream();
		}

		~StreamReceiver()
		{
			// Closing the stream from the finalizer covers receivers that are never disposed.
			Dispose();
		}
		#endregion

	}
}
