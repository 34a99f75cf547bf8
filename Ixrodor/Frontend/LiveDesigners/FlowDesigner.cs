/*
 * Base for designers that stack messages in one virtual window. Messages are placed on the canvas
 * with a font-relative margin, created by the subclass and coloured here, then queued into the
 * window. Each layout pass removes expired messages, and drawing squeezes them vertically when the
 * window outgrows the view.
 */
using System;
using System.Drawing;
using System.Linq;

using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Ixrodor.Frontend.Configuration;

namespace Ixrodor.Frontend.LiveDesigners
{
	/// <summary>暗黙的な領域を使用する汎用的な流星派生レイアウトクラスです。</summary>
	abstract class FlowDesigner : LiveDesigner
	{
		/// <summary>暗黙的な領域です。</summary>
		protected readonly Visualet virtwnd = new Visualet();

		/// <summary>流星デザイナを初期化します。</summary>
		public FlowDesigner(Device refsurface) : base(refsurface) { }

		/// <summary>関連するリソースを開放します。</summary>
		protected override void DisposeSelf()
		{
			this.virtwnd.Dispose();
			base.DisposeSelf();
		}


		/// <summary>このインスタンスの<see cref="Settings"/>からメッセージの配置位置を求めます。</summary>
		protected override bool LocateMessage(ref Rectangle rect)
		{
			// Distance is a percent of the font height, so a font height of 20 with Distance 50
			// gives a margin of 10 above and below.
			int margin = (int)(this.NormalFont.Height * this.Settings.Distance / 100f);

			var layout = rect;
			layout.Y -= margin;
			layout.Height += margin * 2;

			LocateMessage(ref layout, this.canvas);

			// Shift back by the margin so the message sits inside the padded slot that was found.
			rect.Y = layout.Y + margin;

			if (rect.Bottom < this.Height)
				return true;

			return this.LocateOverflowingMessage(ref rect);
		}

		/// <summary>過剰な位置にあるメッセージを配置できるか調べます。</summary>
		protected abstract bool LocateOverflowingMessage(ref Rectangle rect);

		/// <summary>新しいメッセージを作成します。</summary>
		protected sealed override LiveMessage CreateMessage(Message message, string msg, TextFormat font, Rectangle rect)
		{
			var m = this.CreateMessageImpl(msg, rect);
			m.MoveTo(rect.Location);

			var color = this.GetMessageColor(message);
			var edge = this.GetEdgeColor(message);
			m.Redraw(font, color, edge);
			return m;
		}

		/// <summary>派生クラスによって新しいメッセージを作成します。</summary>
		protected abstract LiveMessage CreateMessageImpl(string msg, Rectangle rect);

		/// <summary>レンダリング先を設定します。</summary>
		protected override void BindSurface(Device device, Canvas canvas, Surface surface)
		{
			base.BindSurface(device, canvas, surface);
			this.virtwnd.Bind(device, canvas, surface);
		}

		/// <summary>受信済みメッセージを追加します。</summary>
		protected override void AppendMessage(LiveMessage msg)
		{
			this.virtwnd.EnqueueChild(0, msg);
		}



		/// <summary>レンダリングの準備をします。</summary>
		public sealed override bool LayoutSelf(DrawContext context)
		{
			// Messages queued by AppendMessage are accepted into virtwnd with the current device,
			// canvas and surface before the virtual window is laid out.
			base.LayoutSelf(context);
			this.virtwnd.AcceptNewChildren(context.Device, context.Canvas, context.Surface);

			return LayoutVirtualWindow(context);
		}


		/// <summary>表示領域を仮想ウィンドウサイズから表示必要サイズにキャストします。</summary>
		protected virtual bool LayoutVirtualWindow(DrawContext context)
		{
			this.virtwnd.SizeTo(this.Width, this.Height);

			for (int i = 0; i < this.virtwnd.ChildCount; i++)
			{
				var msg = (LiveMessage)this.virtwnd.GetChildAt(i);

				if (msg == null)
					break;

				bool cont = msg.LayoutSelf(context);

				// A message whose own layout returns false is taken out of the window and disposed
				// here.
				if (!cont)
				{
					this.virtwnd.RemoveChild((Visualet)msg);
					msg.Dispose();
				}
			}

			return true;
		}


		///<summary>表示用バッファに文字を描画します。</summary>
		protected override void Draw(DrawContext context)
		{
			// Float division keeps the ratio, and the cap at 1 means messages are only ever
			// squeezed: a view 600 high with a window 800 high gives 0.75.
			float h = (float)this.Height / this.virtwnd.Height;
			h = Math.Min(1, h);

			for (int i = 0; i < this.virtwnd.ChildCount; i++)
			{
				var msg = (LiveMessage)this.virtwnd.GetChildAt(i);

				if (msg == null)
					return;

				// Reset for each message so scale and offset do not accumulate across messages.
				context.Context.ResetTransform();
				context.Context.ScaleTransform(1, h);
				context.Context.TranslateTransform(msg.X, msg.Y);

				msg.Draw(context.Context, context.Time);
			}
		}
	}
}
