/*
 * XML-serialized settings for peer-to-peer communication and for one provider, NichannelSettings,
 * held inside ProviderSettings. Most members are plain stored values. A few read-only members are
 * marked XmlIgnore and are computed on every read from the stored fields: the timeout as a
 * TimeSpan, the combined proxy-agent flag and the read and write proxies. Defaults set in the
 * constructors give the values used when a field is not stored.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using Ixrodor.Frontend.Configuration.Settings.Providers;

namespace Ixrodor.Frontend.Configuration.Settings
{
    public class P2pComm
    {
        /// <summary>
        /// Enabled starts true while RunAsServer keeps its false default.
        /// </summary>
        public P2pComm()
        {
            Enabled = true;
        }

        [XmlAttribute]
        public bool Enabled { get; set; }

        [XmlAttribute]
        public bool RunAsServer { get; set; }
    }
	
    /// <summary>
    /// プロバイダ固有設定保持クラス
    /// </summary>
    [XmlType("provider")]
    public class ProviderSettings
    {
        [XmlElement("nichannel")]
        public NichannelSettings Nichannel { get; set; }

        /// <summary>
        /// 各設定のデフォルトコンストラクタ
        /// </summary>
        public ProviderSettings()
        {
            // Created here so a default-constructed ProviderSettings never starts with a null
            // Nichannel.
            Nichannel = new NichannelSettings();
        }
    }
}

namespace Ixrodor.Frontend.Configuration.Settings.Providers
{
    /// <summary>
    /// NiChannel設定保持クラス
    /// </summary>
    [XmlType("Nichannel")]
    public class NichannelSettings
    {
        public NichannelSettings()
        {
            // WriteTimeout is in seconds; it starts at 5, and writing through the agent starts on
            // while reading through it starts off.
            WriteTimeout = 5;
            UseMoritapoToWrite = true;
        }

        /// <summary>
        /// 写し鏡板のメニューへのURL
        /// </summary>
        [XmlElement]
        public string RecommendedBoardMenuUrl { get; set; }
        
        [XmlAttribute]
        public int WriteTimeout { get; set; }
        [XmlIgnore]
        public TimeSpan WriteTimeoutAsTimeSpan
        {
            // Converts the stored seconds, so the default 5 gives a five-second TimeSpan.
            get { return TimeSpan.FromSeconds(WriteTimeout); }
        }

        /// <summary>
        /// 書き込みに使うプロキシの利用フラグ
        /// </summary>
        [XmlAttribute]
        public bool UseWriteProxy { get; set; }
        /// <summary>
        /// 書き込みに使うプロキシのホスト名
        /// </summary>
        [XmlAttribute]
        public string WriteProxyHost { get; set; }
        /// <summary>
        /// 書き込みに使うプロキシのポート番号
        /// </summary>
        [XmlAttribute]
        public int WriteProxyPort { get; set; }

        /// <summary>
        /// 読み込みに使うプロキシの利用フラグ
        /// </summary>
        [XmlAttribute]
        public bool UseReadProxy { get; set; }
        /// <summary>
        /// 読み込みに使うプロキシのホスト名
        /// </summary>
        [XmlAttribute]
        public string ReadProxyHost { get; set; }
        /// <summary>
        ///  読み込みに使うプロキシのポート番号
        /// </summary>
        [XmlAttribute]
        public int ReadProxyPort { get; set; }

        /// <summary>
        /// 専ブラ系サイト代行取得者ID
        /// </summary>
        [XmlAttribute]
        public string MoritapoId { get; set; }

        /// <summary>
        /// 専ブラ系サイト代行取得者PW
        /// </summary>
        [XmlAttribute]
        public string MoritapoPw { get; set; }

        /// <summary>
        /// 専ブラ系サイト代行取得機能を使うかどうか
        /// </summary>
        [XmlIgnore]
        public bool UseMoritapo
        {
            get
            {
                // True if either direction uses the agent; with the defaults it is true, because
                // UseMoritapoToWrite starts true.
                return UseMoritapoToRead || UseMoritapoToWrite;
            }
        }


		/// <summary>
		/// 読み込みに代行取得機能を使うかどうか
		/// </summary>
		[XmlAttribute]
		public bool UseMoritapoToRead { get; set; }

		/// <summary>
		/// 書き込みに代行取得機能を使うかどうか
		/// </summary>
		[XmlAttribute]
		public bool UseMoritapoToWrite { get; set; }

		[XmlIgnore]
        public IWebProxy WriteProxy
        {
            // Rebuilt on every read from the three write-proxy fields, so each read yields a new
            // proxy object or null.
            get { return GetProxy(UseWriteProxy, WriteProxyHost, WriteProxyPort); }
        }
        [XmlIgnore]
        public IWebProxy ReadProxy
        {
            get { return GetProxy(UseReadProxy, ReadProxyHost, ReadProxyPort); }
        }

        /// <summary>
        /// Returns null, meaning no proxy, when the flag is off, the host is null or empty, or the
        /// port is 0. For example, flag true, host "proxy", port 8080 gives a WebProxy for
        /// proxy:8080, while the same values with port 0 give null.
        /// </summary>
        private static IWebProxy GetProxy(bool useProxy, string host, int port)
        {
            if (!useProxy
                || String.IsNullOrEmpty(host)
                || port == 0)
            {
                return null;
            }

            // An exception from the WebProxy constructor is swallowed and yields null, so callers
            // see the same result as when no proxy is set.
            try
            {
                return new WebProxy(host, port);
            }
            catch
            {
                host = null;
                port = 0;
                return null;
            }
        }
    }
}
