/*
 * Builds the localized catalogue of Python snippets shown on the functions tab, as an ordered list
 * of groups that each hold CodeSnippet entries. Groups() rebuilds every group and snippet from
 * literals on each call, so nothing is cached or shared between calls. Group titles come from the
 * Loc string table by key. Snippet labels, descriptions, search keywords and examples are picked
 * between a Japanese and an English literal by L, which reads the current language at that moment.
 * Calling Groups() again after a language switch is what yields text in the new language; a list
 * already returned keeps the language it was built in.
 */
using System.Collections.Generic;

namespace InsightPy.Services
{
    /// <summary>
    /// 「B. 関数」タブ用のサンプル集。データ駆動でグループ化している。
    /// JA/EN に対応し、言語切替に追従する。
    /// </summary>
    public static class FunctionSnippets
    {
        /// <summary>
        /// Chooses between the two literals by reading Loc.Instance.Language on every call, never
        /// from a cached value, so each snippet built in Groups follows the language current at
        /// build time. The comparison is ordinal and ignores case: "EN", "en" and "En" all return
        /// the English text. Any other value returns the Japanese text, including "JA", an empty
        /// string or an unrecognised code, so Japanese is the fallback. For example, with Language
        /// "en", L("合計 集計", "sum total") returns "sum total". Because Equals is an instance call on
        /// Language, a null Language would throw a NullReferenceException here rather than fall
        /// back to Japanese.
        /// </summary>
        private static string L(string ja, string en) =>
            Loc.Instance.Language.Equals("EN", System.StringComparison.OrdinalIgnoreCase) ? en : ja;

