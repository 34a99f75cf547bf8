/*
 * Formats live messages in the Nico style, using the Nico style preferences as its settings.
 * Unless multi-line display is on, incoming text has its line breaks removed before the base flow
 * designer takes it. A message that overflows the normal flow is given a random vertical position,
 * and the overlay's constraint level decides whether that spot is accepted. Each message is built
 * from a NicoFrame added to the shared canvas and a bitmap compatible with the surface cache.
 */
using System;
using System.Drawing;
using System.Linq;
using Ixrodor.Frontend.Configuration.Settings.LiveStyles;
using Ixrodor.Gfx;
using Nicort.Win32;

namespace Ixrodor.Frontend.LiveDesigners {
	internal sealed class NicoDesigner : FlowDesigner {
		#region [Settings]
		public override LiveStyleSettings Settings {
			get {
				return Program.Preferences.OverlayWindow.NicoStyle;
			}
		}
		#endregion
		#region プロパティ
		private readonly Random rnd = new Random();
		#endregion
		#region 構築
		public NicoDesigner(Device refsurface)
				: base(refsurface) {
		}
		#endregion
		#region メソッド
		public override void Receive(Message message, string s) {
			if (!Program.Preferences.OverlayWindow.NicoStyle.MultiLine) {
				// Only Environment.NewLine sequences are removed, so the lines join with no
				// separator between them.
				s = s.Replace(Environment.NewLine, string.Empty);
			}
			base.Receive(message, s);
		}

		protected override bool LocateOverflowingMessage(ref Rectangle rect) {
			// Random.Next excludes its upper bound, and Math.Max keeps that bound at 0 for a
			// message taller than the area, in which case Next(0, 0) returns 0.
			rect.Y = this.rnd.Next(
				0, Math.Max(0, base.Height - rect.Height));

			switch (Program.Preferences.OverlayWindow.ConstraintLevel) {
			case ConstraintLevel.Permissive:
				// 自由
				return true;

			case ConstraintLevel.Readable:
				// 可読
				int n = this.canvas.GetIntersectCount(rect, Kernel32.PerformanceCounter);
				// A spot is accepted when it intersects at most two existing frames.
				return n <= 2;

			case ConstraintLevel.Liminary:
				// ギリギリ
				return false;

			default:
				// Any constraint level not handled above throws.
				throw new InvalidOperationException();
			}
		}
		protected override LiveMessage CreateMessageImpl(string msg, Rectangle rect) {
			NicoFrame frame = new NicoFrame(this.canvas, rect, msg);
			canvas.Add(frame);

			// フレームの中身を作る。
			var compatible = surfacecache.CreateCompatibleBitmap(rect.Size);

			return new NicoMessage(
				this,
				msg,
				compatible,
				frame);
		}
		#endregion
	}
}
