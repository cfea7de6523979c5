namespace SelneVel
{
    /// <summary>
    /// The installed app's version, supplied by each platform head through DependencyService.
    /// </summary>
    public interface IAppVersionProvider
    {
        string AppVersion { get; }
    }
}
