/*
 * Builds a provider's board menu by fetching one or more board-table pages in turn and passing the
 * first non-empty parsed list to the handler. CreateBoardMenuImpl starts at the first URL. The
 * continuation decodes each body with Encoding and parses it; when the result is empty, it queries
 * the next URL with the same state object.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Ixrodor.Providers
{
	internal abstract class BbsProvider : Provider
	{
		public abstract System.Text.Encoding Encoding { get; }

		private static readonly Regex reSubject = new Regex(
			@"^(?<file>[^<]+)(,|<>)(?<title>.+)\((?<num>[0-9]+)\)$",
			RegexOptions.Compiled | RegexOptions.ExplicitCapture
		);

		protected abstract BoardInfo[] ParseBoardTableContent(string text);

		protected virtual string[] BbsTableUrl { get { return null; } }

		protected override void CreateBoardMenuImpl(BoardMenuHandler handler)
		{
			// With no table URLs the handler gets an empty array and no error, so subclasses
			// without a table still answer.
			if (BbsTableUrl == null)
			{
				handler(new BoardInfo[0], null);
				return;
			}

			var arg = new CreateBoardMenuArg{ Handler=handler, Index= 0 };
			NetUtility.QueryUrl(BbsTableUrl[0], CreateBoardMenuImplContinued, arg);
		}

		private class CreateBoardMenuArg
		{
			public BoardMenuHandler Handler;
			public int Index;
		}

		private void CreateBoardMenuImplContinued(HttpWebResponse response, byte[] contents, Exception error, CreateBoardMenuArg state)
		{
			// A missing body ends the chain at once with a null list and the fetch error; later
			// URLs are not tried.
			if (contents == null)
			{
				state.Handler(null, error);
				return;
			}

			var text = Encoding.GetString(contents, 0, contents.Length);
			var list = ParseBoardTableContent(text);
			if (list.Length > 0)
			{
				state.Handler(list, null);
				return;
			}
			
			state.Index++;
			if (state.Index < BbsTableUrl.Length)
				NetUtility.QueryUrl(BbsTableUrl[state.Index], CreateBoardMenuImplContinued, state);
			else
				state.Handler(list, null);
		}
	}
}
