/*
 * Receiving half of a peer session. It first reads the peer's listening port, then repeatedly
 * reads one framed packet, raises the incoming-packet event and passes the resulting transaction
 * to the manager's Respond. Socket, IO and disposal errors disconnect the whole session.
 */
using System;
using Asynchrony.Threading.Actors;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Web;
namespace Ixrodor.Providers.P2P {
	class PeerSessionReader : Producer<Transaction> {
		readonly PeerManager manager;
		readonly PeerSession session;
		readonly TcpClient client;
		readonly NetworkReader reader;

		public PeerSessionReader(PeerManager manager, PeerSession session, TcpClient client, NetworkStream stream) {
			this.manager = manager;
			this.session = session;
			this.client = client;
			this.reader = new NetworkReader(stream);
		}
		protected override string GetThreadName() {
			return "P2P:RECV:" + session;
		}
		protected override bool BeginProcessing() {
			base.BeginProcessing();
			var line = reader.ReadLine();
			if(line == null) {
				manager.FireHandshakeFailed(session.RemoteEndPoint, HandshakePhase.Engage, null);
				return false;
			}
			// The first line is the peer's listening port, matching what
			// PeerSessionWriter.BeginProcessing sends.
			if(!int.TryParse(line, out session.ListeningPort)) {
				manager.FireHandshakeFailed(session.RemoteEndPoint, HandshakePhase.Engage, "データの形式が正しくありません。");
				return false;
			}
			manager.FireHandshakeCompleted(session.RemoteEndPoint, session.ProtocolVersion, session.ProgramVersion);
			return true;
		}
		protected override Transaction RetrievePacket() {
			// Polls one millisecond at a time so a shutdown request is noticed while idle; on
			// shutdown the receive side of the socket is closed and the reader stops.
			do {
				if(ShutdownRequested) {
					client.Client.Shutdown(SocketShutdown.Receive);
					base.ConfirmShutdown();
					return null;
				}
			} while(!client.Client.Poll(1 * 1000, SelectMode.SelectRead));
			// Waiting for the first header line has no timeout, since a peer may stay silent; each
			// later read of the packet must finish within 3 seconds.
			client.ReceiveTimeout = 0;// ブロッキングモードにする
			var datatag = reader.ReadLine();
			if(datatag == null) {
				session.Disconnect();
				return null;
			};
			client.ReceiveTimeout = 3 * 1000;
			var tid = int.Parse(datatag);
			// The count includes the command line. With 3, the command is followed by 2 value
			// lines, and any count below 1 is rejected.
			var totalcount = int.Parse(reader.ReadLine());
			if(totalcount < 1) throw new IOException("Invalid line count in packet header");
			var linecount = totalcount - 1;
			var command = reader.ReadLine();
			var valueList = new List<string>();
			if(session.ProtocolVersion < Protocol.VersionToEncodeContents) {
				for(int i = 0; i < linecount; i++) {
					var line = reader.ReadLine();
					if(line == null) throw new IOException("Connection closed while reading packet");
					valueList.Add(line);
				}
			} else {
				for(int i = 0; i < linecount; i++) {
					var line = reader.ReadLine();
					if(line == null) throw new IOException("Connection closed while reading packet");
					// From VersionToEncodeContents, values arrive HTML-encoded with line breaks
					// written as "<br>", which reverses PeerSessionWriter's encoding.
					line = line.Replace("<br>", Environment.NewLine);
					valueList.Add(HttpUtility.HtmlDecode(line));
				}
			}
			var values = valueList.ToArray();
			manager.FirePacketIncoming(session, tid, command, values);

			return new Transaction(tid) { Command = command, RequestData = values };
		}
		protected override bool ProcessProducerException(Exception ex) {
			if(ex is ObjectDisposedException || ex is SocketException || ex is IOException) {
				Console.WriteLine("P2P READER EXCEPTION: {0} ({1})", ex.Message, session);
				session.Disconnect();
				return false;
			}
			return base.ProcessProducerException(ex);
		}
		protected override void DispatchPacket(Transaction packet) {
			manager.Respond(session, packet);
		}
		protected override void RequestShutdown() {
		}
	}
}
