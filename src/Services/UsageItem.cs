/*
 * Immutable record of a titled text entry with an optional section name that defaults to null.
 */
namespace InsightPy.Services
{
    public sealed record UsageItem(string Title, string Body, string Section = null);
}
