/*
 * XML-serializable record of one product, written as attributes on its element, with its
 * promotions kept as a nested Promotions array of PromotionInfo items.
 */
namespace Ixrodor.Frontend.Configuration {
    using System;
    using System.Xml.Serialization;

    public class ProductInfo {
        [XmlIgnore]
        public Uri BoardUrl { get; set; }

        [XmlAttribute("BoardUrl")]
        public string BoardUrlText {
            get {
                if (this.BoardUrl == null) {
                    return null;
                }
                return this.BoardUrl.ToString();
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    this.BoardUrl = null;
                    return;
                }
                this.BoardUrl = new Uri(value);
            }
        }

        [XmlAttribute()]
        public string IdType { get; set; }

        [XmlAttribute()]
        public string ProductId { get; set; }

        [XmlAttribute()]
        public string Genre { get; set; }

        [XmlAttribute()]
        public string Title { get; set; }

        [XmlAttribute()]
        public string Creator { get; set; }

        [XmlAttribute()]
        public string ImageUrl { get; set; }

        [XmlAttribute()]
        public bool ForAdult { get; set; }

        /// <summary>
        /// Non-nullable, so an absent attribute leaves default(DateTime).
        /// </summary>
        [XmlAttribute()]
        public DateTime LastPromoted { get; set; }

        [XmlArray("Promotions")]
        public PromotionInfo[] Promotions { get; set; }
    }
}
