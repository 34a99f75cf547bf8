using System;
using System.Threading;

namespace Ixrodor.Providers
{
	/// <summary>
	/// Reads a thread's comments, each read bringing those not read before.
	/// </summary>
	public abstract class ArticleReader : DisposableImpl
	{
		/// <summary>
		/// The article Article.CreateReader made this for; null for a reader made from the service.
		/// </summary>
		public Article Article { get; internal set; }

		/// <summary>
		/// Starts over, so the next read brings the whole thread again.
		/// </summary>
		public abstract void Reset();

		public abstract void GetNewComments<T>(CommentArchiveHandler<T> handler, T state);

		/// <summary>
		/// Reads and waits: returns the new comments (registered on Article), or null when the
		/// reader gave no archive; a read error is thrown.
		/// </summary>
		public Comment[] GetNewComments()
		{
			CommentArchive archive = null;
			Exception error = null;
			using (var signal = new ManualResetEvent(false))
			{
				GetNewComments<int>((result, ex, state) =>
				{
					archive = result;
					error = ex;
					signal.Set();
				}, 0);
				signal.WaitOne();
			}
			if (error != null)
				throw error;
			if (archive == null)
				return null;
			if (Article != null)
			{
				if (archive.ServerTime.HasValue && archive.ResponseTime.HasValue)
					Article.ServerToLocalTime = archive.ResponseTime.Value - archive.ServerTime.Value;
				Article.RegisterComments(archive);
			}
			return archive.ToArray();
		}
	}

	/// <summary>
	/// A reader whose subclasses write the read itself as GetNewCommentsImpl.
	/// </summary>
	public abstract class ArticleReaderBase : ArticleReader
	{
		public sealed override void GetNewComments<T>(CommentArchiveHandler<T> handler, T state)
		{
			GetNewCommentsImpl(handler, state);
		}

		public abstract void GetNewCommentsImpl<T>(CommentArchiveHandler<T> handler, T state);
	}
}
