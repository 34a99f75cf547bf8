/*
 * Abstract text-drawing backend: make fonts and canvases, draw text and copy results to a Bitmap,
 * with fonts and canvases passed as untyped objects.
 */
using System.Drawing;
using Ixrodor.Frontend.Configuration;

namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    public abstract class FontToolkit
    {
        public abstract object CreateFont(FontSettings fontdesc);
        public abstract object CreateCanvas(int width, int height);
        public abstract void DrawText(object canvas, object font, string text);
        public abstract void BitBlt(object canvas, Bitmap surface);
    }
}
