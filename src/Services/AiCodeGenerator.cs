/*
 * Turns a free-text request into a Python script. GenerateAsync first tries the AI provider saved
 * under the INPY product code. It sends the request with a system prompt that fixes the runtime,
 * the libraries, the trigger-file variable and the output rules, then strips any markdown fence
 * from the reply. It falls back to AiScaffolder's keyword-picked draft in four cases: the API is
 * not allowed, no provider is configured, the call throws, or the stripped reply is blank.
 * GenerateResult records which path produced the code, and both paths read Loc.Instance.Language
 * on every call.
 */
using System.IO;
using System.Text.RegularExpressions;
using InsightCommon.AI;

namespace InsightPy.Services;

/// <summary>
/// UsedAi is true only when Code came from the provider reply, and false when it is the keyword
/// draft.
/// </summary>
public sealed record GenerateResult(string Code, bool UsedAi);

/// <summary>
/// 日本語の指示から Python コードを作る。
/// 方法1　設定済みの AI プロバイダーを呼ぶ
/// 方法2　AI が使えないとき、定型テンプレートの下書きを返す
/// </summary>
public static class AiCodeGenerator
{
    /// <summary>
    /// Key handed to AiProviderFactory so it loads the provider configuration saved for this app.
    /// </summary>
    public const string ProductCode = "INPY";

    /// <summary>
    /// Rebuilt on every access because it is expression-bodied, so a language switch applies to the
    /// next request. Only the final sentence differs between EN and other languages, and it sets
    /// the language of generated comments and print text.
    /// </summary>
    private static string SystemPrompt => "あなたは Windows の Python 学習・自動化アプリ『InsightPy』のコード生成アシスタントです。"
        + "ユーザーの依頼を満たす、そのまま実行できる Python スクリプトだけを返してください。"
        + "前提: Python 3.12。openpyxl, python-docx, python-pptx, pypdf, pyautogui, pywinauto, Pillow, requests, selenium, beautifulsoup4, numpy, pandas, matplotlib などが利用可能。"
        + "Windows アプリの画面操作は pywinauto（UIA バックエンド: Application(backend='uia')）を第一候補にし、要素をタイトル/コントロール種別で特定する（座標クリックの pyautogui は最後の手段）。"
        + "フォルダ監視スケジュールから起動された場合、処理対象ファイルのパスは環境変数 INSIGHTPY_TRIGGER_FILE で渡される（例: path = os.environ.get('INSIGHTPY_TRIGGER_FILE')）。"
        + "生成物のファイルはカレントフォルダ（ドキュメント\\InsightPy）に保存され、結果は print で表示する。input() は使わない（標準入力なし）。"
        + "説明文やマークダウンは付けず、コード本体のみを返す。"
        + (Loc.Instance.Language == "EN" ? "コード内のコメントと print の文言は英語で書いてください。" : "コード内のコメントと print の文言は日本語で書いてください。");

    /// <summary>
    /// Passing allowApi as false skips the provider entirely. Because the catch takes every
    /// exception, a cancellation through ct also ends in the template draft rather than propagating
    /// to the caller.
    /// </summary>
    public static async Task<GenerateResult> GenerateAsync(string prompt, bool allowApi, CancellationToken ct)
    {
        if (allowApi)
        {
            try
            {
                var provider = AiProviderFactory.CreateFromSavedConfig(ProductCode);
                if (provider.IsConfigured)
                {
                    // A null reply becomes "", which strips to empty and so drops through to the
                    // template.
                    var text = await provider.SendMessageAsync(prompt, SystemPrompt, ct).ConfigureAwait(false) ?? "";
                    var code = StripCodeFence(text);
                    // A reply that is only whitespace, or an empty fenced block, is treated as no
                    // answer.
                    if (!string.IsNullOrWhiteSpace(code)) return new GenerateResult(code, true);
                }
            }
            catch
            {
                // AI の設定不備は黙ってテンプレートへ切り替える
            }
        }
        return new GenerateResult(AiScaffolder.Generate(prompt), false);
    }

    /// <summary>
    /// Performs the same configuration lookup as GenerateAsync without sending anything. Any
    /// exception while loading counts as not configured.
    /// </summary>
    public static bool HasConfiguredProvider()
    {
        try { return AiProviderFactory.CreateFromSavedConfig(ProductCode).IsConfigured; }
        catch { return false; }
    }

    private static string StripCodeFence(string text)
    {
        // Takes only the first fenced block, with an optional python or py tag, and requires a
        // newline after the opening fence. Singleline lets the lazy group span lines and stop at
        // the first closing fence. For example, "Here:\n```python\nprint(1)\n```" yields
        // "print(1)". When nothing matches, the whole reply is trimmed and used as code.
        var m = Regex.Match(text, @"```(?:python|py)?\s*\n(.*?)```", RegexOptions.Singleline);
        return (m.Success ? m.Groups[1].Value : text).Trim();
    }
}

