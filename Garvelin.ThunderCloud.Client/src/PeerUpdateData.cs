/*
 * Peer position update that adds altitude, a colour index and a status byte to the common location
 * fields, and passes an empty name to the base.
 */
using Garvelin.ThunderCloud.LiveComms.CommsPacket;

namespace Garvelin.ThunderCloud.Client
{
    public class PeerUpdateData : LocationUpdateData
    {
        public float Altitude { get; set; }
        public int ColourIndex { get; set; }

        public byte Status { get; set; }

        public PeerUpdateData(int id,float lat,float lon,float alt,float head,float speed,int colourIndex):base(id,"",lat,lon,head,speed)
        {
            Altitude = alt;
            ColourIndex = colourIndex;
        }
    }
}
