/*
 * Groups one HttpSettings per destination and purpose under the XML element "network", plus shared
 * connection options. The Query entries start with keep-alive off; all others start with it on.
 */
namespace Ixrodor.Frontend.Configuration {
    using System.Xml.Serialization;

    [XmlType("network")]
    public class NetworkSettings {
        /// <summary>
        /// Public fields serialize as child elements; each initializer is what remains when its
        /// element is missing from the file.
        /// </summary>
        public HttpSettings HttpFor2ch_Query = new HttpSettings(false);

        public HttpSettings HttpFor2ch_Fetch = new HttpSettings(true);

        public HttpSettings HttpFor2ch_Write = new HttpSettings(true);

        public HttpSettings HttpForShitaraba_Query = new HttpSettings(false);

        public HttpSettings HttpForShitaraba_Fetch = new HttpSettings(true);

        public HttpSettings HttpForShitaraba_Write = new HttpSettings(true);

        public HttpSettings HttpForTwitter = new HttpSettings(true);

        public HttpSettings HttpForNicojk = new HttpSettings(true);

        public HttpSettings HttpForOthers = new HttpSettings(true);

        public NetworkSettings() {
        }

        public bool UseDefault { get; set; }

        public int ConnectionLimit { get; set; }

        public bool UseNagleAlgorithm { get; set; }

        public bool Except100Continue { get; set; }
    }
}
