/*
 * Location update that adds altitude to the common fields; PeerLocationUpdater builds one for
 * SIERRA3G packets, with the IMEI as its name.
 */
using Garvelin.ThunderCloud.LiveComms.CommsPacket;

namespace Garvelin.ThunderCloud.Client
{
    public class SierraUpdateData : LocationUpdateData
    {
		public float Altitude { get; set; }

		public SierraUpdateData(int id,string name,float lat,float lon,float alt,float head,float speed):base(id,name,lat,lon,head,speed)
        {
            Altitude = alt;
		}
    }
}
