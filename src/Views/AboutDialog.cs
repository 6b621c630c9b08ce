using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using InsightPy.Services;

namespace InsightPy.Views;

/// <summary>バージョン・使用中の Python・開発元を示す小さな画面。</summary>
public static class AboutDialog
{
    public static void Show(Window owner, string runtime)
    {
        // 開発元はデータフォルダ（…\JalneDor\InsightPy）の親フォルダ名。
        var vendor = Path.GetFileName(Path.GetDirectoryName(AppPaths.DataDir)) ?? "";
        var panel = new StackPanel { Margin = new Thickness(20, 16, 20, 16), MinWidth = 300 };
        panel.Children.Add(new TextBlock { Text = "InsightPy", FontSize = 18, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 10) });
        foreach (var (key, value) in new[]
                 {
                     ("About.Version", Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? ""),
                     ("About.Runtime", runtime),
                     ("About.Vendor", vendor),
                 })
            panel.Children.Add(new TextBlock { Text = Loc.Instance.Get(key) + ": " + value, Margin = new Thickness(0, 0, 0, 4) });
        var close = new Button
        {
            Content = Loc.Instance.Get("About.Close"), MinWidth = 80, IsCancel = true, IsDefault = true,
            HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0),
        };
        panel.Children.Add(close);
        var dlg = new Window
        {
            Title = Loc.Instance.Get("About.Title"), Content = panel, Owner = owner,
            SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false,
        };
        close.Click += (_, _) => dlg.Close();
        dlg.ShowDialog();
    }
}
