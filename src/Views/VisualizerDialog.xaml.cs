/*
 * Runs the given Python code through PythonTraceService once the window has loaded, then lets the
 * user walk through the recorded steps. The slider holds the current position. The First, Prev and
 * Next buttons and the play timer only change its value, and its ValueChanged handler calls
 * ShowStep, which moves the caret to the step's line, updates the label and rebuilds the locals
 * list. The navigation controls stay disabled until a trace with at least one step arrives.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using InsightPy.Services;

namespace InsightPy.Views;

/// <summary>Step-through visualizer: run the code with tracing, then
/// step through the recorded trace (current line highlighted, locals shown).</summary>
public partial class VisualizerDialog : Window
{
    private readonly string _code;
    private readonly PythonTraceService _trace = new();
    private TraceResult? _result;
    /// <summary>
    /// Moves the slider forward one step every 800 ms and stops playback once it reaches the last
    /// step.
    /// </summary>
    private readonly DispatcherTimer _playTimer;

    public VisualizerDialog(string code)
    {
        InitializeComponent();
        _code = code;
        CodeEditor.Text = code;
        EditorEnhancer.ApplyPythonTheme(CodeEditor, ThemeManager.Instance.IsDark);
        CodeEditor.Options.HighlightCurrentLine = true;

        _playTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };
        _playTimer.Tick += (_, _) =>
        {
            if (StepSlider.Value < StepSlider.Maximum) StepSlider.Value += 1;
            else StopPlay();
        };
        // Stops the timer when the window closes, so no tick can touch a closed window.
        Closed += (_, _) => _playTimer.Stop();

        SetButtonsEnabled(false);
        // The trace starts after Loaded, so the window is already visible with the analyzing label
        // while it runs.
        Loaded += async (_, _) => await RunTraceAsync();
    }

    private async System.Threading.Tasks.Task RunTraceAsync()
    {
        StepLabel.Text = Loc.Instance.Get("Viz.Analyzing");
        try
        {
            // Any exception, including cancellation after 20 seconds, is caught below and leaves
            // _result null, which shows the failure label.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            _result = await _trace.RunTraceAsync(_code, 15, cts.Token);
        }
        catch
        {
            _result = null;
        }

        if (_result == null)
        {
            StepLabel.Text = Loc.Instance.Get("Viz.Failed");
            return;
        }

        // Output is trimmed, and any error is appended with a warning mark. The line break is
        // added only when there is output before it.
        OutputText.Text = (_result.Output ?? "").TrimEnd();
        if (!string.IsNullOrEmpty(_result.Error))
            OutputText.Text += (OutputText.Text.Length > 0 ? "\n" : "") + "⚠ " + _result.Error;

        if (_result.Steps.Count == 0)
        {
            StepLabel.Text = Loc.Instance.Get("Viz.NoSteps");
            return;
        }

        // The slider range is zero-based, so 5 steps give a maximum of 4.
        StepSlider.Maximum = _result.Steps.Count - 1;
        SetButtonsEnabled(true);
        // ValueChanged does not fire when the value is already 0, so the first step is shown
        // explicitly.
        StepSlider.Value = 0;
        ShowStep(0);
    }

    private void ShowStep(int index)
    {
        // Out-of-range indexes and a missing trace are ignored.
        if (_result == null || index < 0 || index >= _result.Steps.Count) return;
        var step = _result.Steps[index];

        // Highlight the current step's line
        int line = Math.Max(1, Math.Min(step.Line, CodeEditor.Document.LineCount));
        CodeEditor.TextArea.Caret.Line = line;
        CodeEditor.TextArea.Caret.Column = 1;
        CodeEditor.ScrollToLine(line);
        CodeEditor.TextArea.Caret.BringCaretToView();

        // The label shows a 1-based step number and appends the function name unless it is empty
        // or "<module>".
        StepLabel.Text = Loc.Instance.Format("Viz.Step", index + 1, _result.Steps.Count)
            + (string.IsNullOrEmpty(step.Func) || step.Func == "<module>" ? "" : "  (" + step.Func + ")");

        // The panel is rebuilt on every step. A dash placeholder appears when a step has no
        // locals.
        VarsPanel.Children.Clear();
        if (step.Locals.Count == 0)
        {
            VarsPanel.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "—",
                FontSize = 12,
                Foreground = (System.Windows.Media.Brush)FindResource("TextTertiaryBrush")
            });
        }
        foreach (var kv in step.Locals)
            VarsPanel.Children.Add(BuildVarRow(kv.Key, kv.Value));
    }

    /// <summary>
    /// Builds a card that shows the variable name in bold above its value, which wraps.
    /// </summary>
    private System.Windows.Controls.Border BuildVarRow(string name, string value)
    {
        var card = new System.Windows.Controls.Border
        {
            Margin = new Thickness(0, 0, 0, 4),
            CornerRadius = new CornerRadius(6),
            Background = (System.Windows.Media.Brush)FindResource("BgCardBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("BorderBrush"),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(8, 5, 8, 5)
        };
        var stack = new System.Windows.Controls.StackPanel();
        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = name,
            FontSize = 12.5,
            FontWeight = FontWeights.SemiBold,
            FontFamily = new FontFamily("Cascadia Code, Consolas, MS Gothic"),
            Foreground = (System.Windows.Media.Brush)FindResource("PrimaryBrush")
        });
        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = value,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            FontFamily = new FontFamily("Cascadia Code, Consolas, MS Gothic"),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
        });
        card.Child = stack;
        return card;
    }

    private void SetButtonsEnabled(bool on)
    {
        FirstBtn.IsEnabled = on; PrevBtn.IsEnabled = on; NextBtn.IsEnabled = on;
        PlayBtn.IsEnabled = on; StepSlider.IsEnabled = on;
    }

    private void First_Click(object sender, RoutedEventArgs e) { StopPlay(); StepSlider.Value = 0; }
    /// <summary>
    /// Manual navigation stops playback. The bounds checks keep the value inside the slider range.
    /// </summary>
    private void Prev_Click(object sender, RoutedEventArgs e) { StopPlay(); if (StepSlider.Value > 0) StepSlider.Value -= 1; }
    private void Next_Click(object sender, RoutedEventArgs e) { StopPlay(); if (StepSlider.Value < StepSlider.Maximum) StepSlider.Value += 1; }

    private void PlayPause_Click(object sender, RoutedEventArgs e)
    {
        // Acts as a toggle. Starting at the last step rewinds to the first before playing.
        if (_playTimer.IsEnabled) { StopPlay(); return; }
        if (StepSlider.Value >= StepSlider.Maximum) StepSlider.Value = 0;
        _playTimer.Start();
        PlayBtn.Content = Loc.Instance.Get("Viz.Pause");
    }

    private void StopPlay()
    {
        _playTimer.Stop();
        PlayBtn.Content = Loc.Instance.Get("Viz.Play");
    }

    /// <summary>
    /// The cast truncates the slider's double value to a step index.
    /// </summary>
    private void StepSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => ShowStep((int)e.NewValue);

    private void Header_Drag(object sender, MouseButtonEventArgs e)
    {
        // DragMove is called only while the mouse button is still pressed.
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
