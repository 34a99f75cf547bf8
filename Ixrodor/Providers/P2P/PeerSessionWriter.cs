/*
 * Sending half of a peer session. It first writes this node's listening port, then writes each
 * queued transaction as a framed packet in queue order, setting its signal and raising the
 * outgoing-packet event after the flush. On shutdown it sends BYE, closes the send side, and waits
 * briefly for the reader before disconnecting.
 */
using System;
using Asynchrony.Threading.Actors;
using System.Linq;
using System.Net.Sockets;
using System.Web;
using System.IO;
namespace Ixrodor.Providers.P2P {
	class PeerSessionWriter : Consumer<Transaction> {
		static readonly Transaction BYE_TRANSACTION = new Transaction(0) {
			Command = "BYE",
			RequestData = new string[0]
		};
		readonly PeerManager manager;
		readonly PeerSession session;
		readonly TcpClient client;
		readonly NetworkWriter writer;

		public PeerSessionWriter(PeerManager manager, PeerSession session, TcpClient client, NetworkStream stream) {
			this.manager = manager;
			this.session = session;
			this.client = client;
			this.writer = new NetworkWriter(stream);
		}
		protected override string GetThreadName() {
			return "P2P:SEND:" + session;
		}
		protected override bool BeginProcessing() {
			writer.WriteLine(manager.ListeningPort);
			writer.Flush();
			return base.BeginProcessing();
		}
		protected override void ProcessTask(Transaction task) {
			SendPacket(task);
		}
		static readonly char[] CrLfArray = new[] { '\r', '\n' };
		protected override bool ProcessConsumerException(Transaction task, Exception ex) {
			if(ex is SocketException || ex is IOException) {
				Console.WriteLine("P2P WRITER EXCEPTION: {0} ({1})", ex.Message, session);
				session.Disconnect();
				return false;
			}
			return base.ProcessConsumerException(task, ex);
		}
		protected override void ShutdownProcessing() {
			SendPacket(BYE_TRANSACTION);
			client.Client.Shutdown(SocketShutdown.Send);
		}
		protected override void FinishProcessing() {
			// Gives the reader up to 5 seconds to finish before the connection is closed.
			session.WaitForReaderExit(TimeSpan.FromSeconds(5));
			session.Disconnect();
			base.FinishProcessing();
		}
		protected override void ProcessMissedTask(Transaction task) {
			Console.WriteLine("can't send request after shutdown: {0} {1}", task.Command, string.Join(" ", task.RequestData));
			// Releases a SendNotifySync caller instead of leaving it to time out.
			if(task.Signal != null) task.Signal.Set();
		}

		void SendPacket(Transaction task) {
			// ヘッダ文字列の生成
			// 投げる
			writer.WriteLine(task.TransactionId);
			// Frame order is the transaction id, then the value count plus one for the command
			// line, then the command, then one line per value.
			writer.WriteLine(task.RequestData.Length + 1);
			writer.WriteLine(task.Command);
			if(session.ProtocolVersion < Protocol.VersionToEncodeContents) {
				foreach(var value in task.RequestData) {
					writer.WriteLine(value);
				}
			} else {
				foreach(var value in task.RequestData) {
					if(value == null) writer.WriteLine();
					else {
						var encoded = HttpUtility.HtmlEncode(value);
						var realcrlf = encoded.IndexOfAny(CrLfArray);
						// HtmlEncode turns a literal "<br>" into "&lt;br&gt;", so only real breaks
						// become "<br>". CRLF is replaced first so it yields one "<br>" and not
						// two; for example, "a\r\nb" becomes "a<br>b".
						if(realcrlf >= 0) {
							encoded = encoded.Replace("\r\n", "<br>");
							encoded = encoded.Replace("\r", "<br>");
							encoded = encoded.Replace("\n", "<br>");
						}
						writer.WriteLine(encoded);
					}
				}
			}
			writer.Flush();
			if(task.Signal != null)
				task.Signal.Set();
			manager.FirePacketOutgoing(session, task.TransactionId, task.Command, task.RequestData);
		}
	}
}
