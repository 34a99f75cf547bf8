/*
 * Searches a product catalogue by keyword or ASIN and shows the results. Both search buttons build
 * a request URL, and ListProductItems fetches the XML and binds one grid row per Item, keeping
 * each Item element in a hidden _Xml column. Entering a row rebuilds the thumbnail strip from that
 * Item's ImageSets. Clicking a thumbnail loads its large image and parks the detail page URL in
 * the big picture's Tag, and clicking that picture opens the page in the embedded browser. State
 * passes between handlers through control Tag properties, so the picture and advertise handlers
 * only have data after RowEnter has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Nicort.Advertise.Amazon;

namespace Ixrodor.Frontend.Views
{
    public partial class ProductForm : Form
    {
        private readonly AmazonClient amazon = new AmazonClient("YOUR_ACCESS_KEY_ID", "YOUR_SECRET_ACCESS_KEY");
        private readonly DataManager manager;

        /// <summary>
        /// manager may be null, which disables advertising. InitializeComponent must run first so
        /// the keywords box exists; the text assigned here replaces the designer's default.
        /// </summary>
        public ProductForm(DataManager manager, string initialKeywords)
        {
            this.manager = manager;
            this.InitializeComponent();
            this.keywords.Text = initialKeywords;
            this.advertiseButton.Enabled = this.manager != null;
        }

        private void ProductForm_Load(object sender, EventArgs e)
        {
            // Selects the first entry, "Blended", so searchButton_Click always has a name to
            // parse.
            this.searchIndexList.SelectedIndex = 0;
        }

        private void keywords_Enter(object sender, EventArgs e)
        {
            this.keywords.SelectAll();
        }

        private void searchButton_Click(object sender, EventArgs e)
        {
            // The combo text is parsed case-insensitively into the SearchIndex enum, so each list
            // entry must match an enum member name.
            var index = (SearchIndex)Enum.Parse(typeof(SearchIndex), this.searchIndexList.Text, true);
            // Full-width ideographic spaces (U+3000) are removed from the keywords; ordinary
            // spaces stay.
            var parameters = ItemSearchParameters.CreateForKeywords(this.keywords.Text.Replace("\u3000", ""));
            var requestUrl = this.amazon.CreateUrlForItemSearch(index, ItemSearchResponseGroup.Large, parameters);

            // The fetch in ListProductItems runs synchronously on the UI thread, so the wait
            // cursor covers the whole request and binding.
            this.UseWaitCursor = true;
            this.ListProductItems(requestUrl);
            this.UseWaitCursor = false;

        }

        private void lookupButton_Click(object sender, EventArgs e)
        {
            var parameters = ItemSearchParameters.CreateForKeywords(this.keywords.Text.Replace("\u3000", ""));
            var requestUrl = this.amazon.CreateUrlForItemLookup(this.asin.Text, null, ItemLookupResponseGroup.Large);

            this.ListProductItems(requestUrl);
        }

        /// <summary>
        /// Hides the advertise button until a row is entered again. Each anonymous object's
        /// Japanese property names become the grid's column headers.
        /// </summary>
        private void ListProductItems(string requestUrl)
        {
            this.advertiseButton.Visible = false;

            var document = AmazonUtility.FetchXmlDocument(requestUrl);
            var list = new List<object>();

            foreach (XmlElement element in document.GetElementsByTagName("Item"))
            {
                // If an Item lacks ProductGroup, Title, ASIN or DetailPageURL, the XmlElement
                // indexer returns null and the InnerText access throws.
                var attributes = element["ItemAttributes"];
                var image = AmazonUtility.FindInnerText(element, "LargeImage/URL", "MediumImage/URL", "SmallImage/URL");
                var price = AmazonUtility.FindInnerText(element,
                    "ItemAttributes/ListPrice/FormattedPrice",
                    "OfferSummary/LowestNewPrice/FormattedPrice",
                    "OfferSummary/LowestUsedPrice/FormattedPrice",
                    "OfferSummary/LowestCollectiblePrice/FormattedPrice");

                var obj = new
                {
                    商品グループ = attributes["ProductGroup"].InnerText,
                    商品タイトル = attributes["Title"].InnerText,
                    発売日 = AmazonUtility.FindInnerText(attributes, "ReleaseDate"),
                    値段 = price,
                    商品ASIN = element["ASIN"].InnerText,
                    アドレス = element["DetailPageURL"].InnerText,

                    _Xml = element,
                };

                list.Add(obj);
            }

            this.searchResult.DataSource = list;

            var totalResults = AmazonUtility.FindInnerText(document.DocumentElement, "Items/TotalResults");

            // A missing TotalResults node is treated the same as zero hits.
            if (totalResults == null || totalResults == "0")
            {
                this.status.Text = string.Format("見つかりませんでした。");
                System.Windows.Forms.MessageBox.Show(this, "見つかりませんでした。", "検索結果", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                this.status.Text = string.Format("{0} 件ヒットしました。", totalResults);
                this.searchResult.Focus();
            }
        }

        private void searchResult_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
        {
            if (e.Column.Name.StartsWith("_"))
            {
                e.Column.Visible = false;
            }
        }

        /// <summary>
        /// Resets the detail area first, so a row without images leaves an empty view with the
        /// browser and advertise button hidden.
        /// </summary>
        private void searchResult_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            this.thumbnailImage.Image = null;
            this.thumbnailImage.Tag = null;
            this.webBrowser.Visible = false;
            this.advertiseButton.Visible = false;

            var row = this.searchResult.Rows[e.RowIndex];
            var element = (XmlElement)row.Cells["_Xml"].Value;

            this.thumbnailImagePanel.Controls.Clear();
            this.thumbnailImagePanel.PerformLayout();
            this.thumbnailImagePanel.Refresh();

            if (element["ImageSets"] == null)
            {
                return;
            }

            // The button is re-enabled here even when the constructor disabled it for a null
            // manager, which is why advertiseButton_Click checks manager again.
            this.advertiseButton.Tag = element;
            this.advertiseButton.Visible = true;
            this.advertiseButton.Enabled = true;

            int index = 0;

            // Each picture's Tag holds its MediumImage element for picture_Click. Because the list
            // is reversed, the last control added is the first MediumImage in document order.
            foreach (XmlElement item in element["ImageSets"].GetElementsByTagName("MediumImage").Cast<XmlElement>().Reverse())
            {
                var picture = new PictureBox();

                picture.Tag = item;
                picture.Left = 0;
                picture.Top = (110 + 2) * index++;
                picture.Size = new System.Drawing.Size(110, 110);
                picture.SizeMode = PictureBoxSizeMode.Zoom;
                picture.BackColor = System.Drawing.Color.Black;
                // Docking at Top lets the layout engine stack the 110-pixel boxes, taking
                // precedence over the Top value computed above.
                picture.Dock = DockStyle.Top;

                picture.LoadAsync(item["URL"].InnerText);

                picture.Click += this.picture_Click;

                this.thumbnailImagePanel.Controls.Add(picture);
            }

            this.thumbnailImagePanel.PerformLayout();
            this.thumbnailImagePanel.Refresh();
            this.thumbnailImagePanel.VerticalScroll.Visible = true;
            this.thumbnailImagePanel.VerticalScroll.Enabled = this.thumbnailImagePanel.ClientSize.Height < this.thumbnailImagePanel.PreferredSize.Height;

            // Shows the last added picture, the Item's first MediumImage, as if it had been
            // clicked; e is passed on as plain EventArgs.
            if (this.thumbnailImagePanel.Controls.Count > 0)
            {
                this.picture_Click(this.thumbnailImagePanel.Controls[this.thumbnailImagePanel.Controls.Count - 1], e);
            }
        }

        /// <summary>
        /// Shows InitialImage while the large image loads.
        /// </summary>
        private void picture_Click(object sender, EventArgs e)
        {
            this.thumbnailImage.Image = this.thumbnailImage.InitialImage;

            var element = (XmlElement)((Control)sender).Tag;
            // The relative paths climb from MediumImage through ImageSet and ImageSets to the Item
            // for DetailPageURL, and reach the LargeImage sibling inside the same ImageSet.
            var detailUrl = AmazonUtility.FindInnerText(element, "../../../DetailPageURL");
            var url = AmazonUtility.FindInnerText(element, "../LargeImage/URL");

            if (url != null)
            {
                this.thumbnailImage.LoadAsync(url.ToString());
                this.thumbnailImage.Tag = detailUrl; // tagに詳細Urlを待避させておく。
            }
        }

        private void thumbnailImage_Click(object sender, EventArgs e)
        {
            if (this.thumbnailImage.Tag != null)
            {
                this.webBrowser.Navigate(this.thumbnailImage.Tag.ToString());
            }
        }

        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
        }

        /// <summary>
        /// The browser and detailPanel both fill the same split panel, so bringing the browser to
        /// the front covers the images until the next row is entered.
        /// </summary>
        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            this.webBrowser.Visible = true;
            this.webBrowser.BringToFront();
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }

        private void keywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.searchButton.PerformClick();
                // Suppressing the key press keeps the Return keystroke from reaching the text box
                // once the search has run.
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
        }

        private void thumbnailScroll_Scroll(object sender, ScrollEventArgs e)
        {
            this.thumbnailImagePanel.VerticalScroll.Value = e.NewValue;
        }

        /// <summary>
        /// Sends the selected Item's ASIN, the associate tag and the keys of all monitored articles
        /// through the peer manager. A return of zero means no peer received it.
        /// </summary>
        private void advertiseButton_Click(object sender, EventArgs e)
        {
            if (this.manager == null)
            {
                return;
            }

            var element = (XmlElement)this.advertiseButton.Tag;
            var asin = AmazonUtility.FindInnerText(element, "ASIN");
            var peerManager = this.manager.PeerManager;
            var articleKeys = this.manager.ChannelManager.GetMonitoringArticles().Select(article => article.Key).ToArray();
            var sendCount = peerManager.AdvertiseProduct("ASIN", asin, Program.Preferences.AssociateTag, articleKeys);

            if (sendCount == 0)
            {
                System.Windows.Forms.MessageBox.Show(this, "送信相手がいませんでした。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
