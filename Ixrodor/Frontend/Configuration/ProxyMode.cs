namespace Ixrodor.Frontend.Configuration {
    /// <summary>
    /// HTTP の接続先：直接、システムのプロキシ、指定したプロキシ。
    /// </summary>
    public enum ProxyMode {
        Direct,
        System,
        Explicit,
    }
}
