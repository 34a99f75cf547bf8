namespace Ixrodor.Frontend {
    /// <summary>
    /// オーバーレイのスタイル（ニコニコ／バブル）。メニューの Tag に名前で入っている。
    /// </summary>
    public enum ViewStyle {
        Nico,
        Bubble,
    }
}
