/*
 * A label showing ">>range" for one anchor in a comment message. It sits to the right of the
 * previous anchor label, or above and left of its owner message when it is the first. With
 * showContents it also carries a preview label of the anchored comment as a child at order -100. A
 * left click adds one label per comment in the range above the click point, and those last until
 * mouse capture is lost.
 */
using System.Linq;
using Ixrodor.Providers;
using Ixrodor.Visualite;
using Ixrodor.Visualite.Components;

namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    class NicoAnchor : Label
    {
        private readonly ArticleKey articleKey;
        private readonly CommentRange range;
        private readonly NicoMessage owner;
        /// <summary>
        /// previous is the anchor label before this one in the same owner, used to place this one
        /// to its right.
        /// </summary>
        private readonly Visualet previous;
        private readonly Label body;

        /// <summary>
        /// The label is semi-transparent gray with white text and a half-transparent black edge.
        /// </summary>
        public NicoAnchor(ArticleKey article, CommentRange range, NicoMessage owner, bool showContents, Visualet previous)
        {
            this.articleKey = article;
            this.range = range;
            this.owner = owner;
            this.previous = previous;
            this.SetFillColor(System.Drawing.Color.FromArgb(128, System.Drawing.Color.Gray));
            this.SetForeColor(System.Drawing.Color.FromArgb(255, System.Drawing.Color.White));
            this.SetEdgeColor(System.Drawing.Color.FromArgb(128, System.Drawing.Color.Black));
            this.SetText(">>" + range.ToString());

            if (showContents)
            {
                var found = Service.SearchArticle(this.articleKey);
                if (found != null)
                {
                    this.body = new Label();
                    var comment = found.GetComments(this.range).FirstOrDefault();
                    if (comment == null)
                    {
                        this.body.SetText("(n/a)");
                    }
                    else if (BbsUtility.IsAsciiArt(comment.Body))
                    {
                        this.body.SetText("(アスキーアート)");
                    }
                    else
                    {
                        // Goes through AnimationDirector.EnqueueMessage, which can replace the
                        // message with null. In that case the preview shows "(Too big or NG)".
                        var contents = found.Service.ExtractCommentContents(article, comment);
                        var message = new Message(article, contents);
                        AnimationDirector.EnqueueMessage(ref message, false);
                        if (message == null)
                        {
                            this.body.SetText("(Too big or NG)");
                        }
                        else
                        {
                            this.body.SetText(string.Join(" ", message.Body));
                        }
                    }

                    // Order -100 keeps the preview apart from the order-0 click labels, and
                    // OnMouseCaptureLost re-adds it at the same order.
                    this.AddChild(-100, this.body);
                }
            }
        }

        /// <summary>
        /// Runs on every layout pass, so the label follows its owner message as it moves.
        /// </summary>
        protected override bool LayoutSelf(DrawContext context)
        {
            base.LayoutSelf(context);
            // Returns false once the owner message is disposed, without moving the label.
            if (this.owner.Disposed)
                return false;

            // Chained labels sit 16 px right of the previous label's right edge on the same row.
            // The first sits just above and left of the owner's top-left corner.
            if (this.previous != null)
                this.MoveTo(this.previous.X1 + 16, this.previous.Y);
            else
                this.MoveTo(this.owner.X - this.Width, this.owner.Y - this.Height);

            if (this.body != null)
            {
                this.body.MoveTo(this.Width, 0);
                this.body.Opacity = this.Opacity;
            }
            this.Opacity = Program.Preferences.OverlayWindow.CurrentBlendingAlpha;
            return true;
        }

        /// <summary>
        /// Handles only a left click, and only when the article is still found. Other cases go to
        /// the base handler.
        /// </summary>
        public override bool OnMouseButtonDown(MouseContext context, float lx, float ly)
        {
            if (context.ActionButton == MouseButtons.Left)
            {
                var article = Service.SearchArticle(this.articleKey);
                if (article != null)
                {
                    var comments = article.GetComments(this.range);
                    var commentsLength = comments.Length;
                    int i = 0;
                    foreach (var comment in comments)
                    {
                        var label = new Label();
                        label.SetText(string.Join(" ", comment.Body));
                        // The labels stack upward in 20 px steps, ending 20 px above the click.
                        // Three comments land at ly-60, ly-40 and ly-20.
                        label.MoveTo(lx, ly - (commentsLength - i) * 20);
                        this.EnqueueChild(0, label);
                        i++;
                    }
                    return true;
                }
            }
            return base.OnMouseButtonDown(context, lx, ly);
        }

        protected override void OnMouseCaptureLost()
        {
            base.OnMouseCaptureLost();
            // The comment labels from a click last only until mouse capture is lost.
            // The comment preview is kept out of the purge, so it is not disposed.
            if (this.body != null)
                this.RemoveChild(this.body);
            this.PurgeAllChildren();
            if (this.body != null)
                this.AddChild(-100, this.body);
        }
    }
}
