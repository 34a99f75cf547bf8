using Ixrodor.Visualite;
using System.Windows.Forms;


namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
	/// <summary>
	/// The root of the overlay's visualets: images, ascii art, control box, corners, warnings,
	/// logo, borders, delay and status. The overlay form hands it its menu and, once its scheduler
	/// exists, itself and the scheduler (AttachForm).
	/// </summary>
	sealed class Motherlet : Visualet
	{
		public bool HasFocus;
		public bool AlwaysOnTop;

		/// <summary>
		/// The overlay's main menu; ControlBox opens it on a right click.
		/// </summary>
		public ContextMenuStrip ControlMenu;

		readonly DataManager manager;
		readonly Borders borders;

		public Motherlet(DataManager manager)
		{
			this.manager = manager;
			// The first argument is the draw order; negative layers sit under the controls
			// and Logo at +40 is topmost.
			AddChild(-10, new AsciiArt(manager));

			AddChild(+10, new ControlBox(this));
			AddChild(+20, new CornerBox(-1, -1));
			AddChild(+20, new CornerBox(-1, +1));
			AddChild(+20, new CornerBox(+1, -1));
			AddChild(+20, new CornerBox(+1, +1));
			AddChild(+29, new Warnings(manager));
			AddChild(+40, new Logo());
			// Borders is created first because DelayGraph and Status take it to decide
			// their visibility.
			this.borders = new Borders(this);
			AddChild(+30, borders);
			AddChild(+25, new Status(manager.ChannelManager, borders));
		}

		/// <summary>
		/// The children that need the overlay form: the image view's owner and the form's scheduler.
		/// </summary>
		public void AttachForm(Form owner, DataScheduler scheduler)
		{
			AddChild(-15, new UrlImage(manager, owner));
			AddChild(+5, new DelayGraph(scheduler, borders));
		}

		protected override void Draw(DrawContext context)
		{
			context.Context.Clear();
		}
	}
}
