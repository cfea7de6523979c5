/*
 * Describes the device or desktop product the code runs as by wrapping a DeviceType value, with
 * yes/no queries for single types and for flag ranges. GetDevice sets the shared static
 * DesktopSoftwareType to MissionControl and builds an instance whose WinCE 5 flag comes from the
 * OS major version. The public constructor instead sets that flag for Foresight alone.
 */
using System;
using System.Drawing;
using System.IO;
using Garvelin.Common;

namespace PRITEDEX.Freedom.Domain
{
    public class DeviceVersion
    {  

        #region installer related

        private const string FREEDOM_FILENAME_OLD = "PRITEDEX.Freedom.PocketPC.UI.exe";
        private const string FREEDOM_FILENAME_NEW = "Garvelin.Device.UI.exe";
        private const string AWARE_FILENAME = "PRITEDEX.NATS.PocketPC.UI.exe";
        public const string FASTPLAN_FILENAME = "Garvelin.FastPlan.exe";
        public const string MISSION_CONTROL_FILENAME = "Garvelin.MissionControl.exe";

        #endregion

        private readonly DeviceType _type;
        private readonly bool _isWince5;
        public override string ToString()
        {
            return _type.ToString();
        }

        private DeviceVersion(DeviceType type, int osVersion)
        {
            _type = type;
            // The flag is set for OS major versions up to 5 unless the type is FastPlan; for
            // example MissionControl on major 10 gives false, and on major 5 gives true.
            _isWince5 = !IsFastPlan && osVersion <= 5;
        }

        public DeviceVersion(DeviceType type)
        {
            _type = type;
            _isWince5 = (type == DeviceType.Foresight);
        }
        protected bool IsFastPlan => _type == DeviceType.FastPlan;
        public bool IsAware => _type == DeviceType.Aware;
        public bool IsAwarePlus => _type == DeviceType.AwarePlus;
        public bool IsIpaq => _type == DeviceType.Ipaq;
        public bool IsEmulator => _type == DeviceType.Emulator;
        public bool IsClarity => _type == DeviceType.Clarity;
        public bool IsClarityLowRes => _type == DeviceType.ClarityLowRes;
        public bool IsForesight => _type == DeviceType.Foresight;
        public bool IsForesight2 => _type == DeviceType.Foresight2;
        public bool IsForesight3 => (_type == DeviceType.Foresight3);
        /// <summary>
        /// Range checks test shared bits, so they are true when the type has any bit in common with
        /// the range mask, not only when it equals it.
        /// </summary>
        public bool IsAwareRange => (_type & DeviceType.AwareRange) != 0;
        public bool IsFreedomRange => (_type & DeviceType.FreedomRange) != 0;
        public bool IsWinCe5 => _isWince5;
        public bool IsSamsungOmnia => (_type & DeviceType.SamsungOmnia) != 0;
        public bool IsRunwayAware => (_type & DeviceType.RunwayAware) != 0;

        public DeviceType DeviceType => _type;

        private static string ReadFileContent(string path)
        {
            // Both the reader and the stream are disposed whether ReadToEnd returns or throws.
            using (FileStream fileStream = File.OpenRead(path))
            using (var streamReader = new StreamReader(fileStream))
                return streamReader.ReadToEnd();
        }

        public static DeviceType DesktopSoftwareType { get; set; }

        [NotNull]
        public static DeviceVersion GetDevice([NotNull] string applicationDirectory, Rectangle screenSize, [NotNull] OperatingSystem os)
        {
			// The static is written before construction, so any later reader of
			// DesktopSoftwareType sees MissionControl once GetDevice has run.
			DesktopSoftwareType = DeviceType.MissionControl;
            return new DeviceVersion(DesktopSoftwareType, os.Version.Major);
        }
    }
}
