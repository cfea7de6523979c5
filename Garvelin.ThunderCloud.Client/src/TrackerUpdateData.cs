/*
 * Location update for a tracker, adding nothing to the common location fields.
 */
namespace Garvelin.ThunderCloud.Client
{
    public class TrackerUpdateData : LocationUpdateData
    {
        public TrackerUpdateData(int id,string name,float lat,float lon,float head,float speed):base(id,name,lat,lon,head,speed)
        {
        }
    }
}
