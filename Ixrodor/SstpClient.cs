using System;
using System.Net.Sockets;
using System.IO;
using System.Text;

namespace Ixrodor
{
    public class SstpClient : DisposableImpl
    {
        #region DisposableImpl の実装
		/// <summary>
		/// Closes the socket only if it is still connected.
		/// </summary>
		protected override void DisposeImpl()
		{
            if (client.Connected) { client.Close(); }
		}
		#endregion

        /// <summary>
        /// Pending text. Send stores it before the connection may be ready, so ConnectCallback can
        /// send it later. SendMessage clears it after writing.
        /// </summary>
        private string Message;
        private readonly TcpClient client = new TcpClient();

        public SstpClient() { }

        public bool Connected { get { return client.Connected; } }

        public void Connect(string hostname, int port)
        {
            // Returns at once; ConnectCallback runs when the attempt finishes.
            client.BeginConnect(hostname, port, ConnectCallback, null);
        }
        public void Connect()
        {
            Connect("localhost", 9801);
        }

        private void ConnectCallback(IAsyncResult result)
        {
            // Connect and send errors in the callback are swallowed, so Connected is the caller's
            // only sign of failure.
            try
            {
                client.EndConnect(result);
                if (client.Connected) { SendMessage(); }
            }
            catch { }
        }

        public void Send(string message)
        {
            Message = message;
            if (client.Connected) { SendMessage(); }
        }

        private void SendMessage()
        {
            var stream = client.GetStream();
            // The request is written as Shift_JIS, matching the Charset header, and the reply is
            // read as ASCII.
            StreamWriter w = new StreamWriter(stream, Encoding.GetEncoding("shift_jis"));
            StreamReader r = new StreamReader(stream, Encoding.ASCII);

            w.NewLine = "\r\n";
            w.WriteLine("SEND SSTP/1.1");
            w.WriteLine("Sender: Nicort");
            w.WriteLine("Script: \\h\\s0{0}\\e", Message);
            w.WriteLine("Option: nodescript,notranslate");
            w.WriteLine("Charset: Shift_JIS");
            // The blank line ends the header block, and Flush pushes the request out before
            // reading.
            w.WriteLine();
            w.Flush();

            Message = null;

            string response;
            // Prints reply lines until the peer closes the stream, blocking the calling thread
            // meanwhile.
            while ((response = r.ReadLine()) != null)
            {
                Console.WriteLine(response);
            }
        }
    }
}
