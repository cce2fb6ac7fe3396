namespace GarvoLor.Models;

/// <summary>
/// 安装进度：Percent 为 0 到 100。
/// </summary>
public class ModpackProgress
{
    public double Percent { get; set; }
    public string Message { get; set; } = "";
}
