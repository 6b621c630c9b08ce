/*
 * Checks Python source without running it. AnalyzeAsync writes the source and an embedded analyzer
 * script to uniquely named temp files, runs the interpreter path from PythonRuntimeService on
 * them, and parses the one JSON line the script prints into an AnalysisResult. The script parses
 * the source with ast. A syntax error is reported on its own; otherwise it collects warnings and
 * hints, sorts them by severity and then line, and keeps at most 30. Once the process has been
 * started or has failed to start, every return path deletes both temp files. A start failure, a
 * timeout or cancellation while waiting, or unparsable output returns null instead of a result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace InsightPy.Services
{
    /// <summary>
    /// 保存時などに走らせる「コード診断」。
    /// </summary>
    public sealed class CodeAnalysisService
    {
        /// <summary>
        /// Used only to look up the interpreter executable path for each run.
        /// </summary>
        private readonly PythonRuntimeService _python = new PythonRuntimeService();

        /// <summary>埋め込み解析スクリプト（静的ルールの結果を json で返す）</summary>
        private const string AnalyzerSource = @"import sys, json, ast, builtins

def syntax_hint(msg):
    m = (msg or '').lower()
    if 'never closed' in m or 'was never closed' in m:
        return 'かっこ ( ) [ ] や引用符 \"" \' の閉じ忘れです。色が変なところまで戻って探しましょう。'
    if 'expected \':\'' in m or ""expected ':'"" in m:
        return 'if / for / while / def の行末に「:」が必要です。'
    if 'invalid syntax' in m:
        return '書き方の形が崩れています。指している行と1つ前の行を見直しましょう。'
    if 'unexpected indent' in m or 'indent' in m:
        return '字下げ（インデント）がそろっていません。半角スペース4つでそろえましょう。'
    return '指している行のあたりを見直してみましょう。'

BUILTIN_SHADOW = {
    'list','dict','set','tuple','str','int','float','bool','bytes','complex',
    'sum','max','min','len','type','id','input','print','range','map','filter',
    'sorted','reversed','open','format','object','vars','dir','next','iter',
    'all','any','abs','round','zip','enumerate','help'
}

def main():
    path = sys.argv[1]
    try:
        src = open(path, encoding='utf-8').read()
    except Exception:
        print(json.dumps({'ok': True, 'findings': []}, ensure_ascii=False)); return

    findings = []
    def add(sev, line, col, title, hint):
        findings.append({'severity': sev, 'line': int(line or 0),
                         'col': int((col or 0)) + 1, 'title': title, 'hint': hint})

    # 1) 構文チェック（実行前に SyntaxError を拾う）
    try:
        tree = ast.parse(src)
    except SyntaxError as e:
        add('error', e.lineno, (e.offset or 1) - 1,
            '構文エラー: ' + (e.msg or ''), syntax_hint(e.msg))
        print(json.dumps({'ok': False, 'findings': findings}, ensure_ascii=False)); return
    except Exception:
        print(json.dumps({'ok': True, 'findings': []}, ensure_ascii=False)); return

    # 2) 名前収集（保守的に「どこかで定義された名前」を全部集める＝未定義の誤検知を抑える）
    defined = set(dir(builtins))
    defined |= {'__name__','__file__','__doc__','__builtins__'}
    has_star_import = False
    load_names = []  # (id, lineno, col)
    for node in ast.walk(tree):
        if isinstance(node, ast.Name):
            if isinstance(node.ctx, ast.Store):
                defined.add(node.id)
            elif isinstance(node.ctx, ast.Load):
                load_names.append((node.id, node.lineno, node.col_offset))
        elif isinstance(node, ast.arg):
            defined.add(node.arg)
        elif isinstance(node, (ast.FunctionDef, ast.AsyncFunctionDef, ast.ClassDef)):
            defined.add(node.name)
        elif isinstance(node, ast.Import):
            for a in node.names:
                defined.add((a.asname or a.name).split('.')[0])
        elif isinstance(node, ast.ImportFrom):
            for a in node.names:
                if a.name == '*':
                    has_star_import = True
                else:
                    defined.add(a.asname or a.name)
        elif isinstance(node, (ast.Global, ast.Nonlocal)):
            for n in node.names: defined.add(n)
        elif isinstance(node, ast.ExceptHandler) and node.name:
            defined.add(node.name)

    # 3) 未定義の名前を使用（NameError になりそう）※ star import があるときは判定不能なので出さない
    if not has_star_import:
        reported = set()
        for name, line, col in load_names:
            if name not in defined and name not in reported:
                reported.add(name)
                add('warning', line, col, f'「{name}」はまだ作られていないかも（NameError）',
                    'スペルちがい、または使う前に代入していない可能性。先に ' + name + ' = ... で値を入れたか確認しましょう。')

    # 4) 各種ルール（ast を歩いて定番のつまずきを指摘）
    def loop_has_break(body):
        # この while 直下の break を探す（内側ループ/関数の break は別物なので降りない）
        found = [False]
        def visit(n):
            if isinstance(n, ast.Break): found[0] = True; return
            if isinstance(n, (ast.For, ast.While, ast.FunctionDef, ast.AsyncFunctionDef)):
                return  # 内側ループ/関数の break は別物
            for child in ast.iter_child_nodes(n):
                visit(child)
        for n in body: visit(n)
        return found[0]

    load_id_set = {n for (n, _, _) in load_names}
    for node in ast.walk(tree):
        # == None / != None
        if isinstance(node, ast.Compare):
            for op, comp in zip(node.ops, node.comparators):
                if isinstance(op, (ast.Eq, ast.NotEq)) and isinstance(comp, ast.Constant) and comp.value is None:
                    word = 'is None' if isinstance(op, ast.Eq) else 'is not None'
                    add('info', node.lineno, node.col_offset, 'None の比較は ' + word + ' を使う',
                        '== None ではなく ' + word + ' が定石です（None は1つしか無いため）。')
                if isinstance(op, ast.Eq) and isinstance(comp, ast.Constant) and comp.value is True:
                    add('info', node.lineno, node.col_offset, '== True は不要',
                        'if 条件: のように、そのまま書けば十分です。')
        # 裸の except:
        if isinstance(node, ast.ExceptHandler) and node.type is None:
            add('warning', node.lineno, node.col_offset, 'except: が全部のエラーを握りつぶしています',
                'except Exception as e: のように、何のエラーかを受け取って表示しましょう。')
        # while True: に break が無い
        if isinstance(node, ast.While):
            t = node.test
            is_true = (isinstance(t, ast.Constant) and t.value is True)
            if is_true and not loop_has_break(node.body):
                add('warning', node.lineno, node.col_offset, 'while True に break が無い（無限ループの可能性）',
                    'いつ抜けるか（if 条件: break）を入れるか、回数で回しましょう。')
        # for i in range(len(x)):
        if isinstance(node, ast.For):
            it = node.iter
            if (isinstance(it, ast.Call) and isinstance(it.func, ast.Name) and it.func.id == 'range'
                    and len(it.args) == 1 and isinstance(it.args[0], ast.Call)
                    and isinstance(it.args[0].func, ast.Name) and it.args[0].func.id == 'len'):
                add('info', node.lineno, node.col_offset, 'range(len(...)) は for x in ... で十分かも',
                    '番号が要らないなら for 要素 in リスト: と書けます。番号も要るなら enumerate() が便利。')
        # 組み込み名の上書き
        if isinstance(node, ast.Name) and isinstance(node.ctx, ast.Store) and node.id in BUILTIN_SHADOW:
            add('warning', node.lineno, node.col_offset, f'組み込み名「{node.id}」を変数に使っています',
                'あとで ' + node.id + '() として使えなくなります。別の名前にしましょう。')

    # 5) 使われていない変数（モジュール直下の単純な代入のみ・タイプミス発見用）
    for node in tree.body:
        if isinstance(node, ast.Assign) and len(node.targets) == 1 and isinstance(node.targets[0], ast.Name):
            name = node.targets[0].id
            if name not in load_id_set and not name.startswith('_'):
                add('info', node.lineno, node.targets[0].col_offset,
                    f'変数「{name}」が作られていますが使われていません',
                    'タイプミスか、書き忘れかもしれません。使わないなら消してもOKです。')

    order = {'error': 0, 'warning': 1, 'info': 2}
    findings.sort(key=lambda f: (order.get(f['severity'], 9), f['line']))
    findings = findings[:30]
    print(json.dumps({'ok': len(findings) == 0, 'findings': findings}, ensure_ascii=False))

main()";

        /// <summary>
        /// A null result means the check was not performed, not that the file is clean. When the
        /// script does run, its ok flag is true only when the findings list is empty. Each
        /// finding's col is 1-based, because the script adds 1 to ast's 0-based offset.
        /// </summary>
        public async Task<AnalysisResult?> AnalyzeAsync(string code, int timeoutSeconds, CancellationToken ct)
        {
            // Both files sit in an InsightPy folder under the system temp path. The GUID suffix
            // keeps concurrent analyses from overwriting each other's files.
            string tempDir = AppPaths.EnsureDir(Path.Combine(Path.GetTempPath(), "InsightPy"));
            string unique = Guid.NewGuid().ToString("N");
            string userFile = Path.Combine(tempDir, $"lint_{unique}.py");
            string linterFile = Path.Combine(tempDir, $"lint_{unique}_run.py");

            // The file is written as UTF-8 without a byte-order mark. The script opens it with
            // encoding='utf-8', which would keep a BOM as the first character of the source passed
            // to ast.parse.
            await File.WriteAllTextAsync(userFile, code, new UTF8Encoding(false), ct).ConfigureAwait(false);
            // The analyzer is rewritten on every call, so it always matches AnalyzerSource. Its
            // undefined-name check counts any name assigned, imported, declared or bound anywhere
            // in the file as defined, reports each unknown name once, and is skipped when a star
            // import is present.
            File.WriteAllText(linterFile, AnalyzerSource, new UTF8Encoding(false));

            // Redirecting the streams requires UseShellExecute = false. The script path comes
            // first and the user file second, so the script sees the user file as sys.argv[1].
            var info = new ProcessStartInfo
            {
                FileName = _python.ResolveInterpreterPath(),
                Arguments = $"-X utf8 \"{linterFile}\" \"{userFile}\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
                WorkingDirectory = tempDir,
            };
            // -X utf8 and these variables put Python in UTF-8 mode. The Japanese titles and hints,
            // printed with ensure_ascii=False, then reach stdout as UTF-8, matching
            // StandardOutputEncoding.
            info.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";
            info.EnvironmentVariables["PYTHONUTF8"] = "1";

            using var process = new Process { StartInfo = info };
            Task<string> stdoutTask;
            try
            {
                // Start throws when the interpreter path cannot be launched. Both temp files are
                // removed before null is returned.
                process.Start();
            }
            catch
            {
                TryDelete(userFile);
                TryDelete(linterFile);
                // python が無くても保存自体は邪魔しない（診断だけスキップ）
                return null;
            }

            // Stdout and stderr are drained before waiting for exit. Otherwise a full output pipe
            // could block the child, and WaitForExitAsync would never finish.
            stdoutTask = process.StandardOutput.ReadToEndAsync(ct);
            // Only stdout is parsed. The stderr read is started without a token, and its text is
            // dropped.
            _ = process.StandardError.ReadToEndAsync();

            // ユーザーコードは無限ループになり得る。呼び出し元の CancellationToken だけに頼らず、自前のタイムアウトを併せる。
            using var timeoutCts = timeoutSeconds > 0
                ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds))
                : new CancellationTokenSource();

            string stdout;
            // linked トークンで：呼び出し元のキャンセル／タイムアウトのどちらでも止める
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
            try
            {
                // Example: with timeoutSeconds = 5 and the script still running after 5 seconds,
                // the linked token fires and control moves to the catch. With timeoutSeconds <= 0
                // the timeout source never fires, so only the caller's token can end the wait.
                await process.WaitForExitAsync(linked.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // The kill covers the whole process tree. It can throw if the process ends between
                // the HasExited check and the kill; that is ignored because the outcome is the
                // same.
                try { if (!process.HasExited) process.Kill(entireProcessTree: true); } catch { /* 既に終了 */ }
                TryDelete(userFile);
                TryDelete(linterFile);
                return null; // 診断はスキップ（保存自体は邪魔しない）
            }

            // The process has exited, so this read finishes once the remaining buffered output is
            // consumed. It was started with the caller's token, not the linked one.
            stdout = await stdoutTask.ConfigureAwait(false);
            TryDelete(userFile);
            TryDelete(linterFile);
            // The script prints one JSON object. A deserialization exception returns null, the
            // same as a failed start or a timeout.
            try { return JsonConvert.DeserializeObject<AnalysisResult>(stdout); } catch { return null; }
        }

        private static void TryDelete(string path)
        {
            // Deletion errors, such as a file that is still locked, are swallowed so that cleanup
            // never replaces the method's result with an exception.
            try { if (File.Exists(path)) File.Delete(path); } catch { /* ignore */ }
        }
    }
}
