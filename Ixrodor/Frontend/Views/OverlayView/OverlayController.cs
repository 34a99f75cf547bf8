/*
 * Drives a layered overlay window. Messages from a DataScheduler are cleaned in
 * scheduler_OnEnqueue and then handed as text to the current LiveDesigner in scheduler_OnSchedule.
 * An animator thread, started when the form loads, paces frames with the performance counter,
 * paints the motherlet into an off-screen bitmap and pushes it with UpdateLayeredWindow. Resizes
 * and view-style changes are not applied on the UI thread: their handlers publish a DrawContext or
 * LiveDesigner through Interlocked.Exchange and set signalAnimate, and the animator adopts it at
 * the start of its next frame. A second thread polls OverlayTracker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using DiFramework;
using Ixrodor.Frontend.LiveDesigners;
using Ixrodor.Frontend.Visualets;
using Ixrodor.Visualite;
using Nicort.Win32;
using Gdi32 = Nicort.Win32.Gdi32;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

using EventWaitHandle = System.Threading.EventWaitHandle;

namespace Ixrodor.Frontend.Views.OverlayView {
	public class OverlayController: DisposableImpl {
		static BlendFunction AlphaBlendFunction;

		/// <summary>
		/// Win32 BLENDFUNCTION for UpdateLayeredWindow: AlphaFormat 1 (AC_SRC_ALPHA) uses the
		/// bitmap's per-pixel alpha, and a constant alpha of 255 leaves it unscaled.
		/// </summary>
		static OverlayController() {
			AlphaBlendFunction.BlendOp = 0;
			AlphaBlendFunction.BlendFlags = 0;
			AlphaBlendFunction.SourceConstantAlpha = 255;
			AlphaBlendFunction.AlphaFormat = 1;
		}

		public static Configuration.Settings.OverlayWindow Settings {
			get { return Program.Preferences.OverlayWindow; }
		}

		readonly OverlayForm form;

		readonly IntPtr dcScreen;
		/// <summary>
		/// Each frame's GDI bitmap is selected into this memory DC before UpdateLayeredWindow. Both
		/// DCs are released in DisposeImpl only after the animator has been joined.
		/// </summary>
		readonly IntPtr dcMemory;
		/// <summary>
		/// A 16x16 bitmap used as the pixel-format reference for working surfaces and passed to
		/// each factory's Produce.
		/// </summary>
		readonly Bitmap refsurface;

		/// <summary>
		/// Matches anchors such as "&gt;&gt;12", "&gt;&gt;3-5" or "&gt;&gt;1,4-6,9".
		/// </summary>
		Regex reAnchor = new Regex(">>\\d+(-\\d+)?(,\\d+(-\\d+)?)*", RegexOptions.Compiled);

		/// <summary>
		/// Wakes the animator early from its frame wait on resize, view-style change and disposal.
		/// </summary>
		readonly EventWaitHandle signalAnimate = Chronos.CreateAutoResetEvent(false);

		class DrawContext {
			public readonly System.Drawing.Size wndsize;
			public DrawContext(System.Drawing.Size sz) {
				this.wndsize = sz;
			}
		}

		/// <summary>
		/// Pending size, swapped to null by the animator, so only the latest of several quick
		/// resizes is applied.
		/// </summary>
		DrawContext newcontext;

		readonly Thread animator, tracker;

		readonly DataManager manager;
		readonly DataScheduler scheduler;
		readonly LiveDesignerFactory[] factories;

		LiveDesigner curdesigner;
		/// <summary>
		/// Pending replacement for curdesigner, which only the animator thread assigns.
		/// </summary>
		LiveDesigner newdesigner;

		readonly Motherlet motherlet;

		/// <summary>
		/// The first designer is created as pending so the animator's first frame adopts it; the
		/// animator thread is created here but only started in OverlayForm_Load.
		/// </summary>
		public OverlayController(DataManager manager) {
			this.manager = manager;
			this.scheduler = new DataScheduler(this.manager);
			factories = Container.GetResponsibleArray<LiveDesignerFactory>();

			scheduler.OnEnqueue += scheduler_OnEnqueue;
			scheduler.OnSchedule += scheduler_OnSchedule;

			dcScreen = User32.GetDC(IntPtr.Zero);
			dcMemory = Gdi32.CreateCompatibleDC(dcScreen);
			refsurface = new Bitmap(16, 16, PixelFormat.Format32bppArgb);

			form = new OverlayForm(this.manager);
			form.HitTest += new HitTestHandler(OverlayForm_HitTest);
			form.MouseMsgReceived += new WndMsgHandler(OverlayForm_MouseMsgReceived);
			form.Load += new EventHandler(OverlayForm_Load);
			form.FormClosing += new FormClosingEventHandler(OverlayForm_FormClosing);
			form.FormClosed += new FormClosedEventHandler(OverlayForm_FormClosed);
			form.FontSizeChanged += new IntValueChangedHandler(OverlayForm_FontSizeChanged);
			form.FrameRateChanged += new IntValueChangedHandler(OverlayForm_FrameRateChanged);
			form.ViewStyleChanged += new ViewStyleChangedHandler(OverlayForm_ViewStyleChanged);
			form.WindowSizeChanged += new SizeValueChangedHandler(OverlayForm_WindowSizeChanged);
			form.DumpStatusRequired += new MethodInvoker(OverlayForm_DumpStatusRequired);

			if (!manager.ChannelManager.AutoImmigrate)
				manager.ChannelManager.OnDropArticle += new Providers.ArticleHandler(ChannelManager_OnDropArticle);

			newdesigner = CreateNewLiveDesigner(Settings.ViewStyle);
			form.CurrentLiveStyleSettings = newdesigner.Settings;

			motherlet = new Motherlet(manager, scheduler, form);

			scheduler.Start();
			animator = Chronos.CreateThread(new ThreadStart(DoAnimate));
			tracker = new Thread(new ThreadStart(DoTrackWindow));
			tracker.Start();
		}

		/// <summary>
		/// Wakes the animator so it need not wait out its timeout, and joins both threads before
		/// disposing what they use.
		/// </summary>
		protected override void DisposeImpl() {
			Console.WriteLine("OverlayController.DisposeImpl");
			signalAnimate.Set();
			Utility.JoinSafely(animator);
			Utility.JoinSafely(tracker);

			motherlet.Dispose();
			this.manager.Dispose();
			this.scheduler.Dispose();

			Gdi32.DeleteDC(dcMemory);
			User32.ReleaseDC(IntPtr.Zero, dcScreen);
			this.refsurface.Dispose();
		}

		void OverlayForm_Load(object sender, EventArgs e) {
			animator.Start();
		}

		void OverlayForm_FormClosed(object sender, FormClosedEventArgs e) {
			Console.WriteLine("OverlayController.FormClosed");
			base.Dispose();
		}

		void OverlayForm_FormClosing(object sender, FormClosingEventArgs e) {
			Console.WriteLine("OverlayController.FormClosing");
			// Exceptions from Shutdown are swallowed so the form still closes.
			try {
				manager.Shutdown();
			} catch {
			}
		}

		void ChannelManager_OnDropArticle(Article article) {
			FormUtility.InvokeAsync(form, () => {
				form.Close();
			});
		}

		public Form Form {
			get { return form; }
		}

		int OverlayForm_HitTest(int x, int y) {
			return motherlet.QueryInteractionTypeAt(x, y);
		}

		bool OverlayForm_MouseMsgReceived(Form form, ref System.Windows.Forms.Message msg) {
			// LParam holds x in its low 16 bits and y in its high 16 bits; 0x00C80064 gives x =
			// 100, y = 200.
			uint x = unchecked((ushort)(int)msg.LParam);
			uint y = unchecked((uint)((int)msg.LParam >> 0x10));
			return motherlet.ProcessMouseMessage(form, (int)x, (int)y, ref msg);
		}

		/// <summary>
		/// Collects BBS, Connect and Channel status into one map and shows it as key-sorted "key =
		/// value" lines.
		/// </summary>
		void OverlayForm_DumpStatusRequired() {
			Dictionary<string, string> map = new Dictionary<string, string>();
			manager.ReportStatus(map, SubsystemType.BBS);
			manager.ReportStatus(map, SubsystemType.Connect);
			manager.ReportStatus(map, SubsystemType.Channel);

			StringBuilder buf = new StringBuilder();
			foreach (var entry in map.OrderBy(e => e.Key)) {
				buf.AppendFormat("{0} = {1}", entry.Key, entry.Value);
				buf.AppendLine();
			}
			FormUtility.InvokeAsync(form, () => {
				MessageBox.Show(form, buf.ToString(), "ステータス", MessageBoxButtons.OK, MessageBoxIcon.Information);
			});
		}

		void BuildFont(LiveDesigner livedesigner) {
			Font font = livedesigner.NormalFont ?? form.Font;
			livedesigner.RefreshFont(font);
			return;
		}

		void OverlayForm_FontSizeChanged(int value) {
			Settings.Font.Size = value;
			BuildFont(curdesigner);
		}

		/// <summary>
		/// An earlier size the animator has not taken yet is simply replaced.
		/// </summary>
		void OverlayForm_WindowSizeChanged(Size size) {
			DrawContext context = new DrawContext(size);
			Interlocked.Exchange(ref newcontext, context);
			signalAnimate.Set();
		}

		/// <summary>
		/// Single throws InvalidOperationException unless exactly one factory handles the style.
		/// </summary>
		LiveDesigner CreateNewLiveDesigner(ViewStyle style) {
			return
				(from e in factories
				 where e.ViewStyle == style
				 select e).Single().Produce(refsurface);
		}

		/// <summary>
		/// A pending designer not yet adopted is disposed here; an adopted one is disposed by the
		/// animator when it swaps in this one.
		/// </summary>
		void OverlayForm_ViewStyleChanged(ViewStyle style) {
			LiveDesigner live = CreateNewLiveDesigner(style);
			Settings.ViewStyle = style;
			LiveDesigner old = Interlocked.Exchange(ref newdesigner, live);
			Utility.DisposeIfNotNull(old);
			signalAnimate.Set();
		}

		void OverlayForm_FrameRateChanged(int value) {
			// Non-positive rates are ignored; DoAnimate divides the counter frequency by this
			// value.
			if (value <= 0)
				return;
			curdesigner.Settings.FrameRate = value;
		}

		#region Scheduling
		/// <summary>
		/// Optionally strips anchors, trims each line, then drops either all blank lines or only
		/// leading and trailing ones; returns null when more than MaxNumberOfLines remain.
		/// </summary>
		Message scheduler_OnEnqueue(Message msg, DateTime localTime) {
			IEnumerable<string> lines;
			lines = msg.Body;
			if (Program.Preferences.OverlayWindow.RemoveAnchors) {
				lines = lines.Select(line => reAnchor.Replace(line, ""));
			}
			lines = lines
				.Select(line => line.Trim());
			if (Program.Preferences.OverlayWindow.RemoveBlankLines) {
				lines = lines.Where(line => line.Length > 0);
			} else {
				// Inner blank lines are kept: ["", "a", "", "b", ""] becomes ["a", "", "b"].
				lines = lines
					.SkipWhile(line => line.Length == 0)
					.Reverse()
					.SkipWhile(line => line.Length == 0)
					.Reverse();
			}
			// The lazy query runs once here, so the limit counts lines after filtering.
			string[] doLines = lines.ToArray();
			if (doLines.Length > Program.Preferences.OverlayWindow.MaxNumberOfLines)
				return null;
			return new Message(msg.Type, msg.Source, msg.ArticleKey, msg.Number, msg.ServerTime, doLines);
		}

		void scheduler_OnSchedule(Message msg) {
			Receive(msg.Type, string.Join(Environment.NewLine, msg.Body));
		}
		#endregion

		private void DoAnimate() {
			Thread.CurrentThread.Name = "Animator";
			Thread.CurrentThread.IsBackground = true;
			// Higher priority is requested only with two or more processors.
			if (Environment.ProcessorCount >= 2) {
				Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
				Kernel32.SetThreadPriority(Kernel32.GetCurrentThread(), Ixrodor.Win32.ThreadPriority.TimeCritical);
			}
			// cursurface only supplies the pixel format; fwdsurface is the window-sized drawing
			// surface, null until the first size arrives.
			Bitmap cursurface, fwdsurface;
			lock (refsurface) {
				cursurface = new Bitmap(16, 16, refsurface.PixelFormat);
				Console.WriteLine("reference pixelformat: {0}", refsurface.PixelFormat);
				Console.WriteLine("working pixelformat  : {0}", cursurface.PixelFormat);
			}
			fwdsurface = null;
			try {
				long freq, last, now;
				Kernel32.QueryPerformanceFrequency(out freq);
				Kernel32.QueryPerformanceCounter(out now);
				bool nowait = false;
				while (!base.Disposed) {
					last = now;
					acceptUpdatedObjects(ref fwdsurface, cursurface);
					motherlet.AcceptNewChildren();
					if (curdesigner == null) {
						Chronos.Sleep(100);
						continue;
					}
					// E.g. freq 10,000,000 and FrameRate 60 give next = last + 166,666 ticks,
					// about 16.7 ms.
					long next = last + freq / curdesigner.Settings.FrameRate;
					// After a skipped update the next frame is due at once.
					if (nowait)
						next = last + 1;
					motherlet.Layout(null, next);
					// Without a surface nothing is drawn; the thread waits for the deadline or a
					// signal.
					if (fwdsurface == null) {
						Kernel32.QueryPerformanceCounter(out now);
						int before = (int)((next - now) * 1000 / freq);
						signalAnimate.WaitOne(Math.Max(before, 0));
						continue;
					}
					RenderSurface(fwdsurface, next);
					// Bitmap conversion happens before the wait, so only UpdateLayeredWindow lands
					// at the deadline.
					UpdateDesc desc = UpdateOverlayPrep(fwdsurface);
					if (nowait == false) {
						Kernel32.QueryPerformanceCounter(out now);
						int before = (int)((next - now) * 1000 / freq);
						if (before > 0) {
							// Waits on the event for all but Spinning ms at 1 ms timer resolution,
							// then spins on the counter; 16 ms left with Spinning 3 gives a 13 ms
							// wait and about 3 ms of spinning.
							int space = curdesigner.Settings.Spinning;
							if (before > space) {
								Winmm.timeBeginPeriod(1);
								signalAnimate.WaitOne(before - space);
								Winmm.timeEndPeriod(1);
							}
							if (space > 0) {
								do {
									Kernel32.QueryPerformanceCounter(out now);
								} while (now < next);
							}
						}
					}
					// True when the surface was smaller than the window, so the next frame skips
					// waiting.
					nowait = UpdateOverlayExec(desc);
				}
			} catch (Exception e) {
				Console.Error.WriteLine(e);
			} finally {
				// The thread owns designers and surfaces and disposes them on exit, even after an
				// exception.
				Utility.DisposeIfNotNull(curdesigner);
				Utility.DisposeIfNotNull(newdesigner);
				Utility.DisposeIfNotNull(fwdsurface);
				curdesigner = null;
				newdesigner = null;
				Utility.DisposeIfNotNull(cursurface);
			}
		}

		#region 内部アニメーション処理
		/// <summary>
		/// A pending size replaces the surface only when its rounded size differs, while the
		/// motherlet gets the exact size; a pending designer replaces the current one in motherlet,
		/// and the old one is disposed.
		/// </summary>
		void acceptUpdatedObjects(ref Bitmap cursurface, Bitmap refsurface) {
			if (newcontext != null) {
				var context = Interlocked.Exchange(ref newcontext, null);
				Size sz = CeilSize(context.wndsize);
				if (cursurface == null || cursurface.Size != sz) {
					Utility.DisposeIfNotNull(cursurface);
					cursurface = new Bitmap(sz.Width, sz.Height, refsurface.PixelFormat);
				}
				motherlet.SizeTo(context.wndsize.Width, context.wndsize.Height);
			}
			if (newdesigner != null) {
				LiveDesigner olddesigner = curdesigner;
				LiveDesigner live = Interlocked.Exchange(ref newdesigner, null);
				form.CurrentLiveStyleSettings = live.Settings;
				BuildFont(live);
				curdesigner = live;
				if (olddesigner != null) {
					motherlet.RemoveChild(olddesigner);
					olddesigner.Dispose();
				}
				motherlet.AddChild(0, live);
				form.CurrentLiveStyleSettings = curdesigner.Settings;
			}
		}
		#endregion

		/// <summary>
		/// Rounds up to a multiple of 64: 100 gives 128, 64 stays 64; small resizes reuse the
		/// surface.
		/// </summary>
		int CeilSize(int value) {
			return (value + 0x3f) / 0x40 * 0x40;
		}

		Size CeilSize(Size sz) {
			return new Size(CeilSize(sz.Width), CeilSize(sz.Height));
		}

		void Receive(MessageType type, string s) {
			if (Disposed)
				return;
			// Read once so a swap by the animator cannot change it between check and call.
			LiveDesigner live = curdesigner;
			if (live != null)
				live.Receive(type, s);
		}

		/// <summary>
		/// Converts the cursor to window coordinates, clears to transparent and paints; an
		/// InvalidOperationException is logged and the frame continues.
		/// </summary>
		void RenderSurface(Bitmap surface, long time) {
			Point[] pt = { Cursor.Position };
			Point orig = form.GetBounds().Location;
			pt[0].X -= orig.X;
			pt[0].Y -= orig.Y;
			try {
				using (Graphics gc = Graphics.FromImage(surface)) {
					gc.Clear(Color.FromArgb(0));
				}
				motherlet.AlwaysOnTop = form.AlwaysOnTop;
				motherlet.HasFocus = form.ReadyToInput;
				motherlet.Paint(surface, Point.Empty, pt[0], time);
			} catch (InvalidOperationException e) {
				Console.Error.Write(e.ToString());
			}
		}

		/// <summary>
		/// All handles stay zero when the window has no handle yet.
		/// </summary>
		struct UpdateDesc {
			public Bitmap surface;
			public IntPtr wndhandle;
			public IntPtr bmphandle;
			public IntPtr devcontext;
			public IntPtr oldobj;
		}

		/// <summary>
		/// The previously selected object is kept so UpdateOverlayExec can restore it before
		/// deleting the bitmap.
		/// </summary>
		UpdateDesc UpdateOverlayPrep(Bitmap surface) {
			var desc = new UpdateDesc();
			desc.surface = surface;
			desc.wndhandle = form.WindowHandle;
			if (desc.wndhandle == IntPtr.Zero) {
				desc.devcontext = IntPtr.Zero;
				desc.bmphandle = IntPtr.Zero;
				desc.oldobj = IntPtr.Zero;
			} else {
				desc.devcontext = dcMemory;
				desc.bmphandle = surface.GetHbitmap(Color.FromArgb(0));
				desc.oldobj = Gdi32.SelectObject(desc.devcontext, desc.bmphandle);
			}
			return desc;
		}

		/// <summary>
		/// If the surface covers the window, pushes its top-left part with per-pixel alpha, leaving
		/// the window's position; otherwise skips and returns true.
		/// </summary>
		bool UpdateOverlayExec(UpdateDesc desc) {
			bool noWait = false;
			if (desc.wndhandle != IntPtr.Zero) {
				Rectangle wp = form.GetBounds();
				if (desc.surface.Width >= wp.Width && desc.surface.Height >= wp.Height) {
					Win32.Point loc = Win32.Point.Zero;
					Win32.Size sz = new Win32.Size(wp.Size);
					User32.UpdateLayeredWindow(desc.wndhandle, IntPtr.Zero, IntPtr.Zero, ref sz, desc.devcontext, ref loc, 0, ref AlphaBlendFunction, (int)UlwFlags.ULW_ALPHA);
				} else {
					noWait = true;
				}
				Gdi32.SelectObject(desc.devcontext, desc.oldobj);
				Gdi32.DeleteObject(desc.bmphandle);
			}
			return noWait;
		}

		/// <summary>
		/// Polls every 50 ms while attached and every 200 ms otherwise.
		/// </summary>
		void DoTrackWindow() {
			Thread.CurrentThread.Name = "Tracker";
			Thread.CurrentThread.IsBackground = true;

			OverlayTracker tr = new OverlayTracker(form, motherlet);

			while (!Disposed) {
				tr.UpdateWindowLocation();
				Chronos.Sleep(tr.NowTracking ? 50 : 200);
			}
		}
	}
}
