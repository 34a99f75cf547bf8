/*
 * Runs a subclass's DisposeImpl at most once, whether called from Dispose or the finalizer,
 * through an atomic flag that Disposed reports as set as soon as disposal begins.
 */
using System;
using System.Threading;

namespace Ixrodor
{
	public abstract class DisposableImpl : IDisposable
	{
		int disposing;

		protected abstract void DisposeImpl();

		~DisposableImpl()
		{
			this.Dispose();
		}

		public bool Disposed
		{
			get
			{
				return disposing != 0;
			}
		}

		public void Dispose()
		{
			if (Interlocked.CompareExchange(ref disposing, 1, 0) == 0)
			{
				DisposeImpl();
				GC.SuppressFinalize(this);
			}
		}
	}
}
