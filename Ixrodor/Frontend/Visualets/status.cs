/*
 * Draws the chat monitoring state as outlined text lines stacked upward from the bottom of its
 * parent's area. The ThreadManager update event, subscribed in the constructor and removed on
 * dispose, stores the latest candidate and monitored arrays that Draw reads. The font and brushes
 * exist only while a surface is bound.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Ixrodor.Providers;

namespace Ixrodor.Frontend.Visualets
{
	/// <summary>チャットの監視状況を表示するビジュアレットです。</summary>
	internal sealed class Status : Visualet
	{
		private readonly ThreadManager manager;
		private readonly Borders borders;

		private TextFormat tfTitle;
		private Brush brushBlack;
		private Brush brushDGray;
		private Brush brushWhite;

		private MonitoringArticle[] candidates;
		private Article[] monitorings;

		/// <summary>ステータスビジュアレットのインスタンスを初期化します。</summary>
		public Status(ThreadManager manager, Borders borders)
		{
			this.manager = manager;
			this.borders = borders;

			this.manager.OnUpdateMonitoringStatus += this.manager_OnUpdateMonitoringStatus;
		}

		///<summary>関連するリソースを開放します。</summary>
		protected override void DisposeSelf()
		{
			// Binding a null surface releases the font and brushes.
			this.BindSurface(null, null, null);

			this.manager.OnUpdateMonitoringStatus -= this.manager_OnUpdateMonitoringStatus;
		}

		///<summary>チャットの監視状況が変化したときに呼び出されます。</summary>
		private void manager_OnUpdateMonitoringStatus(MonitoringArticle[] candidates, Article[] monitorings)
		{
			this.candidates = candidates;
			this.monitorings = monitorings;
		}


		///<summary>表示面をアタッチしたときに呼び出されます。</summary>
		protected override void BindSurface(Device device, Canvas canvas, Surface surface)
		{
			// Old resources are always released first, so rebinding does not leak, and a null
			// surface leaves all four fields null.
			this.tfTitle.DisposeIfNotNull();
			this.brushBlack.DisposeIfNotNull();
			this.brushWhite.DisposeIfNotNull();
			this.brushDGray.DisposeIfNotNull();

			this.tfTitle = null;
			this.brushBlack = null;
			this.brushWhite = null;
			this.brushDGray = null;

			if (surface != null)
			{
				this.tfTitle = device.CreateTextFormat("ＭＳ Ｐゴシック", FontWeight.Regular, 16);
				this.brushBlack = surface.CreateBrush(Color.Black);
				this.brushWhite = surface.CreateBrush(Color.White);
				this.brushDGray = surface.CreateBrush(Color.DarkGray);
			}
		}

		///<summary>レイアウトを初期化して継続するかどうか調べます。</summary>
		protected override bool LayoutSelf(Visualet mother, long time)
		{
			this.SizeTo(mother.Width, mother.Height);
			return true;
		}

		protected override void Draw(Context g, Point cursorpos, long time)
		{
			// Nothing is drawn unless monitoring articles are enabled or the borders are visible.
			if (!Program.Preferences.OverlayWindow.ShowMonitoringArticles)
				if (this.borders == null || !this.borders.Visible)
					return;

			var lines = new List<string>();
			var texts = new List<Brush>();
			var edges = new List<Brush>();

			if (Program.Preferences.OverlayWindow.ShowAllComments)
			{
				lines.Add("《 P2Pで受信したレスは全て表示しています 》");
				texts.Add(this.brushWhite);
				edges.Add(this.brushBlack);
			}


			if (this.candidates == null)
			{
				lines.Add("《 スレッド選択エンジンの処理を待っています 》");
				texts.Add(this.brushWhite);
				edges.Add(this.brushBlack);
			}
			else
			{
				// Monitored candidates are listed in white; at most three other candidates are
				// listed in dark gray and the rest are skipped.
				int dark = 0;

				foreach (var cand in this.candidates)
				{
					bool fixed_ = this.monitorings.FirstOrDefault(m => m.Key == cand.Key) != null;

					if (fixed_)
					{
						lines.Add(string.Format("{0} ({1})", cand.Title, cand.LastCommentNumber));
						texts.Add(this.brushWhite);
					}
					else if(dark < 3)
					{
						lines.Add(string.Format("{0} ({1})", cand.Title, cand.LastCommentNumber));
						texts.Add(this.brushDGray);
						dark++;
					}

					// While the manager is migrating and blinking is enabled, the edge brush turns
					// dark gray.
					if (Program.Preferences.OverlayWindow.BlinkOnSwitchingArticle && manager.Migrating)
						edges.Add(this.brushDGray);
					else
						edges.Add(this.brushBlack);
				}
			}

			// Lists are reversed because index 0 is drawn lowest, so the first line added ends up
			// on top.
			lines.Reverse();
			texts.Reverse();
			edges.Reverse();

			var tf = this.tfTitle;
			int i = 0;

			foreach (var l in lines)
			{
				var text = texts[i];
				var edge = edges[i];

				// Each line steps up by the font height plus 4 from a 12 pixel bottom margin: a
				// height of 400 with a 16 pixel font puts index 0 at 368 and index 1 at 348.
				float y = this.Size.Height - 12 - (tf.Height + 4) * (i + 1);
				g.DrawEdgedText(l, tf, text, edge, 16, y, 1.5f);
				i++;
			}
		}
	}
}
