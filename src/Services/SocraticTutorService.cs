/*
 * Gives Python beginners help in two ways: free-form hints from the configured AI provider, and
 * explanations of errors from running their code. Both async methods first check the caller's
 * allowApi flag and whether the saved provider configuration is complete. They then build a user
 * message from the question or traceback plus the student's code, cut to 6000 characters, and send
 * it with a system prompt chosen by language. Error explanations always compute a local rule-based
 * text from the last exception line of the traceback, and fall back to it when the AI path is off,
 * returns nothing or fails. Cancellation is rethrown in both paths.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using InsightCommon.AI;

namespace InsightPy.Services
{
    public sealed class SocraticTutorService
    {
        /// <summary>
        /// Key passed to AiProviderFactory.CreateFromSavedConfig, which is called anew for every
        /// check and every request.
        /// </summary>
        private const string ProductCode = "INPY";

        /// <summary>
        /// The English prompt is used only when the UI language is exactly "EN", and every other
        /// language gets the Japanese one. The prompt is evaluated on each access, so a language
        /// switch applies to the next request.
        /// </summary>
        private static string TutorSystemPrompt => Loc.Instance.Language == "EN"
            ? "You are a kind programming teacher for Python beginners. Your goal is to build the student's ability to figure things out. Follow these rules strictly: 1) Never write the complete code or the direct answer. 2) Instead, give hints: how to think, what to look at, small experiments, the next step. 3) Ask questions back when useful (Socratic style). 4) Keep it short, plain and encouraging, in English. 5) A one-line syntax fragment is OK, but never the full solution. No Markdown headings or long preambles — write as if speaking."
            : "あなたは Python を学ぶ初学者（日本の高校『情報I』レベル）に寄り添う、優しいプログラミングの先生です。目的は『自分で気づく力』を育てることです。次の方針を必ず守ってください：1) 完成したコードや問題の答えそのものは絶対に書かない。2) 代わりに、考え方・着眼点・小さな実験のしかた・次に試す一歩をヒントとして示す。3) 必要なら逆に質問を返して、本人に考えさせる（ソクラテス式）。4) 専門用語はかみくだき、励ましながら、短く（200〜400字程度）日本語で答える。5) 1行だけのコード断片（構文の形）を例示するのは可。ただし生徒の課題の解答を丸ごと書かない。Markdown の見出しや長い前置きは使わず、話しかけるように書いてください。";

        public bool HasProvider
        {
            get
            {
                try
                {
                    // Builds a provider only to read IsConfigured, and any exception during
                    // creation counts as not configured, so this property never throws.
                    return AiProviderFactory.CreateFromSavedConfig(ProductCode).IsConfigured;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns localized notice strings, not exceptions, for the two gate cases, an empty reply
        /// and general failures, so only cancellation escapes. The question must be non-null
        /// because it is trimmed before any try block.
        /// </summary>
        public async Task<string> AskAsync(string question, string code, bool allowApi, CancellationToken ct)
        {
            // The allowApi check comes first, so a disallowed call never touches the provider
            // configuration.
            if (!allowApi) return Loc.Instance.Get("Tutor.PaidOnly");
            if (!HasProvider) return Loc.Instance.Get("Tutor.NeedKey");

            var sb = new StringBuilder();
            // The message labels are Japanese whatever the UI language is, and only the system
            // prompt switches.
            sb.Append("生徒の質問: ").AppendLine(question.Trim());
            // The code block is added only when the code has non-whitespace text, so null or blank
            // code sends just the question.
            if (!string.IsNullOrWhiteSpace(code))
            {
                sb.AppendLine().AppendLine("生徒が今書いているコード:");
                sb.AppendLine("```python").AppendLine(Trim(code)).AppendLine("```");
            }

            try
            {
                string reply = await AiProviderFactory.CreateFromSavedConfig(ProductCode)
                    .SendMessageAsync(sb.ToString(), TutorSystemPrompt, ct).ConfigureAwait(false);
                return string.IsNullOrWhiteSpace(reply) ? Loc.Instance.Get("Tutor.NoReply") : reply.Trim();
            }
            catch (OperationCanceledException)
            {
                // Rethrown so the caller sees the cancellation itself rather than the Tutor.Failed
                // text that the catch-all below would return.
                throw;
            }
            catch
            {
                return Loc.Instance.Get("Tutor.Failed");
            }
        }

        private static string ErrorSystemPrompt => Loc.Instance.Language == "EN"
            ? "You are a kind teacher for Python beginners. You get the student's code and the traceback. Explain, briefly and in plain English, only these three points: (1) what kind of error it is (one phrase), (2) why it happened (referring to the student's code), (3) how to think about fixing it (no corrected code). Add one encouraging sentence. No Markdown headings."
            : "あなたは Python を学ぶ初学者に寄り添う優しい先生です。生徒のコードと、そのコードを実行したときに出たエラー（トレースバック）を渡します。次の3点だけを、専門用語をかみくだいて短く日本語で説明してください：(1) どんな種類のエラーか（一言で）。(2) なぜ起きたのか（生徒のコードの該当箇所に触れて）。(3) どこをどう見直すとよいか（直し方の『考え方』。修正済みコードそのものは書かない）。励ましのひと言を添えてください。Markdown の見出しは使わないでください。";

        /// <summary>
        /// Unlike AskAsync, this never returns a gate notice: without permission or a provider the
        /// caller simply gets the local explanation. On the AI path, code and errorText must be
        /// non-null, because Trim runs on them before the try.
        /// </summary>
        public async Task<string> ExplainErrorAsync(string code, string errorText, bool allowApi, CancellationToken ct)
        {
            // Always have a rule-based explanation; upgrade to AI when allowed.
            string ruleBased = ExplainErrorRuleBased(errorText);
            if (!allowApi || !HasProvider) return ruleBased;

            var sb = new StringBuilder();
            sb.AppendLine("生徒が書いたコード:");
            sb.AppendLine("```python").AppendLine(Trim(code)).AppendLine("```");
            sb.AppendLine().AppendLine("実行して出たエラー:");
            sb.AppendLine("```").AppendLine(Trim(errorText)).AppendLine("```");

            try
            {
                string reply = await AiProviderFactory.CreateFromSavedConfig(ProductCode)
                    .SendMessageAsync(sb.ToString(), ErrorSystemPrompt, ct).ConfigureAwait(false);
                return string.IsNullOrWhiteSpace(reply) ? ruleBased : reply.Trim();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch
            {
                return ruleBased;
            }
        }

        /// <summary>API を使わない、ローカルの規則ベースのエラー解説。</summary>
        public static string ExplainErrorRuleBased(string errorText)
        {
            // Only the exact value "JA" gets the Japanese table, and any other language value,
            // "EN" included, takes the English variant.
            if (Loc.Instance.Language != "JA") return ExplainErrorRuleBasedEn(errorText);

            var (kind, message) = ParseException(errorText);

            string explanation;
            switch (kind)
            {
                case "SyntaxError":
                    explanation = "コードの『書き方の形』が崩れています。よくある原因は、行末の「:」の付け忘れ（if / for / def の後など）、かっこ ( ) [ ] や引用符 \" ' の閉じ忘れです。エラーが指している行と、その1つ前の行を見直してみましょう。";
                    break;
                case "IndentationError":
                case "TabError":
                    explanation = "字下げ（インデント）がそろっていません。Python は字下げで「かたまり」を表します。同じブロックの行は、半角スペース4つで先頭をそろえてください（タブとスペースの混在も原因になります）。";
                    break;
                case "NameError":
                    // For "name 'x' is not defined", FirstQuoted yields 「x」, producing
                    // 使おうとした名前「x」が…. An empty message adds nothing.
                    explanation = "使おうとした名前" + FirstQuoted(message) + "が、まだ作られていません。変数名のスペルちがい、その変数を作る前に使っている、関数の外で作った変数を中で使おうとしている、などが定番です。";
                    break;
                case "TypeError":
                    explanation = "種類（型）の合わない値どうしを操作しようとしています。たとえば文字列と数値をそのまま足す、数えられないものに len() を使う、引数の数が関数の定義と合っていない、などです。その行で扱っている値が「文字列」「数値」「リスト」のどれなのかを確かめましょう（int(), str() で変換できます）。";
                    break;
                case "ValueError":
                    explanation = "値そのものが想定外です。よくあるのは int(\"abc\") のように、数値にできない文字を変換しようとしたケースです。変換する前の中身を print() で確かめてみましょう。";
                    break;
                case "IndexError":
                    explanation = "リストや文字列の「何番目」を、存在しない位置で取り出そうとしています。番号は 0 から始まり、最後は len(...) - 1 までです。範囲を超えていないか確認しましょう。";
                    break;
                case "KeyError":
                    explanation = "辞書（dict）に、その" + FirstQuoted(message) + "というキーがありません。キーのスペルや、本当にそのキーを入れたかを見直しましょう。dict.get(キー) を使うと、無いときでも止まりません。";
                    break;
                case "AttributeError":
                    explanation = "その値に対して、持っていない機能（メソッド・属性）を呼び出しています。対象の型が思っているものと違うか、メソッド名のスペルちがいが多いです。None に対して操作していないか（前の処理が None を返していないか）も確認しましょう。";
                    break;
                case "ZeroDivisionError":
                    explanation = "0 で割り算をしています。割る数が 0 にならないか、その手前で確認（if で分ける）しましょう。";
                    break;
                case "ImportError":
                case "ModuleNotFoundError":
                    explanation = "モジュール" + FirstQuoted(message) + "を読み込めませんでした。名前のスペルちがいか、このアプリに同梱されていないライブラリの可能性があります（標準ライブラリと同梱ライブラリのみ使えます）。";
                    break;
                // An empty kind means ParseException found no exception line, and the message is
                // then the last raw line of the output.
                case "":
                    explanation = "エラーの種類を特定できませんでした。出力の赤い行（特に最後の行）に、エラーの名前と理由が書かれています。その行をよく読み、どの行で起きたかをたどってみましょう。";
                    break;
                default:
                    explanation = kind + " が発生しました。出力の最後の行にある説明が手がかりです。その行で何をしようとしていたかを思い出し、扱っている値を print() で確かめてみましょう。";
                    break;
            }

            // The raw message is appended in brackets only when it has non-whitespace text, and a
            // missing kind gives the generic header.
            string header = string.IsNullOrEmpty(kind) ? "💡 解説" : "💡 " + kind + " の解説";
            string details = string.IsNullOrWhiteSpace(message) ? "" : "\n\n（メッセージ: " + message.Trim() + "）";
            return header + "\n\n" + explanation + details;
        }

        /// <summary>
        /// Lists the same kinds as the Japanese switch, so any added kind belongs in both.
        /// </summary>
        private static string ExplainErrorRuleBasedEn(string errorText)
        {
            var (kind, message) = ParseException(errorText);
            string explanation;
            switch (kind)
            {
                case "SyntaxError":
                    explanation = "The shape of the code is broken. The usual causes are a missing \":\" at the end of a line (after if / for / def), or an unclosed bracket ( ) [ ] or quote \" '. Look at the line the error points to, and the line above it.";
                    break;
                case "IndentationError":
                case "TabError":
                    explanation = "The indentation does not line up. Python uses indentation to mark blocks. Line up every line in the same block with four spaces (mixing tabs and spaces also causes this).";
                    break;
                case "NameError":
                    // FirstQuotedEn supplies its own leading space, so "name 'x' is not defined"
                    // reads "The name 'x' does not exist yet."
                    explanation = "The name" + FirstQuotedEn(message) + " does not exist yet. Common causes: a typo in the variable name, using it before it is created, or using a variable from outside inside a function.";
                    break;
                case "TypeError":
                    explanation = "You are combining values of types that do not fit — adding a string to a number, calling len() on something that has no length, or passing the wrong number of arguments. Check whether each value on that line is a string, a number or a list (int() and str() convert).";
                    break;
                case "ValueError":
                    explanation = "The value itself is unexpected — for example int(\"abc\"), which cannot become a number. Print the value before converting it.";
                    break;
                case "IndexError":
                    explanation = "You are reading a position that does not exist in a list or string. Positions start at 0 and end at len(...) - 1.";
                    break;
                case "KeyError":
                    explanation = "The dictionary has no key" + FirstQuotedEn(message) + ". Check the spelling, or whether that key was ever added. dict.get(key) returns None instead of stopping.";
                    break;
                case "AttributeError":
                    explanation = "You are calling something the value does not have. Usually the type is not what you think it is, or the method name is misspelled. Also check whether the value is None because an earlier step returned None.";
                    break;
                case "ZeroDivisionError":
                    explanation = "You are dividing by zero. Guard the divisor with an if before dividing.";
                    break;
                case "ImportError":
                case "ModuleNotFoundError":
                    explanation = "The module" + FirstQuotedEn(message) + " could not be imported. Either the name is misspelled, or the library is not bundled with this app (only the standard library and the bundled libraries are available).";
                    break;
                case "":
                    explanation = "The error type could not be identified. The red lines in the output — especially the last one — name the error and the reason. Read that line and trace which line of your code it came from.";
                    break;
                default:
                    explanation = kind + " was raised. The last line of the output is the clue. Recall what that line was trying to do, and print the values it works with.";
                    break;
            }

            string header = string.IsNullOrEmpty(kind) ? "💡 Explanation" : "💡 About " + kind;
            string details = string.IsNullOrWhiteSpace(message) ? "" : "\n\n(message: " + message.Trim() + ")";
            return header + "\n\n" + explanation + details;
        }

        /// <summary>トレースバック末尾の「XxxError: メッセージ」から種類と本文を取り出す。</summary>
        private static (string kind, string message) ParseException(string errorText)
        {
            // Null or blank input yields two empty strings, which both callers turn into the
            // generic explanation with no message line.
            if (string.IsNullOrWhiteSpace(errorText)) return ("", "");

            // Carriage returns are dropped so that CRLF output splits the same way as LF output.
            string[] lines = errorText.Replace("\r", "").Split('\n');
            // Scans from the bottom because a Python traceback ends with the exception line; in
            // chained tracebacks the earlier exceptions appear higher up, so the lowest match
            // wins.
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                string line = lines[i].Trim();
                if (line.Length == 0) continue;
                // Matches a name ending in Error or Exception, or one of three special names,
                // followed by an optional colon and the message. A bare "KeyboardInterrupt"
                // matches with an empty message.
                var m = Regex.Match(line, @"^([A-Za-z_][\w.]*Error|[A-Za-z_][\w.]*Exception|KeyboardInterrupt|StopIteration|SystemExit)\b\s*:?\s*(.*)$");
                if (m.Success)
                {
                    string kind = m.Groups[1].Value;
                    int dot = kind.LastIndexOf('.');
                    // Dotted names keep only their last segment, so "json.decoder.JSONDecodeError:
                    // Expecting value" gives kind JSONDecodeError and message "Expecting value".
                    if (dot >= 0) kind = kind[(dot + 1)..];
                    return (kind, m.Groups[2].Value);
                }
            }
            // When no exception line is found, kind stays empty and the message is the last line,
            // which is empty if the text ends with a newline.
            return ("", lines[^1].Trim());
        }

        private static string FirstQuoted(string message) => Quote(message, "「", "」");
        private static string FirstQuotedEn(string message) => Quote(message, " '", "'");

        private static string Quote(string message, string open, string close)
        {
            // Takes the first run of text between two quote characters of either kind, and the
            // opening and closing quotes need not match.
            var m = Regex.Match(message, @"['""]([^'""]+)['""]");
            if (m.Success) return open + m.Groups[1].Value + close;
            // Without quotes, the whole trimmed message with its outer quotes stripped is wrapped
            // instead, and an empty result adds nothing.
            var token = message.Trim().Trim('\'', '"');
            return token.Length > 0 ? open + token + close : "";
        }

        /// <summary>
        /// Caps text sent to the AI at 6000 characters. A 7000-character script keeps its first
        /// 6000 and gains a final Python comment line marking the cut, while shorter text passes
        /// through unchanged.
        /// </summary>
        private static string Trim(string text)
        {
            const int max = 6000;
            return text.Length > max ? text.Substring(0, max) + "\n# …(以下省略)" : text;
        }
    }
}
