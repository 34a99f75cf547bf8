// Stand-in for the HTML engine behind Mono's Windows Forms WebBrowser. Mono's WebBrowser needs an engine
// library (Gecko through libgluezilla, or WebKit) that no Debian package holds; without one its Document is
// null. Mono loads the assembly "mono-webkit" and its class Mono.WebKit.WebBrowser when MONO_BROWSER_ENGINE is
// "webkit" (the viewer sets it at start). This engine keeps the DOM that the viewer builds (Write, createElement,
// innerHTML, attributes, style) and draws its text plainly on the control: blocks one under another, words
// wrapped, the colours, bold and background colours of the element styles and of the page's class rules, the
// body's padding, font and scroll position. Mouse moves, clicks and double-clicks over the text reach the
// element under the pointer as DOM events. No scripts, images, borders or other CSS.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
	/// <summary>
	/// Keeps the page as a tree of Node objects under a Document. Html.Parse turns written markup
	/// into nodes, and each DOM change marks the Document dirty and repaints the host control. The
	/// host's Paint runs Layout, which flows the body's descendants with fonts and colours taken
	/// from Css and records each element's bounds. Those bounds from the last layout feed the
	/// offset and scroll properties, and the hit test that turns the host's mouse events into node
	/// events bubbling up to the document.
	/// </summary>
	public class WebBrowser : IWebBrowser, INavigation
	{
		internal Control host;
		internal Document document;
		readonly Window window;

		public WebBrowser()
		{
			this.window = new Window(this);
			this.document = new Document(this);
		}

		public bool Load(IntPtr handle, int width, int height)
		{
			this.host = Control.FromHandle(handle);
			if (this.host == null)
				return false;
			this.host.Paint += (s, e) => this.document.Layout(e.Graphics, true);
			this.host.Resize += (s, e) => this.host.Invalidate();
			this.host.MouseMove += (s, e) => this.document.Pointer(e.Location, "mousemove");
			this.host.MouseClick += (s, e) => this.document.Pointer(e.Location, "click");
			this.host.MouseDoubleClick += (s, e) => this.document.Pointer(e.Location, "dblclick");
			this.host.MouseWheel += (s, e) => this.document.Scroll(this.document.Body.ScrollTop - e.Delta);
			return true;
		}

		// Writing the page's outer HTML (DocumentText) starts a new page; Windows Forms takes the document as
		// ready when LoadFinished is raised.
		internal void NewPage(string html)
		{
			this.document = new Document(this);
			this.document.Write(html);
			this.LoadFinished?.Invoke(this, new LoadFinishedEventArgs("about:blank"));
		}

		internal void Repaint()
		{
			if (this.host != null && this.host.IsHandleCreated)
				this.host.Invalidate();
		}

		internal void RaiseScroll() { this.window.RaiseScroll(); }

		public bool Initialized { get { return this.host != null; } }
		public IWindow Window { get { return this.window; } }
		public IDocument Document { get { return this.document; } }
		public bool Offline { get; set; }
		public INavigation Navigation { get { return this; } }
		public void Shutdown() { }
		public void FocusIn(FocusOption focus) { }
		public void FocusOut() { }
		public void Activate() { }
		public void Deactivate() { }
		public void Resize(int width, int height) { this.Repaint(); }
		public void Render(byte[] data) { this.NewPage(Encoding.UTF8.GetString(data)); }
		public void Render(string html) { this.NewPage(html); }
		public void Render(string html, string uri, string contentType) { this.NewPage(html); }
		public void ExecuteScript(string script) { }

		public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
		public event EventHandler Focus;
		public event CreateNewWindowEventHandler CreateNewWindow;
		public event AlertEventHandler Alert;
		public event LoadStartedEventHandler LoadStarted;
		public event LoadCommitedEventHandler LoadCommited;
		public event ProgressChangedEventHandler ProgressChanged;
		public event LoadFinishedEventHandler LoadFinished;
		public event StatusChangedEventHandler StatusChanged;
		public event SecurityChangedEventHandler SecurityChanged;
		public event ContextMenuEventHandler ContextMenuShown;
		public event NavigationRequestedEventHandler NavigationRequested;

		// Navigation: the page is only what the viewer writes.
		public bool CanGoBack { get { return false; } }
		public bool CanGoForward { get { return false; } }
		public int HistoryCount { get { return 0; } }
		public bool Back() { return false; }
		public bool Forward() { return false; }
		public void Home() { }
		// A reload keeps the page that was written, which is ready again at once.
		public void Reload() { this.LoadFinished?.Invoke(this, new LoadFinishedEventArgs("about:blank")); }
		public void Reload(ReloadOption option) { this.Reload(); }
		public void Stop() { }
		public void Go(int index) { }
		public void Go(int index, bool relative) { }
		/// <summary>
		/// The URL is ignored and an empty page is shown, where a real engine would load the URL.
		/// </summary>
		public void Go(string url) { this.NewPage(string.Empty); }
		public void Go(string url, LoadFlags flags) { this.NewPage(string.Empty); }
	}

	class Window : IWindow
	{
		readonly WebBrowser browser;
		public Window(WebBrowser browser) { this.browser = browser; }
		internal void RaiseScroll() { this.Scroll?.Invoke(this, EventArgs.Empty); }

		public IDocument Document { get { return this.browser.document; } }
		public IWindowCollection Frames { get { return null; } }
		public string Name { get; set; }
		public IWindow Parent { get { return null; } }
		public string StatusText { get { return string.Empty; } }
		public IWindow Top { get { return this; } }
		public IHistory History { get { return null; } }
		public void AttachEventHandler(string eventName, EventHandler handler) { if (eventName.EndsWith("scroll")) this.Scroll += handler; }
		public void DetachEventHandler(string eventName, EventHandler handler) { if (eventName.EndsWith("scroll")) this.Scroll -= handler; }
		public void Focus() { }
		public void Open(string url) { }
		public void ScrollTo(int x, int y) { this.browser.document.Scroll(y); }
		public event EventHandler Load, Unload, OnFocus, OnBlur, Error, Scroll;
	}

	class NodeList : List<INode>, IElementCollection, IAttributeCollection
	{
		IElement IElementCollection.this[int index] { get { return (IElement)this[index]; } set { this[index] = value; } }
		IAttribute IAttributeCollection.this[string name] { get { return null; } }
		public bool Exists(string name) { return false; }
	}

	/// <summary>A node: element, text or the document.</summary>
	class Node : IElement
	{
		internal readonly Document owner;
		internal Node parent;
		internal readonly List<Node> children = new List<Node>();
		internal readonly Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		internal readonly Dictionary<string, List<Delegate>> handlers = new Dictionary<string, List<Delegate>>();
		internal readonly string tag;	// null for a text node
		internal string text;

		public Node(Document owner, string tag, string text)
		{
			this.owner = owner;
			this.tag = tag == null ? null : tag.ToUpperInvariant();
			this.text = text;
		}

		internal Node Add(Node child)
		{
			if (child.parent != null)
				child.parent.children.Remove(child);
			child.parent = this;
			this.children.Add(child);
			this.owner?.Changed();
			return child;
		}

		internal IEnumerable<Node> Descendants()
		{
			foreach (var c in this.children)
			{
				yield return c;
				foreach (var d in c.Descendants())
					yield return d;
			}
		}

		// Events: raised on the node and bubbled up to the document.
		internal void Fire(string name)
		{
			// Only click, dblclick, mousemove and mouseover are ever fired here. Unlike a browser,
			// no mouseout, mousedown, mouseup or key event reaches a node, so handlers attached
			// under those names never run.
			for (var n = this; n != null; n = n.parent)
			{
				var args = new NodeEventArgs(n);
				NodeEventHandler h = null;
				switch (name)
				{
					case "click": h = n.Click; break;
					case "dblclick": h = n.DoubleClick; break;
					case "mouseover": h = n.MouseOver; break;
					case "mousemove": h = n.MouseMove; break;
				}
				h?.Invoke(n, args);
				List<Delegate> list;
				if (n.handlers.TryGetValue(name, out list))
					foreach (var d in list.ToArray())
						d.DynamicInvoke(n, EventArgs.Empty);
			}
		}

		static string EventKey(string name) { return name.StartsWith("on") ? name.Substring(2) : name; }
		public void AttachEventHandler(string eventName, EventHandler handler) { this.AttachEventHandler(eventName, (Delegate)handler); }
		public void DetachEventHandler(string eventName, EventHandler handler) { this.DetachEventHandler(eventName, (Delegate)handler); }
		public void AttachEventHandler(string eventName, Delegate handler)
		{
			List<Delegate> list;
			if (!this.handlers.TryGetValue(EventKey(eventName), out list))
				this.handlers[EventKey(eventName)] = list = new List<Delegate>();
			list.Add(handler);
		}
		public void DetachEventHandler(string eventName, Delegate handler)
		{
			List<Delegate> list;
			if (this.handlers.TryGetValue(EventKey(eventName), out list))
				list.Remove(handler);
		}
		public void FireEvent(string eventName) { this.Fire(EventKey(eventName)); }

		public event NodeEventHandler Click, DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseOver, MouseUp, OnFocus, OnBlur;

		// INode
		public IAttributeCollection Attributes { get { return new NodeList(); } }
		public INodeList ChildNodes { get { var l = new NodeList(); l.AddRange(this.children); return l; } }
		public INode FirstChild { get { return this.children.FirstOrDefault(); } }
		public INode LastChild { get { return this.children.LastOrDefault(); } }
		public string LocalName { get { return this.tag == null ? "#text" : this.tag.ToLowerInvariant(); } }
		public INode Next { get { return this.Sibling(1); } }
		public INode Previous { get { return this.Sibling(-1); } }
		INode Sibling(int d) { if (this.parent == null) return null; var i = this.parent.children.IndexOf(this) + d; return i >= 0 && i < this.parent.children.Count ? this.parent.children[i] : null; }
		public IDocument Owner { get { return this.owner; } }
		public INode Parent { get { return this.parent; } }
		public virtual NodeType Type { get { return this.tag == null ? NodeType.Text : NodeType.Element; } }
		public string Value { get { return this.text; } set { this.text = value; this.owner?.Changed(); } }
		public IntPtr AccessibleObject { get { return IntPtr.Zero; } }
		public INode InsertBefore(INode newChild, INode refChild)
		{
			var n = (Node)newChild;
			this.Add(n);
			this.children.Remove(n);
			var i = refChild == null ? -1 : this.children.IndexOf((Node)refChild);
			this.children.Insert(i < 0 ? this.children.Count : i, n);
			return n;
		}
		public INode ReplaceChild(INode newChild, INode oldChild) { this.InsertBefore(newChild, oldChild); return this.RemoveChild(oldChild); }
		public INode RemoveChild(INode child) { var n = (Node)child; this.children.Remove(n); n.parent = null; this.owner?.Changed(); return n; }
		public INode AppendChild(INode child) { return this.Add((Node)child); }
		public IElement AppendChild(IElement child) { return this.Add((Node)child); }

		// IElement
		public IElementCollection All { get { var l = new NodeList(); l.AddRange(this.Descendants().Where(n => n.tag != null)); return l; } }
		public IElementCollection Children { get { var l = new NodeList(); l.AddRange(this.children.Where(n => n.tag != null)); return l; } }
		internal Rectangle bounds;	// of the last layout, in page coordinates
		internal int scrollTop;
		public int ClientWidth { get { return this.owner.ViewSize.Width; } }
		public int ClientHeight { get { return this.owner.ViewSize.Height; } }
		public int ScrollHeight { get { this.owner.Measure(); return Math.Max(this.owner.contentHeight, this.ClientHeight); } }
		public int ScrollWidth { get { return this.ClientWidth; } }
		public int ScrollLeft { get; set; }
		public int ScrollTop { get { return this.scrollTop; } set { this.owner.Scroll(value); } }
		public int OffsetHeight { get { this.owner.Measure(); return this.bounds.Height; } }
		public int OffsetWidth { get { this.owner.Measure(); return this.bounds.Width; } }
		public int OffsetLeft { get { this.owner.Measure(); return this.bounds.Left; } }
		public int OffsetTop { get { this.owner.Measure(); return this.bounds.Top; } }
		public IElement OffsetParent { get { return this.parent; } }
		public string InnerText
		{
			// Only BR gives a line break. Unlike a browser's innerText, no newline separates the
			// text of one DIV or P from the next.
			get { return this.tag == null ? this.text : string.Concat(this.children.Select(c => c.tag == "BR" ? "\n" : c.InnerText)); }
			set { this.ClearChildren(); this.Add(new Node(this.owner, null, value)); }
		}
		public string InnerHTML
		{
			get { return string.Concat(this.children.Select(c => c.OuterHTML)); }
			set { this.ClearChildren(); foreach (var n in Html.Parse(this.owner, value)) this.Add(n); }
		}
		public string OuterText { get { return this.InnerText; } set { this.OuterHTML = HttpUtility.HtmlEncode(value); } }
		public virtual string OuterHTML
		{
			get
			{
				if (this.tag == null)
					return HttpUtility.HtmlEncode(this.text);
				var sb = new StringBuilder("<" + this.LocalName);
				foreach (var a in this.attributes)
					sb.AppendFormat(" {0}=\"{1}\"", a.Key, HttpUtility.HtmlAttributeEncode(a.Value));
				sb.Append(">");
				if (Html.IsVoid(this.tag))
					return sb.ToString();
				return sb.Append(this.InnerHTML).Append("</" + this.LocalName + ">").ToString();
			}
			set
			{
				// The page's outer HTML (WebBrowser.DocumentText) makes a new page.
				if (this.owner != null && this == this.owner.html)
				{
					this.owner.browser.NewPage(value);
					return;
				}
				var p = this.parent;
				if (p == null)
					return;
				var next = this.Next;
				p.RemoveChild(this);
				foreach (var n in Html.Parse(this.owner, value))
					p.InsertBefore(n, next);
			}
		}
		void ClearChildren() { foreach (var c in this.children) c.parent = null; this.children.Clear(); this.owner?.Changed(); }
		public string Style { get { return this.GetAttribute("style"); } set { this.SetAttribute("style", value); } }
		public int TabIndex { get; set; }
		public string TagName { get { return this.tag; } }
		public bool Disabled { get; set; }
		public Stream ContentStream { get { return new MemoryStream(Encoding.UTF8.GetBytes(this.OuterHTML)); } }
		public void Blur() { }
		public void Focus() { }
		public bool HasAttribute(string name) { return this.attributes.ContainsKey(name); }
		public string GetAttribute(string name) { string v; return this.attributes.TryGetValue(name, out v) ? v : string.Empty; }
		public void SetAttribute(string name, string value) { this.attributes[name] = value ?? string.Empty; this.owner?.Changed(); }
		public IElementCollection GetElementsByTagName(string id) { var l = new NodeList(); l.AddRange(this.Descendants().Where(n => string.Equals(n.tag, id, StringComparison.OrdinalIgnoreCase))); return l; }
		public void ScrollIntoView(bool alignWithTop) { this.owner.Measure(); this.owner.Scroll(this.bounds.Top); }
	}

	class Document : Node, IDocument
	{
		static readonly StringFormat fmt = new StringFormat(StringFormat.GenericTypographic) { FormatFlags = StringFormatFlags.MeasureTrailingSpaces };
		internal readonly WebBrowser browser;
		internal Node html, body;
		internal int contentHeight;
		bool dirty = true;
		Node hovered;

		public Document(WebBrowser browser) : base(null, "#document", null)
		{
			this.browser = browser;
			this.html = new Node(this, "html", null);
			this.body = new Node(this, "body", null);
			this.Add(this.html);
			this.html.Add(this.body);
		}

		internal void Changed() { this.dirty = true; this.browser.Repaint(); }

		internal Size ViewSize { get { return this.browser.host == null ? new Size(100, 100) : this.browser.host.ClientSize; } }

		internal void Measure()
		{
			if (!this.dirty)
				return;
			using (var bmp = new Bitmap(1, 1))
			using (var g = Graphics.FromImage(bmp))
				this.Layout(g, false);
		}

		internal void Scroll(int top)
		{
			this.Measure();
			var max = Math.Max(0, this.contentHeight - this.ViewSize.Height);
			this.body.scrollTop = Math.Max(0, Math.Min(max, top));
			this.browser.Repaint();
			this.browser.RaiseScroll();
		}

		// The element under a point of the control, deepest first.
		Node HitTest(Point p)
		{
			this.Measure();
			var pt = new Point(p.X, p.Y + this.body.scrollTop);
			Node hit = this.body;
			foreach (var n in this.body.Descendants())
				if (n.tag != null && n.bounds.Contains(pt))
					hit = n;
			return hit;
		}

		internal void Pointer(Point p, string name)
		{
			// A move is told before the element it enters, so what the entering opens stays open.
			var hit = this.HitTest(p);
			hit.Fire(name);
			if (name == "mousemove" && hit != this.hovered)
			{
				this.hovered = hit;
				hit.Fire("mouseover");
			}
		}

		public override NodeType Type { get { return NodeType.Document; } }
		public override string OuterHTML { get { return this.html.OuterHTML; } set { this.browser.NewPage(value); } }

		// IDocument
		public IElement Active { get { return this.body; } }
		public string ActiveLinkColor { get; set; }
		public IElementCollection Anchors { get { return this.GetElementsByTagName("a"); } }
		public IElementCollection Applets { get { return new NodeList(); } }
		public string Background { get; set; }
		public string BackColor { get; set; }
		public IElement Body { get { return this.body; } }
		public string Charset { get; set; }
		public string Cookie { get; set; }
		public IElement DocumentElement { get { return this.html; } }
		public IDocumentType DocType { get { return null; } }
		public string Domain { get { return string.Empty; } }
		public string ForeColor { get; set; }
		public IElementCollection Forms { get { return this.GetElementsByTagName("form"); } }
		public IElementCollection Images { get { return this.GetElementsByTagName("img"); } }
		public IDOMImplementation Implementation { get { return null; } }
		public string LinkColor { get; set; }
		public IElementCollection Links { get { return this.GetElementsByTagName("a"); } }
		public IStylesheetList Stylesheets { get { return null; } }
		public string Title { get; set; }
		public string Url { get { return "about:blank"; } }
		public string VisitedLinkColor { get; set; }
		public IWindow Window { get { return this.browser.Window; } }
		public IAttribute CreateAttribute(string name) { return null; }
		public IElement CreateElement(string tagName) { return new Node(this, tagName, null); }
		public IElement GetElementById(string id) { return this.Descendants().FirstOrDefault(n => n.GetAttribute("id") == id); }
		public IElement GetElement(int x, int y) { return this.HitTest(new Point(x, y)); }
		public string InvokeScript(string script) { return string.Empty; }
		public event EventHandler LoadStopped;

		// Write replaces the page with the HTML given, keeping its head and body.
		public void Write(string text)
		{
			this.children.Clear();
			this.html = this.body = null;
			foreach (var n in Html.Parse(this, text))
				this.Add(n);
			this.html = this.Descendants().FirstOrDefault(n => n.tag == "HTML") ?? this.Add(new Node(this, "html", null));
			this.body = this.Descendants().FirstOrDefault(n => n.tag == "BODY") ?? this.html.Add(new Node(this, "body", null));
			this.rules = Css.Rules(string.Concat(this.GetElementsByTagName("style").Cast<Node>().Select(n => n.InnerText)));
		}

		Dictionary<string, string> rules = new Dictionary<string, string>();

		// Plain layout and drawing: block elements start lines, inline text is wrapped word by word.
		internal void Layout(Graphics g, bool draw)
		{
			var host = this.browser.host;
			var baseFont = host != null ? host.Font : SystemFonts.DefaultFont;
			var bodyStyle = Css.Parse(this.body.Style);
			string v;
			var font = baseFont;
			float size;
			// Only a body font-size given in pt is honoured. A size in px or em leaves the host's
			// font in use.
			if (bodyStyle.TryGetValue("font-size", out v) && v.EndsWith("pt") && float.TryParse(v.Substring(0, v.Length - 2), out size))
				font = new Font(bodyStyle.TryGetValue("font-family", out v) ? v.Trim('\'', '"') : baseFont.FontFamily.Name, size);
			// Padding sets the inset and defaults to the 8 pixels that browsers give the body
			// margin, while margin itself is not read. Px takes only the first run of digits, so
			// "1.5em" gives 1.
			var pad = bodyStyle.TryGetValue("padding", out v) ? Css.Px(v) : 8;
			var view = this.ViewSize;
			var state = new LayoutState { G = g, Draw = draw, Left = pad, Right = Math.Max(pad + 40, view.Width - pad), X = pad, Y = pad, Offset = this.body.scrollTop };
			if (draw)
			{
				var back = bodyStyle.TryGetValue("background-color", out v) ? Css.Color(v) : (this.BackColor != null ? Css.Color(this.BackColor) : (Color?)null);
				g.Clear(back ?? Color.White);
			}
			foreach (var n in this.body.Descendants())
				n.bounds = Rectangle.Empty;
			this.body.bounds = new Rectangle(0, 0, view.Width, 0);
			this.Flow(this.body, state, font, Color.Black);
			state.NewLine();
			this.contentHeight = state.Y + pad;
			this.body.bounds.Height = this.contentHeight;
			if (!ReferenceEquals(font, baseFont))
				font.Dispose();
			this.dirty = false;
		}

		class LayoutState
		{
			public Graphics G;
			public bool Draw;
			public int Left, Right, X, Y, LineHeight, Offset;
			public void NewLine() { if (this.X > this.Left || this.LineHeight > 0) { this.Y += this.LineHeight; this.X = this.Left; this.LineHeight = 0; } }
		}

		void Flow(Node node, LayoutState s, Font font, Color color)
		{
			foreach (var n in node.children)
			{
				if (n.tag == null)
				{
					this.Words(n.text, node, s, font, color);
					continue;
				}
				if (n.tag == "HEAD" || n.tag == "STYLE" || n.tag == "SCRIPT" || n.tag == "IMG")
					continue;
				if (n.tag == "BR")
				{
					s.LineHeight = Math.Max(s.LineHeight, font.Height);
					s.NewLine();
					continue;
				}
				var style = new Dictionary<string, string>();
				foreach (var cls in n.GetAttribute("class").Split(' '))
					if (this.rules.ContainsKey("." + cls)) foreach (var kv in Css.Parse(this.rules["." + cls])) style[kv.Key] = kv.Value;
				foreach (var kv in Css.Parse(n.Style)) style[kv.Key] = kv.Value;
				string v;
				var c = style.TryGetValue("color", out v) ? Css.Color(v) ?? color : color;
				// Only the value "bold" counts. A numeric weight such as 700 leaves the text
				// regular, unlike CSS.
				var f = style.TryGetValue("font-weight", out v) && v == "bold" ? new Font(font, FontStyle.Bold) : font;
				// Only DIV, PRE and P start new lines. Headings, lists, tables and other block
				// elements flow inline here, unlike a browser.
				var block = n.tag == "DIV" || n.tag == "PRE" || n.tag == "P";
				if (block)
					s.NewLine();
				var top = s.Y;
				var x0 = s.X;
				// Backgrounds are filled only for these block elements. A background-color on an
				// inline element such as a SPAN is ignored.
				var fill = block && style.TryGetValue("background-color", out v) ? Css.Color(v) : null;
				if (fill != null && s.Draw)
				{
					// The background is drawn first and the text over it, so measure the block first.
					var probe = new LayoutState { G = s.G, Left = s.Left, Right = s.Right, X = s.X, Y = s.Y };
					this.Flow(n, probe, f, c);
					probe.NewLine();
					using (var brush = new SolidBrush(fill.Value))
						s.G.FillRectangle(brush, 0, top - s.Offset, s.Right + s.Left, probe.Y - top);
				}
				this.Flow(n, s, f, c);
				if (block)
					s.NewLine();
				n.bounds = block ? new Rectangle(0, top, s.Right + s.Left, s.Y - top)
					: (n.bounds.IsEmpty ? new Rectangle(x0, top, 0, 0) : n.bounds);
				if (!ReferenceEquals(f, font))
					f.Dispose();
			}
		}

		void Words(string text, Node parent, LayoutState s, Font font, Color color)
		{
			// Unlike a browser, spaces are not collapsed and PRE keeps no line breaks. Each match
			// is a word with the white space after it and is measured with that space, so "a  b"
			// takes the width of both spaces. Newlines become spaces, so a PRE wraps like any
			// other block.
			foreach (Match m in Regex.Matches(text.Replace('\n', ' '), @"\S+\s*|\s+"))
			{
				// Text goes through the lock that the DirectX stand-in shares (pango is not thread-safe).
				int w;
				lock (typeof(StringFormat))
					w = (int)Math.Ceiling(s.G.MeasureString(m.Value, font, 10000, fmt).Width);
				if (s.X + w > s.Right && s.X > s.Left)
					s.NewLine();
				var r = new Rectangle(s.X, s.Y, w, font.Height);
				if (s.Draw && r.Bottom - s.Offset >= 0 && r.Top - s.Offset <= this.ViewSize.Height)
					using (var brush = new SolidBrush(color))
					lock (typeof(StringFormat))
						s.G.DrawString(m.Value, font, brush, s.X, s.Y - s.Offset, fmt);
				for (var p = parent; p != null && p != this.body; p = p.parent)
					if (p.tag != "DIV" && p.tag != "PRE" && p.tag != "P")
						p.bounds = p.bounds.IsEmpty ? r : Rectangle.Union(p.bounds, r);
				s.X += w;
				s.LineHeight = Math.Max(s.LineHeight, font.Height);
			}
		}
	}

	static class Html
	{
		static readonly Regex token = new Regex(@"<!--.*?-->|<(/?)([A-Za-z][A-Za-z0-9]*)((?:\s+[^\s=/>]+(?:\s*=\s*(?:'[^']*'|""[^""]*""|[^\s>]+))?)*)\s*(/?)>|[^<]+|<", RegexOptions.Singleline);
		static readonly Regex attr = new Regex(@"([^\s=/>]+)(?:\s*=\s*(?:'([^']*)'|""([^""]*)""|([^\s>]+)))?");

		public static bool IsVoid(string tag) { return tag == "BR" || tag == "IMG" || tag == "HR" || tag == "META" || tag == "LINK" || tag == "INPUT"; }

		// Parses HTML into nodes: elements, text (entities decoded) and nothing of comments.
		public static List<Node> Parse(Document owner, string html)
		{
			var root = new Node(null, "#root", null);
			var open = root;
			foreach (Match m in token.Matches(html ?? string.Empty))
			{
				if (m.Value.StartsWith("<!--"))
					continue;
				if (!m.Groups[2].Success)
				{
					open.Add(new Node(owner, null, HttpUtility.HtmlDecode(m.Value)));
					continue;
				}
				var tag = m.Groups[2].Value.ToUpperInvariant();
				// Unlike a browser's parser, no end tag is implied and no html or body is made
				// here. An element stays open until its own end tag, so an unclosed P takes in all
				// that follows. An end tag with no open match is dropped.
				if (m.Groups[1].Value == "/")
				{
					for (var n = open; n != root; n = n.parent)
						if (n.tag == tag) { open = n.parent; break; }
					continue;
				}
				var e = new Node(owner, tag, null);
				foreach (Match a in attr.Matches(m.Groups[3].Value))
					e.attributes[a.Groups[1].Value] = HttpUtility.HtmlDecode(a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Value);
				open.Add(e);
				if (!IsVoid(tag) && m.Groups[4].Value != "/")
					open = e;
			}
			var list = root.children.ToList();
			foreach (var n in list)
				n.parent = null;
			return list;
		}
	}

	static class Css
	{
		public static Dictionary<string, string> Parse(string declarations)
		{
			var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var part in (declarations ?? string.Empty).Split(';'))
			{
				var i = part.IndexOf(':');
				if (i > 0)
					d[part.Substring(0, i).Trim()] = part.Substring(i + 1).Trim();
			}
			return d;
		}

		public static Dictionary<string, string> Rules(string sheet)
		{
			var d = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(sheet, @"([^{}]+)\{([^}]*)\}"))
				foreach (var sel in m.Groups[1].Value.Split(','))
				{
					var name = sel.Trim();
					var dot = name.IndexOf('.');
					// Only the part from the first dot is kept, so the rule "div.res, .name { ...
					// }" is stored under ".res" and ".name". The tag part is lost, so a SPAN of
					// class res also gets the rule. Rules without a class are stored but never
					// looked up.
					d[dot > 0 ? name.Substring(dot) : name] = m.Groups[2].Value;
				}
			return d;
		}

		public static Color? Color(string value)
		{
			try { return ColorTranslator.FromHtml(value.Trim()); }
			catch (System.Exception) { return null; }
		}

		public static int Px(string value)
		{
			int px;
			return int.TryParse(Regex.Match(value, @"\d+").Value, out px) ? px : 0;
		}
	}
}