/// <summary>
/// API を使わない方法2。キーワードから定型の下書きを組み立てる。
/// </summary>
public static class AiScaffolder
{
    /// <summary>
    /// Matching runs on the lowercased request, so "EXCEL" and "excel" behave alike. Branches are
    /// tested in fixed order and the first hit wins: "Excel から PDF" gets the Excel draft. A null
    /// request gives a header with an empty request line plus the generic draft.
    /// </summary>
    public static string Generate(string? request)
    {
        var r = (request ?? "").ToLowerInvariant();
        // The header echoes the trimmed request inside Python comments, so the draft still runs
        // as-is.
        var head = "# ──────────────────────────────────────────────\n"
            + (Loc.Instance.Language == "EN"
                ? $"# Your request: {request?.Trim()}\n# InsightPy prepared this draft. Adjust it and press F5 to run.\n"
                : $"# あなたの指示: {request?.Trim()}\n# InsightPy が下書きを用意しました。整えて F5 で実行してください。\n")
            + "# ──────────────────────────────────────────────\n\n";

        // Plain substring test against the lowercased request; any single keyword is enough.
        bool Has(params string[] kw) => kw.Any(k => r.Contains(k));

        if (Has("excel", "エクセル", "xlsx", "表計算", "スプレッド"))
        {
            return head + "from openpyxl import Workbook\n\nwb = Workbook()\nws = wb.active\n"
                + (Loc.Instance.Language == "EN"
                    ? "ws.append(['Item', 'Value'])\nws.append(['Sample', 100])\nwb.save('output.xlsx')\nprint('Created output.xlsx')\n"
                    : "ws.append(['項目', '値'])\nws.append(['サンプル', 100])\nwb.save('output.xlsx')\nprint('output.xlsx を作成しました')\n");
        }
        if (Has("word", "ワード", "docx", "文書", "報告書", "契約"))
        {
            return head + "from docx import Document\n\ndoc = Document()\n"
                + (Loc.Instance.Language == "EN"
                    ? "doc.add_heading('Title', 0)\ndoc.add_paragraph('Write the body text here.')\ndoc.save('output.docx')\nprint('Created output.docx')\n"
                    : "doc.add_heading('タイトル', 0)\ndoc.add_paragraph('本文をここに書きます。')\ndoc.save('output.docx')\nprint('output.docx を作成しました')\n");
        }
        if (Has("powerpoint", "パワポ", "pptx", "スライド", "プレゼン"))
        {
            return head + "from pptx import Presentation\n\nprs = Presentation()\nslide = prs.slides.add_slide(prs.slide_layouts[1])\n"
                + (Loc.Instance.Language == "EN"
                    ? "slide.shapes.title.text = 'Title'\nslide.placeholders[1].text = 'Content'\nprs.save('output.pptx')\nprint('Created output.pptx')\n"
                    : "slide.shapes.title.text = 'タイトル'\nslide.placeholders[1].text = '内容'\nprs.save('output.pptx')\nprint('output.pptx を作成しました')\n");
        }
        if (Has("pdf", "ピーディーエフ"))
        {
            // Appends every .pdf in the working folder, in sorted name order, into merged.pdf.
            return head + "from pypdf import PdfReader, PdfWriter\nfrom pathlib import Path\n\nwriter = PdfWriter()\nfor pdf in sorted(Path('.').glob('*.pdf')):\n    writer.append(str(pdf))\n"
                + "with open('merged.pdf', 'wb') as f:\n    writer.write(f)\n"
                + (Loc.Instance.Language == "EN" ? "print('Created merged.pdf')\n" : "print('merged.pdf を作成しました')\n");
        }
        if (Has("csv", "シーエスブイ"))
        {
            return head + "import csv\n\n"
                + (Loc.Instance.Language == "EN"
                    ? "rows = [['Date', 'Amount'], ['2026-06-01', 1200]]\n"
                    : "rows = [['日付', '金額'], ['2026-06-01', 1200]]\n")
                + "with open('output.csv', 'w', newline='', encoding='utf-8-sig') as f:\n    csv.writer(f).writerows(rows)\n"
                + (Loc.Instance.Language == "EN" ? "print('Created output.csv')\n" : "print('output.csv を作成しました')\n");
        }
        if (Has("画像", "image", "写真", "リサイズ", "jpg", "png"))
        {
            // Scales each image to 800 px wide and keeps the aspect ratio: 1600x1200 becomes
            // 800x600, saved with a resized_ prefix.
            return head + "from PIL import Image\nfrom pathlib import Path\n\nfor img in Path('.').glob('*.jpg'):\n    im = Image.open(img)\n    w, h = im.size\n    im.resize((800, int(h * 800 / w))).save(f'resized_{img.name}')\n"
                + (Loc.Instance.Language == "EN" ? "    print('Resized:', img.name)\n" : "    print('リサイズ:', img.name)\n");
        }
        if (Has("ファイル", "フォルダ", "整理", "file", "folder", "rename", "リネーム"))
        {
            // Draft only lists the files in the working folder with their sizes.
            return head + "from pathlib import Path\n\nfolder = Path('.')\nfor p in folder.iterdir():\n    if p.is_file():\n        print(p.name, p.stat().st_size, 'bytes')\n";
        }
        if (Has("画面", "rpa", "自動操作", "クリック", "キーボード", "マウス"))
        {
            // FAILSAFE stays on; the typing and key lines are left commented out so the draft does
            // nothing to the screen until edited.
            return head + "import pyautogui, time\n\n"
                + (Loc.Instance.Language == "EN"
                    ? "pyautogui.FAILSAFE = True  # move mouse to top-left corner to abort\nprint('Screen size:', pyautogui.size())\n"
                    : "pyautogui.FAILSAFE = True  # 左上にマウスを移動で中断\nprint('画面サイズ:', pyautogui.size())\n")
                + "# time.sleep(2)\n# pyautogui.write('Hello', interval=0.05)\n# pyautogui.press('enter')\n";
        }
        // Reached when no keyword group matches, including an empty request.
        return head + (Loc.Instance.Language == "EN"
            ? "# Start by checking what you want to do with print.\nprint('Write your code here')\n\n# Hint: \"Help\" -> Samples has real examples for Excel/Word/PDF and more.\n"
            : "# まずやりたいことを print で確認しましょう。\nprint('ここに処理を書きます')\n\n# ヒント: 「ヘルプ」→ 実例集 に Excel/Word/PDF などの実例があります。\n");
    }
}
