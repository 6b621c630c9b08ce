/*
 * Builds the usage guide entirely in code. The left list starts with the capabilities catalogue,
 * followed by the section names from UsageGuide, and the right panel is rebuilt on every
 * selection. Each list item's Tag holds its section name, or null for the catalogue, and the
 * selection handler uses that Tag to choose between drawing capability cards and drawing numbered
 * steps. The UI language is read once in the constructor, so both builders keep that language for
 * the window's lifetime.
 */
using InsightPy.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace InsightPy.Views
{
    /// <summary>使い方ガイド：左=できること/使いかた、右=内容。
    ///   できることは <see cref="Capabilities"/> カタログを描画。</summary>
    public partial class UsageDialog : Window
    {
        private readonly string _lang;

        public UsageDialog()
        {
            InitializeComponent();
            _lang = Loc.Instance.Language;
            BuildSections();
        }

        private void BuildSections()
        {
            // 先頭は「できること」（カタログ）。
            SectionList.Items.Add(MakeSectionItem(Loc.Instance.Get("Usage.Can"), null));
            // Each section name serves as both label and Tag, so the handler can pass it straight
            // back to UsageGuide.InSection.
            foreach (var s in UsageGuide.Sections(_lang))
                SectionList.Items.Add(MakeSectionItem(s, s));
            // Selecting the first item raises Section_SelectionChanged, which draws the catalogue
            // as the opening content.
            SectionList.SelectedIndex = 0;
        }

        /// <summary>
        /// A null section marks the catalogue entry; a string marks a guide section.
        /// </summary>
        private static ListBoxItem MakeSectionItem(string label, string section)
        {
            var item = new ListBoxItem { Content = label, Tag = section };
            item.Padding = new Thickness(12, 9, 12, 9);
            item.FontSize = 13;
            return item;
        }

        private void Section_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when the selection is empty, leaving the current content in place.
            if (SectionList.SelectedItem is not ListBoxItem item) return;
            // Clearing first stops content from the previous selection from stacking under the new
            // one.
            ContentPanel.Children.Clear();
            if (item.Tag is string section) BuildUsage(section);
            else BuildCapabilities();
            // Resets the scroll position so a scrolled-down earlier section does not carry its
            // offset over.
            ContentScroll.ScrollToTop();
        }

        /// <summary>「できること」：カテゴリをカードで並べて表示。</summary>
        private void BuildCapabilities()
        {
            // Cards have a fixed width of 250 plus a 12-unit right margin, so the WrapPanel flows
            // them into as many columns as the width allows.
            var wrap = new WrapPanel();
            foreach (var cap in Capabilities.Get(_lang))
            {
                var card = new Border
                {
                    Width = 250, Margin = new Thickness(0, 0, 12, 12),
                    CornerRadius = new CornerRadius(10),
                    Background = (Brush)FindResource("BgSecondaryBrush"),
                    BorderBrush = (Brush)FindResource("BorderBrush"),
                    BorderThickness = new Thickness(1), Padding = new Thickness(12, 10, 12, 10),
                };
                // The icon is docked left, and LastChildFill gives the text stack the rest of the
                // card width so titles and descriptions wrap.
                var row = new DockPanel { LastChildFill = true };
                var icon = new TextBlock { Text = cap.Icon, FontSize = 20, Margin = new Thickness(0, 0, 10, 0),
                                           VerticalAlignment = VerticalAlignment.Top };
                DockPanel.SetDock(icon, Dock.Left);
                row.Children.Add(icon);
                var text = new StackPanel();
                text.Children.Add(new TextBlock { Text = cap.Title, FontSize = 13, FontWeight = FontWeights.SemiBold,
                                                    TextWrapping = TextWrapping.Wrap,
                                                    Foreground = (Brush)FindResource("TextPrimaryBrush") });
                text.Children.Add(new TextBlock { Text = cap.Desc, FontSize = 11.5, TextWrapping = TextWrapping.Wrap,
                                                    LineHeight = 17, Margin = new Thickness(0, 3, 0, 0),
                                                    Foreground = (Brush)FindResource("TextSecondaryBrush") });
                row.Children.Add(text);
                card.Child = row;
                wrap.Children.Add(card);
            }
            ContentPanel.Children.Add(wrap);
        }

        /// <summary>
        /// Adds the section heading, then one row per guide item in the order UsageGuide returns
        /// them. A section with no items shows only its heading.
        /// </summary>
        private void BuildUsage(string section)
        {
            ContentPanel.Children.Add(new TextBlock
            {
                Text = section, FontSize = 16, FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("PrimaryBrush"), Margin = new Thickness(0, 0, 0, 14),
            });
            // Badge counter starting from 1; for example, the third item's badge reads 3.
            int n = 0;
            foreach (var item in UsageGuide.InSection(_lang, section))
            {
                n++;
                var row = new DockPanel { LastChildFill = true, Margin = new Thickness(0, 0, 0, 16) };
                // A 24×24 border with corner radius 12 renders as a circle around the number.
                var badge = new Border
                {
                    Width = 24, Height = 24, CornerRadius = new CornerRadius(12),
                    Background = (Brush)FindResource("PrimaryBrush"),
                    Margin = new Thickness(0, 1, 12, 0), VerticalAlignment = VerticalAlignment.Top,
                    Child = new TextBlock
                    {
                        Text = n.ToString(), FontSize = 12, FontWeight = FontWeights.Bold,
                        Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                };
                DockPanel.SetDock(badge, Dock.Left);
                row.Children.Add(badge);
                var text = new StackPanel();
                text.Children.Add(new TextBlock
                {
                    Text = item.Title, FontSize = 13.5, FontWeight = FontWeights.SemiBold,
                    Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 0, 3),
                });
                text.Children.Add(new TextBlock
                {
                    Text = item.Body, FontSize = 12.5, TextWrapping = TextWrapping.Wrap, LineHeight = 20,
                    Foreground = (Brush)FindResource("TextSecondaryBrush"),
                });
                row.Children.Add(text);
                ContentPanel.Children.Add(row);
            }
        }

        private void Header_Drag(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
