/*
 * Data for a structured announcement. Strings start empty and Enabled starts false, so an absent
 * announcement reads as disabled.
 */
namespace GarvoLor.Models;

/// <summary>
/// 结构化公告：level 为 info / warning / urgent。
/// </summary>
public class AnnouncementInfo
{
    public bool Enabled { get; set; }
    public string Title { get; set; } = "";
    public string Level { get; set; } = "";
    public string Body { get; set; } = "";
    public string LinkText { get; set; } = "";
    public string LinkUrl { get; set; } = "";
    public string UpdatedAt { get; set; } = "";
}
