/*
 * Turns the saved bookmark list into board menu entries. It parses each stored URL with
 * Service.ParseUrl and keeps only those that some service recognizes as a board.
 */
using System.Linq;

namespace Ixrodor.Providers.Bookmark
{
	[System.ComponentModel.Composition.Export(typeof(Provider))]
	internal class BbsProviderImpl : Provider
	{
		public override string Title { get { return "Bookmarks"; } }

		public override string ToString() { return "bookmark.nicort.jp"; }

		protected override void CreateBoardMenuImpl(BoardMenuHandler handler)
		{
			var list = BoardList.Read();
			// A missing list yields an empty menu rather than an error.
			if (list.boardList == null)
			{
				handler(new BoardInfo[0], null);
				return;
			}
			handler(
				list.boardList
					.Select(item =>
					{
						BoardDesc? bdesc;
						ArticleDesc? adesc;
						var service = Service.ParseUrl(item.url, out bdesc, out adesc);
						if (service != null && bdesc.HasValue)
							return new BoardInfo?(new BoardInfo(service, bdesc.Value, item.title));
						return (BoardInfo?)null;
					})
					.Where(item => item.HasValue)
					.Select(item => item.Value)
					.ToArray(), null);
		}
	}
}
