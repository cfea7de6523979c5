/*
 * Product is a flag set: All turns on every bit, and AllButAware turns on every bit except Aware's
 * value of 1.
 */
using System;

namespace Garvelin.SettingsManager
{
    public enum AppScope
    {
        Ground = 1,
        Air = 2
    }

    [Flags]
    public enum Product : uint
    {
        Aware = 1,
        Civil = 2,
        Military = 4,
        FastPlan = 8,
        MissionControl = 16,
        SelneVel = 32,
        RHD = 64,
        All = 0xFFFFFFFF,
        AllButAware = 0xFFFFFFFE
    }
}
