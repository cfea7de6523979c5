/*
 * Text message kinds numbered 1 to 9, so the default value 0 matches no member.
 */
namespace Garvelin.Core
{
    public enum TextMessageType
    {
        Message=1,
        UserConnected=2,
        PointOfInterest=3,
        System=4,
        Geofence=5,
        Document=6,
        CallStrike=7,
        PromoteExistingMessage=8,
        DemoteExistingMessage = 9
	}
}
