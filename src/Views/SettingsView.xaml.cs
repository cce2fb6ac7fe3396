/*
 * Code-behind for the settings page. It mirrors a LauncherSettings object into the controls and
 * writes control changes back to disk through SettingsStore, and it hosts a ModpackView as its
 * download section. Bind or BindSettings must run before edits can save. Until then _settings is
 * null and the handlers do nothing. While controls are filled, _binding suppresses Save, and
 * _loadingJava keeps the stored Java path from being overwritten while the Java list is rebuilt.
 * Memory is set either by a slider or by preset buttons whose Tag holds a megabyte count, and
 * side-navigation buttons switch the visible panel by their Tag.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GarvoLor.Models;
using GarvoLor.Services;

namespace GarvoLor.Views;

public partial class SettingsView : UserControl
{
    private LauncherSettings? _settings;
    /// <summary>
    /// BindSettings is called again by the reset button. This flag stops the toggle and combo
    /// handlers from being attached a second time, which would save once per extra copy.
    /// </summary>
    private bool _bound;
    private bool _loadingJava;  // 加载 Java 列表时抑制自动保存
    private bool _binding;      // 绑定过程中抑制保存

    public SettingsView(ModpackService modpacks)
    {
        InitializeComponent();
        // 下载中心是独立视图，在这里内嵌复用
        DownloadHost.Content = new ModpackView(modpacks);
    }

    /// <summary>同时绑定自定义设置 + 整合包目录列表（窗口数据加载完成后调用）。</summary>
    public void Bind(LauncherConfig cfg, ServerStatus status, LauncherSettings settings)
    {
        // Settings are bound first, then the embedded download view receives the same settings
        // object.
        BindSettings(settings);
        if (DownloadHost.Content is ModpackView mp)
            mp.Bind(cfg, status, settings);
    }

    /// <summary>仅绑定自定义设置（Java 扫描 + 填充各控件）。可重复调用，用于整体恢复。</summary>
    public void BindSettings(LauncherSettings settings)
    {
        _settings = settings;
        _binding = true;

        if (!_bound)
        {
            FullscreenToggle.Checked += (_, _) => Save();
            FullscreenToggle.Unchecked += (_, _) => Save();
            AutoConnectToggle.Checked += (_, _) => Save();
            AutoConnectToggle.Unchecked += (_, _) => Save();
            ResCombo.SelectionChanged += (_, _) => Save();
            JavaCombo.SelectionChanged += (_, _) => Save();   // 变更立即保存（运行中也生效）
            _bound = true;

            // 内存滑块上限 = 本机物理内存（按 256MB 对齐，最低 1024）
            int total = HardwareInfo.TotalPhysicalMb();
            // The physical memory in MB is rounded down to a multiple of 256. For example, 16000
            // gives 62 × 256 = 15872, and 900 gives 768, which is raised to the 1024 floor.
            MemRange.Maximum = Math.Max(1024, (total / 256) * 256);
        }

        // 1. 加载并扫描 Java
        LoadJava();

        // 2. 填充值（赋值不触发保存，因为此时 _binding = true）
        MemRange.Value = Math.Min(_settings.MemoryMb, MemRange.Maximum);
        MemVal.Text = _settings.MemoryMb + " MB";

        // The saved resolution must match an item's text exactly. When nothing matches, the first
        // item is chosen below.
        foreach (ComboBoxItem item in ResCombo.Items)
        {
            if (item.Content?.ToString() == _settings.Resolution)
            {
                ResCombo.SelectedItem = item;
                break;
            }
        }
        if (ResCombo.SelectedItem is null && ResCombo.Items.Count > 0)
            ResCombo.SelectedIndex = 0;

        FullscreenToggle.IsChecked = _settings.Fullscreen;
        JvmArgsBox.Text = _settings.JvmArgs;
        JvmPlaceholder.Visibility = string.IsNullOrEmpty(_settings.JvmArgs)
            ? Visibility.Visible : Visibility.Collapsed;
        AutoConnectToggle.IsChecked = _settings.AutoConnect;

        DataDirText.Text = DataPaths.Root;

        // 底部版本号为占位文本
        SubNavVersion.Text = "GARVOLOR v1.0.0（占位）";

        // 刷新内存段选中态
        SyncMemoryUi();
        _binding = false;
    }

    /// <summary>
    /// Rebuilds the Java list from a fresh scan. Each detected runtime's Tag holds its path, and a
    /// final manual entry has an empty Tag. If the saved path is empty or no longer found, index 0
    /// is selected, which is the manual entry when the scan finds nothing. Changes to the combo
    /// fire SelectionChanged and so Save, but _loadingJava leaves JavaPath untouched. An unmatched
    /// saved path therefore stays stored until the user picks another item.
    /// </summary>
    private void LoadJava()
    {
        _loadingJava = true;
        string? saved = _settings?.JavaPath;
        JavaCombo.Items.Clear();
        foreach (var r in JavaScanner.Scan())
        {
            string shown = r.Path;
            if (!string.IsNullOrWhiteSpace(r.Version)) shown += $"（Java {r.Version}）";
            shown += " · 自动检测";
            JavaCombo.Items.Add(new ComboBoxItem { Content = shown, Tag = r.Path });
        }
        JavaCombo.Items.Add(new ComboBoxItem { Content = "手动指定路径…", Tag = "" });

        bool matched = false;
        if (!string.IsNullOrWhiteSpace(saved))
        {
            foreach (ComboBoxItem o in JavaCombo.Items)
                if (o.Tag as string == saved) { JavaCombo.SelectedItem = o; matched = true; break; }
        }
        if (!matched) JavaCombo.SelectedIndex = 0;
        _loadingJava = false;
    }

    private void ScanJava_Click(object sender, RoutedEventArgs e)
    {
        LoadJava();
        // The trailing manual entry is subtracted so that only detected runtimes are counted.
        int n = JavaCombo.Items.Count - 1;   // 末尾一项是“手动指定”
        MessageBox.Show($"已扫描到 {Math.Max(0, n)} 个 Java 运行时。", "扫描本机",
            MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void OpenDataFolder_Click(object s, RoutedEventArgs e)
    {
        // Failures to start Explorer are ignored silently.
        try { Process.Start("explorer.exe", DataPaths.Root); } catch { }
    }

    /// <summary>同步内存段选中态。</summary>
    private void SyncMemoryUi()
    {
        MemVal.Text = _settings!.MemoryMb + " MB";
        foreach (var child in MemSeg.Children)
        {
            if (child is not Button b) continue;
            if (b.Tag is not string tag) continue;
            // Every preset button's Tag must be an integer string, or int.Parse throws here.
            int mb = int.Parse(tag);
            bool sel = mb == _settings.MemoryMb;
            b.Background = sel ? (Brush)FindResource("Primary") : Brushes.White;
            b.Foreground = sel ? Brushes.White : (Brush)FindResource("Text2");
            b.BorderBrush = sel ? (Brush)FindResource("Primary") : (Brush)FindResource("BorderStrong");
            b.FontWeight = sel ? FontWeights.SemiBold : FontWeights.Normal;
        }
    }

    private void MemSeg_Click(object sender, RoutedEventArgs e)
    {
        var b = (Button)sender;
        _settings!.MemoryMb = int.Parse((string)b.Tag);
        MemRange.Value = _settings.MemoryMb;   // 会触发 MemRange_ValueChanged → Save
        SyncMemoryUi();
        // The explicit Save covers the case where the slider value does not change, such as
        // picking the already-selected preset, so no ValueChanged event fires.
        Save();
    }

    private void MemRange_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_settings is null) return;
        // The slider's double is rounded to whole megabytes before it is stored.
        _settings.MemoryMb = (int)Math.Round(MemRange.Value);
        SyncMemoryUi();
        Save();
    }

    private void JvmArgs_Changed(object sender, TextChangedEventArgs e)
    {
        JvmPlaceholder.Visibility = string.IsNullOrEmpty(JvmArgsBox.Text)
            ? Visibility.Visible : Visibility.Collapsed;
        // The placeholder updates even before binding, but nothing is stored until _settings
        // exists.
        if (_settings is null) return;
        _settings.JvmArgs = JvmArgsBox.Text;
        Save();
    }

    private void SubNav_Click(object sender, RoutedEventArgs e)
    {
        string tab = (string)((Button)sender).Tag;
        // 侧栏切换
        foreach (Button b in FindSiblings(NavLaunch))
        {
            bool sel = (string)b.Tag == tab;
            b.Background = sel ? (Brush)FindResource("PrimarySoft") : Brushes.Transparent;
            b.Foreground = sel ? (Brush)FindResource("Primary") : (Brush)FindResource("Text2");
            b.FontWeight = sel ? FontWeights.SemiBold : FontWeights.Normal;
        }

        // 内容显示（启动 / 下载 真实；其余占位）
        PanelLaunch.Visibility = tab == "launch" ? Visibility.Visible : Visibility.Collapsed;
        PanelDownload.Visibility = tab == "download" ? Visibility.Visible : Visibility.Collapsed;
        // A tag other than launch, download, ui or tools hides all three panels.
        PanelPlaceholder.Visibility = (tab is "ui" or "tools") ? Visibility.Visible : Visibility.Collapsed;
        if (tab == "ui" || tab == "tools")
        {
            PlaceholderText.Text = tab == "ui"
                ? "界面与行为为预留分类：主题、托盘、启动动画等设置将在后续版本接入。"
                : "工具为预留分类：日志导出、崩溃诊断、缓存清理等将在后续版本接入。";
        }
    }

    private static IEnumerable<Button> FindSiblings(Button button)
    {
        // If NavLaunch's parent is not a Panel, nothing is yielded and no highlighting changes.
        if (button.Parent is Panel p)
            foreach (var child in p.Children)
                if (child is Button b) yield return b;
    }

    private void ResetDefaults_Click(object sender, RoutedEventArgs e)
    {
        _settings!.MemoryMb = 2048;
        _settings.Resolution = "1280 × 720";
        _settings.Fullscreen = false;
        _settings.JvmArgs = "";
        _settings.AutoConnect = true;
        // Written directly: Save would copy the old control values back over the reset ones.
        SettingsStore.Save(_settings);
        // Rebinding pushes the reset values into the controls while _binding suppresses saves.
        // JavaPath is not reset.
        BindSettings(_settings);   // 用恢复后的设置整体刷新
    }

    /// <summary>把当前 UI 状态写入设置并落盘。</summary>
    private void Save()
    {
        // Saves are skipped before any settings are bound and while controls are being filled.
        if (_settings is null || _binding) return;

        // The manual-path item has an empty Tag, so choosing it stores "".
        if (!_loadingJava && JavaCombo.SelectedItem is ComboBoxItem j)
            _settings.JavaPath = j.Tag as string ?? "";

        if (ResCombo.SelectedItem is ComboBoxItem r)
            _settings.Resolution = r.Content?.ToString() ?? "";

        // Memory and JVM arguments are not read here, because their own handlers write them into
        // _settings before calling Save.
        _settings.Fullscreen = FullscreenToggle.IsChecked ?? false;
        _settings.AutoConnect = AutoConnectToggle.IsChecked ?? false;

        SettingsStore.Save(_settings);
    }
}
