/*
 * Runs a layered overlay window whose picture is drawn on a background animator thread. The
 * constructor wires the form's events, starts the scheduler and the data manager, queues the first
 * designer and surface, and launches the animator. UI-thread handlers never touch the animator's
 * objects directly: they hand new surfaces, designers and font sizes over through
 * Interlocked.Exchange on pending fields, and the animator installs them at the start of its next
 * frame. Each frame lays out and paints the motherlet tree, waits until a deadline set by the
 * frame rate, and pushes the bitmap to the window with UpdateLayeredWindow. Scheduled messages and
 * posting results reach the current designer through Receive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Ixrodor.Frontend.Configuration.Settings;
using Ixrodor.Frontend.Visualets;
using Ixrodor.Visualite;
using Nicort.Win32;

using Size = System.Drawing.Size;
using Point = System.Drawing.Point;

namespace Ixrodor.Frontend
{
    public class OverlayController : DisposableImpl
    {
        private readonly OverlayForm OverlayForm;

        /// <summary>
        /// The screen DC comes from GetDC in the constructor, and the memory DC is created
        /// compatible with it; both are released in DisposeImpl. Each frame's HBITMAP is selected
        /// into the memory DC.
        /// </summary>
        private readonly IntPtr dcScreen;
        private readonly IntPtr dcMemory;
        /// <summary>
        /// This 16x16 ARGB bitmap is the template for every surface, since new Bitmap(refsurface,
        /// size) keeps its 32bpp format. It is also the monitor that RenderSurface and
        /// UpdateOverlay hold while they touch a surface, and it is passed to each designer
        /// factory.
        /// </summary>
        private readonly Bitmap refsurface;
        /// <summary>
        /// Holds a surface waiting for the animator, or null when none is waiting. Whoever
        /// exchanges it out takes ownership and must dispose it.
        /// </summary>
        private Bitmap newsurface;
        private Size wndsize;
        /// <summary>
        /// Cached posting context, reused for retries until the text changes or a post succeeds.
        /// </summary>
        private PostingContext posting;

        private readonly Thread animator;
        private readonly DataManager manager;
        private readonly DataScheduler scheduler;
        private readonly ILiveDesignerFactory[] factories;

        /// <summary>
        /// curdesigner is owned by the animator once installed; newdesigner is a pending
        /// replacement; a newfontsize of 0 means no font change is waiting.
        /// </summary>
        private LiveDesigner curdesigner;
        private LiveDesigner newdesigner;
        private int newfontsize;
        private Motherlet motherlet;

        public static OverlayWindow Settings { get { return Program.Preferences.OverlayWindow; } }

        public OverlayController(IStartupForm form, DataManager manager, ArticleInfo article)
        {
            this.manager = manager;
            this.scheduler = new DataScheduler(this.manager);
            this.factories = DiFramework.Container.GetResponsibleArray<ILiveDesignerFactory>();

            this.scheduler.OnSchedule += new MessageHandler(scheduler_OnSchedule);

            this.dcScreen = User32.GetDC(IntPtr.Zero);
            this.dcMemory = Gdi32.CreateCompatibleDC(this.dcScreen);

            this.refsurface = new Bitmap(16, 16, PixelFormat.Format32bppArgb);

            this.wndsize.Width = Settings.Position.W;
            this.wndsize.Height = Settings.Position.H;
            // The first surface takes its size from the saved window position, and the animator
            // picks it up as a pending surface on its first frame.
            this.newsurface = new Bitmap(this.refsurface, this.wndsize);

            this.OverlayForm = new OverlayForm(form, manager.Board.Title ?? manager.Board.BoardName);
            this.OverlayForm.HitTest += new HitTestHandler(OverlayForm_HitTest);
            this.OverlayForm.MouseClick += new MouseEventHandler(OverlayForm_MouseClick);
            this.OverlayForm.MouseDoubleClick += new MouseEventHandler(OverlayForm_MouseDoubleClick);
            this.OverlayForm.FormClosing += new FormClosingEventHandler(OverlayForm_FormClosing);
            this.OverlayForm.FormClosed += new FormClosedEventHandler(OverlayForm_FormClosed);
            this.OverlayForm.FontSizeChanged += new IntValueChangedHandler(OverlayForm_FontSizeChanged);
            this.OverlayForm.FrameRateChanged += new IntValueChangedHandler(OverlayForm_FrameRateChanged);
            this.OverlayForm.ViewStyleChanged += new ViewStyleChangedHandler(OverlayForm_ViewStyleChanged);
            this.OverlayForm.WindowSizeChanged += new SizeValueChangedHandler(OverlayForm_WindowSizeChanged);
            this.OverlayForm.DumpStatusRequired += new MethodInvoker(OverlayForm_DumpStatusRequired);
            this.OverlayForm.PostMessageRequested += new TextChangedHandler(OverlayForm_PostMessageRequested);
            this.OverlayForm.PostingMessageChanged += new TextChangedHandler(OverlayForm_PostingMessageChanged);

            // curdesigner is still null here, so the factory receives no previous designer.
            // Because the designer is queued in newdesigner, the animator installs it on its first
            // frame.
            this.newdesigner = this.CreateNewLiveDesigner(Settings.ViewStyle);
            this.OverlayForm.CurrentLiveStyleSettings = this.newdesigner.Settings;

            this.scheduler.Start();
            this.manager.StartToRetrieve(article);
            this.manager.StartToCollabolate();

            this.motherlet = new Motherlet(this.manager, this.scheduler);
            if (Program.Preferences.UseMeCab)
            {
                this.Receive(MessageType.Interim, "MeCab Enhanced");
            }
            this.animator = new Thread(this.DoAnimate);
            this.animator.Start();
        }

        /// <summary>
        /// The animator is interrupted and joined first because every frame uses the motherlet,
        /// manager and designers. Its finally block disposes the designers and surfaces, so only
        /// the shared GDI objects and refsurface are left to release here.
        /// </summary>
        protected override void DisposeImpl()
        {
            Console.WriteLine("OverlayController.DisposeImpl");

            this.animator.Interrupt();
            Utility.JoinSafely(this.animator);
            this.motherlet.Dispose();
            this.manager.Dispose();
            this.scheduler.Dispose();

            Gdi32.DeleteDC(this.dcMemory);
            User32.ReleaseDC(IntPtr.Zero, this.dcScreen);

            this.refsurface.Dispose();
        }

        void OverlayForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Console.WriteLine("OverlayController.FormClosed");
            this.Dispose();
        }

        /// <summary>
        /// Shutdown errors are swallowed so the form can still close; FormClosed then disposes the
        /// controller.
        /// </summary>
        void OverlayForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Console.WriteLine("OverlayController.FormClosing");
            try
            {
                this.manager.Shutdown();
            }
            catch
            {
            }
        }

        public Form Form { get { return this.OverlayForm; } }

        private void OverlayForm_MouseClick(object sender, MouseEventArgs e)
        {
            this.motherlet.OnMouseClick(sender, e.X, e.Y);
        }

        private void OverlayForm_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.motherlet.OnMouseDoubleClick(sender, e.X, e.Y);
        }

        private int OverlayForm_HitTest(int x, int y)
        {
            return this.motherlet.QueryInteractionTypeAt(x, y);
        }

        /// <summary>
        /// Any edit discards the cached context, so the next post builds one from the new text.
        /// </summary>
        private void OverlayForm_PostingMessageChanged(string text)
        {
            this.posting = null;
        }

        /// <summary>
        /// A context is created only when none is cached, so a refused post is retried with the
        /// same context. The local copy keeps the worker on the context it started with even if the
        /// field is reset meanwhile. On success the cache and the form's text are cleared; on any
        /// other reply the context stays for another attempt.
        /// </summary>
        private void OverlayForm_PostMessageRequested(string text)
        {
            if (this.posting == null)
            {
                this.posting = this.manager.ChannelManager.CreatePostingContext(
                    "", "sage", text);
            }
            var posting = this.posting;

            System.Threading.ThreadPool.QueueUserWorkItem(b =>
            {
                String response = posting.PostMessage();
                if (response.Contains("書きこみが終わりました"))
                {
                    this.Receive(MessageType.Interim, "<<書き込みました>>");
                    this.posting = null;
                    this.OverlayForm.SetPostingMessage("");
                }
                else if (response.Contains("クッキー確認"))
                {
                    this.Receive(MessageType.Error, "<<クッキーを持っていませんでした>>");
                }
                else
                {
                    this.Receive(MessageType.Error, "<<拒否されました>>");
                }
                Console.WriteLine(response);
            });
        }

        /// <summary>
        /// Status from three subsystems goes into one map, so a later subsystem overwrites any key
        /// an earlier one already wrote. The box is shown on a pool thread so the handler returns
        /// at once.
        /// </summary>
        private void OverlayForm_DumpStatusRequired()
        {
            var map = new Dictionary<String, String>();
            this.manager.ReportStatus(map, SubsystemType.App);
            this.manager.ReportStatus(map, SubsystemType.Data);
            this.manager.ReportStatus(map, SubsystemType.Api2ch);

            var buf = new StringBuilder();
            foreach (var entry in map.OrderBy(entry => entry.Key))
            {
                buf.AppendFormat("{0} = {1}", entry.Key, entry.Value);
                buf.AppendLine();
            }

            ThreadPool.QueueUserWorkItem(b =>
            {
                System.Windows.Forms.MessageBox.Show(
                    buf.ToString(),
                    "ステータス",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            });
        }

        /// <summary>
        /// The new font keeps the name of the designer's font, or of the form's font when the
        /// designer has none, and is always bold. The previous font is disposed unless it is a
        /// system font. If building the font throws, the designer keeps its old font.
        /// </summary>
        private void BuildFont(LiveDesigner livedesigner, float size)
        {
            var prev = livedesigner.Font ?? this.OverlayForm.Font;
            try
            {
                var font = new Font(prev.Name, size, FontStyle.Bold);
                livedesigner.Font = font;

                if (!prev.IsSystemFont)
                {
                    prev.Dispose();
                }
            }
            catch
            {
                // ignored
            }
        }

        private void OverlayForm_FontSizeChanged(int value)
        {
            // The animator rebuilds the font on its next frame, so it never draws with a disposed
            // font.
            Interlocked.Exchange(ref this.newfontsize, value);
            Settings.Font.Size = value;
        }

        /// <summary>
        /// A 16x16 square set 8 pixels in from the bottom-right corner; for a 400x300 window it is
        /// (376, 276, 16, 16).
        /// </summary>
        private Rectangle ControlBoxLocation
        {
            get
            {
                return new Rectangle(
                    this.wndsize.Width - 24,
                    this.wndsize.Height - 24,
                    16, 16);
            }
        }

        /// <summary>
        /// An unchanged size is ignored. Otherwise a gray-filled surface is queued, and a pending
        /// surface the animator never took is disposed here.
        /// </summary>
        private void OverlayForm_WindowSizeChanged(Size size)
        {
            if (this.wndsize == size)
            {
                return;
            }

            // The UI thread does not take the refsurface lock, since the animator may hold it
            // while it invokes onto the UI thread. The swap goes only through newsurface.
            Bitmap surface, prev;
            this.wndsize = size;
            surface = new Bitmap(this.refsurface, size);
            using (var g = Graphics.FromImage(surface))
            {
                g.Clear(Color.Gray);
            }
            prev = Interlocked.Exchange(ref this.newsurface, surface);

            Utility.DisposeIfNotNull(prev);

        }

        /// <summary>
        /// Single throws when no factory, or more than one, matches the style.
        /// </summary>
        private LiveDesigner CreateNewLiveDesigner(ViewStyle style)
        {
            return this.factories
                .Where(e => e.ViewStyle == style)
                .Single()
                .Create(this.curdesigner, this.refsurface);
        }

        /// <summary>
        /// The designer is built on the UI thread and only queued. A queued one that was never
        /// installed is disposed here; the designer already installed is disposed by the animator
        /// when it swaps.
        /// </summary>
        private void OverlayForm_ViewStyleChanged(ViewStyle style)
        {
            LiveDesigner prev,
                         designer = this.CreateNewLiveDesigner(style);
            
            Settings.ViewStyle = style;
            prev = Interlocked.Exchange(ref this.newdesigner, designer);

            Utility.DisposeIfNotNull(prev);
        }

        private void OverlayForm_FrameRateChanged(int value)
        {
            // Nonpositive rates are rejected because FrameRate divides the counter frequency when
            // the frame deadline is computed.
            if (value <= 0)
            {
                return;
            }
            this.curdesigner.Settings.FrameRate = value;
        }

        /// <summary>
        /// Each body line is trimmed of CR, LF, tab, space and full-width space, and lines left
        /// empty are dropped before the rest are joined with newlines.
        /// </summary>
        private void scheduler_OnSchedule(Message msg)
        {
            var lines = msg.Body
                .Select(e => e.Trim('\r', '\n', '　', ' ', '\t'))
                .Where(e => e.Length > 0).ToArray();
            this.Receive(msg.Type, String.Join(Environment.NewLine, lines));
        }

        private void DoAnimate()
        {
            Thread.CurrentThread.Name = "Animator";
            Thread.CurrentThread.IsBackground = true;

            Bitmap surface = null;
            long clock, spparty;

            SystemInfo info = default(SystemInfo);
            Kernel32.GetSystemInfo(ref info);
            // Highest priority is used only when there are at least two processors.
            if (info.dwNumberOfProcessors >= 2)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }

            try
            {
                Kernel32.QueryPerformanceFrequency(out clock);
                Kernel32.QueryPerformanceCounter(out spparty);

                // The loop stops when the object is disposed; the interrupt from DisposeImpl
                // usually arrives during Sleep and ends the loop through
                // ThreadInterruptedException.
                while (!this.Disposed)
                {
                    // spparty holds the counter value at the end of the previous frame's wait, so
                    // each deadline is measured from the last frame's deadline rather than from
                    // now.
                    var cycletime = spparty;

                    // The old surface is disposed only when a replacement is waiting, and the
                    // motherlet is resized to match the new one.
                    if (this.newsurface != null)
                    {
                        Utility.DisposeIfNotNull(surface);
                        surface = Interlocked.Exchange(ref this.newsurface, null);
                        this.motherlet.SizeTo(surface.Width, surface.Height);
                    }

                    // The new designer gets its font before it becomes current. The old one is
                    // removed from the motherlet tree and disposed, and the new one is inserted as
                    // child 0.
                    if (this.newdesigner != null)
                    {
                        var prev = this.curdesigner;
                        var designer = Interlocked.Exchange(ref this.newdesigner, null);

                        this.OverlayForm.CurrentLiveStyleSettings = designer.Settings;
                        this.BuildFont(designer, Settings.Font.Size);
                        this.curdesigner = designer;

                        if (prev != null)
                        {
                            this.motherlet.RemoveChild(prev);
                            prev.Dispose();
                        }
                        this.motherlet.AddChild(0, designer);
                    }

                    // Exchanging with 0 takes the pending size and clears it in one step, so a
                    // change made during the frame is kept for the next frame.
                    var fontsize = Interlocked.Exchange(ref this.newfontsize, 0);
                    if (fontsize != 0)
                    {
                        this.BuildFont(this.curdesigner, fontsize);
                    }

                    this.OverlayForm.CurrentLiveStyleSettings = this.curdesigner.Settings;

                    // With a counter frequency of 10,000,000 and FrameRate 60, the deadline falls
                    // 166,666 ticks after cycletime.
                    var deaddline = cycletime + clock / this.curdesigner.Settings.FrameRate;
                    this.motherlet.Layout(null, deaddline);

                    this.RenderSurface(surface, deaddline);

                    // Topmost status is set again whenever another window has taken the top of the
                    // z-order.
                    if(this.OverlayForm.AlwaysOnTop &&
                        User32.GetTopWindow(IntPtr.Zero) != this.OverlayForm.WindowHandle)
                    {
                        User32.SetWindowPos(
                            this.OverlayForm.WindowHandle, User32.HWND_TOPMOST,
                            0, 0, 0, 0,
                            User32.SWP_NOMOVE | User32.SWP_NOSIZE);
                    }

                    Kernel32.QueryPerformanceCounter(out spparty);

                    // Remaining time until the deadline in milliseconds; for example, 100,000
                    // ticks left at 10,000,000 per second gives 10. With Spinning 2 the thread
                    // sleeps 8 ms and then busy-waits.
                    var cycletimeInMS = (int)((deaddline - spparty) * 1000 / clock);
                    var spincost = this.curdesigner.Settings.Spinning;

                    if (cycletimeInMS > spincost)
                    {
                        // The 1 ms timer period makes Sleep precise enough for frame timing and is
                        // restored right after.
                        Winmm.timeBeginPeriod(1);
                        Thread.Sleep(cycletimeInMS - spincost);
                        Winmm.timeEndPeriod(1);
                    }

                    // The busy wait ends exactly at the deadline, and the counter value it leaves
                    // behind becomes the next frame's cycletime.
                    if (spincost > 0)
                    {
                        do
                        {
                            Kernel32.QueryPerformanceCounter(out spparty);
                        } while (spparty < deaddline);
                    }

                    // The surface is pushed only after the wait, so frames appear at their
                    // deadlines.
                    this.UpdateOverlay(surface);
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            finally
            {
                // Pending and current objects are all disposed here, because no other code
                // disposes them after the thread ends.
                Utility.DisposeIfNotNull(this.curdesigner);
                Utility.DisposeIfNotNull(this.newdesigner);
                Utility.DisposeIfNotNull(this.newsurface);
                Utility.DisposeIfNotNull(surface);

                this.curdesigner = null;
                this.newdesigner = null;
                this.newsurface = null;
            }

            Console.WriteLine("Animator Exit");
        }

        /// <summary>
        /// The designer is read into a local once, so the null check and the call use the same
        /// object even if the animator swaps designers meanwhile.
        /// </summary>
        public void Receive(MessageType type, string s)
        {
            if (this.Disposed)
            {
                return;
            }

            var designer = this.curdesigner;
            if (designer != null)
            {
                designer.Receive(type, s);
            }
            else
            {
                Console.WriteLine("no designer!");
            }
        }

        /// <summary>
        /// Renders with the current counter as the frame time and pushes the result at once,
        /// without any frame pacing.
        /// </summary>
        private void Redraw(Bitmap surface)
        {
            long clock;
            Kernel32.QueryPerformanceCounter(out clock);
            this.RenderSurface(surface, clock);
            this.UpdateOverlay(surface);
        }

        private void RenderSurface(Bitmap surface, long time)
        {
            // The cursor position is converted to window-relative coordinates for hover handling.
            var mousepos = Cursor.Position;
            var wndpos = this.OverlayForm.Location;
            mousepos.X -= wndpos.X;
            mousepos.Y -= wndpos.Y;

            try
            {
                this.motherlet.AlwaysOnTop = this.OverlayForm.AlwaysOnTop;
                this.motherlet.HasFocus = this.OverlayForm.ReadyToInput;

                // The lock is held through the synchronous Invoke, so the UI thread's
                // RenderControls draws on the surface while the animator waits.
                Monitor.Enter(this.refsurface);
                try
                {
                    this.motherlet.Paint(surface, Point.Empty, mousepos, time);

                    if (this.OverlayForm.HasRenderableControl)
                    {
                        this.OverlayForm.Invoke((MethodInvoker)(() =>
                        {
                            this.OverlayForm.RenderControls(surface);
                        }));
                    }
                }
                finally
                {
                    Monitor.Exit(this.refsurface);
                }
            }
            catch (InvalidOperationException e)
            {
                // InvalidOperationException is written to standard error, and the frame goes on to
                // be pushed.
                Console.Error.Write(e.ToString());
            }
        }

        /// <summary>
        /// Nothing happens after disposal or before the window has a handle. The update size comes
        /// from the window bounds, not from the bitmap.
        /// </summary>
        private void UpdateOverlay(Bitmap surface)
        {
            if (this.Disposed)
            {
                return;
            }

            var wndsurface = this.OverlayForm.WindowHandle;
            var wndrect = this.OverlayForm.GetBounds();

            if (wndsurface == IntPtr.Zero)
            {
                return;
            }

            var size = new Ixrodor.Win32.Size(wndrect.Width, wndrect.Height);
            var src = Ixrodor.Win32.Point.Zero;
            var dst = new Ixrodor.Win32.Point(wndrect.Left, wndrect.Top);
            BlendFunction blend;
            // SourceConstantAlpha 255 with AlphaFormat 1 (AC_SRC_ALPHA) and flag 2 (ULW_ALPHA)
            // make the window blend with the bitmap's own per-pixel alpha.
            blend.BlendOp = 0;
            blend.BlendFlags = 0;
            blend.SourceConstantAlpha = 255;
            blend.AlphaFormat = 1;

            Monitor.Enter(this.refsurface);
            try
            {
                // GetHbitmap creates a new GDI bitmap each frame. The previous selection is
                // restored before the bitmap is deleted, because a bitmap still selected into a DC
                // cannot be deleted.
                var dib = surface.GetHbitmap(Color.FromArgb(0));
                var prev = Gdi32.SelectObject(this.dcMemory, dib);

                User32.UpdateLayeredWindow(
                    wndsurface, this.dcScreen, ref dst, ref size,
                    this.dcMemory, ref src,
                    0, ref blend, 2);

                Gdi32.SelectObject(this.dcMemory, prev);
                Gdi32.DeleteObject(dib);
            }
            finally
            {
                Monitor.Exit(this.refsurface);
            }
        }
    }
}
