/*
 * A singleton injectable factory that creates a NicoDesigner for a given device and reports the
 * Nico view style.
 */
using DiFramework;
using Ixrodor.Frontend.Configuration.Settings.LiveStyles;

namespace Ixrodor.Frontend.LiveDesigners {
	[Injectable(Singleton = true)]
	internal class NicoFactory : LiveDesignerFactory {
		public NicoFactory() {
		}
		public override LiveDesigner Produce(Gfx.Device refsurface) {
			return new NicoDesigner(refsurface);
		}
		public override ViewStyle ViewStyle {
			get { return ViewStyle.Nico; }
		}
	}
}
