using System;

namespace Ixrodor.Providers
{
    /// <summary>
    /// chainCount is the number of consecutive timeouts, and 0 means it has recovered.
    /// </summary>
    public delegate void TimeoutHandler<T>(T monitor, int chainCount);
    public delegate void ArticleHandler(Article article);
    public delegate void SynchronizeTimeHandler(Uri uri, TimeSpan s2l_diff);
}
