using Xamarin.Forms;

[assembly: Dependency(typeof(SelneVel.Droid.AppVersionProvider))]
namespace SelneVel.Droid
{
    /// <summary>
    /// The version of the installed package, as its manifest gives it.
    /// </summary>
    public class AppVersionProvider : IAppVersionProvider
    {
        public string AppVersion
        {
            get
            {
                var context = Android.App.Application.Context;
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }
    }
}
