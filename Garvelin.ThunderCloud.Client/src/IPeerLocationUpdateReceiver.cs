/*
 * Receives peer location updates, and notice that a peer, given by its int id, has disconnected or
 * is to be removed.
 */
using Garvelin.ThunderCloud.LiveComms;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;

namespace Garvelin.ThunderCloud.Client
{
	public interface IPeerLocationUpdateReceiver
	{
		void PeerLocationUpdated(LocationUpdateData data);

		void PeerDisconnected(int id);

		void RemovePeer(int id);
	}
}
