/*
 * Hands Bitmap frames between a producer and a consumer through two queues: empty buffers wait in
 * dirtyqueue, filled buffers wait in readyqueue with their timestamp. A buffer goes out through
 * GetEmptyBuffer, comes back filled through PushBuffer, is taken by GetBuffer and is recycled
 * through ReturnBuffer. Only ReturnBuffer fills dirtyqueue, so buffers must be seeded through it
 * before GetEmptyBuffer can return one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Ixrodor.Frontend
{
	internal class FrameBufferCollection : DisposableImpl
	{
		private struct Item
		{
			public long time;
			public Bitmap surface;
			public Item(long time , Bitmap surface)
			{
				this.time = time;
				this.surface = surface;
			}
		}

		private readonly Queue <Bitmap> dirtyqueue = new Queue <Bitmap> ();
		private readonly Queue <Item> readyqueue = new Queue <Item> ();
		private int capacity = 3;

		public FrameBufferCollection()
		{
		}

		protected override void DisposeImpl()
		{
			Clear();
		}

		public int Capacity
		{
			get { return capacity; }
			set { capacity = value; }
		}

		public void Clear()
		{
			// Takes dirtyqueue's lock before readyqueue's and disposes every bitmap still held.
			// Each other method takes just one of the two locks.
			lock (dirtyqueue)
			{
				lock (readyqueue)
				{
					while (dirtyqueue.Count > 0)
					{
						dirtyqueue.Dequeue().Dispose();
					}
					while (readyqueue.Count > 0)
					{
						readyqueue.Dequeue().surface.Dispose();
					}
				}
			}
		}

		public Bitmap GetEmptyBuffer()
		{
			// Polls until a buffer is returned. Once Disposed is set it gives up and returns null.
			while (!Disposed)
			{
				lock (dirtyqueue)
				{
					if (dirtyqueue.Count > 0)
					{
						return dirtyqueue.Dequeue();
					}
				}
				Chronos.Sleep(0);
			}
			return null;
		}

		public void PushBuffer(Bitmap surface , long time)
		{
			lock (readyqueue)
			{
				// After disposal the surface is not queued and stays with the caller.
				if (Disposed)
				{
					return;
				}
				readyqueue.Enqueue(new Item(time , surface));
			}
		}

		public Bitmap GetBuffer(out long time)
		{
			int wtime = 0;
			while (!Disposed)
			{
				lock (readyqueue)
				{
					if (readyqueue.Count > 0)
					{
						// wtime counts the empty polls before a frame arrived. It is printed only
						// when the consumer actually had to wait.
						if (wtime > 0)
						{
							Console.WriteLine("slip " + wtime);
						}
						Item item = readyqueue.Dequeue();
						time = item.time;
						return item.surface;
					}
				}
				++wtime;
				Chronos.Sleep(0);
			}
			time = 0;
			return null;
		}

		public void ReturnBuffer(Bitmap surface)
		{
			lock (dirtyqueue)
			{
				// A buffer returned after disposal is disposed here instead of being queued.
				if (Disposed)
				{
					surface.Dispose();
					return;
				}
				dirtyqueue.Enqueue(surface);
			}
		}
	}
}
