/*
 * Bit flags naming device kinds, one power-of-two bit per device from 1 to 32768, so one value can
 * hold several devices and be tested with bitwise AND. Every member marked ExcludeOption is a
 * mask: either a union of device bits, or Any with chosen bits cleared.
 */
using System;

namespace PRITEDEX.Freedom.Domain
{
    [Flags]
    public enum DeviceType : uint
    {
        None = 0,
        Aware = 1,
        AwarePlus = 2,
        Ipaq = 4,
        Emulator = 8,
        Clarity = 16,
        Foresight = 32,
        Foresight2 = 64,
        FastPlan = 128,
        SamsungOmnia = 256,
        iPhone = 512,
        iPad = 1024,
        RunwayAware = 2048,
        Android = 4096,
        Foresight3 = 8192,
        ClarityLowRes = 16384,
        MissionControl = 32768,
        Any = 0xffffffff,
        [ExcludeOption]
        NotForesight = Any & ~(Foresight),
        [ExcludeOption]
        NotRunwayAware = Any & ~(RunwayAware),
        [ExcludeOption]
        iOSDevices = iPhone | iPad,
        [ExcludeOption]
        AwareRange = Aware | AwarePlus,
        [ExcludeOption]
        FreedomRange = Clarity | Foresight | Foresight2 | Foresight3 | ClarityLowRes,
        [ExcludeOption]
        WindowsRange = FastPlan | MissionControl,
        /// <summary>
        /// AllDevices clears the FastPlan and MissionControl bits from Any: 0xFFFFFFFF &amp; ~(0x80
        /// | 0x8000) = 0xFFFF7F7F.
        /// </summary>
        [ExcludeOption]
        AllDevices = Any & ~(FastPlan | MissionControl),
        [ExcludeOption]
        AllButFastPlan = Any & ~(FastPlan),
        [ExcludeOption]
        AllButMissionControl = Any & ~(MissionControl),
    }
}
