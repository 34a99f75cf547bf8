/*
 * Extension methods for WinForms forms. One runs a delegate on the form's UI thread: inline when
 * the caller is already on it, otherwise from a queued work item that marshals the call with a
 * blocking Invoke. The other shows the form topmost without taking focus. Exceptions from the
 * delegate are written to the console instead of being rethrown.
 */
using Nicort.Win32;
using System;
using System.Windows.Forms;

namespace Ixrodor.Frontend.Views
{
    public static class FormUtility
    {
        public static void InvokeAsync(this Form form, Delegate method, params object[] args)
        {
            // On the UI thread the delegate runs synchronously, so the call is asynchronous only
            // across threads.
            if (!form.InvokeRequired)
            {
                try
                {
                    method.DynamicInvoke(args);
                }
                catch(Exception ex)
                {
                    Console.WriteLine("Unhandled exception in FormUtility.InvokeAsync (syncronized)");
                    Console.WriteLine(ex);
                }
            }
            else
            {
                Chronos.QueueUserWorkItem((_) =>
                {
                    // If the form is disposed after this check, Invoke throws, and the two silent
                    // catches below absorb that case.
                    if (form.IsDisposed)
                        return;

                    try
                    {
                        form.Invoke((MethodInvoker)(() =>
                        {
                            try
                            {
                                method.DynamicInvoke(args);
                            }
                            catch(Exception ex)
                            {
                                Console.WriteLine("Unhandled exception in DynamicInvoke in FormUtility.InvokeAsync");
                                Console.WriteLine(ex);
                            }
                        }));
                    }
                    catch(ObjectDisposedException) { }
                    catch (InvalidOperationException) { }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Unhandled exception in FormUtility.InvokeAsync");
                        Console.WriteLine(ex);
                    }
                });
            }
        }

        /// <summary>
        /// フォームにウィンドウを合わせて表示。フォーカスは取らない
        /// </summary>
        public static void ShowWithoutActivation(this Form form)
        {
            // Reading Handle forces creation of the window handle if it does not exist yet.
            var p = form.Handle;
            // Flag 16 is SWP_NOACTIVATE and 4 below is SW_SHOWNOACTIVATE, so neither call takes
            // focus.
            User32.SetWindowPos(p, User32.HWND_TOPMOST, form.Left, form.Top, form.Width, form.Height, 16u);
            User32.ShowWindow(p, 4);
        }
    }
}
