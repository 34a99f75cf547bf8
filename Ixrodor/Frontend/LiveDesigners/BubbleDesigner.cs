/*
 * Lays out flowing messages as speech bubbles. Each message gets a BubbleFrame added to the shared
 * canvas and a cache bitmap of its size. Messages below the view are accepted according to the
 * overlay's ConstraintLevel, and the virtual window height is eased toward what its children need.
 */
using System;
using System.Drawing;
using System.Linq;

using Ixrodor.Visualite;
using Ixrodor.Gfx;
using Nicort.Runtime;
using Ixrodor.Frontend.Configuration;

namespace Ixrodor.Frontend.LiveDesigners
{
	/// <summary>吹き出しレンダラを使用する流星デザイナです。</summary>
	class BubbleDesigner : FlowDesigner
	{
		///<summary>流星デザイナのインスタンスを初期化します。</summary>
		public BubbleDesigner(Device refsurface) : base(refsurface) { }

		///<summary>流星デザインの設定を返します。</summary>
		public override Settings.LiveStyles.LiveStyleSettings Settings
		{
			get { return Program.Preferences.OverlayWindow.FlowStyle; }
		}


		/// <summary>過剰な位置にあるメッセージを配置できるか調べます。</summary>
		protected override bool LocateOverflowingMessage(ref Rectangle rect)
		{
			// Permissive always places the message, Readable only while its bottom stays above
			// twice the view height, Liminary never, and any other level throws.
			switch (Program.Preferences.OverlayWindow.ConstraintLevel)
			{
			case ConstraintLevel.Permissive:
				return true;

			case ConstraintLevel.Readable:
				return rect.Bottom < this.Height * 2;

			case ConstraintLevel.Liminary:
				return false;

			default:
				throw new InvalidOperationException();
			}
		}

		/// <summary>このクラスによって新しい<see cref="BubbleMessage"/>を作成します。</summary>
		protected override LiveMessage CreateMessageImpl(string msg, Rectangle rect)
		{
			var frame = new BubbleFrame(this.canvas, rect, msg);
			this.canvas.Add(frame);

			var cache = this.surfacecache.CreateCompatibleBitmap(rect.Size);
			return new BubbleMessage(this, frame, msg, cache);
		}


		/// <summary>表示領域を仮想ウィンドウサイズから表示必要サイズにキャストします。</summary>
		protected override bool LayoutVirtualWindow(DrawContext context)
		{
			int min = 0;

			for (int i = 0; i < this.virtwnd.ChildCount; i++)
			{
				var child = this.virtwnd.GetChildAt(i);
				min = Math.Max(min, child.Y1);
			}

			// The target is the largest child Y1 but never less than the view height; min then
			// holds the gap from the current window height.
			min = Math.Max(min, this.Height);
			min = min - this.virtwnd.Height;

			// Grows by an eighth and shrinks by a twenty-fourth of the gap per pass, rounding away
			// from zero so any nonzero gap moves at least one pixel: a gap of 20 gives (20+7)/8 =
			// 3, a gap of -30 gives (-30-23)/24 = -2.
			if (min > 0)
			{
				min += 7;
				min /= 8;
			}
			else
			{
				min -= 23;
				min /= 24;
			}

			this.virtwnd.SizeTo(this.Width, this.virtwnd.Height + min);
			return true;
		}
	}
}
