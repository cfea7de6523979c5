/// <summary>
/// Reports whether the device is connected, via the Connectivity plugin.
/// </summary>
public static class InternetConnectionStatus
{
	public static bool HasInternetConnection {
		get {
			return Plugin.Connectivity.CrossConnectivity.Current.IsConnected;
		}
	}
}
