// Stand-in for the P2P lobby ("official server", Utility.LobbyUri + p2p.php): it keeps the nodes that
// register, introduces them to others of the same category and tells a caller its address as seen.
// Every answer is wrapped in <nicort:response> as QueryOfficialServer unwraps it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixrodor.Stubs
{
	static partial class StubServer
	{
		/// <summary>category -> "address,port" -> last registration (local time)</summary>
		static readonly Dictionary<string, Dictionary<string, DateTime>> nodes = new Dictionary<string, Dictionary<string, DateTime>>();

		static void Lobby(Request req)
		{
			var form = req.Form(Encoding.UTF8);
			var category = form["category"] ?? "";
			var address = req.Remote.Address.ToString();
			string answer;
			lock (nodes)
			{
				switch (form["command"])
				{
				case "register":
					int port;
					if (!int.TryParse(form["port"], out port))
						goto default;
					if (!nodes.ContainsKey(category))
						nodes[category] = new Dictionary<string, DateTime>();
					nodes[category][address + "," + port] = DateTime.Now;
					answer = address;
					break;
				case "introduce":
					Dictionary<string, DateTime> list;
					answer = nodes.TryGetValue(category, out list)
						? string.Join(";", list.Select(n => n.Key + "," + n.Value.ToString("yyyy/MM/dd HH:mm:ss")))
						: "";
					break;
				case "showaddress":
					answer = address;
					break;
				default:
					req.Send(400, "text/plain", Encoding.ASCII.GetBytes("unknown command"));
					return;
				}
			}
			req.Send(200, "text/html; charset=utf-8", "<nicort:response>" + answer + "</nicort:response>", Encoding.UTF8);
		}
	}
}
