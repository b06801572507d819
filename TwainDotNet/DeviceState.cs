/*
 * Serializable device states with explicit values, from 0 for UNKNOWN to 9 for NotReady.
 */
namespace TwainDotNet
{
    using System;

    [Serializable]
    public enum DeviceState
    {
        UNKNOWN = 0,
        Idle = 1,
        Scanning = 2,
        Initialized = 3,
        Offline = 4,
        Connected = 5,
        Error = 6,
        Scan = 7,
        Ready = 8,
        NotReady = 9,
    }
}
