using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Ixrodor.Frontend.Configuration;

namespace Ixrodor.Frontend.LiveDesigners
{
	/// <summary>コメントレンダラと、それに挿入する<see cref="LiveMessage"/>インスタンスを産出するアルゴリズムを実装します。</summary>
	internal abstract class LiveDesignerFactory : DiFramework.FactoryBase<LiveDesigner>
	{
		/// <summary>流星デザイナの種別を返します。</summary>
		public abstract ViewStyle ViewStyle { get; }

		/// <summary>流星デザイナを新しく初期化します。</summary>
		public abstract LiveDesigner Produce(Device refsurface);
	}
}
