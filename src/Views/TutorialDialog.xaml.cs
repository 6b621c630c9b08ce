/*
 * Hosts a getting-started guide whose buttons hand off to real application features. The sample
 * button inserts and runs a fixed snippet through the caller's callback, then closes the guide.
 * The job, schedule and log buttons first pass a business check through requireBusiness, then make
 * sure a demo job exists through MainViewModel.SeedTutorialDemo. Only after that do they open
 * JobsDialog, schedule the job, or show JobLogDialog. The seeded job is cached in _job and reused
 * across buttons, and a null seeding result is reported with the demo-limit message.
 */
using InsightPy.Models;
using InsightPy.Services;
using InsightPy.ViewModels;
using System;
using System.Linq;
using System.Windows;

namespace InsightPy.Views
{
    /// <summary>「はじめてガイド」画面。
    ///   サンプルを走らせる / デモのスクリプトを作る / ジョブ実行・スケジュール・実行ログを体験する
    ///   — それぞれボタン1つで本物のInsightPyの画面が開き、体験の続きができる。</summary>
    public partial class TutorialDialog : Window
    {
        private readonly MainViewModel _vm;
        private readonly Action<string> _insertAndRun;
        /// <summary>
        /// Called with a toolbar key; returning false stops the handler before anything is seeded.
        /// </summary>
        private readonly Func<string, bool> _requireBusiness;
        /// <summary>
        /// Demo job from the latest seeding; null before seeding or when seeding returned null.
        /// </summary>
        private InsightJob _job;

        public TutorialDialog(MainViewModel vm, Action<string> insertAndRun, Func<string, bool> requireBusiness)
        {
            InitializeComponent();
            _vm = vm;
            _insertAndRun = insertAndRun;
            _requireBusiness = requireBusiness;
        }

        /// <summary>デモジョブ1つ分（サンプルスクリプト+ジョブ）を作る。作成済みならそれを返す。</summary>
        private InsightJob EnsureSeeded()
        {
            // Seeds only when nothing is cached, so repeated clicks reuse one job, and a null
            // result is retried on the next click. The demo-limit message shows MaxScripts, or 0
            // when it is null.
            _job ??= _vm.SeedTutorialDemo();
            if (_job == null)
                MessageDialog.Info(this, Loc.Instance.Format("Msg.DemoLimit", _vm.MaxScripts ?? 0));
            return _job;
        }

        /// <summary>
        /// Only "EN" gets the English sample; every other language gets the Japanese one. Both
        /// print five lines and then a total of 15 (1+2+3+4+5).
        /// </summary>
        private static string SampleCode => Loc.Instance.Language == "EN"
            ? "# Tutorial sample: run this and the result appears in the output panel below\n" +
              "for i in range(1, 6):\n    print(\"Hello #\", i)\nprint(\"Total:\", sum(range(1, 6)))"
            : "# チュートリアルサンプル：実行すると下の出力パネルに結果が出ます\n" +
              "for i in range(1, 6):\n    print(i, \"回目のこんにちは！\")\nprint(\"合計:\", sum(range(1, 6)))";

        private void Sample_Click(object sender, RoutedEventArgs e)
        {
            _insertAndRun(SampleCode);
            Close();
        }

        private void Seed_Click(object sender, RoutedEventArgs e)
        {
            // Unlike EnsureSeeded, this seeds again every time and replaces any cached job.
            _job = _vm.SeedTutorialDemo();
            MessageDialog.Info(this,
                _job == null ? Loc.Instance.Format("Msg.DemoLimit", _vm.MaxScripts ?? 0) : Loc.Instance.Get("Tut.Seeded"));
        }

        private void OpenJobs_Click(object sender, RoutedEventArgs e)
        {
            if (!_requireBusiness("Toolbar.Sequence")) return;
            if (EnsureSeeded() == null) return;
            // JobsDialog receives the current scripts as name/code pairs, a callback that starts a
            // job without awaiting it, and a query for whether something is running.
            new JobsDialog(_vm.Scripts.Select(s => (s.DisplayName, s.Code)).ToList(),
                           job => _ = _vm.RunJobAsync(job), () => _vm.IsRunning) { Owner = this }.ShowDialog();
        }

        private void ScheduleTest_Click(object sender, RoutedEventArgs e)
        {
            if (!_requireBusiness("Toolbar.Schedule")) return;
            var job = EnsureSeeded();
            if (job == null) return;
            // Only the message half of the returned pair is shown; the first element is discarded.
            var (_, msg) = _vm.ScheduleAndKickJob(job);
            MessageDialog.Info(this, msg);
        }

        private void Log_Click(object sender, RoutedEventArgs e)
        {
            if (!_requireBusiness("Toolbar.Sequence")) return;
            var job = EnsureSeeded();
            if (job == null) return;
            new JobLogDialog(job) { Owner = this }.ShowDialog();
        }

        private void Header_Drag(object sender, System.Windows.Input.MouseButtonEventArgs e)
        { if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove(); }
        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
