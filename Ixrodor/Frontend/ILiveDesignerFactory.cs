/*
 * Contract for factories that build a LiveDesigner for one ViewStyle.
 */
using DiFramework;

namespace Ixrodor.Frontend
{
	interface ILiveDesignerFactory : IFactory<ViewStyle>
	{
		LiveDesigner Create(LiveDesigner previous, System.Drawing.Bitmap refsurface);

		ViewStyle ViewStyle { get; }
	}
}
