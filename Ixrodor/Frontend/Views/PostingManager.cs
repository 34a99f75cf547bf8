using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ixrodor.Frontend.Views.OverlayView;
using Ixrodor.Providers;

namespace Ixrodor.Frontend.Views
{
	/// <summary>
	/// The posting window of one live window and the comments posted from it. A posted comment
	/// is announced until it comes back from its thread, where it is marked as the user's own;
	/// from then on a comment whose anchor points at its number is a reply to the user.
	/// </summary>
	public class PostingManager
	{
		private readonly ThreadManager manager;
		private readonly List<KeyValuePair<ArticleKey, string[]>> announced = new List<KeyValuePair<ArticleKey, string[]>>();
		private readonly List<KeyValuePair<ArticleKey, int>> posted = new List<KeyValuePair<ArticleKey, int>>();
		private PostingForm form;

		public PostingManager(ThreadManager manager)
		{
			this.manager = manager;
		}

		/// <summary>
		/// The window's scheduler gives the comments to check; posting itself needs only the
		/// thread manager.
		/// </summary>
		public PostingManager(ThreadManager manager, DataScheduler scheduler)
			: this(manager)
		{
		}

		/// <summary>
		/// Opens the posting window over the owner, or brings the open one forward.
		/// </summary>
		public void Show(IWin32Window owner)
		{
			if (!CheckCondition(owner, true))
			{
				return;
			}
			if (form == null)
			{
				form = new PostingForm(this, manager);
				form.FormClosed += (sender, e) => form = null;
				form.Show(owner);
			}
			form.Activate();
		}

		/// <summary>
		/// Opens the posting window on the comment's thread with an anchor to it in the body.
		/// </summary>
		public void ShowForReply(IWin32Window owner, Message msg)
		{
			Show(owner);
			if (form != null)
			{
				form.ReplyTo(msg.ArticleKey, msg.Number);
			}
		}

		/// <summary>
		/// Closes the posting window (its bounds are kept in the preferences).
		/// </summary>
		public void Hide()
		{
			if (form != null)
			{
				form.Close();
			}
		}

		/// <summary>
		/// Whether a thread is followed to post to; when not, says so if asked. An open window's
		/// thread list is brought up to date.
		/// </summary>
		public bool CheckCondition(IWin32Window owner, bool showError)
		{
			if (manager.GetMonitoringArticles().Length == 0)
			{
				if (showError)
				{
					MessageBox.Show(owner, "スレッドをモニタしていません。", "書き込み");
				}
				return false;
			}
			if (form != null)
			{
				form.UpdateArticleListAsync();
			}
			return true;
		}

		/// <summary>
		/// Called by the posting window when the board took a comment.
		/// </summary>
		internal void Announce(ArticleKey key, string[] body)
		{
			lock (announced)
			{
				announced.Add(new KeyValuePair<ArticleKey, string[]>(key, body.Select(line => line.Trim()).ToArray()));
			}
		}

		/// <summary>
		/// Whether the message is a comment announced on its thread; it is then no longer
		/// announced and its number is the user's.
		/// </summary>
		public bool CheckAndRemove(ArticleKey key, Message message)
		{
			lock (announced)
			{
				int i = announced.FindIndex(item => item.Key == key && item.Value.SequenceEqual(message.Body.Select(line => line.Trim())));
				if (i < 0)
				{
					return false;
				}
				announced.RemoveAt(i);
				posted.Add(new KeyValuePair<ArticleKey, int>(key, message.Number));
				return true;
			}
		}

		/// <summary>
		/// Whether an anchor of the body points at a comment of the user on the thread.
		/// </summary>
		public bool PointsToPostedComment(ArticleKey key, string[] body)
		{
			return body.Any(line => NichannelUtil.MatchAnchorRange(line).Any(range => PointsToPostedComment(key, range)));
		}

		public bool PointsToPostedComment(ArticleKey key, CommentRange range)
		{
			lock (announced)
			{
				return posted.Any(item => item.Key == key && range.StartNumber <= item.Value && item.Value <= range.LastNumber);
			}
		}
	}
}
