/*
 * Starts the WPF app: it registers code-page encodings, turns UI-thread exceptions into an error
 * dialog and marks unobserved task exceptions observed, registers the component license, applies
 * the theme, then fires a launch ping without awaiting it.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using InsightCommon.License;
using InsightCommon.Services;
using InsightPy.Services;

namespace InsightPy
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Lets Encoding.GetEncoding return legacy code pages such as Windows-1252.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            DispatcherUnhandledException += OnDispatcherUnhandledException;
            // Marking these exceptions observed means a faulted, unawaited task is never escalated
            // as unhandled.
            TaskScheduler.UnobservedTaskException += (_, args) => args.SetObserved();

            ThirdPartyLicenseProvider.RegisterSyncfusion("uiEdition");

            ThemeManager.Instance.Apply();

            // Startup does not wait for this ping, and a faulted ping task is caught by the
            // observer above.
            _ = InsightTelemetryClient.PingLaunchAsync("insight-py");
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var ex = e.Exception;
            var inner = ex.InnerException != null ? $"\n\nInner Exception:\n{ex.InnerException.GetType().Name}: {ex.InnerException.Message}" : "";
            MessageBox.Show(
                $"Unhandled Exception:\n{ex.GetType().Name}: {ex.Message}{inner}\n\nStackTrace:\n{ex.StackTrace}",
                "InsightPy — Application Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            // Without this the dispatcher would rethrow and the app would terminate after the
            // dialog.
            e.Handled = true;
        }
    }
}
