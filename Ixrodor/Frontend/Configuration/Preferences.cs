namespace Ixrodor.Frontend.Configuration
{
	using System.IO;
	using System.Xml.Serialization;
	using Ixrodor.Frontend.Configuration.Settings;
	using Ixrodor.Gfx;
	using Ixrodor.Gfx.DirectX.CodePack;
	using Ixrodor.Win32;

	/// <summary>
	/// The Gfx device the overlay draws with: Direct3D 10.1 (DxDevice2) or the software WIC
	/// bitmaps (DxDevice1).
	/// </summary>
	public enum GraphicsMode
	{
		Direct3D,
		Imaging,
	}

	/// <summary>
	/// The viewer's preferences, kept in preferences.xml beside the hosting program's
	/// settings.xml.
	/// </summary>
	[XmlRoot("preferences")]
	public class Preferences
	{
		/// <summary>
		/// The start window's pair (Ixrodor.Configuration) and the live windows' settings both use
		/// the XML type names "livewindow" and "ViewStyle"; the pair's are renamed here so that one
		/// serializer takes both.
		/// </summary>
		private static XmlSerializer CreateSerializer()
		{
			var overrides = new XmlAttributeOverrides();
			overrides.Add(typeof(Ixrodor.Configuration.LiveWindow),
				new XmlAttributes { XmlType = new XmlTypeAttribute("livewindowpref") });
			overrides.Add(typeof(Ixrodor.Configuration.ViewStyle),
				new XmlAttributes { XmlType = new XmlTypeAttribute("viewstylepref") });
			return new XmlSerializer(typeof(Preferences), overrides);
		}

		public static Preferences Read()
		{
			XmlSerializer		ser;

			ser	= CreateSerializer();
			try
			{
				using (Stream in_file = new FileStream ("preferences.xml", FileMode.Open))
					return (Preferences) ser.Deserialize (in_file);
			}
			catch
			{
				return new Preferences ();
			}
		}

		public bool Write()
		{
			lock (typeof (Preferences))
			{
				XmlSerializer ser;
				ser = CreateSerializer();
				try
				{
					// Written to a temporary file first and then rotated in, keeping up to three
					// older copies (preferences-1 to preferences-3).
					using (Stream ou = new FileStream ("preferences-0.xml", FileMode.Create))
						ser.Serialize (ou, this);

					if (File.Exists ("preferences-2.xml"))
					{
						if (File.Exists ("preferences-3.xml"))
							File.Delete ("preferences-3.xml");

						File.Move ("preferences-2.xml", "preferences-3.xml");
					}

					if (File.Exists ("preferences-1.xml"))
						File.Move ("preferences-1.xml", "preferences-2.xml");

					if (File.Exists("preferences.xml"))
						File.Move ("preferences.xml", "preferences-1.xml");

					File.Move		("preferences-0.xml", "preferences.xml");

					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		// Windows.

		[XmlElement ("mainwindowpref")]
		public Ixrodor.Configuration.MainWindow MainWindowPref = new Ixrodor.Configuration.MainWindow ();

		[XmlElement ("livewindowpref")]
		public Ixrodor.Configuration.LiveWindow LiveWindowPref = new Ixrodor.Configuration.LiveWindow ();

		[XmlElement ("mainwindow")]
		public MainWindow MainWindow = new MainWindow ();

		[XmlElement ("overlaywindow")]
		public OverlayWindow OverlayWindow = new OverlayWindow ();

		[XmlElement ("balloonwindow")]
		public BalloonWindow BalloonWindow = new BalloonWindow ();

		[XmlElement ("browsewindow")]
		public BrowseWindow BrowseWindow = new BrowseWindow ();

		[XmlElement ("ng")]
		public NgSettings NgSettings = new NgSettings ();

		[XmlElement ("provider")]
		public ProviderSettings Provider = new ProviderSettings ();

		/// <summary>
		/// Keeps the Twitter service's access token across runs.
		/// </summary>
		[XmlElement ("twitter")]
		public Twitter Twitter = new Twitter ();

		[XmlAttribute ("amazonAssociateTag")]
		public string AssociateTag;

		// Images linked in comments, saved under SaveImagePath.

		[XmlAttribute ("saveImage")]
		public bool SaveImage;

		[XmlAttribute ("saveImagePath")]
		public string SaveImagePath = "images";

		[XmlAttribute ("groupImagesByDate")]
		public bool GroupImagesByDate = true;

		[XmlAttribute ("groupImagesByBoard")]
		public bool GroupImagesByBoard;

		[XmlAttribute ("groupImagesByArticle")]
		public bool GroupImagesByArticle;

		[XmlAttribute ("deleteExpiredImages")]
		public bool DeleteExpiredImages;

		/// <summary>
		/// Days a saved image is kept; a negative value keeps them all.
		/// </summary>
		[XmlAttribute ("daysToHoldSavedImages")]
		public int DaysToHoldSavedImages = 30;

		[XmlAttribute ("allowToDeleteImagesWithoutConfirm")]
		public bool AllowToDeleteImagesWithoutConfirm;

		/// <summary>
		/// Deletes expired images for good instead of moving them to the recycle bin.
		/// </summary>
		[XmlAttribute ("deleteImagesCompletely")]
		public bool DeleteImagesCompletely;

		/// <summary>
		/// Whether the message is shown as the user's own comment.
		/// </summary>
		public bool TreatAsMyComment(Message message)
		{
			return message.MyComment;
		}

		/// <summary>
		/// Whether the message is shown as a reply to the user.
		/// </summary>
		public bool TreatAsReplyToMe(Message message)
		{
			return message.ReplyToMe;
		}

		// Graphics.

		[XmlAttribute ("graphicsMode")]
		public GraphicsMode GraphicsMode;

		[XmlAttribute ("disableAeroComposition")]
		public bool DisableAeroComposition;

		[XmlIgnore]
		public bool AeroCompositionEnabled
		{
			get { return !DisableAeroComposition && DwmApi.Available && DwmApi.IsCompositionEnabled(); }
		}

		/// <summary>
		/// A Direct3D device where one can be made, else the WIC device.
		/// </summary>
		public Device CreateProperGfxDevice()
		{
			if (GraphicsMode == GraphicsMode.Direct3D)
			{
				try
				{
					return new DxDevice2 ();
				}
				catch
				{
				}
			}
			return new DxDevice1 ();
		}
	}
}
