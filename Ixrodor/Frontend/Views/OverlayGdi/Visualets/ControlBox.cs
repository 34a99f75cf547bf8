/*
 * Places a small status icon near the parent's X1/Y1 corner and handles clicks on it. The icon
 * reflects the parent's always-on-top and focus state; the right button opens the parent's control
 * menu, and a left double-click hides and closes the form. Draw scales or fades the icon by cursor
 * distance, depending on whether alpha drawing is available.
 */
using System;
using System.Drawing;
using Ixrodor.Gfx;
using Ixrodor.Visualite;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
  sealed class ControlBox : Visualet
  {
    readonly Motherlet mother;

    readonly Bitmap ICON_FRONT = Properties.Resources.Bubble_green_1;
    Texture iconFront;

    readonly Bitmap ICON_FOCUS = Properties.Resources.Bubble_red_2;
    Texture iconFocus;

    readonly Bitmap ICON_NORMAL = Properties.Resources.Bubble_blue_1;
    Texture iconNormal;

    Ixrodor.Gfx.Brush boxforebrush;
    Ixrodor.Gfx.Brush boxbackbrush;
    Ixrodor.Gfx.Brush boxlockbrush;

    public ControlBox(Motherlet mother)
    {
      this.mother = mother;
    }

    protected override void DisposeSelf()
    {
      this.BindSurface(null, null, null);
    }

    protected override InteractionVariation GetInteractionTypeAt(float x, float y)
    {
      // The whole box is one plain clickable area with no resize or move zones.
      return InteractionVariation.Simple;
    }

    public override bool OnMouseButtonUp(MouseContext context, float lx, float ly)
    {
      if (context.ActionButton == MouseButtons.Right && this.mother.ControlMenu != null)
      {
	this.mother.ControlMenu.Show(context.Form, context.X, context.Y);
	return true;
      }
      return base.OnMouseButtonUp(context, lx, ly);
    }

    public override bool OnMouseDoubleClick(MouseContext context, float lx, float ly)
    {
      if (context.ActionButton == MouseButtons.Left)
      {
	context.Form.Hide();
	context.Form.Close();
	return true;
      }
      return base.OnMouseDoubleClick(context, lx, ly);
    }

    protected override void BindSurface(Device device, Canvas canvas, Surface surface)
    {
      Utility.DisposeIfNotNull(this.iconFocus);
      Utility.DisposeIfNotNull(this.iconFront);
      Utility.DisposeIfNotNull(this.iconNormal);
      Utility.DisposeIfNotNull(this.boxforebrush);
      Utility.DisposeIfNotNull(this.boxbackbrush);
      Utility.DisposeIfNotNull(this.boxlockbrush);
      this.iconFocus = null;
      this.iconFront = null;
      this.iconNormal = null;
      this.boxforebrush = null;
      this.boxbackbrush = null;
      this.boxlockbrush = null;

      if (surface != null)
      {
	this.iconNormal = surface.CreateTexture(this.ICON_NORMAL);
	this.iconFront = surface.CreateTexture(this.ICON_FRONT);
	this.iconFocus = surface.CreateTexture(this.ICON_FOCUS);

	const int a = 192;
	this.boxforebrush = surface.CreateBrush(Color.FromArgb(a, Color.Blue));
	this.boxbackbrush = surface.CreateBrush(Color.FromArgb(a, Color.Red));
	this.boxlockbrush = surface.CreateBrush(Color.FromArgb(a, Color.Green));
      }
    }

    Texture getIconImage()
    {
      // Always-on-top takes precedence over focus when picking the icon.
      if (this.mother.AlwaysOnTop)
	return this.iconFront;
      if (this.mother.HasFocus)
	return this.iconFocus;
      return this.iconNormal;
    }

    protected override bool LayoutSelf(Visualet mother, long time)
    {
      var icon = this.getIconImage();
      // The box is a third of the texture size, placed 16 pixels plus its own size back from the
      // parent's X1/Y1.
      this.SizeTo(icon.Width / 3, icon.Height / 3);
      this.MoveTo(mother.X1 - 16 - this.Width, mother.Y1 - 16 - this.Height);
      return true;
    }

    protected override void Draw(DrawContext context)
    {
      if (Program.Preferences.OverlayWindow.TransparentMouse)
	return;
      var g = context.Context;
      var cp = context.CursorPos;
      var image = this.getIconImage();
      var dx = cp.X - this.Width / 2.0f;
      var dy = cp.Y - this.Height / 2.0f;
      var distance = Math.Sqrt(dx * dx + dy * dy);

      // With this setting the icon disappears once the cursor is more than 640 pixels from its
      // centre.
      if (Program.Preferences.OverlayWindow.HideControlBoxWhenCursorFarAway && distance > 450.0 + 140.0 + 50.0)
	return;

      // Without alpha the icon shrinks instead of fading: after subtracting 32, it is full size at
      // 0, half size beyond 160 and 50 + 50·(1 − (d/160)²) percent between; a distance of 112
      // gives d = 80, 0.25 and 87.5 percent, drawn centred.
      if (!context.Alpha)
      {
	distance = Math.Max(0.0, distance - 32);
	float alpha;
	if (distance == 0)
	  alpha = 100f;
	else if (distance > 160)
	  alpha = 50f;
	else
	{
	  distance = distance * distance / 160 / 160;
	  alpha = (float)(50.0 * (1.0 - distance)) + 50f;
	}
	float wi = (this.Width * alpha / 100);
	float hi = (this.Height * alpha / 100);
	g.DrawImage(image, (this.Width - wi) / 2, (this.Height - hi) / 2, wi, hi);
      }
      else
      {
	// With alpha, opacity is 0.2 + 0.8 divided by a factor of at least 1: full within 34 pixels,
	// while 224 pixels gives 200/10 = 20 and 0.24.
	distance = Math.Max(0.0, distance - 24);
	distance = Math.Max(distance / 10, 1);
	float mult = .2f + .8f / (float)distance;

	g.DrawImage(image, new RectangleF(PointF.Empty, this.Size), 0, 0,
	  image.Width, image.Height, GraphicsUnit.Pixel, mult);
      }
    }
  }
}
