// Stand-in for Plugin.ShareFile: the phone's share sheet. The shared file is copied into the
// device's shared folder, and the device says so.
using System;
using System.IO;

namespace Plugin.ShareFile
{
    public static class CrossShareFile
    {
        public static DeviceShareFile Current { get; } = new DeviceShareFile();
    }

    public class DeviceShareFile
    {
        /// <summary>Where shared files land: "Shared" in the app's home folder unless the device sets it.</summary>
        public string SharedFolder { get; set; }

        public void ShareLocalFile(string localFilePath, string title = "", object view = null)
        {
            var folder = SharedFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Shared");
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, Path.GetFileName(localFilePath));
            File.Copy(localFilePath, target, true);
            Console.WriteLine($"[device] share sheet \"{title}\": {Path.GetFileName(localFilePath)} shared to {target}");
        }
    }
}
