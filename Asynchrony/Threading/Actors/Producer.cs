using System;

namespace Asynchrony.Threading.Actors
{
	/// <summary>
	/// An actor that retrieves packets from its source and dispatches each one, until it
	/// confirms the shutdown or an exception is not handled.
	/// </summary>
	public abstract class Producer<T> : Actor
	{
		volatile bool confirmed;

		/// <summary>
		/// Returns the next packet, or null when there is none to dispatch.
		/// </summary>
		protected abstract T RetrievePacket();

		protected abstract void DispatchPacket(T packet);

		/// <summary>
		/// True to go on retrieving after the exception; by default the producer ends.
		/// </summary>
		protected virtual bool ProcessProducerException(Exception ex)
		{
			Console.WriteLine("{0}: {1}", GetThreadName(), ex);
			return false;
		}

		/// <summary>
		/// Called by the producer once its source is shut, so that it ends.
		/// </summary>
		protected void ConfirmShutdown()
		{
			confirmed = true;
		}

		protected override void Process()
		{
			while (!confirmed)
			{
				try
				{
					T packet = RetrievePacket();
					if (packet != null)
						DispatchPacket(packet);
				}
				catch (Exception ex)
				{
					if (!ProcessProducerException(ex))
						break;
				}
			}
		}
	}
}
