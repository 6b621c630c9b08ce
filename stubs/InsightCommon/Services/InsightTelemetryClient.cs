// Stand-in for the telemetry client of the maker's shared library InsightCommon (not served here).
// It sends nothing.
namespace InsightCommon.Services;

public static class InsightTelemetryClient
{
    public static Task PingLaunchAsync(string productId) => Task.CompletedTask;
}
