/*
 * Holds the options for one kind of HTTP connection as serializable properties. The constructor
 * seeds protocol version "1.1", automatic redirects on and System proxy mode, plus an explicit
 * proxy endpoint that is kept even while another mode is selected. The three ProxyMode_* flags are
 * XmlIgnore views over the single stored ProxyMode.
 */
namespace Ixrodor.Frontend.Configuration {
    using System.Net;
    using System.Xml.Serialization;

    public class HttpSettings {
        /// <summary>
        /// Parameterless form, needed by XmlSerializer, chains to keep-alive on.
        /// </summary>
        public HttpSettings()
            : this(true) {
        }

        public HttpSettings(bool keepAlive) {
            this.ProtocolVersion = HttpVersion.Version11.ToString();
            this.KeepAlive = keepAlive;
            this.AllowAutoRedirect = true;
            this.ProxyMode = ProxyMode.System;
            this.ExplicitProxyHost = "127.0.0.1";
            this.ExplicitProxyPort = 8080;
        }

        /// <summary>
        /// The three timeouts stay 0 unless assigned or read from XML.
        /// </summary>
        public int HeaderTimeout { get; set; }

        public int StreamTimeout { get; set; }

        public int ContinueTimeout { get; set; }

        public string ProtocolVersion { get; set; }

        public bool KeepAlive { get; set; }

        public bool AllowAutoRedirect { get; set; }

        public string AutomaticDecompression { get; set; }

        public string Connection { get; set; }

        public ProxyMode ProxyMode { get; set; }


        /// <summary>
        /// The setter ignores the assigned value, so even false selects Direct; at most one of the
        /// three flags reads true at a time.
        /// </summary>
        [XmlIgnore]
        public bool ProxyMode_Direct {
            get {
                return this.ProxyMode == ProxyMode.Direct;
            }
            set {
                this.ProxyMode = ProxyMode.Direct;
            }
        }

        [XmlIgnore]
        public bool ProxyMode_System {
            get {
                return this.ProxyMode == ProxyMode.System;
            }
            set {
                this.ProxyMode = ProxyMode.System;
            }
        }

        [XmlIgnore]
        public bool ProxyMode_Explicit {
            get {
                return this.ProxyMode == ProxyMode.Explicit;
            }
            set {
                this.ProxyMode = ProxyMode.Explicit;
            }
        }

        public string ExplicitProxyHost { get; set; }

        public int ExplicitProxyPort { get; set; }
    }
}
