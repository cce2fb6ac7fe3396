/*
 * Shows the launcher's modpack list as one card per pack and lets the user install or update a
 * pack from its card. Bind takes the pack list from the launcher config and rebuilds the cards
 * through Render and BuildCard only when the set of pack ids and versions has changed. Each card's
 * button starts InstallAsync, which reports progress into controls belonging to that card and then
 * resets the button through RefreshButton. The shared _busy flag allows one install at a time
 * across all cards and stops Bind from rebuilding the cards while an install is running.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GarvoLor.Models;
using GarvoLor.Services;

namespace GarvoLor.Views;

public partial class ModpackView : UserControl
{
    private readonly ModpackService _service;
    /// <summary>
    /// Never null after Bind, because a null list from the config is replaced with an empty one.
    /// </summary>
    private List<ModpackInfo> _packs = new();
    /// <summary>
    /// Joined "id:version" pairs of the last rendered list, used to detect whether a new config
    /// actually changes what the cards show.
    /// </summary>
    private string _signature = "";
    /// <summary>
    /// Set for the whole of an install, from its start until its finally block, and read by both
    /// Bind and InstallAsync.
    /// </summary>
    private bool _busy;

    public ModpackView(ModpackService service)
    {
        _service = service;
        InitializeComponent();
    }

    public void Bind(LauncherConfig cfg, ServerStatus status, LauncherSettings settings)
    {
        _packs = cfg.Modpacks.List ?? new List<ModpackInfo>();
        // For packs a 1.0 and b 2.1 the signature is "a:1.0|b:2.1", so a change to any id, any
        // version or the pack order forces a rebuild.
        var sig = string.Join("|", _packs.ConvertAll(p => p.Id + ":" + p.Version));
        // 用户正在安装时禁止配置刷新重建卡片（重建会丢失进度条控件，并重新启用安装按钮）。
        if (_busy) return;
        // With an empty list the panel has no children, so this check fails and Render runs again;
        // that only re-shows the empty hint. Because _signature is left alone while busy, the
        // first Bind after an install still sees the change and rebuilds.
        if (sig == _signature && ListPanel.Children.Count > 0) return;
        _signature = sig;
        Render();
    }

    private void Render()
    {
        // Dropping the old cards also drops their click handlers and per-card progress controls.
        ListPanel.Children.Clear();
        EmptyHint.Visibility = _packs.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        foreach (var pack in _packs)
            ListPanel.Children.Add(BuildCard(pack));
    }

    private Border BuildCard(ModpackInfo pack)
    {
        // Installed state is read from the service while the card is built, so a card shows the
        // state at its last render and not a live one.
        var installed = _service.GetInstalled(pack.Id);
        var sameVersion = installed != null && installed.Version == pack.Version;

        var card = new Border
        {
            Background = (Brush)FindResource("CardBg"),
            BorderBrush = (Brush)FindResource("Border"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(14, 13, 14, 13),
            Margin = new Thickness(0, 0, 0, 8)
        };

        // Fixed width keeps the buttons lined up across cards whatever the pack's text length.
        var right = new StackPanel { Width = 132, VerticalAlignment = VerticalAlignment.Center };
        var installButton = new Button
        {
            Height = 30,
            Padding = new Thickness(14, 0, 14, 0),
            FontSize = 13,
            Cursor = System.Windows.Input.Cursors.Hand,
            Foreground = Brushes.White,
            BorderThickness = new Thickness(0),
            FontWeight = FontWeights.SemiBold
        };
        var progress = new ProgressBar { Height = 4, Margin = new Thickness(0, 9, 0, 0), Visibility = Visibility.Collapsed };
        var progressMsg = new TextBlock { FontSize = 11, Foreground = (Brush)FindResource("Text3"), Margin = new Thickness(0, 5, 0, 0), TextWrapping = TextWrapping.Wrap };
        right.Children.Add(installButton);
        right.Children.Add(progress);
        right.Children.Add(progressMsg);

        var left = new StackPanel();
        var nameRow = new StackPanel { Orientation = Orientation.Horizontal };
        nameRow.Children.Add(new TextBlock { Text = pack.Name, FontSize = 15.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("Text") });
        if (pack.Recommended)
        {
            var tag = new Border
            {
                Background = (Brush)FindResource("GreenSoft"),
                CornerRadius = new CornerRadius(999),
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(8, 1, 0, 0),
                Child = new TextBlock { Text = "推荐", Foreground = (Brush)FindResource("Green"), FontSize = 11, FontWeight = FontWeights.SemiBold }
            };
            nameRow.Children.Add(tag);
        }
        left.Children.Add(nameRow);

        var meta = new TextBlock
        {
            Margin = new Thickness(0, 4, 0, 0),
            FontSize = 11.5,
            Foreground = (Brush)FindResource("Text3")
        };
        // Optional parts are skipped when blank, so the " · " separators never surround empty
        // text; the loader part is always included.
        var metaParts = new List<string>();
        if (!string.IsNullOrWhiteSpace(pack.McVersion)) metaParts.Add("MC " + pack.McVersion);
        metaParts.Add(LoaderName(pack.Loader));
        if (!string.IsNullOrWhiteSpace(pack.Version)) metaParts.Add("包版本 " + pack.Version);
        if (pack.SizeBytes > 0) metaParts.Add(FormatSize(pack.SizeBytes));
        meta.Text = string.Join(" · ", metaParts);
        left.Children.Add(meta);

        if (!string.IsNullOrWhiteSpace(pack.ReleaseNotes))
        {
            var notes = new TextBlock
            {
                Margin = new Thickness(0, 6, 0, 0),
                FontSize = 11.5,
                Foreground = (Brush)FindResource("Text3"),
                TextWrapping = TextWrapping.Wrap,
                Text = pack.ReleaseNotes
            };
            left.Children.Add(notes);
        }

        RefreshButton(installButton, installed, sameVersion);
        // The handler captures this card's own button and progress controls, so progress from an
        // install appears only on the card that started it.
        installButton.Click += async (_, _) => await InstallAsync(pack, installButton, progress, progressMsg);

        var dock = new DockPanel();
        // The right column is docked and added before the left column, so the text column takes
        // whatever width is left.
        DockPanel.SetDock(right, Dock.Right);
        dock.Children.Add(right);
        dock.Children.Add(left);
        card.Child = dock;
        return card;
    }

    /// <summary>
    /// Chooses one of three states: not installed shows install, the same version shows the
    /// installed version in green, and a different version shows update. The button stays enabled
    /// in every state, so an installed pack can be installed again.
    /// </summary>
    private void RefreshButton(Button button, InstalledInstance? installed, bool sameVersion)
    {
        if (installed == null)
        {
            button.Content = "安装";
            button.Background = (Brush)FindResource("Primary");
            button.Foreground = Brushes.White;
            button.IsEnabled = true;
        }
        else if (sameVersion)
        {
            button.Content = "已安装 v" + installed.Version;
            button.Background = (Brush)FindResource("GreenSoft");
            button.Foreground = (Brush)FindResource("Green");
            button.IsEnabled = true;
        }
        else
        {
            button.Content = "更新";
            button.Background = (Brush)FindResource("Primary");
            button.Foreground = Brushes.White;
            button.IsEnabled = true;
        }
    }

    private async Task InstallAsync(ModpackInfo pack, Button button, ProgressBar progress, TextBlock msg)
    {
        // A second click on any card while an install runs returns at once.
        if (_busy) return;
        _busy = true;
        button.IsEnabled = false;
        button.Content = "安装中…";
        progress.Visibility = Visibility.Visible;
        progress.Value = 0;
        msg.Visibility = Visibility.Visible;

        // Progress<T> created here, on the UI thread, runs this callback through the UI
        // synchronization context, so the progress bar and message can be updated directly.
        var reporter = new Progress<ModpackProgress>(p =>
        {
            progress.Value = p.Percent;
            msg.Text = p.Message;
        });

        try
        {
            await _service.InstallAsync(pack, reporter, CancellationToken.None);
            msg.Text = "安装完成";
            var installed = _service.GetInstalled(pack.Id);
            // sameVersion is passed as true after a successful install without comparing versions
            // again.
            RefreshButton(button, installed, true);
            button.IsEnabled = true;
        }
        catch (Exception ex)
        {
            msg.Text = "安装失败：" + ex.Message;
            button.Content = "重试";
            button.IsEnabled = true;
            progress.Visibility = Visibility.Collapsed;
            MessageBox.Show(ex.Message, "整合包安装失败", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        finally
        {
            // Cleared in finally so a failed install does not leave every card locked.
            _busy = false;
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive; any other loader id is shown as it is.
    /// </summary>
    private static string LoaderName(string loader) => loader switch
    {
        "vanilla" => "原版",
        "forge" => "Forge",
        "fabric" => "Fabric",
        "quilt" => "Quilt",
        "neoforge" => "NeoForge",
        "purpur" => "Purpur",
        "paper" => "Paper",
        _ => loader
    };

    /// <summary>
    /// Each unit is used below 1024 of the next one; 1536 bytes gives "1.5 KB" and 1572864 bytes
    /// gives "1.5 MB", with two decimals only for GB. The decimal separator follows the current
    /// culture.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        if (bytes < 1024) return bytes + " B";
        if (bytes < 1024 * 1024) return (bytes / 1024.0).ToString("0.0") + " KB";
        if (bytes < 1024L * 1024 * 1024) return (bytes / 1024.0 / 1024).ToString("0.0") + " MB";
        return (bytes / 1024.0 / 1024 / 1024).ToString("0.00") + " GB";
    }
}
