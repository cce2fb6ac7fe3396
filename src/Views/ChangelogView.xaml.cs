/*
 * Builds the changelog timeline in code: a fixed static list of releases is turned into WPF
 * elements and placed into the Timeline panel declared in XAML. Bind is the entry point from the
 * host window. It records the server's reported version and calls Render only when that version
 * differs from the last one drawn or the timeline is still empty. Render clears and rebuilds every
 * element each time and uses MakeTag for each entry's label. All colours come from resource keys
 * that must exist, since FindResource throws when a key is missing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GarvoLor.Models;
using GarvoLor.Services;

namespace GarvoLor.Views;

public partial class ChangelogView : UserControl
{
    // 服务端更新日志。
    private record LogEntry(string Type, string Text);   // type: "add" | "fix"
    /// <summary>
    /// Current adds the extra current-version text and chip to a release's heading. Date may be
    /// empty, in which case Render shows a fallback label instead.
    /// </summary>
    private record LogRelease(string Ver, string Date, bool Current, List<LogEntry> Items);

    /// <summary>
    /// Static and shared by all instances. Releases render in list order from top to bottom, and
    /// items render in list order inside their release's card.
    /// </summary>
    private static readonly List<LogRelease> Releases = new()
    {
        new("v1.21.11", "2026-06-12", true, new List<LogEntry>
        {
            new("add", "生存主服正式上线：城镇、家园、拍卖、商店、结婚、酿酒、钓鱼等全部玩法"),
            new("add", "箱子商店 + 全球拍卖行，自由经济体系"),
            new("add", "容器锁 + 领地保护 + 方块记录，三重防熊"),
            new("add", "一键砍树、快速落叶等便利优化"),
            new("add", "在线时长奖励系统：1h/5h/12h/24h 节点"),
            new("add", "游戏内语音聊天支持"),
            new("add", "背包自动备份，14 天内可恢复"),
            new("add", "苦力怕爆炸不破坏地形（彩色纸屑特效）"),
            new("add", "自定义钓鱼、农场系统、史莱姆区块查询"),
            new("add", "聊天翻译支持 30+ 种语言"),
            new("fix", "核心版本升级至 1.21.11"),
        }),
        new("v1.21.1", "", false, new List<LogEntry>
        {
            new("add", "大厅 & 跑酷服首次上线"),
        }),
    };

    private string _currentVersion = "";
    /// <summary>
    /// Holds the version string last drawn. It starts empty, so comparing against it alone cannot
    /// tell a first call from an unchanged one.
    /// </summary>
    private string _renderedSig = "";

    public ChangelogView()
    {
        InitializeComponent();
    }

    /// <summary>从主窗口同步数据。</summary>
    public void Bind(LauncherConfig cfg, ServerStatus status, LauncherSettings settings)
    {
        _currentVersion = status.Version;
        // 仅首次或状态变化时重绘
        var sig = _currentVersion;
        // The child-count check covers the first call. If the status version is empty, sig equals
        // the initial empty _renderedSig, and without this check nothing would ever be drawn.
        if (sig == _renderedSig && Timeline.Children.Count > 0) return;
        _renderedSig = sig;
        Render();
    }

    private void Render()
    {
        // Clearing first keeps repeated Render calls from stacking duplicate timelines.
        Timeline.Children.Clear();
        foreach (var r in Releases)
        {
            // ---------- 版本标题行（左：圆点+版本号+日期+当前标识）----------
            var wrap = new StackPanel { Margin = new Thickness(0, 0, 0, 22) };

            var head = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
            var dot = new Ellipse { Width = 9, Height = 9, Fill = (Brush)FindResource("Primary"),
                Margin = new Thickness(0, 3, 12, 0) };
            DockPanel.SetDock(dot, Dock.Left);
            head.Children.Add(dot);

            var left = new StackPanel { Orientation = Orientation.Horizontal };
            left.Children.Add(new TextBlock
            {
                Text = r.Ver, FontSize = 16.5, FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("Text"),
            });
            // Every release gets exactly one date slot: the date itself, or the fallback label
            // when Date is empty.
            if (!string.IsNullOrEmpty(r.Date))
                left.Children.Add(new TextBlock
                {
                    Text = r.Date, FontSize = 11.5, Margin = new Thickness(8, 3, 0, 0),
                    Foreground = (Brush)FindResource("Text3"),
                });
            else
                left.Children.Add(new TextBlock
                {
                    Text = "初始部署", FontSize = 11.5, Margin = new Thickness(8, 3, 0, 0),
                    Foreground = (Brush)FindResource("Text3"),
                });

            // 当前版本：浅色标记 + 绿色 chip
            if (r.Current)
            {
                left.Children.Add(new TextBlock
                {
                    Text = "· 当前版本", FontSize = 11.5, Margin = new Thickness(6, 3, 0, 0),
                    Foreground = (Brush)FindResource("Text3"),
                });

                var chip = new Border
                {
                    Background = (Brush)FindResource("GreenSoft"),
                    CornerRadius = new CornerRadius(999),
                    Padding = new Thickness(8, 2, 8, 2),
                    Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = "当前版本",
                        Foreground = (Brush)FindResource("Green"),
                        FontSize = 11, FontWeight = FontWeights.SemiBold,
                    },
                };
                left.Children.Add(chip);
            }

            head.Children.Add(left);
            wrap.Children.Add(head);

            // ---------- 项目卡 ----------
            var block = new Border
            {
                Background = (Brush)FindResource("CardBg"),
                BorderBrush = (Brush)FindResource("Border"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 8, 14, 8),
                Margin = new Thickness(21, 0, 0, 0),
            };
            // The card's left margin of 21 matches the dot's width of 9 plus its right margin of
            // 12, so the card lines up under the version text.
            var items = new StackPanel();
            block.Child = items;

            for (int i = 0; i < r.Items.Count; i++)
            {
                var e = r.Items[i];
                // The divider is a bottom border on every row except the last. With 11 items, rows
                // 0 to 9 get thickness 1 and row 10 gets 0, so no line sits against the card's
                // bottom edge.
                var row = new Border
                {
                    BorderBrush = (Brush)FindResource("Border"),
                    BorderThickness = new Thickness(0, 0, 0, i == r.Items.Count - 1 ? 0 : 1),
                    Padding = new Thickness(0, 5, 0, 5),
                };
                var rowDock = new DockPanel();

                // The tag is docked left before the text is added, so the text, as the DockPanel's
                // last child, fills the rest of the row and wraps within it.
                var tag = MakeTag(e.Type);
                DockPanel.SetDock(tag, Dock.Left);
                rowDock.Children.Add(tag);
                rowDock.Children.Add(new TextBlock
                {
                    Text = e.Text, TextWrapping = TextWrapping.Wrap,
                    FontSize = 12.5, Foreground = (Brush)FindResource("Text2"),
                    Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
                });
                row.Child = rowDock;
                items.Children.Add(row);
            }

            wrap.Children.Add(block);
            Timeline.Children.Add(wrap);
        }
    }

    // 新增 / 调整 两种类型标签
    private Border MakeTag(string type)
    {
        // Only the exact string "add" gives the green 新增 tag. Any other type, including different
        // casing or null, yields the orange 调整 tag.
        bool isAdd = type == "add";
        var b = new Border
        {
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(0, 0, 0, 0),
        };
        b.Background = (Brush)FindResource(isAdd ? "TagGreenBg" : "TagOrangeBg");
        b.Padding = new Thickness(7, 4, 7, 4);
        b.VerticalAlignment = VerticalAlignment.Center;
        b.Child = new TextBlock
        {
            Text = isAdd ? "新增" : "调整", FontSize = 11, FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource(isAdd ? "TagGreenFg" : "TagOrangeFg"),
        };
        return b;
    }

    private async void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        // Rebuilds from the static list only, without rereading server status, so the result
        // matches what was drawn before.
        Render();
        await System.Threading.Tasks.Task.Delay(300);
    }
}
