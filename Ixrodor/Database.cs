/*
 * Optional SQLite event log kept in hosting.db. When logging is off, the constructor, Setup and
 * disposal return at once and no connection is opened. Otherwise the constructor creates the
 * schema for a new file and records a start row with the program version. Setup hooks each node's
 * session events to record connects and disconnects under a hashed remote address, and disposal
 * records an exit row and closes the connection.
 */
namespace Ixrodor
{
	using System;
	using System.Text;
	using System.Net;
	using System.Net.Sockets;
	using System.IO;
	using System.Security.Cryptography;

	using Ixrodor.Providers.P2P;

	class Database
		: DisposableImpl
	{
		// Constructors

		public Database(bool enabled)
		{
			this.disabled	= !enabled;
			
			if (this.disabled)
				return;
			
			// Checked before Open, which creates a missing file, so the schema is built only for a
			// fresh database.
			var already_exists = File.Exists("hosting.db");

			this.conn = new System.Data.SQLite.SQLiteConnection(
										"Data Source=hosting.db");
			this.conn.Open();

			if (already_exists == false)
			{
		    using (var cmd = this.conn.CreateCommand())
	      {
		      // Date defaults to CURRENT_TIMESTAMP, which SQLite gives in UTC, so inserts leave it
		      // out.
		      cmd.CommandText = "CREATE TABLE IF NOT EXISTS ProgramEvent (Date TIMESTAMP DEFAULT CURRENT_TIMESTAMP, ProgMajVer INTEGER, ProgMinVer INTEGER, ProgBldVer INTEGER, ProgRevVer INTEGER, Message TEXT)";
	        cmd.ExecuteNonQuery();
		      cmd.CommandText = "CREATE TABLE IF NOT EXISTS ConnectEvent (Date TIMESTAMP DEFAULT CURRENT_TIMESTAMP, RemoteHost TEXT, Passive BOOLEAN, ProtMajVer INTEGER, ProtMinVer INTEGER, ProgMajVer INTEGER, ProgMinVer INTEGER, ProgBldVer INTEGER, ProgRevVer INTEGER)";
      	cmd.ExecuteNonQuery();
		      cmd.CommandText = "CREATE TABLE IF NOT EXISTS DisconnectEvent (Date TIMESTAMP DEFAULT CURRENT_TIMESTAMP, RemoteHost TEXT)";
      	cmd.ExecuteNonQuery();
		      cmd.CommandText = "CREATE TABLE IF NOT EXISTS CommunicateEvent (Date TIMESTAMP DEFAULT CURRENT_TIMESTAMP, RemoteHost TEXT, Command TEXT, Data BLOB)";
      	cmd.ExecuteNonQuery();
		      // The indexes lack IF NOT EXISTS and rely on this block running only for a new file,
		      // where they cannot already exist.
		      cmd.CommandText = "CREATE INDEX ProgramEventDateIndex ON ProgramEvent (Date)";
      	cmd.ExecuteNonQuery();
		      cmd.CommandText = "CREATE INDEX ConnectEventDateIndex ON ConnectEvent (Date)";
      	cmd.ExecuteNonQuery();
		      cmd.CommandText = "CREATE INDEX DisconnectEventDateIndex ON DisconnectEvent (Date)";
      	cmd.ExecuteNonQuery();
		      cmd.CommandText = "CREATE INDEX CommunicateEventDateIndex ON CommunicateEvent (Date)";
      	cmd.ExecuteNonQuery();
		    }
			}

      using (var cmd = this.conn.CreateCommand())
      {
	      // Typed parameters are declared first and then given values. The four version parts come
	      // from this program's own version.
	      cmd.CommandText = "INSERT INTO ProgramEvent (ProgMajVer,ProgMinVer,ProgBldVer,ProgRevVer,Message) VALUES (@pgmaj,@pgmin,@pgbld,@pgrev,@msg)";
	      cmd.Parameters.Add("@pgmaj",System.Data.DbType.Int32);
	      cmd.Parameters.Add("@pgmin",System.Data.DbType.Int32);
	      cmd.Parameters.Add("@pgbld",System.Data.DbType.Int32);
	      cmd.Parameters.Add("@pgrev",System.Data.DbType.Int32);
	      cmd.Parameters.Add("@msg",System.Data.DbType.String);
	      cmd.Parameters["@pgmaj"].Value	= Utility.ProgramVersion.Major;
	      cmd.Parameters["@pgmin"].Value	= Utility.ProgramVersion.Minor;
	      cmd.Parameters["@pgbld"].Value	= Utility.ProgramVersion.Build;
	      cmd.Parameters["@pgrev"].Value	= Utility.ProgramVersion.Revision;
	      cmd.Parameters["@msg"].Value		= "start";
	      cmd.ExecuteNonQuery();
      }

		}

		// Overrides

		protected override void DisposeImpl()
		{
			if (this.disabled)
				return;
			
			using (var cmd = this.conn.CreateCommand())
			{
        // Only Message is given, so the version columns stay NULL for the exit row.
        cmd.CommandText = "INSERT INTO ProgramEvent (Message) VALUES (@msg)";
	      cmd.Parameters.Add("@msg",System.Data.DbType.String);
				cmd.Parameters["@msg"].Value = "exit";
				cmd.ExecuteNonQuery();
      }
      
      // A failure to close is ignored during disposal.
      try
      {
				this.conn.Close();
			}
			catch
			{
			}
		}

		// Methods

		public void Setup(DataManager manager)
		{
			// Each call adds one handler pair to that node's peer manager. AddItem calls it once
			// per started node.
			if (this.disabled)
				return;
			
			manager.PeerManager.OnEstablishedSession
											+= new SessionHandler(this.PeerManager_OnEstablishedSession);
			manager.PeerManager.OnDisconnectedSession
											+= new SessionHandler(this.PeerManager_OnDisconnectedSession);
		}
    
		// Privates

		private readonly System.Data.SQLite.SQLiteConnection	conn;
		/// <summary>
		/// Starts true and is set by the constructor; conn stays null when disabled.
		/// </summary>
		private readonly bool																	disabled	= true;

		/// <summary>
		/// The address text is hashed so the raw address is never stored. SHA-1 gives 20 bytes,
		/// which BitConverter.ToString writes as 40 hex digits joined by 19 dashes, a 59-character
		/// string.
		/// </summary>
		private string GetHostHash(ISession session)
		{
			var endpoint = session.RemoteEndPoint.Address.ToString();
			return BitConverter.ToString(sha.ComputeHash(Encoding.
												ASCII.GetBytes(endpoint)));
		}

		#region Events
		
		private void PeerManager_OnEstablishedSession(ISession session)
		{
			if (session.RemoteEndPoint.Address.Equals(IPAddress.Loopback))
				return;

			var host = this.GetHostHash(session);
      using (var cmd = this.conn.CreateCommand())
      {
	      // Passive is stored as the session reports it. ControlData counts a passive session as
	      // accepted rather than connected.
	      cmd.CommandText = "INSERT INTO ConnectEvent (RemoteHost,Passive,ProtMajVer,ProtMinVer,ProgMajVer,ProgMinVer,ProgBldVer,ProgRevVer) VALUES (@host,@pasv,@ptmaj,@ptmin,@pgmaj,@pgmin,@pgbld,@pgrev)";
	      cmd.Parameters.Add("@host",System.Data.DbType.String);
        cmd.Parameters.Add("@pasv", System.Data.DbType.Boolean);
	      cmd.Parameters.Add("@ptmaj",System.Data.DbType.Int32);
	      cmd.Parameters.Add("@ptmin",System.Data.DbType.Int32);
	      cmd.Parameters.Add("@pgmaj",System.Data.DbType.Int32);
	      cmd.Parameters.Add("@pgmin",System.Data.DbType.Int32);
	      cmd.Parameters.Add("@pgbld",System.Data.DbType.Int32);
	      cmd.Parameters.Add("@pgrev",System.Data.DbType.Int32);
	      cmd.Parameters["@host"].Value	= host;
	      cmd.Parameters["@pasv"].Value	= session.Passive;
	      cmd.Parameters["@ptmaj"].Value= session.ProtocolVersion.Major;
	      cmd.Parameters["@ptmin"].Value= session.ProtocolVersion.Minor;
	      cmd.Parameters["@pgmaj"].Value= session.ProgramVersion.Major;
	      cmd.Parameters["@pgmin"].Value= session.ProgramVersion.Minor;
	      cmd.Parameters["@pgbld"].Value= session.ProgramVersion.Build;
	      cmd.Parameters["@pgrev"].Value= session.ProgramVersion.Revision;
	      cmd.ExecuteNonQuery();
      }
		}

		/// <summary>
		/// Unlike the connect row, only the hashed host is recorded, and the same loopback rule
		/// applies.
		/// </summary>
		private void PeerManager_OnDisconnectedSession(ISession session)
		{
			if (session.RemoteEndPoint.Address.Equals(IPAddress.Loopback))
				return;

			var host = this.GetHostHash(session);
      using (var cmd = this.conn.CreateCommand())
      {
	      cmd.CommandText = "INSERT INTO DisconnectEvent (RemoteHost) VALUES (@host)";
	      cmd.Parameters.Add("@host",System.Data.DbType.String);
	      cmd.Parameters["@host"].Value	= host;
	      cmd.ExecuteNonQuery();
      }
		}
		#endregion
		
		/// <summary>
		/// One SHA1 instance is shared by every Database object and every call.
		/// </summary>
		private static System.Security.Cryptography.SHA1 sha
				= System.Security.Cryptography.SHA1.Create();
	}
}
