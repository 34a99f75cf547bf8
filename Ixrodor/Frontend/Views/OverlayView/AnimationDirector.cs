/*
 * Connects the message scheduler to the overlay animator. The constructor hooks the scheduler's
 * enqueue and schedule events and the form's closing, queues a live designer for the saved view
 * style, then starts the scheduler. Enqueued messages are filtered by the NG settings and cleaned
 * of anchors and blank lines. Scheduled messages go to the current designer. Designer swaps and
 * font rebuilds run as callbacks given to the animator's InvokeAsync, which supplies the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Ixrodor.Frontend.LiveDesigners;

namespace Ixrodor.Frontend.Views.OverlayView {

	class AnimationDirector : DisposableImpl {

		readonly OverlayForm form;
		readonly DataManager manager;
		readonly DataScheduler scheduler;
		readonly Ixrodor.Overlay.OverlayAnimator controller;
		readonly LiveDesignerFactory[] factories;
		/// <summary>
		/// Replaced only inside InvokeAsync callbacks and null until the first one runs, so
		/// messages scheduled before then are skipped.
		/// </summary>
		LiveDesigner curdesigner;

		static Ixrodor.Frontend.Configuration.Settings.OverlayWindow Settings {
			get {	// dup!
				return Program.Preferences.OverlayWindow;
			}
		}

		public AnimationDirector( DataManager manager, DataScheduler scheduler, OverlayForm form, Ixrodor.Overlay.OverlayAnimator controller ) {

			this.form     = form;
			this.manager  = manager;
			this.scheduler = scheduler;
			this.controller = controller;
			// CreateNewLiveDesigner needs exactly one factory per view style, because Single
			// throws on none or several.
			this.factories = DiFramework.Container.GetResponsibleArray<LiveDesignerFactory>();

			this.scheduler.OnEnqueue  += this.scheduler_OnEnqueue;
			this.scheduler.OnSchedule += this.scheduler_OnSchedule;
			this.form.FormClosing     += this.OverlayForm_FormClosing;
			// When AutoImmigrate is off, leaving an article closes the overlay form.
			if ( !this.manager.ChannelManager.AutoImmigrate ) {
				this.manager.ChannelManager.OnExitArticle += ChannelManager_OnDropArticle;
			}

			this.SetViewStyle( Settings.ViewStyle );

			this.scheduler.Start();
		}

		protected override void DisposeImpl() {
			Console.WriteLine( "OverlayController.DisposeImpl" );
			this.manager.Dispose();
			this.scheduler.Dispose();
		}

		void OverlayForm_FormClosing( object sender, FormClosingEventArgs e ) {
			try {
				// Errors from Shutdown are swallowed so the form still closes.
				this.manager.Shutdown();
			}
			catch {
			}
		}

		public float FontSize {
			get {
				return Settings.Font.Size;
			}
			// The setting is stored at once, and fonts are rebuilt later in the animator's
			// callback.
			set {
				Settings.Font.Size = value;
				controller.InvokeAsync( ( c, device ) => {
					BuildFont( device );
				} );
			}
		}
		public void SetViewStyle( ViewStyle value ) {
			var motherlet = controller.Motherlet;

			// The new designer is produced before the old one is removed, so a throwing factory
			// leaves the current designer in place. The new designer is inserted as child 0.
			controller.InvokeAsync( ( c, device ) => {
				var newlet = CreateNewLiveDesigner( device, value );
				if ( curdesigner != null ) {
					motherlet.RemoveChild( curdesigner );
					curdesigner.Dispose();
				}
				curdesigner = newlet;

				BuildFont( device );	// need by calcPostRegion.

				motherlet.AddChild( 0, curdesigner );
			} );
		}
		void BuildFont( Ixrodor.Gfx.Device device ) {
			if ( curdesigner == null ) return;

			var normalFont = curdesigner.NormalFont ?? null;
			curdesigner.RefreshFont( device, normalFont );

			// Each rebuild also copies frame rate and spin slice from the designer's settings, so
			// switching style applies them.
			controller.FrameRate = curdesigner.Settings.FrameRate;
			controller.SpinSlice = curdesigner.Settings.Spinning;
		}
		void ChannelManager_OnDropArticle( Article article ) {
			FormUtility.InvokeAsync( form, () => {
				form.Close();
			} );
		}
		LiveDesigner CreateNewLiveDesigner( Ixrodor.Gfx.Device device, ViewStyle style ) {
			return factories.Where( e => e.ViewStyle == style ).Single()
				.Produce( device );
		}
		void OverlayForm_FrameRateChanged( int value ) {
			if ( value < 0 ) {
				return;
			}
			this.curdesigner.Settings.FrameRate = value;
		}

		static readonly Regex reAnchor = new Regex( @">>\d+(-\d+)?(,\d+(-\d+)?)*(なら)?", RegexOptions.ExplicitCapture | RegexOptions.Compiled );
		/// <summary>
		/// Always returns null. A message is dropped by setting msg to null, either in the NG
		/// processing or when more than MaxNumberOfLines lines remain. With anchors removed and
		/// blank lines kept, {"", "&gt;&gt;12 hi", ""} gives " hi", then "hi", then the outer
		/// blanks are skipped, leaving {"hi"}.
		/// </summary>
		object scheduler_OnEnqueue( ref Message msg, DateTime localTime ) {
			Program.Preferences.NgSettings.ProcessMessage( LiveChatMode.Overlay, ref msg );
			if ( msg == null ) {
				return null;
			}
			IEnumerable<string> lines = msg.Body;

			if ( Program.Preferences.OverlayWindow.RemoveAnchors ) lines = lines.Select( line => reAnchor.Replace( line, "" ) );
			lines = lines.Select( line => line.Trim() );
			if ( Program.Preferences.OverlayWindow.RemoveBlankLines ) lines = lines.Where( line => line.Length > 0 );
			else lines = lines.SkipWhile( line => line.Length == 0 )	// 最初と最後が連続する空行にならないように
							  .Reverse()
							  .SkipWhile( line => line.Length == 0 )
							  .Reverse();
			// ToArray runs the lazy chain once, so the count below is checked on the cleaned body.
			msg.Body = lines.ToArray();

			if ( msg.Body.Length > Program.Preferences.OverlayWindow.MaxNumberOfLines ) {
				msg = null;
			}
			return null;
		}
		void scheduler_OnSchedule( Message msg, object state ) {
			if ( Disposed ) {
				return;
			}
			// A local copy, so a designer swap during this call cannot change it between the check
			// and the use.
			var curdesigner = this.curdesigner;
			if ( curdesigner != null ) {
				var whole = string.Join( Environment.NewLine, msg.Body );
				curdesigner.Receive( msg, whole );
			}
		}
		public void DumpStatus( Dictionary<string, string> status ) {
			manager.ReportStatus( status, SubsystemType.Installed );
			manager.ReportStatus( status, SubsystemType.Communication );
			manager.ReportStatus( status, SubsystemType.Controllers );
		}
	}

}
