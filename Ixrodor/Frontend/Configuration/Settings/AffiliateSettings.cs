/*
 * Keeps seven per-weekday lists of promoted products and uses them to choose and record product
 * promotions. All seven lists live in one dictionary keyed by DayOfWeek, and the day properties
 * expose those entries to XmlSerializer. GetProductList picks the list for the shifted current
 * weekday. Both GetProducts and AddPromotionHistory work on that list: the first ranks recent
 * products by how close their last promotion's time of day is to now, and the second prepends
 * promotions and trims the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Ixrodor.Providers;

namespace Ixrodor.Frontend.Configuration.Settings {
    /// <summary>
    /// アフィリエイト設定
    /// </summary>
    public class AffiliateSettings {

        /// <summary>
        /// Amazonアソシエイトタグ
        /// </summary>
        [XmlAttribute("amazonAssociateTag")]
        public string AssociateTag { get; set; }

        /// <summary>
        /// 投稿者の名前（ニックネーム）
        /// </summary>
        [XmlAttribute("screenName")]
        public string ScreenName { get; set; }

        /// <summary>
        /// The constructor fills every DayOfWeek key, so the indexer reads in the day properties
        /// and in GetProductList never miss.
        /// </summary>
        private readonly Dictionary<DayOfWeek, List<ProductInfo>> productMap = new Dictionary<DayOfWeek, List<ProductInfo>>();

        public AffiliateSettings() {
            productMap[DayOfWeek.Sunday] = new List<ProductInfo>();
            productMap[DayOfWeek.Monday] = new List<ProductInfo>();
            productMap[DayOfWeek.Tuesday] = new List<ProductInfo>();
            productMap[DayOfWeek.Wednesday] = new List<ProductInfo>();
            productMap[DayOfWeek.Thursday] = new List<ProductInfo>();
            productMap[DayOfWeek.Friday] = new List<ProductInfo>();
            productMap[DayOfWeek.Saturday] = new List<ProductInfo>();
        }

        /// <summary>
        /// Each day property reads and replaces the dictionary entry directly, so a list the
        /// serializer fills or assigns ends up as the one GetProductList returns.
        /// </summary>
        [XmlArray("Sunday")]
        public List<ProductInfo> productsOnSun {
            get { return productMap[DayOfWeek.Sunday]; }
            set { productMap[DayOfWeek.Sunday] = value; }
        }

        [XmlArray("Monday")]
        public List<ProductInfo> productsOnMon {
            get { return productMap[DayOfWeek.Monday]; }
            set { productMap[DayOfWeek.Monday] = value; }
        }

        [XmlArray("Tuesday")]
        public List<ProductInfo> productsOnTue {
            get { return productMap[DayOfWeek.Tuesday]; }
            set { productMap[DayOfWeek.Tuesday] = value; }
        }

        [XmlArray("Wednesday")]
        public List<ProductInfo> productsOnWed {
            get { return productMap[DayOfWeek.Wednesday]; }
            set { productMap[DayOfWeek.Wednesday] = value; }
        }

        [XmlArray("Thursday")]
        public List<ProductInfo> productsOnThu {
            get { return productMap[DayOfWeek.Thursday]; }
            set { productMap[DayOfWeek.Thursday] = value; }
        }

        [XmlArray("Friday")]
        public List<ProductInfo> productsOnFri {
            get { return productMap[DayOfWeek.Friday]; }
            set { productMap[DayOfWeek.Friday] = value; }
        }

        [XmlArray("Saturday")]
        public List<ProductInfo> productsOnSat {
            get { return productMap[DayOfWeek.Saturday]; }
            set { productMap[DayOfWeek.Saturday] = value; }
        }

        /// <summary>
        /// The clock is moved back 4.5 hours before taking the weekday. For example, Tuesday 03:00
        /// still selects Monday's list, and Tuesday's list starts at 04:30.
        /// </summary>
        private List<ProductInfo> GetProductList() {
            DateTime now = DateTime.Now.AddHours(-4.5);
            return productMap[now.DayOfWeek];
        }

        /// <summary>
        /// Returns the signed difference between the times of day of t1 and t2, folded into -12 to
        /// +12 hours. The tick remainder drops whole days but keeps the sign. Example: t1 at 10:00
        /// and t2 two days and 13 hours earlier gives -13 hours, which wraps to +11.
        /// </summary>
        public static TimeSpan GetTimeDifferential(DateTime t1, DateTime t2) {
            TimeSpan diff = TimeSpan.FromTicks((t2 - t1).Ticks % TimeSpan.TicksPerDay);
            if (diff.TotalHours < -12) { diff = diff + TimeSpan.FromHours(24); }
            if (diff.TotalHours > 12) { diff = diff - TimeSpan.FromHours(24); }
            return diff;
        }

        /// <summary>
        /// Products for another board are skipped unless their BoardUrl is null, and products last
        /// promoted more than 21 days ago are dropped.
        /// </summary>
        public ProductInfo[] GetProducts(BoardKey boardKey, int postSize, int predSize) {
            DateTime now = Chronos.Now;
            ProductInfo[] products = GetProductList()
                .Where(p => p.BoardUrl == null || p.BoardUrl == boardKey.PermanentUrl)
                .Where(p => (now - p.LastPromoted).TotalDays <= 21)
                .ToArray();

            // A negative differential means the last promotion fell earlier in the day than now.
            // Zero or positive means at or after now.
            var diff = products.ToDictionary(p => p, p => GetTimeDifferential(now, p.LastPromoted));

            // Up to postSize products just before now and up to predSize just after are taken,
            // nearest first. The union is then sorted by differential, so earlier-in-day products
            // come first.
            var post = products.Where(p => diff[p].TotalHours < 0).OrderBy(p => Math.Abs(diff[p].TotalHours)).Take(postSize);
            var pred = products.Where(p => diff[p].TotalHours >= 0).OrderBy(p => Math.Abs(diff[p].TotalHours)).Take(predSize);
            return post.Union(pred).OrderBy(p => diff[p]).ToArray();
        }

        public void AddPromotionHistory(BoardKey boardKey, string idType, string productId, string title, string genre, string creator, string imageUrl, bool forAdult, string affiliateUrl, string userAssociateTag, string userScreenName, string userComment, string nodeAssociateTag) {
            PromotionInfo promotion = new PromotionInfo();
            promotion.Timestamp = Chronos.Now;
            promotion.AffiliateUrl = affiliateUrl;
            promotion.AssociateTag = userAssociateTag;
            promotion.ScreenName = userScreenName;
            promotion.Comment = userComment;
            promotion.NodeAssociateTag = nodeAssociateTag;

            List<ProductInfo> productList = GetProductList();
            // An existing entry must match product ID, ID type and board URL. Otherwise a new
            // product is added to the list.
            ProductInfo product = productList.FirstOrDefault(p => string.Equals(productId, p.ProductId) && p.IdType == idType && p.BoardUrl == boardKey.PermanentUrl);
            if (product != null) {
                var promotions = product.Promotions.AsEnumerable();
                // Earlier promotions with the same associate tag, compared case-insensitively, are
                // dropped, so each tag keeps only its newest promotion. A null or empty tag keeps
                // them all.
                if (!string.IsNullOrEmpty(userAssociateTag)) {
                    promotions = promotions.Where(p => !string.Equals(p.AssociateTag, userAssociateTag, StringComparison.OrdinalIgnoreCase));
                }
                // The new promotion goes first and the array is capped at 64, so the oldest
                // promotions fall off.
                product.Promotions = new[] { promotion }.Concat(promotions).Take(64).ToArray();
            } else {
                product = new ProductInfo();
                product.BoardUrl = boardKey.PermanentUrl;
                product.IdType = idType;
                product.ProductId = productId;
                product.Title = title;
                product.Genre = genre;
                product.Creator = creator;
                product.ImageUrl = imageUrl;
                product.ForAdult = forAdult;
                product.Promotions = new[] { promotion };
                productList.Add(product);
            }
            product.LastPromoted = promotion.Timestamp;

            // Above 120 products, the list is sorted by each product's newest promotion timestamp,
            // and only the single oldest product is removed per call.
            const int historyCount = 4 * 30;
            if (productList.Count > historyCount) {
                productList.Sort((p1, p2) => p1.Promotions.Max(p => p.Timestamp).CompareTo(p2.Promotions.Max(p => p.Timestamp)));
                productList.RemoveAt(0);
            }
        }
    }
}
