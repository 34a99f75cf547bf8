/*
 * Polls the foreground window and raises OnDedicatedApplicationForeground whenever focus moves
 * into or out of a process whose image file name is listed in the semicolon-separated
 * TransparentMouseApps preference. Maintain looks at a window only when its handle differs from
 * the last one seen. It asks CheckWindow to classify that window and fires only when the resulting
 * flag changes. Windows that cannot be classified leave the flag as it was. Handlers run
 * synchronously on the dispatcher of the thread that constructed the tracker.
 */
namespace Ixrodor.Frontend.Views.OverlayGdi
{
    using Asynchrony.Threading.Actors;
    using Nicort.Win32;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Threading;

    /// <summary>
    /// processImageFileName is the file name of the listed application that came to the front, or
    /// null when the front window is no longer one of them.
    /// </summary>
    public delegate void ProcessChanged(string processImageFileName);

    public class ForegroundWindowTracker : Maintainer
    {
        /// <summary>
        /// Windows owned by this process are classified as unknown, so focusing the overlay itself
        /// never toggles the flag.
        /// </summary>
        private readonly uint myProcessId;
        private readonly string[] apps;
        /// <summary>
        /// Reused by every CheckWindow call, and its 1024 capacity is passed as the buffer size.
        /// </summary>
        private readonly StringBuilder buf = new StringBuilder(1024);
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private bool dedicated;
        /// <summary>
        /// Starts at zero, so the first poll with any foreground window always runs a check.
        /// </summary>
        private nint previous;

        public event ProcessChanged OnDedicatedApplicationForeground;

        public ForegroundWindowTracker()
            : base()
        {
            this.myProcessId = Kernel32.GetCurrentProcessId();
            // For example "a.exe; b.exe" becomes ["a.exe", "b.exe"].
            this.apps = Program.Preferences.OverlayWindow.TransparentMouseApps.Split(';').Select(item => item.Trim()).ToArray();
        }

        override protected TimeSpan? Maintain()
        {
            var handle = User32.GetForegroundWindow();
            if (handle != this.previous)
            {
                // Updated before the check, so a window that fails classification is not retried
                // until focus leaves it and returns.
                this.previous = handle;
                try
                {
                    var check = this.CheckWindow(handle, out var filename);
                    // A null result is ignored, so unknown windows keep the current state.
                    if (check.HasValue && check.Value != this.dedicated)
                    {
                        this.dedicated = check.Value;
                        // The delegate contract reports null when leaving a listed application.
                        if (!this.dedicated) filename = null;

                        if (this.OnDedicatedApplicationForeground is ProcessChanged handler)
                        {
                            try
                            {
                                // Invoke blocks this poll until the handler finishes on the
                                // dispatcher thread.
                                this.dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        handler(filename);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }));
                            }
                            catch (Exception)
                            {
                                // A dispatcher failure returns null instead of the half-second
                                // interval.
                                return default;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    return default;
                }
            }
            return TimeSpan.FromSeconds(0.5);
        }

        private bool? CheckWindow(nint handle, out string filename)
        {
            filename = null;
            if (handle == IntPtr.Zero) return null;
            uint openProcessId = 0;
            if (User32.GetWindowThreadProcessId(handle, out openProcessId) == 0 || openProcessId == 0) return null;
            if (openProcessId == this.myProcessId) return null;
            var process = Kernel32.OpenProcess(ProcessAccess.QueryInformation | ProcessAccess.VmRead, false, openProcessId);
            if (process == IntPtr.Zero) return null;
            try
            {
                var len = Psapi.GetProcessImageFileName(process, buf, buf.Capacity);
                // The returned count trims the buffer; a zero count yields an empty name that
                // matches no listed entry.
                buf.Length = (int)len;
            }
            finally
            {
                Kernel32.CloseHandle(process);
            }
            // The API returns a full device path, so only the last component is compared.
            filename = Path.GetFileName(buf.ToString());
            // Matching is ordinal and ignores case, so "APP.EXE" matches "app.exe".
            return this.apps.Contains(filename, StringComparer.OrdinalIgnoreCase) ? true : false;
        }
    }
}
