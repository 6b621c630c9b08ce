/*
 * Supplies the in-app usage guide as two fixed arrays of UsageItem entries, one per UI language,
 * and slices them into chapters. An entry whose Section is non-null starts a chapter, and every
 * following entry with a null Section belongs to it. Get picks the array, Sections lists the
 * distinct chapter names in order of first appearance, and InSection walks the array once to
 * collect one chapter's entries. Entries placed before the first chapter name are treated as part
 * of the first chapter.
 */
using System.Collections.Generic;
using System.Linq;

namespace InsightPy.Services;

/// <summary>
/// 使い方ガイド（マニュアル）の本文。UI の言語（JA / EN）に応じて返す。
/// 対象ユーザは Python 初心者想定なので、専門用語には補足を添える。
/// </summary>
public static class UsageGuide
{
    /// <summary>
    /// Only the exact string "JA" selects Japanese; any other value, including "ja", "EN" or null,
    /// returns the English array. The static arrays themselves are returned, typed as read-only
    /// lists, so every caller shares the same instances.
    /// </summary>
    public static IReadOnlyList<UsageItem> Get(string lang) => lang == "JA" ? Ja : En;

    /// <summary>区切り（章）見出しの一覧（出現順）。{Section} の無い行は先頭章に属する。</summary>
    public static IReadOnlyList<string> Sections(string lang) =>
        Get(lang).Where(i => i.Section != null).Select(i => i.Section!).Distinct().ToList();

    /// <summary>指定した区切り（章）の内容行だけを返す。</summary>
    public static IReadOnlyList<UsageItem> InSection(string lang, string section)
    {
        // The next line computes inFirst, which is true when the requested section equals the
        // first chapter name in the list. When no entry has a chapter name, FirstOrDefault yields
        // null, so inFirst is true only if section is also null.
        var all = Get(lang);
        // 先頭に章見出しが無い行（導入文）は先頭章に属する
        bool inFirst = all.FirstOrDefault(i => i.Section != null)?.Section == section;
        // The result keeps the original array order, because entries are appended as the single
        // loop below meets them.
        var list = new List<UsageItem>();
        // seen becomes true at the first chapter-name entry and never resets. inside says whether
        // the entry being visited belongs to the requested chapter.
        bool inside = false, seen = false;
        // The loop does one pass with no early exit, because a chapter name that appears again
        // later in the array would resume collection.
        foreach (var i in all)
        {
            // A chapter-name entry resets inside, so collection stops at the next chapter.
            // Matching is by name, not position, so a duplicate name later in the array adds that
            // block as well. Null-section entries after the first chapter name keep the previous
            // inside value.
            if (i.Section != null) { seen = true; inside = i.Section == section; }
            else if (!seen) inside = inFirst;
            // The chapter-name entry itself is added because inside is set before this check. For
            // example, with "JA" and "コードを書く", the first four entries stay out. The entry naming
            // "コードを書く" and the three after it are added, and the "保存して整理する" entry ends the run,
            // giving 4 entries.
            if (inside) list.Add(i);
        }
        // An unknown section name, or one taken from the other language's Sections, never matches,
        // so the list comes back empty rather than failing. For example, "Write code" with "JA"
        // returns nothing.
        return list;
    }

