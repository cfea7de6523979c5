using System;
using System.IO;
using System.Threading.Tasks;
using Garvelin.SettingsManager;
using Garvelin.ThunderCloud.Client;
using ThunderCloudServer;
using Xunit;

namespace SelneVel.Tests
{
    /// <summary>
    /// The server stand-in, fresh from its data file, on free loopback ports, with the client's
    /// settings pointed at it as picking a server on the login page does.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public Server Server { get; }

        public ServerFixture()
        {
            Platform.Init();
            Server = Server.Start(ServerData.Load(Path.Combine(AppContext.BaseDirectory, "ServerData.xml")), 0, 0, 0);
            ThunderCloudClient.ServiceUrl = Server.ServiceUrl;
            SettingsManager.LiveServicesServerIp = "127.0.0.1";
            SettingsManager.PeerTrackingPort = Server.LocationPort;
            SettingsManager.MapAnnotationsPort = Server.WhiteboardPort;
            SettingsManager.UseSsl = false;
        }

        /// <summary>Signs in as the app stores a log-in: the calls that take no credentials read these.</summary>
        public static void SignIn(int id, string username, string password)
        {
            SettingsManager.ThunderCloudUserId = id;
            SettingsManager.ThunderCloudUsername = username;
            SettingsManager.ThunderCloudPassword = password;
        }

        /// <summary>Starts a call that answers through a callback and waits for the answer.</summary>
        public static T Wait<T>(Action<Action<T>> call)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            call(result => done.TrySetResult(result));
            Assert.True(done.Task.Wait(15000), "no answer");
            return done.Task.Result;
        }

        public void Dispose() => Server.Dispose();
    }
}
