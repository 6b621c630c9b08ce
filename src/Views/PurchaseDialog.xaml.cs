/*
 * Shows the license plan choices and opens each plan's purchase or contact page through
 * BrowserLauncher.OpenUrlWithLang. Each address is built from one shared base plus product and
 * plan query values. The academic row is visible only when the UI language is exactly "JA".
 */
using InsightPy.Services;
using System.Windows;
using System.Windows.Input;

namespace InsightPy.Views
{
    /// <summary>
    /// ライセンスプラン選択画面。各プランの購入ページ・問い合わせページを既定のブラウザで開く。
    /// 日本語UIのときだけ学生版行を表示する。
    /// </summary>
    public partial class PurchaseDialog : Window
    {
        /// <summary>
        /// Shared prefix for all four addresses, so changing it moves every button's target at
        /// once.
        /// </summary>
        private const string Base = "https://license.example";

        public PurchaseDialog()
        {
            InitializeComponent();
            // 学生版は日本語UIのときだけ表示。
            AcademicRow.Visibility = Loc.Instance.Language == "JA"
                ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Academic_Click(object sender, RoutedEventArgs e) => BrowserLauncher.OpenUrlWithLang($"{Base}/buy?product=INPY&plan=academic");

        /// <summary>
        /// DragMove is called only while the mouse button that raised the event is still pressed.
        /// </summary>
        private void Header_Drag(object sender, MouseButtonEventArgs e)
        { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); }

        private void Personal_Click(object sender, RoutedEventArgs e) => BrowserLauncher.OpenUrlWithLang($"{Base}/buy?product=INPY&plan=personal");

        private void Business_Click(object sender, RoutedEventArgs e) => BrowserLauncher.OpenUrlWithLang($"{Base}/buy?product=INPY&plan=business");

        /// <summary>
        /// Enterprise goes to the contact page instead of the buy page, still tagged with
        /// plan=enterprise.
        /// </summary>
        private void Contact_Click(object sender, RoutedEventArgs e) => BrowserLauncher.OpenUrlWithLang($"{Base}/contact?product=INPY&plan=enterprise");

        private void Close_Click(object sender, RoutedEventArgs e) { Close(); }
    }
}
