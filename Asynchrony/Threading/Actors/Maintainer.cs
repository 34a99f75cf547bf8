using System;

namespace Asynchrony.Threading.Actors
{
	/// <summary>
	/// An actor that calls Maintain again after the time it returns (at once for zero; for null,
	/// only when asked), or earlier when RequestMaintaining is called; it ends on shutdown or when
	/// Maintain throws.
	/// </summary>
	public abstract class Maintainer : Actor
	{
		protected abstract TimeSpan? Maintain();

		public void RequestMaintaining()
		{
			Signal.Set();
		}

		protected override void Process()
		{
			while (!ShutdownRequested)
			{
				TimeSpan? next = Maintain();
				if (next == null)
					Signal.WaitOne();
				else if (next.Value > TimeSpan.Zero)
					Signal.WaitOne(next.Value);
			}
		}
	}
}
