/*
 * Replays a fixed comment array as if it were arriving live by shifting each recorded time by
 * timeOffset; a comment is due once its time is at or before PlayTime. Pause and Play adjust the
 * offset under a lock on the instance, so a pause freezes the replay position.
 */
using System;

namespace Ixrodor.Providers
{
	public class DatArticlePlayer : ArticleReader
	{
		private readonly Article article;
		private readonly CommentContents[] comments;
		private int readCount;

		private DateTime pauseTime;
		private TimeSpan timeOffset;

		
		public DatArticlePlayer(Article article, CommentContents[] comments, TimeSpan offset)
		{
			this.article = article;
			this.comments = comments;
			this.timeOffset = offset;
			
			// Starting paused sets pauseTime, so nothing is delivered until Play is called.
			Pause();
		}

		protected override void DisposeImpl()
		{			
		}
		
		public bool Playing {
			get; private set;
		}

		public DateTime PlayTime {
			get {
				lock (this)
				{
					if (Playing) {
						return Chronos.UtcNow - timeOffset;
					}
					else {
						return pauseTime - timeOffset;
					}
				}
			}
		}
		
		public override void Reset()
		{
			readCount = 0;
		}

		public void Play()
		{
			lock (this) {
				// Adds the paused span to the offset, so after a 5 s pause every remaining comment
				// becomes due 5 s later.
				timeOffset += (Chronos.UtcNow - pauseTime);
				Playing = true;
			}
		}
		
		public void Pause()
		{
			lock (this) {
				Playing = false;
				pauseTime = Chronos.UtcNow;
			}
		}

		public override void GetNewComments<T>(CommentArchiveHandler<T> handler, T state)
		{
			CommentArchive archive = new CommentArchive();
			archive.RequestTime = Chronos.UtcNow;
			lock (this) {
				CommentContents comment;
				archive.ServerClockChanged = true;
				archive.ServerTime = PlayTime;
				archive.ResponseTime = Chronos.UtcNow;
				
				if (Playing) {
					while (readCount < comments.Length) {
						comment = comments[readCount];
						// The comment at index 0 is delivered as soon as playback runs, whatever
						// its time.
						if (readCount > 0) {
							DateTime? commentPlayableTime = comment.Time + timeOffset;
							if (commentPlayableTime > Chronos.UtcNow) {
								break;
							}
						}
						archive.Add(comment.Source);
						readCount++;
					}
				}
			}

			handler(archive, null, state);
		}
	}
}
