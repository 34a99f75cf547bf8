namespace Ixrodor
{
	using System;
	using System.Linq;
	using System.Windows.Forms;

	using Ixrodor.Providers.P2P;

	/// <summary>
	/// One row of the node list per running node; it owns the DataManager and mirrors the
	/// HostingSite counters into nine sub-items.
	/// </summary>
	class ControlData
		: ListViewItem
		, IDisposable
	{
		// Constructors

		public ControlData(ControlForm form, DataManager manager, HostingSite site)
		{
			this.Form = form;
			this.Manager = manager;
			this.Site = site;

			// A new item has only sub-item 0, so the other eight columns are added here before
			// being indexed.
			while (this.SubItems.Count < 9)
				this.SubItems.Add("0");

			this.SubItems[0].Text = this.Manager.Board.Name;
			this.SubItems[1].Text = this.Manager.PeerManager.ListeningPort.ToString();

			this.Manager.OnReceiveMessage					+= new MessageHandler(this.Manager_OnReceive);
			this.Manager.OnHitCache							  += new MessageHandler(this.Manager_OnHitCache);
			this.Manager.PeerManager.OnReceiveMessage	+= new MessageHandler(this.PeerManager_OnReceive);
			this.Manager.PeerManager.OnEstablishedSession	+= new SessionHandler(this.PeerManager_OnConnectedSession);
			this.Manager.PeerManager.OnDisconnectedSession	+= new SessionHandler(this.PeerManager_OnDisconnectedSession);
			this.Manager.PeerManager.OnShutdownSession		+= new SessionHandler(this.PeerManager_OnShutdownSession);
		}

		// Methods

		public void Dispose()
		{
			this.Manager.Dispose();
		}

		/// <summary>
		/// Events arrive on network threads, so the update is posted to the UI thread when needed;
		/// a network thread never waits on the UI thread, which waits on it while a node stops.
		/// The form is asked, as the row is not in the list before it is added or after it is removed.
		/// </summary>
		public void UpdateStatus()
		{
			MethodInvoker					d	= null;
			if (this.Form.InvokeRequired)
				this.Form.BeginInvoke(d ?? (d = delegate
			{
				this.UpdateStatusInternal();
			}));
			else
				this.UpdateStatusInternal();
		}

		private void UpdateStatusInternal()
		{
			this.SubItems[2].Text	= this.Site.RecvMsgCount.ToString();
			this.SubItems[3].Text	= this.Site.RecvCmdCount.ToString();
			this.SubItems[4].Text	= this.Site.CacheHit.ToString();
			// Column 5 is headed accepted and 6 requested, so accepted (passive) goes to 5 and
			// connected (active) to 6.
			this.SubItems[6].Text	= this.Site.SessionConnected.ToString();
			this.SubItems[5].Text	= this.Site.SessionAccepted.ToString();
			this.SubItems[7].Text	= this.Site.SessionShutdown.ToString();
			// Abnormal disconnects are all disconnects minus clean shutdowns, e.g. 10 disconnected
			// with 7 shut down shows 3.
			this.SubItems[8].Text	= (this.Site.SessionDisconnected - this.Site.SessionShutdown).ToString();
		}

		// Events

		private void Manager_OnReceive(Message msg)
		{
			// Only comments (from the board or relayed by a peer) are counted; other types are ignored.
			if (msg.Type != MessageType.Notice && msg.Type != MessageType.Warning)
				return;
			
			System.Threading.Interlocked.Increment(ref this.Site.RecvMsgCount);
			this.UpdateStatus();
		}

		private void PeerManager_OnReceive(Message msg)
		{
			if (msg.Type != MessageType.Warning)
				return;

			System.Threading.Interlocked.Increment(ref this.Site.RecvCmdCount);
			this.UpdateStatus();
		}

		private void Manager_OnHitCache(Message msg)
		{
			System.Threading.Interlocked.Increment(ref this.Site.CacheHit);
			this.UpdateStatus();
		}

		private void PeerManager_OnConnectedSession(ISession session)
		{
			if (session.Passive == false)
			{
				System.Threading.Interlocked.Increment(ref this.Site.SessionConnected);
				this.UpdateStatus();
			}
			else
			{
				System.Threading.Interlocked.Increment(ref this.Site.SessionAccepted);
				this.UpdateStatus();
			}
		}

		private void PeerManager_OnShutdownSession(ISession session)
		{
			System.Threading.Interlocked.Increment(ref this.Site.SessionShutdown);
			this.UpdateStatus();
		}

		private void PeerManager_OnDisconnectedSession(ISession session)
		{
			System.Threading.Interlocked.Increment(ref this.Site.SessionDisconnected);
			// The live session counters are decremented on the same Passive split used when they
			// were incremented.
			if (session.Passive == false)
				System.Threading.Interlocked.Decrement(ref this.Site.SessionConnected);
			else
				System.Threading.Interlocked.Decrement(ref this.Site.SessionAccepted);
			this.UpdateStatus();
			
			// Settings are saved on every disconnect so that the persisted counters survive a
			// crash.
			Program.Settings.Write();
		}

		// Features

		public readonly DataManager Manager;
		public readonly HostingSite Site;

		private readonly ControlForm Form;
	}
}
