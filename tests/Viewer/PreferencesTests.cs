/*
 * Tests for the viewer's preferences. One test writes preferences in a fresh temporary working
 * folder and reads them back as a second run would. The other runs NG filters on hand-built
 * messages. ProcessMessage drops a message by setting the ref argument to null.
 */
using System;
using System.Drawing;
using Ixrodor.Frontend;
using Ixrodor.Frontend.Configuration;
using Ixrodor.Frontend.Configuration.NgFilter;
using Ixrodor.Frontend.Configuration.Settings;
using Ixrodor.Providers;
using Xunit;

namespace Ixrodor.Tests.Viewer
{
	public class PreferencesTests
	{
		[Fact]
		public void PreferencesChangedInOneRunAreReadInTheNext()
		{
			using (new WorkingFolder())
			{
				// In an empty folder, Read gives the defaults, so the live chat mode starts as
				// Overlay.
				var run1 = Preferences.Read();
				Assert.Equal(LiveChatMode.Overlay, run1.MainWindow.LiveChatMode);
				run1.MainWindow.LiveChatMode = LiveChatMode.Balloon;
				run1.MainWindowPref.Bounds = new Rectangle(10, 20, 300, 400);
				run1.OverlayWindow.ViewStyle = ViewStyle.Bubble;
				run1.OverlayWindow.Font.Size = 32;
				run1.OverlayWindow.FontColor = Color.Yellow;
				run1.BalloonWindow.Position = BalloonPosition.TopLeft;
				run1.NgSettings.AddNgId("abcd1234", LiveChatMode.ALL);
				Assert.True(run1.Write());

				var run2 = Preferences.Read();
				Assert.Equal(LiveChatMode.Balloon, run2.MainWindow.LiveChatMode);
				// With bounds saved, GetProperBounds returns them as written.
				Assert.Equal(new Rectangle(10, 20, 300, 400), run2.MainWindowPref.GetProperBounds(Rectangle.Empty));
				Assert.Equal(ViewStyle.Bubble, run2.OverlayWindow.ViewStyle);
				Assert.Equal(32f, run2.OverlayWindow.Font.Size);
				// Colors are compared by ARGB, since a read-back color need not be the named
				// Color.Yellow, and Color equality also compares names.
				Assert.Equal(Color.Yellow.ToArgb(), run2.OverlayWindow.FontColor.ToArgb());
				Assert.Equal(BalloonPosition.TopLeft, run2.BalloonWindow.Position);
				Assert.Equal("abcd1234", Assert.Single(run2.NgSettings.Filters).Expression);
			}
		}

		static Message Comment(string hash, string body)
		{
			var comment = new Comment(1, DateTime.UtcNow, new[] { body }, null, CommentType.Normal);
			// No thread is involved, so the key is ArticleKey.Invalid. The hash goes in the slot
			// the ID filter matches.
			return new Message(ArticleKey.Invalid, new CommentContents(comment, null, null, hash, null));
		}

		[Fact]
		public void NgFiltersDropInTheirModesAndIdFiltersLastTheDay()
		{
			var ng = new NgSettings();
			ng.AddNgId("abcd1234", LiveChatMode.ALL);
			ng.AddNgWord("ほげ", LiveChatMode.Balloon);

			var m = Comment("abcd1234", "こんにちは");
			ng.ProcessMessage(LiveChatMode.Overlay, ref m);
			Assert.Null(m);
			m = Comment("efgh5678", "ほげほげ");
			// The word filter applies only in Balloon mode, so in Overlay the message survives.
			ng.ProcessMessage(LiveChatMode.Overlay, ref m);
			Assert.NotNull(m);
			ng.ProcessMessage(LiveChatMode.Balloon, ref m);
			Assert.Null(m);

			// Filters[0] is the ID filter, added first. Dating it a day back makes
			// RemoveObsoleteFilters drop it while the word filter stays.
			ng.Filters[0].UpdateUtcTime = DateTime.UtcNow.AddDays(-1);
			ng.RemoveObsoleteFilters();
			Assert.Equal(NgTarget.Body, Assert.Single(ng.Filters).Target);
		}
	}
}
