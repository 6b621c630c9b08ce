/*
 * Supplies AvalonEdit completion entries for the code editor. A fixed table lists Python names
 * with Japanese descriptions and priorities, and the completion item type shows its text and, when
 * chosen, replaces the typed segment with it. A tuple's three fields line up with the
 * constructor's three parameters.
 */
using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace InsightPy.Services;

/// <summary>
/// コード入力補完の候補です。
/// </summary>
public sealed class PythonCompletionData : ICompletionData
{
    public PythonCompletionData(string text, string description, double priority)
    { Text = text; Description = description; Priority = priority; }

    /// <summary>
    /// No icon is shown for any entry.
    /// </summary>
    public ImageSource? Image => null;
    public string Text { get; }
    /// <summary>
    /// The list shows the plain name, the same string that is inserted.
    /// </summary>
    public object Content => Text;
    /// <summary>
    /// Typed as object to match ICompletionData; here it always holds the string passed to the
    /// constructor.
    /// </summary>
    public object Description { get; }
    /// <summary>
    /// AvalonEdit uses this to prefer one matching entry over another, so with the table below
    /// print (100) ranks above yield (45).
    /// </summary>
    public double Priority { get; }

    /// <summary>
    /// The whole completion segment, the part already typed, is replaced, so typing "pri" and
    /// picking print yields "print" rather than "priprint"; no parentheses or spaces are added.
    /// </summary>
    public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        => textArea.Document.Replace(completionSegment, Text);
}

/// <summary>
/// 補完に出す候補の一覧です。Python の組み込み・キーワード・文章題に
/// よく出る標準ライブラリを収録しています。
/// </summary>
public static class PythonVocabulary
{
    /// <summary>
    /// Built-ins use priorities 70 to 100, keywords 45 to 75, and modules and classes 45 to 60, so
    /// built-ins tend to win ties. Names are case-sensitive, so "Path" and "pathlib" are separate
    /// entries.
    /// </summary>
    public static readonly (string Text, string Desc, double Pri)[] Items = new (string Text, string Desc, double Pri)[]
    {
        // 組み込み関数
        ("print", "標準出力に表示", 100), ("range", "連番を生成", 95), ("len", "長さ・要素数", 95),
        ("int", "整数に変換", 90), ("str", "文字列に変換", 90), ("float", "小数に変換", 88),
        ("list", "リストに変換", 85), ("dict", "辞書", 85), ("set", "集合", 80), ("tuple", "タプル", 78),
        ("sum", "合計", 88), ("min", "最小", 85), ("max", "最大", 85), ("abs", "絶対値", 80),
        ("round", "四捨五入", 85), ("sorted", "並べ替え", 85), ("reversed", "逆順", 75),
        ("enumerate", "番号付きで反復", 85), ("zip", "複数を並走", 80), ("map", "各要素に関数適用", 78),
        ("filter", "条件で絞り込み", 78), ("open", "ファイルを開く", 85), ("input", "入力を受け取る", 70),
        ("type", "型を調べる", 78), ("isinstance", "型を判定", 70), ("format", "書式化", 70),
        ("any", "いずれか真か", 70), ("all", "すべて真か", 70),
        // キーワード
        ("and", "論理積", 60), ("as", "別名", 60), ("assert", "表明", 50), ("break", "ループを抜ける", 60),
        ("class", "クラス定義", 60), ("continue", "次の反復へ", 60), ("def", "関数定義", 70),
        ("elif", "それ以外でもし", 70), ("else", "それ以外", 70), ("except", "例外処理", 65),
        ("False", "偽", 60), ("finally", "最後に必ず", 50), ("for", "繰り返し", 75), ("from", "から取り込む", 65),
        ("global", "グローバル変数", 45), ("if", "もし", 75), ("import", "取り込む", 70), ("in", "含まれるか", 70),
        ("is", "同一か", 55), ("lambda", "無名関数", 50), ("None", "なし", 65), ("not", "否定", 60),
        ("or", "論理和", 60), ("pass", "何もしない", 55), ("raise", "例外を送出", 50),
        ("return", "値を返す", 70), ("True", "真", 65), ("try", "例外を試す", 65), ("while", "〜の間繰り返す", 70),
        ("with", "コンテキスト管理", 65), ("yield", "生成", 45),
        // よく使うモジュール
        ("math", "数学関数モジュール", 55), ("random", "乱数モジュール", 55), ("datetime", "日付・時刻モジュール", 55),
        ("csv", "CSV モジュール", 55), ("json", "JSON モジュール", 50), ("os", "OS 操作モジュール", 50),
        ("sys", "システムモジュール", 45), ("pathlib", "パス操作モジュール", 55), ("Path", "パスを表すクラス（pathlib）", 55),
        ("openpyxl", "Excel 読み書き（同梱）", 60), ("Workbook", "新規 Excel ブック（openpyxl）", 58),
        ("load_workbook", "既存 Excel を開く（openpyxl）", 58), ("docx", "Word 読み書き（同梱）", 58),
        ("Document", "Word 文書（python-docx）", 56), ("pptx", "PowerPoint 読み書き（同梱）", 56),
        ("Presentation", "スライド（python-pptx）", 54), ("pypdf", "PDF 読み書き（同梱）", 56),
        ("PdfReader", "PDF を読む（pypdf）", 54), ("PdfWriter", "PDF を書く（pypdf）", 54),
        ("PIL", "画像処理 Pillow（同梱）", 52), ("Image", "画像（Pillow）", 52),
        ("pyautogui", "画面操作 RPA（同梱）", 50), ("requests", "HTTP 取得（同梱）", 56),
        ("selenium", "ブラウザ自動化 RPA（同梱）", 52), ("webdriver", "Selenium WebDriver", 50),
        ("bs4", "BeautifulSoup HTML解析（同梱）", 52), ("BeautifulSoup", "HTML 解析（bs4・同梱）", 52),
        ("numpy", "数値計算（同梱）", 56), ("pandas", "表データ分析（同梱）", 58),
        ("read_csv", "CSV を読む（pandas）", 54), ("DataFrame", "表データ（pandas）", 54),
        ("matplotlib", "グラフ作成（同梱）", 54), ("pyplot", "グラフ描画（matplotlib.pyplot）", 52),
    };
}
