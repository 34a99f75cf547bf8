/*
 * Turns a Twitter filtered stream into comments. A background thread started by the constructor
 * holds a streaming connection open and queues each non-empty line with its arrival time. On
 * failure that thread queues error entries and waits as the back-off objects dictate before
 * reconnecting. GetNewCommentsImpl drains the queue on the caller's thread, parses each JSON
 * status, keeps only users whose language is ja, splices entity text into the tweet and hands the
 * batch to the handler. The queue is the only state both threads touch, and only through
 * EnqueueLocked and Utility.FlushLocked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using Ixrodor.Providers.Twitter.Json;

namespace Ixrodor.Providers.Twitter
{
    internal class TwitterReader : ArticleReaderBase
    {
        private static readonly Regex reHtmlTag = new Regex(@"<[^>]+>", RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        private static readonly Regex reHashTag = new Regex(@"(?<=[^ ]) +#(\w|_)+|#(\w|_)+ +(?=[^ ])", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        private readonly ArticleDesc desc;
        /// <summary>
        /// Filter values taken from the URL query and passed unchanged to ListenFilteredStatus; any
        /// of them may be null.
        /// </summary>
        private readonly String track;
        private readonly String follow;
        private readonly String locations;
        private readonly Thread thread;
        /// <summary>
        /// Filled by the reader thread and emptied by GetNewCommentsImpl.
        /// </summary>
        private readonly Queue<Status> stream = new Queue<Status>();
        private TimeSpan ClockDiff = TimeSpan.Zero;
        private long maxCommentId = 0;
        /// <summary>
        /// Running comment number, incremented for every comment produced, whether error or status.
        /// </summary>
        private int readCount = 0;
        /// <summary>
        /// Separate back-off state for connection-level and HTTP-level failures; both are told of
        /// success on every successful connect.
        /// </summary>
        private readonly TwitterBackOffAlgorithm networkErrorBackOff = TwitterBackOffAlgorithm.CreateForNetworkError();
        private readonly TwitterBackOffAlgorithm httpErrorBackOff = TwitterBackOffAlgorithm.CreateForHttpError();

        /// <summary>
        /// Reading starts during construction, since the thread is started before the constructor
        /// returns.
        /// </summary>
        public TwitterReader(ArticleDesc desc)
        {
            this.desc = desc;

            // With no query at all, a name such as foo-bar becomes a track of #foo,#bar.
            var param = HttpUtility.ParseQueryString(this.desc.WebEntityUrl.Query);
            this.track = param["track"];
            this.follow = param["follow"];
            this.locations = param["locations"];
            // A channel of the board menu has no query: its name is its hashtags joined by '-'.
            if (param.Count == 0)
                this.track = "#" + this.desc.Name.Replace("-", ",#");

            this.thread = new Thread(this.UndertakeRead);
            this.thread.Start();
        }

        /// <summary>
        /// If the thread is sleeping or waiting, Interrupt raises ThreadInterruptedException there,
        /// and UndertakeRead catches it at its outermost level and returns. Join waits at most
        /// three seconds and doesn't report whether the thread ended.
        /// </summary>
        protected override void DisposeImpl()
        {
            this.thread.Interrupt();
            this.thread.Join(TimeSpan.FromSeconds(3));
        }

        private void UndertakeRead()
        {
            // A background thread doesn't keep the process alive on its own.
            Thread.CurrentThread.IsBackground = true;
            try
            {
                var client = TwitterService.CreateClient();
                // Without a client, a placeholder status is queued once a second until disposal
                // and no connection is ever attempted.
                if (client == null)
                {
                    while (this.Disposed == false)
                    {
                        this.stream.EnqueueLocked(new Status {
                            Text = "<status><created_at>" + Chronos.Now.ToString("ddd MMM dd HH:mm:ss zz00 yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "</created_at>\r\n<id>99999999999</id><text>USERNAME and/or PASSWORD are not set!!</text>\r\n<user><name>Nicort</name><screen_name>Nicort</screen_name></user></status>",
                            Time = Chronos.UtcNow
                        });
                        Thread.Sleep(1000);
                    }
                    return;
                }
                // Milliseconds to wait before the next connection attempt: set by a back-off
                // object on failure, reset to 0 on a successful connect.
                var wait = 0;
                while (this.Disposed == false)
                {
                    try
                    {
                        using (HttpWebResponse res = client.ListenFilteredStatus(this.track, this.follow, this.locations))
                        {
                            // Both back-offs are told of success as soon as the response arrives,
                            // before any line is read.
                            this.networkErrorBackOff.RespondSuccess();
                            this.httpErrorBackOff.RespondSuccess();
                            wait = 0;
                            var s = res.GetResponseStream();
                            var q = new StreamReader(s, Encoding.UTF8);
                            String line;
                            // Lines are queued raw and parsed later on the caller's thread, so
                            // this loop only blocks on the network.
                            while (this.Disposed == false && (line = q.ReadLine()) != null)
                            {
                                if (String.IsNullOrEmpty(line))
                                    continue;

                                var status = new Status {
                                    Text = line,
                                    Time = Chronos.UtcNow
                                };
                                this.stream.EnqueueLocked(status);
                            }
                            res.Close();
                        }
                    }
                    catch (IOException)
                    {
                        // IOException and SocketException count as network errors and advance only
                        // the network back-off.
                        wait = this.networkErrorBackOff.RespondError();
                    }
                    catch (SocketException)
                    {
                        wait = this.networkErrorBackOff.RespondError();
                    }
                    catch (WebException ex)
                    {
                        // Every WebException advances the HTTP back-off, timeouts included; res is
                        // null when no HTTP response was received.
                        wait = this.httpErrorBackOff.RespondError();
                        HttpWebResponse res = ex.Response as HttpWebResponse;
                        switch (ex.Status)
                        {
                            case WebExceptionStatus.Timeout:
                                // A timeout is reported as a comment only once the network
                                // back-off chain count has reached 3; earlier ones just wait and
                                // retry.
                                if (this.networkErrorBackOff.ChainCount >= 3)
                                {
                                    ex.HelpLink = "サーバとの通信がタイムアウトしました";
                                    this.stream.EnqueueLocked(new Status {
                                        Time = Chronos.UtcNow,
                                        Exception = ex
                                    });
                                }
                                break;

                            case WebExceptionStatus.RequestProhibitedByCachePolicy:
                            case WebExceptionStatus.RequestProhibitedByProxy:
                            case WebExceptionStatus.ServerProtocolViolation:
                            case WebExceptionStatus.ProtocolError:
                                // HelpLink is reused as the detail line shown under the error
                                // message. It is cleared first so that a failed body read leaves
                                // it empty.
                                ex.HelpLink = String.Empty;
                                // A 401 gets a fixed explanation; any other response has its body
                                // added as detail, and a failure while reading that body is
                                // ignored.
                                if (res != null && res.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    ex.HelpLink = "認証が拒否されました。Nicort が連携アプリとして登録されているか、または他にストリームAPIを使用するTwitterクライアントが動作していないか確認してください。";
                                }
                                else
                                {
                                    try
                                    {
                                        using (var sr = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                                            ex.HelpLink = "応答データ: " + sr.ReadToEnd();
                                    }
                                    catch { }
                                }
                                // Reported only once the HTTP back-off chain count reaches 2, so a
                                // single rejected connect is retried without a comment.
                                if (this.httpErrorBackOff.ChainCount >= 2)
                                {
                                    Status status = new Status {
                                        Time = Chronos.UtcNow,
                                        Exception = ex
                                    };
                                    this.stream.EnqueueLocked(status);
                                }
                                break;

                            // Any other status is always reported, with the status name as detail.
                            default:
                                ex.HelpLink = "不明なエラーです：" + ex.Status;
                                this.stream.EnqueueLocked(new Status {
                                    Time = Chronos.UtcNow,
                                    Exception = ex
                                });
                                break;
                        }
                    }
                    // Sleeps in one-second steps so disposal is noticed within about a second.
                    // With i*1000 <= wait, a wait of 0 still sleeps once and a wait of 2500 sleeps
                    // three times. This also runs after a stream that simply ended.
                    for (int i = 0; (i * 1000) <= wait; ++i)
                    {
                        if (this.Disposed)
                            return;
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
        }

        /// <summary>
        /// One queued item: either Text holding a raw line or Exception for an error to show; Time
        /// is when it was queued, in UTC.
        /// </summary>
        private struct Status
        {
            public DateTime Time;
            public String Text;
            public Exception Exception;
        }

        /// <summary>
        /// Only clears the stored status id; queued items and the comment counter are kept.
        /// </summary>
        public override void Reset()
        {
            this.maxCommentId = 0;
        }

        /// <summary>
        /// Drains the whole queue and hands every resulting comment to the handler in one batch;
        /// the handler is invoked even when the batch is empty.
        /// </summary>
        public override void GetNewCommentsImpl<T>(CommentArchiveHandler<T> handler, T state)
        {
            var buffer = new CommentArchive();
            var list = Utility.FlushLocked(this.stream);
            foreach (var item in list)
            {
                if (item.Exception != null)
                {
                    // An error entry becomes one error comment whose lines are the exception
                    // message and the HelpLink detail.
                    var time = item.Time.ToUniversalTime();
                    var comment = new Comment(++this.readCount, time,
                        new[] { "エラー: " + item.Exception.Message, item.Exception.HelpLink },
                        new[] { "Nicort", String.Empty, String.Empty, time.ToString("yyyy/MM/dd HH:mm:ss.FFF") },
                        CommentType.Error);
                    buffer.Add(comment);
                    continue;
                }
                try
                {
                    // Any exception while parsing or building the comment is caught below: the raw
                    // line and the exception go to the console and the item is skipped.
                    var serializer = new JavaScriptSerializer();
                    var status = serializer.Deserialize<TwitterStatusInfo>(item.Text);
                    var id = status.id;
                    var user = status.user;
                    var lang = user.lang;
                    var screenName = user.screen_name;
                    var name = user.name;
                    var homeUrl = user.url;
                    var entities = status.entities;
                    screenName = HttpUtility.HtmlDecode(screenName);
                    name = HttpUtility.HtmlDecode(name);
                    homeUrl = HttpUtility.HtmlDecode(homeUrl);
                    // Statuses from users whose language isn't ja produce no comment, but they
                    // still update maxCommentId below.
                    if (lang == "ja")
                    {
                        var replaces = new System.Collections.Generic.List<ReplaceInfo>();
                        if (entities != null)
                        {
                            var urls = entities.urls;
                            var hashtags = entities.hashtags;
                            var mentions = entities.user_mentions;
                            if (urls != null)
                                replaces.AddRange(urls.Select(url => new ReplaceInfo(url)));
                            if (hashtags != null)
                                replaces.AddRange(hashtags.Select(tag => new ReplaceInfo(tag)));
                            if (mentions != null)
                                replaces.AddRange(mentions.Select(rf => new ReplaceInfo(rf)));
                            // Sorted by start index so replacements run left to right, which the
                            // running offset below relies on.
                            replaces.Sort();
                        }
                        // Invariant culture keeps day and month names parsing the same under any
                        // system locale.
                        var timestamp = DateTime.ParseExact(status.created_at, "ddd MMM dd HH:mm:ss zz00 yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                        String text = status.text;
                        var offset = 0;
                        // Entities without replacement text, such as a URL with no expanded_url,
                        // are left as they are.
                        foreach (var info in replaces.Where(i => i.Text != null))
                        {
                            // Indices refer to the original text, so offset carries the total
                            // length change from earlier replacements. A 23-character link at
                            // [10,33] replaced by a 40-character URL adds 17, so a later mention
                            // at [40,45] is cut at 57 and 62. Hashtags have empty Text and are
                            // removed, which lowers offset by their length.
                            var f = text.Substring(0, offset + info.StartIndex);
                            var r = text.Substring(offset + info.NextIndex);
                            var t = info.Text;
                            // Encoded because the whole text is HTML-decoded afterward; encoding
                            // first makes that decode return the replacement unchanged.
                            t = HttpUtility.HtmlEncode(t);
                            text = f + t + r;
                            offset += t.Length - info.Length;
                        }
                        text = HttpUtility.HtmlDecode(text);

                        // クリティカルな改行がある場合には、見る間もなくコメントが消えて読みづらいことがあるので
                        // コメントを正規化しておく
                        text = Regex.Replace(text, @"\s\s+", " ");

                        // The UTC timestamp serves both as the comment time and, formatted, as the
                        // last field; name, home URL and screen name were HTML-decoded above.
                        var comment = new Comment(++this.readCount, timestamp.ToUniversalTime(),
                            new[] { text },
                            new[] { name, homeUrl, screenName, timestamp.ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss.FFF") },
                            CommentType.MultiLine);
                        buffer.Add(comment);
                    }

                    // Holds the id of the last status that parsed, taken in queue order.
                    this.maxCommentId = id;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(item.Text);
                    Console.WriteLine(ex);
                }
            }
            handler.Invoke(buffer, null, state);
        }

        /// <summary>
        /// One entity splice: Indices is the entity's span in the status text with an exclusive
        /// end, and Text is what replaces it. Comparing by start index lets List.Sort order the
        /// splices.
        /// </summary>
        private struct ReplaceInfo : IComparable<ReplaceInfo>
        {
            private Int32[] Indices;
            public String Text;

            public ReplaceInfo(TwitterUrlEntity entity)
            {
                this.Indices = entity.indices;
                this.Text = entity.expanded_url;
            }

            /// <summary>
            /// Hashtags get empty text, so they are cut out of the comment.
            /// </summary>
            public ReplaceInfo(TwitterHashtagEntity entity)
            {
                this.Indices = entity.indices;
                this.Text = String.Empty;
            }

            /// <summary>
            /// Mentions are rewritten as '@' plus the screen name from the entity.
            /// </summary>
            public ReplaceInfo(TwitterUserMentionEntity entity)
            {
                this.Indices = entity.indices;
                this.Text = "@" + entity.screen_name;
            }

            public int StartIndex { get { return this.Indices[0]; } }
            public int NextIndex { get { return this.Indices[1]; } }
            /// <summary>
            /// The end index is exclusive: [3,8] gives a length of 5, and the remaining text starts
            /// at 8.
            /// </summary>
            public int Length { get { return this.Indices[1] - this.Indices[0]; } }

            public int CompareTo(ReplaceInfo other)
            {
                return this.StartIndex.CompareTo(other.StartIndex);
            }
        }
    }
}
