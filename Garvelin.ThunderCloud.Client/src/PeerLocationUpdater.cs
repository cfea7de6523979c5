/*
 * Network client that sends this user's position to the server and turns incoming location packets
 * into update objects for an IPeerLocationUpdateReceiver. ProcessCommand passes peer disconnects
 * and removals to the receiver and raises ConnectionRefused. ProcessMessage decodes each location
 * packet by its PacketType and forwards a PeerUpdateData, G4sUpdateData, TrackerUpdateData or
 * SierraUpdateData. G4S packets are filtered through _g4sLastUpdateDic, which holds the time of
 * the latest fix-type-1 packet for each trimmed device name.
 */
using Garvelin.ThunderCloud.LiveComms.CommsPacket;
using Garvelin.ThunderCloud.Client.RealtimeServices;
using System;
using System.Collections.Generic;
using Garvelin.Common;

namespace Garvelin.ThunderCloud.Client
{
    public class PeerLocationUpdater : ThunderCloudNetworkClient
    {
        /// <summary>
        /// Raised with EventArgs.Empty when a CONNECTION_REFUSED command arrives.
        /// </summary>
        public event EventHandler ConnectionRefused;

        public override string Name
        {
            get { return "Location"; }
        }

        protected readonly IPeerLocationUpdateReceiver _peerLocationUpdateReceiver;

        /// <summary>
        /// Keyed by trimmed G4S device name; the value is the PacketId of the last fix-type-1
        /// packet, read as DateTime ticks.
        /// </summary>
        private Dictionary<string, DateTime> _g4sLastUpdateDic = new Dictionary<string, DateTime>();

        public PeerLocationUpdater(string ip, int port, bool isSsl, IPeerLocationUpdateReceiver peerLocationUpdateReceiver,int thunderCloudUserId) : base(thunderCloudUserId, ip, port, isSsl, true)
        {
            _peerLocationUpdateReceiver = peerLocationUpdateReceiver;
        }

        // send our current location to the server - it is then sent on to our peers

        public void UpdateCurrentLocation(double latitude, double longitude, ushort altitude, float heading, float speedMetresPerSecond, byte colour)
        {
            // ensure speed is not -ve - noticed a -ve speed after stopping when we are on a train

            try
            {
                // not going to use course30 anymore - moved to GPS coords

                var lpkt = new LocationPacket2(DateTime.UtcNow.Ticks, ThunderCloudUserId, (float)latitude, (float)longitude, altitude, heading, speedMetresPerSecond < 0 ? 0 : speedMetresPerSecond, colour, 1);

                // Coordinates are narrowed from double to float above; errors from building or
                // sending the packet are logged rather than passed to the caller.
                SendPacket(lpkt);
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("PeerLocationUpdater.UpdateCurrentLocation",e);
            }
        }

        protected override void ProcessCommand(CommandPacket command)
        {
            switch (command.Command)
            {
                case Command.PEER_DISCONNECTED:
                    _peerLocationUpdateReceiver.PeerDisconnected(command.UserId);
                    break;

                case Command.EXTERNAL_DELETED:

					// don't want to do this for ourselves - in the case of someone unfriending us

					if(command.UserId != SettingsManager.SettingsManager.ThunderCloudUserId)
					{
						_peerLocationUpdateReceiver.RemovePeer(command.UserId);
					}
                    break;

                case Command.CONNECTION_REFUSED:
                    {
                        if (ConnectionRefused != null)
                        {
                            ConnectionRefused(this, EventArgs.Empty);
                        }
                    }
                    break;
            }
        }

