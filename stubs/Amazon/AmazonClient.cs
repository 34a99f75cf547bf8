// Stand-in for the Amazon product API client (an ad service outside this machine), with only the members
// the product search (ProductForm) calls. Its request URLs go nowhere: AmazonUtility.FetchXmlDocument
// answers them from a local list, the XML file that the environment variable AMAZON_ITEMS names, else
// amazon-items.xml beside the program: <Items> holding <Item> elements in the shape of the answers (ASIN,
// DetailPageURL, ItemAttributes/{ProductGroup, Title, ReleaseDate, ListPrice/FormattedPrice},
// ImageSets/ImageSet/{MediumImage, LargeImage}/URL), each with an optional SearchIndex attribute.
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;

namespace Nicort.Advertise.Amazon
{
	public enum SearchIndex
	{
		Blended, All, Apparel, Automotive, Baby, Beauty, Books, Classical, DVD, Electronics, ForeignBooks, Grocery,
		HealthPersonalCare, Hobbies, HomeImprovement, Jewelry, Kitchen, Music, MusicTracks, OfficeProducts, Shoes,
		Software, SportingGoods, Toys, VHS,
	}

	public enum ItemSearchResponseGroup { Large }

	public enum ItemLookupResponseGroup { Large }

	public class ItemSearchParameters
	{
		public string Keywords { get; private set; }

		public static ItemSearchParameters CreateForKeywords(string keywords)
		{
			return new ItemSearchParameters { Keywords = keywords };
		}
	}

	public class AmazonClient
	{
		const string Endpoint = "http://ecs.amazonaws.jp/onca/xml";
		readonly string accessKeyId;

		public AmazonClient(string accessKeyId, string secretAccessKey)
		{
			this.accessKeyId = accessKeyId;
		}

		public string CreateUrlForItemSearch(SearchIndex index, ItemSearchResponseGroup group, ItemSearchParameters parameters)
		{
			return CreateUrl("ItemSearch", "SearchIndex", index.ToString(), "ResponseGroup", group.ToString(), "Keywords", parameters.Keywords);
		}

		/// <summary>idType null means ASIN.</summary>
		public string CreateUrlForItemLookup(string itemId, string idType, ItemLookupResponseGroup group)
		{
			return CreateUrl("ItemLookup", "ItemId", itemId, "IdType", idType ?? "ASIN", "ResponseGroup", group.ToString());
		}

		string CreateUrl(string operation, params string[] pairs)
		{
			var url = new StringBuilder(Endpoint + "?Service=AWSECommerceService&Operation=" + operation + "&AWSAccessKeyId=" + Uri.EscapeDataString(accessKeyId));
			for (int i = 0; i < pairs.Length; i += 2)
				url.Append("&" + pairs[i] + "=" + Uri.EscapeDataString(pairs[i + 1] ?? ""));
			return url.ToString();
		}
	}

	public static class AmazonUtility
	{
		/// <summary>
		/// Answers an ItemSearch (every keyword, split at spaces, found in the item's ItemAttributes, and the
		/// item's SearchIndex matching unless the index is All or Blended) or an ItemLookup (the item with
		/// that ASIN) from the local list, as &lt;{Operation}Response&gt;&lt;Items&gt;&lt;TotalResults/&gt;&lt;Item/&gt;...
		/// </summary>
		public static XmlDocument FetchXmlDocument(string url)
		{
			var query = HttpUtility.ParseQueryString(new Uri(url).Query);
			var list = new XmlDocument();
			list.Load(Environment.GetEnvironmentVariable("AMAZON_ITEMS") ?? System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "amazon-items.xml"));
			var items = list.DocumentElement.ChildNodes.OfType<XmlElement>().Where(item => item.Name == "Item");

			if (query["Operation"] == "ItemLookup")
			{
				items = items.Where(item => FindInnerText(item, "ASIN") == query["ItemId"]);
			}
			else
			{
				var index = query["SearchIndex"];
				var keywords = (query["Keywords"] ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				items = items.Where(item => index == "All" || index == "Blended" || string.Equals(item.GetAttribute("SearchIndex"), index, StringComparison.OrdinalIgnoreCase))
					.Where(item => keywords.All(word => (FindInnerText(item, "ItemAttributes") ?? "").IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));
			}

			var document = new XmlDocument();
			var answer = (XmlElement)document.AppendChild(document.CreateElement(query["Operation"] + "Response")).AppendChild(document.CreateElement("Items"));
			var found = items.ToArray();
			answer.AppendChild(document.CreateElement("TotalResults")).InnerText = found.Length.ToString();
			foreach (var item in found)
			{
				var copy = (XmlElement)answer.AppendChild(document.ImportNode(item, true));
				copy.RemoveAttribute("SearchIndex");
			}
			return document;
		}

		/// <summary>The inner text of the first of the XPaths that finds a node under node; null if none does.</summary>
		public static string FindInnerText(XmlNode node, params string[] xpaths)
		{
			return xpaths.Select(xpath => node.SelectSingleNode(xpath)).Where(found => found != null).Select(found => found.InnerText).FirstOrDefault();
		}
	}
}
