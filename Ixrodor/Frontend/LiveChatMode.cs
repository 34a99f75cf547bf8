/*
 * Each value is its own bit, so modes combine with | and are tested with &.
 */
using System;

namespace Ixrodor.Frontend {
    /// <summary>
    /// ライブチャットの表示方法。ＮＧフィルターは複数のモードに掛けられる（ALL はすべて）。
    /// </summary>
    [Flags]
    public enum LiveChatMode {
        Overlay = 1,
        Balloon = 2,
        Bbs = 4,
        ALL = Overlay | Balloon | Bbs,
    }
}
