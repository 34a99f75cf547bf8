/*
 * Label showing the comment delay, rewritten on each scheduler delay event and pinned at (12, 12).
 */
using System;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Ixrodor.Visualite.Components;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
  sealed class DelayGraph : Label
  {
    readonly DataScheduler scheduler;
    readonly Borders borders;

    public DelayGraph(DataScheduler scheduler, Borders borders)
    {
      this.scheduler = scheduler;
      this.borders = borders;
      this.scheduler.OnUpdateDelayDone += this.scheduler_OnUpdateDelayDone;
    }

    protected override void DisposeSelf()
    {
      this.BindSurface(null, null, null);
    }

    void scheduler_OnUpdateDelayDone(DataScheduler scheduler, TimeSpan measuringDelay, TimeSpan schedulingDelay)
    {
      this.UpdateText(scheduler.ManualDelay, measuringDelay, schedulingDelay);
    }

    void UpdateText(bool manual, TimeSpan measuringDelay, TimeSpan schedulingDelay)
    {
      var a = measuringDelay;
      var s = schedulingDelay;
      // Placeholder {0} always takes the scheduling delay; the third template also shows the
      // measuring delay as {1} and is used only outside manual mode when that delay is the shorter
      // one.
      string msg = string.Format(
	manual ? "固定: {0:0.00} 秒" :
	a >= s ? "遅延: {0:0.00} 秒" :
	"遅延: {0:0.00} 秒 （特典時 {1:0.00} 秒）",
	s.TotalSeconds, a.TotalSeconds);
      this.SetText(msg);
    }

    protected override bool LayoutSelf(DrawContext context)
    {
      this.MoveTo(12, 12);
      return base.LayoutSelf(context);
    }

    protected override void Draw(DrawContext context)
    {
      // With delay drawing off, the label appears only while the borders are visible, and never
      // without borders.
      if (!Program.Preferences.OverlayWindow.DrawCommentDelay)
      {
	if (this.borders == null)
	  return;
	if (!this.borders.Visible)
	  return;
      }

      base.Draw(context);
    }
  }
}
