/*
 * Runs the overlay against the shared server and checks its outside jobs end to end. Images are
 * PNGs written into the server's data folder, OverlayRun posts comments and drives menus, and the
 * tests poll with Live.Wait. Environment variables and working folders redirect outside output,
 * and they are reset in finally blocks or by using.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Frontend.Configuration;
using Ixrodor.Frontend.Views;
using Ixrodor.Frontend.Views.OverlayGdi;
using Ixrodor.Frontend.Views.OverlayGdi.Visualets;
using Ixrodor.Tests.Data;
using Ixrodor.Tests.Overlay;
using Ixrodor.Tests.Providers;
using Ixrodor.Tests.Viewer;
using Xunit;
using static Ixrodor.Tests.Overlay.OverlayRun;

namespace Ixrodor.Tests.Extras
{
	/// <summary>
	/// The overlay's jobs that reach outside it: linked images, NG files, read-aloud, MeCab, the
	/// product search and the supporter privilege.
	/// </summary>
	[Collection(StandInServer.Collection)]
	public class ExtrasJobTests
	{
		readonly StandInServer server;

		public ExtrasJobTests(StandInServer server)
		{
			this.server = server;
		}

		/// <summary>
		/// A PNG of that size served by the stand-in at http://img.example/NAME.
		/// </summary>
		byte[] Image(string name, int width, int height)
		{
			// The colour comes from the size, so images of different sizes differ in bytes and
			// MD5. Width and height must each be at most 255 for Color.FromArgb.
			using (var bitmap = new Bitmap(width, height))
			using (var stream = new MemoryStream())
			{
				using (var g = System.Drawing.Graphics.FromImage(bitmap))
					g.Clear(Color.FromArgb(width, height, 200));
				bitmap.Save(stream, ImageFormat.Png);
				// Written under the server's data folder at img.example/NAME, and the same bytes
				// are returned for comparing.
				var path = Path.Combine(server.Data, "img.example", name);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, stream.ToArray());
				return stream.ToArray();
			}
		}

		static bool Showing(OverlayRun run, int width, int height)
		{
			// True once the overlay's UrlImage has the given size, which is how the tests tell the
			// images apart.
			var image = run.Child<UrlImage>();
			return image.Width == width && image.Height == height;
		}

		[Fact]
		public void AnImageCommentShowsItsImageAndSavesItWhereThePreferencesSay()
		{
			using (var folder = new WorkingFolder())
			{
				var png = Image("a.png", 100, 50);
				using (var run = new OverlayRun(server, "eximg", p => { p.SaveImage = true; p.SaveImagePath = "saved"; p.GroupImagesByBoard = true; }))
				{
					run.Post("i1", "これ http://img.example/a.png");
					Assert.True(Live.Wait(() => Showing(run, 100, 50), 30));
					// The day folder uses local time moved back 4.5 hours, so an image saved at
					// 03:00 goes into the previous day's folder. Board grouping adds the board
					// name below that folder.
					var saved = Path.Combine(folder.Path, "saved", DateTime.Now.AddHours(-4.5).ToString("yyyy-MM-dd"), "eximg", "a.png");
					Assert.Equal(png, File.ReadAllBytes(saved));

					// Saved also while images aren't shown.
					Program.Preferences.OverlayWindow.ShowImage = false;
					Image("b.png", 60, 30);
					run.Post("i2", "あれ http://img.example/b.png");
					Assert.True(Live.Wait(() => File.Exists(Path.Combine(Path.GetDirectoryName(saved), "b.png")), 30));
				}
			}
		}

		[Fact]
		public void TheStartDeletesSavedImagesPastTheDaysToHoldThem()
		{
			using (new WorkingFolder())
			{
				// A long-past day folder must be deleted at startup, while today's folder is kept
				// under the 7-day hold.
				Directory.CreateDirectory(Path.Combine("images", "2000-01-01"));
				var recent = Path.Combine("images", DateTime.Now.ToString("yyyy-MM-dd"));
				Directory.CreateDirectory(recent);
				File.WriteAllText("boardlist.xml", "<bookmark />");
				Program.Preferences = new Preferences { DeleteExpiredImages = true, DaysToHoldSavedImages = 7, AllowToDeleteImagesWithoutConfirm = true, DeleteImagesCompletely = true };
				StartupForm form = null;
				// Forms need an STA thread with its own message loop. The form is closed through
				// Invoke on that thread, and the thread must end within 30 s.
				var ui = new Thread(() => Application.Run(form = new StartupForm()));
				ui.SetApartmentState(ApartmentState.STA);
				ui.Start();
				Assert.True(Live.Wait(() => !Directory.Exists(Path.Combine("images", "2000-01-01")), 30));
				Assert.True(Directory.Exists(recent));
				form.Invoke(new MethodInvoker(form.Close));
				Assert.True(ui.Join(TimeSpan.FromSeconds(30)));
			}
		}

		[Fact]
		public void AnImageInTheNgFileIsNotShown()
		{
			using (new WorkingFolder())
			{
				// NGFiles.txt (Shift_JIS): each file's MD5 in base32hex, '*', a comment. The list is
				// read once, when first used; it is read again here, in this folder.
				var md5 = MD5.Create().ComputeHash(Image("ng.png", 80, 40));
				var base32 = new StringBuilder();
				// Groups of 5 bits start at 0, 5, …, 130, giving 27 characters. Bits past the
				// 128-bit digest read as 0, bits are taken most significant first, and each group
				// indexes the 32-character alphabet.
				for (int bit = 0; bit < 135; bit += 5)
					base32.Append("0123456789ABCDEFGHIJKLMNOPQRSTUV"[Enumerable.Range(bit, 5).Aggregate(0, (v, b) => v * 2 + (b < 128 && (md5[b / 8] & (0x80 >> b % 8)) != 0 ? 1 : 0))]);
				// The same file listed twice is one record.
				File.WriteAllText("NGFiles.txt", base32 + "*見たくない画像\n" + base32 + "*見たくない画像\n", Encoding.GetEncoding("shift_jis"));
				typeof(NgFilesDatabase).TypeInitializer.Invoke(null, null);
				Assert.Equal(1, NgFilesDatabase.RecordCount);
				Image("ok.png", 60, 30);
				try
				{
					using (var run = new OverlayRun(server, "exng"))
					{
						run.Post("n1", "http://img.example/ng.png");
						run.Post("n2", "http://img.example/ok.png");
						var image = run.Child<UrlImage>();
						// ngDetectCount is private, so reflection reads how many images were
						// blocked; one is expected.
						var blocked = typeof(UrlImage).GetField("ngDetectCount", BindingFlags.NonPublic | BindingFlags.Instance);
						// The two downloads run side by side: either may end first.
						Assert.True(Live.Wait(() => Showing(run, 60, 30) && (int)blocked.GetValue(image) == 1, 30));
					}
				}
				finally
				{
					File.Delete("NGFiles.txt");
					// Reruns the static initializer without the file, so later tests start from a
					// list without this entry.
					typeof(NgFilesDatabase).TypeInitializer.Invoke(null, null);
				}
			}
		}

		[Fact]
		public void CommentsAreReadAloudWhileTheMenuIsOn()
		{
			var spoken = Path.GetTempFileName();
			// The test reads the spoken text from the file this variable names.
			Environment.SetEnvironmentVariable("BOUYOMICHAN_OUT", spoken);
			try
			{
				using (var run = new OverlayRun(server, "exyomi", p => p.OverlayWindow.BouyomichanEnabled = false))
				{
					run.Post("y1", "黙って流れる");
					Assert.True(Live.Wait(() => run.Comment("黙って流れる") != null, 30));
					// Turning the menu item on sets the preference. Only comments posted after
					// that are expected in the file.
					run.Click("棒読みちゃんと連携");
					Assert.True(Program.Preferences.OverlayWindow.BouyomichanEnabled);
					run.Post("y2", "読み上げる");
					Assert.True(Live.Wait(() => File.ReadAllText(spoken).Contains("読み上げる"), 30));
					Assert.DoesNotContain("黙って流れる", File.ReadAllText(spoken));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("BOUYOMICHAN_OUT", null);
				File.Delete(spoken);
			}
		}

		[Fact]
		public void SimilarCommentsAreCondensedWithMeCabOn()
		{
			using (var run = new OverlayRun(server, "exmecab", p => p.LiveWindowPref.UseMeCab = true))
			{
				run.Post("m1", "今日の試合は最高に面白かった");
				Assert.True(Live.Wait(() => run.Comment("今日の試合") != null, 30));
				// This comment has the same words as the first one, reordered, and is expected to
				// be marked as condensed. The first comment and the unrelated one are not.
				run.Post("m2", "試合最高だった今日は");
				run.Post("m3", "全然違う話題です");
				Assert.True(Live.Wait(() => run.Comment("試合最高") != null && run.Comment("全然違う") != null, 30));
				Assert.False(run.Comment("今日の試合").Tag.Condence);
				Assert.True(run.Comment("試合最高").Tag.Condence);
				Assert.False(run.Comment("全然違う").Tag.Condence);
			}
		}

		[Fact]
		public void TheProductSearchListsTheItemsFound()
		{
			var items = Path.GetTempFileName();
			File.WriteAllText(items, "<Items>" + Item("4000000001", "Books", "野球の本") + Item("4000000002", "DVD", "野球の名場面") + Item("4000000003", "Books", "料理の本") + "</Items>");
			// The search is expected to take its results from the XML file this variable names. 野球
			// matches two of the three titles.
			Environment.SetEnvironmentVariable("AMAZON_ITEMS", items);
			try
			{
				using (var run = new OverlayRun(server, "exshop"))
				{
					run.Click("関連商品を紹介");
					ProductForm form = null;
					Assert.True(Live.Wait(() => (form = Application.OpenForms.OfType<ProductForm>().FirstOrDefault()) != null, 10));
					run.Do(() =>
					{
						// The form's controls are private fields, so they are reached with Field.
						Field<TextBox>(form, "keywords").Text = "野球";
						Field<Button>(form, "searchButton").PerformClick();
					});
					var rows = Field<DataGridView>(form, "searchResult").Rows.Cast<DataGridViewRow>();
					Assert.Equal(new[] { "野球の本", "野球の名場面" }, rows.Select(r => r.Cells["商品タイトル"].Value).ToArray());
					Assert.Equal("2 件ヒットしました。", Field<ToolStripStatusLabel>(form, "status").Text);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("AMAZON_ITEMS", null);
				File.Delete(items);
			}
		}

		static string Item(string asin, string index, string title)
		{
			// SearchIndex and ProductGroup both take index, and the detail URL is built from the
			// item code.
			return string.Format("<Item SearchIndex=\"{1}\"><ASIN>{0}</ASIN><DetailPageURL>http://www.amazon.co.jp/dp/{0}</DetailPageURL><ItemAttributes><ProductGroup>{1}</ProductGroup><Title>{2}</Title></ItemAttributes></Item>", asin, index, title);
		}

		[Fact]
		public void TheSupporterOnlySwitchStaysOffAfterRefusalAndWorksForTheTrialsTwentySecondsOnce()
		{
			using (var run = new OverlayRun(server, "exsup", p => p.OverlayWindow.TransparentMouse = true))
			{
				// A listed application in front turns click-through off only with the privilege.
				var foreground = typeof(OverlayForm).GetMethod("foretrack_OnDedicatedApplicationForeground", BindingFlags.NonPublic | BindingFlags.Instance);
				// Wrong credentials leave no privilege, so click-through stays on.
				Assert.NotEqual(true, AccountManager.CheckAccount("fan@example.jp", "secret"));
				Assert.Equal(Privileges.None, AccountManager.CurrentPrivileges);
				run.Do(() => foreground.Invoke(run.Form, new object[] { "TVTest.exe" }));
				Assert.True(Program.Preferences.OverlayWindow.TransparentMouse);

				// The temporary privilege can be taken only once; the second call is refused.
				Assert.True(AccountManager.EnableTemporarily());
				Assert.False(AccountManager.EnableTemporarily());
				run.Do(() => foreground.Invoke(run.Form, new object[] { "TVTest.exe" }));
				Assert.False(Program.Preferences.OverlayWindow.TransparentMouse);
				Assert.Null(run.Get<ControlForm>("ctrlForm"));
				// With no listed application in front, click-through turns back on.
				run.Do(() => foreground.Invoke(run.Form, new object[] { null }));
				Assert.True(Program.Preferences.OverlayWindow.TransparentMouse);

				// The trial's Forward privilege is expected to lapse within 25 s. After that, the
				// listed application no longer turns click-through off.
				Assert.True(Live.Wait(() => !AccountManager.IsPermitted(Privileges.Forward), 25));
				run.Do(() => foreground.Invoke(run.Form, new object[] { "TVTest.exe" }));
				Assert.True(Program.Preferences.OverlayWindow.TransparentMouse);
			}
		}
	}
}
