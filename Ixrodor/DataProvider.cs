/*
 * Watches up to MAX_MONITORING_COUNT articles of a board and feeds their new short comments to
 * DataManager. The constructor starts a keeper thread that reads the board's article list every 15
 * s. It ranks articles by how many comments each gained since the previous list, and at most every
 * 30 s it brings in the fastest article not yet watched. Each watched article has its own reader
 * thread that polls its comments every DURATION, queues the short ones and posts JOIN/BYE lines.
 * Dispose aborts the keeper, whose finally block aborts and joins every reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using System.Reflection;

namespace Ixrodor
{
    internal class DataProvider : IDisposable
    {
        public const int MAX_MONITORING_COUNT = 3;

        private readonly DataManager manager;
        private readonly Board board;
        private readonly Thread threadKeep;
        private TimeSpan timeDifference = TimeSpan.Zero;

        public DataProvider(DataManager manager, Board board, ArticleInfo article)
        {
            this.manager = manager;
            this.board = board;
            this.threadKeep = new Thread(this.DoKeepThread);
            threadKeep.IsBackground = true;
            threadKeep.Start(article);
        }

        public void Dispose()
        {
            threadKeep.Abort();
            threadKeep.Join();
        }

        private void DoKeepThread(object arg)
        {
            ArticleInfo article = (ArticleInfo)arg;
            Article a = new Article(this.board, article);
            this.DoKeepThreadInternal(a);
        }

        private void DoKeepThreadInternal(Article article)
        {
            Board board = article.Board;

            // The version banner is sent before any reader thread starts.
            this.manager.InterruptMessage("Nicort wishes you smile! （・∀・）" + Environment.NewLine + "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

            List<TargetDesc> targets = new List<TargetDesc>();
            
            // The article passed to the constructor is watched at once, before any ranking exists.
            TargetDesc firstTarget;
            firstTarget.Article = article;
            firstTarget.Thread = new Thread(DoReadComment);
            firstTarget.StartThread();

            targets.Add(firstTarget);

            try
            {
                Dictionary<string, ArticleInfo> last = null;
                DateTime updated = DateTime.MinValue;
                string lastText = null;

                // Runs until the thread is aborted; the finally block then stops all readers.
                for(;;)
                {
                    Dictionary<string, ArticleInfo> current = board.GetArticleList().ToDictionary(e => e.Key);
                    Dictionary<string, int> velocity = new Dictionary<string, int>();

                    // The first pass only records a snapshot, since growth needs a previous list.
                    if (last != null)
                    {
                        foreach (var key in current.Keys)
                        {
                            ArticleInfo x;
                            x = current[key];
                            if (last.ContainsKey(key))
                            {
                                // An article that had 120 comments and now has 150 gets 30.
                                velocity[key] = x.CommentCount - last[key].CommentCount;
                            }
                            else
                            {
                                // Articles new to the list get -1, ranking below those with zero
                                // or more growth.
                                velocity[key] = -1;
                            }
                        }

                        // Watched articles that have left the list, the first one included, are
                        // aborted and dropped.
                        var destroy = targets.Where(e => !current.ContainsKey(e.Article.Key)).ToArray();
                        foreach (var target in destroy)
                        {
                            target.Thread.Abort();
                            targets.Remove(target);
                        }

                        var keylist = velocity.Keys.ToList();
                        // Sorts keys by descending velocity.
                        keylist.Sort((e1, e2) => -velocity[e1].CompareTo(velocity[e2]));
                        Dictionary<string, int> ordermap = new Dictionary<string, int>();
                        // Tied velocities share a rank: velocities 30, 12, 12, 5 give ranks 0, 1,
                        // 1, 3.
                        ordermap[keylist[0]] = 0;
                        for( int i=1; i<keylist.Count; i++ )
                        {
                            int lastOrder = ordermap[keylist[i - 1]];
                            if (velocity[keylist[i]] == velocity[keylist[i-1]])
                            {
                                ordermap[keylist[i]] = lastOrder;
                            }
                            else
                            {
                                ordermap[keylist[i]] = i;
                            }
                        }

                        // Because updated starts at MinValue, the first pass with velocities may
                        // already add an article.
                        if (DateTime.Now - updated > TimeSpan.FromSeconds(30))
                        {
                            // After this sort, index 0 is the best-ranked watched article and the
                            // last index the worst.
                            targets.Sort((e1, e2) => ordermap[e1.Article.Key].CompareTo(ordermap[e2.Article.Key]));

                            bool replace = false;
                            if (targets.Count < MAX_MONITORING_COUNT)
                            {
                                replace = true;
                            }
                            else
                            {
                                // Replaces when even the best watched article ranks 3 or lower, or
                                // the worst ranks 20 or lower; ranks 0, 4, 25 trigger it through
                                // the second test.
                                int max = ordermap[targets[0].Article.Key];
                                int min = ordermap[targets[targets.Count - 1].Article.Key];
                                replace = (max >= MAX_MONITORING_COUNT || min >= 20);
                            }

                            if(replace)
                            {
                                // With watched keys removed, keylist[0] is the fastest article not
                                // yet watched.
                                foreach (var item in targets)
                                {
                                    keylist.Remove(item.Article.Key);
                                }
                                // When full, the worst-ranked watched article makes room.
                                if ( targets.Count >= MAX_MONITORING_COUNT )
                                {
                                    targets[targets.Count - 1].Thread.Abort();
                                    targets.RemoveAt(targets.Count - 1);
                                }

                                TargetDesc target;
                                target.Article = new Article(board, current[keylist[0]]);
                                target.Thread = new Thread(DoReadComment);
                                target.StartThread();
                                targets.Add(target);

                                updated = DateTime.Now;
                            }
                        }

                        string text = " ";
                                // Ranks 0, 1, 3 print as "[1st 2nd 4th]", and the line is sent
                                // only when it differs from the last one.
                                string t = string.Join(text, targets.Select(e => ordermap[e.Article.Key] + 1).Select(e => GetNumberTextWithSuffix(e)).ToArray());
                        if( t != lastText )
                        {
                            this.manager.InterruptMessage("[" + t + "]");
                            lastText = t;
                        }
                    }
                    last = current;

                    Thread.Sleep(TimeSpan.FromSeconds(15));
                }
            } finally
            {
                foreach (var item in targets)
                {
                    item.Thread.Abort();
                }
                foreach (var item in targets)
                {
                    item.Thread.Join();
                }
            }
        }

        /// <summary>
        /// StartThread passes the Article as the argument that DoReadComment casts back.
        /// </summary>
        private struct TargetDesc
        {
            public Article Article;
            public Thread Thread;

            public void StartThread()
            {
                this.Thread.Start(this.Article);
            }
        }

        /// <summary>
        /// Numbers 11 to 13 take "th"; otherwise the last digit decides, so 21 gives "21st" and 22
        /// "22nd".
        /// </summary>
        private string GetNumberTextWithSuffix(int n)
        {
            if (n == 11 || n == 12 || n == 13)
            {
                return n + "th";
            }

            switch (n % 10)
            {
                case 1:
                    return n + "st";
                case 2:
                    return n + "nd";
                case 3:
                    return n + "rd";
                default:
                    return n + "th";
            }
        }

        /// <summary>
        /// Any exception from reading, abort included, is caught here, and BYE is posted in every
        /// case.
        /// </summary>
        private void DoReadComment(object arg)
        {
            Thread.CurrentThread.Name = "Read comments from 2ch";
            Article article = (Article)arg;

            try
            {
                this.manager.InterruptMessage("<JOIN: " + article.Title + ">");
                DoReadCommentInternal(article);
            } catch
            {
            }
            finally
            {
                Console.WriteLine("Finished DoReadComment()");
                this.manager.InterruptMessage("<BYE: " + article.Title + ">");
            }
        }

        private void DoReadCommentInternal(Article article)
        {
            // Starting one DURATION back lets the first poll include comments from the last 10 s.
            DateTime lastWorld = DateTime.Now - DataManager.DURATION;

            while (this.manager.Ready)
            {
                try
                {
                    DateTime thisWorld = DateTime.MinValue;

                    foreach (Comment comment in article.EnumComments())
                    {
                        DateTime date = comment.LocalTime;
                        // Comments at exactly lastWorld are seen again on each poll; the
                        // DataManager key cache drops those repeats.
                        if (lastWorld <= date)
                        {
                            // 長いコメントはノイズとみなします
                            if (comment.Body.Length > 3)
                            {
                                continue;
                            }

                            if (thisWorld < date)
                            {
                                thisWorld = date;
                            }

                            // なぜかコメント順が逆になる場合があるので、安全のため QueueMessage で管理する。
                            this.manager.QueueMessage(comment.Article.Board.boardname, comment.Article.Key, comment.CommentNo.ToString(), comment.LocalTime, comment.Body);
                        }
                    }

                    // Only short comments move thisWorld, so the cutoff advances to the newest
                    // accepted comment.
                    if (lastWorld < thisWorld)
                    {
                        lastWorld = thisWorld;
                    }
                } catch (WebException)
                {
                    Console.WriteLine("WebException");
                }

                Thread.Sleep(DataManager.DURATION);
            }
        }
    }
}
