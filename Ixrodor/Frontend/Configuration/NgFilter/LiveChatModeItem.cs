/*
 * Pairs a LiveChatMode with its Japanese display label; Text is worked out from Value on every
 * read, so changing Value changes the label shown.
 */
using System;

namespace Ixrodor.Frontend.Configuration.NgFilter
{
	public class LiveChatModeItem
	{
		public static string GetUIText(LiveChatMode value)
		{
			switch (value)
			{
				case LiveChatMode.Overlay:
					return "ニコニコ";
				case LiveChatMode.Balloon:
					return "バルーン";
				case LiveChatMode.Bbs:
					return "掲示板";
				case LiveChatMode.ALL:
					return "すべて";
				default:
					// Only the four listed modes have labels; any other value throws, so reading
					// Text fails for it.
					throw new ArgumentException();
			}
		}

		public LiveChatModeItem()
		{
		}

		public LiveChatMode Value
		{
			get;
			set;
		}

		public string Text
		{
			get { return GetUIText(this.Value); }
		}
	}
}
