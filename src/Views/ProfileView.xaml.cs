/*
 * Fills the profile page from the launcher settings and server status: the account name, whether
 * the server API counts as linked, and the playtime as hours and minutes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GarvoLor.Models;
using GarvoLor.Services;

namespace GarvoLor.Views;

public partial class ProfileView : UserControl
{
    public ProfileView()
    {
        InitializeComponent();
    }

    public void Bind(LauncherConfig cfg, ServerStatus status, LauncherSettings settings)
    {
        ProfileName.Text = settings.AccountName;
        SubtitleText.Text = "账号信息与游玩数据 · 当前账户为占位";

        // The API counts as linked when any playtime has been recorded or the server reports
        // itself online; the dot and label both switch between green and orange on this one value.
        var apiLinked = status.PlaytimeTotalSeconds > 0 || status.Online;
        ApiStateText.Text = apiLinked ? "已对接" : "待对接";
        ApiStateDot.Fill = (Brush)FindResource(apiLinked ? "Green" : "Orange");
        ApiStateText.Foreground = (Brush)FindResource(apiLinked ? "Green" : "Orange");

        // 游玩时长：来自 status.PlaytimeTotalSeconds。
        var totalSeconds = status.PlaytimeTotalSeconds;
        // Leftover seconds below a full minute are dropped; with whole-number seconds, 5400 shows
        // as 1 hour and 30 minutes.
        var hours = totalSeconds / 3600;
        var minutes = (totalSeconds % 3600) / 60;
        // Clearing first keeps repeated Bind calls from adding a second set of runs.
        PtBig.Inlines.Clear();
        PtBig.Inlines.Add(new Run(hours.ToString()) { FontSize = 34, FontWeight = FontWeights.Bold });
        PtBig.Inlines.Add(new Run(" 小时 ") { FontSize = 13, Foreground = (Brush)FindResource("Text3") });
        PtBig.Inlines.Add(new Run(minutes.ToString()) { FontSize = 34, FontWeight = FontWeights.Bold });
        PtBig.Inlines.Add(new Run(" 分钟 ") { FontSize = 13, Foreground = (Brush)FindResource("Text3") });
        // 总计的数值跟随上面的占位值（0 → "—"）
        var totalText = totalSeconds > 0 ? $"{hours} 小时 {minutes} 分钟" : "—";
        TagPlaytime.Text = $"总计 {totalText}（占位）";
        // Reuses the linked check above, so the footer matches the state dot.
        PtFoot.Text = apiLinked ? "数据来自服务器 API" : "占位数据 · 来自服务器 API（待对接）";
    }
}
