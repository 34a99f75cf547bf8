/*
 * Drives the GDI overlay's comment display. It picks a LiveDesigner for the configured view style
 * from factories found through MEF, puts it first among the animator's Motherlet children, and
 * keeps its font, frame rate, spin slice and canvas caching in step with the settings. Designer
 * swaps and reconfiguration are passed to the animator's InvokeAsync, whose callback receives a
 * gx.Device. The static EnqueueMessage filters and reshapes a message in place, and
 * ScheduleMessage hands its joined text to the current designer. When the channel manager does not
 * auto-immigrate, leaving an article closes the overlay form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Ixrodor.Providers;
using Ixrodor.Visualite;
using sw = System.Windows.Forms;
using ov = Ixrodor.Overlay;
using gx = Ixrodor.Gfx;

namespace Ixrodor.Frontend.Views.OverlayGdi
{
    class AnimationDirector : DisposableImpl
    {
        static Configuration.Settings.OverlayWindow Settings
        {
            get { return Program.Preferences.OverlayWindow; }
        }

        readonly OverlayForm form;
        readonly DataManager manager;
        readonly ov.OverlayAnimator controller;
        bool recycle;

        /// <summary>
        /// ComposeParts in the constructor fills this with every exported LiveDesignerFactory in
        /// this assembly; it is null before that.
        /// </summary>
        [ImportMany]
        LiveDesigners.LiveDesignerFactory[] factories = null;
        /// <summary>
        /// Stays null until the first SetViewStyle callback runs, so every reader checks for null.
        /// </summary>
        LiveDesigner curdesigner = null;

        public AnimationDirector(DataManager manager, OverlayForm form, ov.OverlayAnimator controller)
        {
            this.form       = form;
            this.manager    = manager;
            this.controller = controller;
            
            // Composition has to come before SetViewStyle, because CreateNewLiveDesigner queries
            // factories.
            var container = new CompositionContainer(new AssemblyCatalog(this.GetType().Assembly));
            container.ComposeParts(this);

            // Closing the form on article exit is wired only when auto-immigration is off.
            if (!this.manager.ChannelManager.AutoImmigrate) 
                this.manager.ChannelManager.OnExitArticle += this.ChannelManager_OnDropArticle;
            this.SetViewStyle(Settings.ViewStyle, form.CommentMenu);
        }

        protected override void DisposeImpl()
        {
        }

        public float FontSize { 
            get 
            { 
                return Settings.Font.Size; 
            }
            set 
            { 
                Settings.Font.Size = value;
                // The new size is written to the shared settings first, and the designer then
                // reloads its font inside the device-bound callback.
                this.controller.InvokeAsync(
                    (ov.OverlayAnimator c, gx.Device device) => 
                {
                    this.ConfigureDesigner(device);
                });
            }
        }

        public bool RecycleCanvas { 
            get
            {
                return this.recycle;
            }
            set 
            {
                // The value is kept so that later designers start with the same caching (see
                // SetViewStyle), and it is also pushed to the current designer if there is one.
                this.recycle = value;
                if (null != this.curdesigner)
                {
                    curdesigner.CacheMessageCanvas = value;
                }
            }
        }

        public void SetViewStyle(ViewStyle value, sw.ContextMenuStrip commentMenu = null)
        {
            // The Motherlet is read on the caller's side and captured by the callback.
            var motherlet = this.controller.Motherlet;

            this.controller.InvokeAsync(
                (ov.OverlayAnimator controller, gx.Device device) =>
            {
                var born = this.CreateNewLiveDesigner(device, value);
                born.CacheMessageCanvas = this.recycle;

                if (null != this.curdesigner)
                {
                    // The replacement inherits the old designer's comment menu, and an explicit
                    // commentMenu argument overrides it below. The old designer is detached from
                    // the Motherlet before it is disposed.
                    born.CommentMenu = curdesigner.CommentMenu;
                    
                    motherlet.RemoveChild(curdesigner);
                    curdesigner.Dispose();
                }

                if (null != commentMenu)
                {
                    born.CommentMenu = commentMenu;
                }

                // curdesigner must be assigned before ConfigureDesigner, which returns early on
                // null. Index 0 puts the designer first among the Motherlet's children.
                this.curdesigner = born;
                this.ConfigureDesigner(device);
                motherlet.AddChild(0, curdesigner);
            });
        }

        /// <summary>
        /// Reloads the designer's normal font on the given device and copies its frame-rate and
        /// spinning settings onto the animator. It does nothing while no designer exists.
        /// </summary>
        private void ConfigureDesigner(gx.Device device)
        {
            if (null == this.curdesigner)
                return;

            var NormalFont = this.curdesigner.NormalFont ?? null;
            this.curdesigner.RefreshFont(device, NormalFont);

            this.controller.FrameRate = this.curdesigner.Settings.FrameRate;
            this.controller.SpinSlice = this.curdesigner.Settings.Spinning;
        }

        #region form arena        
        private void ChannelManager_OnDropArticle(Article article)
        {
            // Close is handed to FormUtility.InvokeAsync with the form rather than being called
            // directly from the event.
            FormUtility.InvokeAsync(this.form, new sw.MethodInvoker(() => 
            {
                this.form.Close();
            }));
        }
        #endregion // form arena
        private LiveDesigner CreateNewLiveDesigner(gx.Device device, ViewStyle style)
        {
            // Single throws unless exactly one factory matches, so a missing factory and a
            // duplicate factory for a ViewStyle both fail here.
            return this.factories
                .Where(e => e.ViewStyle == style)
                .Single()
                .Produce(device);
         }
       
        private void OverlayForm_FrameRateChanged(int value)
        {
            if (value < 0)
                return;

            this.curdesigner.Settings.FrameRate = value;
        }

        /// <summary>
        /// Works on msg in place, and setting it to null means the message is dropped. Own-wall
        /// comments and replies to me skip the time-over drop, the anchor and URL stripping and the
        /// line limit, and get their number appended instead.
        /// </summary>
        public static void EnqueueMessage(ref Message msg, bool timeover)
        {
            var inMyWall = Program.Preferences.TreatAsMyComment(msg);
            var replyToMe = Program.Preferences.TreatAsReplyToMe(msg);
            var exceptMine = inMyWall || replyToMe;

            if (!exceptMine && timeover)
            {
                msg = null;
                return;
            }

            // the NG-rules are applied to all messages except my own
            if (!inMyWall)
            {
                // NG processing may set the message to null, which ends filtering. Replies to me
                // still go through it.
                Program.Preferences.NgSettings.ProcessMessage(LiveChatMode.Overlay, ref msg);
                if (null == msg)
                    return;
            }

            // The LINQ steps below are lazy and run only at ToArray.
            var e = msg.Body as IEnumerable<string>;
            if (!exceptMine)
            {
                // removes anchor only from comments by the others
                if (Program.Preferences.OverlayWindow.RemoveAnchors)
                {
                    e = e.Select(line => BbsUtility.RemoveAnchors(line));
                }
                e = e.Select(line => BbsUtility.RemoveUrls(line));
            }

            // trims the both ends
            e = e.Select(line => line.Trim());

            // skips/removes the blank lines on the both ends
            if (Program.Preferences.OverlayWindow.RemoveBlankLines)
                e = e.Where(line => 0 < line.Length);
            else
                e = e.SkipWhile(line => 0 == line.Length)
                     .Reverse()
                     .SkipWhile(line => 0 == line.Length)
                     .Reverse();

            // This materializes the pipeline. For example, with RemoveBlankLines off, {"", " hi ",
            // ""} trims to {"", "hi", ""}, and skipping blanks from both ends leaves {"hi"}; inner
            // blank lines would survive.
            msg.Body = e.ToArray();

            // drops the blank message
            if (0 == msg.Body.Length)
            {
                msg = null;
                return;
            }

            if (!exceptMine)
            {
                // drops the overheight messages
                if (Program.Preferences.OverlayWindow.MaxNumberOfLines < msg.Body.Length)
                {
                    msg = null;
                    return;
                }
            }

            if (exceptMine)
            {
                // For example, a last line "ok" on message number 12 becomes "ok (12)".
                msg.Body[msg.Body.Length - 1] += " (" + msg.Number.ToString() + ")";
            }
        }

        public void ScheduleMessage(Message msg)
        {
            if (this.Disposed)
                return;

            // The field is read once into a local, so the null check and Receive use the same
            // designer even if SetViewStyle swaps it.
            var d = this.curdesigner;
            if (null != d)
            {
                // Lines are joined with the platform newline, and the designer gets both the
                // message and that text.
                var text = string.Join(Environment.NewLine, msg.Body);
                d.Receive(msg, text);
            }
        }

        public void DumpStatus(Dictionary<string, string> status)
        {
            // Adds the thread, post and user manager status to the caller's dictionary.
            this.manager.ReportStatus(status, SubsystemType.ThreadManager);
            this.manager.ReportStatus(status, SubsystemType.PostManager);
            this.manager.ReportStatus(status, SubsystemType.UserManager);
        }
    }
}
