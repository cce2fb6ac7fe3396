using System.Windows;

namespace GarvoLor;

/// <summary>
/// 应用入口：资源（画刷）见 App.xaml，启动窗口为 MainWindow。
/// </summary>
public partial class App : Application
{
}
