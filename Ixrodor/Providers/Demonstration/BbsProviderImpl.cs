/*
 * Exported through MEF as a Provider, this supplies a one-board demo menu by resolving a fixed URL
 * with Service.ParseUrl and passing the result to the handler.
 */
using System.ComponentModel.Composition;

namespace Ixrodor.Providers.Demonstration
{
	[Export(typeof(Provider))]
	class BbsProviderImpl : Provider
	{
		readonly BoardDesc myBoardDesc = new BoardDesc(new BoardKey("demo.board.example", "demo1"), "localhost", "demo1");

		public override string Title
		{
			get { return "Demo"; }
		}

		public override string ToString()
		{
			return "demo.board.example";
		}

		protected override void CreateBoardMenuImpl(BoardMenuHandler handler)
		{
			BoardDesc? buff1; ArticleDesc? buff2;
			var obj = Service.ParseUrl("http://demo.viewer.example/demo1/", out buff1, out buff2);
			// The HasValue check guards buff1.Value; if parsing fails, the handler still gets an
			// empty array rather than no call.
			if (obj != null && buff1.HasValue)
			{
				handler(new [] {new BoardInfo(obj, buff1.Value, "デモ板", "デモ")}, null);
			}
			else
			{
				handler(new BoardInfo[0], null);
			}
		}
	}
}
