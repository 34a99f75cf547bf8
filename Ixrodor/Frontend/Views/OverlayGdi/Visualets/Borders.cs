/*
 * Draws a frame around the whole parent and reports resize zones along its edges. LayoutSelf sizes
 * the frame to the parent on each pass and shows it only while the cursor is near the edge,
 * raising VisibleChanged on each change. Draw paints nested one-pixel rectangles with pens from
 * BindSurface, rebuilding them when the transparent-mouse setting differs from the one they were
 * made with.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Gfx;
using Ixrodor.Visualite;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
  sealed class Borders : Visualet
  {
    const int Thickness = 4;
    const int Corner = 32;

    readonly Motherlet mother;
    Ixrodor.Gfx.Pen penWhite;
    Ixrodor.Gfx.Pen penBlack;
    Ixrodor.Gfx.Pen penDGray;
    Ixrodor.Gfx.Pen penLGray;
    bool localTransparentMouse;

    public bool Visible;

    public Borders(Motherlet mother)
    {
      this.mother = mother;
    }

    protected override void DisposeSelf()
    {
      this.BindSurface(null, null, null);
    }

    protected override InteractionVariation GetInteractionTypeAt(float x, float y)
    {
      // Only points within 4 pixels of an edge get a resize type, and a point also within 32
      // pixels of a perpendicular edge is a corner; in a 400x300 frame, (2, 20) gives EdgeTopLeft
      // and (2, 150) gives EdgeL.
      const int IV = 4;

      float dleft = Math.Abs(x);
      float dtop = Math.Abs(y);
      float dright = Math.Abs(x - (this.Width - 1));
      float dbottom = Math.Abs(y - (this.Height - 1));
      if (Math.Min(dleft, dright) <= IV || Math.Min(dtop, dbottom) <= IV)
      {
	if (dleft <= Corner || dright <= Corner || dtop <= Corner || dbottom <= Corner)
	{
	  if (dleft <= Corner && dtop <= Corner)
	    return InteractionVariation.EdgeTopLeft;
	  if (dright <= Corner && dtop <= Corner)
	    return InteractionVariation.EdgeTopRight;
	  if (dleft <= Corner && dbottom <= Corner)
	    return InteractionVariation.EdgeBottomLeft;
	  if (dright <= Corner && dbottom <= Corner)
	    return InteractionVariation.EdgeBottomRight;
	}

	if (x <= IV)
	  return InteractionVariation.EdgeL;
	else if (y <= IV)
	  return InteractionVariation.EdgeT;
	else if (x >= this.Width - IV)
	  return InteractionVariation.EdgeR;
	else if (y >= this.Height - IV)
	  return InteractionVariation.EdgeB;
      }
      return base.GetInteractionTypeAt(x, y);
    }

    protected override void BindSurface(Device device, Canvas canvas, Surface surface)
    {
      Utility.DisposeAndNull(ref this.penBlack);
      Utility.DisposeAndNull(ref this.penWhite);
      Utility.DisposeAndNull(ref this.penDGray);
      Utility.DisposeAndNull(ref this.penLGray);

      if (surface != null)
      {
	var t = Program.Preferences.OverlayWindow.TransparentMouse;
	this.localTransparentMouse = t;
	// Pens get alpha 31 only when mouse transparency and composition are both on; the setting used
	// is stored so Draw can notice a change.
	int a = (t && Program.Preferences.AeroCompositionEnabled) ? 31 : 255;

	this.penBlack = surface.CreatePen(Color.FromArgb(a, Color.Black), 1.0f);
	this.penWhite = surface.CreatePen(Color.FromArgb(a, Color.White), 1.0f);
	this.penDGray = surface.CreatePen(Color.FromArgb(a, Color.DarkGray), 1.0f);
	this.penLGray = surface.CreatePen(Color.FromArgb(a, Color.LightGray), 1.0f);
      }
    }

    public event VisibleChangedHandler VisibleChanged;

    protected override bool LayoutSelf(DrawContext context)
    {
      // Uses the box from before this pass's resize; the cursor must be in the band reaching 8
      // pixels either side of its edge for the frame to show.
      var bk0 = this.BoundingBox;
      var bk = bk0;
      bk.Inflate(8, 8);
      bk0.Inflate(-8, -8);

      this.SizeTo(this.mother.Width, this.mother.Height);

      bool visible = bk.Contains(context.CursorPos) && !bk0.Contains(context.CursorPos);
      if (Program.Preferences.OverlayWindow.TransparentMouseAuto)
      {
	// With automatic transparency the frame stays hidden while mouse transparency is on.
	visible &= !Program.Preferences.OverlayWindow.TransparentMouse;
      }
      if (this.Visible != visible)
      {
	this.Visible = visible;
	if (this.VisibleChanged != null)
	  this.VisibleChanged(this, this.Visible);
      }

      return true;
    }

    protected override void Draw(DrawContext context)
    {
      if (!this.Visible)
	return;

      if (this.localTransparentMouse != Program.Preferences.OverlayWindow.TransparentMouse)
	this.BindSurface(context.Device, context.Canvas, context.Surface);

      var g = context.Context;
      // A focused parent gets gray pens, otherwise black and white.
      var c1 = this.mother.HasFocus ? this.penDGray : this.penBlack;
      var c2 = this.mother.HasFocus ? this.penLGray : this.penWhite;

      var bk = this.ContentBox;

      g.DrawRectangle(c1, bk);
      g.DrawRectangle(c2, RectangleF.Inflate(bk, -1, -1));
      // Two more inner lines make the frame four pixels thick when the mouse is not transparent;
      // otherwise it is two.
      if (!this.localTransparentMouse)
      {
	g.DrawRectangle(c2, RectangleF.Inflate(bk, -2, -2));
	g.DrawRectangle(c2, RectangleF.Inflate(bk, -3, -3));
      }
    }
  }
}
