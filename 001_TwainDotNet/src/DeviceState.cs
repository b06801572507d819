namespace TwainDotNet
{
    using System;

    /// <summary>
    /// Explicit values keep serialized states stable if members are reordered.
    /// </summary>
    [Serializable]
    public enum DeviceState
    {
        UNKNOWN = 0,
        Idle = 1,
        Scanning = 2,
        Initialized = 3,
        Offline = 4,
    }
}
