/*
 * Abstract factory that reports a view style and builds its designer for a device.
 */
namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    using Ixrodor.Gfx;

    abstract class LiveDesignerFactory
    {
        public abstract ViewStyle ViewStyle { get; }

        public abstract LiveDesigner Produce(Device refsurface);
    }
}