        /// <summary>
        /// Returns eight groups in a fixed order: basics, control flow, strings and lists, math,
        /// files and dates, Office libraries, data and web, and symbols. Each CodeSnippet gets five
        /// positional arguments. The first is a label: some labels are plain literals, and others
        /// go through L. The second is a Python fragment that is never passed through L, so it is
        /// the same in both languages. The last three are the description, a space-separated
        /// keyword string and a multi-line example, each chosen by L. Inside the Python text, C#
        /// "\\n" becomes the two characters backslash and n, which Python reads as its own escape,
        /// as in the strip() example.
        /// </summary>
        public static IReadOnlyList<SnippetGroup> Groups()
        {
            // The Loc instance is read once and used only for the group titles through Get with
            // the "Func.*" keys. L reads Loc.Instance separately on each call. If the instance or
            // its language were swapped while this method runs, titles and snippet text could come
            // out in different languages. Adding a group means adding a matching key to the string
            // table, because titles are never hard-coded here. Keeping group titles in the table
            // and snippet text in L pairs means a title change needs no edit to this file, while a
            // snippet text change needs both literals edited together.
            var l = Loc.Instance;
            // Groups are appended in display order, and the snippets inside each group keep the
            // order of their array literal, so moving an entry in the source moves it on the tab.
            // Some control-flow fragments, such as "for i in range(10):\n    ", end with a newline
            // and four spaces, which opens an indented body line after the header. The try/except
            // fragment has an empty indented line between "try:" and "except". The folder-watch
            // snippet reads the INSIGHTPY_TRIGGER_FILE environment variable, and its example
            // comments say the file is moved to processed\ on success and to error\ on failure.
            var groups = new List<SnippetGroup>();

            // ─── 基本関数（頻出ビルトイン） ───
            groups.Add(new SnippetGroup(l.Get("Func.Basics"), new[]
            {
                new CodeSnippet("print()", "print()",
                    L("print(値, ...) 値を画面に表示。区切りは半角スペース・末尾改行。戻り値なし。",
                      "print(value, ...) Shows values on screen, space-separated, with a trailing newline. No return value."),
                    L("表示 出力 デバッグ ログ 確認",
                      "show print output display debug log"),
                    L("print(\"点数\", 80)\n# → 点数 80",
                      "print(\"score\", 80)\n# → score 80")),

                new CodeSnippet("len()", "len()",
                    L("len(列) 文字列やリストの長さ・要素数を返す。",
                      "len(seq) Returns the length / item count of a string or list."),
                    L("長さ 個数 文字数 要素数 カウント 件数", "length count size items how many"),
                    L("len(\"hello\")   # → 5\nlen([1, 2, 3]) # → 3",
                      "len(\"hello\")   # → 5\nlen([1, 2, 3]) # → 3")),

                new CodeSnippet("range()", "range()",
                    L("range(開始, 終了, 刻み) 連番を生成。for と一緒に使う。",
                      "range(start, stop, step) Generates a sequence of numbers. Used with for."),
                    L("連番 繰り返し ループ 数列 回数", "sequence loop repeat numbers count"),
                    L("for i in range(3):\n    print(i)   # 0 → 1 → 2",
                      "for i in range(3):\n    print(i)   # 0 → 1 → 2")),

                new CodeSnippet("int()", "int()",
                    L("int(値) 整数に変換。", "int(value) Converts to an integer."),
                    L("整数 変換 数値 キャスト", "integer convert number cast"),
                    L("int(\"42\") # → 42\nint(3.9)  # → 3（切り捨て）",
                      "int(\"42\") # → 42\nint(3.9)  # → 3 (truncates)")),

                new CodeSnippet("str()", "str()",
                    L("str(値) 文字列に変換。", "str(value) Converts to a string."),
                    L("文字列 変換 キャスト", "string text convert cast"),
                    L("str(42) + \"点\"  # → \"42点\"",
                      "str(42) + \" pts\"  # → \"42 pts\"")),

                new CodeSnippet("float()", "float()",
                    L("float(値) 小数に変換。", "float(value) Converts to a decimal (floating-point) number."),
                    L("小数 変換 浮動小数", "decimal float convert number"),
                    L("float(\"3.14\")  # → 3.14", "float(\"3.14\")  # → 3.14")),

                new CodeSnippet("round()", "round()",
                    L("round(数, 桁) 四捨五入する。", "round(number, digits) Rounds to the given number of decimal places."),
                    L("四捨五入 丸め 桁 小数", "round decimal digits"),
                    L("round(3.14159, 2)  # → 3.14\nround(2.5)         # → 2",
                      "round(3.14159, 2)  # → 3.14\nround(2.5)         # → 2")),

                new CodeSnippet("abs()", "abs()",
                    L("abs(数) 絶対値を返す。", "abs(number) Returns the absolute value."),
                    L("絶対値 マイナス 符号", "absolute value sign negative"),
                    L("abs(-5)   # → 5\nabs(3.2)  # → 3.2",
                      "abs(-5)   # → 5\nabs(3.2)  # → 3.2")),

                new CodeSnippet("type()", "type()",
                    L("type(値) 値の型（種類）を調べる。",
                      "type(value) Tells you the type (kind) of a value."),
                    L("型 種類 デバッグ", "type kind class debug"),
                    L("type(42)     # → <class 'int'>\ntype(\"a\")   # → <class 'str'>",
                      "type(42)     # → <class 'int'>\ntype(\"a\")   # → <class 'str'>")),
            }));

            // ─── 制御・構文（インデント風ブロック） ───
            groups.Add(new SnippetGroup(l.Get("Func.Control"), new[]
            {
                new CodeSnippet("for", "for i in range(10):\n    ",
                    L("for 変数 in 範囲: 範囲ぶん繰り返す。",
                      "for var in seq: Repeats once for each item."),
                    L("繰り返し ループ 反復 回数", "loop repeat iterate each"),
                    L("for fruit in [\"りんご\", \"みかん\"]:\n    print(fruit)",
                      "for fruit in [\"apple\", \"orange\"]:\n    print(fruit)")),

                new CodeSnippet("if", "if x > 0:\n    ",
                    L("if 条件: 条件が真なら実行。", "if condition: Runs when the condition is true."),
                    L("条件 分岐 もし 判定", "if condition branch decide"),
                    L("if score >= 60:\n    print(\"合格\")",
                      "if score >= 60:\n    print(\"pass\")")),

                new CodeSnippet("elif", "elif x > 0:\n    ",
                    L("elif 条件: if 以外の条件を追加。", "elif condition: Adds another condition after if."),
                    L("条件 分岐", "condition branch elseif"),
                    L("if x > 0:\n    print(\"正\")\nelif x < 0:\n    print(\"負\")",
                      "if x > 0:\n    print(\"positive\")\nelif x < 0:\n    print(\"negative\")")),

                new CodeSnippet("else", "else:\n    ",
                    L("else: どの条件にも当てはまらない時。", "else: Runs when no condition matched."),
                    L("条件 分岐 それ以外", "else otherwise branch"),
                    L("if ok:\n    print(\"OK\")\nelse:\n    print(\"NG\")",
                      "if ok:\n    print(\"OK\")\nelse:\n    print(\"NG\")")),

                new CodeSnippet("while", "while x:\n    ",
                    L("while 条件: 条件が真の間ずっと繰り返す。",
                      "while condition: Repeats while the condition stays true."),
                    L("繰り返し ループ 条件", "while loop repeat condition"),
                    L("n = 3\nwhile n > 0:\n    print(n)\n    n -= 1   # 3 → 2 → 1",
                      "n = 3\nwhile n > 0:\n    print(n)\n    n -= 1   # 3 → 2 → 1")),

                new CodeSnippet("def", "def func():\n    ",
                    L("def 名前(引数): 処理に名前を付けて再利用（関数定義）。",
                      "def name(args): Names a block of code so you can reuse it (defines a function)."),
                    L("関数 定義 まとめる 再利用 部品", "function define reuse"),
                    L("def add(a, b):\n    return a + b\n\nprint(add(2, 3))  # → 5",
                      "def add(a, b):\n    return a + b\n\nprint(add(2, 3))  # → 5")),

                new CodeSnippet("return", "return ",
                    L("return 値 関数の結果（戻り値）を返す。",
                      "return value Sends a result back from a function."),
                    L("戻り値 返す 関数 結果", "return value result function"),
                    L("def square(x):\n    return x * x\n\nsquare(4)  # → 16",
                      "def square(x):\n    return x * x\n\nsquare(4)  # → 16")),

                new CodeSnippet("try / except", "try:\n    \nexcept Exception as e:\n    print(e)",
                    L("try: ... except: エラーを捕まえて止まらないようにする。",
                      "try: ... except: Catches errors so the program doesn't stop."),
                    L("エラー 例外 処理 捕捉 失敗", "error exception catch handle fail"),
                    L("try:\n    n = int(\"abc\")\nexcept Exception as e:\n    print(\"変換失敗:\", e)",
                      "try:\n    n = int(\"abc\")\nexcept Exception as e:\n    print(\"conversion failed:\", e)")),
            }));

            // ─── 文字列・リスト操作 ───
            groups.Add(new SnippetGroup(l.Get("Func.StringsLists"), new[]
            {
                new CodeSnippet("f\"\"", "f\"\"",
                    L("f\"...{変数}...\" 文字列に値を埋め込む。",
                      "f\"...{var}...\" Embeds values inside a string."),
                    L("文字列 埋め込み フォーマット 変数 連結",
                      "f-string format embed variable"),
                    L("name = \"佐藤\"\nf\"{name}さん、{80}点\"  # → \"佐藤さん、80点\"",
                      "name = \"Sato\"\nf\"{name}: {80} pts\"  # → \"Sato: 80 pts\"")),

                new CodeSnippet(".append()", ".append()",
                    L("リスト.append(値) 末尾に1つ追加。",
                      "list.append(value) Adds one item to the end."),
                    L("追加 リスト 末尾 ためる", "append add list end push"),
                    L("nums = [1, 2]\nnums.append(3)\n# nums → [1, 2, 3]",
                      "nums = [1, 2]\nnums.append(3)\n# nums → [1, 2, 3]")),

                new CodeSnippet(".split()", ".split()",
                    L("文字列.split(区切り) 区切りで分割しリストに。",
                      "text.split(sep) Splits a string into a list by a separator."),
                    L("分割 区切り 文字列 リスト CSV", "split separate string list csv"),
                    L("\"a,b,c\".split(\",\")\n# → ['a', 'b', 'c']",
                      "\"a,b,c\".split(\",\")\n# → ['a', 'b', 'c']")),

                new CodeSnippet(".join()", ".join()",
                    L("'区切り'.join(リスト) リストを連結して1つの文字列に。",
                      "'sep'.join(list) Joins a list into one string."),
                    L("連結 結合 文字列", "join combine concat string"),
                    L("\",\".join([\"a\", \"b\", \"c\"])\n# → \"a,b,c\"",
                      "\",\".join([\"a\", \"b\", \"c\"])\n# → \"a,b,c\"")),

                new CodeSnippet(".strip()", ".strip()",
                    L("文字列.strip() 前後の空白・改行を除去。",
                      "text.strip() Removes leading/trailing spaces and newlines."),
                    L("空白 除去 トリム きれい", "strip trim whitespace clean"),
                    L("\"  hi \\n\".strip()\n# → \"hi\"",
                      "\"  hi \\n\".strip()\n# → \"hi\"")),

                new CodeSnippet(".upper()", ".upper()",
                    L("文字列.upper() 大文字にする。", "text.upper() Converts to UPPERCASE."),
                    L("大文字 変換", "uppercase upper convert"),
                    L("\"abc\".upper()  # → \"ABC\"",
                      "\"abc\".upper()  # → \"ABC\"")),

                new CodeSnippet(".lower()", ".lower()",
                    L("文字列.lower() 小文字にする。", "text.lower() Converts to lowercase."),
                    L("小文字 変換", "lowercase lower convert"),
                    L("\"ABC\".lower()  # → \"abc\"",
                      "\"ABC\".lower()  # → \"abc\"")),

                new CodeSnippet("sorted()", "sorted()",
                    L("sorted(列) 並べ替えた新しいリストを返す。",
                      "sorted(seq) Returns a new sorted list."),
                    L("並べ替え ソート 整列 順番", "sort order arrange"),
                    L("sorted([3, 1, 2])               # → [1, 2, 3]\nsorted([3, 1, 2], reverse=True) # → [3, 2, 1]",
                      "sorted([3, 1, 2])               # → [1, 2, 3]\nsorted([3, 1, 2], reverse=True) # → [3, 2, 1]")),

                new CodeSnippet("enumerate()", "enumerate()",
                    L("enumerate(列) 番号付きで反復する。",
                      "enumerate(seq) Iterates with an index number."),
                    L("番号 インデックス 反復 連番", "enumerate index number iterate"),
                    L("for i, v in enumerate([\"a\", \"b\"]):\n    print(i, v)  # 0 a → 1 b",
                      "for i, v in enumerate([\"a\", \"b\"]):\n    print(i, v)  # 0 a → 1 b")),

                new CodeSnippet("zip()", "zip()",
                    L("zip(A, B) 複数の列を同時に（並走して）反復。",
                      "zip(A, B) Iterates several sequences in parallel."),
                    L("並走 組み合わせ ペア 同時", "zip pair parallel combine"),
                    L("for a, b in zip([1, 2], [\"x\", \"y\"]):\n    print(a, b)  # 1 x → 2 y",
                      "for a, b in zip([1, 2], [\"x\", \"y\"]):\n    print(a, b)  # 1 x → 2 y")),
            }));

            // ─── 数学 ───
            groups.Add(new SnippetGroup(l.Get("Func.Math"), new[]
            {
                new CodeSnippet("import math", "import math\n",
                    L("import math 数学関数モジュールを読み込む。", "import math Loads the math functions module."),
                    L("数学 モジュール 計算", "math module import calculate"),
                    L("import math\nmath.pi  # → 3.141592653589793",
                      "import math\nmath.pi  # → 3.141592653589793")),

                new CodeSnippet("math.sqrt()", "math.sqrt()",
                    L("math.sqrt(数) 平方根（ルート）を返す。", "math.sqrt(n) Returns the square root."),
                    L("平方根 ルート 数学", "square root sqrt math"),
                    L("import math\nmath.sqrt(9)  # → 3.0",
                      "import math\nmath.sqrt(9)  # → 3.0")),

                new CodeSnippet("sum()", "sum()",
                    L("sum(列) 合計を返す。", "sum(seq) Returns the total."),
                    L("合計 集計 足し算 トータル", "sum total add aggregate"),
                    L("sum([10, 20, 30])  # → 60",
                      "sum([10, 20, 30])  # → 60")),

                new CodeSnippet("min()", "min()",
                    L("min(列) 最小値を返す。", "min(seq) Returns the smallest value."),
                    L("最小 最低 一番小さい", "min smallest lowest"),
                    L("min([3, 1, 2])  # → 1",
                      "min([3, 1, 2])  # → 1")),

                new CodeSnippet("max()", "max()",
                    L("max(列) 最大値を返す。", "max(seq) Returns the largest value."),
                    L("最大 最高 一番大きい", "max largest highest"),
                    L("max([3, 1, 2])  # → 3",
                      "max([3, 1, 2])  # → 3")),

                new CodeSnippet("pow()", "pow()",
                    L("pow(底, 指数) べき乗を返す。", "pow(base, exp) Returns base raised to a power."),
                    L("べき乗 累乗 指数", "power exponent pow"),
                    L("pow(2, 10)  # → 1024（2の10乗）",
                      "pow(2, 10)  # → 1024 (2 to the 10th)")),
            }));

            // ─── ファイル・日時（ライブラリ） ───
            groups.Add(new SnippetGroup(l.Get("Func.Files"), new[]
            {
                new CodeSnippet("from pathlib import Path", "from pathlib import Path\n",
                    L("Path でファイル・フォルダのパスを扱う。",
                      "Path Works with file and folder paths."),
                    L("ファイル パス フォルダ ディレクトリ", "file path folder directory"),
                    L("from pathlib import Path\nPath(\"data/a.txt\").name  # → \"a.txt\"",
                      "from pathlib import Path\nPath(\"data/a.txt\").name  # → \"a.txt\"")),

                new CodeSnippet(L("glob でファイル列挙", "List files with glob"),
                    "for p in Path('.').glob('*.xlsx'):\n    print(p.name)",
                    L("Path('.').glob('*.xlsx') 条件に合うファイルを一覧。",
                      "Path('.').glob('*.xlsx') Lists files matching a pattern."),
                    L("ファイル 一覧 検索 列挙 フォルダ", "file list search glob folder"),
                    L("from pathlib import Path\nfor p in Path('.').glob('*.xlsx'):\n    print(p.name)",
                      "from pathlib import Path\nfor p in Path('.').glob('*.xlsx'):\n    print(p.name)")),

                new CodeSnippet(L("ファイルに書き込み", "Write to a file"),
                    "with open('memo.txt', 'w', encoding='utf-8') as f:\n    f.write('text')",
                    L("open(名, 'w') ファイルにテキストを書き込む。",
                      "open(name, 'w') Writes text to a file."),
                    L("ファイル 書き込み 保存 テキスト 出力", "file write save text output"),
                    L("with open('memo.txt', 'w', encoding='utf-8') as f:\n    f.write('こんにちは')",
                      "with open('memo.txt', 'w', encoding='utf-8') as f:\n    f.write('hello')")),

                new CodeSnippet(L("ファイルを読み込み", "Read a file"),
                    "with open('memo.txt', encoding='utf-8') as f:\n    print(f.read())",
                    L("open(名) ファイルのテキストを読み込む。",
                      "open(name) Reads text from a file."),
                    L("ファイル 読み込み テキスト 取り込み", "file read text load"),
                    L("with open('memo.txt', encoding='utf-8') as f:\n    print(f.read())",
                      "with open('memo.txt', encoding='utf-8') as f:\n    print(f.read())")),

                new CodeSnippet("import csv", "import csv\n",
                    L("csv モジュールで CSV を読み書き。", "The csv module reads and writes CSV files."),
                    L("CSV 表 読み込み 書き込み エクセル", "csv table read write excel"),
                    L("import csv\nrows = list(csv.reader(open('data.csv', encoding='utf-8')))\nprint(rows[0])  # 先頭行",
                      "import csv\nrows = list(csv.reader(open('data.csv', encoding='utf-8')))\nprint(rows[0])  # first row")),

                new CodeSnippet(L("datetime（日付）", "datetime (dates)"),
                    "from datetime import datetime\nprint(datetime.now().strftime('%Y-%m-%d %H:%M'))",
                    L("datetime.now() 現在日時を取得・書式化。",
                      "datetime.now() Gets and formats the current date/time."),
                    L("日付 時刻 日時 今 現在 タイムスタンプ", "date time now timestamp"),
                    L("from datetime import datetime\ndatetime.now().strftime('%Y-%m-%d')  # → \"2026-06-25\"",
                      "from datetime import datetime\ndatetime.now().strftime('%Y-%m-%d')  # → \"2026-06-25\"")),
            }));

            // ─── Office ライブラリの最小例 ───
            groups.Add(new SnippetGroup(l.Get("Func.Office"), new[]
            {
                new CodeSnippet(L("Excel を作る (openpyxl)", "Create Excel (openpyxl)"),
                    "from openpyxl import Workbook\nwb = Workbook()\nws = wb.active\nws.append(['A', 'B'])\nwb.save('out.xlsx')",
                    L("openpyxl で Excel を新規作成・保存。",
                      "Create and save an Excel file with openpyxl."),
                    L("Excel エクセル 表 作成 xlsx 集計", "excel xlsx create spreadsheet"),
                    L("from openpyxl import Workbook\nwb = Workbook()\nws = wb.active\nws.append(['商品', '単価'])\nws.append(['りんご', 150])\nwb.save('out.xlsx')  # → out.xlsx を作成",
                      "from openpyxl import Workbook\nwb = Workbook()\nws = wb.active\nws.append(['item', 'price'])\nws.append(['apple', 150])\nwb.save('out.xlsx')  # → creates out.xlsx")),

                new CodeSnippet(L("Excel を読む (openpyxl)", "Read Excel (openpyxl)"),
                    "from openpyxl import load_workbook\nwb = load_workbook('in.xlsx')\nws = wb.active\nfor row in ws.iter_rows(values_only=True):\n    print(row)",
                    L("load_workbook で Excel を読み込み行を処理。",
                      "Read an Excel file row by row with load_workbook."),
                    L("Excel エクセル 読み込み 集計 取り込み", "excel read load spreadsheet"),
                    L("from openpyxl import load_workbook\nwb = load_workbook('in.xlsx')\nfor row in wb.active.iter_rows(values_only=True):\n    print(row)  # 1行ずつタプルで取得",
                      "from openpyxl import load_workbook\nwb = load_workbook('in.xlsx')\nfor row in wb.active.iter_rows(values_only=True):\n    print(row)  # one tuple per row")),

                new CodeSnippet(L("Word を作る (python-docx)", "Create Word (python-docx)"),
                    "from docx import Document\ndoc = Document()\ndoc.add_heading('Title', 0)\ndoc.add_paragraph('body')\ndoc.save('out.docx')",
                    L("python-docx で Word 文書を作成。", "Create a Word document with python-docx."),
                    L("Word ワード 文書 docx 差し込み", "word docx document"),
                    L("from docx import Document\ndoc = Document()\ndoc.add_heading('ご案内', 0)\ndoc.add_paragraph('本文です')\ndoc.save('out.docx')  # → out.docx を作成",
                      "from docx import Document\ndoc = Document()\ndoc.add_heading('Notice', 0)\ndoc.add_paragraph('This is the body.')\ndoc.save('out.docx')  # → creates out.docx")),

                new CodeSnippet(L("PowerPoint を作る (python-pptx)", "Create PowerPoint (python-pptx)"),
                    "from pptx import Presentation\nprs = Presentation()\ns = prs.slides.add_slide(prs.slide_layouts[1])\ns.shapes.title.text = 'Title'\nprs.save('out.pptx')",
                    L("python-pptx でスライドを自動作成。", "Create slides automatically with python-pptx."),
                    L("PowerPoint パワポ スライド pptx 資料 プレゼン", "powerpoint pptx slide presentation"),
                    L("from pptx import Presentation\nprs = Presentation()\ns = prs.slides.add_slide(prs.slide_layouts[1])\ns.shapes.title.text = '表紙'\nprs.save('out.pptx')  # → out.pptx を作成",
                      "from pptx import Presentation\nprs = Presentation()\ns = prs.slides.add_slide(prs.slide_layouts[1])\ns.shapes.title.text = 'Cover'\nprs.save('out.pptx')  # → creates out.pptx")),

                new CodeSnippet(L("PDF を結合 (pypdf)", "Merge PDFs (pypdf)"),
                    "from pypdf import PdfWriter\nfrom pathlib import Path\nw = PdfWriter()\nfor pdf in sorted(Path('.').glob('*.pdf')):\n    w.append(str(pdf))\nwith open('merged.pdf', 'wb') as f:\n    w.write(f)",
                    L("pypdf で複数の PDF を1つに結合。", "Merge several PDFs into one with pypdf."),
                    L("PDF 結合 まとめる 連結", "pdf merge combine join"),
                    L("from pypdf import PdfWriter\nfrom pathlib import Path\nw = PdfWriter()\nfor pdf in sorted(Path('.').glob('*.pdf')):\n    w.append(str(pdf))\nwith open('merged.pdf', 'wb') as f:\n    w.write(f)  # → merged.pdf に結合",
                      "from pypdf import PdfWriter\nfrom pathlib import Path\nw = PdfWriter()\nfor pdf in sorted(Path('.').glob('*.pdf')):\n    w.append(str(pdf))\nwith open('merged.pdf', 'wb') as f:\n    w.write(f)  # → merges into merged.pdf")),
            }));

            // ─── データ分析・Web 最小例 ───
            groups.Add(new SnippetGroup(l.Get("Func.Data"), new[]
            {
                new CodeSnippet(L("pandas で CSV 集計", "Aggregate CSV with pandas"),
                    "import pandas as pd\ndf = pd.read_csv('data.csv')\nprint(df.describe())\nprint(df.groupby('col').sum())",
                    L("pandas で表データを読み込み集計・分析。", "Read and analyze tabular data with pandas."),
                    L("データ 分析 集計 CSV 表 pandas グループ 統計", "data analysis csv pandas group stats"),
                    L("import pandas as pd\ndf = pd.read_csv('data.csv')\nprint(df.groupby('店舗')['売上'].sum())  # 店舗ごとの合計",
                      "import pandas as pd\ndf = pd.read_csv('data.csv')\nprint(df.groupby('store')['sales'].sum())  # total per store")),

                new CodeSnippet(L("Excel を pandas で読む", "Read Excel with pandas"),
                    "import pandas as pd\ndf = pd.read_excel('in.xlsx')\nprint(df.head())",
                    L("pandas.read_excel で Excel を表として読む。", "Read Excel as a table with pandas.read_excel."),
                    L("Excel 読み込み データ 分析 pandas", "excel read data pandas"),
                    L("import pandas as pd\ndf = pd.read_excel('in.xlsx')\nprint(df.head())  # 先頭5行を表示",
                      "import pandas as pd\ndf = pd.read_excel('in.xlsx')\nprint(df.head())  # shows first 5 rows")),

                new CodeSnippet(L("matplotlib でグラフ", "Chart with matplotlib"),
                    "import matplotlib\nmatplotlib.use('Agg')\nimport matplotlib.pyplot as plt\nplt.plot([1, 2, 3], [4, 5, 6])\nplt.savefig('chart.png')\nprint('saved chart.png')",
                    L("matplotlib でグラフを描き画像保存。", "Draw a chart and save it as an image with matplotlib."),
                    L("グラフ 可視化 チャート 図 折れ線 matplotlib", "chart graph plot visualize matplotlib"),
                    L("import matplotlib\nmatplotlib.use('Agg')\nimport matplotlib.pyplot as plt\nplt.plot([1, 2, 3], [4, 5, 6])\nplt.savefig('chart.png')  # → chart.png に保存",
                      "import matplotlib\nmatplotlib.use('Agg')\nimport matplotlib.pyplot as plt\nplt.plot([1, 2, 3], [4, 5, 6])\nplt.savefig('chart.png')  # → saves chart.png")),

                new CodeSnippet(L("numpy で統計", "Statistics with numpy"),
                    "import numpy as np\na = np.array([1, 2, 3])\nprint(a.mean(), a.std())",
                    L("numpy で数値計算（平均・標準偏差など）。", "Numeric computing with numpy (mean, std, etc.)."),
                    L("数値 計算 平均 標準偏差 統計 numpy 配列", "numeric mean std stats numpy array"),
                    L("import numpy as np\na = np.array([10, 20, 30])\nprint(a.mean())  # → 20.0",
                      "import numpy as np\na = np.array([10, 20, 30])\nprint(a.mean())  # → 20.0")),

                new CodeSnippet(L("requests で取得", "Fetch with requests"),
                    "import requests\nr = requests.get('https://example.com')\nprint(r.status_code)\nprint(r.text[:200])",
                    L("requests で Web ページ/API を取得。", "Fetch a web page / API with requests."),
                    L("Web 取得 HTTP API ダウンロード アクセス", "web http api fetch download requests"),
                    L("import requests\nr = requests.get('https://example.com')\nprint(r.status_code)  # → 200",
                      "import requests\nr = requests.get('https://example.com')\nprint(r.status_code)  # → 200")),

                new CodeSnippet(L("BeautifulSoup で解析", "Parse HTML (BeautifulSoup)"),
                    "import requests\nfrom bs4 import BeautifulSoup\nhtml = requests.get('https://example.com').text\nsoup = BeautifulSoup(html, 'html.parser')\nprint(soup.title.text)",
                    L("BeautifulSoup で HTML を解析・抽出。", "Parse and extract from HTML with BeautifulSoup."),
                    L("スクレイピング HTML 解析 抽出 Web", "scraping html parse extract web"),
                    L("from bs4 import BeautifulSoup\nsoup = BeautifulSoup('<h1>題名</h1>', 'html.parser')\nprint(soup.h1.text)  # → 題名",
                      "from bs4 import BeautifulSoup\nsoup = BeautifulSoup('<h1>Title</h1>', 'html.parser')\nprint(soup.h1.text)  # → Title")),

                new CodeSnippet(L("Selenium でブラウザ操作", "Browser automation (Selenium)"),
                    "from selenium import webdriver\nfrom selenium.webdriver.common.by import By\ndriver = webdriver.Chrome()\ndriver.get('https://example.com')\nprint(driver.title)\ndriver.quit()",
                    L("Selenium で実ブラウザを自動操作（RPA）。", "Drive a real browser with Selenium (RPA)."),
                    L("ブラウザ 自動化 RPA Selenium 操作 クリック", "browser automation rpa selenium click"),
                    L("from selenium import webdriver\ndriver = webdriver.Chrome()\ndriver.get('https://example.com')\nprint(driver.title)\ndriver.quit()  # ブラウザを閉じる",
                      "from selenium import webdriver\ndriver = webdriver.Chrome()\ndriver.get('https://example.com')\nprint(driver.title)\ndriver.quit()  # closes the browser")),

                new CodeSnippet(L("pywinauto でアプリ操作", "Desktop automation (pywinauto)"),
                    "from pywinauto import Application\napp = Application(backend='uia').start('notepad.exe')\nwin = app.window(title_re='.*メモ帳|.*Notepad')\nwin.type_keys('Hello InsightPy!', with_spaces=True)",
                    L("pywinauto で Windows アプリを UIA セレクタ操作（座標に頼らない RPA）。",
                      "Drive Windows apps via UIA selectors with pywinauto (coordinate-free RPA)."),
                    L("画面操作 RPA アプリ ボタン クリック 入力 pywinauto UIA 業務システム",
                      "desktop automation rpa app button click type pywinauto uia"),
                    L("from pywinauto import Application\napp = Application(backend='uia').connect(title_re='.*電卓.*')\napp.top_window().child_window(title='5', control_type='Button').click()\n# → 要素名で特定するので画面レイアウトが変わっても動く",
                      "from pywinauto import Application\napp = Application(backend='uia').connect(title_re='.*Calculator.*')\napp.top_window().child_window(title='Five', control_type='Button').click()\n# → selected by element name, robust to layout changes")),

                new CodeSnippet(L("フォルダ監視のファイルを受け取る", "Get the watched-folder file"),
                    "import os\npath = os.environ.get('INSIGHTPY_TRIGGER_FILE')\nif path:\n    print('処理対象:', path)",
                    L("フォルダ監視スケジュールから渡された対象ファイルのパスを受け取る。",
                      "Reads the target file path passed by a folder-watch schedule."),
                    L("フォルダ監視 トリガー ファイル 自動 スケジュール 置いたら 環境変数",
                      "folder watch trigger file schedule env drop"),
                    L("import os, openpyxl\npath = os.environ.get('INSIGHTPY_TRIGGER_FILE')\nwb = openpyxl.load_workbook(path)\n# → 監視フォルダに置かれた Excel を自動処理\n# 成功すると processed\\ へ、失敗すると error\\ へ移動される",
                      "import os, openpyxl\npath = os.environ.get('INSIGHTPY_TRIGGER_FILE')\nwb = openpyxl.load_workbook(path)\n# → processes the Excel dropped into the watched folder\n# moved to processed\\ on success, error\\ on failure")),
            }));

            // ─── よく使う記号 ───
            groups.Add(new SnippetGroup(l.Get("Func.Symbols"), new[]
            {
                new CodeSnippet("{ }", "{}", L("{} 辞書（キー: 値）や集合。", "{} A dictionary (key: value) or a set."),
                    L("辞書 セット 記号", "dict dictionary set braces"),
                    L("d = {\"名前\": \"佐藤\", \"点\": 80}\nd[\"点\"]  # → 80",
                      "d = {\"name\": \"Sato\", \"score\": 80}\nd[\"score\"]  # → 80")),

                new CodeSnippet("[ ]", "[]", L("[] リスト・要素アクセス。", "[] A list, or accessing an element."),
                    L("リスト 配列 記号", "list array index brackets"),
                    L("a = [10, 20, 30]\na[0]   # → 10（先頭）\na[-1]  # → 30（末尾）",
                      "a = [10, 20, 30]\na[0]   # → 10 (first)\na[-1]  # → 30 (last)")),

                new CodeSnippet("( )", "()", L("() グループ化・関数呼び出し・タプル。", "() Grouping, calling a function, or a tuple."),
                    L("記号 関数 タプル", "parentheses tuple call group"),
                    L("(2 + 3) * 4   # → 20\nt = (1, 2)    # タプル",
                      "(2 + 3) * 4   # → 20\nt = (1, 2)    # a tuple")),

                new CodeSnippet("==", "==", L("== 等しいか比較（= は代入で別物）。", "== Compares for equality (= is assignment, different)."),
                    L("比較 等しい 記号", "equal compare equality"),
                    L("3 == 3  # → True\n3 == 4  # → False",
                      "3 == 3  # → True\n3 == 4  # → False")),

                new CodeSnippet("!=", "!=", L("!= 等しくないか比較。", "!= Compares for not-equal."),
                    L("比較 記号", "not equal compare"),
                    L("3 != 4  # → True",
                      "3 != 4  # → True")),

                new CodeSnippet(">=", ">=", L(">= 以上。", ">= Greater than or equal to."),
                    L("比較 記号", "greater equal compare"),
                    L("5 >= 5  # → True\n4 >= 5  # → False",
                      "5 >= 5  # → True\n4 >= 5  # → False")),

                new CodeSnippet("<=", "<=", L("<= 以下。", "<= Less than or equal to."),
                    L("比較 記号", "less equal compare"),
                    L("4 <= 5  # → True",
                      "4 <= 5  # → True")),

                new CodeSnippet("+", "+", L("+ 足し算・文字列の連結。", "+ Addition, or joining strings."),
                    L("足し算 連結 記号", "plus add concat"),
                    L("2 + 3        # → 5\n\"a\" + \"b\"  # → \"ab\"",
                      "2 + 3        # → 5\n\"a\" + \"b\"  # → \"ab\"")),

                new CodeSnippet("-", "-", L("- 引き算。", "- Subtraction."),
                    L("引き算 記号", "minus subtract"),
                    L("5 - 2  # → 3",
                      "5 - 2  # → 3")),

                new CodeSnippet("*", "*", L("* かけ算・繰り返し。", "* Multiplication, or repetition."),
                    L("かけ算 記号", "times multiply repeat"),
                    L("4 * 3      # → 12\n\"=\" * 5  # → \"=====\"",
                      "4 * 3      # → 12\n\"=\" * 5  # → \"=====\"")),

                new CodeSnippet("/", "/", L("/ 割り算（// は整数の商）。", "/ Division (// is integer division)."),
                    L("割り算 記号", "divide division"),
                    L("7 / 2   # → 3.5\n7 // 2  # → 3",
                      "7 / 2   # → 3.5\n7 // 2  # → 3")),

                new CodeSnippet("%", "%", L("% 余り（剰余）。", "% Remainder (modulo)."),
                    L("余り 剰余 記号", "remainder modulo mod"),
                    L("7 % 3  # → 1\n10 % 2 # → 0（偶数判定に使える）",
                      "7 % 3  # → 1\n10 % 2 # → 0 (handy for even/odd)")),
            }));

            // Returns the freshly built List typed as IReadOnlyList, so callers receive a new,
            // independent set of groups on every call. Two calls made under different languages
            // produce lists with different text that share no snippet objects. The list is never
            // empty, because all eight groups are added unconditionally before this line. No entry
            // is filtered by language: only the text of each entry changes, so the Japanese and
            // English catalogues always have the same number of snippets in the same positions.
            // Code that matches items by index therefore sees the same entry under either
            // language.
            return groups;
        }
    }
}
