using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixrodor.Providers
{
	/// <summary>
	/// A site's board menu ([Export(typeof(Provider))]).
	/// </summary>
	public abstract class Provider
	{
		public static IEnumerable<Provider> Providers { get { return Service.AllProviders; } }

		public abstract string Title { get; }

		protected abstract void CreateBoardMenuImpl(BoardMenuHandler handler);

		/// <summary>
		/// Reads the board menu and waits for it; a failed read is thrown.
		/// </summary>
		public IEnumerable<BoardInfo> CreateBoardMenu()
		{
			BoardInfo[] boards = null;
			Exception error = null;
			using (var signal = new ManualResetEvent(false))
			{
				CreateBoardMenuImpl((result, ex) =>
				{
					boards = result;
					error = ex;
					signal.Set();
				});
				signal.WaitOne();
			}
			if (boards == null && error != null)
				throw error;
			return boards ?? new BoardInfo[0];
		}
	}
}
