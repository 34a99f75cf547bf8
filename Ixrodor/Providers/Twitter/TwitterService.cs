/*
 * Ties the Twitter domain into the host's service model. It maps URLs to board and article
 * descriptions, lists fixed hashtag articles for four boards, and creates readers, comment parsers
 * and posting sessions. It also holds the app credentials and the shared static AccessInfo, from
 * which CreateClient builds a TwitterClient. Boards are keyed by the first path segment. Search
 * URLs from either recognized host become an article named "filter?..." on the board "stream".
 */
#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

#endregion

namespace Ixrodor.Providers.Twitter {
    [Export(typeof(Service))]
    public sealed class TwitterService : Service {
        /// <summary>
        /// The consumer key and secret that CreateConsumer uses for every consumer this service
        /// builds.
        /// </summary>
        private const string CONSUMER_KEY = "YOUR_CONSUMER_KEY";
        private const string CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";
        /// <summary>
        /// Shared by every caller; CreateClient returns null until AccessToken holds a value.
        /// </summary>
        public static OAuthAccessInfo AccessInfo;

        #region CreateConsumer

        /// <summary>
        /// Each call builds a new consumer from the constant key and secret.
        /// </summary>
        public static OAuthConsumer CreateConsumer() {
            return TwitterUtil.CreateConsumer(CONSUMER_KEY, CONSUMER_SECRET);
        }

        #endregion

        #region CreateClient

        /// <summary>
        /// Only AccessToken is checked; each client gets a fresh consumer together with a copy of
        /// the AccessInfo struct as it stands now.
        /// </summary>
        public static TwitterClient CreateClient() {
            if (string.IsNullOrEmpty(AccessInfo.AccessToken))
                return null;

            var consumer = CreateConsumer();

            return new TwitterClient(consumer, AccessInfo);
        }

        #endregion

        /// <summary>
        /// This value is the domain part of every board and article key built below.
        /// </summary>
        public override string Domain {
            get { return "twitter.com"; }
        }

        /// <summary>
        /// int.MaxValue leaves the comment count effectively unbounded.
        /// </summary>
        public override int CommentCountLimit {
            get { return int.MaxValue; }
        }
        public override bool NeedScheduling {
            get { return false; }
        }
        /// <summary>
        /// One read at a time; the minimum and maximum intervals are both 2 seconds, so the allowed
        /// range is a single value.
        /// </summary>
        public override int MaximumReadParallelism {
            get { return 1; }
        }
        public override TimeSpan MinimumReadInterval {
            get { return TimeSpan.FromSeconds(2); }
        }
        public override TimeSpan MaximumReadInterval {
            get { return TimeSpan.FromSeconds(2); }
        }

        #region ParseUrl

        /// <summary>
        /// Returns true only when a board description is set. The article description is set only
        /// for search URLs and for paths with two or three segments. Each unmatched case falls
        /// through to the end and returns false with both outputs null.
        /// </summary>
        protected override bool ParseUrlImpl(Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc) {
            switch (location.Host) {
                case "twitter.com": {
                        // Trimming slashes first makes "/twtv/" and "twtv" split alike; an empty
                        // path becomes one empty segment and takes the one-segment branch.
                        var names = location.AbsolutePath.Trim('/').Split('/');
                        switch (names.Length) {
                            case 1:
                                // "#search?q=" is ten characters, so Substring(10) keeps the
                                // query: the fragment "#search?q=abc" gives the article
                                // "filter?track=abc" on the board "stream".
                                if (location.Fragment.StartsWith("#search?q=")) {
                                    var q = "filter?track=" + location.Fragment.Substring(10);
                                    bdesc = new BoardDesc(new BoardKey(Domain, "stream"), Domain, "stream");
                                    adesc = new ArticleDesc(new ArticleKey(Domain, "stream", q), Domain, "stream", q);
                                }
                                else {
                                    bdesc = new BoardDesc(new BoardKey(Domain, names[0]), Domain, names[0]);
                                    adesc = null;
                                }
                                return true;
                            case 2:
                            case 3:
                                // A path of "/twtv/nhk" gives board "twtv" and article "nhk"; with
                                // three segments the third is ignored.
                                bdesc = new BoardDesc(new BoardKey(Domain, names[0]), Domain, names[0]);
                                adesc = new ArticleDesc(new ArticleKey(Domain, names[0], names[1]), Domain, names[0], names[1]);
                                return true;
                        }
                        break;
                    }
                case "twitter.ixrodor.jp":
                    switch (location.AbsolutePath) {
                        case "/stream/status/filter": {
                                // Query keeps its leading '?', so "?track=abc" yields
                                // "filter?track=abc", the same article name as the fragment form
                                // above.
                                var q = "filter" + location.Query;
                                bdesc = new BoardDesc(new BoardKey(Domain, "stream"), Domain, "stream");
                                adesc = new ArticleDesc(new ArticleKey(Domain, "stream", q), Domain, "stream", q);
                                return true;
                            }
                    }
                    break;
            }
            bdesc = null;
            adesc = null;
            return false;
        }

        #endregion

        #region CreateArticleMenu