    /// <summary>
    /// Order matters here: an entry's chapter is set by the nearest preceding entry that names one,
    /// so moving an entry can move it into another chapter. Figures inside the text, such as the
    /// run cap, lesson count or free-plan limit, are literal strings. Nothing in this class
    /// computes them, so they must be edited by hand if the behaviour they describe changes.
    /// </summary>
    private static readonly UsageItem[] Ja =
    {
        // ---- 最初に ----
        new("全体の流れ",
            "① エディタでコードを書く／サンプルを挿入 → ② ▶ 実行 (F5) で動かす → ③「保存」して名前を付ける → ④ 複数のスクリプトを「ジョブ」に束ねる → ⑤「スケジュール実行」で無人の定期実行に登録 → ⑥「📊 実行履歴」で結果を確認、という流れです。まず ①〜② だけでも十分に使えます。",
            "まず動かす"),
        new("実行と停止",
            "「▶ 実行 (F5)」でコードを実行し、結果は下の出力に表示されます。エラーは赤で表示。実行が長引いたときは「■ 停止」でいつでも止められます（安全のため、1回の実行は5分で自動停止します。それ以上かかる処理は「ジョブ」にまとめてスケジュール実行でお使いください）。",
            null),
        new("ステップ実行（1行ずつ見る）",
            "「ステップ実行」で1行ずつ進めながら、変数の値がどう変わるかを確認できます。思ったとおりに動かないときの原因探しに有効です。",
            null),
        new("エラーが出たら",
            "赤いエラーが出たら「チェック」で構文の誤りを確認できます。出力欄の「💡 エラーをやさしく解説」は、AI を使わない日本語の解説なので無料版でも使えます。「先生にきく」（AI チューター）は有料版の機能です。",
            null),
        // ---- コードを書く ----
        new("入力補完（VS Code 風）",
            "2文字以上の入力で候補が出ます（Ctrl+Space で手動表示）。括弧・引用符は自動で閉じ、行末「:」で改行すると自動でインデント。Ctrl+/ で行コメントを切り替えられます。",
            "コードを書く"),
        new("関数の挿入",
            "ツールバーの「関数」から、よく使う関数や構文・同梱ライブラリの定型を、カーソル位置に挿入できます。",
            null),
        new("AI にコードを書かせる",
            "上部のバーにやりたいことを日本語で書いて「✨ コードを生成」。無料版では簡単なひな形を作ります。AI での生成は有料版の機能で、あわせてご自身のキー（Claude / ChatGPT / Gemini）を「API設定」で登録します（BYOK 方式。キーは端末内に暗号化保存）。",
            null),
        new("学習センター・サンプル集",
            "「学習センター」には 78 のレッスン、「サンプル集」には Excel・PDF・Web など業務ですぐ使えるコードがあります。コードは「▸ 挿入」でエディタに入れられ、選択してコピーもできます。",
            null),

        // ---- 保存と整理 ----
        new("保存と整理",
            "「保存」で名前を付けると左の一覧に入ります。名前を「フォルダ/名前」にすると分類され、スクリプトはドラッグでフォルダ間を移動できます。右クリックで名前の変更・削除もできます。",
            "保存して整理する"),
        new("複数ファイルのプロジェクト",
            "フォルダは『プロジェクト』です。同じフォルダに複数の .py を保存すると、それらは互いに import できます。実行したいファイル（例: main.py）を選んで「▶ 実行」すると、同じフォルダの部品（calc.py など）も一緒に読み込まれて動きます。学習センターの発展レッスンやサンプルの「📂 プロジェクトとして開く」で、すぐ試せる例を取り込めます。",
            null),
        new("アセット（共通設定・パスワード）",
            "API キーやメール接続情報などは、コードに直接書かずに「アセット」に保存します。実行時に環境変数（INSIGHTPY_名前）として渡され、秘密の値は端末内で暗号化保存されます。",
            null),

        // ---- 自動化 ----
        new("ジョブ（複数スクリプトを束ねる）",
            "「ジョブ」は複数のスクリプトを上から順に実行するまとまりです。例:「データ取得 → 集計 → Excel 出力」。エラーで止めるか続けるか、失敗時に何回リトライするかも設定できます。作ったジョブは ▶ 今すぐ実行できます。",
            "業務を自動化する"),
        new("スケジュール実行（無人で回す）",
            "ジョブや単体スクリプトを「スケジュール実行」に登録すると、アプリを閉じていても OS が自動実行します。毎日・平日・毎週・毎月・毎時・N分ごと・サインイン時のほか、フォルダ監視（新しいファイルが置かれたら処理）も選べます。※PC にサインインしている間のみ実行され、スリープ中は実行されません（復帰後に追い掛け実行されます）。",
            null),
        new("スケジュールの編集・停止",
            "登録後も「編集」で時刻や頻度を変更でき、「無効化」で一時停止、「削除」で解除できます。スクリプトを書き換えたときは「コード更新」を押すと、登録内容が最新のコードに差し替わります（スケジュールは登録した時点のコードを実行するため）。",
            null),
        new("実行結果の通知",
            "スケジュール登録時に「通知」を選ぶと、実行結果を Slack やメールに送れます。送信先はアセットに SLACK_WEBHOOK（Slack）または MAIL_HOST 等（メール）として登録してください。",
            null),
        new("実行ログと実行履歴の違い",
            "「実行ログ」は print の出力やエラーがそのまま残るテキスト（何が起きたか）。「📊 実行履歴」は1回の実行を1行として、成功率・所要時間・ステップ別の結果を記録した表（うまく回っているか）です。手動実行も無人実行も同じ履歴に記録され、CSV に出力できます。",
            null),

        // ---- その他 ----
        new("生成ファイルの場所",
            "スクリプトが作成したファイルは「ドキュメント\\InsightPy」に保存されます。出力欄の「📂 作成したファイルの場所」から開けます。",
            "その他・困ったとき"),
        new("同梱ライブラリ",
            "openpyxl（Excel）/ python-docx / python-pptx / pypdf（PDF）/ pandas・numpy・matplotlib（データ分析）/ requests・beautifulsoup4（Web）/ selenium（ブラウザ操作）/ pywinauto・pyautogui（Windows アプリ操作）/ Pillow（画像）などを最初から使えます。追加インストールは不要です。",
            null),
        new("ショートカットキー",
            "F5: 実行　Ctrl+S: 保存　Ctrl+Space: 入力補完　Ctrl+/: 行コメント　Ctrl+マウスホイール（または Ctrl +/−/0）: 文字サイズ変更　Esc: ダイアログを閉じる。",
            null),
        new("表示（言語・テーマ・文字サイズ）",
            "上部の「JA / EN」で表示言語、「🌙 / ☀」でダーク／ライトを切り替えます。右下の A− / A+ でエディタの文字サイズ、「メニュー」側の A− / A+ で一覧やメニューの文字サイズを変えられます。",
            null),
        new("無料版と有料版",
            "自分で書いて自分で実行するぶんは無料です。学習センター・エディタに加えて、Excel・PDF・データ分析・Web・RPA のライブラリも、複数ファイルのプロジェクト実行も、無料でそのまま動きます。有料版（個人版／法人版／教育機関向け。機能はどれも同じで、価格だけが違います）になるのは、無人スケジュール実行・フォルダ監視、ジョブ（複数スクリプトの連続実行）と実行履歴、AI を使う機能（コード生成・先生にきく・AI による詳しいエラー解説）、スクリプト保存の無制限化（無料版は10本まで）です。なお、AI を使わない日本語エラー解説は無料版でも使えます。また、仕事で使う場合 — 法人・学校・学習塾でのご利用や業務でのご利用 — にはライセンスが必要です（個人版 ¥10,000／法人版 ¥30,000・端末／教育機関 ¥20,000・端末、いずれも年額）。インストールから30日間はすべての機能をお試しいただけます（登録・キー不要）。",
            null),
        new("困ったときは",
            "「学習センター」でレッスンとサンプルを確認、「先生にきく」でエラーの解説を確認できます。それでも解決しないときは、製品サイト（www.product-site.example）のお問い合わせからご連絡ください。",
            null),
    };

