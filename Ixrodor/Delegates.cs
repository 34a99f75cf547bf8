/*
 * Callback signatures: one receives an Article, the other a scope string with TimeSpan s2l_diff.
 */
using System;


namespace Ixrodor {

	public delegate void ArticleHandler(Article article);
	public delegate void SynchronizeTimeHandler(string scope, TimeSpan s2l_diff);

}
