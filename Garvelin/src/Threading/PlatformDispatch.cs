/*
 * Runs an action on the thread pool through Task.Run and returns at once. Any exception is logged,
 * not rethrown.
 */
using System;
using System.Threading.Tasks;
using Garvelin.Common;

namespace Garvelin.Threading
{
	public class PlatformDispatch
	{
		public static void DispatchAsync(PlatformDispatchPriority priority, Action task)
		{
			Task.Run(() =>
			{
				try
				{
					task();
				}
				catch (Exception e)
				{
					Logging.Instance.LogError("PlatformDispatch.DispatchAsync()", e);
				}
			});
		}
	}
}
