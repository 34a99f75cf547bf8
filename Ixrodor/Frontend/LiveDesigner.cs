/*
 * Lays out overlay comments on a shared DynamicCanvas and leaves each message's placement and
 * drawing to subclasses. Receive measures a message with the normal or half-size font, asks the
 * subclass for a free frame and a LiveMessage, and queues the result. LayoutSelf later drains that
 * queue into AppendMessage. Both fonts stay null until RefreshFont runs. Message bitmaps are
 * leased and returned in pairs, either through a reusing cache or by creating and disposing each
 * one.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Gfx;
using Ixrodor.Visualite;

using Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners;

namespace Ixrodor.Frontend
{
	/// <summary>右左流れるコメント、上下浮遊するコメント</summary>
	internal abstract class LiveDesigner : Visualet
	{
		private readonly BitmapCache surfacecache;
		protected readonly DynamicCanvas canvas = new DynamicCanvas();
		/// <summary>
		/// A ConcurrentQueue lets Receive enqueue while LayoutSelf dequeues.
		/// </summary>
		private readonly ConcurrentQueue<LiveMessage> queue = new ConcurrentQueue<LiveMessage>();

		private readonly Random rnd = new Random();

		public abstract Configuration.Settings.LiveStyles.LiveStyleSettings Settings { get; }

		public LiveDesigner(Device device)
		{
			this.surfacecache = new BitmapCache(device);
		}

		protected override void DisposeSelf()
		{
			surfacecache.Dispose();
			base.DisposeSelf();
		}

		private TextFormat normalFont;
		public TextFormat NormalFont
		{
			get { return normalFont; }
		}
		private TextFormat shrinkFont;
		public TextFormat ShrinkFont
		{
			get { return shrinkFont; }
		}
		public bool CacheMessageCanvas { get; set; }
		protected virtual bool LayoutFromBottomToTop { get { return Program.Preferences.OverlayWindow.LayoutFromBottom; } }

		protected Canvas LeaseBitmap(int minWidth, int minHeight)
		{
			if (CacheMessageCanvas)
			{
				return surfacecache.LeaseBitmap(minWidth, minHeight);
			}
			return surfacecache.CreateCompatibleBitmap(minWidth, minHeight);
		}
		/// <summary>
		/// Every canvas from LeaseBitmap must come back here; with caching off it is disposed, so
		/// the caller must not use it afterwards.
		/// </summary>
		public void ReturnBitmap(Canvas canvas)
		{
			if (CacheMessageCanvas)
			{
				surfacecache.ReturnBitmap(canvas);
			}
			else
			{
				canvas.Dispose();
			}
		}

		protected override InteractionVariation GetInteractionTypeAt(float x, float y)
		{
			return InteractionVariation.Simple;
		}

		/// <summary>
		/// The old fonts are disposed before they are replaced. If the preferred font cannot be
		/// made, defaultFont is used. The shrink font keeps the family and weight at half the size,
		/// so 24pt becomes 12pt.
		/// </summary>
		public void RefreshFont(Device device, Ixrodor.Gfx.TextFormat defaultFont)
		{
      Utility.DisposeIfNotNull(normalFont);
      Utility.DisposeIfNotNull(shrinkFont);
			try
			{
				normalFont = Program.Preferences.OverlayWindow.Font.CreateFont(device, defaultFont);
			}
			catch
			{
				normalFont = defaultFont;
			}
			try
			{
				shrinkFont = device.CreateTextFormat
				(
				  normalFont.FamilyName,
				  normalFont.Weight,
				  normalFont.SizeInPoints * 0.5f
				);
			}
			catch
			{
				shrinkFont = defaultFont;
			}
		}

		/// <summary>当たり判定用の矩形</summary>
		protected virtual RectangleF GetCollisionRect(Message message, bool condence, ref RectangleF rc)
		{
			return rc;
		}

		public virtual void Receive(Message message, string s)
		{
			TextFormat font;
			bool condence = LiveMessage.Condence(s, canvas);
			message.Condence = condence;
			if (condence)
			{
				font = ShrinkFont;
			}
			else
			{
				font = NormalFont;
			}

			RectangleF rc = RectangleF.Empty;
			try
			{
				rc.Size = LiveMessage.MeasureSize(s, font);
			}
			catch (NullReferenceException)
			{
				return;
			}
			if (LayoutFromBottomToTop)
			{
				rc.Y = this.Height - rc.Height;
			}
			RectangleF collision = GetCollisionRect(message, condence, ref rc);

			bool treatasmine = Program.Preferences.TreatAsMyComment(message);
			bool treatasreply = Program.Preferences.TreatAsReplyToMe(message);
			
			// The user's own comments and replies to the user are placed with keepAttention set.
			var frame = LocateMessage(s, rc, collision, treatasmine || treatasreply);
			if (frame == null) { return; }
			try
			{
				// If building the message throws, it is silently not shown.
				LiveMessage msg = CreateMessage(message, s, font, frame);
				queue.Enqueue(msg);
			}
			catch (Exception)
			{
			}
		}

		protected abstract DynamicFrame LocateMessage(string msg, RectangleF rect, RectangleF collision, bool keepAttention);
		protected abstract LiveMessage CreateMessage(Message message, string text, TextFormat font, DynamicFrame frame);

		protected override bool LayoutSelf(Visualet mother, long time)
		{
			// The area is inset by 3 pixels at the left and top, so a 640x480 parent gives a
			// 634x468 area at (3,3).
			this.MoveTo(3, 3);
			this.SizeTo(mother.Width - 6, mother.Height - 12);

			LiveMessage m;
			while (queue.TryDequeue(out m))
			{
				AppendMessage(m);
			}
			return true;
		}

		protected abstract void AppendMessage(LiveMessage msg);

		public ContextMenuStrip CommentMenu;
		protected System.Drawing.Color GetMessageColor(Message message)
		{
			return Program.Preferences.OverlayWindow.FontColor;
		}

		protected System.Drawing.Color GetEdgeColor(Message message)
		{
			return Program.Preferences.OverlayWindow.FontEdgeColor;
		}

		protected static TResult LocateMessage<TResult, TUserInfo>
		(
			ref RectangleF rect,
			DynamicCanvas canvas,
			long t0, long t1,
			bool bottomToTop,
			NoIntersectionCallback<TResult, TUserInfo> callback,
			TUserInfo userInfo
		)
		{
			DynamicFrame frame;
			TResult result;
			// Moves rect vertically until no frame intersects it between t0 and t1. Going down, a
			// blocker whose bottom lies below rect.Y pushes rect to that bottom; otherwise rect
			// steps down one height. For example, rect at Y 0 with height 20 and a blocker
			// spanning 0 to 24 moves to Y 24. Going up mirrors this with the blocker's top. The
			// result comes from the final intersection test.
			while ((frame = canvas.IntersectsWith(rect, t0, t1, callback, out result, userInfo)) != null)
			{
				RectangleF rcOld = frame.GetLocation(t0);
				if (bottomToTop)
				{
					if (rcOld.Top < rect.Y)
					{
						rect.Y = rcOld.Top;
					}
					else
					{
						rect.Y -= rect.Height;
					}
				}
				else
				{
					if (rcOld.Bottom > rect.Y)
					{
						rect.Y = rcOld.Bottom;
					}
					else
					{
						rect.Y += rect.Height;
					}
				}
			}
			return result;
		}
	}
}
