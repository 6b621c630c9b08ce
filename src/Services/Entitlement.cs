/*
 * Decides whether Python source imports a module listed in BusinessModules and returns that
 * entry's display name. Comments and string literals are first replaced by spaces, with newlines
 * kept, so an import written inside them no longer starts a line for the multiline regex. The
 * regex captures the first name after 'import' or 'from' at each line start, and the first capture
 * found in the dictionary wins.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace InsightPy.Services
{
    /// <summary>
    /// ユーザーコードが業務ライブラリを import しているかを判定する。
    /// </summary>
    public static class Entitlement
    {
        /// <summary>業務ライブラリのモジュール名 → 表示名。</summary>
        private static readonly Dictionary<string, string> BusinessModules = new Dictionary<string, string>();

        /// <summary>Python ソースから「使っている業務ライブラリ」の表示名を拾う。無ければ false。</summary>
        /// <param name="code">解析対象の Python ソース。</param>
        /// <param name="display">見つかった場合の表示名。</param>
        /// <returns>業務ライブラリが見つかったならば true。</returns>
        public static bool UsesBusinessLibrary(string? code, out string display)
        {
            // The out value must be set on every path; an empty value means no match.
            display = "";
            if (string.IsNullOrEmpty(code)) return false;
            // 文字列リテラル・コメント内の import は誤判定しない（完全な文法解析ではなく字句マスク）
            string masked = StripStringsAndComments(code);
            foreach (Match m in ImportRegex.Matches(masked))
            {
                // import xxx / from xxx import ... のモジュール名で判定する
                string mod = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                // The lookup uses the dictionary's default ordinal, case-sensitive string
                // comparison.
                if (BusinessModules.TryGetValue(mod, out string? name))
                {
                    display = name;
                    return true;
                }
            }
            return false;
        }

        /// <summary>コメント([#]〜行末)・文字列リテラル（単引用1行/多重引用複数行）を空白に置き換える。改行は残す。</summary>
        private static string StripStringsAndComments(string code)
        {
            var sb = new StringBuilder(code.Length);
            int i = 0, n = code.Length;
            while (i < n)
            {
                char c = code[i];
                if (c == '#')
                {
                    // The '#' and the rest of the line become spaces; the newline is left for the
                    // main loop to copy.
                    while (i < n && code[i] != '\n') { sb.Append(' '); i++; }
                    continue;
                }
                if (c == '"' || c == '\'')
                {
                    char q = c;
                    // Three equal quotes start a string that may span lines. It runs to the next
                    // three matching quotes or to the end of the code, and only its newlines are
                    // kept.
                    if (i + 2 < n && code[i + 1] == q && code[i + 2] == q)
                    {
                        sb.Append("   "); i += 3;
                        while (i < n)
                        {
                            if (code[i] == q && i + 2 < n && code[i + 1] == q && code[i + 2] == q)
                            {
                                sb.Append("   "); i += 3;
                                break;
                            }
                            sb.Append(code[i] == '\n' ? '\n' : ' ');
                            i++;
                        }
                    }
                    else
                    {
                        sb.Append(' '); i++;
                        // A single-quoted string ends at its closing quote or at a newline,
                        // whichever comes first; the newline is not consumed here. A backslash
                        // hides the next character, so in 'a\'b' the escaped quote does not end
                        // the string.
                        while (i < n && code[i] != q && code[i] != '\n')
                        {
                            if (code[i] == '\\' && i + 1 < n) { sb.Append("  "); i += 2; continue; }
                            sb.Append(' ');
                            i++;
                        }
                        if (i < n && code[i] == q) { sb.Append(' '); i++; }
                    }
                    continue;
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }

        /// <summary>行頭の import モジュール名を拾う（1=import xxx / 2=from xxx import ...）。</summary>
        private static readonly Regex ImportRegex = new Regex(
            @"^\s*(?:import\s+([A-Za-z0-9_]+)|from\s+([A-Za-z0-9_]+)\s+import)",
            RegexOptions.Multiline | RegexOptions.Compiled);
    }
}
