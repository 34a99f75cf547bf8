/*
 * Renders bulletin-board comments as HTML inside a WebBrowser control and keeps the view scrolled
 * toward the newest one. AppendMessage builds a header and a body element for each comment, turns
 * image URLs and in-thread anchors into markup through getBodyHtml and getLineHtml, and then wires
 * hover and load handlers through integrateHtmlElements. While AutoScroll is on, a 20 ms timer
 * eases the page toward its bottom. SetScrollTop records each position it sets, so Window_Scroll
 * can tell those scrolls from the user's. Hovering an anchor opens a BbsTip with the cited
 * comments; the open tip pauses the timer and closes on the next mouse move in the document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Ixrodor.Providers;
using Nicort.Win32;

namespace Ixrodor.Frontend.Views.BrowseView {

	// http://www.microsoft.com/japan/msdn/vs_previous/jscript/artinside.asp?frame=true

	public class BbsControl : WebBrowser {

		System.ComponentModel.IContainer components;
		/// <summary>
		/// Ticks every 20 ms while AutoScroll is on, and each tick moves the page one step toward
		/// its bottom.
		/// </summary>
		Timer scroller;

		readonly Random rnd = new Random();

		/// <summary>
		/// Number of reply divs now in the body. AppendMessage raises it for each comment and
		/// lowers it for each removed element, and trimming starts when it reaches 1200.
		/// </summary>
		int count;
		/// <summary>
		/// Last scroll position set by SetScrollTop, or null. Window_Scroll compares against it to
		/// tell the control's own scrolling from the user's.
		/// </summary>
		int? programmedScrollTop;
		/// <summary>
		/// Scroll speed in pixels per second, carried from one timer tick to the next.
		/// </summary>
		double velocity;

		protected override void Dispose( bool disposing ) {
			if ( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.scroller = new Timer( this.components );
			this.SuspendLayout();
			this.scroller.Interval = 20;
			this.scroller.Tick += this.scroller_Tick;
			this.ResumeLayout( false );
		}

		public BbsControl() {
			this.InitializeComponent();

			this.AllowNavigation = false;
			this.AllowWebBrowserDrop = false;
			this.WebBrowserShortcutsEnabled = false;
			this.ScriptErrorsSuppressed = true;

			// Setting DocumentText first gives the control a document, so the HTML template with
			// its class styles can then be written into it.
			this.DocumentText = " ";
			this.Document.Write( "<html lang='ja'>\r\n"
			+ "<head>\r\n"
			+ "<style type='text/css'>\r\n"
			+ ".num { color: blue; font-weight: bold; }\r\n"
			+ ".auth { color: forestgreen; }\r\n"
			+ ".trip { color: forestgreen; }\r\n"
			+ ".mail { color: lightgray; }\r\n"
			+ ".hash { color: black; font-family: monospace; }\r\n"
			+ ".msg { line-height: 1.125em; }\r\n"
			+ ".attr { font-size: 60%; }\r\n"
			+ "</style>\r\n"
			+ "</head>\r\n"
			+ "<body style='margin:0; padding:3px'>\r\n"
			+ "</body>\r\n"
			+ "</html>" );
			// These handlers attach to the document just written. A mouse move closes any open
			// tooltip, and the scroll handler reports user scrolling.
			this.Document.MouseMove += this.Document_MouseMove;
			this.Document.Window.Scroll += this.Window_Scroll;
		}

		/// <summary>
		/// Enabling resets velocity to zero, so scrolling starts slowly instead of reusing the
		/// speed left from the last run.
		/// </summary>
		public bool AutoScroll {
			get {
				return this.scroller.Enabled;
			}
			set {
				if ( value ) {
					this.velocity = 0;
				}
				this.scroller.Enabled = value;
			}
		}
		/// <summary>
		/// The body style is replaced rather than appended, so each set discards earlier inline
		/// body styles.
		/// </summary>
		public override Font Font {
			get {
				return base.Font;
			}
			set {
				base.Font = value;
				this.Document.Body.Style = string.Format( "font-family:'{0}'; font-size:{1}pt", Font.FontFamily.Name, Font.SizeInPoints );
			}
		}

		/// <summary>
		/// While a tooltip is open the tick does nothing, so the page does not move under the
		/// popup.
		/// </summary>
		void scroller_Tick( object sender, EventArgs e ) {
			if ( tooltip != null ) {
				return;
			}
			// Seconds per tick: 0.02 with the 20 ms interval.
			double timespan = (double)scroller.Interval / 1000.0;
			var win = Document.Window;
			var body = Document.Body;
			int curScrollTop = body.ScrollTop;
			int maxScrollTop = body.ScrollRectangle.Height - body.ClientRectangle.Height;
			int delta = maxScrollTop - curScrollTop;
			if ( delta > 0 ) {
				// The target speed is ten times the remaining distance per second. With 50 px left
				// it is 500 px/s, and from a velocity of 0 one tick adds (500 − 0) × 0.02 = 10
				// px/s. If the target falls below the current speed, the speed snaps down to it.
				double nearby = Math.Max( 1.0, delta / 0.100 );
				if ( nearby > this.velocity ) {
					this.velocity += ( nearby - this.velocity ) * timespan;
				}
				else {
					this.velocity = nearby;
				}
				// Each tick moves at least 1 px and never past the bottom. At 10 px/s the step is
				// max(1, 0.2) = 1 px.
				curScrollTop = (int)Math.Min( maxScrollTop, curScrollTop + Math.Max( 1.0, this.velocity * timespan ) );
				SetScrollTop( curScrollTop );
			}
		}

		/// <summary>
		/// In simple mode, headers and bodies are spans so the number and the text share a line,
		/// and first-line citations are not expanded.
		/// </summary>
		public bool SimpleMode;

		/// <summary>
		/// Header and body are built as separate elements and wrapped in a reply div. emphasis
		/// draws a solid red border; emphasis2, checked only when emphasis is false, draws a double
		/// one.
		/// </summary>
		public void AppendMessage( ArticleKey articleKey, BbsCommentInfo msg, Color foreground, bool emphasis, bool emphasis2 ) {
			string tagName = this.SimpleMode ? "span" : "div";

			var elem1 = Document.CreateElement( tagName );
			elem1.SetAttribute( "class", "attr" );
			StringBuilder tmp = new StringBuilder();
			if ( !SimpleMode ) {
				elem1.Style = "color:gray; font-size:10pt; margin:3px 0px; clear:both;";
				tmp.AppendFormat( "<span class='num' style='margin-right:4px'>{0}</span>", msg.Number );
				tmp.AppendFormat( "名前:<span class='auth'>{0}</span>", HttpUtility.HtmlEncode( msg.Author ) );
				tmp.AppendFormat( "<span class='trip'>{0}</span>", HttpUtility.HtmlEncode( msg.Trip ) );
				tmp.AppendFormat( " <span class='mail'>[{0}]</span>", HttpUtility.HtmlEncode( msg.Mail ) );
				if ( msg.Time != null ) {
					tmp.AppendFormat( " <span class='date'>{0}</span>", Utility.Serialize( msg.Time.Value.ToLocalTime() ) );
				}
				tmp.AppendFormat( " ID:<span class='hash'>{0}</span>", HttpUtility.HtmlEncode( msg.Hash ) );
				if ( msg.Type.FromPeerNetwork() ) {
					tmp.AppendFormat( " <span class='attr'>({0})</span>", HttpUtility.HtmlEncode( "P2P" ) );
				}
			}
			else {
				elem1.Style = "margin-right:0.7em; clear:both;";
				// The number is right-aligned to three places with non-breaking spaces, so 7
				// becomes two &nbsp; followed by 7 in a monospace span.
				tmp.AppendFormat( "<span class='num' style='font-family:monospace; font-weight:normal;'>{0}</span>", msg.Number.ToString().PadLeft( 3 ).Replace( " ", "&nbsp;" ) );
			}
			elem1.InnerHtml = tmp.ToString();

			var elem2 = Document.CreateElement( tagName );
			elem2.SetAttribute( "class", "msg" );
			elem2.Style = "line-height:1.125em; color:#" + foreground.ToRgbHex();

			// Art bodies keep their line breaks inside a pre block. Other bodies join lines with
			// <br>, or with a space in simple mode.
			bool asciiart = BbsUtility.IsAsciiArt( msg.Body );
			if ( asciiart ) {	// preformatted
				elem2.Name = "div";	// PRE cannot innerHTML... (but why?)
				var pre = "<pre style='font-family:\"ＭＳ Ｐゴシック\"; font-size:12pt; line-height:1.125em; margin:0; padding:0;'>";
				elem2.InnerHtml = getBodyHtml( msg.Body, articleKey, Environment.NewLine, !SimpleMode, pre, "</pre>" );
			}
			else {
				elem2.InnerHtml = getBodyHtml( msg.Body, articleKey, SimpleMode ? " " : "<br>", !SimpleMode, null, null );
			}

			// Must run after InnerHtml is set, because it walks the parsed child elements to hook
			// anchors and images.
			this.integrateHtmlElements( elem2, msg.Number );

			var child = Document.CreateElement( "div" );
			child.SetAttribute( "class", "reply" );
			if ( this.SimpleMode ) {
				child.Style = "margin:3px 0px; padding-top:5px; border-top: 1px lightgray solid;";
				// The hanging indent lines wrapped text up after the three-place number; art in a
				// pre block is left unindented.
				if ( !asciiart ) {
					child.Style += "; padding-left:2.55em; text-indent:-2.55em";
				}
			}
			if ( emphasis ) {
				child.Style += "; border: solid red 3px;";
			}
			else if ( emphasis2 ) {
				child.Style += "; border: double red 3px;";
			}
			child.AppendChild( elem1 );
			child.AppendChild( elem2 );
			++this.count;
			Document.Body.AppendChild( child );

			// With 1200 replies, the loop below collects the first 200 and keeps the 200th as a
			// position marker. It removes 199, leaving count at 1001.
			if ( this.count >= 1200 ) {
				// remove old elements.
				List<HtmlElement> list = new List<HtmlElement>();
				foreach ( HtmlElement elem in Document.Body.Children ) {
					// Only direct children of the body that are reply divs are collected.
					if ( elem.TagName == "DIV" && elem.GetAttribute( "class" ) == "reply" ) {
						list.Add( elem );
						if ( this.count - list.Count <= 1000 ) {
							break;
						}
					}
				}
				var last = list[ list.Count - 1 ].OffsetRectangle;
				// Height of the removed block: the top of the kept marker minus the top of the
				// first reply.
				int emptyheight = last.Top - list[ 0 ].OffsetRectangle.Top;
				list.RemoveAt( list.Count - 1 );
				foreach ( HtmlElement elem in list ) {
					elem.OuterHtml = "";
					--this.count;
				}
				// When the view is not following the bottom, the scroll position is pulled up by
				// the removed height so the visible text stays put.
				if ( !this.AutoScroll ) {
					this.SetScrollTop( this.Document.Body.ScrollTop - emptyheight );
				}
			}
		}
		/// <summary>
		/// Returns the body HTML with lines joined by newLineText. prefix is written before the
		/// first rendered line, and suffix at the end.
		/// </summary>
		string getBodyHtml( string[] lines, ArticleKey key, string newLineText, bool expandCitation, string prefix, string suffix ) {
			var sb = new StringBuilder();
			bool newline = false;

			for ( int j = 0; j < lines.Length; ++j ) {
				if ( j == 0 ) {
					if ( expandCitation ) {
						string line = lines[ j ].Trim();
						var anchors = NichannelUtil.MatchAnchors( line );
						// Expansion applies only when the trimmed first line is nothing but a
						// single anchor.
						if ( anchors.Count == 1 && anchors[ 0 ].Length == line.Length ) {
							var article = Service.SearchArticle( key );
							if ( article != null ) {
								var matches = GetBbsCommentsInRange( article, anchors[ 0 ].Value );
								// Exactly one comment must match, and it must carry a time; ranges
								// and unmatched numbers fall through to a plain line. Count() and
								// First() each run the lookup.
								if ( matches.Count() == 1 ) {
									var c = matches.First();
									if ( c.Time != null ) {
										bool ascii = BbsUtility.IsAsciiArt( c.Body );
										// Blank lines are dropped, and every kept line is
										// HTML-encoded and prefixed with an encoded "> ".
										var body = c.Body.Where( l => l.IsNotBlank() ).Select( l => "&gt; " + HttpUtility.HtmlEncode( l ) ).ToArray();
										sb.Append( "<pre class='citation' style='" );
										sb.Append( "color:darkgray; " );
										sb.Append( "margin-top:0.2em; " );
										sb.Append( "margin-bottom:0.4em; " );
										sb.Append( "line-height:1.125em; " );
										if ( ascii ) {
											sb.Append( "font-family:\"ＭＳ Ｐゴシック\"; " );
											sb.Append( "font-size:12pt; " );
										}
										else {
											sb.AppendFormat( "font-family:\"{0}\"; ", Font.FontFamily.Name );
											sb.Append( "font-size:80%; " );
										}
										sb.Append( "'>" );
										sb.Append( string.Join( Environment.NewLine, body ) );
										sb.AppendFormat( " <span style='font-size:75%'>(#{0})</span>", c.Number );
										sb.Append( "</pre>" );
										// The citation replaces the first line and is written
										// before prefix, so it sits outside any pre block. newline
										// stays false because nothing needs stripping.
										newline = false;
										continue;
									}
								}
							}
						}
					}
				}
				if ( prefix != null ) {
					sb.Append( prefix );
					prefix = null;
				}

				sb.Append( this.getLineHtml( lines[ j ], key ) + newLineText );
				newline = true;
			}
			// Removes the separator added after the last line. This is skipped when the only
			// output was a citation.
			if ( newline ) {
				sb.Length -= newLineText.Length;	// 最後の deta を剥がす。
			}
			sb.Append( suffix );
			return sb.ToString();
		}
		/// <summary>
		/// Matches image-like URLs with or without a leading "h" or "ht" and needs a 3 or 4
		/// character extension. Only the part from "tp" on is captured.
		/// </summary>
		readonly static Regex reLink = new Regex( @"(h?t)?(?<tps>tps?://\S+\.\w{3,4})", RegexOptions.ExplicitCapture | RegexOptions.Compiled );
		string getLineHtml( string line, ArticleKey key ) {
			// Encoding first makes the raw text safe to insert as HTML; the regex and the anchor
			// matcher then work on the encoded text.
			line = HttpUtility.HtmlEncode( line );	// ハイコンテキストにするために html encoding 

			StringBuilder sb = null;
			int offset = 0;
			// The regex runs only when "://" appears somewhere in the line.
			if ( line.IndexOf( "://" ) >= 0 ) {
				foreach ( Match m in BbsControl.reLink.Matches( line ) ) {
					if ( m.Success ) {
						if ( sb == null ) {
							sb = new StringBuilder( line );
						}
						string url = "ht" + m.Groups[ "tps" ].Value;	// ex) http://...
						if ( Uri.IsWellFormedUriString( url, UriKind.Absolute ) ) {
							// URLs that do not end in one of these extensions stay as plain text.
							switch ( Path.GetExtension( url ).ToLower() ) {
								case ".jpeg":
								case ".jpg":
								case ".png":
								case ".bmp":
								case ".gif":
								case ".tif":
								case ".emf":
									break;
								default:
									continue;
							}
							if ( Program.Preferences.SaveImage || Program.Preferences.BrowseWindow.Browser.ShowImage ) {
								// A height of 0 means images are only saved, so the img has zero
								// height and the URL text follows "OK: ".
								int height = Program.Preferences.BrowseWindow.Browser.ShowImage ? Program.Preferences.BrowseWindow.Browser.ImageHeightInPixel : 0;
								var anchor = string.Format( "<div style='margin-top:1px; margin-bottom:1px;{3}'><img kind='extImgRef' height='{1}' src='{0}' style='background-color:lightgray;' />{2}</div>",
									url, height, height > 0 ? "" : "OK: " + HttpUtility.HtmlEncode( url ),
									this.SimpleMode ? " padding-left:2.55em;" : "" );
								sb.Remove( m.Index + offset, m.Length );
								sb.Insert( m.Index + offset, anchor );
								// Match indexes refer to the original line, so offset adds up the
								// length changes of earlier replacements. A 20-char URL replaced
								// by 120 chars moves later inserts by 100.
								offset += anchor.Length - m.Length;
							}
						}
					}
				}
			}
			if ( sb != null ) {
				line = sb.ToString();
				sb = null;
			}
			// Anchors are matched on the line after URL rewriting, so offset restarts at zero for
			// this pass.
			offset = 0;
			foreach ( Match m in NichannelUtil.MatchAnchors( line ) ) {
				if ( sb == null ) {
					sb = new StringBuilder( line );
				}
				// The href carries the article key, which anchor_MouseOver parses back; the link
				// text is the matched anchor.
				var anchor = string.Format( "<a kind='intMsgRef' href='{1}'>{0}</a>", m.Value, key );
				sb.Remove( m.Index + offset, m.Length );
				sb.Insert( m.Index + offset, anchor );
				offset += anchor.Length - m.Length;
			}
			if ( sb != null ) {
				return sb.ToString();
			}
			return line;
		}
		/// <summary>
		/// Recurses through every descendant of root. Internal anchors are tagged with the owning
		/// comment number, and images are hooked only when saving is on.
		/// </summary>
		void integrateHtmlElements( HtmlElement root, int ownerCommentNum ) {
			foreach ( HtmlElement child in root.Children ) {
				switch ( child.GetAttribute( "kind" ) ) {
					case "intMsgRef": {
						child.SetAttribute( "num", ownerCommentNum.ToString() );
						child.MouseOver += this.anchor_MouseOver;
						break;
					}
					case "extImgRef": {
						if ( Program.Preferences.SaveImage ) {
							child.AttachEventHandler( "onload", ( sender, arg ) => {
								onHtmlImgLoad( child );
							} );
						}
						break;
					}
				}
				this.integrateHtmlElements( child, ownerCommentNum );
			}
		}
		/// <summary>
		/// Copies the loaded image from the URL cache into the store directory, named after the
		/// last path segment of src. Any failure is written to the console and ignored.
		/// </summary>
		void onHtmlImgLoad( HtmlElement img ) {
			// http://msdn2.microsoft.com/ja-jp/library/ms775129.aspx
			// http://www.gotapi.com/wininet/interfaceview.php?VOLNO=Vol5&SECTIONNO=&CLASSID=IUri&MB=CUri


			var src = img.GetAttribute( "src" );
			try {
				var dstdir = ImageFileManager.PrepareStoreDirectory( null, null );
				var dst = Path.Combine( dstdir, Path.GetFileName( src ) );
				WinInet.CopyUrlCacheFile( src, dst, true );
			}
			catch ( Exception ex ) {
				Console.WriteLine( ex.Message );
			}
		}

		// A range ends at lastNumber at most, the last comment received: none past it can be found.
		static IEnumerable<int> ParseRangeExpression( string text, int lastNumber ) {
			// For example, "3-5" yields 3, 4, 5; "5-3" yields only 5; and "3-9" with lastNumber 6
			// yields 3 to 6. A single number is not capped.
			foreach ( Match m in NichannelUtil.MatchPointings( text ) ) {
				int n0 = int.Parse( m.Groups["n0"].Value );
				IEnumerable<int> indexes = Enumerable.Range( n0, 1 );
				if ( m.Groups[ "n1" ].Success ) {
					int n1 = Math.Min( int.Parse( m.Groups[ "n1" ].Value ), lastNumber );
					if ( n1 >= n0 ) {
						indexes = Enumerable.Range( n0, n1 - n0 + 1 );
					}
				}
				foreach ( int n in indexes ) {
					yield return n;
				}
			}
		}
		/// <summary>
		/// Yields one item per parsed number: the contents of a received comment, or a placeholder
		/// body carrying the number when the comment is not found.
		/// </summary>
		static IEnumerable<BbsCommentInfo> GetBbsCommentsInRange( Article article, string rangeExpression ) {
			foreach ( int n in ParseRangeExpression( rangeExpression, article.LastCommentNumber ) ) {
				Comment comment = article.FindComment( n );
				if ( comment != default( Comment ) ) {
					var contents = article.Service.ExtractCommentContents( article.Key, comment );
					yield return new BbsCommentInfo( contents );
				}
				else {
					string[] body = new string[] { "【レスを受信していないか、無効です。】" };
					yield return new BbsCommentInfo( n, body );
				}
			}
		}
		void anchor_MouseOver( object sender, HtmlElementEventArgs e ) {
			// Hovering the element the tooltip already shows does nothing, so the popup is not
			// rebuilt.
			if ( tooltip != null && object.ReferenceEquals( tooltip.Tag, ((HtmlElement)sender) ) ) {
				return;
			}
			var aURL = ((HtmlElement)sender).GetAttribute( "href" );
			// href holds the article key written by getLineHtml.
			var article = Service.SearchArticle( ArticleKey.Parse( aURL ) );
			if ( article == null ) {
				return;
			}

			List<BbsCommentInfo> comments = new List<BbsCommentInfo>();
			comments.AddRange( GetBbsCommentsInRange( article, ((HtmlElement)sender).InnerText ) );

			if ( tooltip != null ) {
				tooltip.Close();
			}
			tooltip = new BbsTip( article.Key, comments.ToArray() );
			tooltip.Tag = ((HtmlElement)sender);
			tooltip.Font = Font;
			tooltip.Show( this );
		}
		/// <summary>
		/// The value is recorded before it is set, so the scroll event raised by this assignment is
		/// recognised as programmatic.
		/// </summary>
		void SetScrollTop( int value ) {
			programmedScrollTop = value;
			Document.Body.ScrollTop = value;
		}
		BbsTip tooltip;
		void Window_Scroll( object sender, HtmlElementEventArgs e ) {
			// If the position equals the recorded value, the scroll came from SetScrollTop and is
			// consumed without raising MouseWheel. Any other scroll clears the record and raises
			// MouseWheel with null arguments.
			if ( programmedScrollTop != null && Document.Body.ScrollTop == programmedScrollTop.Value ) {
				programmedScrollTop = null;
				return;
			}
			programmedScrollTop = null;
			if ( this.MouseWheel != null ) {
				// サムネイルなどでスクロールバーが動くと勝手に自動スクロールが解除,再開する。
				// それを防止するのがこのイベント。
				this.MouseWheel( sender, null );
			}
		}
		/// <summary>
		/// Raised with null event arguments on user scrolling, so handlers must not read them.
		/// </summary>
		public event MouseEventHandler MouseWheel;

		/// <summary>
		/// Any mouse movement over the document closes the tooltip, which also lets the timer
		/// resume.
		/// </summary>
		void Document_MouseMove( object sender, HtmlElementEventArgs e ) {
			if ( tooltip != null ) {
				tooltip.Close();
				tooltip = null;
			}
		}
	}
}
