/*
 * Holds compile-time settings for the plugin: its license module id, the user pin passed to the
 * iiko setup, logging targets and release metadata.
 */
namespace Plugin
{
    public static class Consts
    {
        public const int PluginLicenseModuleId = 61040018;
        public const string IikoUserPin = "000000";
        public const string SentryDsn = "https://SENTRY_PUBLIC_KEY@sentry.example/70";
        public const string ElkUrl = "https://logs.example";
        public const string ReleaseVersion = "0.1.1";
        public const string ReleaseType = "market";
        public const string ProjectName = "iiko-efood";
    }
}
