using System;
using System.Threading;

namespace Asynchrony.Threading.Actors
{
	/// <summary>
	/// One worker thread: BeginProcessing, then the body of the kind of actor (Maintainer,
	/// Producer, Consumer) until it ends, then FinishProcessing. Start engages it;
	/// ShutdownAsync asks it to end.
	/// </summary>
	public abstract class Actor
	{
		readonly ManualResetEvent engaged = new ManualResetEvent(false);
		readonly ManualResetEvent exited = new ManualResetEvent(false);
		/// <summary>
		/// Wakes the body from its wait: set on shutdown and by the kinds' own requests.
		/// </summary>
		protected readonly AutoResetEvent Signal = new AutoResetEvent(false);
		Thread thread;
		Exception engageError;
		volatile bool shutdownRequested;

		protected virtual string GetThreadName()
		{
			return GetType().Name;
		}

		/// <summary>
		/// Runs first on the actor's thread; false (or an exception) ends the thread at once and
		/// WaitForEngage returns the error.
		/// </summary>
		protected virtual bool BeginProcessing()
		{
			return true;
		}

		/// <summary>
		/// Runs last on the actor's thread, when the body has ended.
		/// </summary>
		protected virtual void FinishProcessing()
		{
		}

		/// <summary>
		/// Called by ShutdownAsync, on the caller's thread, to unblock the body.
		/// </summary>
		protected virtual void RequestShutdown()
		{
		}

		protected abstract void Process();

		public bool ShutdownRequested
		{
			get { return shutdownRequested; }
		}

		public void Start()
		{
			thread = new Thread(Run);
			thread.Name = GetThreadName();
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Starts the actor and waits until it is engaged; throws why it could not begin.
		/// </summary>
		public void PrepareAndStartOrError()
		{
			Start();
			var error = WaitForEngage();
			if (error != null)
				throw error;
		}

		public void ShutdownAsync()
		{
			shutdownRequested = true;
			RequestShutdown();
			Signal.Set();
		}

		/// <summary>
		/// Waits until BeginProcessing has run; returns why it failed, or null.
		/// </summary>
		public Exception WaitForEngage()
		{
			engaged.WaitOne();
			return engageError;
		}

		public void WaitForExit()
		{
			WaitForExit(Timeout.InfiniteTimeSpan);
		}

		/// <summary>
		/// True at once for an actor never started or when called from its own thread.
		/// </summary>
		public bool WaitForExit(TimeSpan timeout)
		{
			if (thread == null || thread == Thread.CurrentThread)
				return true;
			return exited.WaitOne(timeout);
		}

		void Run()
		{
			try
			{
				bool engage;
				try
				{
					engage = BeginProcessing();
				}
				catch (Exception ex)
				{
					engageError = ex;
					engage = false;
				}
				if (!engage)
				{
					if (engageError == null)
						engageError = new InvalidOperationException(thread.Name + ": failed to engage");
					return;
				}
				engaged.Set();
				try
				{
					Process();
				}
				finally
				{
					FinishProcessing();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("{0}: {1}", thread.Name, ex);
			}
			finally
			{
				engaged.Set();
				exited.Set();
			}
		}
	}
}
