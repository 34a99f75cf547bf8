/*
 * Describes a rectangle that moves left at constant speed from the moment it is created, crossing
 * 640 plus its own width in pixels over PassingTime. GetLocation derives the position from
 * performance-counter ticks.
 */
using System.Drawing;
using Ixrodor.Frontend.Properties;
using Ixrodor.Visualite;
using Nicort.Win32;
using Ixrodor.Frontend.Visualets.Overlay;
using Nicort.NicoNico.Fundamental;

namespace Ixrodor.Frontend.LiveDesigners
{
	class NicoFrame : DynamicFrame
	{
		public readonly Rectangle	rc;	// Location
		public readonly Vector		v;	// Velocity
		public readonly long		t0;
		public readonly string		text;

		public NicoFrame(DynamicCanvas canvas, Rectangle rc, string text) : base(canvas) {
			double			passingTime	= Program.Preferences.OverlayWindow.NicoStyle.PassingTime;
			// A width of 160 and a PassingTime of 4 give vx = -800 / 4 = -200.
			double			vx			= -(640 + rc.Width) / passingTime;
			double			vy			= 0;
			this.rc						= rc;
			this.v.x					= vx;
			this.v.y					= vy;
			this.t0 					= Kernel32.PerformanceCounter;
			this.text					= text;
		}

		public override string ToString() {
			return this.text;
		}

		public override Rectangle GetLocation(long time) {
			Rectangle rt = rc;
			// Elapsed ticks are divided by PerformanceFrequency and multiplied by the velocity;
			// the int cast truncates toward zero.
			rt.X += (int)(this.v.x * (time - this.t0) / Kernel32.PerformanceFrequency);
			rt.Y += (int)(this.v.y * (time - this.t0) / Kernel32.PerformanceFrequency);
			return rt;
		}
	}
}
