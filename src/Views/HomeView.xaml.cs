/*
 * Fills the home page from the host window's config and server status on every Bind call, with no
 * change check. It sets the subtitle, server bar title and meta line, online badge, player,
 * playtime and latency figures, and finally the announcement bar. BindAnnouncement chooses between
 * a structured announcement and a plain legacy string. It stores the structured one in
 * _announcement, which the link click handler later reads to open its URL. Colours come from named
 * resources through FindResource, so each key used here must be defined.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using GarvoLor.Models;
using GarvoLor.Services;

namespace GarvoLor.Views;

public partial class HomeView : UserControl
{
    /// <summary>
    /// Set only when a structured announcement is shown and cleared for the legacy string, so the
    /// link handler acts only in the structured case.
    /// </summary>
    private AnnouncementInfo? _announcement;

    public HomeView()
    {
        InitializeComponent();
    }

    /// <summary>从主窗口同步数据：服务器状态（无条件、每次刷新）。</summary>
    public void Bind(LauncherConfig cfg, ServerStatus status, LauncherSettings settings)
    {
        // 副标题
        var serverName = string.IsNullOrWhiteSpace(cfg.ServerName) ? "繁花梦服务器" : cfg.ServerName;
        // The player count appears only when Online is true; offline, the count is ignored.
        SubtitleText.Text = status.Online
            ? $"{serverName} · 在线 {status.PlayersOnline} 人"
            : $"{serverName} · 服务器离线";

        // 服务器条标题：取配置名前缀 + " · 生存主服"
        // 例如 "繁花梦服务器" → "telberix · 生存主服"
        var titlePart = serverName.EndsWith("服务器") ? serverName[..^3] : serverName;
        // Trims the three-character suffix 服务器 when present, so 繁花梦服务器 gives 繁花梦 · 生存主服. A name
        // that is exactly 服务器 trims to empty and falls back here to telberix.
        if (string.IsNullOrWhiteSpace(titlePart)) titlePart = "telberix";
        ServerTitle.Text = $"{titlePart} · 生存主服";

        // 副文案：地址 · 版本 · 离线登录
        // 规则：地址为空 → 回退到探测 host；默认端口时隐藏端口
        var metaParts = new System.Collections.Generic.List<string>();
        var addr = cfg.ServerAddress;
        // A configured address is used as typed, port included. Only a blank one is rebuilt from
        // the probed host and port.
        if (string.IsNullOrWhiteSpace(addr))
        {
            var host = status.Host;
            // Port 0 is handled like the default. For example, host with port 25566 gives
            // host:25566, while 0 or 25565 gives the bare host. A blank host leaves addr blank, so
            // no address part appears.
            var showPort = status.Port is not (0 or 25565);  // 25565 MC 默认端口，不显示
            var portSuffix = showPort ? ":" + status.Port : "";
            if (!string.IsNullOrWhiteSpace(host))
                addr = $"{host}{portSuffix}";
        }
        if (!string.IsNullOrWhiteSpace(addr)) metaParts.Add(addr);
        if (!string.IsNullOrWhiteSpace(status.Version))
            metaParts.Add($"核心 {status.Version}");
        // This part is always added, so the meta line is never empty. With no address and no
        // version, it is this text alone.
        metaParts.Add("离线登录 · 无需正版");
        ServerMeta.Text = string.Join(" · ", metaParts);

        // 徽标
        BadgeText.Text = status.Online ? "在线" : "离线";
        BadgeBorder.Background = (System.Windows.Media.Brush)FindResource(
            status.Online ? "GreenSoft" : "OrangeSoft");
        BadgeText.Foreground = (System.Windows.Media.Brush)FindResource(
            status.Online ? "Green" : "Orange");

        // ---- 服务器 KPI ----
        // 当前在线人数
        StatOnline.Text = status.Online ? status.PlayersOnline.ToString() : "—";
        // 最大人数
        StatMax.Text = (status.Online && status.PlayersMax > 0) ? "/ " + status.PlayersMax : "/ —";
        // 总游戏时长
        var playtimeShort = FormatShort(status.PlaytimeTotalSeconds);
        // FormatShort returns null for zero or negative totals, which shows a dash plus a
        // placeholder note instead of a figure.
        if (playtimeShort is not null)
        {
            StatPlaytime.Text = playtimeShort;
            StatPlaytimePh.Text = "";
        }
        else
        {
            StatPlaytime.Text = "—";
            StatPlaytimePh.Text = "暂无数据";
        }
        // 延迟：≤ 800ms 绿色；800-2000ms 橙色；> 2000ms 或无值视为超时（橙）；离线灰
        if (!status.Online)
        {
            StatLatency.Text = "—";
            StatLatencyUnit.Text = "离线";
            StatLatency.Foreground = (System.Windows.Media.Brush)FindResource("Text3");
        }
        else if (status.LatencyMs is { } lat && lat <= 2000)
        {
            // The text uses the rounded value, but the colour uses the raw one. For example,
            // 1500.4 ms shows 1500 in orange, and 640 ms shows 640 in green.
            StatLatency.Text = ((int)Math.Round(lat)).ToString();
            StatLatencyUnit.Text = "ms";
            StatLatency.Foreground = (System.Windows.Media.Brush)FindResource(
                lat <= 800 ? "Green" : "Orange");
        }
        else
        {
            // Reached when the server is online but latency is null or above 2000, for example
            // 2500 ms, which shows as timeout instead of a number.
            StatLatency.Text = "—";
            StatLatencyUnit.Text = "超时";
            StatLatency.Foreground = (System.Windows.Media.Brush)FindResource("Orange");
        }

        // 公告（结构化优先 → 旧 fallback 字符串 → 隐藏）
        BindAnnouncement(cfg, status);
    }

    private void BindAnnouncement(LauncherConfig cfg, ServerStatus status)
    {
        // A non-null AnnouncementInfo from status wins even when it is disabled; the config
        // announcement is used only when status carries none. If the chosen one is disabled or its
        // body is blank, control drops to the legacy string check.
        var ai = status.AnnouncementInfo ?? (cfg.Announcement.Enabled ? cfg.Announcement : null);
        if (ai is not null && ai.Enabled && !string.IsNullOrWhiteSpace(ai.Body))
        {
            _announcement = ai;
            AnnouncementBar.Visibility = Visibility.Visible;
            AnnouncementTitle.Text = string.IsNullOrWhiteSpace(ai.Title) ? "公告" : ai.Title;
            AnnouncementBody.Text = ai.Body;
            ApplyAnnouncementLevel(ai.Level);
            if (!string.IsNullOrWhiteSpace(ai.LinkUrl))
            {
                AnnouncementLink.Visibility = Visibility.Visible;
                // A blank LinkText gets the default label; otherwise the arrow is appended to the
                // given text.
                AnnouncementLink.Content = string.IsNullOrWhiteSpace(ai.LinkText) ? "查看详情 ›" : ai.LinkText + " ›";
            }
            else
            {
                AnnouncementLink.Visibility = Visibility.Collapsed;
            }
        }
        else if (!string.IsNullOrWhiteSpace(status.Announcement))
        {
            // 服务器旧 API（motd 子行）：信息级，无链接
            _announcement = null;
            // The legacy string gets info colours and no link, and _announcement was cleared just
            // above, so a click opens nothing.
            AnnouncementBar.Visibility = Visibility.Visible;
            AnnouncementTitle.Text = "公告";
            AnnouncementBody.Text = status.Announcement;
            ApplyAnnouncementLevel("info");
            AnnouncementLink.Visibility = Visibility.Collapsed;
        }
        else
        {
            // 无公告：完全隐藏（无文案、无空白占位）
            AnnouncementBar.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Any level other than exactly urgent or warning, including null, gets the primary info
    /// colours.
    /// </summary>
    private void ApplyAnnouncementLevel(string level)
    {
        // 紧急 / 警告 / 信息 三档配色
        var (bgKey, titleKey) = level switch
        {
            "urgent" => ("UrgentSoft", "Urgent"),
            "warning" => ("OrangeSoft", "Orange"),
            _ => ("PrimarySoft", "Primary"),
        };
        AnnouncementBar.Background = (System.Windows.Media.Brush)FindResource(bgKey);
        AnnouncementTitle.Foreground = (System.Windows.Media.Brush)FindResource(titleKey);
    }

    private void AnnouncementLink_Click(object sender, RoutedEventArgs e)
    {
        // 公告链接 → 默认浏览器
        if (_announcement is null || string.IsNullOrWhiteSpace(_announcement.LinkUrl)) return;
        // Only absolute http or https URIs are launched; other schemes and relative text return
        // without action.
        if (!Uri.TryCreate(_announcement.LinkUrl, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) return;
        try
        {
            // UseShellExecute hands the URL to the shell, which opens it with the default handler.
            // Any exception is swallowed by the empty catch.
            Process.Start(new ProcessStartInfo(_announcement.LinkUrl) { UseShellExecute = true });
        }
        catch
        {
            // 启动失败不阻塞主窗口
        }
    }

    /// <summary>
    /// 总游戏时长短格式：
    /// 1h 30m → "1时30分"；2h → "2时"；45m → "45分"；不显示秒级。
    /// seconds ≤ 0 时返回 null。
    /// </summary>
    private static string? FormatShort(long seconds)
    {
        // For example, 59 seconds passes this check but gives h 0 and m 0, so it returns 0分, not
        // null. 5400 seconds gives h 1 and m 0 and returns 1时.
        if (seconds <= 0) return null;
        long h = seconds / 3600;
        long m = (seconds % 3600) / 60;
        if (h <= 0) return m + "分";
        if (m == 0) return h + "时";
        return h + "时" + m + "分";
    }

    private async void QuickLaunch_Click(object sender, RoutedEventArgs e)
    {
        var btn = (Button)sender;
        // Disabling the button during the delay keeps repeated clicks from starting overlapping
        // runs. The label and enabled state are restored after 1.5 seconds.
        btn.IsEnabled = false;
        btn.Content = "启动中…";
        // Demo: 短暂延时后结束"启动"动画
        await System.Threading.Tasks.Task.Delay(1500);
        btn.Content = "快速启动";
        btn.IsEnabled = true;
    }
}
