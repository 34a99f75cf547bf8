/*
 * Renders outlined text with WPF and hands the pixels to GDI+. CreateCanvas makes a premultiplied
 * 32-bit bitmap, and DrawText renders the text into it, filled with the configured font color at
 * the configured size and traced with a 1-unit black outline. BitBlt then copies the whole bitmap
 * into a GDI+ Bitmap locked in the matching premultiplied format.
 */
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Ixrodor.Frontend.Configuration;
using System.Windows;
using SDC = System.Drawing;
using System.Windows.Interop;
using System.Windows.Shapes;

namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners {
    public class WpfFontToolkit : FontToolkit {
        /// <summary>
        /// The settings argument is ignored: every call returns the same fixed family in ExtraBold.
        /// </summary>
        public override object CreateFont(FontSettings fontdesc) {
            var style = FontStyles.Normal;
            var weight = FontWeights.ExtraBold;
            return new Typeface(new FontFamily("ＭＳ Ｐゴシック"), style, weight, FontStretches.Normal);
        }
        public override object CreateCanvas(int width, int height) {
            var dib = new RenderTargetBitmap(width, height, 96.0, 96.0, PixelFormats.Pbgra32);
            return dib;
        }

        public override void DrawText(object canvas, object font, string text) {
            var color = Program.Preferences.OverlayWindow.FontColor;
            var backColor = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));

            var ft1 = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                (Typeface)font, Program.Preferences.OverlayWindow.Font.Size, backColor);

            // The glyph outline at the same origin, stroked after the fill so the edge sits on top
            // of it.
            var tg = ft1.BuildGeometry(new Point(0, 0));

            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen()) {
                var pen = new Pen(Brushes.Black, 1);
                dc.DrawText(ft1, new Point(0, 0));
                dc.DrawGeometry(null, pen, tg);
            }
            ((RenderTargetBitmap)canvas).Render(dv);
        }
        public override void BitBlt(object canvas, SDC.Bitmap surface) {
            var src = (RenderTargetBitmap)canvas;
            var dv = System.Windows.Media.Imaging.BitmapFrame.Create(src);

            var rect = new SDC.Rectangle(SDC.Point.Empty, surface.Size);
            var bmpdata = surface.LockBits(rect, SDC.Imaging.ImageLockMode.WriteOnly, SDC.Imaging.PixelFormat.Format32bppPArgb);

            // Int32Rect.Empty copies the whole source; the buffer size given is the surface's
            // stride times its height.
            dv.CopyPixels(System.Windows.Int32Rect.Empty, bmpdata.Scan0, bmpdata.Stride * bmpdata.Height, bmpdata.Stride);

            surface.UnlockBits(bmpdata);
        }
    }
}
