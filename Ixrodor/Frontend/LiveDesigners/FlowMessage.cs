/*
 * Shows a message that stacks below its predecessor and fades out over a configured passing time.
 * The constructor sets an expiry on the performance counter. Layout places the message under the
 * previous one until that one is disposed, then reports whether it is still alive. FlowFactory
 * supplies the designer for the Flow view style.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using Ixrodor.Visualite;

using Nicort.Win32;

namespace Ixrodor.Frontend.LiveDesigners
{
	internal sealed class FlowMessage : LiveMessage
	{
		public FlowMessage(FlowDesigner designer, FlowMessage previous, MessageType type, string msg, Bitmap surface,
		                   Size size, bool condence)
			: base(type, msg, surface, size, condence)
		{
			this.designer = designer;
			this.previous = previous;
			// The lifetime in counter ticks is the passing time multiplied by the counter
			// frequency. The expiry is the current count plus that.
			Tmax = (long)(Ixrodor.Win32.Kernel32.PerformanceFrequency *
			              Program.Preferences.OverlayWindow.FlowStyle.PassingTime);
			Kernel32.QueryPerformanceCounter(out LifeTime);
			LifeTime += Tmax;
		}
		protected override bool
			LayoutSelf(Visualet mother, long time)
		{
			if (previous != null)
				if (previous.Disposed)
				{
					previous = null;
					MoveTo(0, 0);
				}
				else
				{
					int r = Program.Preferences.OverlayWindow.FlowStyle.Distance;
					// Distance is a percentage of font height, so 50 with a 16 px font gives an 8
					// px gap.
					r = designer.Font.Height * r / 100;
					MoveTo(0, previous.Y1 + r);
				}
			Size rs = RenderingSize;
			SizeTo(Math.Min(mother.Width, rs.Width), rs.Height);
			// Returns false once the counter passes the expiry.
			return time < LifeTime;
		}
		protected override void Draw(Graphics g, Point cursorpos, long time)
		{
			Draw(g, time);
		}
		public void Draw(Graphics g, long time)
		{
			if (!Program.Preferences.AlphaBlending)
			{
				g.DrawImage(Image, new Rectangle(Point.Empty, Size));
				return;
			}
			long tr = LifeTime - time;
			// d rises from 0 at creation to 1 at expiry. Halfway, alpha is 1 − 0.125 = 0.875, then
			// scaled by the overlay transparency.
			float d = 1.0f - ((float)tr) / Tmax;

			cm.Matrix33 = 1 - d * d * d;
			cm.Matrix33 *= 1 - Program.Preferences.OverlayWindow.Transparency / 100.0f;
			ia.SetColorMatrix(cm);
			Rectangle r = new Rectangle(Point.Empty, Size);
			g.DrawImage(Image, r, 0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel, ia);
		}
		/// <summary>
		/// Both objects are shared by all instances, and Matrix33 is rewritten just before each
		/// blended draw.
		/// </summary>
		private static readonly ImageAttributes ia;
		private static readonly ColorMatrix cm;
		static FlowMessage()
		{
			ia = new ImageAttributes();
			cm = new ColorMatrix();
			cm.Matrix00 = 1;
			cm.Matrix11 = 1;
			cm.Matrix22 = 1;
			cm.Matrix33 = 1;
			cm.Matrix44 = 1;
		}

		private readonly FlowDesigner designer;
		private readonly long Tmax;
		private readonly long LifeTime;
		private FlowMessage previous;
	}

	[DiFramework.Injectable(Singleton = true)]
	internal class FlowFactory : LiveDesignerFactory
	{
		public override ViewStyle ViewStyle
		{
			get { return ViewStyle.Flow; }
		}
		public override LiveDesigner Produce(LiveDesigner previous, Bitmap refsurface)
		{
			return new FlowDesigner(previous, refsurface, false);
		}
	}
}
