/*
 * Declares a window-enumeration callback delegate and a state-restoring form interface.
 */
using System;

namespace Ixrodor
{
    public delegate int EnumerateWindowsCallback(IntPtr hWnd, int lParam);

    public interface IStartupForm
    {
        void RestoreState();
    }
}
