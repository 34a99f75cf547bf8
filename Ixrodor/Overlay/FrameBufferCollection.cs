/*
 * Recycles bitmaps between a drawing side and a presenting side through two queues. GetEmptyBuffer
 * takes a blank bitmap from the dirty queue, and PushBuffer files the drawn bitmap with a
 * timestamp in the ready queue. GetBuffer hands that bitmap out, and ReturnBuffer puts it back in
 * the dirty queue. Only ReturnBuffer fills the dirty queue, so bitmaps must be handed in through
 * it before GetEmptyBuffer can return one. Both getters poll with Chronos.Sleep until an item
 * appears or the collection is disposed, in which case they return null.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Ixrodor.Overlay {
  internal class FrameBufferCollection : DisposableImpl {
    private readonly Queue<Bitmap> dirtyqueue = new Queue<Bitmap>();
    private readonly Queue<Item> readyqueue = new Queue<Item>();
    private int capacity = 3;

    public FrameBufferCollection() {
    }
    protected override void DisposeImpl() {
      this.Clear();
    }

    public int Capacity {
      get { return capacity; }
      set { capacity = value; }
    }

    public void Clear() {
      lock (dirtyqueue) {
        // Clear takes the dirty lock before the ready lock, while every other method holds just
        // one of them, so this nesting cannot deadlock with them.
        lock (readyqueue) {
          while (dirtyqueue.Count > 0) dirtyqueue.Dequeue().Dispose();
          while (readyqueue.Count > 0) readyqueue.Dequeue().surface.Dispose();
        }
      }
    }

    public Bitmap GetEmptyBuffer() {
      while (!Disposed) {
        lock (dirtyqueue) {
          if (dirtyqueue.Count > 0) {
            return dirtyqueue.Dequeue();
          }
        }
        Chronos.Sleep();
      }
      return null;
    }

    public void PushBuffer(Bitmap surface, long time) {
      lock (readyqueue) {
        if (Disposed) {
          return;
        }

        readyqueue.Enqueue(new Item(time, surface));
      }
    }

    public Bitmap GetBuffer(out long time) {
      int slip = 0;
      while (!Disposed) {
        lock (readyqueue) {
          if (readyqueue.Count > 0) {
            if (slip > 0) {
              Console.WriteLine("slip " + slip);
            }
            Item result = readyqueue.Dequeue();
            time = result.time;
            return result.surface;
          }
        }
        slip++;
        Chronos.Sleep();
      }
      time = 0;
      return null;
    }

    public void ReturnBuffer(Bitmap surface) {
      lock (dirtyqueue) {
        if (Disposed) {
          surface.Dispose();
        } else {
          dirtyqueue.Enqueue(surface);
        }
      }
    }

    private struct Item {
      public long time;
      public Bitmap surface;

      public Item(long time, Bitmap surface) {
        this.time = time;
        this.surface = surface;
      }
    }
  }
}
