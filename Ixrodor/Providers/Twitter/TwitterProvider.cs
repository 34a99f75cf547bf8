/*
 * Registers Twitter as a provider through a MEF export and offers a fixed board menu. Each entry
 * is a "url|title" string split on '|'. The URL goes through Service.ParseUrl, and only entries it
 * recognizes become BoardInfo items. Those items reach the handler in a single call with a null
 * second argument.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

#endregion

namespace Ixrodor.Providers.Twitter {
    [Export(typeof(Provider))]
    internal class TwitterProvider : Provider {
        public override string Title {
            get { return "Twitter"; }
        }

        public override string ToString() {
            return "twitter.com";
        }

        protected override void CreateBoardMenuImpl(BoardMenuHandler handler) {
            var boards = new[] {
                "http://twitter.com/twtv|Twitter テレビ実況",
                "http://twitter.com/twradioam|Twitter AMラジオ実況",
                "http://twitter.com/twradiofm|Twitter FMラジオ実況",
                "http://twitter.com/twmisc|Twitter その他",
            };

            var bdList = new List<BoardInfo>();
            foreach (var board in boards) {
                var section = board.Split('|');
                var url = section[0];
                var title = section[1];

                BoardDesc? bdesc;
                ArticleDesc? adesc;

                var srv = Service.ParseUrl(url, out bdesc, out adesc);
                if (srv != null) {
                    // bdesc.Value assumes that a non-null service always comes with a board
                    // description; these one-segment paths take the board-only branch of
                    // TwitterService.ParseUrlImpl.
                    bdList.Add(new BoardInfo(srv, bdesc.Value, title, null));
                }
            }

            handler(bdList.ToArray(), null);
        }
    }
}
