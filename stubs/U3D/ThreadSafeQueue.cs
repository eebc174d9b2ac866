// Stand-in for U3D.Threading.Tasks.ThreadSafeQueue<T>: a FIFO guarded by a lock, filled on one thread and emptied on another.
using System.Collections.Generic;

namespace U3D.Threading.Tasks
{
	public class ThreadSafeQueue<T>
	{
		readonly Queue<T> queue = new Queue<T>();

		public int Count
		{
			get { lock (queue) return queue.Count; }
		}

		public void Enqueue(T item)
		{
			lock (queue) queue.Enqueue(item);
		}

		public T Dequeue()
		{
			lock (queue) return queue.Dequeue();
		}
	}
}
