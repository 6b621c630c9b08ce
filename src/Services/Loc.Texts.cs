/*
 * Builds the table of Japanese and English user-interface texts in the static constructor of the
 * partial `Loc` class and publishes it through three static members. The constructor first assigns
 * `Instance` and then `SupportedLanguages`. It then fills a local dictionary that maps each
 * "Area.Thing" key to an inner dictionary of language code to text. Only after every entry is in
 * place does it assign the finished dictionary to `Strings`. Many values are composite-format
 * templates with numbered placeholders such as {0} and {1} that the caller fills. Others carry
 * `\n` line breaks, escaped quotes or escaped backslashes that must survive any edit in both
 * languages.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace InsightPy.Services;

public sealed partial class Loc : INotifyPropertyChanged
{
    /// <summary>
    /// The runtime runs a static constructor once, before the first access to a static member or
    /// the first instance creation. Everything assigned in this body is therefore set once.
    /// </summary>
    static Loc()
    {
        // `new Loc()` runs before the assignments to `SupportedLanguages` and `Strings` further
        // down in this body. Anything the instance constructor reads from those two members
        // therefore sees their values from before this body runs, not the values set here.
        Instance = new Loc();

        // These exact upper-case strings are the inner keys used by every entry below. The inner
        // dictionaries use the default string comparer, which is ordinal and case-sensitive, so
        // "ja" or "en" would not match. A text for another language is only found if its entries
        // carry that same code.
        SupportedLanguages = new[] { "JA", "EN" };

        // The outer dictionary is filled locally and only assigned to `Strings` at the very end.
        // Its keys are also compared ordinally and case-sensitively, so "app.subtitle" would not
        // find "App.Subtitle".
        var dict = new Dictionary<string, Dictionary<string, string>>();

        // Keys are "Area.Thing" strings.
        dict["App.Subtitle"] = new() { ["JA"] = "Python スタジオ", ["EN"] = "Python Studio" };
        // Entries are stored with the indexer, not with `Add`. A key written twice therefore
        // replaces the earlier entry silently instead of throwing, so search for a key before
        // adding a new one. The circled digits and the F5 shortcut appear in both languages and
        // match the Run label under "Toolbar.Run".
        dict["Flow.Hint"] = new()
        {
            ["JA"] = "① やりたいことを入力 → ② AI が Python を生成 → ③ ▶ 実行 (F5)",
            ["EN"] = "① Describe the task → ② AI writes Python → ③ ▶ Run (F5)"
        };
        // Each `new()` is target-typed to `Dictionary<string, string>`, and the collection
        // initializer fills it through the same indexer. A repeated language code inside one entry
        // would therefore also overwrite without error.
        dict["Plan.UpgradeTip"] = new()
        {
            ["JA"] = "クリックで購入・アップグレード",
            ["EN"] = "Click to buy / upgrade"
        };
        dict["Plan.UpgradeBuy"] = new() { ["JA"] = "↗ 購入", ["EN"] = "↗ Buy" };
        // {0} is a day count. With 3 the English text becomes "↗ 3d left · Buy" and the Japanese
        // "↗ あと3日・購入". "Plan.UpgradeBuy" just above is the same button text without a count.
        dict["Plan.UpgradeSoon"] = new()
        {
            ["JA"] = "↗ あと{0}日・購入",
            ["EN"] = "↗ {0}d left · Buy"
        };
        // {0} is the remaining trial days. With 12 this yields "Trial · 12 days left".
        // "Plan.TrialBadgePlain" below carries the same badge with no placeholder.
        dict["Plan.TrialBadge"] = new() { ["JA"] = "体験版 残り{0}日", ["EN"] = "Trial · {0} days left" };
        // The free, paid and volume-paid badges take no arguments. The volume wording is kept in
        // parentheses in both languages.
        dict["Plan.FreeBadge"] = new() { ["JA"] = "無料版", ["EN"] = "Free" };
        dict["Plan.PaidBadge"] = new() { ["JA"] = "有料版", ["EN"] = "Paid" };
        dict["Plan.PaidBadgeEnt"] = new() { ["JA"] = "有料版（大口）", ["EN"] = "Paid (volume)" };
        dict["Plan.TrialBadgePlain"] = new() { ["JA"] = "体験版", ["EN"] = "Trial" };
        // Both languages split into eight lines at `\n`: two intro lines, a heading line, four
        // list lines and a closing line. The list marker is "・" in Japanese and "- " in English,
        // so a new list line must use the marker of its own language.
        dict["Plan.TrialTip"] = new()
        {
            ["JA"] = "体験版：いま全機能をお試し中です。\n期間が終わっても、自分で書いて自分で実行するぶんは無料のまま使えます（Excel・PDF・RPA も）。\n期間後に有料になるのは次の機能です：\n・無人スケジュール実行／フォルダ監視\n・ジョブ（複数スクリプトの連続実行）と実行履歴\n・AI を使う機能すべて（コード生成・先生にきく・AI によるエラー解説。いずれも BYOK）\n・スクリプト保存 無制限\nライセンスを購入すると引き続きお使いいただけます。",
            ["EN"] = "Trial: all features are unlocked right now.\nWhen it ends, writing and running your own code stays free — including Excel, PDF and RPA.\nThese become paid features:\n- Unattended scheduling / folder watching\n- Jobs (running several scripts in sequence) and run history\n- Everything that uses AI (code generation, Ask the tutor, AI error explanations — all BYOK)\n- Unlimited saved scripts\nPurchase a license to keep using them."
        };
        // Both texts are three paragraphs separated by `\n`: what is free, what is paid, and who
        // needs a license. Keeping the same paragraph count keeps the tooltip's layout alike in
        // both languages.
        dict["Plan.FreeTip"] = new()
        {
            ["JA"] = "無料版：学習・自己研鑽・私的なご利用は無料です。学習センター・コード実行・静的解析に加えて、Excel／PDF／データ分析／Web／RPA のライブラリもそのまま使えます。\n有料になるのは、人が見ていなくても動く機能です：無人スケジュール実行・フォルダ監視／ジョブ（連続実行）と実行履歴／AI を使う機能すべて／スクリプト保存の無制限化。\n法人・学校・団体でのご利用と、個人事業主を含む事業でのご利用にはライセンスが必要です（1ライセンス＝メールアドレス1つ・端末1台）。",
            ["EN"] = "Free edition: free for learning, self-study and private use — the learning center, running code, static analysis, and the Excel / PDF / data / web / RPA libraries too.\nWhat you pay for is what runs while nobody is watching: unattended scheduling and folder watching, jobs (sequential runs) and run history, everything that uses AI, and unlimited saved scripts.\nCompanies, schools, other organizations and any business use — including sole proprietors — need a license (one license = one email address, one device)."
        };
        // A single line with no placeholder, unlike the trial badge, because no count is shown for
        // the paid state.
        dict["Plan.PaidTip"] = new()
        {
            ["JA"] = "有料ライセンス有効。すべての機能をご利用いただけます。",
            ["EN"] = "Paid license active — all features unlocked."
        };
        // Entitlement gating: status-bar hints + a dialog template.
        dict["Plan.ProTip"] = new()
        {
            ["JA"] = "業務向け（有料）の機能です。「購入」から有効化できます。",
            ["EN"] = "Business (paid) feature — activate it from \"Buy\"."
        };
        // The thirty-day period is literal text in both languages rather than a placeholder, so a
        // different trial length needs both strings edited by hand.
        dict["Plan.ProTipTrial"] = new()
        {
            ["JA"] = "体験版の期間中はお使いいただけます。30日経過後は有料版の機能になります。",
            ["EN"] = "Available during your trial — becomes a paid feature after 30 days."
        };
        // This is the AI variant of the paid-feature hint. It adds that an own API key is also
        // needed and that the free path still writes a simple starting point.
        dict["Plan.ProTipAi"] = new()
        {
            ["JA"] = "AI での生成は有料版の機能です（ご自身の API キーも必要）。無料版でも簡単なひな形は作れます。",
            ["EN"] = "AI generation is a paid feature (and needs your own API key). The free version still writes a simple starting point."
        };
        // {0} is the name of the locked feature. Japanese wraps it in 「」 and English in escaped
        // double quotes, so with "Jobs" the English reads "\"Jobs\" is a business (paid) feature…"
        // and ends in a question.
        dict["Gate.FeatureLocked"] = new()
        {
            ["JA"] = "「{0}」は業務向け（有料）の機能です。ライセンス購入で利用できます。購入画面を開きますか？",
            ["EN"] = "\"{0}\" is a business (paid) feature, unlocked with a license. Open the purchase page?"
        };
        // This is the same message as "Gate.FeatureLocked" without the closing question, with {0}
        // in the same place. It is one-line wording pointing at the "Buy" button instead of
        // asking.
        dict["Gate.FeatureLockedStatus"] = new()
        {
            ["JA"] = "「{0}」は業務向け（有料）の機能です。「購入」から有効化できます。",
            ["EN"] = "\"{0}\" is a business (paid) feature. Activate it via \"Buy\"."
        };
        // A placeholder prompt with one example task in each language. The examples differ only in
        // wording, not in meaning.
        dict["Ai.Placeholder"] = new()
        {
            ["JA"] = "やりたいことを書いてください（例: 売上をExcelにまとめて）",
            ["EN"] = "Describe what you want (e.g. summarize sales into Excel)"
        };
        // The sparkle emoji leads both texts so the button looks the same in either language.
        dict["Ai.Generate"] = new() { ["JA"] = "✨ コードを生成", ["EN"] = "✨ Generate code" };
        // The F5 key matches "Toolbar.Run", so a shortcut change needs this text, "Flow.Hint" and
        // the other F5 mentions updated together.
        dict["Ai.Generated"] = new()
        {
            ["JA"] = "下書きを用意しました（F5 で実行）",
            ["EN"] = "Draft ready (press F5)"
        };
        // "Generating..." uses three ASCII dots here, while "Tutor.Thinking" uses the single
        // ellipsis character.
        dict["Ai.Generating"] = new() { ["JA"] = "生成中...", ["EN"] = "Generating..." };
        // {0} receives the failure detail. With the detail "timeout" the English becomes
        // "Generation failed: timeout".
        dict["Ai.Failed"] = new() { ["JA"] = "生成に失敗しました: {0}", ["EN"] = "Generation failed: {0}" };
        // This and "Ai.PaidOnly" both begin with the quick-generator wording. They differ only in
        // the reason for not using AI: no key here, no paid license there.
        dict["Ai.NoKey"] = new()
        {
            ["JA"] = "簡易生成で作成しました（API設定で Claude/ChatGPT/Gemini のキーを入れると高品質生成に）",
            ["EN"] = "Made with quick generator (add a Claude/ChatGPT/Gemini key in API settings for higher quality)"
        };
        // It points to the "Buy" button by its label in quotes, matching "Toolbar.Buy" in each
        // language.
        dict["Ai.PaidOnly"] = new()
        {
            ["JA"] = "簡易生成で作成しました（AI による高品質生成は有料版の機能です。「購入」から有効化できます）",
            ["EN"] = "Made with quick generator (high-quality AI generation is a paid feature — activate via \"Buy\")"
        };
        // Shown when the task box is empty. It has no placeholder.
        dict["Ai.Empty"] = new() { ["JA"] = "やりたいことを入力してください", ["EN"] = "Type what you want to do" };

        // `\n\n` leaves a blank line between the two paragraphs. The Japanese quotes the label of
        // "Output.ExplainError" exactly, bulb emoji included, while the English quotes it without
        // the emoji. A change to that label does not flow into this text.
        dict["Tutor.PaidOnly"] = new()
        {
            ["JA"] = "「先生にきく」は AI を使う機能のため、有料版でご利用いただけます。ツールバーの「購入」から有効化できます。\n\nなお、エラーが出たときの日本語での解説は、AI を使わない範囲で無料版でもお使いいただけます（出力欄の「💡 エラーをやさしく解説」）。",
            ["EN"] = "\"Ask tutor\" uses AI, so it is available in the paid edition — activate it from \"Buy\" in the toolbar.\n\nPlain-language explanations of errors are still available without AI on the free plan (see \"Explain this error\" under the output)."
        };

        // Tooltips / button fallbacks
        dict["Theme.Dark"] = new() { ["JA"] = "🌙 ダーク", ["EN"] = "🌙 Dark" };
        // The dark and light labels pair a moon and a sun with the theme name, and both languages
        // keep the same emoji.
        dict["Theme.Light"] = new() { ["JA"] = "☀ ライト", ["EN"] = "☀ Light" };
        // Two spaces follow the symbol in both the Run and Stop labels, so the texts line up on
        // the buttons in either language.
        dict["Toolbar.Run"] = new() { ["JA"] = "▶  実行 (F5)", ["EN"] = "▶  Run (F5)" };
        dict["Toolbar.Stop"] = new() { ["JA"] = "■  停止", ["EN"] = "■  Stop" };
        // The toolbar label is the short form of "Viz.Title" and "Tip.Visualize". The three keys
        // are separate, so each can change alone.
        dict["Toolbar.Visualize"] = new() { ["JA"] = "ステップ実行", ["EN"] = "Step run" };
        // The em dash separates the feature name from its one-line explanation, the same pattern
        // used by other dialog titles in this table.
        dict["Viz.Title"] = new()
        {
            ["JA"] = "ステップ実行 — 1行ずつ変数の動きを見る",
            ["EN"] = "Step run — watch variables change line by line"
        };
        dict["Viz.Hint"] = new()
        {
            ["JA"] = "コードを1行ずつたどり、その時点で各変数がどんな値かを確認できます。",
            ["EN"] = "Step through the code line by line and watch each variable's value."
        };
        // Shown while the step trace is being built, before either a step list or "Viz.Failed"
        // appears.
        dict["Viz.Analyzing"] = new() { ["JA"] = "解析中...", ["EN"] = "Analyzing..." };
        // The parenthesis names an endless loop or a timeout as the likely cause. The text takes
        // no argument with the actual reason.
        dict["Viz.Failed"] = new()
        {
            ["JA"] = "解析できませんでした（無限ループ/タイムアウトの可能性）",
            ["EN"] = "Could not analyze (possible infinite loop / timeout)"
        };
        // Shown when the trace contains no steps, as distinct from "Viz.Failed" when no trace
        // could be made.
        dict["Viz.NoSteps"] = new() { ["JA"] = "実行されたステップがありません", ["EN"] = "No steps executed" };
        // {0} is the current step and {1} the total. With 3 and 10 the English is "Step 3 / 10"
        // and the Japanese "ステップ 3 / 10".
        dict["Viz.Step"] = new() { ["JA"] = "ステップ {0} / {1}", ["EN"] = "Step {0} / {1}" };
        dict["Viz.Vars"] = new() { ["JA"] = "変数", ["EN"] = "Variables" };
        // First, Prev and Next carry their arrow glyphs inside the text, so the button content
        // needs no separate icon.
        dict["Viz.First"] = new() { ["JA"] = "⏮ 最初へ", ["EN"] = "⏮ First" };
        dict["Viz.FirstTip"] = new() { ["JA"] = "最初のステップに戻ります", ["EN"] = "Jump back to the first step" };
        dict["Viz.Prev"] = new() { ["JA"] = "◀ 前のステップ", ["EN"] = "◀ Prev step" };
        dict["Viz.Next"] = new() { ["JA"] = "次のステップ ▶", ["EN"] = "Next step ▶" };
        // "Viz.Play" and "Viz.Pause" are two labels for one control. "Viz.PlayTip" describes the
        // one-second step and the press-again-to-stop behaviour in words only.
        dict["Viz.Play"] = new() { ["JA"] = "▶ 自動再生", ["EN"] = "▶ Auto-play" };
        dict["Viz.Pause"] = new() { ["JA"] = "⏸ 一時停止", ["EN"] = "⏸ Pause" };
        dict["Viz.PlayTip"] = new()
        {
            ["JA"] = "1秒ごとに自動で1ステップずつ進めます（もう一度押すと停止）",
            ["EN"] = "Auto-advance one step per second (press again to stop)"
        };
        // The short toolbar label. "Check.Tip" holds its tooltip and "Check.Title" the dialog
        // heading.
        dict["Toolbar.Check"] = new() { ["JA"] = "チェック", ["EN"] = "Check" };
        dict["Check.Tip"] = new()
        {
            ["JA"] = "実行する前に、定番のミスを自動でチェックします（AI不要・オフライン）",
            ["EN"] = "Check common mistakes before running (no AI, offline)"
        };
        dict["Check.Title"] = new() { ["JA"] = "コードをチェック", ["EN"] = "Check the code" };
        // The hint says that clicking an item jumps to its line. "Check.GotoTip" and "Check.Line"
        // hold the per-item texts for that list.
        dict["Check.Hint"] = new()
        {
            ["JA"] = "実行する前に、構文ミスや定番のつまずきを指摘します。指摘をクリックすると、その行へ移動します（AIは使っていません）。",
            ["EN"] = "Spots syntax errors and common pitfalls before you run. Click an item to jump to that line. (No AI used.)"
        };
        // "Check.Analyzing" and "Check.Failed" mirror "Viz.Analyzing" and "Viz.Failed" for the
        // check dialog. They are separate keys, so editing one pair leaves the other alone.
        dict["Check.Analyzing"] = new() { ["JA"] = "チェック中...", ["EN"] = "Checking..." };
        dict["Check.Failed"] = new() { ["JA"] = "チェックできませんでした", ["EN"] = "Could not check" };
        // Two lines split by `\n`: the result with a thumbs-up, then a caveat in parentheses on
        // its own line.
        dict["Check.Clean"] = new()
        {
            ["JA"] = "問題は見つかりませんでした 👍\n（ただし、考え方やロジックの正しさまでは保証しません）",
            ["EN"] = "No problems found 👍\n(This doesn't verify your logic, though.)"
        };
        // {0} is a line number. With 12 this is "12行目" in Japanese and "L12" in English, so the
        // English form is far shorter.
        dict["Check.Line"] = new() { ["JA"] = "{0}行目", ["EN"] = "L{0}" };
        dict["Check.GotoTip"] = new() { ["JA"] = "クリックでその行へ移動", ["EN"] = "Click to jump to this line" };
        // The Japanese toolbar label and "Tutor.Title" are identical, while the English differs
        // ("Ask tutor" against "Ask the tutor"). Both keys are therefore needed.
        dict["Toolbar.Tutor"] = new() { ["JA"] = "先生にきく", ["EN"] = "Ask tutor" };
        dict["Tutor.Tip"] = new()
        {
            ["JA"] = "答えは教えず、考え方のヒントをくれる先生に相談します",
            ["EN"] = "Ask a tutor who gives hints, not answers"
        };
        dict["Tutor.Title"] = new() { ["JA"] = "先生にきく", ["EN"] = "Ask the tutor" };
        dict["Tutor.Hint"] = new()
        {
            ["JA"] = "わからないところを聞いてみましょう。先生は答えそのものではなく、自分で気づくためのヒントをくれます。",
            ["EN"] = "Ask what puzzles you. The tutor gives hints to help you figure it out — not the answer."
        };
        // The welcome message ends with the paid-feature note in parentheses, so this one text
        // both greets and states the plan requirement.
        dict["Tutor.Welcome"] = new()
        {
            ["JA"] = "こんにちは！いま書いているコードについて、わからないことや「どう考えればいい？」を聞いてください。答えは言いませんが、ヒントは出します。（この機能は有料版でご利用いただけます）",
            ["EN"] = "Hi! Ask me anything about the code you're writing. I won't give the answer, but I'll give you hints. (This is a paid feature.)"
        };
        // An example question, introduced by "例：" in Japanese and "e.g." in English.
        dict["Tutor.Placeholder"] = new()
        {
            ["JA"] = "例：このforループがなぜ動かないのか分かりません",
            ["EN"] = "e.g. I don't get why this for-loop doesn't work"
        };
        dict["Tutor.Send"] = new() { ["JA"] = "送信", ["EN"] = "Send" };
        // It uses the single ellipsis character "…", not three dots.
        dict["Tutor.Thinking"] = new() { ["JA"] = "考え中…", ["EN"] = "Thinking…" };
        // A friendly lead-in. It takes no placeholder, so any error text has to be shown
        // separately.
        dict["Tutor.ErrorIntro"] = new()
        {
            ["JA"] = "エラーが出たんですね。一緒に見てみましょう。",
            ["EN"] = "You hit an error — let's look at it together."
        };
        // It names the settings button by its label, matching "Toolbar.Settings" in each language
        // ("API設定" / "API settings"). The closing parenthesis notes that error explanations work
        // without a key.
        dict["Tutor.NeedKey"] = new()
        {
            ["JA"] = "対話形式のヒントには AI の設定が必要です。ツールバー右上の「API設定」で Claude / ChatGPT / Gemini のいずれかのキーを登録してください。（エラーの解説はキーなしでも使えます）",
            ["EN"] = "Conversational hints need an AI key. Set one (Claude / ChatGPT / Gemini) via \"API settings\" at the top right of the toolbar. (Error explanations work without a key.)"
        };
        // Used when no reply text comes back, as distinct from "Tutor.Failed" for a failed
        // request.
        dict["Tutor.NoReply"] = new()
        {
            ["JA"] = "うまく返事を作れませんでした。質問を少し変えて、もう一度試してみてください。",
            ["EN"] = "I couldn't form a reply. Try rephrasing your question."
        };
        dict["Tutor.Failed"] = new()
        {
            ["JA"] = "通信に失敗しました。少し時間をおいて、もう一度試してください。",
            ["EN"] = "The request failed. Please wait a moment and try again."
        };
        // The Japanese promises an explanation in plain Japanese, while the English says plain
        // language. The two texts are not word-for-word translations.
        dict["Tutor.ExplainTip"] = new()
        {
            ["JA"] = "出たエラーをやさしい日本語で解説します（キーなしでも使えます）",
            ["EN"] = "Explain the error in plain language (works without a key)"
        };
        // States both requirements, a paid license and an own key, naming the three providers in
        // the same order as "Ai.NoKey" and "Tutor.NeedKey".
        dict["Ai.BadgeTip"] = new()
        {
            ["JA"] = "AI を使う機能です。有料版と、ご自身の API キー（Claude / ChatGPT / Gemini）の両方が必要です。",
            ["EN"] = "Uses AI. Needs a paid license and your own API key (Claude / ChatGPT / Gemini)."
        };
        // The section heading. Its quoted form also appears inside "Ai.NeedKeyIntro" in the
        // Japanese text.
        dict["Ai.SectionTitle"] = new()
        {
            ["JA"] = "AIにコードを書かせる",
            ["EN"] = "Let AI write the code"
        };
        // The tooltip of the collapsible section repeats the two-tier rule: a simple starting
        // point for free, AI generation with a license and a key.
        dict["Ai.SectionTip"] = new()
        {
            ["JA"] = "クリックで開閉。無料版では簡単なひな形を作ります。AI での生成には有料版と API キーが必要です。",
            ["EN"] = "Click to open/close. The free version writes a simple starting point. AI generation needs a paid license and an API key."
        };
        // Window chrome
        dict["Win.Minimize"] = new() { ["JA"] = "最小化", ["EN"] = "Minimize" };
        // The window buttons have their own keys, separate from the many dialog "Close" entries,
        // so each text can change alone.
        dict["Win.Maximize"] = new() { ["JA"] = "最大化", ["EN"] = "Maximize" };
        dict["Win.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };

        // Tooltips on toolbar buttons
        dict["Tip.Visualize"] = new()
        {
            ["JA"] = "1行ずつ実行して変数の変化を見る",
            ["EN"] = "Step through the code and watch variables change"
        };
        // The tooltip of the "Toolbar.Functions" button. It pairs with the "Func.*" picker texts
        // further down.
        dict["Tip.Functions"] = new()
        {
            ["JA"] = "カーソル位置に関数・構文を挿入",
            ["EN"] = "Insert functions and snippets at the cursor"
        };
        // Sequences, schedules, and run history
        dict["Tip.Sequence"] = new()
        {
            ["JA"] = "スクリプトを束ねた「ジョブ」を作り、▶ 今すぐ実行 または 無人スケジュールで自動実行。結果は 📊 実行履歴で確認できます（業務向け）",
            ["EN"] = "Bundle scripts into a \"job\", run it now or on an unattended schedule, and review results in 📊 Run history (business)"
        };
        // The list of frequencies mirrors the "Sched.*" frequency labels. It is plain text and is
        // not built from them.
        dict["Tip.Schedule"] = new()
        {
            ["JA"] = "ジョブやスクリプトを毎日・平日・毎週・フォルダ監視などで無人実行（業務向け）",
            ["EN"] = "Run jobs and scripts unattended — daily, weekdays, weekly, folder watch and more (business)"
        };
        // The parenthesis lists what the history shows. "JobLog.*" holds the dialog's own labels.
        dict["Tip.RunHistory"] = new()
        {
            ["JA"] = "手動・無人の実行結果をまとめて確認（成功率・所要時間・ステップ別・CSV 出力）",
            ["EN"] = "Review manual and unattended runs together — success rate, duration, per-step results, CSV export"
        };
        // The lesson count is literal text in both languages and is not filled from any count.
        dict["Tip.Learn"] = new()
        {
            ["JA"] = "学習センター — 78レッスンで Python をゼロから学べます",
            ["EN"] = "Learning Center — learn Python from zero with 78 lessons"
        };
        // The same wording as "Help.SampleGroup", kept under a separate tooltip key.
        dict["Tip.Samples"] = new() { ["JA"] = "すぐ使えるサンプル集", ["EN"] = "Ready-to-use samples" };

        // The arrow sequence of steps matches the five tutorial steps under "Tut.*" and the text
        // of "Welcome.Step3".
        dict["Tip.Tutorial"] = new()
        {
            ["JA"] = "実行 → ジョブ → 無人スケジュール → 実行履歴 の流れを、実画面で順に体験できます",
            ["EN"] = "Walk the whole flow on the real screens: run → jobs → unattended schedule → run history"
        };
        // Status-bar wording for the font control
        dict["Status.FontLabel"] = new() { ["JA"] = "文字", ["EN"] = "Text" };
        // The minus and plus tooltips form a pair for the font control labelled by
        // "Status.FontLabel".
        dict["Tip.MenuFontMinus"] = new() { ["JA"] = "メニューの文字を小さく", ["EN"] = "Smaller menu text" };
        dict["Tip.MenuFontPlus"] = new() { ["JA"] = "メニューの文字を大きく", ["EN"] = "Larger menu text" };
        // Names the HH:mm 24-hour form that "Sched.BadTime" asks for when input is rejected.
        dict["Sched.TimeTip"] = new() { ["JA"] = "HH:mm（24時間表記）", ["EN"] = "HH:mm (24-hour)" };
        // Says in words that zero means no limit, which is the same rule stated in
        // "Orch.MaxRuntimeTip".
        dict["Sched.MaxTip"] = new() { ["JA"] = "0 = 無制限", ["EN"] = "0 = unlimited" };

        // Toolbar group headers
        dict["Toolbar.GrpRun"] = new() { ["JA"] = "実行・確認", ["EN"] = "Run & Check" };
        // The six group headers are short nouns in both languages. "Toolbar.GrpRun" and
        // "Toolbar.GrpView" use "&" in English where Japanese uses "・".
        dict["Toolbar.GrpEdit"] = new() { ["JA"] = "編集", ["EN"] = "Edit" };
        dict["Toolbar.GrpCode"] = new() { ["JA"] = "コード", ["EN"] = "Code" };
        dict["Toolbar.GrpAuto"] = new() { ["JA"] = "自動化", ["EN"] = "Automate" };
        dict["Toolbar.GrpLearn"] = new() { ["JA"] = "学習", ["EN"] = "Learn" };
        dict["Toolbar.GrpView"] = new() { ["JA"] = "表示・設定", ["EN"] = "View & Settings" };
        // Edit menu items
        dict["Edit.Undo"] = new() { ["JA"] = "元に戻す", ["EN"] = "Undo" };
        // The edit menu items hold plain labels only. No shortcut keys are part of the text.
        dict["Edit.Redo"] = new() { ["JA"] = "やり直し", ["EN"] = "Redo" };
        dict["Edit.Cut"] = new() { ["JA"] = "切り取り", ["EN"] = "Cut" };
        dict["Edit.Copy"] = new() { ["JA"] = "コピー", ["EN"] = "Copy" };
        dict["Edit.Paste"] = new() { ["JA"] = "貼り付け", ["EN"] = "Paste" };
        dict["Edit.SelectAll"] = new() { ["JA"] = "すべて選択", ["EN"] = "Select All" };
        // "Toggle Comment" is the only edit item that names an action on code rather than on the
        // clipboard or the selection.
        dict["Edit.Comment"] = new() { ["JA"] = "コメント切替", ["EN"] = "Toggle Comment" };
        dict["Toolbar.Samples"] = new() { ["JA"] = "サンプル集", ["EN"] = "Samples" };
        // "Toolbar.Timeout" and "Toolbar.Seconds" are label and unit around a number field, so the
        // unit text stays separate from the value.
        dict["Toolbar.Timeout"] = new() { ["JA"] = "タイムアウト", ["EN"] = "Timeout" };
        dict["Toolbar.Seconds"] = new() { ["JA"] = "秒", ["EN"] = "sec" };
        dict["Toolbar.License"] = new() { ["JA"] = "ライセンス", ["EN"] = "License" };
        dict["Toolbar.About"] = new() { ["JA"] = "情報", ["EN"] = "About" };
        dict["Toolbar.Help"] = new() { ["JA"] = "ヘルプ", ["EN"] = "Help" };
        dict["Toolbar.Learn"] = new() { ["JA"] = "学習センター", ["EN"] = "Learning Center" };
        dict["Toolbar.Sequence"] = new() { ["JA"] = "ジョブ", ["EN"] = "Jobs" };
        dict["Toolbar.RunHistory"] = new() { ["JA"] = "実行履歴", ["EN"] = "Run history" };
        // The visible label of the settings button, whose text is quoted verbatim in
        // "Tutor.NeedKey".
        dict["Toolbar.Settings"] = new() { ["JA"] = "API設定", ["EN"] = "API settings" };
        // Under this key sits the long two-line tooltip, while the short button label is
        // "Toolbar.AssetsBtn". That is the reverse of "Toolbar.Settings" and
        // "Toolbar.SettingsTip", where the plain key is the label.
        dict["Toolbar.Assets"] = new()
        {
            ["JA"] = "アセット＝スクリプトで使う共通設定や秘密情報（APIキー・パスワード・メールサーバー等）の保管庫です。\nコードに直接書かずにここへ保存しておくと、どのスクリプトからも安全に参照できます（秘密値は暗号化保存）。",
            ["EN"] = "Assets = a vault for shared settings and secrets your scripts use (API keys, passwords, mail servers).\nStore them here instead of hardcoding — any script can read them safely (secrets are encrypted)."
        };
        dict["Toolbar.AssetsBtn"] = new() { ["JA"] = "アセット", ["EN"] = "Assets" };
        // The "Buy" label that several plan and gate messages quote by name.
        dict["Toolbar.Buy"] = new() { ["JA"] = "購入", ["EN"] = "Buy" };
        // "Help.SecSamples" and "Help.Samples" hold the same text under two keys.
        // "Help.SampleGroup" and "Help.SampleBody" form the heading and body of the sample
        // section.
        dict["Help.SecBasic"] = new() { ["JA"] = "基礎", ["EN"] = "Fundamentals" };
        dict["Help.SecSamples"] = new() { ["JA"] = "サンプル", ["EN"] = "Samples" };
        dict["Help.Samples"] = new() { ["JA"] = "サンプル", ["EN"] = "Samples" };
        dict["Help.SampleGroup"] = new() { ["JA"] = "すぐ使えるサンプル", ["EN"] = "Ready-to-use samples" };
        dict["Help.SampleBody"] = new()
        {
            ["JA"] = "挿入してそのまま実行できます。自分の用途に合わせて書き換えてください。",
            ["EN"] = "Insert and run as-is, then tweak it for your needs."
        };

        // Usage guide
        dict["Usage.Title"] = new() { ["JA"] = "ヘルプ", ["EN"] = "Help" };
        // "Usage.Title" and "Toolbar.Help" have the same text under different keys.
        dict["Usage.Can"] = new() { ["JA"] = "できること", ["EN"] = "What you can do" };
        dict["Usage.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };

        // Orchestration messages
        dict["Seq.StepHeader"] = new()
        {
            ["JA"] = "── ステップ {0}/{1}: {2} ──",
            ["EN"] = "── Step {0}/{1}: {2} ──"
        };
        // "Seq.StepHeader" just above takes the step number, the step count and the step name.
        // With 2, 5 and "export" it reads "── Step 2/5: export ──". The running message below
        // takes only the job name.
        dict["Job.Running"] = new() { ["JA"] = "ジョブ「{0}」を実行中…", ["EN"] = "Running job \"{0}\"…" };
        // {0} is the job name and {1} its step count. With "Daily" and 3 the English is "━━ Job
        // \"Daily\" (3 steps) ━━". The heavy rule marks a job header, while the lighter one in
        // "Seq.StepHeader" marks a step.
        dict["Job.Header"] = new()
        {
            ["JA"] = "━━ ジョブ「{0}」（{1} ステップ）━━",
            ["EN"] = "━━ Job \"{0}\" ({1} steps) ━━"
        };
        // {0} is the missing step's name. The warning sign leads both texts, and the sentence ends
        // by saying the step is skipped.
        dict["Job.MissingStep"] = new()
        {
            ["JA"] = "⚠ ステップ「{0}」が見つかりません（削除/改名済み）。スキップします。",
            ["EN"] = "⚠ Step \"{0}\" not found (deleted/renamed). Skipping."
        };
        // Done, Stopped, Timeout and Failed share the pattern {0}/{1}: successful steps out of all
        // steps. With 2 and 5 the English reads "Job finished (2/5 succeeded)".
        dict["Job.Done"] = new() { ["JA"] = "ジョブ完了（成功 {0}/{1}）", ["EN"] = "Job finished ({0}/{1} succeeded)" };
        dict["Job.Stopped"] = new()
        {
            ["JA"] = "ジョブを中断しました（成功 {0}/{1}）",
            ["EN"] = "Job stopped ({0}/{1} succeeded)"
        };
        // The same two arguments as "Job.Done". Only the lead wording changes for a time-out.
        dict["Job.Timeout"] = new()
        {
            ["JA"] = "ジョブが時間切れになりました（成功 {0}/{1}）",
            ["EN"] = "Job timed out ({0}/{1} succeeded)"
        };
        // Also {0} successes out of {1}. The Japanese places the count in full-width parentheses
        // like the other three outcomes.
        dict["Job.Failed"] = new()
        {
            ["JA"] = "エラーでジョブを停止しました（成功 {0}/{1}）",
            ["EN"] = "Job stopped on an error ({0}/{1} succeeded)"
        };
        // Shown for a job with zero steps, separate from "Job.NeedSteps", which is the save-time
        // check.
        dict["Job.NoSteps"] = new() { ["JA"] = "ジョブにステップがありません", ["EN"] = "This job has no steps" };
        // {0} receives the start-up error detail. "Run.StartFailedHint" holds a follow-up hint
        // with no placeholder.
        dict["Run.StartFailed"] = new()
        {
            ["JA"] = "Python の起動に失敗しました: {0}",
            ["EN"] = "Failed to start Python: {0}"
        };
        dict["Run.StartFailedHint"] = new()
        {
            ["JA"] = "Python がインストールされているか、同梱ランタイムが配置されているか確認してください。",
            ["EN"] = "Check that Python is installed, or that the bundled runtime is in place."
        };
        // {0} is the read error detail for a sample.
        dict["Preset.ReadFailed"] = new()
        {
            ["JA"] = "サンプルの読み込みに失敗しました: {0}",
            ["EN"] = "Could not load the sample: {0}"
        };
        dict["Job.Title"] = new() { ["JA"] = "ジョブ（連続実行グループ）", ["EN"] = "Jobs (sequence groups)" };
        // This hint repeats the run-now, schedule and run-history flow in prose, naming the button
        // texts "▶" and "📊 Run history".
        dict["Job.Hint"] = new()
        {
            ["JA"] = "複数のスクリプトを上から順に実行する「ジョブ」を作ります。作ったジョブは ▶ 今すぐ実行、または下の「スケジュール登録」で無人の定期実行にできます。結果は「📊 実行履歴」に手動・無人まとめて記録されます。",
            ["EN"] = "Build a \"job\" that runs several scripts in order. Run it now with ▶, or set an unattended schedule below. Results from both manual and unattended runs are recorded in \"📊 Run history\"."
        };
        dict["Job.ListHeader"] = new() { ["JA"] = "ジョブ一覧", ["EN"] = "Jobs" };
        dict["Job.New"] = new() { ["JA"] = "＋ 新規ジョブ", ["EN"] = "+ New job" };
        dict["Job.NameLabel"] = new() { ["JA"] = "ジョブ名", ["EN"] = "Job name" };
        // The label states that steps run top to bottom, matching "Job.Hint".
        dict["Job.StepsLabel"] = new() { ["JA"] = "ステップ（上から順に実行）", ["EN"] = "Steps (run top to bottom)" };
        // Japanese writes the keys as "Alt+↑/↓" and English as "Alt+Up/Down". The same pair
        // appears in "Job.UpTip" and "Job.DownTip".
        dict["Job.StepsTip"] = new()
        {
            ["JA"] = "ドラッグで並べ替えできます（Alt+↑/↓ でも可）。右クリックで操作、Delete で外します。",
            ["EN"] = "Drag to reorder (or Alt+Up/Down). Right-click for actions, Delete to remove."
        };
        dict["Job.Available"] = new() { ["JA"] = "追加できるスクリプト", ["EN"] = "Available scripts" };
        // Two lines split by `\n`. The second explains that a removed step comes back to this
        // list.
        dict["Job.AllAdded"] = new()
        {
            ["JA"] = "保存済みのスクリプトはすべてステップに入っています。\nステップから外すと、ここに戻ります。",
            ["EN"] = "All saved scripts are already in the steps.\nRemove one from the steps and it comes back here."
        };
        dict["Job.Add"] = new() { ["JA"] = "◀ 追加", ["EN"] = "◀ Add" };
        // English uses typographic quotes “ ” and Japanese uses 「」 around the button labels "+ New
        // job" and "◀ Add".
        dict["Job.EmptyEditor"] = new()
        {
            ["JA"] = "「＋ 新規ジョブ」で作成 → 名前を付けて、右のスクリプトを「◀ 追加」で束ねます。",
            ["EN"] = "Create with “+ New job”, name it, then bundle scripts from the right with “◀ Add”."
        };
        // Three lines with explicit `\n` breaks in both languages, so the text wraps the same way
        // regardless of control width.
        dict["Job.NoScripts"] = new()
        {
            ["JA"] = "まだ保存したスクリプトがありません。\n先にエディタでコードを書き「保存」してから、\nここに追加してください。",
            ["EN"] = "No saved scripts yet.\nWrite code in the editor and press Save first,\nthen add them here."
        };
        // A short add-on hint with no placeholder.
        dict["Job.AddHint"] = new()
        {
            ["JA"] = "ダブルクリックでも追加できます",
            ["EN"] = "Double-click to add, too"
        };
        dict["Job.Remove"] = new() { ["JA"] = "ステップを外す", ["EN"] = "Remove step" };
        // The arrow points right in "Job.RemoveArrow" and left in "Job.Add", matching the
        // direction the script moves between the two lists.
        dict["Job.RemoveArrow"] = new() { ["JA"] = "戻す ▶", ["EN"] = "Remove ▶" };
        // The add and remove tooltips describe the move: added scripts go to the end of the steps,
        // and removed ones go back to the right-hand list.
        dict["Job.AddTip"] = new()
        {
            ["JA"] = "選んだスクリプトをステップの最後に入れます。",
            ["EN"] = "Add the selected script to the end of the steps."
        };
        dict["Job.RemoveTip"] = new()
        {
            ["JA"] = "選んだステップを外して、右の一覧に戻します。",
            ["EN"] = "Remove the selected step and put it back in the list."
        };
        dict["Job.Up"] = new() { ["JA"] = "上へ", ["EN"] = "Up" };
        dict["Job.Down"] = new() { ["JA"] = "下へ", ["EN"] = "Down" };
        // Mentions both the Alt+arrow shortcut and dragging, as "Job.StepsTip" does.
        dict["Job.UpTip"] = new()
        {
            ["JA"] = "選んだステップを1つ上へ（Alt+↑ / ドラッグでも動かせます）",
            ["EN"] = "Move the selected step up (Alt+Up, or drag)"
        };
        dict["Job.DownTip"] = new()
        {
            ["JA"] = "選んだステップを1つ下へ（Alt+↓ / ドラッグでも動かせます）",
            ["EN"] = "Move the selected step down (Alt+Down, or drag)"
        };
        // The English says "first error" while the Japanese just says on error.
        dict["Job.StopOnError"] = new() { ["JA"] = "エラーが出たら止める", ["EN"] = "Stop on first error" };
        dict["Job.Retry"] = new() { ["JA"] = "リトライ", ["EN"] = "Retry" };
        // The tooltip says zero turns retries off and names transient network or file-lock errors
        // as the use case.
        dict["Job.RetryTip"] = new()
        {
            ["JA"] = "ステップが失敗したとき自動で再実行する回数（0=なし）。一時的なネットワーク断・ファイルロックに有効。",
            ["EN"] = "Automatic re-run count when a step fails (0 = off). Useful for transient network / file-lock errors."
        };
        dict["Job.RetryWait"] = new() { ["JA"] = "間隔(秒)", ["EN"] = "Interval(s)" };
        // The placeholders are not in order: {0} is the attempt number, {1} the attempt limit and
        // {2} the wait in seconds, and {2} comes first in the text. With 1, 3 and 5 the English
        // reads "[retry] Step failed. Retrying in 5s (attempt 1 of 3)".
        dict["Job.Retrying"] = new()
        {
            ["JA"] = "[リトライ] 失敗しました。{2}秒後に再実行します（{0}/{1}回目）",
            ["EN"] = "[retry] Step failed. Retrying in {2}s (attempt {0} of {1})"
        };
        dict["Job.Save"] = new() { ["JA"] = "保存", ["EN"] = "Save" };
        dict["Job.Delete"] = new() { ["JA"] = "削除", ["EN"] = "Delete" };
        // "Job.RunNow", "Job.Schedule" and "Job.Log" carry their emoji inside the text, and
        // "Job.Log" matches "Orch.Analyze" word for word.
        dict["Job.RunNow"] = new() { ["JA"] = "▶ 今すぐ実行", ["EN"] = "▶ Run now" };
        dict["Job.Schedule"] = new() { ["JA"] = "⏰ スケジュール", ["EN"] = "⏰ Schedule" };
        dict["Job.Log"] = new() { ["JA"] = "📊 実行履歴", ["EN"] = "📊 Run history" };
        dict["Job.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };
        // The empty-list text quotes the new-job button with typographic quotes in English, like
        // "Job.EmptyEditor".
        dict["Job.EmptyList"] = new()
        {
            ["JA"] = "ジョブがありません。「＋ 新規ジョブ」で作成してください。",
            ["EN"] = "No jobs yet. Create one with “+ New job”."
        };
        // The name check and the step check are separate keys, so each validation failure shows
        // its own sentence.
        dict["Job.NoName"] = new() { ["JA"] = "ジョブ名を入力してください", ["EN"] = "Enter a job name" };
        dict["Job.NeedSteps"] = new()
        {
            ["JA"] = "ステップを1つ以上追加してください",
            ["EN"] = "Add at least one step"
        };
        dict["Job.Saved"] = new() { ["JA"] = "ジョブを保存しました", ["EN"] = "Job saved" };
        // "Job.DeleteConfirm" is the plain question, and the next key adds a second line for a job
        // that has schedules.
        dict["Job.DeleteConfirm"] = new() { ["JA"] = "このジョブを削除しますか？", ["EN"] = "Delete this job?" };
        // {0} is the number of registered schedules. With 2 the English second line reads "Its 2
        // registered unattended schedule(s) and run history will also be deleted.", with "(s)"
        // covering both one and many.
        dict["Job.DeleteConfirmWithSchedules"] = new()
        {
            ["JA"] = "このジョブを削除しますか？\n登録済みの無人スケジュール {0} 件と実行履歴も一緒に削除されます。",
            ["EN"] = "Delete this job?\nIts {0} registered unattended schedule(s) and run history will also be deleted."
        };
        // {0} is the error detail. `\n` places it on its own line after the colon.
        dict["Job.ScheduleDeleteFailed"] = new()
        {
            ["JA"] = "無人スケジュールの削除に失敗したため、ジョブの削除を中止しました:\n{0}",
            ["EN"] = "Job deletion was aborted because its unattended schedule(s) could not be removed:\n{0}"
        };
        dict["Job.Scheduled"] = new()
        {
            ["JA"] = "ジョブを無人スケジュールに登録しました",
            ["EN"] = "Job scheduled for unattended runs"
        };
        // Shown when no schedule exists. The em dash separates the state from the suggestion.
        dict["Job.SchedNone"] = new()
        {
            ["JA"] = "無人スケジュール: 未登録 — 「スケジュール登録」で毎日・毎週・フォルダ監視などの自動実行を設定できます",
            ["EN"] = "Unattended schedule: not set — use \"Schedule\" to run this job automatically (daily, weekly, folder watch, …)"
        };
        // {0} receives a schedule description. The frequency texts "Orch.FreqEveryNMin" and
        // "Orch.FreqMonthly" are in the same lowercase English style.
        dict["Job.SchedActive"] = new()
        {
            ["JA"] = "無人スケジュール: {0}",
            ["EN"] = "Unattended schedule: {0}"
        };
        dict["Job.SchedManage"] = new() { ["JA"] = "スケジュールを管理", ["EN"] = "Manage schedule" };
        // States that a schedule runs the code as it was when registered. "Orch.RefreshCode" and
        // "Orch.Updated" carry the re-snapshot wording.
        dict["Job.SnapshotNote"] = new()
        {
            ["JA"] = "※ 実行されるのは登録時点のコードのスナップショットです。スクリプトを編集したら、スケジュールを削除して登録し直してください。",
            ["EN"] = "Note: the schedule runs a snapshot of the code taken now. If you edit a script, delete and re-create the schedule."
        };
        // {0} is the count of missing steps and {1} the count left. With 1 and 2 the English reads
        // "1 step(s) could not be found (deleted or renamed). Register with the remaining 2
        // step(s)?".
        dict["Job.MissingOnSchedule"] = new()
        {
            ["JA"] = "見つからないステップが {0} 件あります（削除または名前変更された可能性）。残り {1} 件だけで登録しますか？",
            ["EN"] = "{0} step(s) could not be found (deleted or renamed). Register with the remaining {1} step(s)?"
        };
        // {0} is the existing schedule count. The question form asks whether to add another.
        dict["Job.AlreadyScheduled"] = new()
        {
            ["JA"] = "このジョブには既に {0} 件のスケジュール登録があります。さらに追加登録しますか？",
            ["EN"] = "This job already has {0} registered schedule(s). Add another?"
        };
        // A plain retry-later message with no placeholder.
        dict["Job.Busy"] = new()
        {
            ["JA"] = "別の実行が進行中です。完了後にもう一度お試しください。",
            ["EN"] = "Another run is in progress. Please try again after it finishes."
        };
        // The asset names are left untranslated in both languages because they are names, not
        // prose. They match the names listed in "Sched.NotifyTip".
        dict["Sched.NoNotifyTarget"] = new()
        {
            ["JA"] = "通知先が未設定です。アセットに SLACK_WEBHOOK（Slack）または MAIL_HOST 等（メール）を登録するまで、通知は送信されません。",
            ["EN"] = "No notification target is set. Notifications will not be sent until you register SLACK_WEBHOOK (Slack) or MAIL_HOST etc. (email) in Assets."
        };
        dict["Job.SchedRegister"] = new() { ["JA"] = "スケジュールを登録", ["EN"] = "Set a schedule" };
        // English uses typographic quotes around the button label, and Japanese uses 「」.
        dict["Job.SaveFirst"] = new()
        {
            ["JA"] = "先に「＋ 新規ジョブ」でジョブを作成してください",
            ["EN"] = "Create a job first with “+ New job”"
        };

        // Run-history dialog
        dict["JobLog.Title"] = new()
        {
            ["JA"] = "実行履歴 — 手動・無人どちらの実行もここに記録されます",
            ["EN"] = "Run history — manual and unattended runs are both recorded here"
        };
        // "JobLog.NoRuns" and "JobLog.NoJobs" are two different empty-state texts. The second is
        // longer and tells how to produce the first record.
        dict["JobLog.NoRuns"] = new()
        {
            ["JA"] = "まだ実行履歴がありません（実行・スケジュール後に記録されます）",
            ["EN"] = "No runs yet (recorded after you run or schedule)"
        };
        dict["JobLog.NoJobs"] = new()
        {
            ["JA"] = "まだ実行履歴がありません。「ジョブ」を作って ▶ 今すぐ実行するか、「スケジュール実行」に登録すると、ここに成功率・所要時間が記録されます。",
            ["EN"] = "No run history yet. Create a job and run it with ▶, or register a schedule — success rate and duration will be recorded here."
        };
        // The summary labels for rate, count, average time, last run and consecutive failures are
        // short nouns, kept short for tight headers.
        dict["JobLog.SuccessRate"] = new() { ["JA"] = "成功率", ["EN"] = "Success rate" };
        dict["JobLog.Runs"] = new() { ["JA"] = "実行回数", ["EN"] = "Runs" };
        dict["JobLog.AvgDur"] = new() { ["JA"] = "平均所要", ["EN"] = "Avg time" };
        dict["JobLog.LastRun"] = new() { ["JA"] = "最終実行", ["EN"] = "Last run" };
        dict["JobLog.ConsecFail"] = new() { ["JA"] = "連続失敗", ["EN"] = "Consec. fails" };
        dict["JobLog.ColWhen"] = new() { ["JA"] = "日時", ["EN"] = "When" };
        dict["JobLog.ColTrigger"] = new() { ["JA"] = "種別", ["EN"] = "Trigger" };
        dict["JobLog.ColResult"] = new() { ["JA"] = "結果", ["EN"] = "Result" };
        // The English column header uses "OK/Total" for the same successes-out-of-all ratio the
        // job outcome messages print.
        dict["JobLog.ColSteps"] = new() { ["JA"] = "成功/全", ["EN"] = "OK/Total" };
        // Both languages put the unit in the header, milliseconds, so the column values carry no
        // unit of their own.
        dict["JobLog.ColDur"] = new() { ["JA"] = "所要(ms)", ["EN"] = "Time(ms)" };
        dict["JobLog.Target"] = new() { ["JA"] = "対象", ["EN"] = "Target" };
        // Labels the "all" choice in the target filter. "JobLog.SelectTargetToClear" refers to it
        // as "All" and "すべて".
        dict["JobLog.AllTargets"] = new()
        {
            ["JA"] = "すべて（全ジョブ・全スクリプト）",
            ["EN"] = "All (every job and script)"
        };
        // The column header covers both kinds of target with a slash.
        dict["JobLog.ColJob"] = new() { ["JA"] = "ジョブ / スクリプト", ["EN"] = "Job / script" };
        dict["JobLog.OpenLog"] = new()
        {
            ["JA"] = "この回の実行ログを開く",
            ["EN"] = "Open the log for this run"
        };
        dict["JobLog.CopyRows"] = new() { ["JA"] = "選択した行をコピー", ["EN"] = "Copy selected rows" };
        // Explains why a run has no log file, separating scheduled runs, which write logs, from
        // manual runs, which show output in the pane.
        dict["JobLog.NoLogFile"] = new()
        {
            ["JA"] = "この実行のログファイルはありません。実行ログはスケジュール実行のときに記録されます（手動実行の結果は、その場の「出力」に表示されます）。",
            ["EN"] = "There is no log file for this run. Logs are written for scheduled runs; manual runs show their output in the Output pane instead."
        };
        // Japanese quotes the filter as 「対象」 and its default as 「すべて」, and English uses "Target"
        // and "All", matching "JobLog.Target" and the start of "JobLog.AllTargets".
        dict["JobLog.SelectTargetToClear"] = new()
        {
            ["JA"] = "消去するジョブ／スクリプトを「対象」から選んでください（「すべて」のままでは消去できません）。",
            ["EN"] = "Choose a job or script in \"Target\" first — clearing is not available while \"All\" is selected."
        };
        // "JobLog.Copy" and "JobLog.CopyRows" share the English text exactly while the Japanese
        // differs slightly, so they are two keys and not one.
        dict["JobLog.Copy"] = new() { ["JA"] = "選択行をコピー", ["EN"] = "Copy selected rows" };
        dict["JobLog.Export"] = new() { ["JA"] = "CSV に出力", ["EN"] = "Export CSV" };
        dict["JobLog.Clear"] = new() { ["JA"] = "履歴を消去", ["EN"] = "Clear history" };
        dict["JobLog.Exported"] = new() { ["JA"] = "CSV を出力しました", ["EN"] = "Exported CSV" };
        dict["JobLog.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };
        // "JobLog.TrigManual" and "JobLog.TrigScheduled" are the two trigger labels for the
        // "JobLog.ColTrigger" column.
        dict["JobLog.TrigManual"] = new() { ["JA"] = "手動", ["EN"] = "Manual" };
        dict["JobLog.TrigScheduled"] = new() { ["JA"] = "スケジュール", ["EN"] = "Scheduled" };
        // "JobLog.RComplete" through "JobLog.RTimeout" are five result labels for the
        // "JobLog.ColResult" column. Only the full-success label carries a check mark.
        dict["JobLog.RComplete"] = new() { ["JA"] = "完了 ✓", ["EN"] = "Completed ✓" };
        dict["JobLog.RPartial"] = new() { ["JA"] = "完了（一部失敗）", ["EN"] = "Completed (some failed)" };
        dict["JobLog.RStopped"] = new() { ["JA"] = "エラー停止", ["EN"] = "Stopped on error" };
        dict["JobLog.RCanceled"] = new() { ["JA"] = "中断", ["EN"] = "Canceled" };
        dict["JobLog.RTimeout"] = new() { ["JA"] = "時間切れ", ["EN"] = "Timed out" };

        // Quick-start tutorial
        dict["Toolbar.Tutorial"] = new() { ["JA"] = "🚀 クイックスタート", ["EN"] = "🚀 Quick start" };

        // The title reuses the rocket and the "Quick start" wording of "Toolbar.Tutorial",
        // followed by an em dash.
        dict["Tut.Title"] = new()
        {
            ["JA"] = "🚀 クイックスタート — 一通り体験",
            ["EN"] = "🚀 Quick start — try it all"
        };
        dict["Tut.Intro"] = new()
        {
            ["JA"] = "エディタ → ジョブ → 無人スケジュール → ログ の流れを、実際の画面を開きながら順に体験します。",
            ["EN"] = "Walk through the real screens in order: editor → jobs → unattended schedule → logs."
        };
        // The five step titles start with "1." to "5." in both languages. "Tut.SeedFirst" quotes
        // the second title verbatim.
        dict["Tut.S1Title"] = new()
        {
            ["JA"] = "1. サンプルをエディタに挿入",
            ["EN"] = "1. Insert a sample into the editor"
        };
        // Step 1 only inserts code, and the text asks the user to press Run themselves.
        dict["Tut.S1Desc"] = new()
        {
            ["JA"] = "用意したコードをエディタに入れます。挿入されたら ▶ 実行（F5）で動かして、下の出力を確認しましょう。",
            ["EN"] = "Puts ready code into the editor. Then press ▶ Run (F5) yourself and check the output below."
        };
        dict["Tut.S1Btn"] = new() { ["JA"] = "▸ エディタに挿入", ["EN"] = "▸ Insert into editor" };
        // Confirms the insert and repeats the Run (F5) hint.
        dict["Tut.Inserted"] = new()
        {
            ["JA"] = "サンプルを挿入しました — ▶ 実行（F5）で動かしてみましょう",
            ["EN"] = "Sample inserted — press ▶ Run (F5) to try it"
        };
        dict["Tut.S2Title"] = new() { ["JA"] = "2. デモデータを作成", ["EN"] = "2. Create demo data" };
        // The count of three demo scripts is literal here and repeated in "Tut.Seeded" and
        // "Msg.DemoLimit", so a change in the count needs all three texts edited.
        dict["Tut.S2Desc"] = new()
        {
            ["JA"] = "左のスクリプト一覧にデモ用のフォルダ（スクリプト3本）と、それを束ねたジョブを作成します。不要になったら右クリックで削除できます。",
            ["EN"] = "Adds a demo folder (3 scripts) to the sidebar plus a job that bundles them. Delete them any time via right-click."
        };
        dict["Tut.S2Btn"] = new() { ["JA"] = "📦 デモデータを作成", ["EN"] = "📦 Create demo data" };
        dict["Tut.S3Title"] = new()
        {
            ["JA"] = "3. ジョブを開いて試す",
            ["EN"] = "3. Open the job & try it"
        };
        // Steps 3 and 4 both end with the paid-feature note in parentheses.
        dict["Tut.S3Desc"] = new()
        {
            ["JA"] = "手順2で作った「デモジョブ」をジョブ画面で開きます。今すぐ実行（連続実行）やスケジュール登録を試せます。（有料機能・トライアル中は体験できます）",
            ["EN"] = "Opens the demo job from step 2 in the Jobs screen. Try run-now (sequence) and scheduling. (Paid feature — available during your trial)"
        };
        dict["Tut.S3Btn"] = new() { ["JA"] = "🗂 ジョブを開く", ["EN"] = "🗂 Open Jobs" };
        dict["Tut.S4Title"] = new()
        {
            ["JA"] = "4. 無人スケジュールをテスト",
            ["EN"] = "4. Test unattended scheduling"
        };
        // Step 4 says it registers a daily schedule and also runs the job once now.
        dict["Tut.S4Desc"] = new()
        {
            ["JA"] = "「デモジョブ」を毎日実行のスケジュールに登録し、その場で1回実行してログを残します（待ち時間なし）。（有料機能・トライアル中は体験できます）",
            ["EN"] = "Registers the demo job on a daily schedule and kicks it once now, leaving a log — no waiting. (Paid feature — available during your trial)"
        };
        dict["Tut.S4Btn"] = new() { ["JA"] = "⏰ テスト実行", ["EN"] = "⏰ Test run" };
        dict["Tut.S5Title"] = new()
        {
            ["JA"] = "5. 実行履歴で結果を確認",
            ["EN"] = "5. Check the run history"
        };
        // Step 5 refers back to steps 3 and 4 by number, so renumbering the steps needs this text
        // and "Tut.SeedFirst" edited.
        dict["Tut.S5Desc"] = new()
        {
            ["JA"] = "手順3の手動実行と手順4の無人実行が、同じ履歴に並んで記録されています。成功率・所要時間・ステップ別の結果を確認できます（CSV 出力も可）。",
            ["EN"] = "The manual run (step 3) and the unattended run (step 4) appear side by side in the same history — success rate, duration, per-step results (CSV export available)."
        };
        dict["Tut.S5Btn"] = new() { ["JA"] = "📊 実行履歴を見る", ["EN"] = "📊 View run history" };
        // The confirmation after step 2 repeats the three-script count and points on to step 3.
        dict["Tut.Seeded"] = new()
        {
            ["JA"] = "デモデータを作成しました。左の一覧にデモ用のフォルダ（スクリプト3本）と、それを束ねたジョブがあります。続けて手順3へ。",
            ["EN"] = "Demo data created. The sidebar now has a demo folder (3 scripts) and a job that bundles them. Continue with step 3."
        };
        // It names the screen where schedules are removed by the title of "Toolbar.Schedule"
        // ("Scheduled runs").
        dict["Tut.Scheduled"] = new()
        {
            ["JA"] = "「デモジョブ」を毎日実行に登録し、その場で1回実行しました。手順5で実行履歴を確認してください（スケジュールは「スケジュール実行」画面で削除できます）。",
            ["EN"] = "The demo job is now on a daily schedule and was run once. Check the run history in step 5 (remove the schedule any time from \"Scheduled runs\")."
        };
        // The quoted step title must match "Tut.S2Title" exactly in each language, which it does
        // now: "2. デモデータを作成" and "2. Create demo data".
        dict["Tut.SeedFirst"] = new()
        {
            ["JA"] = "先に「2. デモデータを作成」を実行してください。",
            ["EN"] = "Run \"2. Create demo data\" first."
        };
        dict["Tut.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };

        // The tooltip of "Toolbar.Settings". Its parenthesis notes that a paid license is needed
        // as well as the key.
        dict["Toolbar.SettingsTip"] = new()
        {
            ["JA"] = "AI 機能で使う API キーの設定です（AI 機能のご利用には有料版も必要です）",
            ["EN"] = "Set the API key used by AI features (a paid license is also required)"
        };
        // Starts with a bulb emoji and names two features by their labels, "Ai.SectionTitle" and
        // "Toolbar.Tutor", in Japanese quotes.
        dict["Ai.NeedKeyIntro"] = new()
        {
            ["JA"] = "💡 「AIにコードを書かせる」「先生にきく」などの AI 機能には、有料版と、AI プロバイダー（Claude / ChatGPT / Gemini）の API キーの両方が必要です。お持ちのキーを下で設定してください（キーは端末内に暗号化保存されます）。",
            ["EN"] = "💡 AI features such as code generation and \"Ask the tutor\" need both a paid license and an API key for an AI provider (Claude / ChatGPT / Gemini). Enter your key below — it is stored encrypted on this device."
        };
        dict["Welcome.Title"] = new() { ["JA"] = "InsightPy へようこそ", ["EN"] = "Welcome to InsightPy" };
        // The lead states the thirty-day trial as literal text, the same length as in
        // "Plan.ProTipTrial".
        dict["Welcome.Lead"] = new()
        {
            ["JA"] = "コードを書いて、すぐ動かせる Python スタジオ。Office 操作・ファイル整理・Web・RPA・データ分析まで、これ一つで。インストールから30日間は、登録もキーも不要で全機能をお試しいただけます。",
            ["EN"] = "A Python studio where you write code and run it instantly — Office, files, web, RPA and data analysis, all in one. All features are available for 30 days after installation — no sign-up, no key."
        };
        dict["Welcome.QuickStart"] = new() { ["JA"] = "はじめかた", ["EN"] = "Quick start" };
        dict["Welcome.Step1"] = new()
        {
            ["JA"] = "エディタにコードを書く（補完・括弧補完が効きます）",
            ["EN"] = "Write code in the editor (with completion & auto-brackets)"
        };
        // Quotes the Run label with its F5 hint, matching "Toolbar.Run" without its extra spaces.
        dict["Welcome.Step2"] = new()
        {
            ["JA"] = "「▶ 実行 (F5)」で動かす。結果は下に出ます",
            ["EN"] = "Run with \"▶ Run (F5)\"; output appears below"
        };
        // Quotes the quick-start button as "🚀 Quick start" and lists the same four-part flow as
        // "Tip.Tutorial".
        dict["Welcome.Step3"] = new()
        {
            ["JA"] = "「🚀 クイックスタート」なら、実行 → ジョブ → 無人スケジュール → 実行履歴 までを続けて体験できます",
            ["EN"] = "Or open \"🚀 Quick start\" to try the whole flow: run → jobs → unattended schedule → run history"
        };
        // Despite the key, both texts read as postponing ("あとで見る" / "Later").
        // "Welcome.OpenQuickStart" is the other choice.
        dict["Welcome.Start"] = new() { ["JA"] = "あとで見る", ["EN"] = "Later" };
        dict["Welcome.OpenQuickStart"] = new() { ["JA"] = "🚀 クイックスタートを開く", ["EN"] = "🚀 Open Quick start" };

        dict["Buy.Title"] = new() { ["JA"] = "プランを選択", ["EN"] = "Choose a plan" };
        dict["Buy.Heading"] = new() { ["JA"] = "InsightPy を購入", ["EN"] = "Buy InsightPy" };
        // A long single paragraph. Its English wording is shorter than the Japanese and leaves out
        // some sentences.
        dict["Buy.Subtitle"] = new()
        {
            ["JA"] = "学ぶ・書く・手で動かすは無料です。無人スケジュール実行・ジョブ・AI 機能をお使いになる場合、または仕事でお使いの場合にライセンスが必要です。年額固定・クレジットカード決済後、ライセンスキーをメールでお届けします。届いたキーは「ライセンス」画面で認証してください。",
            ["EN"] = "Writing code and running it yourself is free. A license is needed for automation that runs unattended, or for business use. Fixed annual price; your key arrives by email after checkout — activate it in the License screen."
        };
        dict["Buy.PersonalName"] = new() { ["JA"] = "個人版", ["EN"] = "Personal" };
        // The price strings are literal per language, with a different currency in each, so they
        // are not translations of one amount.
        dict["Buy.PersonalPrice"] = new() { ["JA"] = "¥10,000 / 年", ["EN"] = "$99 / year" };
        dict["Buy.PersonalDesc"] = new() { ["JA"] = "1 ライセンス＝メールアドレス 1 つ・端末 1 台（個人でのご利用）", ["EN"] = "One license = one email address, one device (individual use)" };
        dict["Buy.BusinessName"] = new() { ["JA"] = "法人版", ["EN"] = "Business" };
        dict["Buy.BusinessPrice"] = new() { ["JA"] = "¥30,000 / 端末・年", ["EN"] = "$299 / year" };
        dict["Buy.BusinessDesc"] = new() { ["JA"] = "仕事で使うならこちら。1 ライセンス＝メールアドレス 1 つ・端末 1 台。人数分をまとめてご購入いただけます。", ["EN"] = "One license = one email address, one device. Required for companies and other organizations. Buy one per person." };
        // The Japanese title gives the academic price, while the English says only that the offer
        // is limited to Japan. The two texts here carry different content.
        dict["Buy.AcademicTitle"] = new() { ["JA"] = "教育機関 ¥20,000 / 端末・年（通常 ¥30,000）", ["EN"] = "Academic pricing (Japan only)" };
        dict["Buy.AcademicDesc"] = new() { ["JA"] = "学校・専修学校・学習塾・予備校・通信制サポート校など、教育・指導を主たる事業とされる方向けの価格です。", ["EN"] = "Available for schools, cram schools and other education providers in Japan." };
        // Repeats the free-use and license rules of "Buy.Subtitle" in shorter form.
        dict["Buy.FreeNote"] = new() { ["JA"] = "学習・自己研鑽・私的なご利用は無料です。無人スケジュール実行やジョブ、AI 機能をお使いになる場合、または仕事でお使いの場合にライセンスが必要です。", ["EN"] = "Learning and personal study are free. A license is needed for unattended scheduling, jobs and AI features — or for business use." };
        dict["Buy.Checkout"] = new() { ["JA"] = "購入手続きへ →", ["EN"] = "Checkout →" };
        dict["Buy.EnterpriseTitle"] = new()
        {
            ["JA"] = "エンタープライズ（複数端末・無人運用・集中管理）",
            ["EN"] = "Enterprise (multi-device, unattended, central management)"
        };
        dict["Buy.EnterpriseDesc"] = new()
        {
            ["JA"] = "台数・要件に応じた個別見積もり。お問い合わせください。",
            ["EN"] = "Custom quote by seats & requirements. Get in touch."
        };
        dict["Buy.Contact"] = new() { ["JA"] = "お問い合わせ →", ["EN"] = "Contact us →" };
        // The Japanese mentions both invoice payment and buying at the academic price from this
        // screen, while the English mentions invoice payment and asks the buyer to use Contact.
        dict["Buy.Note"] = new()
        {
            ["JA"] = "学校・法人様でまとめてご購入の場合は、販売代理店経由の請求書払い（銀行振込）も承ります。教育機関向けの価格でのご購入も、この画面から行えます。",
            ["EN"] = "Schools and companies buying in bulk can also pay by invoice (bank transfer) via our sales partner — please use Contact."
        };
        dict["Buy.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };

        // ---- Ribbon mode ----
        dict["Ribbon.Home"] = new() { ["JA"] = "ホーム", ["EN"] = "Home" };
        // The ribbon tab labels are one or two words, separate from the toolbar group headers even
        // where the texts match.
        dict["Ribbon.Run"] = new() { ["JA"] = "実行", ["EN"] = "Run" };
        dict["Ribbon.Script"] = new() { ["JA"] = "スクリプト", ["EN"] = "Script" };
        dict["Ribbon.Automation"] = new() { ["JA"] = "自動化", ["EN"] = "Automation" };
        dict["Ribbon.Settings"] = new() { ["JA"] = "設定", ["EN"] = "Settings" };
        dict["Ribbon.Help"] = new() { ["JA"] = "ヘルプ", ["EN"] = "Help" };
        // ---- Help panel ----
        dict["Help.Title"] = new() { ["JA"] = "学習センター", ["EN"] = "Learning Center" };
        // The samples title in the help panel uses the em-dash pattern of other dialog titles.
        dict["Help.SamplesTitle"] = new() { ["JA"] = "サンプル集 — すぐ使えるコード", ["EN"] = "Samples — ready-to-use code" };
        dict["Help.Insert"] = new() { ["JA"] = "▸ このコードを挿入", ["EN"] = "▸ Insert this code" };
        dict["Help.CopyCode"] = new() { ["JA"] = "📋 コピー", ["EN"] = "📋 Copy" };
        dict["Help.Copied"] = new() { ["JA"] = "✓ コピーしました", ["EN"] = "✓ Copied" };
        // Confirms an insert and repeats the F5 hint, like "Ai.Generated".
        dict["Help.Inserted"] = new() { ["JA"] = "コードを挿入しました（F5 で実行）", ["EN"] = "Code inserted (press F5)" };
        dict["Help.OpenProject"] = new() { ["JA"] = "📂 プロジェクトとして開く", ["EN"] = "📂 Open as project" };
        dict["Help.SecFiles"] = new() { ["JA"] = "ファイル構成（複数ファイル）", ["EN"] = "Files (multi-file project)" };
        // {0} is the entry file name. With "main.py" the English ends "run the entry (main.py)
        // with ▶ to execute the whole thing."
        dict["Help.ProjectNote"] = new()
        {
            ["JA"] = "このレッスンは複数の .py ファイルでできています。「📂 プロジェクトとして開く」を押すと、左の一覧にフォルダ（＝プロジェクト）として取り込まれます。同じフォルダのファイルは互いに import でき、エントリ（{0}）を ▶ 実行すると全体が動きます。",
            ["EN"] = "This lesson is made of several .py files. \"📂 Open as project\" adds them to the sidebar as a folder (= project). Files in the same folder can import each other; run the entry ({0}) with ▶ to execute the whole thing."
        };
        // {0} is the project name and {1} the entry file. With "calc" and "main.py" the English is
        // "Opened project \"calc\" — run the entry (main.py) with ▶".
        dict["Project.Opened"] = new()
        {
            ["JA"] = "プロジェクト「{0}」を開きました（{1}）を ▶ 実行できます",
            ["EN"] = "Opened project \"{0}\" — run the entry ({1}) with ▶"
        };
        // {0} is the file just set as entry. Japanese wraps it in 「」 and English in escaped
        // quotes.
        dict["Entry.Set"] = new()
        {
            ["JA"] = "「{0}」をプロジェクトの実行起点(エントリ)にしました",
            ["EN"] = "Set \"{0}\" as the project entry point"
        };
        // Same text as "Output.OpenFolder", kept under the help panel's own key.
        dict["Help.OpenFolder"] = new() { ["JA"] = "📂 作成したファイルの場所", ["EN"] = "📂 Where created files go" };
        dict["Help.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };
        dict["Help.SecExplain"] = new() { ["JA"] = "説明", ["EN"] = "Explanation" };
        // The section headers of a lesson: explanation, syntax, problem, answer code, code and
        // target output.
        dict["Help.SecSyntax"] = new() { ["JA"] = "文法（使う関数・構文）", ["EN"] = "Syntax (functions & grammar)" };
        dict["Help.SecProblem"] = new() { ["JA"] = "問題", ["EN"] = "Problem" };
        dict["Help.SecAnswer"] = new() { ["JA"] = "コード例（回答例）", ["EN"] = "Code (example answer)" };
        dict["Help.SecCode"] = new() { ["JA"] = "コード", ["EN"] = "Code" };
        dict["Help.SecOutput"] = new() { ["JA"] = "目標の出力", ["EN"] = "Target output" };
        dict["Help.Search"] = new() { ["JA"] = "レッスンを検索", ["EN"] = "Search lessons" };
        dict["Help.NoResults"] = new() { ["JA"] = "該当するレッスンがありません", ["EN"] = "No matching lessons" };
        dict["Help.SearchResults"] = new() { ["JA"] = "検索結果", ["EN"] = "Search results" };
        // "Help.MarkDone" is the action and "Help.Done" the state with a check mark, so the two
        // texts alternate on the same place.
        dict["Help.MarkDone"] = new() { ["JA"] = "学習済みにする", ["EN"] = "Mark as learned" };
        dict["Help.Done"] = new() { ["JA"] = "✓ 学習済み", ["EN"] = "✓ Learned" };
        dict["Help.NextLesson"] = new() { ["JA"] = "次のレッスン →", ["EN"] = "Next lesson →" };
        dict["Help.WatchVideo"] = new() { ["JA"] = "この回を動画で見る", ["EN"] = "Watch this lesson on video" };
        // Describes opening the matching episode of a video course in the browser. No link is part
        // of the text.
        dict["Help.WatchVideoHint"] = new()
        {
            ["JA"] = "YouTube 講座「ゼロからのPython」の対応回をブラウザで開きます",
            ["EN"] = "Opens the matching episode of the YouTube course in your browser"
        };
        // The difficulty keys end in 1, 2 and 3. A key built for any other level is not in this
        // table.
        dict["Diff.1"] = new() { ["JA"] = "入門", ["EN"] = "Beginner" };
        dict["Diff.2"] = new() { ["JA"] = "基本", ["EN"] = "Basic" };
        dict["Diff.3"] = new() { ["JA"] = "応用", ["EN"] = "Advanced" };
        dict["Toolbar.Functions"] = new() { ["JA"] = "関数", ["EN"] = "Functions" };
        // The function picker categories. "Func.Basics" shares its Japanese text with "Diff.2" but
        // differs in English.
        dict["Func.Basics"] = new() { ["JA"] = "基本", ["EN"] = "Basics" };
        dict["Func.Control"] = new() { ["JA"] = "制御", ["EN"] = "Control flow" };
        dict["Func.StringsLists"] = new() { ["JA"] = "文字列・リスト", ["EN"] = "Strings & lists" };
        dict["Func.Math"] = new() { ["JA"] = "数学", ["EN"] = "Math" };
        dict["Func.Files"] = new() { ["JA"] = "ファイル・日付", ["EN"] = "Files & dates" };
        dict["Func.Office"] = new() { ["JA"] = "Office・業務", ["EN"] = "Office & work" };
        dict["Func.Data"] = new() { ["JA"] = "データ・Web・RPA", ["EN"] = "Data, web & RPA" };
        dict["Func.Symbols"] = new() { ["JA"] = "記号", ["EN"] = "Symbols" };
        dict["Func.PickerTitle"] = new() { ["JA"] = "関数リファレンス", ["EN"] = "Function reference" };
        dict["Func.Search"] = new() { ["JA"] = "関数を検索（名前・用途）", ["EN"] = "Search functions (name or purpose)" };
        // The Japanese uses corner quotes around search terms and typographic quotes around
        // "やりたいこと". The English lists the terms after "e.g." in parentheses.
        dict["Func.Hint"] = new()
        {
            ["JA"] = "覚えてなくてもOK。「平均」「グラフ」「Excel」「繰り返し」など“やりたいこと”でも探せます。クリックでカーソル位置に挿入。",
            ["EN"] = "No need to memorize — search by what you want (e.g. average, chart, Excel, loop). Click to insert at the caret."
        };
        dict["Func.Insert"] = new() { ["JA"] = "挿入", ["EN"] = "Insert" };
        dict["Func.NoResults"] = new() { ["JA"] = "該当する関数がありません", ["EN"] = "No matching functions" };
        dict["Sidebar.Scripts"] = new() { ["JA"] = "スクリプト", ["EN"] = "Scripts" };
        dict["Sidebar.New"] = new() { ["JA"] = "新規スクリプト", ["EN"] = "New script" };
        dict["Sidebar.Save"] = new() { ["JA"] = "保存", ["EN"] = "Save" };
        dict["Sidebar.Delete"] = new() { ["JA"] = "削除", ["EN"] = "Delete" };
        dict["Sidebar.NoSamples"] = new() { ["JA"] = "サンプルが見つかりません", ["EN"] = "No samples found" };
        // Multi-line empty state with a blank line before the folder note. The Japanese breaks
        // into five lines and the English into four.
        dict["Sidebar.Empty"] = new()
        {
            ["JA"] = "保存したスクリプトが\nここに表示されます\n\n📦 フォルダ＝プロジェクト\n同じフォルダのファイルは import し合えます",
            ["EN"] = "Saved scripts appear here\n\n📦 A folder = a project\nfiles in it can import each other"
        };
        // This text is Python source. The braces in `{i}` are f-string syntax and not format
        // placeholders, and the four spaces make the `for` body valid. Running it prints the hello
        // line and then "count = 1" through "count = 5", because `range(1, 6)` stops before 6.
        dict["Editor.WelcomeCode"] = new()
        {
            ["JA"] = "# InsightPy へようこそ — F5 または「実行」で動きます\nprint(\"Hello from InsightPy!\")\n\nfor i in range(1, 6):\n    print(f\"  count = {i}\")\n",
            ["EN"] = "# Welcome to InsightPy — press F5 or \"Run\" to start\nprint(\"Hello from InsightPy!\")\n\nfor i in range(1, 6):\n    print(f\"  count = {i}\")\n"
        };
        dict["Sidebar.NewFile"] = new() { ["JA"] = "📄 新規", ["EN"] = "📄 New" };
        // The tooltip says New clears the editor.
        dict["Sidebar.NewTip"] = new()
        {
            ["JA"] = "新しいスクリプトを書き始める（エディタを空にする）",
            ["EN"] = "Start a new script (clears the editor)"
        };
        dict["Sidebar.NewFolder"] = new() { ["JA"] = "📁 新規フォルダ", ["EN"] = "📁 New folder" };
        // Describes folders as projects whose .py files import each other, repeating the rule in
        // "Sidebar.Empty" and "Help.ProjectNote".
        dict["Sidebar.NewFolderTip"] = new()
        {
            ["JA"] = "フォルダを作って分類できます（スクリプトはドラッグで移動）。フォルダ＝プロジェクト: 同じフォルダの .py は互いに import でき、実行したいファイルを選んで ▶ で全体が動きます。",
            ["EN"] = "Make a folder to organize (drag scripts to move them). A folder = a project: .py files in it can import each other; select the entry file and press ▶."
        };
        // The prompt says a "parent/child" name makes a subfolder, while "Folder.NoSlash" rejects
        // slashes. The two apply to different inputs.
        dict["Folder.NewPrompt"] = new()
        {
            ["JA"] = "新しいフォルダ名（「親/子」でサブフォルダも作れます）",
            ["EN"] = "New folder name (use \"parent/child\" for subfolders)"
        };
        dict["Folder.RenamePrompt"] = new()
        {
            ["JA"] = "フォルダの新しい名前",
            ["EN"] = "Rename folder to"
        };
        // `\\` in source is one backslash on screen, so the shown text reads "/ or \".
        dict["Folder.NoSlash"] = new()
        {
            ["JA"] = "フォルダ名に / や \\ は使えません",
            ["EN"] = "Folder names can't contain / or \\"
        };
        // {0} is the folder name, quoted with 「」 in Japanese and escaped quotes in English.
        dict["Folder.Exists"] = new()
        {
            ["JA"] = "フォルダ「{0}」は既にあります",
            ["EN"] = "Folder \"{0}\" already exists"
        };
        dict["Folder.Created"] = new()
        {
            ["JA"] = "フォルダ「{0}」を作成しました",
            ["EN"] = "Created folder \"{0}\""
        };
        // The label for scripts outside any folder.
        dict["Folder.Root"] = new() { ["JA"] = "未分類", ["EN"] = "Uncategorized" };
        dict["Folder.DeleteConfirm"] = new()
        {
            ["JA"] = "フォルダ「{0}」を削除しますか？",
            ["EN"] = "Delete folder \"{0}\"?"
        };
        // {0} is the folder and {1} the number of scripts. With "tools" and 4 the English is
        // "Delete folder \"tools\" and its 4 script(s)?".
        dict["Folder.DeleteConfirmN"] = new()
        {
            ["JA"] = "フォルダ「{0}」と中のスクリプト{1}件を削除しますか？",
            ["EN"] = "Delete folder \"{0}\" and its {1} script(s)?"
        };
        dict["Script.RenamePrompt"] = new()
        {
            ["JA"] = "スクリプトの新しい名前",
            ["EN"] = "Rename script to"
        };
        // {0} is the moved item and {1} the destination. With "a.py" and "tools" it reads "Moved
        // \"a.py\" to \"tools\"".
        dict["Move.Done"] = new()
        {
            ["JA"] = "「{0}」を「{1}」へ移動しました",
            ["EN"] = "Moved \"{0}\" to \"{1}\""
        };
        // {0} is the clashing name in the destination.
        dict["Move.Clash"] = new()
        {
            ["JA"] = "移動先に同じ名前「{0}」があります",
            ["EN"] = "\"{0}\" already exists in the destination"
        };
        // {0} is the target folder. The Japanese puts the folder first, and the English puts it in
        // a trailing parenthesis.
        dict["Dialog.ScriptNameInFolder"] = new()
        {
            ["JA"] = "「{0}」に保存するスクリプト名",
            ["EN"] = "Script name (saved in \"{0}\")"
        };
        dict["Ctx.Open"] = new() { ["JA"] = "開く", ["EN"] = "Open" };
        dict["Ctx.RunThisFile"] = new()
        {
            ["JA"] = "▶ このファイルだけ実行",
            ["EN"] = "▶ Run this file only"
        };
        dict["Ctx.SetEntry"] = new()
        {
            ["JA"] = "▶\uFE0F エントリに設定（実行起点）",
            ["EN"] = "▶\uFE0F Set as entry (run start)"
        };
        dict["Ctx.Rename"] = new() { ["JA"] = "名前の変更", ["EN"] = "Rename" };
        dict["Ctx.Delete"] = new() { ["JA"] = "削除", ["EN"] = "Delete" };
        dict["Ctx.DeleteFolder"] = new() { ["JA"] = "フォルダを削除", ["EN"] = "Delete folder" };
        dict["Ctx.NewFile"] = new() { ["JA"] = "📄 このプロジェクトに新規ファイル", ["EN"] = "📄 New file in this project" };
        dict["Ctx.NewSubfolder"] = new() { ["JA"] = "📁 サブフォルダを作成", ["EN"] = "📁 New subfolder" };
        // {0} is the folder. Both languages give the same two example file names.
        dict["Dialog.NewFileInFolder"] = new()
        {
            ["JA"] = "「{0}」に作る新しいファイル名（例: main.py / calc.py）",
            ["EN"] = "New file name in \"{0}\" (e.g. main.py / calc.py)"
        };
        // {0} is the parent folder, and the example subfolder name is the same in both languages.
        dict["Folder.SubPrompt"] = new()
        {
            ["JA"] = "「{0}」の中に作るサブフォルダ名（例: models）",
            ["EN"] = "New subfolder name inside \"{0}\" (e.g. models)"
        };
        dict["Output.Title"] = new() { ["JA"] = "出力", ["EN"] = "Output" };
        // The bulb and the wording are quoted by "Tutor.PaidOnly", in full in Japanese and without
        // the emoji in English.
        dict["Output.ExplainError"] = new()
        {
            ["JA"] = "💡 エラーをやさしく解説",
            ["EN"] = "💡 Explain this error"
        };
        dict["Output.OpenFolder"] = new() { ["JA"] = "📂 作成したファイルの場所", ["EN"] = "📂 Where created files go" };
        // `\\` renders as a single backslash, so the path shows as "Documents\InsightPy" in the
        // tooltip.
        dict["Output.OpenFolderTip"] = new()
        {
            ["JA"] = "スクリプトが作成したファイルの保存先（ドキュメント\\InsightPy）を開きます",
            ["EN"] = "Open where your scripts save files (Documents\\InsightPy)"
        };
        dict["Output.Placeholder"] = new()
        {
            ["JA"] = "ここに実行結果が表示されます（F5 で実行）",
            ["EN"] = "Run output appears here (press F5)"
        };
        // The base status texts. "Status.RunningProject" adds the entry and the number of extra
        // files.
        dict["Status.Ready"] = new() { ["JA"] = "準備完了", ["EN"] = "Ready" };
        dict["Status.Running"] = new() { ["JA"] = "実行中...", ["EN"] = "Running..." };
        // {0} is the entry file and {1} the count of other files loaded. With "main.py" and 2 it
        // reads "Running project: main.py (+2 files loaded)".
        dict["Status.RunningProject"] = new() { ["JA"] = "プロジェクト実行中: {0}（+{1} ファイルを読込）", ["EN"] = "Running project: {0} (+{1} files loaded)" };
        dict["Status.NewScript"] = new() { ["JA"] = "新規スクリプト", ["EN"] = "New script" };
        // "Runtime.Bundled" and "Runtime.System" have short forms under "Runtime.BundledShort" and
        // "Runtime.SystemShort" with the same meaning.
        dict["Runtime.Bundled"] = new()
        {
            ["JA"] = "Python: 同梱ランタイム",
            ["EN"] = "Python: bundled runtime"
        };
        dict["Runtime.System"] = new()
        {
            ["JA"] = "Python: システム (開発時)",
            ["EN"] = "Python: system (dev)"
        };
        dict["Runtime.BundledShort"] = new() { ["JA"] = "Python 同梱ランタイム", ["EN"] = "Bundled Python runtime" };
        dict["Runtime.SystemShort"] = new() { ["JA"] = "システム Python（開発時）", ["EN"] = "System Python (dev)" };
        // Shown for an empty editor. "Sched.EmptyCode" is the scheduling counterpart.
        dict["Msg.EmptyCode"] = new() { ["JA"] = "コードが空です", ["EN"] = "Code is empty" };
        // {0} is the per-run cap in minutes. With 30 the English starts "Stopped: a single run is
        // capped at 30 minutes."
        dict["Msg.TimedOut"] = new()
        {
            ["JA"] = "タイムアウト（1回の実行の上限 {0} 分）で強制停止しました。時間のかかる処理は「ジョブ」にまとめ、スケジュール実行（最大実行時間を分単位で指定できます）でお使いください。",
            ["EN"] = "Stopped: a single run is capped at {0} minutes. For long-running work, bundle it into a \"job\" and use a scheduled run (max runtime is set in minutes)."
        };
        dict["Msg.Canceled"] = new()
        {
            ["JA"] = "ユーザー操作により停止しました",
            ["EN"] = "Stopped by user"
        };
        // {0} is the elapsed seconds as given. With "1.5" the English is "Done (1.5s)" and the
        // Japanese "完了 (1.5 秒)".
        dict["Msg.Completed"] = new() { ["JA"] = "完了 ({0} 秒)", ["EN"] = "Done ({0}s)" };
        // {0} is the process exit code, printed after the words "exit code" in both languages.
        dict["Msg.ErrorExit"] = new()
        {
            ["JA"] = "エラー終了 (exit code {0})",
            ["EN"] = "Error (exit code {0})"
        };
        dict["Msg.SampleInserted"] = new()
        {
            ["JA"] = "サンプルを挿入しました: {0}",
            ["EN"] = "Sample inserted: {0}"
        };
        // {0} is the saved script name. "Msg.SavedCurrent" is the same message without a name.
        dict["Msg.Saved"] = new() { ["JA"] = "保存しました: {0}", ["EN"] = "Saved: {0}" };
        dict["Msg.Deleted"] = new() { ["JA"] = "削除しました", ["EN"] = "Deleted" };
        dict["Msg.SavedCurrent"] = new() { ["JA"] = "保存しました", ["EN"] = "Saved" };
        // The English default name is in identifier style, "new_script", unlike
        // "Status.NewScript", whose English reads "New script".
        dict["Script.NewName"] = new() { ["JA"] = "新規スクリプト", ["EN"] = "new_script" };
        dict["Job.NewName"] = new() { ["JA"] = "新しいジョブ", ["EN"] = "New job" };
        // {0} is the created script's name. The parenthesis says it is opened in a tab.
        dict["Msg.CreatedScript"] = new()
        {
            ["JA"] = "「{0}」を作成しました（タブで開いています）",
            ["EN"] = "Created \"{0}\" (open in a tab)"
        };
        dict["Tab.Close"] = new() { ["JA"] = "タブを閉じる", ["EN"] = "Close tab" };
        dict["Msg.EmptyName"] = new() { ["JA"] = "名前が空です", ["EN"] = "Name is empty" };
        // {0} is the plan's script limit. With 5 it reads "You can save up to 5 scripts on your
        // current plan."
        dict["Msg.SaveLimit"] = new()
        {
            ["JA"] = "保存できるスクリプトは {0} 個までです（現在のプラン）。ライセンスをアップグレードしてください。",
            ["EN"] = "You can save up to {0} scripts on your current plan. Please upgrade your license."
        };
        // {0} is the same limit. Three lines split by `\n`, and the last line quotes the insert
        // button without its trailing words.
        dict["Msg.ProjectLimit"] = new()
        {
            ["JA"] = "このプロジェクトを取り込むと、保存できるスクリプトの上限 {0} 個を超えます。\n使わなくなったスクリプトを削除するか、ライセンスをアップグレードしてください。\n（レッスンのコードは「▸ 挿入」なら保存せずにそのまま試せます）",
            ["EN"] = "Opening this project would exceed the limit of {0} saved scripts.\nDelete scripts you no longer need, or upgrade your license.\n(You can still try lesson code without saving it — use \"▸ Insert\".)"
        };
        // Also {0} as the limit, with the literal three-script count of the demo data.
        dict["Msg.DemoLimit"] = new()
        {
            ["JA"] = "デモデータ（スクリプト3本）を作ると、保存できるスクリプトの上限 {0} 個を超えます。\n使わなくなったスクリプトを削除するか、ライセンスをアップグレードしてください。",
            ["EN"] = "Creating the demo data (3 scripts) would exceed the limit of {0} saved scripts.\nDelete scripts you no longer need, or upgrade your license."
        };
        // The "folder/name" form groups a script into a folder, the same slash rule as
        // "Folder.NewPrompt".
        dict["Dialog.ScriptNamePrompt"] = new()
        {
            ["JA"] = "スクリプト名を入力（「フォルダ/名前」でフォルダ分類できます）",
            ["EN"] = "Enter a script name (use \"folder/name\" to group)"
        };
        // {0} is the item name in a generic delete confirmation.
        dict["Dialog.DeleteConfirm"] = new()
        {
            ["JA"] = "「{0}」を削除しますか？",
            ["EN"] = "Delete \"{0}\"?"
        };
        dict["Dialog.NamePrompt"] = new() { ["JA"] = "名前を入力", ["EN"] = "Enter a name" };
        // "OK" is the same in both languages but is still stored per language, so a lookup finds
        // it in either.
        dict["Input.Ok"] = new() { ["JA"] = "OK", ["EN"] = "OK" };
        dict["Input.Cancel"] = new() { ["JA"] = "キャンセル", ["EN"] = "Cancel" };
        dict["Toolbar.Schedule"] = new() { ["JA"] = "スケジュール実行", ["EN"] = "Scheduled runs" };
        // "Sched.Title" and "Toolbar.Schedule" have the same text under two keys.
        dict["Sched.Title"] = new() { ["JA"] = "スケジュール実行", ["EN"] = "Scheduled runs" };
        // States that the OS runs schedules while the app is closed. "Orch.Hint" adds the
        // signed-in and sleep limits.
        dict["Sched.Hint"] = new()
        {
            ["JA"] = "アプリを閉じていても Windows が指定時刻に実行します。",
            ["EN"] = "Windows runs these at the set time even when InsightPy is closed."
        };
        dict["Sched.Existing"] = new() { ["JA"] = "登録済み", ["EN"] = "Registered" };
        dict["Sched.None"] = new() { ["JA"] = "スケジュールはまだありません", ["EN"] = "No schedules yet" };
        dict["Sched.AddTitle"] = new() { ["JA"] = "新規スケジュール", ["EN"] = "New schedule" };
        dict["Sched.Script"] = new() { ["JA"] = "スクリプト", ["EN"] = "Script" };
        dict["Sched.Frequency"] = new() { ["JA"] = "頻度", ["EN"] = "Frequency" };
        dict["Sched.Time"] = new() { ["JA"] = "時刻", ["EN"] = "Time" };
        dict["Sched.Weekday"] = new() { ["JA"] = "曜日", ["EN"] = "Weekday" };
        dict["Sched.Daily"] = new() { ["JA"] = "毎日", ["EN"] = "Daily" };
        // The Japanese spells out Monday to Friday with a wave dash, and the English uses an en
        // dash in "Mon–Fri".
        dict["Sched.Weekdays"] = new() { ["JA"] = "平日 (月〜金)", ["EN"] = "Weekdays (Mon–Fri)" };
        dict["Sched.Weekly"] = new() { ["JA"] = "毎週", ["EN"] = "Weekly" };
        dict["Sched.Monthly"] = new() { ["JA"] = "毎月", ["EN"] = "Monthly" };
        dict["Sched.Hourly"] = new() { ["JA"] = "毎時", ["EN"] = "Hourly" };
        // The English label "Every N min" names the interval that "Sched.MinuteInterval" takes as
        // input.
        dict["Sched.Minutely"] = new() { ["JA"] = "N分ごと", ["EN"] = "Every N min" };
        dict["Sched.OnLogon"] = new() { ["JA"] = "サインイン時", ["EN"] = "At sign-in" };
        dict["Sched.MinuteInterval"] = new() { ["JA"] = "間隔(分)", ["EN"] = "Every (min)" };
        dict["Sched.MonthDay"] = new() { ["JA"] = "日", ["EN"] = "Day" };
        // States that picking day 29, 30 or 31 skips the months without that day.
        dict["Sched.MonthDayTip"] = new()
        {
            ["JA"] = "29〜31 を指定すると、その日が存在しない月は実行されません",
            ["EN"] = "If you pick 29–31, months without that day are skipped"
        };
        // Says the registration was rolled back when the sign-in trigger could not be set, and
        // suggests a time-based frequency.
        dict["Sched.OnLogonFailed"] = new()
        {
            ["JA"] = "「サインイン時」トリガーの設定に失敗したため、登録を取り消しました。時刻ベースの頻度をお試しください。",
            ["EN"] = "Failed to configure the sign-in trigger, so the registration was rolled back. Try a time-based frequency."
        };
        dict["Orch.Cancelled"] = new() { ["JA"] = "キャンセルしました", ["EN"] = "Cancelled" };
        dict["Sched.Add"] = new() { ["JA"] = "追加", ["EN"] = "Add" };
        dict["Sched.Delete"] = new() { ["JA"] = "削除", ["EN"] = "Delete" };
        dict["Sched.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };
        dict["Sched.Created"] = new()
        {
            ["JA"] = "スケジュールを登録しました: {0}",
            ["EN"] = "Schedule created: {0}"
        };
        // Two paragraphs split by `\n\n`: what stopped, and what stays free. The Japanese lists
        // the three license kinds in parentheses, which the English leaves out.
        dict["Sched.GateStopped"] = new()
        {
            ["JA"] = "トライアル終了により、無人スケジュール実行（定期実行・フォルダ監視・ジョブ）を停止しました。再開するには有料ライセンス（個人版／法人版／教育機関向け）が必要です。\n\nコードを書いて自分で実行するぶん（Excel・PDF・RPA を含む）は、これまでどおり無料でお使いいただけます。",
            ["EN"] = "Your trial has ended, so unattended scheduled runs (timers, folder watch, jobs) have been stopped. A paid license is required to resume.\n\nWriting code and running it yourself — including Excel, PDF and RPA — stays free."
        };
        dict["Sched.Deleted"] = new() { ["JA"] = "スケジュールを削除しました", ["EN"] = "Schedule deleted" };
        dict["Sched.CreateFailed"] = new()
        {
            ["JA"] = "スケジュールの登録に失敗しました",
            ["EN"] = "Failed to create schedule"
        };
        dict["Sched.EmptyCode"] = new()
        {
            ["JA"] = "スクリプトが空です",
            ["EN"] = "Script is empty"
        };
        // Asks for the HH:mm form named in "Sched.TimeTip".
        dict["Sched.BadTime"] = new() { ["JA"] = "時刻は HH:mm で入力してください", ["EN"] = "Enter time as HH:mm" };
        dict["Sched.NoScript"] = new() { ["JA"] = "スクリプトを選んでください", ["EN"] = "Select a script" };
        // Says only saved scripts can be scheduled, the condition behind "Orch.NoTarget".
        dict["Sched.SavedOnly"] = new()
        {
            ["JA"] = "保存済みスクリプトのみスケジュールできます（先に保存してください）",
            ["EN"] = "Only saved scripts can be scheduled (save it first)"
        };
        dict["Sched.Watch"] = new() { ["JA"] = "フォルダ監視", ["EN"] = "Watch folder" };
        dict["Sched.WatchDir"] = new() { ["JA"] = "監視フォルダ", ["EN"] = "Folder" };
        dict["Sched.WatchPattern"] = new() { ["JA"] = "パターン", ["EN"] = "Pattern" };
        dict["Sched.WatchBrowse"] = new() { ["JA"] = "参照…", ["EN"] = "Browse…" };
        // Describes the watch cycle and names the environment variable that carries the trigger
        // file path. `\\` makes the folder names show as "processed\" and "error\".
        dict["Sched.WatchTip"] = new()
        {
            ["JA"] = "1分ごとにフォルダを確認し、新しいファイル1件ごとにスクリプトを実行します。対象ファイルのパスは環境変数 INSIGHTPY_TRIGGER_FILE で渡されます。成功したファイルは processed\\、失敗は error\\ に移動します。",
            ["EN"] = "Checks the folder every minute and runs the script once per new file. The file path is passed via the INSIGHTPY_TRIGGER_FILE environment variable. Files move to processed\\ on success, error\\ on failure."
        };
        dict["Sched.BadWatchDir"] = new() { ["JA"] = "監視フォルダを指定してください", ["EN"] = "Specify a folder to watch" };
        dict["Sched.Notify"] = new() { ["JA"] = "通知", ["EN"] = "Notify" };
        dict["Sched.NotifyNone"] = new() { ["JA"] = "なし", ["EN"] = "None" };
        dict["Sched.NotifyFailure"] = new() { ["JA"] = "失敗時", ["EN"] = "On failure" };
        dict["Sched.NotifyAlways"] = new() { ["JA"] = "毎回", ["EN"] = "Always" };
        // Four lines split by `\n`: the purpose, the webhook asset name, the mail asset names, and
        // a note. The asset names stay in upper case in both languages.
        dict["Sched.NotifyTip"] = new()
        {
            ["JA"] = "実行結果を Slack / メールで通知します。送信先は「アセット」に登録:\nSLACK_WEBHOOK = Slack Incoming Webhook の URL\nMAIL_HOST / MAIL_PORT / MAIL_USER / MAIL_PASS / MAIL_FROM / MAIL_TO = SMTP 設定\n（どちらか一方だけでも可。通知の失敗で処理は止まりません）",
            ["EN"] = "Sends the run result via Slack / email. Register destinations in Assets:\nSLACK_WEBHOOK = Slack Incoming Webhook URL\nMAIL_HOST / MAIL_PORT / MAIL_USER / MAIL_PASS / MAIL_FROM / MAIL_TO = SMTP settings\n(Either one is fine. Notification failures never break the run.)"
        };
        dict["Orch.Title"] = new() { ["JA"] = "スケジュール実行 — 無人で動かす", ["EN"] = "Scheduled runs — run unattended" };
        // Names both target kinds with their emoji and, in parentheses, the signed-in and
        // not-during-sleep limits.
        dict["Orch.Hint"] = new()
        {
            ["JA"] = "📦 ジョブや 📄 スクリプトを、決めた時刻に無人で実行します（アプリを閉じていても OS が実行。サインイン中のみ・スリープ中は実行されません）。",
            ["EN"] = "Run 📦 jobs and 📄 scripts unattended at the times you set (the OS runs them even when the app is closed — while signed in; not during sleep)."
        };
        dict["Orch.Jobs"] = new() { ["JA"] = "登録スケジュール", ["EN"] = "Schedules" };
        dict["Orch.AddNew"] = new() { ["JA"] = "スケジュールを追加（対象: 📦 ジョブ / 📄 スクリプト）", ["EN"] = "Add a schedule (target: 📦 job / 📄 script)" };
        // Three blocks with a blank line after the first. The English carries its own `\n` inside
        // the middle sentence.
        dict["Orch.None"] = new()
        {
            ["JA"] = "登録されたスケジュールはありません。\n\n下の「スケジュールを追加」で、📦 ジョブや 📄 スクリプトを選び、\n毎日・平日・毎週・フォルダ監視などのタイミングを決めて「追加」してください。\nアプリを閉じていても、その時刻に自動で実行されます。",
            ["EN"] = "No schedules yet.\n\nUse \"Add a schedule\" below: pick a 📦 job or 📄 script, choose when to run\n(daily, weekdays, weekly, folder watch, …) and press Add.\nThey run automatically even when the app is closed."
        };
        dict["Orch.NoTarget"] = new()
        {
            ["JA"] = "スケジュールできる対象がありません。先にスクリプトを保存するか、「ジョブ」画面でジョブを作成してください。",
            ["EN"] = "Nothing to schedule yet. Save a script first, or create a job in the Jobs screen."
        };
        // {0} is the job name and {1} its step count. With "Daily" and 3 it reads "📦 Job: Daily (3
        // steps)", using the same emoji as "Orch.Hint".
        dict["Orch.TargetJob"] = new()
        {
            ["JA"] = "📦 ジョブ: {0}（{1} ステップ）",
            ["EN"] = "📦 Job: {0} ({1} steps)"
        };
        // {0} is the script name, after the document emoji that marks script targets.
        dict["Orch.TargetScript"] = new()
        {
            ["JA"] = "📄 スクリプト: {0}",
            ["EN"] = "📄 Script: {0}"
        };
        // Says jobs cannot be folder-watched, so that frequency fits single scripts only.
        dict["Orch.JobNoWatch"] = new()
        {
            ["JA"] = "ジョブはフォルダ監視では実行できません。頻度を毎日/平日/毎週などにするか、単体スクリプトを選んでください。",
            ["EN"] = "Jobs cannot run on folder-watch. Choose a timed frequency, or pick a single script."
        };
        // {0} is the minute interval. With 15 the English reads "every 15 min" and the Japanese
        // "15分ごと".
        dict["Orch.FreqEveryNMin"] = new() { ["JA"] = "{0}分ごと", ["EN"] = "every {0} min" };
        // {0} is the day of month. With 31 the English reads "monthly (day 31)".
        dict["Orch.FreqMonthly"] = new() { ["JA"] = "毎月{0}日", ["EN"] = "monthly (day {0})" };
        dict["Orch.Running"] = new() { ["JA"] = "実行中", ["EN"] = "Running" };
        dict["Orch.Stop"] = new() { ["JA"] = "停止", ["EN"] = "Stop" };
        dict["Orch.StopDone"] = new() { ["JA"] = "実行中のタスクに停止を要求しました", ["EN"] = "Stop requested for the running task" };
        dict["Orch.StopFailed"] = new() { ["JA"] = "停止できませんでした", ["EN"] = "Could not stop the task" };
        dict["Orch.More"] = new() { ["JA"] = "⋯ その他", ["EN"] = "⋯ More" };
        // Lists what sits behind the "⋯ More" menu: edit, refresh code, pause and delete.
        dict["Orch.MoreTip"] = new() { ["JA"] = "編集・コードの取り直し・一時停止・削除", ["EN"] = "Edit, refresh code, pause, delete" };
        dict["Orch.Edit"] = new() { ["JA"] = "編集", ["EN"] = "Edit" };
        dict["Orch.Update"] = new() { ["JA"] = "更新", ["EN"] = "Update" };
        // Says an update also re-snapshots the code, while "Orch.CodeRefreshed" says the settings
        // are left unchanged.
        dict["Orch.Updated"] = new()
        {
            ["JA"] = "スケジュールを更新しました（コードも現在の保存内容を取り直しました）",
            ["EN"] = "Schedule updated (code re-snapshotted from the current saved version)"
        };
        dict["Orch.CancelEdit"] = new() { ["JA"] = "編集をやめる", ["EN"] = "Cancel edit" };
        dict["Orch.RefreshCode"] = new() { ["JA"] = "コードを取り直す", ["EN"] = "Refresh code" };
        dict["Orch.CodeRefreshed"] = new()
        {
            ["JA"] = "コードを現在の保存内容で取り直しました（設定は変更していません）",
            ["EN"] = "Code re-snapshotted from the current saved version (settings unchanged)"
        };
        // {0} is when the code was taken, written as given after the label.
        dict["Orch.CodeTakenAt"] = new() { ["JA"] = "コード取得: {0}", ["EN"] = "code taken: {0}" };
        // "Orch.SourceGone" is for a missing script and "Orch.JobGone" for a missing job
        // definition.
        dict["Orch.SourceGone"] = new()
        {
            ["JA"] = "元のスクリプトが見つかりません（削除または改名された可能性があります）。",
            ["EN"] = "The source script was not found (it may have been deleted or renamed)."
        };
        dict["Orch.RunNow"] = new() { ["JA"] = "今すぐ実行", ["EN"] = "Run now" };
        dict["Orch.Enable"] = new() { ["JA"] = "有効化", ["EN"] = "Enable" };
        dict["Orch.Disable"] = new() { ["JA"] = "無効化", ["EN"] = "Disable" };
        dict["Orch.Log"] = new() { ["JA"] = "📄 実行ログ", ["EN"] = "📄 Run log" };
        dict["Orch.Delete"] = new() { ["JA"] = "削除", ["EN"] = "Delete" };
        // The on and off state labels, separate from the "Orch.Enable" and "Orch.Disable" action
        // labels.
        dict["Orch.On"] = new() { ["JA"] = "有効", ["EN"] = "On" };
        dict["Orch.Off"] = new() { ["JA"] = "無効", ["EN"] = "Off" };
        dict["Orch.Next"] = new() { ["JA"] = "次回", ["EN"] = "Next" };
        dict["Orch.Last"] = new() { ["JA"] = "前回", ["EN"] = "Last" };
        // Shown in place of a last-run time when none exists.
        dict["Orch.NeverRun"] = new() { ["JA"] = "未実行", ["EN"] = "Not run yet" };
        dict["Orch.Success"] = new() { ["JA"] = "成功", ["EN"] = "OK" };
        // {0} is a result code. With 1 it reads "code 1", lowercase in English like the other
        // result texts.
        dict["Orch.ResultCode"] = new() { ["JA"] = "コード {0}", ["EN"] = "code {0}" };
        dict["Orch.ResultTimeout"] = new()
        {
            ["JA"] = "タイムアウト（最大実行時間超過で強制終了）",
            ["EN"] = "timed out (killed at max runtime)"
        };
        // Says the log updates shortly after the run starts.
        dict["Orch.Kicked"] = new()
        {
            ["JA"] = "実行を開始しました。まもなくログに反映されます…",
            ["EN"] = "Started. The log will update shortly…"
        };
        dict["Orch.Analyze"] = new() { ["JA"] = "📊 実行履歴", ["EN"] = "📊 Run history" };
        dict["Orch.JobGone"] = new()
        {
            ["JA"] = "元のジョブ定義が見つかりません（削除された可能性があります）。",
            ["EN"] = "The original job definition was not found (it may have been deleted)."
        };
        // {0} is the job or script name in the log window title.
        dict["Orch.LogTitle"] = new() { ["JA"] = "実行ログ: {0}", ["EN"] = "Run log: {0}" };
        dict["Orch.LogEmpty"] = new()
        {
            ["JA"] = "まだログがありません（実行されると記録されます）。",
            ["EN"] = "No log yet (it records once the job runs)."
        };
        dict["Orch.LogRefresh"] = new() { ["JA"] = "更新", ["EN"] = "Refresh" };
        dict["Orch.LogClear"] = new() { ["JA"] = "ログを消去", ["EN"] = "Clear log" };
        // {0} is the started target, and the text notes it is recorded to the log.
        dict["Orch.RanNow"] = new()
        {
            ["JA"] = "実行を開始しました: {0}（ログに記録されます）",
            ["EN"] = "Started: {0} (recorded to log)"
        };
        dict["Orch.RunFailed"] = new() { ["JA"] = "実行の開始に失敗しました", ["EN"] = "Failed to start" };
        dict["Orch.ChangeFailed"] = new() { ["JA"] = "状態の変更に失敗しました", ["EN"] = "Failed to change state" };
        dict["Orch.Enabled"] = new() { ["JA"] = "有効化しました", ["EN"] = "Enabled" };
        dict["Orch.Disabled"] = new() { ["JA"] = "無効化しました", ["EN"] = "Disabled" };
        dict["Orch.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };
        dict["Orch.MaxRuntime"] = new() { ["JA"] = "最大(分)", ["EN"] = "Max (min)" };
        // States the total-runtime limit, zero as unlimited, the default of thirty minutes, and
        // that manual runs use thirty minutes per step.
        dict["Orch.MaxRuntimeTip"] = new()
        {
            ["JA"] = "ジョブ/スクリプト全体の最大実行時間（分）。超過で強制中断。0=無制限。既定30分。※手動実行はステップ毎30分。",
            ["EN"] = "Max total runtime (min) for the whole job/script; force-stopped if exceeded. 0=unlimited. Default 30. Manual runs use 30 min per step."
        };
        // {0} is the limit in minutes. With 45 the English is "max 45 min". "Orch.Unlimited" is
        // the text for no limit.
        dict["Orch.MaxMin"] = new() { ["JA"] = "最大 {0} 分", ["EN"] = "max {0} min" };
        dict["Orch.Unlimited"] = new() { ["JA"] = "時間無制限", ["EN"] = "no time limit" };

        // Assets — user-managed config / secrets.
        dict["Assets.Title"] = new()
        {
            ["JA"] = "アセット（グローバル設定・資格情報）",
            ["EN"] = "Assets (global config & credentials)"
        };
        // The escaped quotes make `os.environ["…"]` show with real double quotes. The Japanese
        // writes the name part as the word 名前 and the English as NAME, both described as upper
        // case.
        dict["Assets.Hint"] = new()
        {
            ["JA"] = "メールサーバー・API キー・トークン等をスクリプトにベタ書きせず、ここで一元管理します。実行時に環境変数として注入され、スクリプトからは os.environ[\"INSIGHTPY_名前\"]（名前は大文字）で参照できます。秘密値は端末内で暗号化（DPAPI）して保存します。⚠ 秘密の値は実行する全スクリプトから参照可能なので、信頼できるコードでのみ使ってください。",
            ["EN"] = "Manage mail servers, API keys and tokens here instead of hardcoding them. They are injected as env vars at run time; read them with os.environ[\"INSIGHTPY_NAME\"] (uppercase). Secrets are stored encrypted (DPAPI) on this device. ⚠ Secret values are readable by every script you run — use them only with code you trust."
        };
        // {0} = existing asset name, {1} = its env var name (os.environ[...]).
        dict["Assets.EnvClash"] = new()
        {
            ["JA"] = "既存の「{0}」と同じ環境変数名（{1}）になります。上書きしますか？",
            ["EN"] = "This maps to the same env var ({1}) as existing \"{0}\". Overwrite?"
        };
        // "Assets.AddNew" is the heading of the add-or-update area, and "Assets.Add" the button
        // inside it.
        dict["Assets.AddNew"] = new() { ["JA"] = "追加 / 更新", ["EN"] = "Add / update" };
        dict["Assets.Name"] = new() { ["JA"] = "名前", ["EN"] = "Name" };
        dict["Assets.Value"] = new() { ["JA"] = "値", ["EN"] = "Value" };
        // The checkbox label that marks a value as encrypted. "Assets.SecretMask" shows in place
        // of such a value.
        dict["Assets.Secret"] = new() { ["JA"] = "秘密（暗号化）", ["EN"] = "Secret (encrypted)" };
        dict["Assets.Add"] = new() { ["JA"] = "追加", ["EN"] = "Add" };
        dict["Assets.Delete"] = new() { ["JA"] = "削除", ["EN"] = "Delete" };
        dict["Assets.Empty"] = new()
        {
            ["JA"] = "アセットはまだありません。下で追加してください。",
            ["EN"] = "No assets yet. Add one below."
        };
        dict["Assets.NeedName"] = new() { ["JA"] = "名前を入力してください", ["EN"] = "Enter a name" };
        // The mask is six bullets followed by the word for encrypted, the same in both languages.
        dict["Assets.SecretMask"] = new() { ["JA"] = "••••••（暗号化）", ["EN"] = "•••••• (encrypted)" };
        // {0} is the reference to show. With a given reference the English reads "Use: " followed
        // by it.
        dict["Assets.EnvHint"] = new() { ["JA"] = "参照: {0}", ["EN"] = "Use: {0}" };
        dict["Assets.OpenSample"] = new() { ["JA"] = "📄 使い方サンプルを開く", ["EN"] = "📄 Open usage sample" };
        // The tooltip of "Assets.OpenSample". It says the sample opens in the editor.
        dict["Assets.OpenSampleTip"] = new()
        {
            ["JA"] = "アセットをコードから読み込む使い方サンプルをエディタに開きます",
            ["EN"] = "Load a sample showing how to read assets from code"
        };
        dict["Assets.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };

        // About dialog
        dict["About.Title"] = new() { ["JA"] = "InsightPy について", ["EN"] = "About InsightPy" };
        // The about dialog's field labels are single words. The values next to them are not part
        // of this table.
        dict["About.Version"] = new() { ["JA"] = "バージョン", ["EN"] = "Version" };
        dict["About.Runtime"] = new() { ["JA"] = "ランタイム", ["EN"] = "Runtime" };
        dict["About.Vendor"] = new() { ["JA"] = "開発元", ["EN"] = "Developer" };
        dict["About.Close"] = new() { ["JA"] = "閉じる", ["EN"] = "Close" };

        // Assigning the finished dictionary publishes the whole table in one step. `Dictionary` is
        // a reference type, so `Strings` refers to this same object and no copy is made.
        Strings = dict;
    }
}
