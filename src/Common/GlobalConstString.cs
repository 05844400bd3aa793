/*
 * Compiled-in update console version, shown in the startup banner.
 */
namespace Common
{
    public static class GlobalConstString
    {
        public const string UpdateConsoleVersion = "1.0.0";
    }
}