        protected override void CreateArticleMenuImpl(BoardDesc desc, ArticleMenuHandlerRaw handler) {
            // The time is read once and passed with whichever list is built.
            var now = Chronos.UtcNow;
            var domain = Domain;
            var board = desc.Key.Name;
            ArticleInfo[] articles;
            switch (desc.Key.Name) {
                case "twtv":
                    // Each key uses a short id, while the description's last argument joins the
                    // tags shown in the title with '-', as with key "tbs" and "tbs-tbs_twtv".
                    articles = new[] {
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "nhk"), domain, board, "nhk-nhk_twtv"), "NHK (#nhk, #nhk_twtv)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "etv"), domain, board, "etv-nhk2-etv_twtv"), "教育テレビ (#etv, #nhk2, #etv_twtv)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "ntv"), domain, board, "ntv-tvnihon-ntv_twtv"), "日本テレビ (#ntv, #tvhihon, #ntv_twtv)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "anb"), domain, board, "anb-tvasahi-tv_asahi_twtv"), "テレビ朝日 (#anb, #tvasashi, #tv_asahi_twtv)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "tbs"), domain, board, "tbs-tbs_twtv"), "TBS (#tbs, #tbs_twtv)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "fujitv"), domain, board, "fujitv-fujitv_twtv"), "フジテレビ (#fujitv, #fujitv_twtv)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "tvtokyo"), domain, board, "tvtokyo-tv_tokyo_twtv"), "テレビ東京 (#tvtokyo, #tv_tokyo_twtv)", -1, null),
                    };
                    break;
                case "twradiofm":
                    // In this board and the next two, the key name and the description's last
                    // argument are the same single tag.
                    articles = new[] {
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "fmyokohama"), domain, board, "fmyokohama"), "FMヨコハマ (#fmyokohama)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "bayfm"), domain, board, "bayfm"), "BAYFM (#bayfm)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "fmnhk"), domain, board, "fmnhk"), "NHK FM (#fmnhk)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "interfm"), domain, board, "interfm"), "Inter-FM (#interfm)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "jwave"), domain, board, "jwave"), "J-WAVE (#jwave)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "fmnikkei"), domain, board, "fmnikkei"), "ラジオNIKKEI (#fmnikkei)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "tokyofm"), domain, board, "tokyofm"), "TOKYO FM (#tokyofm)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "fmnack5"), domain, board, "fmnack5"), "NACK5 (#fmnack5)", -1, null),
                    };
                    break;
                case "twradioam":
                    articles = new[] {
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "amnhk"), domain, board, "amnhk"), "NHK第1 (#amnhk)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "tbsradio"), domain, board, "tbsradio"), "TBSラジオ (#tbsradio)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "joqr"), domain, board, "joqr"), "文化放送 (#joqr)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "jolf"), domain, board, "jolf"), "ニッポン放送 (#jolf)", -1, null),
                    };
                    break;
                case "twmisc":
                    articles = new[] {
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "nicovideo"), domain, board, "nicovideo"), "ニコニコ動画 (#nicovideo)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "jishin"), domain, board, "jishin"), "地震 (#jishin)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "hayabusa"), domain, board, "hayabusa"), "小惑星探査機「はやぶさ」 (#hayabusa)", -1, null),
                        new ArticleInfo(this, new ArticleDesc(new ArticleKey(domain, board, "wc2010"), domain, board, "wc2010"), "2010 FIFAワールドカップ (#wc2010)", -1, null),
                    };
                    break;
                default:
                    // An unknown board reaches the handler as an empty list with an
                    // ArgumentException rather than being thrown; the return stops the handler
                    // from running a second time.
                    handler(new ArticleInfo[0], now, new ArgumentException());
                    return;
            }
            handler(articles, now, null);
        }

        #endregion

        #region CreateArticleReader

        protected override ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime) {
            // Every call returns a new TwitterReader for the given description.
            return new TwitterReader(desc);
        }
        protected sealed override ArticleReader CreateArticleReaderImpl(Stream stream) {
            // Readers built from a raw stream are not supported here and always throw.
            throw new NotSupportedException();
        }

        #endregion

        #region CheckCommentType

        protected override CommentType CheckCommentTypeImpl(int number, string[] body, string[] data) {
            // Every comment counts as text, whatever its number, body or data.
            return CommentType.Text;
        }

        #endregion

        #region ExtractCommentContents

        /// <summary>
        /// Data must hold at least four entries: the first three pass straight into CommentContents
        /// and the fourth is a timestamp. ParseExact with a null provider uses the current culture.
        /// FFF accepts zero to three fraction digits.
        /// </summary>
        protected override CommentContents ExtractCommentContentsImpl(ArticleKey articleKey, Comment comment) {
            // The parsed time is only tagged as UTC, not converted, so the stored text has to be
            // UTC already.
            return new CommentContents(
                comment,
                comment.Data[0],
                comment.Data[1],
                comment.Data[2],
                DateTime.SpecifyKind(DateTime.ParseExact(comment.Data[3], "yyyy/MM/dd HH:mm:ss.FFF", null), DateTimeKind.Utc)
            );
        }

        #endregion

        #region CreatePostingSession

        protected override PostingSession CreatePostingSessionImpl(ArticleDesc desc, string author, string mailto, string[] body) {
            // Builds a new TwitterPostingSession on each call, passing the description, author,
            // mailto and body as received.
            return new TwitterPostingSession(desc, author, mailto, body);
        }

        #endregion
    }
}
