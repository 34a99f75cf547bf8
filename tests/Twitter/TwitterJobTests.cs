/*
 * Tests that follow Twitter through the StandInServer fixture. The constructor signs in once per
 * test and stores the access token in the static TwitterService.AccessInfo that later clients use.
 * Follow tweets and polls a reader until the tweet comes back as a comment. Tests cover the board
 * menu channels, a followed search track and posting from the viewer's posting window. OAuthTests
 * checks signing and percent-encoding on their own, with no server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Ixrodor.Providers;
using Ixrodor.Providers.Twitter;
using Ixrodor.Frontend.Configuration;
using Ixrodor.Frontend.Views;
using Ixrodor.Tests.Data;
using Ixrodor.Tests.Posting;
using Ixrodor.Tests.Providers;
using Xunit;

namespace Ixrodor.Tests.Twitter
{
	public class TwitterJobTests : IClassFixture<StandInServer>
	{
		/// <summary>
		/// Signs in as a user does: a request token, the PIN from the authorize page, the access token.
		/// </summary>
		public TwitterJobTests(StandInServer server)
		{
			var consumer = TwitterService.CreateConsumer();
			var request = consumer.GetRequestToken();
			string page;
			using (var web = new WebClient())
				page = web.DownloadString(request.RequestUrl + "&screen_name=nicort_test");
			// The PIN is the digits taken from the authorize page after "oauth_pin\">". It and the
			// request token together give the access token.
			TwitterService.AccessInfo = consumer.GetAccessToken(request, Regex.Match(page, @"oauth_pin"">(\d+)").Groups[1].Value);
		}

		/// <summary>
		/// Tweets the status until the reader's stream, opened in the background, brings it as a comment.
		/// </summary>
		static Comment Follow(ArticleReader reader, string status)
		{
			// The stream opens in the background, so an early tweet can be missed. The status is
			// tweeted again up to 10 times, each followed by 20 polls 100 ms apart.
			for (int i = 0; i < 10; i++)
			{
				TwitterService.CreateClient().TweetStatus(status);
				for (int j = 0; j < 20; j++)
				{
					var news = reader.GetNewComments();
					// Single() fails if more than one comment arrives in one poll.
					if (news.Length > 0)
						return news.Single();
					Thread.Sleep(100);
				}
			}
			throw new TimeoutException(status);
		}

		[Fact]
		public void BoardMenuChannelFollowsItsHashtags()
		{
			var boards = Provider.Providers.Single(p => p.Title == "Twitter").CreateBoardMenu().ToArray();
			// The provider is expected to list exactly these four boards, in this order.
			Assert.Equal(new[] { "Twitter テレビ実況", "Twitter AMラジオ実況", "Twitter FMラジオ実況", "Twitter その他" }, boards.Select(b => b.Title));
			var channel = boards[0].Service.CreateArticleMenu(boards[0].Desc).First();
			Assert.Equal("NHK (#nhk, #nhk_twtv)", channel.Title);
			using (var reader = channel.GetArticle().CreateReader())
				Assert.Equal("番組を見ています", Follow(reader, "番組を見ています #nhk_twtv").Body[0].Trim());
		}

		[Fact]
		public void TrackIsFollowedAsLiveThread()
		{
			BoardDesc? b;
			ArticleDesc? a;
			var service = Service.ParseUrl("http://twitter.com/#search?q=%23nicovideo", out b, out a);
			var article = service.GetArticle(a.Value);
			using (var reader = article.CreateReader())
			{
				// In the comment, the blank lines are joined into one line and the tracked hashtag
				// is removed. "&" and "<" come through unescaped.
				var first = Follow(reader, "A&B <見てる>\n\n#nicovideo 実況");
				Assert.Equal(new[] { "A&B <見てる> 実況" }, first.Body);
				Assert.Equal("nicort_test", service.ExtractCommentContents(article.Key, first).Author);
				// The track matches the hashtag whatever its letter case, and numbering continues
				// at 2.
				var second = Follow(reader, "二つ目 #NicoVideo");
				Assert.Equal(2, second.Number);
				Assert.Equal(2, article.LastCommentNumber);
			}
		}

		/// <summary>
		/// A tweet posted from the posting window of a followed track goes through without an error
		/// box and arrives on the thread.
		/// </summary>
		[Fact]
		public void TweetFromThePostingWindowArrivesOnTheThread()
		{
			BoardDesc? b;
			ArticleDesc? a;
			var service = Service.ParseUrl("http://twitter.com/#search?q=%23nicort_post", out b, out a);
			// Program.Preferences is static, so the test sets a new default before building the
			// manager and the posting window.
			Program.Preferences = new Preferences();
			var bodies = new List<string>();
			using (var manager = new DataManager(service.GetBoard(b.Value)))
			using (var ui = new Ui())
			{
				manager.PrepareFetch();
				// bodies is locked both here and in arrived, since the handler and the test's
				// waits use it from different threads.
				manager.ChannelManager.OnReceive += msg => { lock (bodies) bodies.Add(string.Join(" ", msg.Body).Trim()); };
				manager.StartFetch(service.GetArticle(a.Value));
				Func<string, bool> arrived = body => Live.Wait(() => { lock (bodies) return bodies.Contains(body); }, 2);
				// Tweets again on each poll until the first status arrives, which shows the stream
				// is open before posting from the window.
				Assert.True(Live.Wait(() => { TwitterService.CreateClient().TweetStatus("開いた #nicort_post"); return arrived("開いた"); }, 20));

				// The posting window is made and used on the Ui helper's thread. The string
				// returned must be empty, and no message box may have been shown.
				string left = ui.Do(() =>
				{
					new PostingManager(manager.ChannelManager).Show(ui.Owner);
					return ui.Post("窓から\r\n#nicort_post");
				});
				Assert.Equal("", left);
				Assert.Empty(ui.Boxes);
				Assert.True(arrived("窓から"));
			}
		}
	}

	public class OAuthTests
	{
		[Fact]
		public void SignatureFollowsOAuthCore()
		{
			// The worked example of the OAuth Core 1.0 specification, appendix A.5.
			var p = OAuthParameters.Create("dpf43f3p2l4k3l03", "nnpp935s01sl7vtp");
			p["oauth_nonce"] = "kllo9940pd9333jh";
			p["oauth_timestamp"] = "1191242096";
			p["size"] = "original";
			p["file"] = "vacation.jpg";
			// Nonce and timestamp are fixed so the signature is deterministic.
			Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", p.GetSignature("kd94hf93k423kf44", "pfsferu6ol9j7j98", "GET", "http://photos.example.net/photos"));
			// Space becomes %20, "&" and "*" are encoded, "~" is left as is, and non-ASCII text is
			// encoded as its UTF-8 bytes.
			Assert.Equal("a%20b%26%2A~%E5%AE%9F", OAuthUtil.UrlEncode("a b&*~実"));
			// A character outside the BMP, held as a surrogate pair, must encode as one four-byte
			// UTF-8 sequence.
			Assert.Equal("%F0%9F%98%80", OAuthUtil.UrlEncode("\U0001F600"));
		}
	}
}
