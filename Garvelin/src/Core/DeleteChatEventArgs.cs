/*
 * Event data holding two independent flags, DeletePrivate and DeleteGroup, set by the constructor
 * and writable afterwards.
 */
using System;

namespace Garvelin.Core
{
	public class DeleteChatEventArgs : EventArgs
	{
		public bool DeletePrivate
		{
			get;
			set;
		}

		public bool DeleteGroup
		{
			get;
			set;
		}

		public DeleteChatEventArgs (bool deletePrivate, bool deleteGroup)
		{
			this.DeletePrivate = deletePrivate;
			this.DeleteGroup = deleteGroup;
		}
	}
}
