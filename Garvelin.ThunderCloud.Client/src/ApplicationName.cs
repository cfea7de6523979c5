namespace Garvelin.ThunderCloud.Client
{
    /// <summary>
    /// The running product's name, as it goes into uploaded file names.
    /// </summary>
    public static class ApplicationName
    {
        public static string Value => SettingsManager.SettingsManager.Product.ToString();
    }
}
