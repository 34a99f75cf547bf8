/*
 * A WPF overlay window that scrolls each scheduled comment across the screen. The DataScheduler
 * raises OnSchedule for each message, and scheduler_OnSchedule renders the text to a frozen
 * outlined bitmap and builds a frozen 15-second animation. It then posts AddFloatingMessage to
 * bd.BackgroundDispatcher, which places an OutlinedText in one of six lanes and queues it through
 * bd.Host.Helper. count, changed through Interlocked, caps the comments in flight, and
 * animation2element lets each animation's Completed handler find and remove its element.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Ixrodor.Overlay;

namespace Ixrodor.Frontend.Views.OverlayWpf
{
    /// <summary>
    /// Interaction logic for OverlayWnd.xaml
    /// </summary>
    public partial class OverlayWnd : Window, ILiveWindow
    {
        /// <summary>
        /// A bold, normal-stretch typeface used to build every comment's text geometry.
        /// </summary>
        readonly Typeface typeFace = new Typeface(
            new System.Windows.Media.FontFamily("ＭＳ Ｐゴシック"), 
            FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
        /// <summary>
        /// Creation time of the window; messages stamped earlier than this are skipped.
        /// </summary>
        readonly DateTime T0 = DateTime.UtcNow;
        /// <summary>
        /// Concurrent because entries are added in AddFloatingMessage and removed in each
        /// animation's Completed handler.
        /// </summary>
        readonly ConcurrentDictionary<Timeline, FrameworkElement> animation2element
            = new ConcurrentDictionary<Timeline, FrameworkElement>();
        readonly DataManager manager;
        readonly DataScheduler scheduler;
        /// <summary>
        /// Number of comments currently on screen, changed only through Interlocked.
        /// </summary>
        int count;

        public OverlayWnd(DataManager manager)
        {
            this.manager = manager;
            this.scheduler = new DataScheduler(this.manager);

            this.InitializeComponent();

            // The option and the handler are set before PrepareAndStartOrError starts the
            // scheduler.
            this.scheduler.ScheduleAllComments = Program.Preferences.OverlayWindow.ShowAllComments;
            this.scheduler.OnSchedule += this.scheduler_OnSchedule;
            this.scheduler.PrepareAndStartOrError();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The WinForms status form needs an IWin32Window owner, so the WPF handle is wrapped
            // in a NativeWindow.
            var handle = new WindowInteropHelper(this).Handle;
            var native = new System.Windows.Forms.NativeWindow();
            native.AssignHandle(handle);
            var status = new DwmStatusForm();
            status.Show(native);
        }

        #region ILiveWindow interface
        public LiveChatMode Mode => LiveChatMode.Overlay;
        /// <summary>
        /// There is no WinForms form behind this window, so LiveForm is null.
        /// </summary>
        public System.Windows.Forms.IWin32Window LiveForm => null;
        public DataManager DataManager => manager;
        public DataScheduler DataScheduler => scheduler;
        public event System.Windows.Forms.FormClosingEventHandler FormClosing;
        public event System.Windows.Forms.FormClosedEventHandler FormClosed;
        public string Text { get => this.Title; set => this.Title = value; }
        #endregion

        #region Operations for children
        protected override void OnClosing(CancelEventArgs e)
        {
            // WPF closing carries no WinForms reason, so CloseReason.None is passed and the event
            // cannot cancel anything here.
            if (null != this.FormClosing)
                this.FormClosing(this, new System.Windows.Forms.FormClosingEventArgs(System.Windows.Forms.CloseReason.None, false));
            base.OnClosing(e);

            // Shutdown of the manager and scheduler starts only after the base closing handler has
            // run.
            this.manager.ShutdownAsync();
            this.scheduler.ShutdownAsync();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (null != this.FormClosed)
                this.FormClosed(this, new System.Windows.Forms.FormClosedEventArgs(System.Windows.Forms.CloseReason.None));
            base.OnClosed(e);
        }
        #endregion
        
        void scheduler_OnSchedule(Message msg)
        {
            // Messages without a time are kept.
            if (msg.Time.HasValue && msg.Time < T0)     // ignore antecedence
                return;

            const int CommentLimit = 40;
            // Once more than 40 comments are counted, new ones are dropped until animations
            // complete and lower the count.
            if (this.count > CommentLimit)
                return;

            #region Data Munging

            // Body lines are concatenated with no separator, so the comment is drawn as one line.
            var buffer = string.Join("", msg.Body);
            var text = new FormattedText(
                buffer,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                this.typeFace,
                48,
                Brushes.Black
            );

            var geometry = text.BuildGeometry(new Point(0, 0));
            // Freezing lets the geometry, bitmap and animation built here be used from the
            // background dispatcher's thread.
            geometry.Freeze();

            // The bitmap size is the text extent plus 2, rounded up, which leaves room for the
            // 1-unit outline.
            var w = (int)Math.Ceiling(text.Width + 2);
            var roundup = 1;
            var h = (int)Math.Ceiling(text.Height + 2);

            var drawer = new DrawingVisual();
            var drawing = drawer.RenderOpen();
            {
                var whitePen = new Pen(Brushes.Black, +roundup);
                // White fill with a black outline 1 unit wide.
                drawing.DrawGeometry(Brushes.White, whitePen, geometry);
            }
            drawing.Close();

            var renderedImage = new RenderTargetBitmap(w, h, 0, 0, PixelFormats.Pbgra32);
            renderedImage.Render(drawer);
            renderedImage.Freeze();

            // Moves X from 1600 to minus the bitmap width in 15 seconds. A wider comment therefore
            // travels farther, and so faster, and it ends fully past the left edge.
            var timeline = new DoubleAnimation
            {
                From = 1600,
                To = -renderedImage.Width,
                Duration = new Duration(TimeSpan.FromSeconds(15))
            };

            Timeline.SetDesiredFrameRate(timeline, 60);

            // The handler is attached before Freeze, because a frozen timeline cannot take new
            // handlers. Only the call whose TryRemove finds the element removes it and decrements
            // count.
            timeline.Completed += (s, e) =>
            {
                FrameworkElement toremove;
                if (this.animation2element.TryRemove(timeline, out toremove))
                {
                    var flow = this.bd.BackgroundVisual as FlowControl;
                    if (null == flow)
                        return;
                    flow.main.Children.Remove(toremove);
                    Interlocked.Decrement(ref this.count);
                }
            };

            timeline.Freeze();

            #endregion // Data Munging

            // With no background dispatcher the rendered comment is dropped.
            if (null != this.bd.BackgroundDispatcher)
            {
                this.bd.BackgroundDispatcher.BeginInvoke(
                    new Action(() =>
                {
                    var flow = this.bd.BackgroundVisual as FlowControl;
                    if (null == flow)
                        return;
                    this.AddFloatingMessage(flow.main, renderedImage, timeline);
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
        }
        
        private void AddFloatingMessage(Canvas canvas, RenderTargetBitmap renderedImage, DoubleAnimation timeline)
        {
            var main = new Rect(0, 0, this.RenderSize.Width, this.RenderSize.Height);

            // The lane comes from the incremented count. For example, with height 600 and count 7,
            // 7 % 6 = 1 gives Y 100, so the six lanes cycle as count grows.
            var orator = Interlocked.Increment(ref this.count);

            var translation = new TranslateTransform
            {
                X = (double)timeline.From,
                Y = main.Height * (orator % 6) / 6
            };

            var renderer = new OutlinedText();
            renderer.BeginInit();
            renderer.renderedImage = renderedImage;
            renderer.Width = renderedImage.Width;
            renderer.Height = renderedImage.Height;
            // Hit testing is off so that mouse input passes through the comment.
            renderer.IsHitTestVisible = false;
            renderer.RenderTransform = translation;
            renderer.EndInit();

            var timeOutElement = renderer as FrameworkElement;
            // The element is mapped before the animation starts, so that Completed can always find
            // it.
            this.animation2element[timeline] = timeOutElement;
            translation.BeginAnimation(TranslateTransform.XProperty, timeline);

            this.bd.Host.Helper.Container = canvas;
            this.bd.Host.Helper.queue.Enqueue(timeOutElement);
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Thread.Sleep(1000);
        }
    }
}
