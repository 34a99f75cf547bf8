/*
 * Gives code that opens any kind of live chat window a way to show, hide, close and retitle it,
 * and to reach its mode, owner window and data objects.
 */
using System.Windows.Forms;

namespace Ixrodor.Frontend {
    /// <summary>
    /// ライブチャットのウインドウ（オーバーレイ、バルーン、掲示板）。開いた側は閉じられたことを FormClosed で知る。
    /// </summary>
    public interface ILiveWindow {
        LiveChatMode Mode { get; }

        IWin32Window LiveForm { get; }

        DataManager DataManager { get; }

        DataScheduler DataScheduler { get; }

        string Text { get; set; }

        void Show();

        void Hide();

        void Close();

        event FormClosingEventHandler FormClosing;

        event FormClosedEventHandler FormClosed;
    }
}
