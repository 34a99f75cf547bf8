namespace Ixrodor.Frontend.Configuration
{
	public partial class OverlayWindowSettings
	{
	}
}
