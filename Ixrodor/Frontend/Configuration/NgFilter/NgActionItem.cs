/*
 * Pairs an NgAction with its Japanese display label. Text is worked out from Value on every read,
 * so the item can stand in a list while showing the action's name.
 */
using System;

namespace Ixrodor.Frontend.Configuration.NgFilter
{
	public class NgActionItem
	{
		public static string GetUIText(NgAction value)
		{
			switch (value)
			{
				case NgAction.Accept:
					return "コメントを受理";
				case NgAction.RemoveText:
					return "文字列を削除";
				case NgAction.ReplaceText:
					return "文字列を置換";
				case NgAction.IgnoreComment:
					return "コメントを無視";
				case NgAction.ReplaceComment:
					return "コメントを置換";
				default:
					// Only the five listed actions have labels; any other value throws, so reading
					// Text fails for it.
					throw new ArgumentException();
			}
		}

		public NgActionItem()
		{
		}

		public NgAction Value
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