        protected override void ProcessMessage(PacketType packetType, byte[] data)
        {
            // Packet types with no case here are ignored.
            switch (packetType)
            {
                case PacketType.LOCATION:
                    {
                        var lPkt = LocationPacket.FromBytes(data);

                        // A NaN heading is only logged; the packet is still forwarded unchanged.
                        if (float.IsNaN(lPkt.Heading))
                        {
                            Logging.Instance.LogError("!!! LocationPacket.heading is NaN for user " + lPkt.UserId);
                        }

						// PeerUpdateData carries an empty name, so the receiver identifies the
						// peer by UserId.
						var locationData = new PeerUpdateData(lPkt.UserId, lPkt.Latitude, lPkt.Longitude, (short)lPkt.Altitude, lPkt.Heading, lPkt.SpeedMetresPerSecond, lPkt.Colour);

						_peerLocationUpdateReceiver.PeerLocationUpdated(locationData);
					    break;
                    }
				case PacketType.G4S_LOCATION:
					{
						var loc = G4sLocationPacket.FromBytes(data);

						var name = loc.Name.Trim();

						Console.WriteLine("G4S Update id {0} head {3} lat {1} lon {2} speed {4} fixType {5}, CEP {6}", name, loc.Latitude, loc.Longitude, loc.Heading, loc.Speed, loc.FixType, loc.Cep);

						// PacketId is read as DateTime ticks and used as the packet's timestamp
						// below.
						var pktTime = new DateTime(loc.PacketId);

						Console.WriteLine("Packet Timestamp {0}", pktTime);

						// G4S PACKETS GET RETRANSMITTED OVER AND OVER - NEED TO CHECK IF THE LOCATION IS AN UPDATE OF AN OLD ONE

						// does dictionary contain update for this tracking device

						var accept = false;

						// A fix-type-1 packet is always accepted and records its own time as the
						// device's latest such fix.
						if(loc.FixType == 1)
						{
							if(_g4sLastUpdateDic.ContainsKey(name))
							{
								_g4sLastUpdateDic[name] = pktTime;
							}
							else
							{
								_g4sLastUpdateDic.Add(name, pktTime); 
							}

							accept = true;
						}
						else
						{
							// Other fix types are accepted only when no type-1 fix is recorded for
							// the device or the recorded one is more than 150 s old; for example,
							// a fix 100 s old rejects the packet and one 200 s old accepts it.
							if(_g4sLastUpdateDic.ContainsKey(name))
							{
								var lastOne = _g4sLastUpdateDic[name];
								if((DateTime.UtcNow - lastOne).TotalSeconds > 150)
								{
									Console.WriteLine("GPS fix is too old - {0}s", (DateTime.UtcNow - lastOne).TotalSeconds);

									accept = true;
								}
							}
							else
							{
								accept = true;
							}

						}

						if (accept)
						{
							// Name is trimmed again here, matching the dictionary key used above.
							var locationData = new G4sUpdateData(loc.Id, loc.Name.Trim(), loc.Latitude, loc.Longitude, loc.Heading, loc.Speed, loc.FixType, loc.Cep);

							_peerLocationUpdateReceiver.PeerLocationUpdated(locationData);
						}
						else
						{
							Console.WriteLine("Discarding G4S cell update - obsolete");
						}
					}
					break;

				case PacketType.GARVELIN_TRACKER_LOCATION:
					{
						var loc = SelneVelerLocationPacket.FromBytes(data);

						// The trimmed IMEI becomes the update's name.
						var name = loc.IMEI.Trim();

						Console.WriteLine("Garvelin Update id {0} head {3} lat {1} lon {2} speed {4}", name, loc.Latitude, loc.Longitude, loc.Heading, loc.Speed);

						var locationData = new TrackerUpdateData(loc.Id, name, loc.Latitude, loc.Longitude, loc.Heading, loc.Speed);

						_peerLocationUpdateReceiver.PeerLocationUpdated(locationData);
					}
					break;

				case PacketType.SIERRA3G:
					{
						var loc = SierraPacket.FromBytes(data);

						var name = loc.DevId.Trim();

						// The last 15 characters of the trimmed device id are taken as the IMEI,
						// so "AB-123456789012345" yields "123456789012345"; an id shorter than 15
						// makes Substring throw.
						var imei = name.Substring(name.Length - 15, 15);

						Console.WriteLine("Sierra Update id {0} head {3} lat {1} lon {2} speed {4} alt {5}", name, loc.Latitude, loc.Longitude, loc.Heading, loc.Speed, loc.Altitude);

						var locationData = new SierraUpdateData(loc.Id, imei, loc.Latitude, loc.Longitude, loc.Altitude, loc.Heading, loc.Speed);

						_peerLocationUpdateReceiver.PeerLocationUpdated(locationData);
					}
					break;

				case PacketType.LOCATION2:
					{
						var lPkt = LocationPacket2.FromBytes(data);

						var locationData = new PeerUpdateData(lPkt.UserId, lPkt.Latitude, lPkt.Longitude, (short)lPkt.Altitude, lPkt.Heading, lPkt.SpeedMetresPerSecond, lPkt.Colour);

						// Only this path copies packet flags into Status; the LOCATION path leaves
						// Status at 0.
						locationData.Status = lPkt.Flags;

						_peerLocationUpdateReceiver.PeerLocationUpdated(locationData);
						break;
					}
			}
        }
    }
}
