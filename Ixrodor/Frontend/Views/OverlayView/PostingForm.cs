/*
 * Windows Forms tool window that writes a comment and posts it to a thread chosen from the
 * manager's monitored articles. The combo box is rebuilt from manager events and after each post
 * attempt; while autoselect is checked the box is disabled and the choice follows the manager. A
 * click builds one PostingSession and sends it through the shared HttpPostingContext, then sorts
 * the reply text into success, confirmation, wait-interval and failure cases, which decide whether
 * the session is kept. After success or an interval refusal a timer keeps the button disabled, and
 * the window shrinks and fades while it lacks focus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Ixrodor.Providers;

namespace Ixrodor.Frontend.Views.OverlayView
{
	public class PostingForm : Form
	{
		private readonly Service service;
		private readonly Ixrodor.Providers.ThreadManager manager;
		/// <summary>
		/// Lives as long as the form: it carries MinimumInterval between posts and is reset after
		/// communication or generic failures.
		/// </summary>
		private readonly HttpPostingContext context = new HttpPostingContext();

		/// <summary>
		/// Reused across clicks until a case drops it. While null, the next click builds a new
		/// session from the current text and selection.
		/// </summary>
		private PostingSession session = null;

		private readonly PostingManager postManager;

		/// <summary>
		/// A non-empty savedCurSize marks the collapsed state set by Deactivate.
		/// </summary>
		private Size savedCurSize = Size.Empty;
		private Size savedMinSize = Size.Empty;

		private IContainer components = null;
		private TextBox author;
		private TextBox mailto;
		private TextBox body;
		private Button postComment;
		private ComboBox articlelist;
		private Timer antiburstTimer;
		private CheckBox autoselect;
		private TabPage tabBody;
		private TabPage tabAttr;

		/// <summary>
		/// ToString builds the combo text from the key name, the title or "---", and the last
		/// comment number. Items are reassigned in place so that this text is read again.
		/// </summary>
		private class ArticleListItem
		{
			public Article article;

			public ArticleListItem(Article article)
			{
				this.article = article;
			}

			public ArticleKey Key
			{
				get { return article.Key; }
			}

			public ArticleDesc Desc
			{
				get { return article.Desc; }
			}

			public override string ToString()
			{
				return string.Format(
					"[{0}] {1} ({2})" , 
					article.Key.Name ,
					article.Title ?? "---" ,
					article.LastCommentNumber);
			}
		}

		/// <summary>
		/// The interval group takes the digits before the seconds unit in the board's refusal text.
		/// </summary>
		private static readonly Regex reTooShort = new Regex(@"(?<interval>\d+)\s*(sec|秒)\s*(た|経)たないと書");

		public PostingForm(Ixrodor.Providers.ThreadManager manager)
		{
			service = manager.Service;
			this.manager = manager;
			// Set after InitializeComponent so that it overrides the designer's Transparent
			// background.
			InitializeComponent();
			tabBody.BackColor = SystemColors.Control;
			tabAttr.BackColor = SystemColors.Control;
		}

		/// <summary>
		/// The posting window of a live window: the manager hears of each comment the board took.
		/// </summary>
		internal PostingForm(PostingManager postManager, Ixrodor.Providers.ThreadManager manager)
			: this(manager)
		{
			this.postManager = postManager;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.author = new TextBox();
			this.mailto = new TextBox();
			this.body = new TextBox();
			this.postComment = new Button();
			this.articlelist = new ComboBox();
			this.antiburstTimer = new Timer(this.components);
			this.autoselect = new CheckBox();
			this.tabBody = new TabPage();
			this.tabAttr = new TabPage();
			Label label1 = new Label();
			Label label2 = new Label();
			TabControl tabControl1 = new TabControl();
			tabControl1.SuspendLayout();
			this.tabBody.SuspendLayout();
			this.tabAttr.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new Point(0 , 5);
			label1.Margin = new Padding(0);
			label1.Name = "label1";
			label1.Size = new Size(45 , 12);
			label1.TabIndex = 2;
			label1.Text = "名前(&N)";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new Point(0 , 24);
			label2.Margin = new Padding(12 , 0 , 0 , 0);
			label2.Name = "label2";
			label2.Size = new Size(50 , 12);
			label2.TabIndex = 4;
			label2.Text = "メール(&M)";
			// 
			// author
			// 
			this.author.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.author.Font = new Font("ＭＳ Ｐゴシック" , 9F , FontStyle.Regular , GraphicsUnit.Point , ((byte)(128)));
			this.author.HideSelection = false;
			this.author.Location = new Point(48 , 0);
			this.author.Margin = new Padding(3 , 0 , 3 , 0);
			this.author.Name = "author";
			this.author.Size = new Size(376 , 19);
			this.author.TabIndex = 3;
			this.author.TabStop = false;
			this.author.WordWrap = false;
			// 
			// mailto
			// 
			this.mailto.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.mailto.Font = new Font("ＭＳ Ｐゴシック" , 9F , FontStyle.Regular , GraphicsUnit.Point , ((byte)(128)));
			this.mailto.HideSelection = false;
			this.mailto.Location = new Point(48 , 21);
			this.mailto.Margin = new Padding(3 , 0 , 3 , 0);
			this.mailto.Name = "mailto";
			this.mailto.Size = new Size(376 , 19);
			this.mailto.TabIndex = 5;
			this.mailto.TabStop = false;
			this.mailto.Text = "sage";
			this.mailto.WordWrap = false;
			// 
			// body
			// 
			this.body.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.body.Font = new Font("ＭＳ Ｐゴシック" , 9F , FontStyle.Regular , GraphicsUnit.Point , ((byte)(128)));
			this.body.HideSelection = false;
			this.body.Location = new Point(0 , 0);
			this.body.Margin = new Padding(0 , 3 , 0 , 0);
			this.body.Multiline = true;
			this.body.Name = "body";
			this.body.ScrollBars = ScrollBars.Vertical;
			this.body.Size = new Size(369 , 39);
			this.body.TabIndex = 1;
			this.body.WordWrap = false;
			this.body.KeyDown += new KeyEventHandler(this.body_KeyDown);
			// 
			// postComment
			// 
			this.postComment.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			this.postComment.Location = new Point(372 , 0);
			this.postComment.Margin = new Padding(3 , 0 , 0 , 0);
			this.postComment.Name = "postComment";
			this.postComment.Size = new Size(55 , 39);
			this.postComment.TabIndex = 6;
			this.postComment.Text = "投稿(&W)";
			this.postComment.UseVisualStyleBackColor = true;
			this.postComment.Click += new EventHandler(this.postComment_Click);
			// 
			// articlelist
			// 
			this.articlelist.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.articlelist.DropDownStyle = ComboBoxStyle.DropDownList;
			this.articlelist.Enabled = false;
			this.articlelist.FormattingEnabled = true;
			this.articlelist.Location = new Point(51 , 41);
			this.articlelist.Margin = new Padding(0 , 2 , 0 , 0);
			this.articlelist.Name = "articlelist";
			this.articlelist.Size = new Size(376 , 20);
			this.articlelist.TabIndex = 7;
			this.articlelist.SelectionChangeCommitted += new EventHandler(this.articlelist_SelectionChangeCommitted);
			// 
			// antiburstTimer
			// 
			this.antiburstTimer.Interval = 200000;
			this.antiburstTimer.Tick += new EventHandler(this.antiburstTimer_Tick);
			// 
			// autoselect
			// 
			this.autoselect.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.autoselect.AutoSize = true;
			this.autoselect.Checked = true;
			this.autoselect.CheckState = CheckState.Checked;
			this.autoselect.Location = new Point(0 , 43);
			this.autoselect.Margin = new Padding(0 , 0 , 3 , 0);
			this.autoselect.Name = "autoselect";
			this.autoselect.Size = new Size(48 , 16);
			this.autoselect.TabIndex = 8;
			this.autoselect.Text = "自動";
			this.autoselect.UseVisualStyleBackColor = true;
			this.autoselect.CheckedChanged += new EventHandler(this.autoselect_CheckedChanged);
			// 
			// tabControl1
			// 
			tabControl1.Alignment = TabAlignment.Left;
			tabControl1.Controls.Add(this.tabBody);
			tabControl1.Controls.Add(this.tabAttr);
			tabControl1.Dock = DockStyle.Fill;
			tabControl1.Location = new Point(2 , 2);
			tabControl1.Margin = new Padding(0);
			tabControl1.Multiline = true;
			tabControl1.Name = "tabControl1";
			tabControl1.Padding = new Point(1 , 0);
			tabControl1.SelectedIndex = 0;
			tabControl1.Size = new Size(451 , 69);
			tabControl1.TabIndex = 9;
			// 
			// tabBody
			// 
			this.tabBody.BackColor = Color.Transparent;
			this.tabBody.Controls.Add(this.body);
			this.tabBody.Controls.Add(this.postComment);
			this.tabBody.Controls.Add(this.articlelist);
			this.tabBody.Controls.Add(this.autoselect);
			this.tabBody.Location = new Point(20 , 4);
			this.tabBody.Margin = new Padding(0);
			this.tabBody.Name = "tabBody";
			this.tabBody.Size = new Size(427 , 61);
			this.tabBody.TabIndex = 0;
			this.tabBody.Text = "本文";
			this.tabBody.UseVisualStyleBackColor = true;
			// 
			// tabAttr
			// 
			this.tabAttr.BackColor = Color.Transparent;
			this.tabAttr.Controls.Add(label1);
			this.tabAttr.Controls.Add(this.author);
			this.tabAttr.Controls.Add(label2);
			this.tabAttr.Controls.Add(this.mailto);
			this.tabAttr.Location = new Point(20 , 4);
			this.tabAttr.Margin = new Padding(0);
			this.tabAttr.Name = "tabAttr";
			this.tabAttr.Size = new Size(427 , 61);
			this.tabAttr.TabIndex = 1;
			this.tabAttr.Text = "属性";
			this.tabAttr.UseVisualStyleBackColor = true;
			// 
			// PostingForm
			// 
			this.AutoScaleDimensions = new SizeF(6F , 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(453 , 73);
			this.Controls.Add(tabControl1);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.KeyPreview = true;
			this.MinimumSize = new Size(0 , 110);
			this.Name = "PostingForm";
			this.Padding = new Padding(2 , 2 , 0 , 2);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "レス書き込み";
			this.TopMost = true;
			this.Deactivate += new EventHandler(this.PostingForm_Deactivate);
			this.Load += new EventHandler(this.PostingForm_Load);
			this.Activated += new EventHandler(this.PostingForm_Activated);
			this.FormClosing += new FormClosingEventHandler(this.PostingForm_FormClosing);
			tabControl1.ResumeLayout(false);
			this.tabBody.ResumeLayout(false);
			this.tabBody.PerformLayout();
			this.tabAttr.ResumeLayout(false);
			this.tabAttr.PerformLayout();
			this.ResumeLayout(false);
		}

		private void PostingForm_Load(object sender, EventArgs e)
		{
			// Fills the list before subscribing, so a join event finds items to compare against.
			DesktopBounds = Program.Preferences.OverlayWindow.PostingWindow.Position.GetProperBounds(DesktopBounds);
			updateArticleList(false);
			manager.OnJoinArticle += manager_OnJoinArticle;
		}

		private void PostingForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Detaches both the manager handler and the per-article handlers. If the window is
			// collapsed, the saved expanded size is stored rather than the shrunken one.
			manager.OnJoinArticle -= manager_OnJoinArticle;
			clearList();
			Rectangle bounds = DesktopBounds;
			if (savedCurSize != Size.Empty)
			{
				bounds.Size = savedCurSize;
			}
			Program.Preferences.OverlayWindow.PostingWindow.Position.Bounds = bounds;
		}

		protected override bool ProcessKeyPreview(ref System.Windows.Forms.Message m)
		{
			switch (m.Msg)
			{
			// Alt combinations arrive as system key-downs. Alt+N, Alt+M and Alt+B move focus, and
			// Alt+W posts, matching the label and button mnemonics.
			case 0x0104: // WM_SYSKEYDOWN
				{
					Keys key = (Keys)(int)m.WParam;
					switch (key)
					{
					case Keys.N:
						author.Focus();
						return true;
					case Keys.M:
						mailto.Focus();
						return true;
					case Keys.B:
						body.Focus();
						return true;
					}
					if (key == Keys.W)
					{
						postComment.PerformClick();
						return true;
					}
					return base.ProcessKeyPreview(ref m);
				}
			default:
				return base.ProcessKeyPreview(ref m);
			}
		}

		private void selectArticleIfFree(ArticleKey key)
		{
			// Does nothing if an item is already selected. updateArticleList calls it right after
			// Items.Clear, so the index is -1 there.
			if (articlelist.SelectedIndex >= 0)
			{
				return;
			}
			for (int i = 0 ; i < articlelist.Items.Count ; ++i)
			{
				if (key == ((ArticleListItem)articlelist.Items[i]).Key)
				{
					articlelist.SelectedIndex = i;
					return;
				}
			}
		}

		private void clearList()
		{
			foreach (ArticleListItem item in articlelist.Items)
			{
				// Pairs with setupList so that handlers don't pile up on articles across rebuilds.
				item.article.OnUpdatedLastCommentNumber -= new ArticleEventHandler(article_OnUpdatedLastCommentNumber);
			}
			articlelist.Items.Clear();
		}

		private void setupList()
		{
			foreach (ArticleListItem item in articlelist.Items)
			{
				item.article.OnUpdatedLastCommentNumber += new ArticleEventHandler(article_OnUpdatedLastCommentNumber);
			}
		}

		private void article_OnUpdatedLastCommentNumber(Article article)
		{
			// The event may fire off the UI thread, so the update is marshalled. Reassigning the
			// same item makes the ComboBox redraw its text with the new comment number.
			FormUtility.InvokeAsync(this , new MethodInvoker(() => {
				for (int i = 0 ; i < articlelist.Items.Count ; ++i)
				{
					ArticleListItem item = (ArticleListItem)articlelist.Items[i];
					if (item.article == article)
					{
						articlelist.Items[i] = item;
					}
				}
			}));
		}

		private void updateArticleList(bool reload)
		{
			// Remembers the selected thread so the rebuild keeps it if it is still monitored;
			// otherwise the first article is chosen.
			ArticleKey? selectedKey = null;
			if (articlelist.SelectedIndex >= 0)
			{
				selectedKey = ((ArticleListItem)articlelist.SelectedItem).Key;
			}

			clearList();

			Article[] articles = manager.GetMonitoringArticles().ToArray();

			articlelist.Items.AddRange(
			articles.Select(
				item => new ArticleListItem(item)
				).Cast<object>().ToArray());

			if (selectedKey.HasValue && articles.Select(item => item.Key).Contains(selectedKey.Value))
			{
				selectArticleIfFree(selectedKey.Value);
			}
			else if (articles.Length > 0)
			{
				selectArticleIfFree(articles[0].Key);
			}

			if (articlelist.SelectedIndex < 0 && articlelist.Items.Count > 0)
			{
				// Falls back to the first item when the list is not empty.
				articlelist.SelectedIndex = 0;
			}

			setupList();
		}

		private void startToCountDown()
		{
			// The interval is in seconds, and zero or less leaves the button enabled. For example,
			// 30 gives a 30000 ms timer.
			if (context.MinimumInterval <= 0)
			{
				return;
			}
			antiburstTimer.Interval = context.MinimumInterval * 1000;
			antiburstTimer.Start();
			postComment.Enabled = false;
			postComment.Text = "連投" + Environment.NewLine + "規制中";
		}

		private void postComment_Click(object sender, EventArgs e)
		{
			ArticleListItem item;
			if (session == null)
			{
				// Trims each line's trailing whitespace and drops trailing blank lines. For
				// example, "hi  ", "", "" becomes just "hi", and an all-blank body posts nothing.
				string[] message =
				body.Lines.Select(
					line => line.TrimEnd()
				).Reverse().SkipWhile(
					line => line.Length == 0
				).Reverse().ToArray();
				if (message.Length == 0)
				{
					return;
				}
				item = (ArticleListItem)articlelist.SelectedItem;
				session = service.CreatePostingSession(
					item.Desc ,
					author.Text ,
					mailto.Text ,
					message);
			}
			string txt = session.PostMessage(
				context , 
				Program.Preferences.Provider.Nichannel.WriteTimeoutAsTimeSpan , 
				Program.Preferences.Provider.Nichannel.WriteProxy);
			// A null reply counts as a communication failure: the list is rebuilt, the context
			// reset and the session dropped.
			if (txt == null)
			{
				MessageBox.Show(this , "通信に失敗しました。" , "エラー");
				updateArticleList(true);
				context.Reset();
				session = null;
			}
			else if (txt.Contains("<!-- 2ch_X:true -->") || txt.Contains("書きこみが終わりました"))
			{
				// The post manager hears of the post before the session is cleared.
				if (postManager != null)
				{
					postManager.Announce(session.ArticleDesc.Key, session.Body);
				}
				startToCountDown();
				body.Text = string.Empty;
				session = null;
				updateArticleList(true);
			}
			else if (txt.Contains("<!-- 2ch_X:cookie -->") || txt.Contains("クッキー確認"))
			{
				// Shows the text from the first "・" up to the next "</b>", with <br> turned into
				// newlines. Yes re-clicks with the same session; No closes the form. Without both
				// markers nothing happens, and the session is kept.
				int start = txt.IndexOf("・");
				int end = start >= 0 ? txt.IndexOf("</b>" , start) : -1;
				if (start >= 0 && end >= 0)
				{
					string msg = txt.Substring(start , end - start).Replace("<br>" , Environment.NewLine);
					DialogResult result = MessageBox.Show(this , msg.TrimEnd() , "投稿確認" , MessageBoxButtons.YesNo);
					if (result != DialogResult.Yes)
					{
						Close();
						return;
					}
					else
					{
						postComment.PerformClick();
						return;
					}
				}
			}
			else
			{
				var match = reTooShort.Match(txt);
				int interval;
				// On a failed match the group value is empty and TryParse fails, so control falls
				// through to the text checks.
				if (int.TryParse(match.Groups["interval"].Value , out interval))
				{
					context.MinimumInterval = interval;
					startToCountDown();
					MessageBox.Show(this , context.MinimumInterval + "秒規制です。" , "書き込み失敗");
					return;
				}
				if (txt.Contains("Proxy") || txt.Contains("プロクシ") || txt.Contains("プロキシ"))
				{
					// The proxy and access-ban cases keep both the session and the context.
					if (txt.Contains("ポートが開いて"))
					{
						MessageBox.Show(this , "プロクシと認識されたため、書き込みが拒否されました。" , "書き込み失敗");
						updateArticleList(true);
						return;
					}
				}
				if (txt.Contains("アクセス規制中"))
				{
					MessageBox.Show(this , "アクセス規制を受けています。" , "書き込み失敗");
					updateArticleList(true);
					return;
				}
				// This case drops the session but keeps the context.
				if (txt.Contains("超えて"))
				{
					MessageBox.Show(this , "レス数またはデータサイズが制限を越えています。" , "書き込み失敗");
					updateArticleList(true);
					session = null;
					return;
				}
				MessageBox.Show(this , "書き込みに失敗しました。" , "書き込み失敗");
				updateArticleList(true);
				context.Reset();
				session = null;
			}
		}

		private void body_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			case Keys.Return:
				if (e.Shift)
				{
					// Shift+Enter posts, while plain Enter still adds a line. SuppressKeyPress
					// stops the newline from being typed.
					e.Handled = true;
					e.SuppressKeyPress = true;
					postComment.PerformClick();
				}
				break;
			}
		}

		private void antiburstTimer_Tick(object sender, EventArgs e)
		{
			// One-shot: the first tick ends the countdown.
			antiburstTimer.Stop();
			postComment.Text = "投稿";
			postComment.Enabled = true;
		}

		private void PostingForm_Activated(object sender, EventArgs e)
		{
			if (savedCurSize != Size.Empty)
			{
				// Restores the size and minimum saved by Deactivate, then clears both to leave the
				// collapsed state.
				this.MinimumSize = savedMinSize;
				this.ClientSize = savedCurSize;
				savedMinSize = Size.Empty;
				savedCurSize = Size.Empty;

				Opacity = 1;
			}
		}

		private void PostingForm_Deactivate(object sender, EventArgs e)
		{
			// The guard keeps a repeated Deactivate from saving the collapsed size. MinimumSize is
			// cleared first so that the height can drop to zero.
			if (savedCurSize == Size.Empty)
			{
				savedMinSize = this.MinimumSize;
				savedCurSize = this.ClientSize;

				this.MinimumSize = Size.Empty;
				Size size = savedCurSize;
				size.Height = 0;
				ClientSize = size;
				Opacity = 0.5;
			}
		}

		private void articlelist_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// Picking a thread by hand drops the session, so the next post targets the new thread.
			session = null;
		}

		private void autoselect_CheckedChanged(object sender, EventArgs e)
		{
			articlelist.Enabled = !autoselect.Checked;
		}

		private void manager_OnJoinArticle(Article article)
		{
			FormUtility.InvokeAsync(this , new MethodInvoker(() => {
				if (!autoselect.Checked)
				{
					return;
				}
				Article[] ars = manager.GetMonitoringArticles();
				bool selCurArticle;
				if (articlelist.SelectedIndex < 0)
				{
					selCurArticle = true;
				}
				else
				{
					ArticleListItem item = (ArticleListItem)articlelist.SelectedItem;
					// The list is rebuilt only when nothing is selected or the selected thread is
					// no longer monitored.
					selCurArticle = !ars.Select(a => a.Key).Contains(item.Key);
				}
				if (selCurArticle)
				{
					// Clearing the selection stops updateArticleList from keeping the old key, so
					// it picks the first article.
					articlelist.SelectedIndex = -1;
					updateArticleList(true);
				}
			}));
		}

		/// <summary>
		/// Starts a reply: an anchor to the comment at the caret, and the comment's thread chosen.
		/// </summary>
		internal void ReplyTo(ArticleKey key, int number)
		{
			string anchor = ">>" + number + Environment.NewLine;
			// The caret is computed before the insert replaces the selection. For example, at 5
			// with ">>12" plus a two-character newline, it lands at 11.
			int caret = body.SelectionStart + anchor.Length;
			body.SelectedText = anchor;
			for (int i = 0 ; i < articlelist.Items.Count ; ++i)
			{
				// The session is dropped only when the selection actually changes.
				if (key == ((ArticleListItem)articlelist.Items[i]).Key && articlelist.SelectedIndex != i)
				{
					articlelist.SelectedIndex = i;
					session = null;
				}
			}
			body.Focus();
			body.Select(caret , 0);
		}

		public void UpdateArticleListAsync()
		{
			FormUtility.InvokeAsync(this , new MethodInvoker(() => {
				// Skips the rebuild while the form is disposing or when autoselect is off.
				if (Disposing)
				{
					return;
				}
				if (!autoselect.Checked)
				{
					return;
				}
				updateArticleList(true);
			}));
		}
	}
}
