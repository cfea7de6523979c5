/*
 * Location update from a G4S device, adding a fix type and CEP value to the common location
 * fields; PeerLocationUpdater builds one when it accepts a G4S packet.
 */
using Garvelin.ThunderCloud.LiveComms.CommsPacket;

namespace Garvelin.ThunderCloud.Client
{
    public class G4sUpdateData : LocationUpdateData
    {
		public byte FixType { get; set; }
	
        public int Cep { get; set; }

        public G4sUpdateData(int id,string name,float lat,float lon,float head,float speed,byte fixType,int cep):base(id,name,lat,lon,head,speed)
        {
            FixType = fixType;
            Cep = cep;
        }
    }
}
