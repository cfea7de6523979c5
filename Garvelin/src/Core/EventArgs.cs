using System;

namespace Garvelin.Core
{
	/// <summary>
	/// Event arguments that carry one value.
	/// </summary>
	public class EventArgs<T> : EventArgs
	{
		public T Value { get; private set; }

		public EventArgs (T value)
		{
			this.Value = value;
		}
	}
}
