namespace Ixrodor.Accounting {
    /// <summary>
    /// Identifies why the privilege state changed, so a listener can tell a fresh authentication
    /// from a restored earlier result or a temporary enable.
    /// </summary>
    public enum AccountEvents
    {
        /// <summary>
        /// アカウント認証が通過し、特権状態が変更されたことを知らせます。
        /// </summary>
        Authenticated,
        /// <summary>
        /// 過去のアカウント認証結果から特権状態が変更されたことを知らせます。
        /// </summary>
        Certificated,
        /// <summary>
        /// <see langword="AccountManager.EnableTemporarily()"/>メソッドの呼び出しにより特権状態が変更されたことを知らせます。
        /// </summary>
        Temporarily,
    }

    /// <summary>
    /// Receives the cause of a privilege change together with the resulting Privileges flags, the
    /// same flags that the Amenities values combine.
    /// </summary>
    public delegate void AccountHandler(AccountEvents reason, Privileges privileges);

    /// <summary>
    /// プレミアム会員が有効化できる特典を表現します。
    /// </summary>
    public enum Amenities
    {
        /// <summary>
        /// どれも有効化していないことを示します。
        /// </summary>
        None,
        /// <summary>
        /// 永久特典を表します。
        /// </summary>
        永久特典 = (int)Privileges.Additional,
        /// <summary>
        /// 開発支援会員を表します。
        /// </summary>
        開発支援 = (int)(Privileges.Additional | Privileges.Functional),
        /// <summary>
        /// 運営支援会員を表します。
        /// </summary>
        運営支援 = (int)(Privileges.Additional | Privileges.Functional | Privileges.PriorNetworking),

        /// <summary>
        /// 永久特典を表します。
        /// </summary>
        PER = (int)Privileges.Additional,
        /// <summary>
        /// 開発支援会員を表します。
        /// </summary>
        DEV = (int)(Privileges.Additional | Privileges.Functional),
        /// <summary>
        /// 運営支援会員を表します。
        /// </summary>
        RUN = (int)(Privileges.Additional | Privileges.Functional | Privileges.PriorNetworking),
    }
}
