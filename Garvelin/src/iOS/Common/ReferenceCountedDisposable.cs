/*
 * Wraps a disposable object with a counter. Retain increments the count, and a Release that leaves
 * it at zero or below disposes the object and clears Value.
 */
using System;
using System.Threading;

namespace Garvelin.iOS.Common
{
	public class ReferenceCountedDisposable<T> where T : class, IDisposable
	{
		/// <summary>
		/// Starts at zero, so IsDisposed is true until the first Retain.
		/// </summary>
		private int _refCount;
		private T _obj;

		public ReferenceCountedDisposable(T obj)
		{
			this._obj = obj;
		}

		public void Retain()
		{
			Interlocked.Increment(ref this._refCount);
		}

		public void Release()
		{
			// The lock and the null check together mean the object is disposed at most once.
			lock(this)
			{
				Interlocked.Decrement(ref this._refCount);

				if(this.IsDisposed && this._obj != null)
				{
					this._obj.Dispose();
					this._obj = null;
				}
			}
		}

		public bool IsDisposed
		{
			get { return this._refCount <= 0; }
		}

		public T Value
		{
			get { return this._obj; }
		}
	}
}
