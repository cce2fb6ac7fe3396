namespace GarvoLor.Services;

/// <summary>
/// 本机硬件信息。
/// </summary>
public static class HardwareInfo
{
    /// <summary>物理内存（MB）。</summary>
    public static int TotalPhysicalMb() =>
        (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024 / 1024);
}
