using System;
using System.Net;

namespace Ixrodor.Providers
{
    /// <summary>
    /// chainCount is the number of consecutive timeouts, and 0 means it has recovered.
    /// </summary>
    public delegate void TimeoutHandler<T>(T monitor, int chainCount);
    public delegate void ArticleHandler(Article article);
    public delegate void SynchronizeTimeHandler(Uri uri, TimeSpan s2l_diff);

    public delegate void ArticleEventHandler(Article article);
    public delegate void CommentHandler<T>(T sender, Comment comment);
    /// <summary>
    /// boards is null when error is set.
    /// </summary>
    public delegate void BoardMenuHandler(BoardInfo[] boards, Exception error);
    /// <summary>
    /// responseTime is the server's time of the answer, when it told one.
    /// </summary>
    public delegate void ArticleMenuHandlerRaw(ArticleInfo[] articles, DateTime? responseTime, Exception error);
    public delegate void CommentArchiveHandler<T>(CommentArchive archive, Exception error, T state);
    public delegate void HttpWebResponseHandler<T>(HttpWebResponse response, Exception error, T state);
    /// <summary>
    /// contents is null when error is set.
    /// </summary>
    public delegate void HttpWebContentsHandler<T>(HttpWebResponse response, byte[] contents, Exception error, T state);
}
