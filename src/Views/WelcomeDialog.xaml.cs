/*
 * Shows a one-time welcome. Whether it appears depends only on whether a flag file exists in the
 * app data directory. The constructor writes that flag as soon as the dialog is created, so it
 * counts as shown even if the user closes it at once. The dialog fills one panel with capability
 * chips from Capabilities.Get for the current language and another with three numbered, localized
 * steps. After it closes, the caller reads OpenQuickStart to decide what to open next.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using InsightPy.Services;

namespace InsightPy.Views;

/// <summary>First-run welcome shown once to new users.</summary>
public partial class WelcomeDialog : Window
{
    /// <summary>
    /// Path of the marker file whose presence means the welcome was already shown.
    /// </summary>
    private static string FlagFile => Path.Combine(AppPaths.DataDir, "welcomed.flag");

    /// <summary>True when this is the very first launch.</summary>
    public static bool ShouldShow()
    {
        // Any exception yields false, so the welcome is skipped rather than risking an error.
        try { return !File.Exists(FlagFile); } catch { return false; }
    }

    public WelcomeDialog()
    {
        InitializeComponent();
        string lang = Loc.Instance.Language;
        BuildCapabilities(lang);
        BuildSteps(lang);

        // Mark as shown so it never reappears
        try
        {
            // The directory is created before the write. The content is a round-trip ("o")
            // timestamp. If writing fails, the error is ignored and the flag stays absent, so the
            // welcome appears again on the next launch.
            AppPaths.EnsureDir(AppPaths.DataDir);
            File.WriteAllText(FlagFile, DateTime.Now.ToString("o"));
        }
        catch { /* ignore */ }
    }

    private void BuildCapabilities(string lang)
    {
        // Each capability becomes a bordered chip with its icon and bold title side by side. The
        // right and bottom margins space the chips apart.
        foreach (var cap in Capabilities.Get(lang))
        {
            var chip = new Border
            {
                Margin = new Thickness(0, 0, 8, 8),
                CornerRadius = new CornerRadius(8),
                Background = (System.Windows.Media.Brush)FindResource("BgSecondaryBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("BorderBrush"),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(10, 6, 12, 6)
            };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock
            {
                Text = cap.Icon,
                FontSize = 15,
                Margin = new Thickness(0, 0, 7, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            panel.Children.Add(new TextBlock
            {
                Text = cap.Title,
                FontSize = 12.5,
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
            });
            chip.Child = panel;
            CapabilityList.Children.Add(chip);
        }
    }

    private void BuildSteps(string lang)
    {
        string[] steps =
        {
            Loc.Instance.Get("Welcome.Step1"),
            Loc.Instance.Get("Welcome.Step2"),
            Loc.Instance.Get("Welcome.Step3")
        };
        // Each step row pairs a numbered badge with wrapping text. Badge numbers are 1-based.
        for (int i = 0; i < steps.Length; i++)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 10) };

            // A corner radius of 12 on a 24×24 border makes the badge a circle.
            var badge = new Border
            {
                Width = 24, Height = 24, CornerRadius = new CornerRadius(12),
                Background = (System.Windows.Media.Brush)FindResource("PrimaryBrush"),
                Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top
            };
            badge.Child = new TextBlock
            {
                Text = (i + 1).ToString(),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            row.Children.Add(badge);

            row.Children.Add(new TextBlock
            {
                Text = steps[i],
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush")
            });

            StepsList.Children.Add(row);
        }
    }

    /// <summary>
    /// Closing through Start leaves OpenQuickStart false.
    /// </summary>
    private void Start_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>True when the user chose to open the Quick Start guide.</summary>
    public bool OpenQuickStart { get; private set; }

    /// <summary>
    /// The flag is set before Close so the caller sees it once the dialog returns.
    /// </summary>
    private void QuickStart_Click(object sender, RoutedEventArgs e)
    {
        OpenQuickStart = true;
        Close();
    }

    /// <summary>
    /// DragMove is called only while the mouse button is still pressed.
    /// </summary>
    private void Header_Drag(object sender, MouseButtonEventArgs e)
    {
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }
}
