using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using InsightPy.Services;

namespace InsightPy.Views;

/// <summary>アセット（スクリプトへ環境変数 INSIGHTPY_名前 で渡す設定値・秘密の値）の一覧・追加・削除。</summary>
public partial class AssetsDialog : Window
{
    private readonly Action<string> _insert;

    /// <param name="insert">使い方サンプルをエディタに入れる処理（MainWindow から渡される）。</param>
    public AssetsDialog(Action<string> insert)
    {
        _insert = insert;
        InitializeComponent();
        Refresh();
    }

    private void Refresh()
    {
        AssetList.Children.Clear();
        foreach (var asset in AssetsStore.All)
        {
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
            var delete = new Button
            {
                Content = Loc.Instance.Get("Assets.Delete"), Style = (Style)FindResource("ToolButton"),
                VerticalAlignment = VerticalAlignment.Center,
            };
            var name = asset.Name;
            delete.Click += (_, _) =>
            {
                if (!MessageDialog.Confirm(this, Loc.Instance.Format("Dialog.DeleteConfirm", name))) return;
                AssetsStore.Remove(name);
                Refresh();
            };
            DockPanel.SetDock(delete, Dock.Right);
            row.Children.Add(delete);
            var text = new StackPanel();
            text.Children.Add(new TextBlock
            {
                Text = asset.Name + "  =  " + (asset.Secret ? Loc.Instance.Get("Assets.SecretMask") : asset.Value),
                FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
            });
            text.Children.Add(new TextBlock
            {
                Text = Loc.Instance.Format("Assets.EnvHint", AssetsStore.EnvName(asset.Name)), FontSize = 11.5,
                Foreground = (Brush)FindResource("TextTertiaryBrush"),
            });
            row.Children.Add(text);
            AssetList.Children.Add(row);
        }
        EmptyText.Visibility = AssetsStore.All.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Add_Click(object sender, RoutedEventArgs e)
    {
        var name = NameBox.Text.Trim();
        if (name.Length == 0) { MessageDialog.Info(this, Loc.Instance.Get("Assets.NeedName")); return; }
        // 別の名前が同じ環境変数に落ちるなら、上書きしてよいか確かめる。
        var clash = AssetsStore.EnvCollision(name);
        if (clash != null && !MessageDialog.Confirm(this, Loc.Instance.Format("Assets.EnvClash", clash, AssetsStore.EnvName(name))))
            return;
        if (clash != null) AssetsStore.Remove(clash);
        AssetsStore.Set(name, ValueBox.Text, SecretBox.IsChecked == true);
        NameBox.Text = ValueBox.Text = "";
        SecretBox.IsChecked = false;
        Refresh();
    }

    /// <summary>保存済みのアセットを os.environ で読む短いサンプル（秘密の値は表示しない）をエディタに入れて閉じる。</summary>
    private void OpenSample_Click(object sender, RoutedEventArgs e)
    {
        var code = new System.Text.StringBuilder("# " + Loc.Instance.Get("Assets.Title") + "\nimport os\n\n");
        code.Append("for name in sorted(n for n in os.environ if n.startswith(\"INSIGHTPY_\")):\n    print(name)\n\n");
        foreach (var asset in AssetsStore.All)
        {
            var env = AssetsStore.EnvName(asset.Name);
            code.Append(asset.Secret
                ? $"print(\"{env} =\", \"***\" if os.environ.get(\"{env}\") else \"\")\n"
                : $"print(\"{env} =\", os.environ.get(\"{env}\", \"\"))\n");
        }
        _insert(code.ToString());
        Close();
    }

    private void Header_Drag(object sender, MouseButtonEventArgs e)
    { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
