using System;
using System.Collections.Generic;
using Ixrodor;

namespace Asynchrony.Threading.Actors
{
	/// <summary>
	/// An actor that processes queued tasks in order. On shutdown it finishes the queue, then
	/// runs ShutdownProcessing; a task queued after that is handed to ProcessMissedTask.
	/// </summary>
	public abstract class Consumer<T> : Actor
	{
		readonly Queue<T> queue = new Queue<T>();

		public void ProcessAsync(T task)
		{
			lock (queue)
			{
				if (!ShutdownRequested)
				{
					queue.Enqueue(task);
					Signal.Set();
					return;
				}
			}
			ProcessMissedTask(task);
		}

		/// <summary>
		/// False skips the task.
		/// </summary>
		protected virtual bool FilterTask(T task)
		{
			return true;
		}

		protected abstract void ProcessTask(T task);

		/// <summary>
		/// True to go on with the next task; false ends the consumer without ShutdownProcessing.
		/// </summary>
		protected virtual bool ProcessConsumerException(T task, Exception ex)
		{
			Console.WriteLine("{0}: {1}", GetThreadName(), ex);
			return true;
		}

		protected virtual void ShutdownProcessing()
		{
		}

		protected virtual void ProcessMissedTask(T task)
		{
		}

		protected override void Process()
		{
			bool failed = false;
			while (!failed)
			{
				T task = default(T);
				bool queued;
				lock (queue)
				{
					if (queue.Count == 0 && ShutdownRequested)
						break;
					queued = queue.Count != 0;
					if (queued)
						task = queue.Dequeue();
				}
				if (!queued)
				{
					Signal.WaitOne();
					continue;
				}
				try
				{
					if (FilterTask(task))
						ProcessTask(task);
				}
				catch (Exception ex)
				{
					failed = !ProcessConsumerException(task, ex);
				}
			}
			if (!failed)
			{
				try
				{
					ShutdownProcessing();
				}
				catch (Exception ex)
				{
					ProcessConsumerException(default(T), ex);
				}
			}
			foreach (T task in queue.FlushLocked())
				ProcessMissedTask(task);
		}
	}
}
