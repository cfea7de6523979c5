namespace Garvelin.ThunderCloud.Client
{
    /// <summary>
    /// A position update for one peer or tracker, as handed to an IPeerLocationUpdateReceiver.
    /// </summary>
    public class LocationUpdateData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public float Heading { get; set; }
        public float Speed { get; set; }

        public LocationUpdateData(int id, string name, float lat, float lon, float head, float speed)
        {
            Id = id;
            Name = name;
            Latitude = lat;
            Longitude = lon;
            Heading = head;
            Speed = speed;
        }
    }
}
