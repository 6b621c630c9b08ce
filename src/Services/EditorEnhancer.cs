/*
 * Adds Python editing behaviour to an AvalonEdit TextEditor. Attach sets indentation options and
 * hooks three TextArea events to a new instance, which is referenced only through those handlers.
 * PreviewKeyDown handles Ctrl+Space, Ctrl+/, plain Enter and pair-deleting Backspace before the
 * editor's own handling. TextEntering wraps selections, steps over closers and auto-closes
 * brackets and quotes; TextEntered opens a completion window fed from PythonVocabulary. That
 * window, held in _completion while open, is the only per-instance state; ApplyPythonTheme and the
 * static ToggleComment work on any editor without Attach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace InsightPy.Services
{
    /// <summary>
    /// AvalonEdit に コード補完・自動インデント・自動括弧・コメント切替 を足すクラス。
    /// </summary>
    public sealed class EditorEnhancer
    {
        /// <summary>
        /// Indent must stay equal to IndentSize spaces. AutoIndentNewline appends the literal
        /// string, while the editor's own tab conversion uses IndentationSize.
        /// </summary>
        private const int IndentSize = 4; // PEP 8 準拠
        private const string Indent = "    ";

        private readonly TextEditor _editor;
        /// <summary>
        /// This is non-null only while a completion window is open; the window's Closed handler
        /// resets it.
        /// </summary>
        private CompletionWindow? _completion;

        private EditorEnhancer(TextEditor editor)
        {
            _editor = editor;
        }

        /// <summary>エディタに機能を一式つなぐ。テーマは別で（後から切り替えできるように）。</summary>
        public static void Attach(TextEditor editor)
        {
            var enhancer = new EditorEnhancer(editor);
            editor.Options.ConvertTabsToSpaces = true;
            editor.Options.IndentationSize = IndentSize;
            editor.Options.HighlightCurrentLine = true;
            editor.Options.EnableHyperlinks = false;
            editor.Options.EnableEmailHyperlinks = false;
            editor.Options.AllowScrollBelowDocument = true;
            editor.Options.ShowBoxForControlCharacters = true;

            // PreviewKeyDown runs before the editor processes the key, so setting Handled there
            // replaces the default Enter and Backspace behaviour.
            editor.TextArea.PreviewKeyDown += enhancer.OnPreviewKeyDown;
            editor.TextArea.TextEntering += enhancer.OnTextEntering;
            editor.TextArea.TextEntered += enhancer.OnTextEntered;
        }

        /// <summary>ダーク/ライトのメインモードに合わせてエディタ配色を切り替える</summary>
        public static void ApplyPythonTheme(TextEditor editor, bool isDark)
        {
            // If no Python definition is registered, nothing changes.
            IHighlightingDefinition? def = HighlightingManager.Instance.GetDefinition("Python");
            if (def == null) return;

            // The brushes are set on the definition object returned by
            // HighlightingManager.Instance, so every editor using it changes. The checks run in
            // order and the first substring match wins; for example, a colour named CommentString
            // gets the comment colour.
            foreach (HighlightingColor c in def.NamedHighlightingColors)
            {
                string n = (c.Name ?? "").ToLowerInvariant();
                Color color;
                if (n.Contains("comment")) color = isDark ? Hex("6A9955") : Hex("008000");       // コメント=緑
                else if (n.Contains("string")) color = isDark ? Hex("CE9178") : Hex("A31515");   // 文字列=赤茶
                else if (n.Contains("number")) color = isDark ? Hex("B5CEA8") : Hex("098658");   // 数値=緑
                else if (n.Contains("keyword")) color = isDark ? Hex("569CD6") : Hex("0000C0");  // キーワード=青
                else if (n.Contains("method") || n.Contains("function") || n.Contains("call"))
                    color = isDark ? Hex("DCDCAA") : Hex("795E26");                              // 関数=黄
                else color = isDark ? Hex("D4D4D4") : Hex("1C1917");                              // 地の文=明るい⇔暗い
                c.Foreground = new SimpleHighlightingBrush(color);
            }
            // Redraw makes text that is already visible pick up the new brushes.
            editor.TextArea.TextView.Redraw();
        }

        private static Color Hex(string hex) => (Color)ColorConverter.ConvertFromString("#" + hex);

        // ----- キー操作 -----------------------------------------------------

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This reads the global modifier state, not the event, so Ctrl held together with
            // Shift or Alt still counts as Ctrl.
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            // Ctrl+Space → 補完を強制表示
            if (ctrl && e.Key == Key.Space)
            {
                ShowCompletion(prefixOnly: true);
                e.Handled = true;
                return;
            }
            // Ctrl+/ → コメント切り替え
            if (ctrl && (e.Key == Key.OemQuestion || e.Key == Key.Oem2))
            {
                ToggleComment();
                e.Handled = true;
                return;
            }
            // Enter：前の行のインデントを引き継ぐ（: で終わっていたら1段深く）
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
            {
                AutoIndentNewline();
                e.Handled = true;
                return;
            }
            // Backspace：括弧・引用符のペアを一緒に消す
            if (e.Key == Key.Back && _editor.SelectionLength == 0)
            {
                if (TryDeletePair())
                    e.Handled = true;
            }
        }

        /// <summary>Enter 時に前行のインデントを引き継ぐ（: なら +1 段）</summary>
        private void AutoIndentNewline()
        {
            TextDocument doc = _editor.Document;
            // The indent is copied from the whole current line, not just the text before the
            // caret, and any selection is replaced by the newline. Example: with the caret at the
            // end of '    if x:', a newline and 8 spaces are inserted. With the caret between 'a'
            // and 'b', the 'b' moves to the new line after the copied indent.
            int caret = _editor.SelectionStart;
            DocumentLine line = doc.GetLineByOffset(caret);
            string lineText = doc.GetText(line.Offset, line.Length);

            // 前行の先頭の空白（スペース/タブ）をそのまま引き継ぐ
            var indent = new System.Text.StringBuilder();
            foreach (char ch in lineText)
            {
                if (ch != ' ' && ch != '\t') break;
                indent.Append(ch);
            }
            // カーソルより前が「:」で終わっていたら1段深くする
            if (doc.GetText(line.Offset, caret - line.Offset).TrimEnd().EndsWith(':'))
                indent.Append(Indent);

            // A bare '\n' is inserted whatever line endings the document already uses.
            doc.Replace(caret, _editor.SelectionLength, "\n" + indent);
        }

        /// <summary>後ろが閉じ括弧・閉じ引用符なら一緒に消す</summary>
        private bool TryDeletePair()
        {
            TextDocument doc = _editor.Document;
            int caret = _editor.CaretOffset;
            // A character is needed on both sides of the caret, so at offset 0 or at the end of
            // the document the normal Backspace runs.
            if (caret <= 0 || caret >= doc.TextLength) return false;

            char prev = doc.GetCharAt(caret - 1);
            char next = doc.GetCharAt(caret);
            bool bracket = Pairs.TryGetValue(prev, out char close) && next == close;
            bool quote = Quotes.Contains(prev) && next == prev;
            if (bracket || quote)
            {
                // Example: '(|)', or a caret between two equal quotes, removes both characters.
                // '(|]' does not match and is left to the default Backspace.
                doc.Remove(caret - 1, 2);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps each opening bracket to its closer. ContainsValue is used elsewhere to recognise
        /// closers.
        /// </summary>
        private static readonly Dictionary<char, char> Pairs =
            new Dictionary<char, char> { { '(', ')' }, { '[', ']' }, { '{', '}' } };
        /// <summary>
        /// A quote opens and closes with the same character, so quotes are checked by equality
        /// rather than through Pairs.
        /// </summary>
        private static readonly char[] Quotes = { '\'', '"' };

        /// <summary>選択行（または現在行）のコメント # を切り替える</summary>
        private void ToggleComment()
        {
            ToggleComment(_editor);
        }

        /// <summary>
        /// 選択行（なければ現在行）の先頭空白の直後に付く行コメント「# 」を切り替える。
        /// 他のエディタからも使えるように公開している。
        /// </summary>
        public static void ToggleComment(TextEditor editor)
        {
            TextDocument doc = editor.Document;
            int startLine, endLine;
            if (editor.SelectionLength > 0)
            {
                startLine = doc.GetLineByOffset(editor.SelectionStart).LineNumber;
                // The end line comes from the offset just past the selection, so a selection that
                // ends at the very start of a line also toggles that line.
                endLine = doc.GetLineByOffset(editor.SelectionStart + editor.SelectionLength).LineNumber;
            }
            else
            {
                startLine = endLine = doc.GetLineByOffset(editor.CaretOffset).LineNumber;
            }

            var lines = new List<DocumentLine>();
            // Blank lines don't count. Uncommenting happens only when every non-blank line already
            // starts with '#'; otherwise every non-blank line gets '# ', so 'x' and '# y' become
            // '# x' and '# # y'. A range of only blank lines is left unchanged.
            bool allCommented = true;
            for (int n = startLine; n <= endLine; n++)
            {
                DocumentLine dl = doc.GetLineByNumber(n);
                lines.Add(dl);
                string text = doc.GetText(dl.Offset, dl.Length);
                if (text.Trim().Length > 0 && !text.TrimStart().StartsWith('#'))
                    allCommented = false;
            }

            // BeginUpdate and EndUpdate group the edits into one document change. The finally
            // block closes the group even if an edit throws.
            doc.BeginUpdate();
            try
            {
                // Working from the bottom up means each edit only shifts text below the lines
                // still to be processed.
                for (int i = lines.Count - 1; i >= 0; i--)
                {
                    DocumentLine dl = lines[i];
                    string text = doc.GetText(dl.Offset, dl.Length);
                    if (text.Trim().Length == 0) continue;
                    if (allCommented)
                    {
                        // Removes the first '#' and one following space if there is one: '    # x'
                        // becomes '    x', and '#x' becomes 'x'.
                        int hash = text.IndexOf('#');
                        if (hash >= 0)
                        {
                            int len = (hash + 1 < text.Length && text[hash + 1] == ' ') ? 2 : 1;
                            doc.Remove(dl.Offset + hash, len);
                        }
                    }
                    else
                    {
                        // Inserts after the leading whitespace, so '    x' becomes '    # x' and
                        // the indentation is kept.
                        int indent = text.Length - text.TrimStart().Length;
                        doc.Insert(dl.Offset + indent, "# ");
                    }
                }
            }
            finally
            {
                doc.EndUpdate();
            }
        }

        // ----- 入力イベント（補完・自動クォート）---------------------------

        /// <summary>入力される前の文字を見て自動クォート・補完確定を行う</summary>
        private void OnTextEntering(object sender, TextCompositionEventArgs e)
        {
            // Input of more than one character, such as composed IME text, is left to the editor.
            if (e.Text.Length != 1) return;
            char ch = e.Text[0];

            // 補完窓が開いているとき、記号を打ったら選択中の候補を確定する
            if (_completion != null && !char.IsLetterOrDigit(ch) && ch != '_')
                _completion.CompletionList.RequestInsertion(e);

            TextDocument doc = _editor.Document;
            int caret = _editor.CaretOffset;

            // 選択中に括弧・引用符を打つと、選択範囲をその記号でくくる
            if (_editor.SelectionLength > 0)
            {
                if (Pairs.ContainsKey(ch) || Quotes.Contains(ch))
                {
                    char close = Pairs.TryGetValue(ch, out char p) ? p : ch;
                    int start = _editor.SelectionStart;
                    int len = _editor.SelectionLength;
                    string wrapped = doc.GetText(start, len);
                    doc.Replace(start, len, ch + wrapped + close);
                    _editor.CaretOffset = start + len + 2;
                    e.Handled = true;
                    return;
                }
                return;
            }

            // 引用符・括弧を打ったとき、直後が既に「閉じ」ならそこまで進めるだけ（二重に閉じない）
            if (caret < doc.TextLength)
            {
                char next = doc.GetCharAt(caret);
                // Typing a closer or a quote directly before the same character only moves the
                // caret past it, so auto-inserted closers aren't doubled. An opening bracket never
                // matches here, because only closers and quotes are checked.
                if ((Pairs.ContainsValue(ch) || Quotes.Contains(ch)) && next == ch)
                {
                    _editor.CaretOffset = caret + 1;
                    e.Handled = true;
                    return;
                }
            }

            // 開き括弧なら閉じ括弧をセットで入れる
            if (Pairs.TryGetValue(ch, out char closeBracket))
            {
                // Typing '(' inserts '()' with the caret between them.
                doc.Insert(caret, ch.ToString() + closeBracket);
                _editor.CaretOffset = caret + 1;
                e.Handled = true;
                return;
            }

            // 開き引用符（文字列っぽい文脈のとき）だけセットで入れる
            if (Quotes.Contains(ch))
            {
                char before = caret > 0 ? doc.GetCharAt(caret - 1) : '\0';
                char after = caret < doc.TextLength ? doc.GetCharAt(caret) : '\0';
                // A quote typed after a letter, a digit or the same quote, or before a letter or
                // digit, is inserted alone. For example, after 'don' a single quote stays single,
                // while after a space with nothing following it becomes a pair with the caret
                // inside.
                bool wordContext = char.IsLetterOrDigit(before) || before == ch || char.IsLetterOrDigit(after);
                if (!wordContext)
                {
                    doc.Insert(caret, new string(ch, 2));
                    _editor.CaretOffset = caret + 1;
                    e.Handled = true;
                }
            }
        }

        /// <summary>文字が入力された直後に、単語なら補完一覧を出す</summary>
        private void OnTextEntered(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length != 1) return;
            char ch = e.Text[0];
            // Digits and symbols never open the list, and ShowCompletion still waits for two word
            // characters.
            if (char.IsLetter(ch) || ch == '_')
                ShowCompletion(prefixOnly: false);
        }

        private void ShowCompletion(bool prefixOnly)
        {
            string word = CurrentWord(out int startOffset);
            // Ctrl+Space passes prefixOnly true and skips this check, so with an empty word every
            // vocabulary item is listed.
            if (!prefixOnly && word.Length < 2) return;   // 自動表示は2文字目から（うるさくしない）

            // Matching is a case-insensitive prefix test. Results are sorted by Pri, highest
            // first, then by Text.
            var items = PythonVocabulary.Items
                .Where(it => word.Length == 0 || it.Text.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(it => it.Pri)
                .ThenBy(it => it.Text)
                .ToList();

            // When nothing matches, an open window is closed instead of being left with stale
            // entries.
            if (items.Count == 0)
            {
                _completion?.Close();
                return;
            }

            if (_completion == null)
            {
                // The item list is built only when the window opens. Example: with 'pr' typed, the
                // start offset moves back 2 characters.
                _completion = new CompletionWindow(_editor.TextArea);
                // Clearing the field on close lets the next call build a new window for the new
                // word.
                _completion.Closed += (_, _) => _completion = null;
                // 開始位置を「途中まで打った単語の先頭」に合わせると、補完を選んだ時に途中単語が置き換わる
                _completion.StartOffset = _completion.StartOffset - word.Length;

                foreach (var item in items)
                    _completion.CompletionList.CompletionData.Add(new PythonCompletionData(item.Text, item.Desc, item.Pri));

                _completion.Show();
            }
            else
            {
                // While the window is open its item list is not rebuilt; the current word only
                // changes which item is selected.
                _completion.CompletionList.SelectItem(word);
            }
        }

        /// <summary>カーソル付近のシンボル文字列（補完対象）を取る</summary>
        private string CurrentWord(out int startOffset)
        {
            TextDocument doc = _editor.Document;
            int caret = _editor.CaretOffset;
            int start = caret;
            // Scans left over letters, digits and underscores. With the caret after 'x = prin',
            // the scan stops at the space and the word is 'prin'; right after a symbol the word is
            // empty.
            for (; start > 0; start--)
            {
                char c = doc.GetCharAt(start - 1);
                if (!char.IsLetterOrDigit(c) && c != '_') break;
            }
            startOffset = start;
            return doc.GetText(start, caret - start);
        }
    }
}
