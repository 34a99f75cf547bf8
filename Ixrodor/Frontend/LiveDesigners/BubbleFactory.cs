/*
 * Singleton factory for the Bubble view style that creates a BubbleDesigner bound to the given
 * device.
 */
using DiFramework;
using Ixrodor.Gfx;


namespace Ixrodor.Frontend.LiveDesigners
{
	/// <summary><see cref="LiveDesigner"/>に吹き出し型のデザインを提供するプロバイダです。</summary>
	[Injectable(Singleton = true)]
	class BubbleFactory : LiveDesignerFactory
	{
		/// <summary>要素の表示形式を識別する定数を返します。</summary>
		public override ViewStyle ViewStyle { get { return Frontend.ViewStyle.Bubble; } }

		/// <summary>流星デザイナを新しく初期化します。</summary>
		public override LiveDesigner Produce(Device refsurface)
		{
			return new BubbleDesigner(refsurface);
		}
	}
}
