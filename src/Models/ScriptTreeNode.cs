/*
 * Models one row of the script tree, either a folder with a path or a script with its ScriptItem,
 * nested through Children. Name, IsExpanded and IsSelected become generated observable properties
 * that notify bound views.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace InsightPy.Models;

/// <summary>
/// スクリプト一覧ツリーの１ノード。フォルダノード／スクリプトノードを兼ねる。
/// フォルダの展開状態（IsExpanded）は作り直しを越えて保持する（ViewModel 側が管理）。
/// </summary>
public sealed partial class ScriptTreeNode : ObservableObject
{
    public bool IsFolder { get; init; }

    /// <summary>フォルダノードの絶対パス（スクリプトノードは null）。</summary>
    public string? FolderPath { get; init; }

    /// <summary>スクリプトノード時の ScriptItem（フォルダノードは null）。</summary>
    public ScriptItem? Script { get; init; }

    /// <summary>プロジェクトフォルダノード（inrpy_project.json 配下）。トップレベル表示かの判定に使う。</summary>
    public bool IsProjectRoot { get; set; }
    /// <summary>入口ファイル（実行対象）のノード。</summary>
    public bool IsEntry { get; set; }
    [ObservableProperty] private string _name = "";
    [ObservableProperty] private bool _isExpanded = true;
    [ObservableProperty] private bool _isSelected;

    public ObservableCollection<ScriptTreeNode> Children { get; } = new();

    /// <summary>ツールチップ用のフルパス表示。</summary>
    public string? Tooltip => IsFolder ? (FolderPath ?? Name) : (Script?.DisplayName ?? Name);

    /// <summary>フォルダ種別の記号。</summary>
    public string Icon
    {
        // The icon depends on kind: an entry script gets a play symbol and other scripts a page,
        // while a project root gets a package and other folders a folder. IsEntry and
        // IsProjectRoot raise no change notification, so a later change does not refresh Icon in
        // bound views.
        get
        {
            if (!IsFolder) return IsEntry ? "▶\uFE0F" : "📄";
            return IsProjectRoot ? "📦" : "📁";
        }
    }
}
