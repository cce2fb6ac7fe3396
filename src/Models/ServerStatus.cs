/*
 * Server status as the launcher shows it. The ApiClient tests show that players, TPS and playtime
 * arrive as nested JSON objects and are flattened into these fields. A null latency from the
 * server is replaced by a value the client measures.
 */
namespace GarvoLor.Models;

/// <summary>
/// 服务器状态（GET /api/status）。
/// </summary>
public class ServerStatus
{
    public bool Online { get; set; }
    public string Host { get; set; } = "";
    public int Port { get; set; }
    public string Version { get; set; } = "";
    public string Source { get; set; } = "";
    public double? LatencyMs { get; set; }
    /// <summary>旧 API 的公告字符串。</summary>
    public string Announcement { get; set; } = "";
    public int PlayersOnline { get; set; }
    public int PlayersMax { get; set; }
    public double? TpsOneMinute { get; set; }
    public long PlaytimeTotalSeconds { get; set; }
    public AnnouncementInfo? AnnouncementInfo { get; set; }
}
