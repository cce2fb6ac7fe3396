/*
 * Loads local settings once, builds the API client from the saved base URL, and keeps four
 * long-lived views fed with server config and status. RefreshAsync runs once when the window loads
 * and then on every 30-second tick. Each run fetches config and status and passes the same three
 * objects to every view's Bind. The navigation buttons only swap which existing view ContentHost
 * shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GarvoLor.Models;
using GarvoLor.Services;
using GarvoLor.Views;

namespace GarvoLor;

/// <summary>
/// 主窗口：加载设置，从服务端接口拉取配置与状态，每 30 秒刷新并同步到各视图。
/// </summary>
public partial class MainWindow : Window
{
    private readonly LauncherSettings _settings;
    private readonly ApiClient _api;
    private readonly HomeView _home = new();
    private readonly ChangelogView _changelog = new();
    private readonly ProfileView _profile = new();
    private readonly SettingsView _settingsView;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(30) };

    public MainWindow()
    {
        InitializeComponent();
        _settings = SettingsStore.Load();
        _api = new ApiClient(_settings.ApiBaseUrl);
        _settingsView = new SettingsView(new ModpackService(_api));
        ContentHost.Content = _home;
        _timer.Tick += async (_, _) => await RefreshAsync();
    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        await RefreshAsync();
        // The timer starts only after the first refresh has finished, so the first periodic tick
        // comes 30 seconds after data is first shown.
        _timer.Start();
    }

    private async Task RefreshAsync()
    {
        LauncherConfig cfg;
        ServerStatus status;
        // 服务器不可用、返回错误状态或非 JSON 时按离线显示
        try { cfg = await _api.GetConfigAsync(); } catch { cfg = new LauncherConfig(); }
        // Config and status each have their own fallback, so a failed status request still keeps a
        // freshly fetched config.
        try { status = await _api.GetStatusAsync(); } catch { status = new ServerStatus(); }
        _home.Bind(cfg, status, _settings);
        _changelog.Bind(cfg, status, _settings);
        _profile.Bind(cfg, status, _settings);
        _settingsView.Bind(cfg, status, _settings);
    }

    private void Nav_Click(object sender, RoutedEventArgs e)
    {
        // Any Tag other than the three known strings, including a null Tag, falls back to the home
        // view.
        ContentHost.Content = ((Button)sender).Tag switch
        {
            "changelog" => _changelog,
            "profile" => _profile,
            "settings" => _settingsView,
            _ => (object)_home,
        };
    }
}
