/*
 * A Visualet holding one overlay comment rendered into a Canvas that the owning designer lends out
 * and takes back on dispose. Static helpers measure text with the same edge padding that Render
 * uses for drawing, so the bitmap fits the text and its edge. BindSurface keeps a texture made
 * from that canvas for the current surface. Mouse handlers fill the designer's shared CommentMenu
 * with anchor previews on a right click and trigger its first item on a left double click. The
 * pointed and context-menu hooks are empty, for subclasses to override.
 */
namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    using Ixrodor.Frontend;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using Ixrodor.Gfx;
    using Ixrodor.Frontend.Configuration;
    using Ixrodor.Frontend.Configuration.Settings;
    using Ixrodor.Providers;
    using Ixrodor.Visualite;
    using Ixrodor.Visualite.Components;
    using Nicort.Win32;

    abstract class LiveMessage : Visualet
    {
        protected readonly LiveDesigner designer;
        /// <summary>
        /// The canvas is leased from the designer and handed back in DisposeSelf. Its size at
        /// construction also sets this visual's size.
        /// </summary>
        protected readonly Canvas Image;
        protected readonly Size ImageSize;
        /// <summary>
        /// Texture is rebuilt from Image every time a surface is bound and disposed when it is
        /// unbound.
        /// </summary>
        protected Texture Texture;
        /// <summary>
        /// Performance-counter ticks at construction.
        /// </summary>
        public readonly long CreationTime;
        public readonly Message Message;
        /// <summary>
        /// Tag starts as a copy of Message from the designer and is what the context menu receives
        /// as its Tag.
        /// </summary>
        public Message Tag;
        public readonly string Text;
        public readonly bool AsMyComment;
        public readonly bool AsReplyToMe;
        /// <summary>
        /// Set by FlowDesigner while this message is the one under the cursor.
        /// </summary>
        public bool IsPointed;

        /// <summary>
        /// Edge offset in points is the font size times the FontEdgeOffset percentage. A 20 pt font
        /// with offset 10 gives 2.
        /// </summary>
        private static float getShadowOffset(TextFormat font)
        {
            return font.SizeInPoints * Program.Preferences.OverlayWindow.FontEdgeOffset / 100;
        }

        public static Size MeasureSize(string s, TextFormat font)
        {
            var delta = getShadowOffset(font);
            return MeasureSize(s, font, delta);
        }

        /// <summary>
        /// Pads the measured text by the rounded-up offset on each side, then rounds up. Text
        /// 100.3×18.2 with delta 1.5 pads by 2 to give 105×23. Render draws at that same padding.
        /// </summary>
        public static Size MeasureSize(string s, TextFormat font, float delta)
        {
            var sz1 = font.MeasureText(s, float.PositiveInfinity, float.PositiveInfinity);
            var ceil = Math.Ceiling(delta);
            var width = Math.Ceiling(sz1.Width + ceil * 2);
            var height = Math.Ceiling(sz1.Height + ceil * 2);
            return new Size((int)width, (int)height);
        }

        private static float getShadowOffset(Font font)
        {
            return font.SizeInPoints * Program.Preferences.OverlayWindow.FontEdgeOffset / 100;
        }

        public static Size MeasureSize(string s, Graphics g, Font font)
        {
            var delta = getShadowOffset(font);
            return MeasureSize(s, g, font, delta);
        }

        /// <summary>
        /// The graphics settings come from the overlay preferences before measuring, so GDI
        /// measures with the same hints the text is drawn with.
        /// </summary>
        public static Size MeasureSize(string s, Graphics g, Font font, float delta)
        {
            g.TextRenderingHint = Program.Preferences.OverlayWindow.TextRenderingHint;
            g.SmoothingMode = Program.Preferences.OverlayWindow.RenderingSmoothingMode;
            g.PixelOffsetMode = Program.Preferences.OverlayWindow.RenderingPixelOffsetMode;
            var sz1 = g.MeasureString(s, font);
            var ceil = Math.Ceiling(delta);
            var width = Math.Ceiling(sz1.Width + ceil * 2);
            var height = Math.Ceiling(sz1.Height + ceil * 2);
            return new Size((int)width, (int)height);
        }

        /// <summary>
        /// Runs the text through a MeCabProxy, which is disposed afterwards. Any exception is
        /// written to the console and reported as false.
        /// </summary>
        public static bool Condence(string text, DynamicCanvas canvas)
        {
            try
            {
                using (var m = new MeCabProxy())
                    return m.Condense(text, canvas);
            }
            catch (AccessViolationException e)
            {
                Console.WriteLine("MeCab Failed: "+e.ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine("MeCab Failed: "+e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Whether the message counts as the user's own comment or as a reply to the user is
        /// decided once, here, and fixes the background Render draws.
        /// </summary>
        public LiveMessage(LiveDesigner designer, Message message, string text, Canvas surface)
        {
            this.designer = designer;
            this.Message = message;
            this.Text = text;
            this.AsMyComment = Program.Preferences.TreatAsMyComment(message);
            this.AsReplyToMe = Program.Preferences.TreatAsReplyToMe(message);
            this.Image = surface;
            this.ImageSize = surface.Size;
            this.SizeTo(this.ImageSize);
            this.CreationTime = Kernel32.QueryPerformanceCounter();
        }

        /// <summary>
        /// Unbinding first disposes the texture before the canvas goes back to the designer's pool.
        /// </summary>
        protected override void DisposeSelf()
        {
            BindSurface(null, null, null);
            this.designer.ReturnBitmap(this.Image);
            base.DisposeSelf();
        }

        public override bool OnMouseButtonDown(MouseContext context, float lx, float ly)
        {
            // Only a right click acts, and only when the designer has a comment menu. Other clicks
            // go to the base handler.
            if (context.ActionButton == MouseButtons.Right && this.designer.CommentMenu != null)
            {
                var rs = from line in this.Message.Source.Body
                         from range in NichannelUtil.MatchAnchorRange(line)
                         select range;
                // Gathers every anchor range from the source body lines.
                var cs = rs.ToList();
                // Walks from the end and removes any range that also occurs earlier, so the first
                // occurrence is kept. [3,5,3] becomes [3,5]. Index 0 has nothing before it and is
                // not checked.
                for (var i = cs.Count - 1; i > 0; i--)
                {
                    if (cs.IndexOf(cs[i], 0, i) >= 0)
                        cs.RemoveAt(i);
                }

                var menu = this.designer.CommentMenu;
                // Removes every item after the one keyed "anchorline". If that key is missing,
                // IndexOfKey gives -1 and the whole menu is cleared.
                var anchorIndex = menu.Items.IndexOfKey("anchorline");
                while (menu.Items.Count > anchorIndex + 1)
                    menu.Items.RemoveAt(menu.Items.Count - 1);

                var article = Service.SearchArticle(this.Message.ArticleKey);
                if (article != null)
                {
                    // Adds at most ten anchor preview items, in the order the anchors appear.
                    System.Windows.Forms.ToolStripMenuItem[] menus = (from range in cs
                                                  select this.GetAnchoringMenuItem(article, range)).Take(10).ToArray();
                    if (menus.Length != 0) menu.Items.AddRange(menus);
                    else menu.Items.Add("(No anchors)");
                }
                else
                {
                    menu.Items.Add("(No data)");
                }

                this.OnContextMenuShow();
                this.designer.CommentMenu.Tag = this.Tag;
                // The handler is added each time the menu is shown and removes itself when the
                // menu closes, so it runs once per showing.
                this.designer.CommentMenu.Closed += CommentMenu_Closed;
                this.designer.CommentMenu.Show(context.Form, context.X, context.Y);
                return true;
            }

            return base.OnMouseButtonDown(context, lx, ly);
        }

        /// <summary>
        /// Runs once per showing of the menu.
        /// </summary>
        private void CommentMenu_Closed(object sender, System.Windows.Forms.ToolStripDropDownClosedEventArgs e)
        {
            ((System.Windows.Forms.ContextMenuStrip)sender).Closed -= CommentMenu_Closed;
            this.OnContextMenuClosed();
        }

        protected virtual void OnContextMenuShow()
        {
        }

        protected virtual void OnContextMenuClosed()
        {
        }

        protected internal virtual void OnMousePointed(DrawContext context)
        {
        }

        protected internal virtual void OnMouseUnpointed(DrawContext context)
        {
        }

        /// <summary>
        /// Item text is the range followed by a short preview of the comment at its start number,
        /// or a marker when that comment is missing or is ASCII art.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem GetAnchoringMenuItem(Article article, CommentRange range)
        {
            if (article == null)
                throw new ArgumentNullException();
            var number = range.ToString();
            string body = "(not found)";
            var comment = article.FindComment(range.StartNumber);
            if (comment == null)
            {
                body = "(n/a)";
            }
            else if (BbsUtility.IsAsciiArt(comment.Body))
            {
                body = "(ASCII ART)";
            }
            else
            {
                // The preview takes up to five lines that are not blank once URLs are removed,
                // trimmed and joined with spaces.
                var br = from line in comment.Body
                         let line2 = BbsUtility.RemoveUrls(line)
                         where !string.IsNullOrWhiteSpace(line2)
                         let line3 = line2.Trim()
                         select line3;
                body = string.Join(" ", br.Take(5));
                // Anything longer than 40 characters is cut to 40 and ends in "...".
                if (body.Length > 40) body = body.Substring(0, 40) + "...";
            }
            return new System.Windows.Forms.ToolStripMenuItem(number + " " + body);
        }

        /// <summary>
        /// A left double click runs the menu's first item with this message's Tag, without opening
        /// the menu.
        /// </summary>
        public override bool OnMouseDoubleClick(MouseContext context, float lx, float ly)
        {
            if (context.ActionButton == MouseButtons.Left && this.designer.CommentMenu != null)
            {
                this.designer.CommentMenu.Tag = this.Tag;
                this.designer.CommentMenu.Items[0].PerformClick();
                return true;
            }
            return base.OnMouseDoubleClick(context, lx, ly);
        }

        /// <summary>
        /// Disposes any old texture before rebinding. A null surface, as passed by DisposeSelf,
        /// just releases it.
        /// </summary>
        protected override void BindSurface(Device device, Canvas canvas, Surface surface)
        {
            Utility.DisposeIfNotNull(this.Texture);
            this.Texture = null;
            base.BindSurface(device, canvas, surface);
            // A new texture is built from Image for each non-null surface.
            if (surface != null)
            {
                this.Texture = surface.CreateTexture(this.Image);
            }
        }

        public void DrawInContext(DrawContext context)
        {
            this.Draw(context);
        }

        /// <summary>
        /// Redraws the whole bitmap: clear, an optional background, then the text.
        /// </summary>
        public void Render(TextFormat font, Color foreColor, Color edgeColor)
        {
            var delta = getShadowOffset(font);
            using (var surface = this.Image.CreateSurface(false))
            using (var g = surface.BeginDraw())
            {
                g.Clear();
                // The own-comment blue wins when a message is both the user's own and a reply to
                // the user.
                if (this.AsMyComment)
                    g.Fill(surface.Toolkit.BlueBrush, this.ContentBox);
                else if (this.AsReplyToMe)
                    g.Fill(surface.Toolkit.RedBrush, this.ContentBox);

                // The text is drawn with the same edge offset MeasureSize padded for.
                RenderText(this.Text, g, font, surface.CreateSharedBrush(foreColor), surface.CreateSharedBrush(edgeColor), delta);
            }
        }

        /// <summary>
        /// Text starts at the rounded-up offset on both axes, leaving room for the edge. Edging
        /// depends on the FontEdged preference.
        /// </summary>
        private static void RenderText(string s, Context g, TextFormat font, Ixrodor.Gfx.Brush brush, Ixrodor.Gfx.Brush edge, float delta)
        {
            var ceil = (int)Math.Ceiling(delta);
            if (Program.Preferences.OverlayWindow.FontEdged)
                g.DrawEdgedText(s, font, brush, edge, ceil, ceil, delta);
            else
                g.DrawString(s, font, brush, ceil, ceil);
        }
    }
}