    /// <summary>
    /// The English entries mirror the Japanese list. Both hold 22 topics in the same order, with
    /// chapter names at matching positions (entries 1, 5, 9, 12 and 17), so chapters line up across
    /// languages only while the two arrays are kept aligned. Nothing in code checks this alignment,
    /// so adding or reordering an entry in one array needs the same change in the other. The
    /// chapter names differ between languages, so InSection must receive a name from the same
    /// language's Sections.
    /// </summary>
    private static readonly UsageItem[] En =
    {
        // ---- Getting started ----
        new("How it fits together",
            "① Write code (or insert a sample) → ② Run with ▶ (F5) → ③ Save and name it → ④ Bundle scripts into a \"job\" → ⑤ Register an unattended schedule → ⑥ Check results in \"📊 Run history\". Steps ①–② alone are already useful.",
            "Get started"),
        new("Run & stop",
            "Run with \"▶ Run (F5)\"; output shows below. Errors are red. Press \"■ Stop\" any time to stop a long run (for safety, a single run is capped at 5 minutes — for longer work, bundle it into a job and use a scheduled run).",
            null),
        new("Step through the code",
            "Use \"Step run\" to execute line by line and watch how variables change — the fastest way to find why something doesn't work.",
            null),
        new("When you hit an error",
            "Press \"Check\" for syntax problems. \"Explain this error\" under the output works without AI and is free. \"Ask tutor\" (the AI tutor) is a paid feature.",
            null),
        // ---- Write code ----
        new("Completion (VS Code-like)",
            "Suggestions appear after 2+ characters (Ctrl+Space to trigger). Brackets and quotes auto-close, and a trailing \":\" auto-indents the next line. Toggle line comments with Ctrl+/.",
            "Write code"),
        new("Insert functions",
            "Use \"Functions\" in the toolbar to insert common functions, syntax and bundled-library snippets at the caret.",
            null),
        new("Let AI write the code",
            "Describe what you want in the top bar and press \"✨ Generate code\". The free version writes a simple starting point. AI generation is a paid feature and also needs your own key (Claude / ChatGPT / Gemini) in \"API settings\" (BYOK; keys are stored encrypted on this device).",
            null),
        new("Learning Center & Samples",
            "The Learning Center has 78 lessons; Samples has ready-to-use code for Excel, PDF, web and more. Insert any snippet with \"▸ Insert\", or select and copy it.",
            null),

        // ---- Save & organize ----
        new("Save & organize",
            "Use \"Save\" to keep scripts in the left list. Name them \"folder/name\" to group them; drag scripts between folders, and right-click to rename or delete.",
            "Save & organize"),
        new("Multi-file projects",
            "A folder is a 'project'. Save several .py files in the same folder and they can import each other. Select the file you want to run (e.g. main.py) and press \"▶ Run\", and its siblings (e.g. calc.py) are loaded too. In the Learning Center, use \"📂 Open as project\" on the advanced lessons and samples to try a ready-made example.",
            null),
        new("Assets (shared settings & secrets)",
            "Keep API keys, mail servers and similar values in \"Assets\" instead of hardcoding them. They are injected as environment variables (INSIGHTPY_NAME) at run time, and secrets are stored encrypted on this device.",
            null),

        // ---- Automation ----
        new("Jobs (bundle several scripts)",
            "A \"job\" runs several scripts in order — for example \"fetch data → summarize → export Excel\". Choose whether to stop on error and how many times to retry. Run it any time with ▶.",
            "Automate your work"),
        new("Unattended schedules",
            "Register a job or a single script in \"Scheduled runs\" and the OS runs it even when the app is closed: daily, weekdays, weekly, monthly, hourly, every N minutes, at sign-in — or folder watch (process new files as they arrive). Runs happen while you are signed in; not during sleep (missed runs are picked up afterwards).",
            null),
        new("Edit or pause a schedule",
            "Use \"Edit\" to change the time or frequency, \"Disable\" to pause, \"Delete\" to remove. After editing a script, press \"Refresh code\" so the schedule picks up the latest version (a schedule runs the code captured when it was registered).",
            null),
        new("Result notifications",
            "Choose a notification mode when registering a schedule to receive results via Slack or email. Set the destination in Assets as SLACK_WEBHOOK (Slack) or MAIL_HOST etc. (email).",
            null),
        new("Run log vs. run history",
            "The \"Run log\" is raw text — your print output and errors (what happened). \"📊 Run history\" is a table with one row per run — success rate, duration and per-step results (how well it's going). Manual and unattended runs share the same history and can be exported to CSV.",
            null),

        // ---- More ----
        new("Where files go",
            "Files your scripts create are saved to \"Documents\\InsightPy\". Open it from \"📂 Where created files go\" in the output panel.",
            "More & troubleshooting"),
        new("Bundled libraries",
            "openpyxl (Excel) / python-docx / python-pptx / pypdf (PDF) / pandas, numpy, matplotlib (data) / requests, beautifulsoup4 (web) / selenium (browser) / pywinauto, pyautogui (Windows apps) / Pillow (images) and more — no extra install needed.",
            null),
        new("Keyboard shortcuts",
            "F5: Run　Ctrl+S: Save　Ctrl+Space: Completion　Ctrl+/: Toggle comment　Ctrl+Wheel (or Ctrl +/−/0): Text size　Esc: Close dialog.",
            null),
        new("Display (language, theme, text size)",
            "Switch UI language with \"JA / EN\" and dark/light with \"🌙 / ☀\" at the top. Use A− / A+ at the bottom right for editor text size, and the menu-side A− / A+ for lists and menus.",
            null),
        new("Free vs. paid",
            "Writing code and running it yourself is free — the Learning Center, the editor, the Excel / PDF / data / web / RPA libraries, and multi-file projects all run at no cost. What you pay for: unattended schedules and folder watching, jobs (several scripts in sequence) with run history, anything that uses AI (code generation, the tutor, AI-written error explanations), and unlimited saved scripts (10 on the free plan). The rule-based error explanation needs no AI and stays free. A license is also required for use by companies, schools and other organizations, and for business use. All features are available for 30 days after installation — no sign-up, no key.",
            null),
        new("Need help?",
            "Check the Learning Center and \"Ask tutor\" first. If that doesn't solve it, contact us from the product site (www.product-site.example).",
            null),
    };
}
