/*
 * Abstract base that keeps a shared DynamicCanvas; each subclass reports its rectangle at a given
 * time.
 */
using System.Drawing;

namespace Ixrodor.Frontend.LiveDesigners
{
    public abstract class DynamicFrame
    {
        public DynamicCanvas canvas;
        public DynamicFrame(DynamicCanvas canvas)
        {
            this.canvas = canvas;
        }
        public abstract Rectangle GetLocation(long time);
    }
}
