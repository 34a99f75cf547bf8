using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using System.Drawing;
using Brush = Ixrodor.Gfx.Brush;


namespace Ixrodor {
	namespace Frontend {
		namespace Visualets {

			public static class NgFilesDatabase
			{
				private static readonly Dictionary<NgFileSignature, NgFileRecord> records = new Dictionary<NgFileSignature, NgFileRecord>();
				private static readonly MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

				static NgFilesDatabase()
				{
					// A missing or malformed list leaves the table holding whatever was read so
					// far, possibly nothing, and IsMatch then matches nothing.
					try {
						string fileName = "NGFiles.txt";
						if (!File.Exists(fileName)) {
							fileName = "NGFiles.Default.txt";
						}
						using (var sr = new StreamReader(fileName, Encoding.GetEncoding("shift_jis")))
						{
							// Reading stops at the first empty line; later entries are ignored.
							for (string line; (line = sr.ReadLine()) != null && line != ""; )
							{
								var record = NgFileRecord.ParseLine(line);
								// A duplicate signature throws from Add, which is not caught here
								// and fails type initialisation.
								records.Add(record.Signature, record);
							}
						}
					}
					catch (IOException) { }
					catch (FormatException) { }
				}

				public static int RecordCount { get { return records.Count; } }

				/// <summary>
				/// Returns the record's comment for a listed file, or null when the hash is not
				/// listed.
				/// </summary>
				public static string IsMatch(byte[] data)
				{
					if (records.Count == 0) return null;
					// One MD5 instance is shared; ComputeHash on it is not thread-safe, so calls
					// must not overlap.
					var hash = md5.ComputeHash(data);
					var signature = new NgFileSignature(hash);
					NgFileRecord record;
					if (records.TryGetValue(signature, out record)) {
						return record.Comment;
					}
					return null;
				}
			}

			sealed class Motherlet : Visualet
			{
				public bool HasFocus;
				public bool AlwaysOnTop;

				public Motherlet(DataManager manager, DataScheduler scheduler)
				{
					// The first argument is the draw order; negative layers sit under the controls
					// and Logo at +40 is topmost.
					AddChild(-15, new UrlImage(manager));
					AddChild(-10, new AsciiArt(manager));

					AddChild(+10, new ControlBox(this));
					AddChild(+20, new CornerBox(-1, -1));
					AddChild(+20, new CornerBox(-1, +1));
					AddChild(+20, new CornerBox(+1, -1));
					AddChild(+20, new CornerBox(+1, +1));
					AddChild(+29, new Warnings(manager));
					AddChild(+40, new Logo());
					// Borders is created first because DelayGraph and Status take it to decide
					// their visibility.
					var borders = new Borders(this);
					AddChild(+30, borders);
					AddChild(+5, new DelayGraph(scheduler, borders));
					AddChild(+25, new Status(manager.ChannelManager, borders));
				}

				protected override void Draw(DrawContext context)
				{
					context.Context.Clear();
				}
			}

			/// <summary>遅延を表示する</summary>
			sealed class DelayGraph : Visualet
			{
				readonly DataScheduler scheduler;
				readonly Borders borders;

				TextFormat tfStatus;
				Brush brushWhite;
				Brush brushBlack;

				public DelayGraph(DataScheduler scheduler, Borders borders)
				{
					this.scheduler = scheduler;
					this.borders = borders;
				}

				protected override void DisposeSelf()
				{
					BindSurface(null, null, null);
				}
				protected override void BindSurface(Device device, Canvas canvas, Surface surface)
				{
					// Resources are recreated for each new surface and all released when the
					// surface is null.
					Utility.DisposeIfNotNull(tfStatus);
					Utility.DisposeIfNotNull(brushBlack);
					Utility.DisposeIfNotNull(brushWhite);
					tfStatus = null;
					brushBlack = null;
					brushWhite = null;
					if (surface != null) {
						tfStatus = device.CreateTextFormat("ＭＳ Ｐゴシック", FontWeight.Regular, 16F);
						brushBlack = surface.CreateBrush(Color.Black);
						brushWhite = surface.CreateBrush(Color.White);
					}
				}

				protected override bool LayoutSelf(Visualet mother, long time)
				{
					MoveTo(12, 12);
					SizeTo(120, 64);
					return true;
				}

				protected override void Draw(Context g, Point cursorpos, long time)
				{
					// The delay shows when the preference is on or when the borders are visible.
					if (!Program.Preferences.OverlayWindow.DrawCommentDelay
						&& (borders == null || !borders.Visible))
					{
						return;
					}
					
					var delay = scheduler.CurrentDelay.TotalSeconds;
					var str = string.Format("遅延: {0:0.0} 秒", delay);
					g.DrawEdgedText(str, tfStatus, brushWhite, brushBlack, 1F, 1F);
				}
			}
		}   /* namespace */
	}   /* namespace */
}   /* namespace */
