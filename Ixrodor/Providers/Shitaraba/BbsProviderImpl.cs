/*
 * Provider for a board site with EUC-JP pages; it declares no table URLs, so the base class
 * reports an empty board menu.
 */
using System.Net.Cache;
using System.Text;

namespace Ixrodor.Providers.Shitaraba
{
	[System.ComponentModel.Composition.Export(typeof(Provider))]
	internal class BbsProviderImpl : BbsProvider
	{
		public override string Title { get { return "したらば"; } }

		public override Encoding Encoding
		{
			get { return Encoding.GetEncoding("euc-jp"); }
		}

		public override string ToString() { return "jbbs.livedoor.jp"; }

		protected override BoardInfo[] ParseBoardTableContent(string text)
		{
			return new BoardInfo[0];
		}
	}
}
