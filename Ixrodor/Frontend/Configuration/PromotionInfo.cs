/*
 * Plain record of one promotion entry; each property is written as an XML attribute with its own
 * name, and instances appear as items in ProductInfo.Promotions.
 */
namespace Ixrodor.Frontend.Configuration {
    using System;
    using System.Xml.Serialization;
    using System.Windows.Forms;

    public class PromotionInfo {
        [XmlAttribute()]
        public DateTime Timestamp { get; set; }

        [XmlAttribute()]
        public string AffiliateUrl { get; set; }

        [XmlAttribute()]
        public string AssociateTag { get; set; }

        [XmlAttribute()]
        public string ScreenName { get; set; }

        [XmlAttribute()]
        public string Comment { get; set; }

        [XmlAttribute()]
        public string NodeAssociateTag { get; set; }

    }
}
