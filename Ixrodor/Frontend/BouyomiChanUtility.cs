/*
 * Speaks non-blank lines, joined by spaces, through a BouyomiChan client, creating it if null and
 * handing it back by ref, and returns any send exception instead of throwing.
 */
using System;
using System.Linq;
using System.Text;

namespace Ixrodor.Frontend
{
	public static class BouyomiChanUtility
	{
		public static Exception Speak(ref FNF.Utility.BouyomiChanClient client, string[] body)
		{
			if (client == null)
				client = new FNF.Utility.BouyomiChanClient();

			var sb = new System.Text.StringBuilder(body.Sum(line => line.Length + 1));
			int i = 0;
			foreach (var line in body)
				if (!string.IsNullOrWhiteSpace(line))
				{
					sb.Append(line);
					sb.Append(" ");
					i += 1;
				}

			// More than three non-blank lines are skipped silently, returning null like a success.
			if (i <= 3)
			{
				sb.Append("。…。。。");
				try
				{
					client.AddTalkTask(sb.ToString());
				}
				catch (Exception ex)
				{
					return ex;
				}
			}
			return null;
		}
	}
}
