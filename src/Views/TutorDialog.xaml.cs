/*
 * Runs a tutoring chat about one piece of code. When the dialog is opened with a non-blank error,
 * the Loaded handler asks SocraticTutorService to explain that error right away; otherwise it
 * shows a welcome line and waits for a question. Each question goes through AskAsync. AskAsync
 * echoes the question as a right-aligned bubble, adds a placeholder "thinking" bubble, and awaits
 * the service under a 60-second timeout. It then swaps the placeholder for either the reply or a
 * localized failure message. The code and the allowApi flag are fixed at construction and sent
 * with every request, and _busy with SetBusy keeps to one question in flight.
 */
using InsightPy.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace InsightPy.Views
{
    /// <summary>「コードを実行したらエラーが出る」問題をソクラテス式で個別指導するチャット。
    ///   初期エラー付きで開くとエラーの解説を即表示。以降は生徒が質問してくる。
    ///   回答生成は <see cref="SocraticTutorService"/>。</summary>
    public partial class TutorDialog : Window
    {
        private readonly string _code;
        /// <summary>
        /// Null when the caller passed a null or whitespace error; that null selects the welcome
        /// path instead of the explanation path.
        /// </summary>
        private readonly string _initialError;
        /// <summary>
        /// Passed unchanged to every service call; its effect is decided inside
        /// SocraticTutorService.
        /// </summary>
        private readonly bool _allowApi;
        private readonly SocraticTutorService _tutor = new SocraticTutorService();
        /// <summary>
        /// True while a question awaits its reply; AskAsync returns immediately while it is set.
        /// </summary>
        private bool _busy;

        public TutorDialog(string code, string initialError, bool allowApi)
        {
            InitializeComponent();
            // A null code becomes an empty string, so the service is never handed null.
            _code = code ?? "";
            _allowApi = allowApi;
            _initialError = string.IsNullOrWhiteSpace(initialError) ? null : initialError;
            // Both paths are deferred to Loaded, so bubbles are added and the request starts only
            // once the window has loaded.
            if (_initialError != null)
                Loaded += async (_, _) => await ExplainInitialErrorAsync();
            else
                Loaded += (_, _) =>
                {
                    AddBubble(Loc.Instance.Get("Tutor.Welcome"), isStudent: false);
                    InputBox.Focus();
                };
        }

        /// <summary>開いた直後に、走らせたエラーをソクラテス式で解説する。</summary>
        private async Task ExplainInitialErrorAsync()
        {
            AddBubble(Loc.Instance.Get("Tutor.ErrorIntro"), isStudent: false);
            var thinking = AddThinking();
            try
            {
                // The token is handed to the service. Any exception from the call, including one
                // caused by cancellation, is caught below and shown as the failure message.
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var reply = await _tutor.ExplainErrorAsync(_code, _initialError, _allowApi, timeout.Token);
                // Removing the placeholder first lets the reply appear at the same end of the
                // chat.
                ChatPanel.Children.Remove(thinking);
                AddBubble(reply, isStudent: false);
            }
            catch
            {
                ChatPanel.Children.Remove(thinking);
                AddBubble(Loc.Instance.Get("Tutor.Failed"), isStudent: false);
            }
            InputBox.Focus();
        }

        /// <summary>
        /// The returned task is discarded. Failures of the service call are handled inside
        /// AskAsync's own try/catch.
        /// </summary>
        private void Send_Click(object sender, RoutedEventArgs e) => AskAsync();

        /// <summary>Enter=送信、Shift+Enter=改行。</summary>
        private void Input_KeyDown(object sender, KeyEventArgs e)
        {
            // Any Enter that is not plain Shift+Enter sends, so Ctrl+Enter also sends. Shift+Enter
            // is left unhandled for the text box to process.
            if (e.Key == Key.Enter && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                AskAsync();
                // Marking the event handled keeps the sending Enter from also reaching the text
                // box.
                e.Handled = true;
            }
        }

        private async Task AskAsync()
        {
            // Guards against a second question while one is pending. Blank input such as "   "
            // trims to empty and returns without clearing the box or sending.
            if (_busy) return;
            var question = InputBox.Text?.Trim() ?? "";
            if (question.Length == 0) return;
            // The box is cleared before the await so the student can see the question has been
            // taken.
            InputBox.Text = "";
            AddBubble(question, isStudent: true);
            SetBusy(true);
            var thinking = AddThinking();
            try
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var reply = await _tutor.AskAsync(question, _code, _allowApi, timeout.Token);
                ChatPanel.Children.Remove(thinking);
                AddBubble(reply, isStudent: false);
            }
            catch
            {
                ChatPanel.Children.Remove(thinking);
                AddBubble(Loc.Instance.Get("Tutor.Failed"), isStudent: false);
            }
            finally
            {
                // Input is re-enabled whether the reply arrived or the call failed.
                SetBusy(false);
                InputBox.Focus();
            }
        }

        /// <summary>
        /// Disables both the button and the box, because either one could otherwise start another
        /// request.
        /// </summary>
        private void SetBusy(bool busy)
        {
            _busy = busy;
            SendBtn.IsEnabled = !busy;
            InputBox.IsEnabled = !busy;
        }

        /// <summary>
        /// Student bubbles sit right, with a 48-unit left inset, primary fill and no border. Tutor
        /// bubbles sit left, with a 48-unit right inset and a 1-unit border, so the two sides
        /// differ by alignment and colour. Width is capped at 520 and long text wraps.
        /// </summary>
        private void AddBubble(string text, bool isStudent)
        {
            var bubble = new Border
            {
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 9, 12, 9),
                Margin = new Thickness(isStudent ? 48 : 0, 4, isStudent ? 0 : 48, 4),
                MaxWidth = 520,
                HorizontalAlignment = isStudent ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                Background = isStudent ? (Brush)FindResource("PrimaryBrush") : (Brush)FindResource("BgSecondaryBrush"),
                BorderBrush = (Brush)FindResource("BorderBrush"),
                BorderThickness = new Thickness(isStudent ? 0 : 1),
                Child = new TextBlock
                {
                    Text = text, TextWrapping = TextWrapping.Wrap, FontSize = 13, LineHeight = 20,
                    Foreground = isStudent ? Brushes.White : (Brush)FindResource("TextPrimaryBrush"),
                },
            };
            ChatPanel.Children.Add(bubble);
            // Scrolls to the end so the newest bubble is in view.
            ChatScroll.ScrollToEnd();
        }

        /// <summary>
        /// Builds a tutor-styled placeholder and returns it, so the caller can remove exactly that
        /// element when the reply or failure arrives.
        /// </summary>
        private Border AddThinking()
        {
            var bubble = new Border
            {
                CornerRadius = new CornerRadius(10), Padding = new Thickness(12, 9, 12, 9),
                Margin = new Thickness(0, 4, 48, 4), HorizontalAlignment = HorizontalAlignment.Left,
                Background = (Brush)FindResource("BgSecondaryBrush"),
                BorderBrush = (Brush)FindResource("BorderBrush"), BorderThickness = new Thickness(1),
                Child = new TextBlock
                {
                    Text = Loc.Instance.Get("Tutor.Thinking"), FontSize = 13,
                    Foreground = (Brush)FindResource("TextTertiaryBrush"),
                },
            };
            ChatPanel.Children.Add(bubble);
            ChatScroll.ScrollToEnd();
            return bubble;
        }

        private void Header_Drag(object sender, MouseButtonEventArgs e)
        { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); }
        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
