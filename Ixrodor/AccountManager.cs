/*
 * Holds the process-wide account state, a set of Amenities and the Privileges flags built from
 * them, and raises PrivilegeChanged when the flags change. CheckAccountAsync first applies a
 * cached result from an encrypted file beside the executable if it is under 15 days old. It then
 * starts a background thread that runs CheckAccount against the server. CheckAccount sends hashed
 * credentials with a server nonce, writes a successful reply to the cache through EncodeToCache
 * and applies it, and clears both on an empty reply. EnableTemporarily grants DEV-level flags once
 * per process for 20 seconds.
 */
using Ixrodor.Accounting;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Ixrodor
{
    /// <summary>
    /// 特権を定義したフラグを表現します。
    /// </summary>
    [Flags]
    public enum Privileges
    {
        /// <summary>
        /// デフォルトの権限を表します。
        /// </summary>
        None = 0,
        /// <summary>
        /// 追加権限「開発支援」を表します。
        /// </summary>
        Additional = 1 << 0,
        /// <summary>
        /// 職能機能「運営支援」を表します。
        /// </summary>
        Functional = 1 << 1,
        /// <summary>
        /// 通行証が必要な先行配信ネットワークを利用できます。
        /// </summary>
        PriorNetworking = 1 << 2,
        /// <summary>
        /// 実況アプリに連動したマウス透過の自動切り替え（運営・開発支援）。
        /// </summary>
        Forward = Functional,
        /// <summary>
        /// アンカーの行を空けてコメントを読みやすくする（特典）。
        /// </summary>
        ReadComment = Additional,
        /// <summary>
        /// アンカー先のコメントを表示する（特典）。
        /// </summary>
        User = Additional,
    }

    /// <summary>
    /// アカウントの認証・特権管理を行うクラスです。
    /// </summary>
    public static class AccountManager
    {
        //
        //  アカウント認証
        //

        /// <summary>
        /// アカウント認証時に使用するパラメータです。
        /// </summary>
        class CheckParam
        {
            /// <summary>
            /// Carries both credentials as one object, because a ParameterizedThreadStart delegate
            /// takes a single argument.
            /// </summary>
            public string Mail;
            public string Pass;
        }
        /// <summary>
        /// Starts as an empty array so IsActiveCustomer works before any authentication, and is
        /// only reassigned in UpdatePrivilege.
        /// </summary>
        private static Amenities[] currentAmenities = new Amenities[0];
        private static Privileges currentPrivileges = Privileges.None;
        /// <summary>
        /// Set by the first EnableTemporarily call and never cleared, so the temporary grant is
        /// available at most once per process.
        /// </summary>
        private static bool usedTemp = false;
        /// <summary>
        /// Keeps a reference to the one-shot timer so it is not garbage-collected before its
        /// callback runs.
        /// </summary>
        private static Timer timerTemp = null;

        /// <summary>
        /// 特権が変更されたときに発生します。
        /// </summary>
        public static event AccountHandler PrivilegeChanged;

        /// <summary>
        /// 現在の特典一覧を取得します。
        /// </summary>
        public static Amenities[] CurrentAmenities => currentAmenities;

        /// <summary>
        /// 現在の特権状態を返します。
        /// </summary>
        public static Privileges CurrentPrivileges => currentPrivileges;

        /// <summary>
        /// 開発支援会員か運営支援会員で、有効なプレミアム会員であるかを判定します。
        /// </summary>
        public static bool IsActiveCustomer => currentAmenities.Contains(Amenities.開発支援) || currentAmenities.Contains(Amenities.運営支援);

        /// <summary>
        /// 指定した特権を利用できるか判定します。
        /// </summary>
        /// <param name="require">判定したい特権。</param>
        /// <returns>利用可能なら<see cref="true"/>、それ以外は<see cref="false"/>。</returns>
        public static bool IsPermitted(Privileges require)
        {
            // True if any requested bit is held, not all of them: with current flags 3
            // (Additional|Functional), asking for Functional|PriorNetworking gives 3 & 6 = 2,
            // which is true. Asking for None is always false.
            return (currentPrivileges & require) != 0;
        }

        /// <summary>
        /// 指定した文字列を SHA1 でハッシュ化し、Base64 表現に変換します。
        /// </summary>
        /// <param name="s">ハッシュ化する文字列。</param>
        /// <returns>ハッシュ化された文字列。</returns>
        static String Hash(string s)
        {
            // The 20-byte digest becomes a 28-character Base64 string that may contain '+', '/'
            // and '=', so CheckAccount escapes it for the query.
            var sha = new SHA1CryptoServiceProvider();
            var data = Encoding.UTF8.GetBytes(s);
            return Convert.ToBase64String(sha.ComputeHash(data));
        }

        /// <summary>
        /// リソース群などを暗号化をして指定したストリームに書き込みます。
        /// </summary>
        /// <param name="ostream">書き込むストリーム。</param>
        /// <param name="data">書き込むデータ群。</param>
        static void EncodeToCache(Stream ostream, byte[] data)
        {
            byte[] key, IV, cipher;
            using (var rij = SymmetricAlgorithm.Create("Rijndael"))
            {
                // AES として キー・初期化ベクタを生成し暗号化をします。
                rij.GenerateIV();
                // A new random key and IV are made on every write. They are stored next to the
                // ciphertext so DecodeFromCache can rebuild the decryptor.
                rij.GenerateKey();
                IV = rij.IV;
                key = rij.Key;
                using (var st = new MemoryStream())
                {
                    using (var enc = rij.CreateEncryptor())
                    using (var cs = new CryptoStream(st, enc, CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                        // Writes the padded final block. Without it the ciphertext would lose its
                        // last block and could not be decrypted.
                        cs.FlushFinalBlock();
                    }
                    cipher = st.ToArray();
                }
            }

            // 初期化ベクタ・キー・暗号化データの長さは定数との XOR を取ってヘッダに埋めています。
            var bw = new BinaryWriter(ostream);
            // Layout is three masked Int32 lengths (IV, key, cipher), then the key, ciphertext and
            // IV bytes, then the unmasked plaintext length. DecodeFromCache reads exactly this
            // order.
            bw.Write(IV.Length ^ 0x6B239745);
            bw.Write(key.Length ^ 0x28DF3CCA);
            bw.Write(cipher.Length ^ 0x1BEC9123);
            bw.Write(key);
            bw.Write(cipher);
            bw.Write(IV);
            // Records the plaintext length so the reader knows how many decrypted bytes to take.
            bw.Write(data.Length);
            // Flushes without disposing the BinaryWriter, which leaves the caller's stream open;
            // the caller owns and disposes it.
            bw.Flush();
        }

        /// <summary>
        /// <see cref="EncodeToCache"/> で暗号化されたデータを取り出します。
        /// </summary>
        /// <param name="istream">読み込むストリーム</param>
        /// <returns>暗号を解除したバイナリデータ。</returns>
        static byte[] DecodeFromCache(Stream istream)
        {
            // ヘッダを復元しキー・初期化ベクタ・暗号化データを読み込みます。
            var br = new BinaryReader(istream);
            // XOR with the same constants undoes the masking from EncodeToCache.
            var ivsize = br.ReadInt32() ^ 0x6B239745;
            var keysize = br.ReadInt32() ^ 0x28DF3CCA;
            var cipsize = br.ReadInt32() ^ 0x1BEC9123;

            // The read order key, ciphertext, IV must match the writer. Any exception from reading
            // or decrypting goes to the caller, and CheckAccountAsync catches it.
            var key = br.ReadBytes(keysize);
            var cipher = br.ReadBytes(cipsize);
            var IV = br.ReadBytes(ivsize);
            var datasize = br.ReadInt32();

            using (var rij = SymmetricAlgorithm.Create("Rijndael"))
            {
                rij.IV = IV;
                rij.Key = key;
                using (var st = new MemoryStream(cipher, false))
                using (var dec = rij.CreateDecryptor())
                using (var cs = new CryptoStream(st, dec, CryptoStreamMode.Read))
                {
                    // datasize, the last value EncodeToCache wrote, sets how many bytes are taken
                    // from the decrypting stream.
                    return Utility.ReadBytes(cs, datasize);
                }
            }
        }

        /// <summary>
        /// サーバから受け取ったアカウントの認証済パラメータを暗号化して格納するファイルのパスを返します。
        /// </summary>
        /// <returns>アカウント認証済キャッシュを格納するファイルのパス。</returns>
        static String GetAccountFilePath()
        {
            // The cache sits in the application base directory, not in a per-user location.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account.dat");
        }

        /// <summary>
        /// 特権状態を変更します。変更に応じてイベントが発生します。
        /// </summary>
        /// <param name="e">イベントの原因。</param>
        /// <param name="amenities">割り当てる特典リスト。</param>
        /// <param name="privileges">割り当てる特権。</param>
        static void UpdatePrivilege(AccountEvents e, Amenities[] amenities, Privileges privileges)
        {
            // Amenities are stored even when the flags are equal, so CurrentAmenities can change
            // without an event: [DEV] and [PER, DEV] both give flags 3.
            currentAmenities = amenities;
            if (privileges != currentPrivileges)
            {
                currentPrivileges = privileges;
                // Handlers run on the caller's thread, which may be the background authentication
                // thread or a timer thread.
                if (PrivilegeChanged != null)
                {
                    PrivilegeChanged(e, privileges);
                }
            }
        }

        /// <summary>
        /// カンマ区切りで列挙された特典リストから特権状態を設定します。
        /// </summary>
        /// <param name="e">イベントの原因。</param>
        /// <param name="line">カンマ区切りの特典リスト。</param>
        static void UpdatePrivilege(AccountEvents e, string line)
        {
            // Only each token's first three characters are parsed as an Amenities name, so
            // "DEV-00-00" becomes DEV. Shorter or unknown tokens become None and are dropped, and
            // Distinct removes repeats. An empty line yields an empty array and Privileges.None.
            var amenities = line.Split(',')
                .Select(token => token.Length < 3 || !Enum.TryParse(token.Substring(0, 3), out Amenities result) ? Amenities.None : result)
                .Where(value => value != Amenities.None)
                .Distinct()
                .ToArray();
            // Each amenity's value is a flag mask: PER (1) OR RUN (7) gives 7, that is
            // Additional|Functional|PriorNetworking.
            var privileges = amenities.Aggregate(Privileges.None, (acc, add) => acc | (Privileges)add);
            UpdatePrivilege(e, amenities, privileges);
        }

        //
        //  公開インターフェイス
        //

        /// <summary>
        /// アカウント認証を実行し、結果を返します。
        /// </summary>
        /// <param name="mail">メールアドレス。</param>
        /// <param name="pass">パスワード。</param>
        /// <returns>認証できれば<see cref="true"/>、でなければ<see cref="false"/>。サーバ接続できない場合は<see cref="null"/>。</returns>
        /// <remarks>15 日以上認証実行しなかった場合、キャッシュは特典なしとして扱われます。</remarks>
        public static bool? CheckAccount(string mail, string pass)
        {
            // バージョンチェック & nonce 取得
            var nonce = NetUtility.QueryOfficialServer("auth.php", false, "v=1");
            // A null or empty nonce falls through to return null without touching the state or the
            // cache.
            if (!String.IsNullOrEmpty(nonce))
            {
                // サーバ認証
                var hm = Hash(mail + "<MAIL_HASH_SALT>");
                // The password hash includes the per-request nonce, so it differs on each request;
                // the mail hash uses a fixed suffix.
                var hp = Hash(pass + nonce);
                var qm = Uri.EscapeDataString(hm);
                var qp = Uri.EscapeDataString(hp);
                var line = NetUtility.QueryOfficialServer("auth.php", false, "v=1", "m=" + qm, "p=" + qp);
                // Null means no usable reply, so the cache and the current state are left as they
                // are.
                if (line == null)
                {
                    return null;
                }
                // An empty reply means the server rejected the credentials.
                if (line.Length == 0)
                {
                    // 認証失敗
                    try
                    {
                        File.Delete(GetAccountFilePath());
                    }
                    catch (Exception)
                    {
                        // ファイルを削除できなくても認証済ID文字列は切り捨てるので次回以降は認証失敗となるはず。
                    }
                    // The empty list clears both the amenities and the flags, with reason
                    // Authenticated.
                    UpdatePrivilege(AccountEvents.Authenticated, "");
                    return false;
                }
                // 認証に成功した場合は認証済ID文字列を記録する
                try
                {
                    // The cache plaintext is three lines: version "1.0", the UTC timestamp, and
                    // the raw server list. CheckAccountAsync reads them in this order.
                    var text = new StringBuilder();
                    text.AppendLine(new Version(1, 0).ToString());
                    text.AppendLine(Utility.Serialize(DateTime.UtcNow));
                    text.AppendLine(line);
                    // FileMode.Create overwrites any earlier cache.
                    using (var fs = new FileStream(GetAccountFilePath(), FileMode.Create, FileAccess.Write))
                    {
                        var data = Encoding.UTF8.GetBytes(text.ToString());
                        EncodeToCache(fs, data);
                    }
                }
                catch (Exception)
                {
                    // ファイルを保存できなくても認証済ID文字列はメモリに残してあるので今回のセッション中は認証済となるはず。
                }
                // Flags are applied even if saving failed, so this session stays authenticated.
                UpdatePrivilege(AccountEvents.Authenticated, line);
                return true;
            }
            return null;
        }

        /// <summary>
        /// <see cref="CheckAccount"/> メソッドに渡して非同期処理に渡す<see cref="CheckParam"/> を展開し、<see cref="CheckAccount"/> メソッドを呼び出します。
        /// </summary>
        /// <param name="param"><see cref="CheckParam"/>。</param>
        static void DoCheckAccount(object param)
        {
            var ca = (CheckParam)param;
            // The bool? result is discarded; the outcome is reported only through
            // PrivilegeChanged.
            CheckAccount(ca.Mail, ca.Pass);
        }

        /// <summary>
        /// アカウント認証を実行します。
        /// </summary>
        /// <param name="mail">メールアドレス。</param>
        /// <param name="pass">パスワード。</param>
        /// <remarks>
        /// 本メソッドから戻った時点では認証処理はまだ未完了です。
        /// <see cref="AccountManager.PrivilegeChanged"/> イベントを受け取ることで、認証の完了を知ることができます。
        /// ローカルキャッシュから特権状態を更新したうえで、
        /// 新規に認証して得た結果で再度特権状態を更新していることに注意してください。
        /// </remarks>
        public static void CheckAccountAsync(string mail, string pass)
        {
            // An empty mail or password returns early, without reading the cache or contacting the
            // server.
            if (String.IsNullOrEmpty(mail))
            {
                return;
            }
            if (String.IsNullOrEmpty(pass))
            {
                return;
            }

            // アカウント認証済ファイルが存在する場合はキャッシュを返す場合があります。
            var path = GetAccountFilePath();
            // The cached list is applied first, with reason Certificated, and the server reply on
            // the thread started below may replace it.
            if (File.Exists(path))
            {
                try
                {
                    string line;
                    using (var fs = new FileStream(path, FileMode.Open))
                    {
                        line = Encoding.UTF8.GetString(DecodeFromCache(fs));
                    }
                    using (var sr = new StringReader(line))
                    {
                        var version = Version.Parse(sr.ReadLine());
                        // SpecifyKind marks the value as UTC so the subtraction from
                        // DateTime.UtcNow is consistent. A record from 10 days ago is under 15
                        // days, so its list is applied.
                        var date = DateTime.SpecifyKind(Utility.GetDateTime(sr.ReadLine()), DateTimeKind.Utc);

                        // アカウント認証済ファイルの記録が今日から15日以内なら認証済扱いにします。
                        if ((DateTime.UtcNow - date) < TimeSpan.FromDays(15.0))
                        {
                            UpdatePrivilege(AccountEvents.Certificated, sr.ReadLine());
                        }
                        else
                        {
                            // 15日以上認証を実行しなかった場合はキャッシュを破棄します。
                            UpdatePrivilege(AccountEvents.Certificated, "");
                        }
                    }
                }
                catch (Exception)
                {
                    // ファイルの解析に失敗しても非認証状態は選択してないので無視でいいかな。
                }
            }

            // ローカルキャッシュを返せるときもサーバにアクセスをかけます。
            var param = new CheckParam
            {
                Mail = mail.Trim(),
                Pass = pass.Trim()
            };
            // A background thread does not keep the process alive at exit, and nothing waits for
            // it.
            new Thread(new ParameterizedThreadStart(DoCheckAccount))
            {
                IsBackground = true
            }.Start(param);
        }

        /// <summary>
        /// 限定的に特権状態を変更します。
        /// </summary>
        /// <remarks>
        /// このメソッドを呼ぶと、特権状態が20秒間だけ延長されます。
        /// 復元される特権状態はアカウント認証状態や適用された特典とは関係なく、
        /// 違反を起こしたことが確認された場合は再配信時に不適切な行為の改善を要求されます。
        /// </remarks>
        public static bool EnableTemporarily()
        {
            // Second and later calls return false and change nothing.
            if (usedTemp)
            {
                return false;
            }
            usedTemp = true;
            // "DEV-00-00" parses to DEV, which grants Additional|Functional.
            UpdatePrivilege(AccountEvents.Temporarily, "DEV-00-00");
            // A period of -1 makes the timer fire once. After 20000 ms it sets flags to None,
            // whatever authentication set in the meantime.
            timerTemp = new Timer((e) => UpdatePrivilege(AccountEvents.Temporarily, ""), null, 20000, -1);
            return true;
        }

    }
}
