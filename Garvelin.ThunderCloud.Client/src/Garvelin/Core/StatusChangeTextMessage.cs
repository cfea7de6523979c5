/*
 * Kinds of change to a text message, numbered 1 to 3.
 */
namespace Garvelin.Core
{
	public enum StatusChangeTextMessage
	{
		Created = 1,
		Deleted = 2,
        Modified = 3
    }
}
