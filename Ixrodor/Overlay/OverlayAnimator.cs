/*
 * Drives a layered overlay window with two threads: an animator thread that renders the visual
 * tree into off-screen surfaces, and a flip thread that pushes each finished surface to the window
 * at a target time. Form events post new sizes and wake the animator, and InvokeAsync queues
 * callbacks that run on the animator thread with the device. Frames pass between the threads
 * through flipsurface and fliptarget: signalFlip starts a flip and signalDone reports it finished,
 * so only one flip is in flight at a time. PerformanceWatch measures frame and flip durations to
 * pace both loops.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Ixrodor.Win32;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Ixrodor.Overlay {
//
// Drawing Context
//
////////////////
// OverlayAnimator
//

public sealed class OverlayAnimator : DisposableImpl {

      private readonly LayeredForm            form;
      private readonly Device                 device;
      private readonly Visualet               motherlet;
      private readonly Thread                 animator;

      /// <summary>
      /// Wakes the animator early. It is set on resize, on queued callbacks and on DoubleBuffered
      /// changes, and it can also end the coarse sleep in WaitAt.
      /// </summary>
      private readonly EventWaitHandle        signalAnimate = Chronos.CreateAutoResetEvent(false);
      /// <summary>
      /// Added to under its own lock from any thread and drained on the animator thread.
      /// </summary>
      private readonly List<CallbackHandler>  callbacks     = new List<CallbackHandler>();

      private sealed class DrawContext { public readonly Size wndsize; public DrawContext(Size sz){ wndsize= sz; } }
      /// <summary>
      /// Holds the latest pending window size and is swapped in atomically. Several resizes between
      /// frames collapse to the last one, and the animator takes it by swapping in null.
      /// </summary>
      private DrawContext                     newcontext;

      private volatile bool                   alphaEnabled = true;
      /// <summary>
      /// Tracks whether DWM composition is on. Both per-pixel alpha and vsync pacing require it.
      /// </summary>
      private volatile bool                   alphaCapable;

      private bool                            vsync;
      private bool                            dblbuf;
      private int                             framerate;
      private int                             spinslice;
      /// <summary>
      /// Written by the flip thread from the result of each overlay update. When true, the animator
      /// paces by measured frame time and the flip thread skips the timed wait.
      /// </summary>
      private volatile bool                   immediately;

      #region Busrt Operation

      private readonly EventWaitHandle signalFlip   = Chronos.CreateAutoResetEvent(false);
      /// <summary>
      /// Set by the flip thread after each completed update.
      /// </summary>
      private readonly EventWaitHandle signalDone   = Chronos.CreateAutoResetEvent(false);
      /// <summary>
      /// Holds the surface and target counter time published for the flip thread, which clears both
      /// when it takes them. A null surface tells the flip thread to exit.
      /// </summary>
      private          Surface         flipsurface;
      private          long            fliptarget;

      #endregion

      // Publickly Accessible Properties
      public Visualet        Motherlet          {get{ return motherlet;     }}
      public bool            AlphaBlendingEnabled
      {
          get{ return alphaEnabled; }
          set{ alphaEnabled = value; }
      }
      public bool            Vsync
      {
          get{ return vsync; }
          set{ vsync = value; }
      }
      public int             FrameRate 
      {
          get{ return framerate; }
          // Zero selects measured-time pacing in DoAnimate instead of a fixed rate.
          set{ if(value < 0)
                   throw new ArgumentOutOfRangeException("value");
               framerate = value;
             }
      }
      public int             SpinSlice  
      {
          get{ return spinslice;  }
          // Sets how many milliseconds of each WaitAt wait are spent busy-polling the counter
          // instead of sleeping.
          set{ if(value < 0) 
                   throw new ArgumentOutOfRangeException();
               spinslice = value; 
             }
      }
      public bool            DoubleBuffered
      {
          get{ return dblbuf; }
          // Wakes the animator so AcceptUpdatedObjects creates or drops the back surface on its
          // next pass.
          set{ dblbuf = value; UpdateImmediately(); }
      }

      // Constructions
      public OverlayAnimator(LayeredForm form, Device device, Visualet motherlet)
      {
          // Runs before the other fields are set. UpdateImmediately only needs signalAnimate,
          // which the field initializer has already created.
          DoubleBuffered = true;

          this.form       = form;
          this.device     = device;
          this.motherlet  = motherlet;
          this.form.Load                      += OverlayForm_Load;
          this.form.FormClosed                += OverlayForm_FormClosed;
          this.form.WindowSizeChanged         += OverlayForm_WindowSizeChanged;
          this.form.WindowCompositionChanged  += OverlayForm_WindowCompositionChanged;

          // Created here but started only in OverlayForm_Load, after the first size has been
          // posted.
          this.animator = Chronos.CreateThread(DoAnimate);
      }

      protected override void DisposeImpl()
      {
          Console.WriteLine("OverlayController.DisposeImpl");
          Utility.JoinSafely(animator, signalAnimate, this);
          motherlet.Dispose();
          device.Dispose();
      }

      private void OverlayForm_Load(Object sender, EventArgs e)
      {
          if(DwmApi.Available)
          {
              DwmApi.DwmEnableMMCSS_NoThrow(true);
              // Reads the current composition state, which decides whether alpha and vsync can be
              // used.
              OverlayForm_WindowCompositionChanged();
          }
          // The first surface takes the size the form is loaded with; later ones follow Resize.
          OverlayForm_WindowSizeChanged(this.form.Size);
          animator.Start();
      }

      private void OverlayForm_FormClosed(Object sender, FormClosedEventArgs e)
      {
          Console.WriteLine("OverlayController.FormClosed");
          this.Dispose();
      }

      private void OverlayForm_WindowCompositionChanged()
      {
          alphaCapable = DwmApi.IsCompositionEnabled();
      }

      private void OverlayForm_WindowSizeChanged(Size size)
      {
          // this updated should proceed in the animater thread
          Interlocked.Exchange(ref this.newcontext, new DrawContext(size));
          UpdateImmediately();
      }


      /// <summary>
      /// The callback runs later on the animator thread, between frames, with the render device.
      /// The wake-up lets it run without waiting for the next frame.
      /// </summary>
      public void InvokeAsync(CallbackHandler handler)
      {
          lock(callbacks)
          {
              callbacks.Add(handler);
          }
          UpdateImmediately();
      }


      public void UpdateImmediately()
      {
          if(Disposed)
              return;
          signalAnimate.Set();
      }
      
      /// <summary>
      /// Leaves priority untouched on single-core machines. The flip thread also asks Win32 for
      /// time-critical priority and logs the last error if that fails, while the animator only gets
      /// Highest.
      /// </summary>
      private static void PromoteThreadPriority(bool timeCritical)
      {
          if(ProcessorInfo.MulticoreAvailable)
          {
              Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
              if(timeCritical)
              {
                  bool ret =
                  Kernel32.SetThreadPriority(Kernel32.GetCurrentThread(), Ixrodor.Win32.ThreadPriority.TimeCritical);
                  if(!ret)
                      Console.WriteLine("FAILED TO CALL SetThreadPriority: Error = 0x{0:X}",
                                        Marshal.GetLastWin32Error());
              }
          }
      }

      private static void Swap<T>(ref T first, ref T second)
      {
          T temp = first;
          first  = second;
          second = temp;
      }

      /// <summary>
      /// Animator thread loop: each pass applies a pending size, runs queued callbacks, computes
      /// when the frame should appear, renders into the front surface and hands it to the flip
      /// thread. With a back surface, it waits only for the previous flip before publishing and
      /// then swaps, so rendering the next frame overlaps the current flip. Without one, it waits
      /// for this flip to finish before drawing into the same surface again.
      /// </summary>
      private void DoAnimate()
      {
          Thread.CurrentThread.Name           = "Animator";
          Thread.CurrentThread.IsBackground   = true;

          PromoteThreadPriority(false);

          Surface psurface = null;
          Surface ssurface = null;

          // The flip thread exits when it takes a null surface, which the finally block publishes.
          new Thread(FlipWindowSurface).Start();

          try
          {
              // Measures whole frame durations over 2-second windows. The result sets the target
              // time in immediate mode.
              PerformanceWatch counter = new PerformanceWatch(TimeSpan.FromSeconds(2), 50);
              Dwm.DWM_TIMING_INFO info = new Dwm.DWM_TIMING_INFO();        
              info.cbSize = Marshal.SizeOf(info);

              while(!Disposed)
              {
                  counter.Start();

                  long t0 = Kernel32.QueryPerformanceCounter();
                  AcceptUpdatedObjects(device, ref psurface, ref ssurface);
                  ProcessAsyncCallbacks(device);
                  // There is nothing to draw until the form has posted a size, so this polls every
                  // 20 ms or on wake-up.
                  if(psurface == null)
                  {
                      signalAnimate.WaitOne(TimeSpan.FromMilliseconds(20));
                      counter.Finish();
                      continue;
                  }

                  // NOTE:
                  // p1Sample is a CPU time-stamp when the specified age is displayed.
                  long p1Sample;
                  // With vsync and composition, the target is the refresh after the next DWM
                  // composition: qpcCompose plus one refresh period. Otherwise the target is one
                  // measured frame time ahead or one fixed frame interval ahead; for example, a 10
                  // MHz counter at FrameRate 60 gives t0 + 166,666 ticks.
                  if(vsync && alphaCapable)
                  {
                      DwmApi.DwmGetCompositionTimingInfo(IntPtr.Zero, ref info);
                      p1Sample  = (long)(info.qpcCompose + info.qpcRefreshPeriod);
                  }
                  else
                  if(immediately || framerate == 0)
                  {
                      p1Sample  = t0 + counter.CurrentPerformance;
                  }
                  else
                  {
                      // A FrameRate of zero is paced like immediate mode and never reaches this
                      // division.
                      p1Sample  = t0 + Kernel32.PerformanceFrequency / framerate;
                  }

                  // render current image
                  bool alpha = AlphaBlendingEnabled && alphaCapable;
                  motherlet.AcceptNewChildren(device, psurface.Canvas, psurface);
                  RenderSurface(device, psurface.Canvas, psurface, p1Sample, alpha);

                  // wait until last udpate is finished
                  if(ssurface != null)
                      signalDone.WaitOne();
                  // LayeredUpdater is notified
                  Interlocked.Exchange(ref flipsurface, psurface);
                  // The surface and target are stored before signalFlip is set, so the flip thread
                  // reads a matching pair. With a back surface, the wait above has already
                  // confirmed that the previous flip finished.
                  Interlocked.Exchange(ref fliptarget, p1Sample);
                  signalFlip.Set();

                  // With single buffering, this blocks until the flip has used this surface before
                  // drawing into it again. With double buffering, the next frame is rendered into
                  // the surface whose flip has just completed.
                  if(ssurface == null)
                      signalDone.WaitOne();
                  else
                      Swap(ref psurface, ref ssurface);

                  counter.Finish();
              }
          }
          catch(Exception e)
          {
              Console.WriteLine("ANIMATER DETECTED AN UNEXPECTED EXCEPTION!!!");
              Console.Write(e);
          }
          finally
          {
              // Unbinds the visual tree from the surfaces about to be freed. The null flip surface
              // then makes the flip thread leave its loop and set signalDone, and the wait for
              // that is capped at one second.
              motherlet.Bind(null, null, null);
              Interlocked.Exchange(ref flipsurface, null);
              signalFlip.Set();
              signalDone.WaitOne(1000);
              if(psurface != null)
              {
                  Utility.DisposeIfNotNull(psurface);
                  Utility.DisposeIfNotNull(psurface.Canvas);
                  psurface = null;
              }
              if(ssurface != null)
              {
                  Utility.DisposeIfNotNull(ssurface);
                  Utility.DisposeIfNotNull(ssurface.Canvas);
                  ssurface = null;
              }
          }
      }

      /// <summary>
      /// Flip thread: for each published surface, it prepares the overlay update, waits until the
      /// target time unless pacing by vsync or in immediate mode, then performs the update. Because
      /// the measured update duration is subtracted from the target first, the update aims to
      /// finish at the target rather than start there.
      /// </summary>
      private void FlipWindowSurface()
      {
          Thread.CurrentThread.Name           = "OverlayFlip";
          Thread.CurrentThread.IsBackground   = true;

          PromoteThreadPriority(true);

          OverlayContext lwupdate = new OverlayContext();   // this is reusable
          PerformanceWatch counter = new PerformanceWatch(TimeSpan.FromSeconds(2), 1L);
          while(!Disposed)
          {
              signalFlip.WaitOne();
              // Exchanging with null means each published surface is flipped at most once.
              Surface updating = Interlocked.Exchange(ref flipsurface, null);
              long    p2Sample = Interlocked.Exchange(ref fliptarget, 0L);
              if(updating == null)
                  break;

              bool vblnk = vsync && alphaCapable;

              lwupdate.UpdateOverlayPrep(form.CachedHandle, updating);

              if(!vblnk && !immediately)
              {
                  p2Sample -= counter.CurrentPerformance;
                  WaitAt(p2Sample, Kernel32.PerformanceFrequency);
              }
              counter.Start();
              // The update's result decides whether later frames skip the timed wait.
              immediately = lwupdate.UpdateOverlayExec(form.CachedBounds);
              counter.Finish();

              // DwmFlush blocks until the next composition, which paces this loop to the display.
              if(vblnk)
              {
                  // [NOTE]
                  // When DwmFlush fails, VSync mode is disabled.
                  HRESULT hr = DwmApi.DwmFlush_NoThrow();
                  if(hr != HRESULT.S_OK)
                      vsync = false;
              }
              // Lets the animator reuse or swap the surface it handed over.
              signalDone.Set();
          }
          // Set once more on exit so an animator blocked on signalDone is released.
          signalDone.Set();
      }

      /// <summary>
      /// Runs at the start of each frame on the animator thread. The front surface is the window
      /// size rounded up to multiples of 64; for example, 1000x700 becomes 1024x704, so resizes
      /// within the same 64-pixel step keep the surface and only change the visual tree's size.
      /// </summary>
      private void AcceptUpdatedObjects(Device device, ref Surface psurface, ref Surface ssurface)
      {
          if(newcontext != null)
          {
              // Only this thread sets newcontext to null, so after a non-null read the exchange
              // returns a context.
              DrawContext drcontext = Interlocked.Exchange(ref newcontext, null);

              Size sz = drcontext.wndsize;
              Size bd = OverlayUtil.Ceiling(sz, 64);
              if(psurface == null || psurface.Canvas.Size != bd)
              {
                  if(psurface != null)
                  {
                      Utility.DisposeIfNotNull(psurface);
                      Utility.DisposeIfNotNull(psurface.Canvas);
                  }
                  psurface = device.CreateCanvas(bd.Width, bd.Height).CreateSurface();
                  motherlet.Bind(device, psurface.Canvas, psurface);
              }
              motherlet.SizeTo(sz.Width, sz.Height);
          }
          if(psurface != null)
          {
              Size sz = psurface.Canvas.Size;
              if(ssurface != null)
              {
                  // A back surface that is no longer wanted or no longer matches may still be the
                  // one being flipped, so it is freed only after waiting, up to one second, for
                  // that flip.
                  if(!DoubleBuffered || ssurface.Canvas.Size != sz)
                  {
                      // we should keep synchronization depth = 1
                      signalDone.WaitOne(1000);

                      Utility.DisposeIfNotNull(ssurface);
                      Utility.DisposeIfNotNull(ssurface.Canvas);
                      ssurface = null;
                  }
              }

              if(DoubleBuffered   &&    ssurface == null) 
              {
                  ssurface = device.CreateCanvas(sz.Width, sz.Height).CreateSurface();
                  // Pre-sets signalDone so the animator's first wait before publishing returns at
                  // once.
                  signalDone.Set();
              }
          }
      }

      private void ProcessAsyncCallbacks(Device device)
      {
          // Count is read without the lock as a quick exit when nothing is queued.
          if(callbacks.Count == 0)
              return;

          foreach(CallbackHandler handler in Utility.FlushLocked(callbacks))
              handler(this, device);
      }

      private void RenderSurface(Device device, Canvas canvas, Surface surface, long time, bool alpha)
      {
          // Converts the cursor position from screen to overlay coordinates using the form's
          // cached bounds.
          Point pt = Cursor.Position;
          Point off = form.CachedBounds.Location;
          pt.X -= off.X;
          pt.Y -= off.Y;
          try
          {
              motherlet.Paint(device, canvas, surface, PointF.Empty, pt, time, alpha);
          }
          catch(InvalidOperationException e)
          {
              // A paint failure of this type is logged, and the frame is still published.
              Console.Error.Write(e.ToString());
          }
      }

      /// <summary>
      /// Waits until counter value t2. It converts the remaining ticks to milliseconds, sleeps all
      /// but SpinSlice of them with 1 ms timer resolution, then busy-polls the counter. For
      /// example, 250,000 ticks at 10 MHz is 25 ms, so with SpinSlice 2 it sleeps 23 ms and spins
      /// the rest; with SpinSlice 0 it only sleeps. A deadline that has already passed returns at
      /// once.
      /// </summary>
      private void WaitAt(long t2, long freq)
      {
          // wait spin
          long t0;          Kernel32.QueryPerformanceCounter(out t0);
          int sleep = (int)((t2 - t0) * 1000 / freq);

          if(sleep >= 0)
          {
              int spin = spinslice;
              if(sleep > spin)
              {
                  Winmm.timeBeginPeriod(1);
                  signalAnimate.WaitOne(sleep - spin);
                  Winmm.timeEndPeriod(1);
              }

              if(spin > 0)
              {
                  do
                  {
                      Kernel32.QueryPerformanceCounter(out t0);
                  }
                  while(t0 < t2);
              }
          }
      } 
}

// RuntimePerformanceCounter
//
internal sealed class PerformanceWatch {

      public event PerformanceWatchHandler PerformanceUpdated;

      /// <summary>
      /// Length of one measuring window, in counter ticks.
      /// </summary>
      private readonly long               duration;
      private          long               current;
      private          int                count;
      private          long               sum;
      private long min;                      

      /// <summary>
      /// Start of the current window, start of the current sample and start of a pause, all in
      /// counter ticks.
      /// </summary>
      private          long               t0;
      private          long               ts;
      private          long               tp;

      public PerformanceWatch(TimeSpan duration, long initialDuration)
      {
          this.duration = (long)(Kernel32.PerformanceFrequency * duration.TotalSeconds);
          this.current  = initialDuration;
      }

      public long CurrentPerformance {get{ return current; }}
      /// <summary>
      /// Frames per second implied by the current duration: the counter frequency divided by it.
      /// </summary>
      public double CurrentFrameRate {get{ return 1.0 / ((double)current / Kernel32.PerformanceFrequency); }}

      /// <summary>
      /// Once the current window has run its full length, publishes a new estimate: the mean of the
      /// average and the minimum sample. For example, samples of 10, 20 and 30 ticks give (20 + 10)
      /// / 2 = 15, and an empty window yields the window length. It then opens a new window and
      /// starts the next sample.
      /// </summary>
      public void Start()
      {
          Kernel32.QueryPerformanceCounter(out ts);
          if(ts - t0 >= duration)
          {
              if(count > 0)
              {
                  long avg  = sum / count;
                  current   = (avg + min) / 2;
              }
              else
              {
                  current   = duration;
              }
              if(PerformanceUpdated != null)
                  PerformanceUpdated(this);
              count= 0;
              sum  = 0;
              min  = long.MaxValue;

              Kernel32.QueryPerformanceCounter(out t0);
              ts = t0;
          }
      }
      /// <summary>
      /// Closes the sample begun by the last Start and adds it to the window totals.
      /// </summary>
      public void Finish()
      {
          long tf; Kernel32.QueryPerformanceCounter(out tf);
          long delta = tf - ts;
          count++;
          sum += delta;
          if(min > delta)
              min = delta;
      }
      public void Pause()
      {
          Kernel32.QueryPerformanceCounter(out tp);
      }
      /// <summary>
      /// Shifts the sample start by the paused span so the pause is not counted.
      /// </summary>
      public void Resume()
      {
          long tr; Kernel32.QueryPerformanceCounter(out tr);          
          ts += tr - tp;
      }

      public delegate void PerformanceWatchHandler(PerformanceWatch watch);
}
} // Ixrodor.Overlay
